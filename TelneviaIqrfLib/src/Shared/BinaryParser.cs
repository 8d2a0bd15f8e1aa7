using System;
using System.Text;

namespace Telnevia.Iqrf.Lib.Shared
{
	/// <summary>
	/// Multi-byte values in buffers, and hex dumps for the log.
	/// </summary>
	public static class BinaryParser
	{
		public static UInt16 GetUInt16FromBuffer(byte[] buffer, int offset, BinaryEncoding encoding)
		{
			if (encoding == BinaryEncoding.LittleEndian)
				return (UInt16)(buffer[offset] | (buffer[offset + 1] << 8));
			return (UInt16)((buffer[offset] << 8) | buffer[offset + 1]);
		}

		public static void SetUInt16ToBuffer(byte[] buffer, int offset, BinaryEncoding encoding, UInt16 value)
		{
			int first = encoding == BinaryEncoding.LittleEndian ? 0 : 1;
			buffer[offset + first] = (byte)value;
			buffer[offset + 1 - first] = (byte)(value >> 8);
		}

		/// <summary>
		/// Hex bytes separated by spaces, bytesPerLine of them a line.
		/// </summary>
		public static string HexDump(byte[] buffer, int offset, int length, int bytesPerLine)
		{
			var dump = new StringBuilder();
			for (int i = 0; i < length; i++) {
				if (i > 0)
					dump.Append(i % bytesPerLine == 0 ? Environment.NewLine : " ");
				dump.Append(buffer[offset + i].ToString("X2"));
			}
			return dump.ToString();
		}
	}
}
