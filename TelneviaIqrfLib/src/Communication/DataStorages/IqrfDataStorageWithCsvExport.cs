/*
 * Keeps the latest value for each (node address, value description) key and renders the valid
 * values as semicolon-separated lines. AddData and GetCsv lock the same object, so producers and
 * the exporter can run on different threads.
 */
using Telnevia.Iqrf.Lib.Communication.Shared;
using Telnevia.Iqrf.Lib.DpaProtocol;
using Telnevia.Iqrf.Lib.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Telnevia.Iqrf.Lib.Communication.DataStorages
{
	public class IqrfDataStorageWithCsvExport : IIqrfDataStorage
	{
		private object DataLock = new object();
		private Dictionary<Tuple<byte, IqrfDeviceValueInfo>, IqrfDeviceValue> m_DataStorage;
		private StringBuilder m_CsvBuilder;

		public IqrfDataStorageWithCsvExport()
		{
			m_CsvBuilder = new StringBuilder(14);
			m_DataStorage = new Dictionary <Tuple<byte, IqrfDeviceValueInfo>, IqrfDeviceValue>();
		}

		public void AddData(IqrfDeviceValue value, byte address)
		{
			lock (DataLock) {
				var key = Tuple.Create(address, value.ValueInfo);
				// A later value with an equal key replaces the earlier one, so the storage never
				// holds more than one entry per key.
				if (m_DataStorage.ContainsKey(key)) {
					m_DataStorage[key] = value;
				}
				else {
					m_DataStorage.Add(key, value);
				}
			}
		}

		public string GetCsv()
		{
			lock (DataLock) {
				// The builder is reused, and clearing it makes each result hold only the current
				// snapshot. Every field ends with ';', for example "3;Humidity;%RH;<time>;56.5;".
				m_CsvBuilder.Clear();
				foreach (var data in m_DataStorage) {
					if (data.Value.IsValidValue) {
						m_CsvBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0};", data.Key.Item1);
						m_CsvBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0};", data.Value.ValueInfo.Name);
						m_CsvBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0};", data.Value.ValueInfo.Unit);
						// The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss text with no time
						// zone part.
						m_CsvBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0};", data.Value.TimeStamp.ToString("s"));
						// The invariant culture keeps '.' as the decimal separator, so it can
						// never clash with the ';' delimiter.
						m_CsvBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0};", data.Value.Value);
						m_CsvBuilder.AppendLine();
					}
				}
				return m_CsvBuilder.ToString();
			}
		}
	}
}
