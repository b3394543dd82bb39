using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torrimex.Obdatra.Common;

namespace Torrimex.Toolkit.LanguageTranslation
{
	/// <summary>
	/// Translates text keys into the current language, from the strings file that ships with the library.
	/// </summary>
	public static class LT
	{
		private static readonly Dictionary<string, string> _strings = DataFiles.ReadPairs("Strings.txt");

		/// <summary>
		/// The text for the key; the key itself where there is no entry.
		/// </summary>
		public static string Get(string key)
		{
			string text;
			return _strings.TryGetValue(key, out text) ? text : key;
		}
	}
}

namespace Torrimex.Toolkit.ExceptionManagement
{
	public static class ExceptionManager
	{
		/// <summary>
		/// Reports the exception through the trace.
		/// </summary>
		public static void Publish(Exception exception)
		{
			Trace.WriteLine(exception.ToString(), "Exception");
		}
	}
}

namespace Torrimex.Toolkit.Collections
{
	public static class DoActionPerItems<T>
	{
		public delegate void DoActionCallback(T item);

		/// <summary>
		/// Runs the callback on a snapshot of the values that pass the predicate, so the callback may change the dictionary.
		/// </summary>
		public static void Execute(IDictionary<string, T> items, Predicate<T> filter, DoActionCallback callback)
		{
			foreach (T item in new List<T>(items.Values))
			{
				if (filter(item))
				{
					callback(item);
				}
			}
		}
	}
}
