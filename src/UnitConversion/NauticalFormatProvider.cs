using System;
using System.Collections.Generic;
using System.Globalization;
using Torrimex.Obdatra.SetupProperties;

namespace Torrimex.Obdatra.Common.UnitConversion
{
	/// <summary>
	/// How the values of a measurement type are shown, and their conversion to and from the invariant unit.
	/// </summary>
	public interface IUnitConversionInformation
	{
		string CurrentDisplayUnit { get; }

		string CurrentUnit { get; }

		double ConvertToInvariant(double value);

		double ConvertFromInvariant(double value);
	}

	public class UnitConversionInformation : IUnitConversionInformation
	{
		private readonly double _unitsPerInvariantUnit;

		public UnitConversionInformation(string currentUnit, string currentDisplayUnit, double unitsPerInvariantUnit)
		{
			CurrentUnit = currentUnit;
			CurrentDisplayUnit = currentDisplayUnit;
			_unitsPerInvariantUnit = unitsPerInvariantUnit;
		}

		public string CurrentDisplayUnit { get; private set; }

		public string CurrentUnit { get; private set; }

		public double ConvertToInvariant(double value)
		{
			return value / _unitsPerInvariantUnit;
		}

		public double ConvertFromInvariant(double value)
		{
			return value * _unitsPerInvariantUnit;
		}
	}

	/// <summary>
	/// The units of the measurement types, and the format provider of the nautical formats ("ns.DateLocal").
	/// </summary>
	public class NauticalFormatProvider : IFormatProvider, ICustomFormatter
	{
		public static readonly NauticalFormatProvider Instance = new NauticalFormatProvider();

		// Distances are held in nautical miles and shown in metres; angles are held in radians and shown in degrees.
		private readonly Dictionary<string, IUnitConversionInformation> _units = new Dictionary<string, IUnitConversionInformation>
		{
			{ "DistanceSmall", new UnitConversionInformation("m", "m", 1852) },
			{ "Angle", new UnitConversionInformation("deg", "deg", 180 / Math.PI) },
			{ "TimeLocal", new UnitConversionInformation("24L", string.Empty, 1) }
		};

		public IUnitConversionInformation GetUnitInfo(string measurementType)
		{
			return _units[measurementType];
		}

		public object GetFormat(Type formatType)
		{
			return formatType == typeof(ICustomFormatter) ? this : null;
		}

		public string Format(string format, object arg, IFormatProvider formatProvider)
		{
			if (format == "ns.DateLocal")
			{
				return ((DateTime)arg).ToString(GlobalProperties.Instance.SystemDateFormat, CultureInfo.CurrentCulture);
			}
			IFormattable formattable = arg as IFormattable;
			return formattable != null ? formattable.ToString(format, CultureInfo.CurrentCulture) : Convert.ToString(arg, CultureInfo.CurrentCulture);
		}
	}
}
