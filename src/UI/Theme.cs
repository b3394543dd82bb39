using System;
using System.Collections.Generic;
using System.Drawing;
using Torrimex.Obdatra.Common;

namespace Torrimex.Obdatra.UI
{
	public enum ThemeSize
	{
		Icon,
		SmallForm,
		SmallButton,
		AlarmIcons,
		Dialog,
		Button
	}

	public enum ThemeLocation
	{
		SmallFormButton1,
		SmallFormButton2,
		SmallFormTabber,
		FloatingAlarmControlPanel,
		OverlayAlarmIconPanel,
		DialogArea
	}

	public enum ThemeDimension
	{
		ListBoxItemHeight,
		DefaultScrollbarSize
	}

	/// <summary>
	/// Sizes, locations, dimensions and images of the user interface, read from the theme data file.
	/// </summary>
	public class Theme
	{
		private readonly Dictionary<string, string> _values;

		/// <summary>
		/// Loads the theme file that ships with the library.
		/// </summary>
		public Theme()
		{
			_values = DataFiles.ReadPairs("Theme.txt");
		}

		public Size GetSize(ThemeSize size)
		{
			int[] values = GetValues(size.ToString());
			return new Size(values[0], values[1]);
		}

		public Point GetLocation(ThemeLocation location)
		{
			int[] values = GetValues(location.ToString());
			return new Point(values[0], values[1]);
		}

		public int GetDimension(ThemeDimension dimension)
		{
			return GetValues(dimension.ToString())[0];
		}

		/// <summary>
		/// The themed image of that key, or null when the theme has none.
		/// </summary>
		public Image GetImage(string key)
		{
			return ImageLoader.IL.GetBitmap(AppSettingsHelper.ImageResourceBasePath + ".Theme." + key + ".jpg");
		}

		private int[] GetValues(string key)
		{
			return Array.ConvertAll(_values[key].Split(','), int.Parse);
		}
	}
}
