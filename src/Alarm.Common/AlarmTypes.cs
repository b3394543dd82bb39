using System;

namespace Torrimex.Obdatra.Alarm.Common
{
	/// <summary>
	/// The state of an alarm.
	/// </summary>
	public enum State
	{
		Triggered,
		Acknowledged
	}

	/// <summary>
	/// A Yes/No setting of the alarm configuration, stored as "Y" / "N".
	/// </summary>
	public enum AttributeSetting
	{
		Yes,
		No,
		DeviceUserCanNotToggle,
		/// <summary>
		/// Y and N share the values of Yes and No, so the stored letters "Y" and "N" parse to the
		/// same members as the full names.
		/// </summary>
		Y = Yes,
		N = No
	}

	/// <summary>
	/// The level of an alarm, most urgent first; the names are the colours of active log rows.
	/// </summary>
	public enum AlarmLevel
	{
		/// <summary>
		/// Declaration order is the priority: a lower value is more urgent, and the alarm panel
		/// picks the label with the smallest AlarmLevel.
		/// </summary>
		Red,
		Orange,
		Yellow
	}

	/// <summary>
	/// How an alarm sounds.
	/// </summary>
	public enum Audible
	{
		None,
		Once,
		Continuous
	}

	/// <summary>
	/// The alarms raised once per target: their shown ID is the alarm ID plus the target (first value).
	/// </summary>
	public static class AlarmDynamicList
	{
		private static readonly string[] _dynamicAlarms = { "AIS.Proximity", "AIS.DangerousAISObject", "AIS.LostAISObject" };

		public static bool IsDynamic(string alarmID)
		{
			// Exact, case-sensitive match on the base ID only; a built dynamic ID with the target
			// appended is not found here.
			return Array.IndexOf(_dynamicAlarms, alarmID) >= 0;
		}

		/// <summary>
		/// The base alarm ID of a built dynamic ID; null for any other ID.
		/// </summary>
		public static string GetDynamicKey(string id)
		{
			foreach (string alarmID in _dynamicAlarms)
			{
				// The length check stops a bare base ID from matching itself, so only a longer ID
				// that starts with a base ID returns it. Example: "AIS.Proximity" followed by a
				// target value returns "AIS.Proximity".
				if (id.Length > alarmID.Length && id.StartsWith(alarmID, StringComparison.Ordinal))
				{
					return alarmID;
				}
			}
			return null;
		}
	}
}
