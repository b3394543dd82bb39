using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common
{
	/// <summary>
	/// Settings read from the application's appSettings, with defaults.
	/// </summary>
	public static class AppSettingsHelper
	{
		public static string ImageResourceBasePath
		{
			get { return ConfigurationManager.AppSettings["ImageResourceBasePath"] ?? "Torrimex.Obdatra.AlarmUserInterface"; }
		}

		public static bool DisableAudibleAlarms
		{
			get { return GetBool("DisableAudibleAlarms", false); }
		}

		public static bool UseAIS
		{
			get { return GetBool("UseAIS", true); }
		}

		private static bool GetBool(string key, bool defaultValue)
		{
			bool value;
			return bool.TryParse(ConfigurationManager.AppSettings[key], out value) ? value : defaultValue;
		}
	}

	/// <summary>
	/// Loads bitmaps from the embedded resources of this library.
	/// </summary>
	public class ImageLoader
	{
		public static readonly ImageLoader IL = new ImageLoader();

		/// <summary>
		/// The bitmap of the embedded resource of that dotted name, or null when there is none.
		/// </summary>
		public Bitmap GetBitmap(string name)
		{
			Stream stream = typeof(ImageLoader).Assembly.GetManifestResourceStream(name);
			return stream == null ? null : new Bitmap(stream);
		}
	}

	/// <summary>
	/// Gives access to the application's main form and runs delegates on its UI thread.
	/// </summary>
	public static class SingletonApplicationContext
	{
		/// <summary>
		/// The host's main form; set by the host.
		/// </summary>
		public static Form MainForm { get; set; }

		/// <summary>
		/// Runs the delegate on the main form's UI thread, waiting for it when wait is true.
		/// On the UI thread, or before there is a main form, it runs directly.
		/// </summary>
		public static void Invoke(Delegate method, bool wait, params object[] args)
		{
			Form form = MainForm;
			if (form == null || !form.InvokeRequired)
			{
				method.DynamicInvoke(args);
			}
			else if (wait)
			{
				form.Invoke(method, args);
			}
			else
			{
				form.BeginInvoke(method, args);
			}
		}
	}
}
