/*
 * Serial port settings that can be serialized to XML. Timeout is skipped and stored through
 * TimeoutString as an XML duration instead.
 */
using System;

namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	public class IqrfUartParams
	{
		public string PortNumber { get; set; }

		public int Baudrate { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		public TimeSpan Timeout { get; set; }

		#region Timeout
		[System.ComponentModel.Browsable(false),
		System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string TimeoutString {
			get { return System.Xml.XmlConvert.ToString(Timeout); }
			// A null or empty string gives a zero timeout. For example, "PT5S" gives 5 seconds.
			set { Timeout = String.IsNullOrEmpty(value) ? new TimeSpan(0) : System.Xml.XmlConvert.ToTimeSpan(value); }
		}
		#endregion
	}
}
