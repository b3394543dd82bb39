using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.AlarmUserInterface;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.ModelServer;
using Torrimex.Obdatra.UI;

namespace AlarmHost
{
	/// <summary>
	/// An example host: a main form with a dialog pane and an "Alarm Log" button, running the alarm user interface.
	/// Each command-line argument triggers an alarm: ALARMID;MESSAGE;VALUES;UNIT (VALUES separated by '|').
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Form mainForm = new Form();
			mainForm.Text = "Alarm host";
			mainForm.ClientSize = new Size(1024, 640);
			mainForm.BackColor = Color.MidnightBlue;
			DialogPane pane = new DialogPane();
			pane.Bounds = new Rectangle(0, 0, 760, 520);
			Button logButton = new Button();
			logButton.Text = "Alarm Log";
			logButton.BackColor = Color.White;
			logButton.Bounds = new Rectangle(10, 560, 120, 40);
			mainForm.Controls.Add(pane);
			mainForm.Controls.Add(logButton);

			AlarmUserInterfaceController controller = Start(mainForm);
			logButton.Click += delegate { controller.ToggleLogForm(pane); };
			mainForm.Shown += delegate
			{
				foreach (string alarm in args)
				{
					string[] parts = (alarm + ";;;").Split(';');
					ModelServerFacade.TriggerAlarm(parts[0], parts[1], parts[2].Split('|'), parts[3]);
				}
			};
			Application.Run(mainForm);
		}

		/// <summary>
		/// Runs the alarm user interface on the main form: sets the shipped theme, forwards the model server's
		/// alarm state reports to it, starts it, and shuts it down when the form closes.
		/// </summary>
		public static AlarmUserInterfaceController Start(Form mainForm)
		{
			SingletonApplicationContext.MainForm = mainForm;
			AlarmUserInterfaceController controller = new AlarmUserInterfaceController(mainForm);
			controller.CurrentTheme = new Theme();
			AlarmStateReportHandler forward = (alarmID, state, message, values, unit) => Forward(controller, alarmID, state, message, values, unit);
			ModelServerFacade.AlarmStateChanged += forward;
			mainForm.FormClosed += delegate
			{
				ModelServerFacade.AlarmStateChanged -= forward;
				controller.ShutDown();
			};
			controller.Start();
			return controller;
		}

		/// <summary>
		/// Hands an alarm state change to the alarm user interface with that alarm's settings, as the host's alarm manager does.
		/// </summary>
		private static void Forward(AlarmUserInterfaceController controller, string alarmID, State state, string message, string[] values, string unit)
		{
			AlarmConfiguration config = (AlarmConfiguration)DataCache.Instance.GetDataSet(typeof(AlarmConfiguration).FullName);
			AlarmConfiguration.AlarmRow alarm = config.Alarm.FindByAlarmID(alarmID);
			if (alarm != null)
			{
				controller.DoAlarmStateChange(alarmID, Parse<AttributeSetting>(alarm.MajorVisualNotication),
					Parse<AttributeSetting>(alarm.MinorVisualNotification), Parse<AttributeSetting>(alarm.ClearsAfterTimeout),
					Convert.ToInt32(alarm.TimeoutInSeconds), Parse<AlarmLevel>(alarm.AlarmLevel), Parse<Audible>(alarm.AudibleSetting),
					state, message, values, unit ?? string.Empty, Parse<AttributeSetting>(alarm.UserSettable));
			}
		}

		private static T Parse<T>(string value)
		{
			return (T)Enum.Parse(typeof(T), value);
		}
	}

	/// <summary>
	/// The pane of the main form in which the dialogs open, each over the previous one.
	/// </summary>
	public class DialogPane : Panel, IDialogManager
	{
		private readonly Dictionary<string, NavDialog> _dialogs = new Dictionary<string, NavDialog>();
		private readonly List<NavDialog> _open = new List<NavDialog>();

		public void RegisterDialog(NavDialog dialog)
		{
			_dialogs[dialog.Key] = dialog;
			dialog.DialogManager = this;
		}

		public void OpenDialog(string key)
		{
			NavDialog dialog = _dialogs[key];
			_open.Add(dialog);
			Controls.Add(dialog);
			dialog.Show();
			dialog.BringToFront();
		}

		public void CloseDialog()
		{
			NavDialog top = _open[_open.Count - 1];
			_open.Remove(top);
			top.Hide();
			Controls.Remove(top);
		}

		public void CloseSubdialogs(string key, bool dispose)
		{
			while (_open[_open.Count - 1].Key != key)
			{
				NavDialog top = _open[_open.Count - 1];
				CloseDialog();
				if (dispose)
				{
					top.Dispose();
				}
			}
		}

		/// <summary>
		/// The dialogs here each show their own single menu panel, so there is no other panel to select.
		/// </summary>
		public void SetDialogMenuPanel(string panelName)
		{
		}
	}
}
