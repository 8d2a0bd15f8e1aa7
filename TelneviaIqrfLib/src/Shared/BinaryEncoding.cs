/*
 * Byte order for BinaryParser reads and writes of multi-byte values.
 */
namespace Telnevia.Iqrf.Lib.Shared
{
	public enum BinaryEncoding
	{
		LittleEndian,
		BigEndian
	}
}
