/*
 * Tests the alarm control panel and the icon form that the host shows for triggered alarms. Alarms
 * reach the panel through the model server, by the Trigger helper or by TriggerAlarm, or directly
 * through DoAlarmStateChange. The outcomes are read from the panel's labels, the alarm log states,
 * the recorded beeper events, the hardware helper's beeper and external alarm, and the shared
 * handlers. Acknowledging goes through the model server, so it changes the log only while the
 * master is online. Switch-off acts differently for guard zones, AIS proximity, the anchor and
 * plain alarms.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.HardwareServiceInterface;
using Torrimex.Obdatra.SetupProperties;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Obdatra.ServerStatusTracking;
using Torrimex.Obdatra.UI;
using Xunit;

namespace Torrimex.Obdatra.AlarmUserInterface.Tests
{
	public class ControlPanelTests : HostTest
	{
		[Fact]
		public void StartShowsTheTriggeredAlarmsOfTheLogThatAreSwitchedOn()
		{
			// The configuration is changed before the host starts, so the start-up reads it: guard
			// zone 2 has no major visual notification and the cross-track alarm is off, which
			// leaves two labels.
			Config("Radar.GuardZone2")["MajorVisualNotication"] = "N";
			Config("Nav.Waypoint.Next.XTE")["AlarmOn"] = "N";
			Trigger("Radar.GuardZone1", "1.5");
			Trigger("Radar.GuardZone2");
			Trigger("Nav.Waypoint.Next.XTE");
			Trigger("Vessel.Heading.Limits");

			StartHost();

			// The IDs are sorted because this test checks which labels appear, not their order.
			Assert.Equal(new[] { "Radar.GuardZone1", "Vessel.Heading.Limits" }, Labels.Select(label => label.AlarmID).OrderBy(id => id));
			Assert.True(Controller.ControlPanelFormVisible);
			Assert.True(Icons.HasAlarms);
		}

		[Fact]
		public void RaisedAlarmsShowTheMostUrgentOldestOnTopBlinkAndBeep()
		{
			StartHost();

			// The label ID joins the alarm ID to its first value, and the message fills in the
			// values and adds the unit in parentheses.
			ModelServer.ModelServerFacade.TriggerAlarm("AIS.Proximity", "Target {0} at {1}", new[] { "235000001", "0.3" }, "nm");
			Trigger("Nav.Waypoint.Next.XTE");

			Assert.Equal("AIS.Proximity235000001", Labels[0].AlarmID);
			Assert.Equal("Target 235000001 at 0.3 (nm)", Labels[0].AlarmMessage);
			// Blinking runs on timers, so WaitFor pumps the UI thread's messages until the icon
			// image appears.
			Assert.True(WaitFor(() => Icons.Visible && Icons.BackgroundImage != null));
			Assert.Equal(new[] { "Off", "On", "Off", "On" }, Beeps);
			// The fifth event is the Off that ends the beep of an alarm whose audible setting is
			// Once.
			Assert.True(WaitFor(() => Beeps.Count == 5), "a Once alarm's beep ends");
			Assert.Equal("Off", Beeps.Last());

			Trigger("AIS.DangerousAISObject", "235000002");

			Assert.Equal("AIS.DangerousAISObject235000002", Labels[0].AlarmID);
			// A dangerous AIS target goes to the top and sets the beeper duration to 255 and the
			// external alarm active; the tick key below acknowledges it and clears both.
			Assert.Equal(255, HardwareServiceHelper.CipController.BeeperDuration);
			Assert.True(HardwareServiceHelper.CipController.ExternalAlarmActive);

			Controller.ControlPanel.HandleTickKey();

			Assert.Equal("Off", Beeps.Last());
			Assert.False(HardwareServiceHelper.CipController.ExternalAlarmActive);
		}

		[Fact]
		public void AnAlarmRaisedOnThePanelFromAnotherThreadIsShownByTheUIThread()
		{
			StartHost();
			Trigger("Radar.GuardZone1");
			SynchronizationContext workerContext = null;
			Thread worker = new Thread(() =>
			{
				Controller.ControlPanel.DoAlarmStateChange("Vessel.Heading.Limits", State.Triggered, AlarmLevel.Red, "Heading {0}",
					new[] { "350" }, "deg", AttributeSetting.Yes);
				workerContext = SynchronizationContext.Current;
			});
			worker.Start();

			// WaitFor pumps the UI thread's messages, so any call the panel passes to that thread
			// can run while the worker waits on it.
			Assert.True(WaitFor(() => !worker.IsAlive));
			// Making a control on a thread gives that thread a Windows Forms context: none means the label was made on the UI thread
			Assert.Null(workerContext);
			Assert.Equal("Heading 350 (deg)", Labels[0].AlarmMessage);
		}

		[Fact]
		public void AcknowledgeClearsTheAlarmThroughTheModelServerAndHidesTheEmptyPanel()
		{
			StartHost();
			Trigger("Radar.GuardZone1");
			Trigger("Vessel.Heading.Limits");

			// The tick key acknowledges only the top label, here the guard zone alarm, and the
			// panel stays up for the heading alarm.
			Controller.ControlPanel.HandleTickKey();

			Assert.Equal(new[] { "Acknowledged" }, LogStates("Radar.GuardZone1"));
			Assert.Equal("Vessel.Heading.Limits", Labels.Single().AlarmID);
			Assert.True(Controller.ControlPanelFormVisible);

			// Acknowledging the last alarm empties the panel, which then hides along with the
			// icons.
			PanelButton("btnAcknowledge").PerformClick();

			Assert.Equal(new[] { "Acknowledged" }, LogStates("Vessel.Heading.Limits"));
			Assert.Empty(Labels);
			Assert.False(Controller.ControlPanelFormVisible);
			Assert.False(Icons.HasAlarms);
			Assert.False(Icons.Visible);
		}

		[Fact]
		public void TheHostsKeyHandlerSetAfterStartGetsTheKeysOfThePanelAndTheIcons()
		{
			StartHost();
			Trigger("Radar.GuardZone1");
			Trigger("Vessel.Heading.Limits");
			// The handler is set after StartHost; the test still expects both the panel and the
			// icons to call it.
			Controller.KeyDown = (sender, e) => Controller.ControlPanel.HandleTickKey();
			// OnKeyDown is protected, so reflection raises the key event as a real key press
			// would; each Enter acknowledges the alarm then on top.
			MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);

			onKeyDown.Invoke(Controller.ControlPanel, new object[] { new KeyEventArgs(Keys.Enter) });
			onKeyDown.Invoke(Icons, new object[] { new KeyEventArgs(Keys.Enter) });

			Assert.Equal(new[] { "Acknowledged" }, LogStates("Radar.GuardZone1"));
			Assert.Equal(new[] { "Acknowledged" }, LogStates("Vessel.Heading.Limits"));
		}

		[Fact]
		public void AcknowledgeKeepsTheAlarmWhenTheModelServerCannotClearIt()
		{
			StartHost();
			Trigger("Radar.GuardZone1");
			// With the master offline the model server cannot clear the alarm, so the log entry
			// stays Triggered and the icons still show.
			NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs = new MasterStatusChangedEventArgs(MasterStatusFlags.None);

			Controller.ControlPanel.HandleTickKey();

			Assert.Equal(new[] { "Triggered" }, LogStates("Radar.GuardZone1"));
			Assert.True(Icons.HasAlarms);
		}

		[Fact]
		public void SwitchOffTurnsOffTheGuardZoneTheAISSettingTheAnchorOrTheAlarm()
		{
			StartHost();
			Trigger("Radar.GuardZone1");

			Assert.Equal("Turn Off Guard Zone 1", PanelButton("btnSwitchOff").Text);
			// For a guard zone, switch-off turns the radar zone off and removes the label but
			// leaves the alarm's own AlarmOn at Y.
			PanelButton("btnSwitchOff").PerformClick();

			Assert.Equal(0, SharedModuleManager.RadarHandler.GZ1On);
			Assert.Equal("Y", Config("Radar.GuardZone1")["AlarmOn"]);
			Assert.Empty(Labels);

			Trigger("AIS.Proximity", "235000001");
			// The cross key acts as switch-off: for AIS proximity it clears the global setting and
			// acknowledges the entry.
			Controller.ControlPanel.HandleCrossKey();

			Assert.False(GlobalProperties.Instance.AISProximityAlarmOn);
			Assert.Equal(new[] { "Acknowledged" }, LogStates("AIS.Proximity"));

			SharedModuleManager.AnchorHandler.AnchorPointCreate(93);
			Config("Anchor")["AlarmOn"] = "Y";
			Trigger("Anchor");
			Assert.Equal("Set Alarm Off", PanelButton("btnSwitchOff").Text);
			// For the anchor, switch-off deletes the anchor and sets its alarm off.
			Controller.ControlPanel.HandleCrossKey();

			Assert.Equal(System.Guid.Empty, SharedModuleManager.AnchorHandler.AnchorID);
			Assert.Equal("N", Config("Anchor")["AlarmOn"]);

			Trigger("Vessel.Heading.Limits");
			// A plain alarm is switched off in its configuration, and the empty panel hides.
			Controller.ControlPanel.HandleCrossKey();

			Assert.Equal("N", Config("Vessel.Heading.Limits")["AlarmOn"]);
			Assert.False(Controller.ControlPanelFormVisible);
			// The radar zone and AIS setting are shared across tests, so they are switched back on
			// here.
			SharedModuleManager.RadarHandler.GZ1On = 1;
			GlobalProperties.Instance.AISProximityAlarmOn = true;
		}

		[Fact]
		public void AnAlarmTheUserCannotToggleHasNoSwitchOff()
		{
			StartHost();

			// An alarm the user cannot toggle gets no switch-off button, and the cross key leaves
			// its label in place.
			Controller.DoAlarmStateChange("Device.Fault", AttributeSetting.Yes, AttributeSetting.No, AttributeSetting.No, 0, AlarmLevel.Red,
				Audible.None, State.Triggered, "Device fault", new[] { string.Empty }, string.Empty, AttributeSetting.DeviceUserCanNotToggle);
			Controller.ControlPanel.HandleCrossKey();

			Assert.False(PanelButton("btnSwitchOff").Visible);
			Assert.Equal("Device fault", Labels.Single().AlarmMessage);
		}

		[Fact]
		public void AnAlarmThatClearsAfterATimeOutIsAcknowledgedByItself()
		{
			// The timeout is set as text before the host starts; WaitFor's three seconds give the
			// one-second timeout time to run on the UI thread's timers.
			Config("AIS.LostAISObject")["TimeoutInSeconds"] = "1";
			StartHost();

			Trigger("AIS.LostAISObject", "235000003");

			Assert.True(Icons.HasAlarms);
			Assert.True(WaitFor(() => !Icons.HasAlarms));
			Assert.Equal(new[] { "Acknowledged" }, LogStates("AIS.LostAISObject"));
		}

		[Fact]
		public void ThemeAndShutDownReachEveryForm()
		{
			StartHost();
			Theme theme = new Theme();
			Trigger("AIS.DangerousAISObject", "235000002");
			Controller.ToggleLogForm(Pane);
			// All three forms are shrunk to 1×1 first, so the size checks below prove that setting
			// the theme resized each one.
			Controller.ControlPanel.Size = Icons.Size = TopDialog.Size = new System.Drawing.Size(1, 1);

			Controller.CurrentTheme = theme;

			Assert.Equal(theme.GetSize(ThemeSize.SmallForm), Controller.ControlPanel.Size);
			Assert.Equal(theme.GetSize(ThemeSize.AlarmIcons), Icons.Size);
			Assert.Equal(theme.GetSize(ThemeSize.Dialog), TopDialog.Size);

			// Shutdown closes the log, removes its dialog from the pane, sets the beeper frequency
			// to 0 and ends with an Off event.
			Controller.ShutDown();

			Assert.False(Controller.LogFormVisible);
			Assert.Null(TopDialog);
			Assert.Equal(0, HardwareServiceHelper.CipController.BeeperFrequency);
			Assert.Equal("Off", Beeps.Last());
		}
	}
}
