using System;
using System.Collections.Generic;
using System.IO;

namespace Torrimex.Obdatra.Common
{
	/// <summary>
	/// The data files that ship with the library, in the Data folder of the application.
	/// </summary>
	internal static class DataFiles
	{
		public static string PathOf(string fileName)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", fileName);
		}

		/// <summary>
		/// Reads the key=value lines of a data file; '#' starts a comment line.
		/// </summary>
		public static Dictionary<string, string> ReadPairs(string fileName)
		{
			Dictionary<string, string> pairs = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(PathOf(fileName)))
			{
				int split = line.IndexOf('=');
				if (split > 0 && !line.StartsWith("#"))
				{
					pairs[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
				}
			}
			return pairs;
		}
	}
}
