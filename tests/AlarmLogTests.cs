/*
 * Tests the alarm log dialog as the host opens it through ToggleLogForm. Alarms are raised through
 * the model server, and the tests check the log's rows, Show filters, paging, the acknowledge
 * buttons and the way back to the control panel. A second test takes the master offline and
 * expects a warning header and dead buttons. The base class clears the log before each test, so
 * every row comes from the test's own Trigger calls.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.ServerStatusTracking;
using Xunit;
using ButtonState = Torrimex.Obdatra.Common.UI.ButtonState;

namespace Torrimex.Obdatra.AlarmUserInterface.Tests
{
	public class AlarmLogTests : HostTest
	{
		[Fact]
		public void TheLogFiltersPagesAcknowledgesAndReturnsToThePanel()
		{
			StartHost();
			Trigger("Radar.GuardZone1");
			// Nine heading alarms with the targets 0 to 8 fill more than one page once the guard
			// zone and cross-track alarms are added.
			for (int target = 0; target < 9; target++)
			{
				Trigger("Vessel.Heading.Limits", target.ToString());
			}
			Trigger("Nav.Waypoint.Next.XTE");
			// The panel's tick key acknowledges one alarm before the log opens, so the log holds
			// both acknowledged and new entries for the filters to tell apart.
			Controller.ControlPanel.HandleTickKey();

			Controller.ToggleLogForm(Pane);
			AlarmLogForm log = (AlarmLogForm)TopDialog;

			Assert.True(Controller.LogFormVisible);
			Assert.False(Controller.ControlPanelFormVisible);
			Assert.Equal(9, Rows(log).Count);
			// A row's name is the alarm ID, an underscore, then the log key that the cache update
			// below parses back out; the newest entry comes first.
			Assert.StartsWith("Nav.Waypoint.Next.XTE_", Rows(log)[0].Name);
			Assert.StartsWith(DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " | Orange | Nav.Waypoint.Next.XTE", Cells(Rows(log)[0]));
			// Acknowledge stays unavailable until a row is selected, which the clicks below do.
			Assert.Equal(ButtonState.Unavailable, log.DialogMenu.GetButton("btnAcknowledge").State);

			Click(log.DialogMenu.GetButton("btnShow"));
			Click(Find<Button>(log.DialogMenu, "All"));
			Click(Find<Button>(log, "PageDown"));

			Assert.Equal(3, Rows(log).Count);
			// The guard zone alarm was raised first, so under All it is the oldest and sits at the
			// bottom of the last page.
			Assert.StartsWith("Radar.GuardZone1_", Rows(log)[2].Name);

			Click(Find<Button>(log, "First"));
			Click(Rows(log)[0]);
			Assert.Equal(ButtonState.Valid, log.DialogMenu.GetButton("btnAcknowledge").State);
			Click(log.DialogMenu.GetButton("btnAcknowledge"));

			Assert.Equal(new[] { "Acknowledged" }, LogStates("Nav.Waypoint.Next.XTE"));

			Click(log.DialogMenu.GetButton("btnShow"));
			Click(Find<Button>(log.DialogMenu, "New"));
			Assert.Equal(9, Rows(log).Count);

			// The entry is acknowledged in the data cache, not through the dialog, so the drop
			// from 9 to 8 rows shows that the log follows cache changes.
			IDictionary update = new ListDictionary();
			update.Add("AlarmState", "Acknowledged");
			DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmLog).FullName, "AlarmEventLog",
				new object[] { int.Parse(Rows(log)[0].Name.Split('_')[1]) }, update));
			Assert.Equal(8, Rows(log).Count);

			Click(log.DialogMenu.GetButton("btnReturn"));

			Assert.Null(TopDialog);
			Assert.True(Controller.ControlPanelFormVisible);
			// Only one label remains for the heading alarm, even though several of its log entries
			// are still new.
			Assert.Equal("Vessel.Heading.Limits", Labels.Single().AlarmID);

			Controller.ToggleLogForm(Pane);
			Click(TopDialog.DialogMenu.GetButton("btnAcknowledgeAll"));

			Assert.Empty(Rows(TopDialog));
			Assert.All(LogStates("Vessel.Heading.Limits"), state => Assert.Equal("Acknowledged", state));

			// With the log open, toggling closes it, and because no alarm is left the panel stays
			// hidden too.
			Controller.ToggleLogForm(Pane);

			Assert.False(Controller.LogFormVisible);
			Assert.False(Controller.ControlPanelFormVisible);
		}

		[Fact]
		public void WithTheMasterOfflineTheLogSaysSoAndItsButtonsDoNothing()
		{
			StartHost();
			Controller.ToggleLogForm(Pane);
			// The master goes offline only after the log is open, so the click below is ignored
			// rather than disabled.
			NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs = new MasterStatusChangedEventArgs(MasterStatusFlags.None);

			Click(TopDialog.DialogMenu.GetButton("btnGotoEditAlarmsPanel"));

			Assert.IsType<AlarmLogForm>(TopDialog);

			// Closing and reopening rebuilds the log with the offline status, giving the header
			// and button states checked below.
			Controller.ToggleLogForm(Pane);
			Controller.ToggleLogForm(Pane);

			Assert.Equal("Master Not Available", Cells(Find<NavGrid>(TopDialog).Controls["header"]));
			foreach (string name in new[] { "btnAcknowledge", "btnAcknowledgeAll", "btnShow", "btnSetAnchorAlarm", "btnGotoEditAlarmsPanel" })
			{
				Assert.Equal(ButtonState.Unavailable, TopDialog.DialogMenu.GetButton(name).State);
			}
		}
	}
}
