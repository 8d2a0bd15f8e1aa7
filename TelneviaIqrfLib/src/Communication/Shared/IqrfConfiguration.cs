using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Telnevia.Iqrf.Lib.Communication.Shared
{
    /// <summary>
    /// Konfigurace IQRF. 
    /// Deserializuje se z XML souboru
    /// </summary>
    public class IqrfConfiguration
    {
        /// <summary>
        /// Vlastnost Uart na iqrf
        /// </summary>
        public IqrfUartParams IqrfUartParams { get; set; }

        /// <summary>
        /// Seznam zarizeni
        /// </summary>
        public List<IqrfDeviceParameters> DeviceParameters { get; set; }

        /// <summary>
        /// Interval cteni sensoru
        /// </summary>
        [XmlIgnore]
        public TimeSpan SensorReadInterval { get; set; }

        /// <summary>
        /// Interval cteni v XML podobě
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string SensorReadIntervalString
        {
            // Written as an XML duration. For example, five minutes becomes PT5M.
            get
            {
                return XmlConvert.ToString(this.SensorReadInterval);
            }
            set
            {
                // An empty or missing value means a zero interval.
                this.SensorReadInterval = String.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
            }
        }

        /// <summary>
        /// Cesta k souboru se stavem posledniho cteni z FRC
        /// </summary>
        public string ReadSensorTimeStampFilePath { get; set; }


        /// <summary>
        /// Statická metoda sloužící k načtení konfigurace IQRF dle definované cesty
        /// </summary>
        /// <param name="configurationPath">Definovaná cesta, kde se nachází XML</param>
        public static IqrfConfiguration LoadFromFile(string configurationPath)
        {
            var serializer = new XmlSerializer(typeof(IqrfConfiguration));
            using (var reader = new StreamReader(configurationPath))
            {
                return (IqrfConfiguration)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Metoda sloužící k uložení ke konfigurace do zadané cesty
        /// </summary>
        /// <param name="configurationPath">Adresa, kam se bude ukládat</param>
        public void SaveToFile(string configurationPath)
        {
            var serializer = new XmlSerializer(typeof(IqrfConfiguration));
            using (var writer = new StreamWriter(configurationPath))
            {
                serializer.Serialize(writer, this);
            }
        }
    }
}
