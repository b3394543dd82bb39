/*
 * Opens the alarm setup panel from the log's buttons and tests its editors. Selecting a row loads
 * that alarm's settings into the menu buttons, and each editor's OK commits to the alarm
 * configuration row while Cancel leaves it as it was. Angles wrap round 360 degrees, distances are
 * shown in metres and stored in nautical miles, and the Off/On switch also reaches the shared
 * radar, AIS and anchor handlers. Tests that change those handlers set them back at the end,
 * because the base class resets only the data cache and the master status.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.SharedLocalModules;
using Xunit;

namespace Torrimex.Obdatra.AlarmUserInterface.Tests
{
	public class AlarmSetupTests : HostTest
	{
		/// <summary>
		/// Starts the host, opens the log and clicks the given log button; the dialog then on top
		/// is the setup panel.
		/// </summary>
		private NavDialog OpenSetup(string logButton)
		{
			StartHost();
			Controller.ToggleLogForm(Pane);
			Click(TopDialog.DialogMenu.GetButton(logButton));
			return TopDialog;
		}

		private static MultiButton Button(NavDialog setup, string name)
		{
			return setup.DialogMenu.GetButton("AlarmSetupPanel", name);
		}

		/// <summary>
		/// Clicks a setup button, then each named sub-button in turn, searched depth-first through
		/// the whole menu; names such as "UP|10" step the editor's value by that amount.
		/// </summary>
		private static void Press(NavDialog setup, string button, params string[] subButtons)
		{
			Click(Button(setup, button));
			foreach (string subButton in subButtons)
			{
				Click(Find<Button>(setup.DialogMenu, subButton));
			}
		}

		[Fact]
		public void EditAlarmsSetsTheSelectedAlarmAndReturnsToTheLog()
		{
			NavDialog setup = OpenSetup("btnGotoEditAlarmsPanel");
			List<Control> rows = Rows(setup);

			// The rows keep this fixed order, which is not alphabetical, so the tests address
			// alarms by index: 2 is the AIS proximity alarm, 4 the cross-track alarm, 5 the
			// heading alarm and 7 guard zone 2.
			Assert.Equal(new[] { "AIS.DangerousAISObject", "AIS.LostAISObject", "AIS.Proximity", "Anchor", "Nav.Waypoint.Next.XTE",
				"Vessel.Heading.Limits", "Radar.GuardZone1", "Radar.GuardZone2" }, rows.ConvertAll(row => row.Name));
			// Cells give the alarm's name, its display unit and whether it is on.
			Assert.Equal("Heading Limits | deg | On", Cells(rows[5]));

			Click(rows[5]);

			Assert.Equal("350", Button(setup, "btnSetUpper").AdditionalButtonText);
			Assert.Equal("10", Button(setup, "btnSetLower").AdditionalButtonText);
			Assert.Equal("10", Button(setup, "sldSetDelay").AdditionalButtonText);
			Assert.Equal(0, Button(setup, "btnNoData").CurrentSelectedChildIndex);
			Assert.Equal(1, Button(setup, "btnAudible").CurrentSelectedChildIndex);

			Press(setup, "btnOffOn");
			// The upper limit goes from 350 to 360, which wraps to 0, so 0.0 is stored; the lower
			// goes from 10 to -1, which wraps to 359.
			Press(setup, "btnSetUpper", "UP|10", "OK");
			Press(setup, "btnSetLower", "DOWN|10", "DOWN|1", "OK");
			Press(setup, "sldSetDelay");
			// Setting the slider updates the button text at once; the OK below commits it.
			Find<TrackBar>(setup.DialogMenu).Value = 20;
			Assert.Equal("20", Button(setup, "sldSetDelay").AdditionalButtonText);
			Click(Find<Button>(setup.DialogMenu, "OK"));
			Press(setup, "btnNoData");
			Press(setup, "btnAudible", "Continuous");

			Assert.Equal("Heading Limits | deg | Off", Cells(rows[5]));
			Assert.Equal("N", Config("Vessel.Heading.Limits")["AlarmOn"]);
			// Limits are stored in the invariant unit, radians, while degrees are shown: 359
			// degrees is stored as 359π/180.
			Assert.Equal(0.0, (double)Config("Vessel.Heading.Limits")["InvariantUpperLimit"], 6);
			Assert.Equal(359 * Math.PI / 180, (double)Config("Vessel.Heading.Limits")["InvariantLowerLimit"], 6);
			Assert.Equal(20, Config("Vessel.Heading.Limits")["Delay"]);
			Assert.Equal("N", Config("Vessel.Heading.Limits")["AlarmIfNoData"]);
			Assert.Equal("Continuous", Config("Vessel.Heading.Limits")["AudibleSetting"]);

			Press(setup, "btnReturn");

			Assert.IsType<AlarmLogForm>(TopDialog);
			Assert.True(Controller.LogFormVisible);
		}

		[Fact]
		public void AnglesWrapRoundAndADistanceLowerLimitStopsAtTheUpper()
		{
			NavDialog setup = OpenSetup("btnGotoEditAlarmsPanel");
			Click(Rows(setup)[5]);

			Press(setup, "btnSetUpper", "DOWN|10", "Cancel");
			Assert.Equal("340", Button(setup, "btnSetUpper").UpDownValue);
			// Reopening starts again from the committed 350: +10 gives 360, which wraps to 0, then
			// +10 gives 10; this editor is left without OK or Cancel, so nothing is committed.
			Press(setup, "btnSetUpper", "UP|10", "UP|10");
			Assert.Equal("10", Button(setup, "btnSetUpper").UpDownValue);
			// The lower editor goes from 10 to 0 and then to -1, which wraps to 359.
			Press(setup, "btnSetLower", "DOWN|10", "DOWN|1", "Cancel");
			Assert.Equal("359", Button(setup, "btnSetLower").UpDownValue);
			Assert.Equal("350", Button(setup, "btnSetUpper").AdditionalButtonText);

			// The cross-track row is a distance alarm, so its lower limit does not wrap;
			// twenty-five steps of 10 push it past its range, and the asserts fix where it ends.
			Click(Rows(setup)[4]);
			Press(setup, "btnSetLower");
			for (int step = 0; step < 25; step++)
			{
				Click(Find<Button>(setup.DialogMenu, "UP|10"));
			}
			Assert.Equal("185", Button(setup, "btnSetUpper").AdditionalButtonText);
			Assert.Equal("190", Button(setup, "btnSetLower").UpDownValue);
		}

		[Fact]
		public void SetAnchorAlarmDropsAndMovesTheAnchorZoneInTheInvariantUnit()
		{
			// Opened by the anchor button, the setup panel lists only the anchor row.
			NavDialog setup = OpenSetup("btnSetAnchorAlarm");

			Assert.Equal("Anchor Watch | m | Off", Cells(Rows(setup)[0]));
			// The default radius of 0.05 nautical miles is 92.6 metres, shown rounded as 93.
			Assert.Equal("93", Button(setup, "btnSetUpper").AdditionalButtonText);

			Press(setup, "btnOffOn");

			// Switching the anchor alarm on drops an anchor whose radius is kept in nautical
			// miles.
			Assert.Equal(0.05, SharedModuleManager.AnchorHandler.Radius, 9);
			Assert.NotEqual(Guid.Empty, SharedModuleManager.AnchorHandler.AnchorID);
			Assert.Equal("Anchor Watch | m | On", Cells(Rows(setup)[0]));

			Press(setup, "btnSetUpper", "UP|1", "OK");

			// One step up gives 94 metres, stored in the configuration and the handler as 94/1852
			// nautical miles, since 1852 metres make one nautical mile.
			Assert.Equal(94 / 1852.0, (double)Config("Anchor")["InvariantUpperLimit"], 9);
			Assert.Equal(94 / 1852.0, SharedModuleManager.AnchorHandler.Radius, 9);

			// Deleting the anchor from outside the panel turns the row and the Off/On button back
			// to Off.
			SharedModuleManager.AnchorHandler.AnchorPointDelete();

			Assert.Equal("Anchor Watch | m | Off", Cells(Rows(setup)[0]));
			Assert.Equal(1, Button(setup, "btnOffOn").CurrentSelectedChildIndex);
		}

		[Fact]
		public void OffOnSwitchesTheRadarGuardZoneAndTheAISAlarmToo()
		{
			NavDialog setup = OpenSetup("btnGotoEditAlarmsPanel");

			Click(Rows(setup)[7]);
			Press(setup, "btnOffOn");
			Click(Rows(setup)[2]);
			Press(setup, "btnOffOn");

			// The shared handlers live across tests, so the two lines after the asserts switch
			// them back on for the tests that follow.
			Assert.Equal(0, SharedModuleManager.RadarHandler.GZ2On);
			Assert.False(SharedModuleManager.AISHandler.ProximityAlarmOn);
			SharedModuleManager.RadarHandler.GZ2On = 1;
			SharedModuleManager.AISHandler.ProximityAlarmOn = true;
		}
	}
}
