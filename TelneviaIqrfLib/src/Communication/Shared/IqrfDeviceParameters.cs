namespace Telnevia.Iqrf.Lib.Communication.Shared
{
        /// <summary>
        /// Počáteční konfigurace zařízení
        /// </summary>
    [System.Serializable]
    public class IqrfDeviceParameters
    {
        /// <summary>
        /// Modul ID 
        /// </summary>
        public uint ModuleId { get; set; }

        /// <summary>
        /// Adresa na sítil
        /// </summary>
        public byte Address { get; set; }

        /// <summary>
        /// Typ zařízení
        /// </summary>
        public IqrfDeviceType DeviceType { get; set; }

        /// <summary>
        /// Verze zařízení
        /// </summary>
        public ushort DeviceVersion { get; set; }
    }

}
