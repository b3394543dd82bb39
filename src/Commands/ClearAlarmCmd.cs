namespace Torrimex.Obdatra.CommandQueue
{
	/// <summary>
	/// A command that the model server executes.
	/// </summary>
	public interface ICommand
	{
	}
}

namespace Torrimex.Obdatra.AlarmManagement
{
	using Torrimex.Obdatra.CommandQueue;

	/// <summary>
	/// Clears (acknowledges) an alarm; the ID may be a dynamic one.
	/// </summary>
	public class ClearAlarmCmd : ICommand
	{
		public ClearAlarmCmd(string alarmID)
		{
			AlarmID = alarmID;
		}

		public string AlarmID { get; private set; }
	}
}
