namespace IqrfDpaLib
{
    /// <summary>
    /// Checksum of DPA UART frames: 1-Wire CRC-8 (x^8 + x^5 + x^4 + 1, LSB first), starting at 0xFF.
    /// </summary>
    public class OneWireCrc
    {
        /// <summary>
        /// Calculate the checksum of a buffer part.
        /// </summary>
        /// <param name="buffer">Buffer with data.</param>
        /// <param name="start">Index of the first covered byte.</param>
        /// <param name="end">Index of the last covered byte.</param>
        /// <returns>Checksum.</returns>
        public static byte CalcOneWireCrc(byte[] buffer, int start, int end)
        {
            byte crc = 0xFF;

            for (int k = start; k <= end; k++)
            {
                crc ^= buffer[k];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (byte)((crc & 0x01) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1);
                }
            }

            return crc;
        }
    }
}
