// STAND-IN for the server's data channels: the channels that the shipped alarm configuration names,
// each with its measurement type and that type's unit information.
using System.Collections.Generic;
using Torrimex.Obdatra.ClientChannels;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.DataCaching;

namespace Torrimex.Obdatra.ClientChannels
{
	public interface IClientChannel
	{
		string MeasurementType { get; }

		IUnitConversionInformation ChannelUnitInfo { get; }
	}
}

namespace Torrimex.Obdatra.ClientChannelHandling
{
	public class ClientChannelHandler
	{
		public static readonly ClientChannelHandler Instance = new ClientChannelHandler();

		public ClientChannelCollection ClientChannels { get; } = new ClientChannelCollection();
	}

	public class ClientChannelCollection
	{
		private readonly Dictionary<string, IClientChannel> _channels = new Dictionary<string, IClientChannel>
		{
			{ "Heading", new ClientChannel("Angle") },
			{ "XTE", new ClientChannel("DistanceSmall") }
		};

		/// <summary>
		/// The channel of that ID; null when unknown.
		/// </summary>
		public IClientChannel this[string channelID]
		{
			get
			{
				IClientChannel channel;
				return _channels.TryGetValue(channelID, out channel) ? channel : null;
			}
		}

		/// <summary>
		/// The channel of an alarm, from its ChannelID in the alarm configuration.
		/// </summary>
		public IClientChannel GetChannelID(string alarmID)
		{
			AlarmConfiguration config = (AlarmConfiguration)DataCache.Instance.GetDataSet(typeof(AlarmConfiguration).FullName);
			AlarmConfiguration.AlarmRow alarm = config.Alarm.FindByAlarmID(alarmID);
			return alarm == null ? null : this[(string)alarm["ChannelID"]];
		}

		private class ClientChannel : IClientChannel
		{
			public ClientChannel(string measurementType)
			{
				MeasurementType = measurementType;
			}

			public string MeasurementType { get; private set; }

			public IUnitConversionInformation ChannelUnitInfo
			{
				get { return NauticalFormatProvider.Instance.GetUnitInfo(MeasurementType); }
			}
		}
	}
}
