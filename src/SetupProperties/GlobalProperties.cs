/*
 * Holds the user's settings in one shared instance, with the alarm flags defaulting to on.
 */
namespace Torrimex.Obdatra.SetupProperties
{
	/// <summary>
	/// The user's settings.
	/// </summary>
	public class GlobalProperties
	{
		public static readonly GlobalProperties Instance = new GlobalProperties();

		public bool AISProximityAlarmOn { get; set; } = true;

		public bool AISDangerousShipAlarm { get; set; } = true;

		public bool AISLostShipAlarmOn { get; set; } = true;

		/// <summary>
		/// NauticalFormatProvider formats ns.DateLocal with this pattern.
		/// </summary>
		public string SystemDateFormat { get; set; } = "dd/MM/yyyy";
	}
}
