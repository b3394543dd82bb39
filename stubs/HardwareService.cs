// STAND-IN for the CIP hardware service (the beeper and the external alarm relay), which is not here.
// It keeps the state it was set to.
namespace Torrimex.Obdatra.HardwareServiceInterface
{
	public class CipProxy
	{
		public byte BeeperDuration { get; private set; }

		public ushort BeeperFrequency { get; private set; }

		public bool ExternalAlarmActive { get; private set; }

		public void SetBeeper(byte duration, ushort frequency)
		{
			BeeperDuration = duration;
			BeeperFrequency = frequency;
		}

		public void ActivateExternalAlarm()
		{
			ExternalAlarmActive = true;
		}

		public void ResetExternalAlarm()
		{
			ExternalAlarmActive = false;
		}
	}

	public static class HardwareServiceHelper
	{
		public static CipProxy CipController { get; } = new CipProxy();
	}
}
