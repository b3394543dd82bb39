// STAND-IN for the model server, which is not part of this library. It keeps the alarm state in the
// AlarmLog (through DataCache, so every change is published), executes ClearAlarmCmd on it and reports
// each alarm state change to whoever listens (the host forwards the reports to the alarm user interface).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.AlarmManagement;
using Torrimex.Obdatra.CommandQueue;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.ServerStatusTracking;

namespace Torrimex.Obdatra.ModelServer
{
	public delegate void AlarmStateReportHandler(string alarmID, State state, string message, string[] values, string unit);

	public static class ModelServerFacade
	{
		/// <summary>
		/// Raised for each alarm that is triggered or cleared.
		/// </summary>
		public static event AlarmStateReportHandler AlarmStateChanged;

		/// <summary>
		/// Triggers an alarm: logs it as Triggered in the AlarmLog and reports it.
		/// </summary>
		public static void TriggerAlarm(string alarmID, string message, string[] values, string unit)
		{
			AlarmConfiguration.AlarmRow config = ((AlarmConfiguration)DataCache.Instance.GetDataSet(typeof(AlarmConfiguration).FullName)).Alarm.FindByAlarmID(alarmID);
			DataSet log = DataCache.Instance.GetDataSet(typeof(AlarmLog).FullName);
			lock (log)
			{
				log.Tables["AlarmEventLog"].Rows.Add(null, alarmID, message, string.Join("|", values), unit, DateTime.Now,
					"Triggered", config.AlarmLevel, config["ChannelID"], string.Empty);
			}
			EventMediatorFacade.Publish(new CachedDataSetUpdatedEventArgs(typeof(AlarmLog).FullName));
			Report(alarmID, State.Triggered, message, values, unit);
		}

		/// <summary>
		/// Executes a command; failures come back in the out parameter.
		/// </summary>
		public static bool TryExecuteCommand(ICommand command, out Exception exception)
		{
			exception = null;
			ClearAlarmCmd clear = command as ClearAlarmCmd;
			if (clear == null)
			{
				exception = new NotSupportedException("The model server does not execute " + command.GetType().Name);
				return false;
			}
			if (!MasterStatusHelper.IsOnline(NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs.MasterStatusFlags))
			{
				exception = new InvalidOperationException("The model server is not available");
				return false;
			}

			string alarmID = clear.AlarmID;
			string message = string.Empty;
			string[] values = new string[0];
			string unit = string.Empty;
			DataSet log = DataCache.Instance.GetDataSet(typeof(AlarmLog).FullName);
			foreach (DataRow row in log.Tables["AlarmEventLog"].Select("AlarmState = 'Triggered'"))
			{
				string rowAlarmID = (string)row["AlarmID"];
				string[] rowValues = ((string)row["AlarmValues"]).Split('|');
				if ((AlarmDynamicList.IsDynamic(rowAlarmID) ? rowAlarmID + rowValues[0] : rowAlarmID) == clear.AlarmID)
				{
					IDictionary update = new ListDictionary();
					update.Add("AlarmState", "Acknowledged");
					DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmLog).FullName, "AlarmEventLog", new object[] { row["AlarmEventID"] }, update));
					alarmID = rowAlarmID;
					message = (string)row["AlarmMessageID"];
					values = rowValues;
					unit = row["AlarmUnit"] as string;
				}
			}
			Report(alarmID, State.Acknowledged, message, values, unit);
			return true;
		}

		private static void Report(string alarmID, State state, string message, string[] values, string unit)
		{
			AlarmStateReportHandler handler = AlarmStateChanged;
			if (handler != null)
			{
				handler(alarmID, state, message, values, unit);
			}
		}
	}
}
