using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;

using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.Data.GlobalData;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.CommandQueue;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.UI;
using Torrimex.Obdatra.AlarmManagement;
using Torrimex.Obdatra.ModelServer;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.Collections;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.TraceLoggingFilters;


namespace Torrimex.Obdatra.AlarmUserInterface
{
	/// <summary>
	/// Controller class responsible for controling the alarm UI.  It launches the various views, handles
	/// user input and pass messages back and forth to the alarm manager.
	/// </summary>
	public class AlarmUserInterfaceController
	{
		private AlarmControlPanelForm _controlPanelForm;
		private AlarmIconDisplayForm _iconDisplayForm;
		private AlarmLogForm _logForm;

		private Form _mainForm;
		private System.Timers.Timer _mainTimer;

		private Theme _currentTheme;
		private KeyEventHandler _keyDown;

		private Cursor _defaultCursor = Cursors.Cross;

		private readonly object _alarmLock = new object();
		private readonly object _panelFormLock = new object();
		private readonly object _iconFormLock = new object();

		private bool _IsInitialised = false;
		private bool _useCPGUI = true;

		private AlarmBeeper _AlarmBeeper;

		private static readonly TraceLogFilter TraceLogFilter = TraceLogFilters.Alarm;

		public AlarmUserInterfaceController(Form mainForm)
		{
			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"AlarmUserInterfaceController CONSTRUCTOR");
			_mainForm = mainForm;
			
			_mainTimer = new System.Timers.Timer();
			// Elapsed is raised on the main form's UI thread, so _mainTimer_Tick can touch the
			// forms directly.
			_mainTimer.SynchronizingObject = _mainForm;
			_mainTimer.Elapsed += new ElapsedEventHandler(_mainTimer_Tick);
			_mainTimer.Interval = 500;
			_mainTimer.AutoReset = true;
			// Stays off until DoStopCheck finds a form with alarms to display.
			_mainTimer.Enabled = false;	// Turn off if not needed.


			// CallAlarmStateChange ignores every call until this flag is set.
			_IsInitialised = true;
			CreateForms();

			_AlarmBeeper = new AlarmBeeper(1000, 12, 750);
			_AlarmBeeper.SoundOn += new AlarmBeeper.BeeperOn(_AlarmBeeper_SoundOn);
			_AlarmBeeper.SoundOff += new AlarmBeeper.BeeperOff(_AlarmBeeper_SoundOff);
		}

		public event EventHandler ProcessingStart;

		public delegate void AlarmBeeperOn(object sender, EventArgs e);
		public event AlarmBeeperOn BeeperOn;

		public delegate void AlarmBeeperOff(object sender, EventArgs e);
		public event AlarmBeeperOff BeeperOff;

		/// <summary>
		/// The dictionary is filled from the alarm log before drawing, because ShowAlarmsOnGui
		/// replays only what the dictionary holds.
		/// </summary>
		public void Start()
		{
			CheckForRaisedAlarms();
			ShowAlarmsOnGui();
		}

		private AlarmLogFilter _currentFilter = AlarmLogFilter.New;

		private Point _logFormLocation = Point.Empty;
		public Point LogFormLocation
		{
			get { return _logFormLocation; }
			set { _logFormLocation = value; }
		}

		public bool LogFormVisible
		{
			get
			{
				// Null while the log form is closed.
				return _logForm != null && _logForm.Visible;
			}
		}

		/// <summary>
		/// Read only.  Indicates whether the control panel form is visible or not
		/// </summary>
		public bool ControlPanelFormVisible
		{
			get
			{
				bool result = false;
				lock (_panelFormLock) // The GUI thread may be wanting to use the shared object, so we will be using
					// a familiar lock object
				{
					result = _controlPanelForm.Visible;
				}
				return result;
			}
		}

		public AlarmControlPanelForm ControlPanel
		{
			get { return _controlPanelForm; }
		}

		public Theme CurrentTheme
		{
			get { return _currentTheme; }
			set
			{
				_currentTheme = value;
				RefreshTheme();
			}
		}

		public bool UseCPGUI
		{
			get { return _useCPGUI; }
			set { _useCPGUI = value; }
		}

		public void DoAlarmStateChange(string alarmID,
			AttributeSetting majorVisualNotification,
			AttributeSetting minorVisualNotification,
			AttributeSetting clearsAfterTimeout,
			int timeOut,
			AlarmLevel alarmLevel, 
			Audible audible, 
			State state, 
			string message,
			string[] alarmValues,
			string alarmUnits,
			AttributeSetting userSettable
			)
		{
			// The arguments must stay in the order AlarmStateChangeDelegate declares; they are
			// bound by position.
			SingletonApplicationContext.Invoke(new AlarmStateChangeDelegate(CallAlarmStateChange), true,
				new object[]
					{
						alarmID, majorVisualNotification,
						minorVisualNotification, clearsAfterTimeout,
						timeOut, alarmLevel, audible,
						state, message, alarmValues,
						alarmUnits, userSettable
					});
		}



		/// <summary>
		/// Set to a default cursor, so that when logging into the overlay
		/// the cursor is correct
		/// </summary>
		public Cursor DefaultCursor
		{
			set { _defaultCursor = value; }
		}

		public void ShutDown()
		{
			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose, 
				"AlarmUserInterfaceController::Shutdown");

			// Timeout timers are disposed before the dictionary is cleared so they stop firing
			// after shutdown.
			foreach (RaisedAlarm alarm in _currentRaisedAlarms.Values)
			{
				alarm.DisposeTimer();
			}
			_currentRaisedAlarms.Clear();
			// Hides whichever form reports no alarms; the main timer is then stopped explicitly
			// regardless of the result.
			DoStopCheck();
			StopMainTimer();
			_mainTimer.Elapsed -= new ElapsedEventHandler(_mainTimer_Tick);
			_AlarmBeeper.Dispose();
			CloseLogForm();
		}

		public KeyEventHandler KeyDown
		{
			get { return _keyDown; }
			set
			{
				// The forms are created in the constructor, so the handler is attached here
				_controlPanelForm.KeyDown -= _keyDown;
				_iconDisplayForm.KeyDown -= _keyDown;
				_keyDown = value;
				_controlPanelForm.KeyDown += _keyDown;
				_iconDisplayForm.KeyDown += _keyDown;
			}
		}

	
		/// <summary>
		/// One entry per key; dynamic alarms are keyed by ID plus first value. AddAlarm and
		/// RemoveAlarm change it under _alarmLock.
		/// </summary>
		private IDictionary<string, RaisedAlarm> _currentRaisedAlarms =
				new Dictionary<string, RaisedAlarm>();

		private delegate void ShowAlarms();

		private class AlarmTimedOutEventArgs : EventArgs
		{
			public readonly string AlarmID = string.Empty;
			public AlarmTimedOutEventArgs(string alarmID)
			{
				AlarmID = alarmID;
			}
		}

		/// <summary>
		/// Snapshot of one raised alarm's settings. It owns an optional one-shot timeout timer, so
		/// whoever drops an instance must call DisposeTimer.
		/// </summary>
		private class RaisedAlarm
		{
			public readonly string AlarmID;
			public readonly AttributeSetting MajorVisualNotification;
			public readonly AttributeSetting MinorVisualNotification;
			public readonly AttributeSetting ClearsAfterTimeout;
			public readonly int TimeOut;
			public readonly AlarmLevel AlarmLevel;
			public readonly Audible Audible;
			public readonly State State;
			public readonly string Message;
			public readonly string[] AlarmValues;
			public readonly string AlarmUnits;
			public readonly AttributeSetting UserSettable;


			public delegate void AlarmTimeOutElapsedEventHandler(object sender, AlarmTimedOutEventArgs args);

			private System.Threading.Timer _TimeoutTimer;
			public event AlarmTimeOutElapsedEventHandler TimeOutElapsed;

			public RaisedAlarm(string alarmID, AttributeSetting majorVisualNotification,
				AttributeSetting minorVisualNotification, AttributeSetting clearsAfterTimeout,
				int timeOut, AlarmLevel alarmLevel, Audible audible, State state,
				string message, string[] alarmValues, string alarmUnits,
				AttributeSetting userSettable)
			{
				AlarmID = alarmID;
				MajorVisualNotification = majorVisualNotification;
				MinorVisualNotification = minorVisualNotification;
				ClearsAfterTimeout = clearsAfterTimeout;
				TimeOut = timeOut;
				AlarmLevel = alarmLevel;
				Audible = audible;
				State = state;
				Message = message;
				AlarmValues = alarmValues;

				// message must not be null, since Contains is called on it. Messages carrying
				// "_NoData" drop their units.
				if (message.Contains("_NoData"))
				{
					AlarmUnits = string.Empty;
				}
				else
				{
					AlarmUnits = alarmUnits;
				}


				UserSettable = userSettable;

				if (clearsAfterTimeout == AttributeSetting.Yes)
				{
					// One-shot timer: a period of -1 means it fires once, after timeOut seconds,
					// on a thread-pool thread. For timeOut = 30 the due time is 30000 ms; 0 fires
					// at once, and a timeOut above 2147483 overflows the int multiplication.
					_TimeoutTimer =
						new System.Threading.Timer(
						new System.Threading.TimerCallback(RaiseTimeOutElapsed),
						null, timeOut * 1000, -1);
				}
			}

			private void RaiseTimeOutElapsed(object state)
			{
				if (TimeOutElapsed != null)
				{
					TimeOutElapsed(this, new AlarmTimedOutEventArgs(this.AlarmID));
				}
			}

			public void DisposeTimer()
			{
				if (_TimeoutTimer != null)
				{
					_TimeoutTimer.Dispose();
				}
			}
		}

		private delegate void
			AlarmStateChangeDelegate(string alarmID, AttributeSetting majorVisualNotification,
				AttributeSetting minorVisualNotification, AttributeSetting clearsAfterTimeout, int timeOut,
				AlarmLevel alarmLevel, Audible audible, State state, string message, string[] alarmValues,
				string alarmUnits, AttributeSetting userSettable);
		/// <summary>
		/// To be created during the constructor and handles UI display of alarms
		/// </summary>


		private void CreateForms()
		{
			_controlPanelForm = new AlarmControlPanelForm();
			_controlPanelForm.Cursor = _defaultCursor;
			_controlPanelForm.FormTitleText = LT.Get("Alarm Notification").ToUpper(); ;
			_controlPanelForm.AlarmAcknowledged
					+= new AlarmAcknowledgeEventHandler(AlarmAcknowledged);
			_controlPanelForm.AlarmsAllAcknowledged
					+= new EventHandler(_controlPanelForm_AlarmsAllAcknowledged);

			_controlPanelForm.AlarmSwitchedOff
				+= new AlarmSwitchOffEventHandler(AlarmSwitchedOff);

			// If the key down event is non null, then register it now in the constructor
			if (_keyDown != null)
			{
				_controlPanelForm.KeyDown += _keyDown;
			}

			// Create the Icon display form and register
			_iconDisplayForm = new AlarmIconDisplayForm();
			// The icon form is hosted as a child control of the main form, not as its own window.
			_mainForm.Controls.Add(_iconDisplayForm);
			_iconDisplayForm.Cursor = _defaultCursor;
			// If the key down event is non null, then register it now
			if (_keyDown != null)
			{
				_iconDisplayForm.KeyDown += _keyDown;
			}

		}
		private void _AlarmBeeper_SoundOn(object sender, EventArgs e)
		{
			if (BeeperOn != null)
			{
				BeeperOn(this, EventArgs.Empty);
			}
		}

		private void _AlarmBeeper_SoundOff(object sender, EventArgs e)
		{
			if (BeeperOff != null)
			{
				BeeperOff(this, EventArgs.Empty);
			}
		}

		private void CheckForRaisedAlarms()
		{
			AlarmLog alarmLog = (AlarmLog)
				DataCache.Instance.GetDataSet(typeof(AlarmLog).FullName, true);

			AlarmConfiguration alarmConfigurationSet = (AlarmConfiguration)
				DataCache.Instance.GetDataSet(typeof(AlarmConfiguration).FullName);

			string filterString = (_currentFilter == AlarmLogFilter.New)
				? "AlarmState = 'Triggered'" : string.Empty;

			// Newest rows come first, and AddAlarm keeps the first entry for a key, so when the
			// log holds several rows for one alarm ID the newest row's settings win.
			DataView view = new DataView(alarmLog.Tables["AlarmEventLog"], 
				filterString, "AlarmTriggeredDateTime DESC", DataViewRowState.CurrentRows);

			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"Checking for raised alarms, found :" + view.Count);

			if (view.Count > 0)
			{
				foreach (DataRowView row in view)
				{
					string alarmID = (string)row["AlarmID"];
											
					string alarmMessageID = (string)row["AlarmMessageID"];
					// Values are stored pipe-separated, e.g. "3|40" becomes { "3", "40" }.
					string[] alarmVals = ((string)row["AlarmValues"]).Split(new char[] { '|' });

					// Every logged alarm ID needs a configuration row; FindByAlarmID returns null
					// otherwise and the next line throws.
					AlarmConfiguration.AlarmRow alarmRow
						= alarmConfigurationSet.Alarm.FindByAlarmID(alarmID);

					// Enum.Parse throws ArgumentException unless the configured text names an enum
					// member, so one bad configuration string aborts the whole load.
					if ((AttributeSetting)Enum.Parse(typeof(AttributeSetting),
						alarmRow.AlarmOn) == AttributeSetting.No)
					{
						continue;
					}
					AttributeSetting majorVisualNotification
						= (AttributeSetting)Enum.Parse(typeof(AttributeSetting),
						alarmRow.MajorVisualNotication);

					AttributeSetting minorVisualNotification
						= (AttributeSetting)Enum.Parse(typeof(AttributeSetting),
						alarmRow.MinorVisualNotification);


					AttributeSetting clearsAfterTimeout
						= (AttributeSetting)Enum.Parse(typeof(AttributeSetting),
						alarmRow.ClearsAfterTimeout);

					int timeOut = Convert.ToInt32(alarmRow.TimeoutInSeconds);

					AlarmLevel alarmLevel
						= (AlarmLevel)Enum.Parse(typeof(AlarmLevel),
						alarmRow.AlarmLevel);

					Audible audible
						= (Audible)Enum.Parse(typeof(Audible),
						alarmRow.AudibleSetting);

					// The as cast turns a DBNull unit into null, which is then replaced with an
					// empty string.
					string alarmUnit = row["AlarmUnit"] as string;
					if (alarmUnit == null)
					{
						alarmUnit = string.Empty;
					}

					AttributeSetting userSettable
						= (AttributeSetting)Enum.Parse(typeof(AttributeSetting),
						alarmRow.UserSettable);

					// Dynamic alarms are keyed by ID plus their first value, the same as in
					// CallAlarmStateChange, so a later acknowledgement finds this entry. For ID
					// "Temp" with values "3|40" the key is "Temp3".
					if (AlarmDynamicList.IsDynamic(alarmID) && (alarmVals.Length > 0))
					{
						alarmID = alarmID + alarmVals[0];
					}
					// Logged rows are re-raised as Triggered whatever their logged state.
					RaisedAlarm raisedItem = new RaisedAlarm(alarmID,
						majorVisualNotification, minorVisualNotification, clearsAfterTimeout, timeOut,
						alarmLevel, audible, State.Triggered,
						alarmMessageID, alarmVals, alarmUnit, userSettable);

					AddAlarm(raisedItem);
				}
			}
		}

		/// <summary>
		/// Draws the current alarms that are active, can be used at the design
		/// level for when switching UI's say.
		/// </summary>
		private void ShowAlarmsOnGui()
		{
			Predicate<RaisedAlarm> filterForActiveAlarms
				= item => true;

			DoActionPerItems<RaisedAlarm>.DoActionCallback getAlarmStateForItem
				= item => {
					// Each stored alarm is replayed through the normal state-change path to redraw
					// the forms; AddAlarm ignores re-adding an existing key.
					DoAlarmStateChange(item.AlarmID,
					item.MajorVisualNotification, item.MinorVisualNotification,
					item.ClearsAfterTimeout, item.TimeOut, item.AlarmLevel,
					item.Audible, item.State, item.Message,
					item.AlarmValues, item.AlarmUnits, item.UserSettable);
				};

			DoActionPerItems<RaisedAlarm>.Execute(_currentRaisedAlarms, filterForActiveAlarms, 
				getAlarmStateForItem);
		}

		private void StopMainTimer()
		{
			_mainTimer.Stop();
		}

		private void StartMainTimer()
		{
			_mainTimer.Start();
		}

		/// <summary>
		/// Raises ProcessingStart and ticks the icon display.
		/// </summary>
		private void _mainTimer_Tick(object sender, EventArgs e)
		{
			if (ProcessingStart != null)
			{
				// ProcessingStart passes null event args, so handlers must not read e.
				ProcessingStart(this, null);
			}

			if (_iconDisplayForm != null)
			{
				_iconDisplayForm.DoTick();
			}
		}

		private void _mainTimer_TickTock(object sender)
		{
			_mainTimer_Tick(sender, EventArgs.Empty);
		}

		/// <summary>
		/// Delegate calls that either raise new alarms, or acknowledge old ones
		/// </summary>
		private void CallAlarmStateChange(string alarmID, AttributeSetting majorVisualNotification,
			AttributeSetting minorVisualNotification, AttributeSetting clearsAfterTimeout, int timeOut,
			AlarmLevel alarmLevel, Audible audible, State state, string message, string[] alarmValues,
			string alarmUnits, AttributeSetting userSettable)
		{
			if (!_IsInitialised)
			{
				return;
			}

			string alarmIDToUse = alarmID;

			if (AlarmDynamicList.IsDynamic(alarmID))
			{
				if ((alarmValues != null) && (alarmValues.Length > 0))
				{
					alarmIDToUse = alarmID + alarmValues[0];
				}

				TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
					string.Format("Alarm is dynamic :old id={0}, new id={1}",
					alarmID, alarmIDToUse));
			}

			// Only Triggered and Acknowledged are handled; any other state is logged and throws.
			switch (state)
			{
				case State.Triggered:
					RaisedAlarm raisedItem
						= new RaisedAlarm(alarmIDToUse, majorVisualNotification,
						minorVisualNotification, clearsAfterTimeout, timeOut,
						alarmLevel, audible, state, message, alarmValues,
						alarmUnits, userSettable);
					AddAlarm(raisedItem);
					// Once gives a single non-continuous beep here; the continuous sound is
					// decided below from the whole raised set.
					if (audible == Audible.Once)
					{
						_AlarmBeeper.StartNonContinuousAlarm();
					}
					break;

				case State.Acknowledged:
					RemoveAlarm(alarmIDToUse);
					break;

				default:
					TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
						string.Format(
						"Unhandled alarm state:alarmid={0}, state={1}", alarmID, state));
					throw new InvalidOperationException("Unhandled alarm state");
			}

			// Without a theme the beeper and forms are left alone, but the dictionary change above
			// stands.
			if (_currentTheme == null)
			{
				return;
			}

			try
			{
				// The continuous sound follows the whole set: it runs while any raised alarm is
				// Continuous and stops once none is. Beeper failures are published and swallowed
				// so the forms below still update.
				if (ContinuousAudibleAlarmRaised)
				{
					_AlarmBeeper.StartContinuousAudibleAlarm();
				}
				else
				{
					_AlarmBeeper.StopContinuousAudibleAlarm();
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}


			if (majorVisualNotification == AttributeSetting.Yes && _useCPGUI)
			{
				// The panel is not shown over an open log form, but it still receives the change
				// so its list stays current.
				if (_logForm == null || (_logForm != null && !_logForm.Visible))
				{
					SetPanelFormState(true);
				}
				
				_controlPanelForm.DoAlarmStateChange(alarmIDToUse, state, alarmLevel,
					message, alarmValues, alarmUnits, userSettable);
			}

			if (minorVisualNotification == AttributeSetting.Yes)
			{
				SetIconFormState(true);
				_iconDisplayForm.DoAlarmStateChange(alarmIDToUse, state);

			}

			// Now check to see whether both forms are closed, and if they are
			// close this one too !!
			DoStopCheck();

			if (_logForm != null && _logForm.Visible)
			{
				_logForm.DoReloadGrid();
			}
		}

		/// <summary>
		/// The idea here is to open the log form as a modeless (make it even 'more' modeless)
		/// version of a form !!  So slap it on top where applicable to the other two forms.
		/// </summary>
		/// <param name="pane">The dialog manager that hosts the log form</param>
		public void ToggleLogForm(IDialogManager pane)
		{
			//  This is the action of toggling on Log Form
			if (_logForm == null)
			{
				// The theme is captured at creation; later changes reach the form through
				// RefreshTheme.
				_logForm = new AlarmLogForm(_currentTheme);
				_logForm.Cursor = _defaultCursor;


				_logForm.ReturnClicked += new EventHandler(_logForm_ReturnClicked);

				_logForm.AlarmAcknowledged += new AlarmAcknowledgeEventHandler(_logForm_AlarmAcknowledged);

				_logForm.EditAlarmStarted += new EventHandler(_logForm_EditAlarmStarted);

				_logForm.EditAlarmEnded += new EventHandler(_logForm_EditAlarmEnded);

				_logForm.AlarmsAcknowledgeAll += new EventHandler(_logForm_AlarmsAcknowledgeAll);

				// The panel is hidden while the log form is open.
				SetPanelFormState(false);
				_logForm.RefreshData();
				//  Process the request

				pane.RegisterDialog(_logForm);
				// The dialog is opened by key, so it must be registered first.
				pane.OpenDialog(_logForm.Key);
			}
			else
			{
				CloseLogForm();

				// Get the other forms on top if they have alarms !
				bool showingSomething = DoStopCheck();
				// Only forms that still hold alarms are brought back once the log form closes.
				if (showingSomething)
				{
					if (_controlPanelForm.HasAlarms)
					{
						SetPanelFormState(true);
					}
					if (_iconDisplayForm.HasAlarms)
					{
						SetIconFormState(true);
					}
				}
			}
		}

		/// <summary>
		/// Closes the alarm log form if it is visible.
		/// </summary>
		public void CloseLogFormIfVisible()
		{
			if (_logForm != null && _logForm.Visible)
			{
				CloseLogForm();
			}
		}

		private void _logForm_EditAlarmEnded(object sender, EventArgs e)
		{
			StartMainTimer();
		}

		private void _logForm_EditAlarmStarted(object sender, EventArgs e)
		{
			// The main timer is paused while an alarm is edited in the log form, so no tick or
			// ProcessingStart fires mid-edit.
			StopMainTimer();
		}

		private void CloseLogForm()
		{
			if (_logForm != null)
			{
				_logForm.Invalid = true;

				//Unregister for events
				_logForm.ReturnClicked -= new EventHandler(_logForm_ReturnClicked);
				// Removing a newly built delegate works because delegates compare by target and
				// method.
				_logForm.AlarmAcknowledged -= new AlarmAcknowledgeEventHandler(_logForm_AlarmAcknowledged);
				_logForm.AlarmsAcknowledgeAll -= new EventHandler(_logForm_AlarmsAcknowledgeAll);
				_logForm.EditAlarmStarted -= new EventHandler(_logForm_EditAlarmStarted);
				_logForm.EditAlarmEnded -= new EventHandler(_logForm_EditAlarmEnded);

				// This allows for the navigation of sub dialogs from the alarm log form
				// which is initiated if messages have cut off text
				_logForm.DialogManager.CloseSubdialogs(_logForm.Key, true);
				_logForm.DialogManager.CloseDialog();

				// Null marks the log form as closed; ToggleLogForm and the visibility checks rely
				// on it.
				_logForm = null;
			}
		}

		/// <summary>
		/// Adds a raised alarm to the list, unless it is already present.
		/// Note here left 'sharing' of _currentRaisedAlarms with the GUI thread.
		/// </summary>
		/// <param name="alarm">The alarm to add</param>
		private bool AddAlarm(RaisedAlarm alarm)
		{
			bool added = false;

			lock (_alarmLock)
			{
				TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
					"Adding alarm :" + alarm.AlarmID);

				// A duplicate ID keeps the alarm already stored; the new instance's timer is
				// disposed so it cannot acknowledge the stored alarm later, and false is returned.
				if (_currentRaisedAlarms.ContainsKey(alarm.AlarmID))
				{
					TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
						"Not adding alarm, already present :" + alarm.AlarmID);
					alarm.DisposeTimer();
				}
				else
				{
					_currentRaisedAlarms.Add(alarm.AlarmID, alarm);
					alarm.TimeOutElapsed
						+= new RaisedAlarm.AlarmTimeOutElapsedEventHandler(raisedAlarm_TimeOutElapsed);
					added = true;
				}
			}

			return added;
		}

		/// <summary>
		/// Once an alarm has been cleared, this removes it from the list.
		/// Note here left 'sharing' of _currentRaisedAlarms with the GUI thread
		/// </summary>
		/// <param name="alarmID">The id of the alarm to remove</param>
		private void RemoveAlarm(string alarmID)
		{
			lock (_alarmLock)
			{
				RaisedAlarm raisedItem = null;
				if (_currentRaisedAlarms.TryGetValue(alarmID, out raisedItem))
				{
					TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
						string.Format("Removing alarm :{0}", alarmID));

					// Unsubscribing before disposing means a callback already queued on the thread
					// pool raises nothing for an alarm that is gone.
					raisedItem.TimeOutElapsed
						-= new RaisedAlarm.AlarmTimeOutElapsedEventHandler(raisedAlarm_TimeOutElapsed);
					raisedItem.DisposeTimer();

					_currentRaisedAlarms.Remove(alarmID);
				}
				else
				{
					TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
						string.Format("Cannot remove alarm not in list :{0}", alarmID));
				}
			}
		}

		private delegate void AcknowledgeAlarmOnGui(string alarmID);

		private AcknowledgeAlarmOnGui AcknowledgeAlarmGuiThread()
		{
			return (alarmID) =>
			{
				AcknowledgeAlarm(alarmID);
			};
		}


		/// <summary>
		/// Performs a check on whether there are any alarms left to display, under the same
		/// framework as the DoAlarmStateChange - returns true if there are still alarms to
		/// display, false otherwise
		/// </summary>
		private bool DoStopCheck()
		{
			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"Stop check - what views can I close");

			bool anyVisibleForm = false;
			// A form without alarms is hidden; the main timer runs while either form still has
			// some.
			if (_controlPanelForm.HasAlarms)
			{
				TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
					"Panel view has alarms");
				anyVisibleForm = true;
			}
			else
			{
				TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
					"Panel view has no alarms - CLOSE");
				SetPanelFormState(false);
			}

			if (_iconDisplayForm.HasAlarms)
			{
				TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
					"Icon view has alarms");
				anyVisibleForm = true;
			}
			else
			{
				TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
					"Icon view has no alarms - CLOSE");
				SetIconFormState(false);
			}

			if (anyVisibleForm)
			{
				StartMainTimer();
			}
			else
			{
				StopMainTimer();
			}
			return anyVisibleForm;
		}

		private void RefreshTheme()
		{
			if (_controlPanelForm != null)
			{
				_controlPanelForm.CurrentTheme = _currentTheme;
			}
			if (_iconDisplayForm != null)
			{
				_iconDisplayForm.CurrentTheme = _currentTheme;
			}
			if (_logForm != null)
			{
				_logForm.CurrentTheme = _currentTheme;
			}
		}

		/// <summary>
		/// From the Control Panel Form !!!!
		/// </summary>
		private void AlarmAcknowledged(object sender, AlarmUIEventArgs e)
		{
			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"Control panel form - Acknowledge clicked :" + e.AlarmID);

			AcknowledgeAlarm(e.AlarmID);
		}

		/// <summary>
		/// From the Control Panel Form !!!!
		/// </summary>
		private void AlarmSwitchedOff(object sender, AlarmUIEventArgs e)
		{
			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"Control panel form - Switch off alarm clicked :" + e.AlarmID);

			SwitchAlarmOff(e.AlarmID);
		}

		/// <summary>
		/// Allows for the clearing of a specified alarm via the model server
		/// </summary>
		/// <param name="alarmID">The id of the alarm to clear</param>
		private bool ClearAlarm(string alarmID)
		{
			// Failures come back through executionException instead of being thrown; they are
			// published and reported as false.
			ICommand cmd = new ClearAlarmCmd(alarmID);
			Exception executionException;
			ModelServerFacade.TryExecuteCommand(cmd, out executionException);

			if (executionException != null)
			{
				ExceptionManager.Publish(executionException);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Clears down the alarm when it's acknowledged...
		/// </summary>
		/// <param name="alarmID">The id of the alarm to acknowledge</param>
		private void AcknowledgeAlarm(string alarmID)
		{
			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"Acknowledging alarm :" + alarmID);

			// The alarm is cleared on the model server first; local removal and form updates
			// follow only on success, so a failed clear leaves it raised.
			if (ClearAlarm(alarmID))
			{
				if (_iconDisplayForm != null)
				{
					_iconDisplayForm.DoAlarmStateChange(alarmID, State.Acknowledged);
				}
				RemoveAlarm(alarmID);
				DoStopCheck();

				TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
					"Acknowledge success:" + alarmID);
			}
			else
			{
				TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"Acknowledge failure :" + alarmID);
			}
		}

		/// <summary>
		/// Only the cached configuration row is changed; the raised alarm stays in the dictionary
		/// and on the forms.
		/// </summary>
		private void SwitchAlarmOff(string alarmID)
		{
			IDictionary rowProperties = new System.Collections.Specialized.ListDictionary();
			rowProperties.Add("AlarmOn", "N");

			try
			{
				DataCache.Instance.AccessDataCache(
					new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { alarmID }, rowProperties));
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}

		}

		/// <summary>
		/// All alarms acknowledged, the log form does this as well
		/// </summary>
		private void _controlPanelForm_AlarmsAllAcknowledged(object sender, EventArgs e)
		{
			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"Control panel form - All Alarms Acknowledge clicked");

			// Only the panel is hidden; the dictionary and the model server are not touched here.
			SetPanelFormState(false);
		}
		private void _logForm_ReturnClicked(object sender, EventArgs e)
		{
			CloseLogForm();
			if (_currentRaisedAlarms.Count > 0)
			{
				ShowAlarmsOnGui();
			}
		}

		/// <summary>
		/// From the Logged Alarm Form !!!
		/// </summary>
		private void _logForm_AlarmAcknowledged(object sender, AlarmUIEventArgs e)
		{
			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"Log form - Acknowledge clicked :" + e.AlarmID);
			AcknowledgeAlarm(e.AlarmID);
		}

		/// <summary>
		/// From the Logged Alarm Form - ALL ALARMS
		/// </summary>
		private void _logForm_AlarmsAcknowledgeAll(object sender, EventArgs e)
		{
			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"Log form - All Alarms Acknowledge clicked");

			// Keys are copied under the lock and acknowledged after it is released:
			// AcknowledgeAlarm removes entries, which would break a live enumeration, and its
			// model server command then runs without holding _alarmLock.
			List<string> activeAlarms = new List<string>();

			lock (_alarmLock)
			{
				foreach (KeyValuePair<string, RaisedAlarm> entry in _currentRaisedAlarms)
				{
					activeAlarms.Add(entry.Key);
				}
			}

			foreach(string alarm in activeAlarms)
			{
				AcknowledgeAlarm(alarm);
			}
		}

		private void raisedAlarm_TimeOutElapsed(object sender, AlarmTimedOutEventArgs args)
		{
			TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Verbose,
				"Alarm timed out:" + args.AlarmID);

			// The timeout fires on a thread-pool thread, so the acknowledgement goes through
			// SingletonApplicationContext instead of touching the forms here.
			SingletonApplicationContext.Invoke(AcknowledgeAlarmGuiThread(), false, args.AlarmID);
		}

		private delegate void SetFormStateDelegate(bool activate);

		/// <summary>
		/// Thread safe method for setting the panel form state
		/// </summary>
		/// <param name="activate">True to show the form, false to hide it</param>
		private void SetPanelFormState(bool activate)
		{
			// InvokeRequired is true off the form's creating thread; the call is then marshalled
			// instead of run here.
			if (_controlPanelForm.InvokeRequired)
			{
				SingletonApplicationContext.Invoke(
					new SetFormStateDelegate(SafeSetPanelFormState), false, activate);
				return;
			}

			SafeSetPanelFormState(activate);
		}

		private void SafeSetPanelFormState(bool activate)
		{
			lock (_panelFormLock)
			{
				if (activate)
				{
					if (_currentTheme != null)
					{
						// The panel is a top-level window, so the theme point is converted from
						// main-form client coordinates to screen coordinates; the icon form is a
						// child control of the main form and uses its point unconverted.
						_controlPanelForm.Location = SingletonApplicationContext.MainForm.PointToScreen(
							_currentTheme.GetLocation(ThemeLocation.FloatingAlarmControlPanel));
						_controlPanelForm.CurrentTheme = _currentTheme;
					}

					_controlPanelForm.TopLevel = true;
					_controlPanelForm.Show();
				}
				else
				{
					_controlPanelForm.Hide();
				}
			}
		}

		/// <summary>
		/// Thread safe method for setting the icon form state
		/// </summary>
		/// <param name="activate">True to show the form, false to hide it</param>
		private void SetIconFormState(bool activate)
		{
			if (_iconDisplayForm.InvokeRequired)
			{
				SingletonApplicationContext.Invoke(
					new SetFormStateDelegate(SafeSetIconFormState), false, activate);
				return;
			}

			SafeSetIconFormState(activate);
		}

		private void SafeSetIconFormState(bool activate)
		{
			lock (_iconFormLock)
			{
				if (activate)
				{
					if (_currentTheme != null)
					{
						_iconDisplayForm.Location = _currentTheme.GetLocation(ThemeLocation.OverlayAlarmIconPanel);
						_iconDisplayForm.CurrentTheme = _currentTheme;
					}
					// Raises the icon form above the main form's other controls before showing it.
					_iconDisplayForm.BringToFront();
					_iconDisplayForm.Show();
				}
				else
				{
					_iconDisplayForm.Hide();
				}
			}
		}

		/// <summary>
		/// Does a scan through the raised alarms, and iterates until the first one with
		/// audible tag of continuous
		/// </summary>
		private bool ContinuousAudibleAlarmRaised
		{
			get
			{
				bool continuousAudible = false;
				lock (_alarmLock)
				{
					// Read under the same lock AddAlarm and RemoveAlarm use.
					foreach (RaisedAlarm alarm in _currentRaisedAlarms.Values)
					{
						if (alarm.Audible == Audible.Continuous)
						{
							continuousAudible = true;
							break;
						}
					}
				}

				return continuousAudible;
			}
		}
	}
}
