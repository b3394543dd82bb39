using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlarmHost;
using Torrimex.Obdatra.AlarmUserInterface;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.ModelServer;
using Torrimex.Obdatra.ServerStatusTracking;

namespace Torrimex.Obdatra.AlarmUserInterface.Tests
{
	/// <summary>
	/// Plays the host as the example does: a shown main form with a dialog pane, the alarm user interface started on it,
	/// and the model server's alarm state reports forwarded to it. Each test starts from the shipped data.
	/// </summary>
	public abstract class HostTest : IDisposable
	{
		protected readonly Form MainForm = new Form();
		protected readonly DialogPane Pane = new DialogPane();
		protected readonly List<string> Beeps = new List<string>();
		protected AlarmUserInterfaceController Controller;

		protected HostTest()
		{
			// Clearing the log and rejecting configuration edits makes each test start from the
			// shipped data whatever earlier tests changed.
			DataCache.Instance.GetDataSet(typeof(AlarmLog).FullName).Tables[0].Clear();
			DataCache.Instance.GetDataSet(typeof(AlarmConfiguration).FullName).RejectChanges();
			// Acknowledging goes through the model server, which clears alarms only while online.
			NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs = new MasterStatusChangedEventArgs(MasterStatusFlags.Online);
			MainForm.ClientSize = new Size(1024, 640);
			Pane.Bounds = new Rectangle(0, 0, 760, 520);
			MainForm.Controls.Add(Pane);
			// Showing the form gives it and the pane window handles, which marshalling calls onto
			// the UI thread require.
			MainForm.Show();
		}

		public void Dispose()
		{
			MainForm.Close();
			MainForm.Dispose();
		}

		protected void StartHost()
		{
			// Beeper handlers are attached after Start, so beeps raised during Start are not
			// recorded.
			Controller = Program.Start(MainForm);
			Controller.BeeperOn += delegate { Beeps.Add("On"); };
			Controller.BeeperOff += delegate { Beeps.Add("Off"); };
		}

		protected static void Trigger(string alarmID, params string[] values)
		{
			// With no values one empty string is passed, so "{0}" still has an argument. For
			// example, ("Radar.GuardZone1", "1.5") sends "Radar.GuardZone1 {0}" with ["1.5"].
			ModelServerFacade.TriggerAlarm(alarmID, alarmID + " {0}", values.Length == 0 ? new string[] { string.Empty } : values, string.Empty);
		}

		protected static DataRow Config(string alarmID)
		{
			return ((AlarmConfiguration)DataCache.Instance.GetDataSet(typeof(AlarmConfiguration).FullName)).Alarm.FindByAlarmID(alarmID);
		}

		protected static string[] LogStates(string alarmID)
		{
			// One state per log row of that alarm, in table order.
			return DataCache.Instance.GetDataSet(typeof(AlarmLog).FullName).Tables[0].Select("AlarmID = '" + alarmID + "'")
				.Select(row => (string)row["AlarmState"]).ToArray();
		}

		/// <summary>The alarm labels of the control panel, the top one first.</summary>
		protected List<AlarmLabel> Labels
		{
			get { return Controller.ControlPanel.Controls["pnlMessageBackground"].Controls.OfType<AlarmLabel>().ToList(); }
		}

		protected AlarmIconDisplayForm Icons
		{
			get { return MainForm.Controls.OfType<AlarmIconDisplayForm>().Single(); }
		}

		protected MultiButton PanelButton(string name)
		{
			return (MultiButton)Controller.ControlPanel.Controls[name];
		}

		protected NavDialog TopDialog
		{
			// The topmost dialog sits at index 0. Null when the pane holds none.
			get { return Pane.Controls.Count == 0 ? null : (NavDialog)Pane.Controls[0]; }
		}

		/// <summary>The rows under the grid's header, top first, each as its code and its cell texts.</summary>
		protected static List<Control> Rows(Control dialog)
		{
			NavGrid grid = Find<NavGrid>(dialog);
			// Control order is not screen order, so rows are sorted by Top.
			return grid.Controls.Cast<Control>().Where(row => row.Name != "header").OrderBy(row => row.Top).ToList();
		}

		protected static string Cells(Control row)
		{
			return string.Join(" | ", row.Controls.Cast<Control>().Select(cell => cell.Text));
		}

		protected static T Find<T>(Control root, string name = null) where T : Control
		{
			foreach (Control child in root.Controls)
			{
				T found = child as T;
				// A match of the wrong name is searched into too. The search is depth-first and
				// returns the first hit.
				if (found == null || (name != null && found.Name != name))
				{
					found = Find<T>(child, name);
				}
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		protected static void Click(Control control)
		{
			if (control is Button)
			{
				((Button)control).PerformClick();
			}
			else
			{
				// OnClick is protected, so other controls are clicked by reflection.
				typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
			}
		}

		/// <summary>Runs the UI thread's messages (timers, invokes) until the condition holds or the time is up.</summary>
		protected static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition() && watch.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			// The condition is checked once more after the loop, so a state reached at the
			// deadline still counts.
			return condition();
		}
	}
}
