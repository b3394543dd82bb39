// STAND-INS for the radar, AIS and anchor modules of the navigation client, which are not here.
// They keep the settings they are given; the anchor handler publishes the anchor events.
using System;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.VoyageControl;

namespace Torrimex.Obdatra.SharedLocalModules
{
	public static class SharedModuleManager
	{
		public static RadarHandler RadarHandler { get; } = new RadarHandler();

		public static AISHandler AISHandler { get; } = new AISHandler();

		public static AnchorHandler AnchorHandler { get; } = new AnchorHandler();
	}

	public class RadarHandler
	{
		/// <summary>
		/// Guard zone 1 on = 1.
		/// </summary>
		public byte GZ1On { get; set; } = 1;

		/// <summary>
		/// Guard zone 2 on = 1.
		/// </summary>
		public byte GZ2On { get; set; } = 1;
	}

	public class AISHandler
	{
		public bool ProximityAlarmOn { get; set; } = true;

		public bool LostShipAlarmOn { get; set; } = true;

		public bool DangerousShipAlarmOn { get; set; } = true;
	}

	public class AnchorHandler
	{
		/// <summary>
		/// The dropped anchor zone; Guid.Empty when there is none.
		/// </summary>
		public Guid AnchorID { get; private set; }

		/// <summary>
		/// The radius of the anchor zone in the invariant unit (nautical miles).
		/// </summary>
		public double Radius { get; private set; }

		/// <summary>
		/// Drops an anchor zone of that radius, given in the user's DistanceSmall unit.
		/// </summary>
		public void AnchorPointCreate(double radius)
		{
			AnchorID = Guid.NewGuid();
			Radius = NauticalFormatProvider.Instance.GetUnitInfo("DistanceSmall").ConvertToInvariant(radius);
			EventMediatorFacade.Publish(new AnchorEventArgs(AnchorID, AnchorEventEnum.AnchorDropped));
		}

		public void AnchorPointDelete()
		{
			Guid anchorID = AnchorID;
			AnchorID = Guid.Empty;
			EventMediatorFacade.Publish(new AnchorEventArgs(anchorID, AnchorEventEnum.AnchorHome));
		}

		public void SetAnchorZone(Guid anchorID, double radius)
		{
			if (anchorID == AnchorID)
			{
				Radius = radius;
			}
		}
	}
}
