/*
 * Builds two DataSets for alarms. The first is a log table with an auto-numbered key and one row
 * per triggered alarm. The second is a typed configuration table keyed by alarm ID, whose rows
 * expose settings as strings.
 */
using System;
using System.Data;

namespace Torrimex.Obdatra.Data.GlobalData
{
	/// <summary>
	/// The log of alarm events: one row each time an alarm is triggered.
	/// </summary>
	public class AlarmLog : DataSet
	{
		public AlarmLog()
		{
			DataSetName = "AlarmLog";
			DataTable table = Tables.Add("AlarmEventLog");
			DataColumn eventID = table.Columns.Add("AlarmEventID", typeof(int));
			// Rows added without an ID get 1, 2, 3 and so on, because the seed is 1 and the step
			// stays at its default of 1.
			eventID.AutoIncrement = true;
			eventID.AutoIncrementSeed = 1;
			table.PrimaryKey = new DataColumn[] { eventID };
			foreach (string name in new string[] { "AlarmID", "AlarmMessageID", "AlarmValues", "AlarmUnit" })
			{
				// Columns added by name only hold strings; in the log table only the event ID and
				// the triggered time have other types.
				table.Columns.Add(name);
			}
			table.Columns.Add("AlarmTriggeredDateTime", typeof(DateTime));
			foreach (string name in new string[] { "AlarmState", "AlarmLevel", "AlarmChannelName", "AlarmAction" })
			{
				table.Columns.Add(name);
			}
		}
	}

	/// <summary>
	/// The configuration of each alarm, one row per alarm ID.
	/// </summary>
	public class AlarmConfiguration : DataSet
	{
		public AlarmConfiguration()
		{
			DataSetName = "AlarmConfiguration";
			Alarm = new AlarmDataTable();
			Tables.Add(Alarm);
		}

		public AlarmDataTable Alarm { get; private set; }

		public class AlarmDataTable : DataTable
		{
			public AlarmDataTable() : base("Alarm")
			{
				// Splitting on single spaces gives one string column per name, and the row
				// properties below read these exact names.
				foreach (string name in ("AlarmID AlarmName ChannelID AlarmOn MajorVisualNotication MinorVisualNotification ClearsAfterTimeout "
					+ "TimeoutInSeconds AlarmLevel AudibleSetting UserSettable AlarmIfNoData AlarmIfNoDataSettable DelaySettable UpperSettable LowerSettable").Split(' '))
				{
					Columns.Add(name);
				}
				Columns.Add("Delay", typeof(int));
				Columns.Add("InvariantUpperLimit", typeof(double));
				Columns.Add("InvariantLowerLimit", typeof(double));
				foreach (DataColumn column in Columns)
				{
					// Attribute mapping makes WriteXml write each column as an attribute of the
					// Alarm element rather than as a child element.
					column.ColumnMapping = MappingType.Attribute;
				}
				// Adding a second row with an existing AlarmID raises a ConstraintException, and
				// Rows.Find returns null when no row has the ID.
				PrimaryKey = new DataColumn[] { Columns["AlarmID"] };
			}

			public AlarmRow FindByAlarmID(string alarmID)
			{
				return (AlarmRow)Rows.Find(alarmID);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				// Together with GetRowType, this makes NewRow and loaded rows AlarmRow instances,
				// so the cast in FindByAlarmID holds.
				return new AlarmRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(AlarmRow);
			}
		}

		public class AlarmRow : DataRow
		{
			internal AlarmRow(DataRowBuilder builder) : base(builder)
			{
			}

			/// <summary>
			/// Each getter casts the stored value to string, so a DBNull field throws
			/// InvalidCastException.
			/// </summary>
			public string AlarmOn { get { return (string)this["AlarmOn"]; } }
			public string MajorVisualNotication { get { return (string)this["MajorVisualNotication"]; } }
			public string MinorVisualNotification { get { return (string)this["MinorVisualNotification"]; } }
			public string ClearsAfterTimeout { get { return (string)this["ClearsAfterTimeout"]; } }
			public string TimeoutInSeconds { get { return (string)this["TimeoutInSeconds"]; } }
			public string AlarmLevel { get { return (string)this["AlarmLevel"]; } }
			public string AudibleSetting { get { return (string)this["AudibleSetting"]; } }
			public string UserSettable { get { return (string)this["UserSettable"]; } }
		}
	}
}
