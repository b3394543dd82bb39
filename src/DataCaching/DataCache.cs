using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;

namespace Torrimex.Obdatra.DataCaching
{
	/// <summary>
	/// Holds one instance of each dataset type, filled on first use from the data file named after it.
	/// </summary>
	public class DataCache
	{
		public static readonly DataCache Instance = new DataCache();

		private readonly Dictionary<string, DataSet> _dataSets = new Dictionary<string, DataSet>();

		private DataCache()
		{
		}

		public DataSet GetDataSet(string typeFullName)
		{
			return GetDataSet(typeFullName, false);
		}

		public DataSet GetDataSet(Type type, bool keepReference)
		{
			return GetDataSet(type.FullName, keepReference);
		}

		public DataSet GetDataSet(string typeFullName, bool keepReference)
		{
			lock (_dataSets)
			{
				DataSet dataSet;
				if (!_dataSets.TryGetValue(typeFullName, out dataSet))
				{
					dataSet = (DataSet)Activator.CreateInstance(typeof(DataCache).Assembly.GetType(typeFullName, true));
					string file = DataFiles.PathOf(typeFullName + ".xml");
					if (File.Exists(file))
					{
						dataSet.ReadXml(file, XmlReadMode.IgnoreSchema);
					}
					dataSet.AcceptChanges();
					_dataSets.Add(typeFullName, dataSet);
				}
				return dataSet;
			}
		}

		/// <summary>
		/// Runs the accessor on the cached dataset, then publishes that the dataset was updated.
		/// </summary>
		public void AccessDataCache(UpdateRowAccessor accessor)
		{
			DataSet dataSet = GetDataSet(accessor.DataSetName);
			lock (dataSet)
			{
				accessor.Access(dataSet);
			}
			EventMediatorFacade.Publish(new CachedDataSetUpdatedEventArgs(accessor.DataSetName));
		}
	}

	/// <summary>
	/// Sets columns of the row that the primary key finds.
	/// </summary>
	public class UpdateRowAccessor
	{
		private readonly string _tableName;
		private readonly object[] _key;
		private readonly IDictionary _values;

		public UpdateRowAccessor(string dataSetName, string tableName, object[] key, IDictionary values)
		{
			DataSetName = dataSetName;
			_tableName = tableName;
			_key = key;
			_values = values;
		}

		internal string DataSetName { get; private set; }

		internal void Access(DataSet dataSet)
		{
			DataRow row = dataSet.Tables[_tableName].Rows.Find(_key);
			if (row == null)
			{
				throw new ArgumentException("No row " + string.Join(",", _key) + " in " + _tableName);
			}
			foreach (DictionaryEntry value in _values)
			{
				row[(string)value.Key] = value.Value ?? DBNull.Value;
			}
		}
	}
}
