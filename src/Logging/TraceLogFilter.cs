using System.Diagnostics;

namespace Torrimex.Obdatra.Logging
{
	/// <summary>
	/// Writes trace messages of a category when its switch lets their level through.
	/// </summary>
	public class TraceLogFilter
	{
		private readonly TraceSwitch _switch;

		public TraceLogFilter(string name)
		{
			_switch = new TraceSwitch(name, name);
		}

		public void WriteLine(TraceLevel level, string message)
		{
			if (_switch.Level >= level)
			{
				Trace.WriteLine(message, _switch.DisplayName);
			}
		}
	}
}

namespace Torrimex.Obdatra.TraceLoggingFilters
{
	using Torrimex.Obdatra.Logging;

	public static class TraceLogFilters
	{
		/// <summary>
		/// The filter for the alarm user interface.
		/// </summary>
		public static readonly TraceLogFilter Alarm = new TraceLogFilter("Alarm");
	}
}
