/*
 * Two 16-bit device type codes.
 */
namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	public enum IqrfDeviceType : ushort
	{
		SHT2x_Sensor = 0x8001,
		OneWire_Sensor = 0x8002
	}
}
