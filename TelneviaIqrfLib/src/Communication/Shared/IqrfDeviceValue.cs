using System;

namespace Telnevia.Iqrf.Lib.Communication.Shared
{
    /// <summary>
    /// Informace o určitém typu hodnoty senzoru
    /// </summary>
    public class IqrfDeviceValueInfo
    {
        /// <summary>
        /// Pojmenování typu hodnoty
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Jednotky
        /// </summary>
        public string Unit { get; set; }
    }

    /// <summary>
    /// Struktura reprezentující hodnotu ze senzoru
    /// Value			- Hodnota
    /// ValueInfo	    - Informace o type hodnoty
    /// TimeStamp		- Čas získání hodnoty
    /// Valid			- Platnost hodnoty
    /// </summary>
    public struct IqrfDeviceValue
    {
        public IqrfDeviceValueInfo ValueInfo { get; set; }
        public DateTime TimeStamp { get; set; }
        public object Value { get; set; }
        public bool IsValidValue { get; set; }
    }
}
