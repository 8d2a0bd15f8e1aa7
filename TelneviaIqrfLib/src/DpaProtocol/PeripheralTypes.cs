/*
 * Peripheral numbers: built-in peripherals at 0x00–0x0D, ten user peripherals at 0x20–0x29, and
 * 0xFF for enumeration.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{
	public enum PeripheralTypes : byte
	{
		Coordinator = 0x00,
		Node = 0x01,
		Os = 0x02,
		Eeprom = 0x03,
		Eeeprom = 0x04,
		Ram = 0x05,
		LedR = 0x06,
		LedG = 0x07,
		Spi = 0x08,
		Io = 0x09,
		Thermometer = 0x0A,
		Pwm = 0x0B,
		Uart = 0x0C,
		Frc = 0x0D,
		UserPeripheral0 = 0x20,
		UserPeripheral1 = 0x21,
		UserPeripheral2 = 0x22,
		UserPeripheral3 = 0x23,
		UserPeripheral4 = 0x24,
		UserPeripheral5 = 0x25,
		UserPeripheral6 = 0x26,
		UserPeripheral7 = 0x27,
		UserPeripheral8 = 0x28,
		UserPeripheral9 = 0x29,
		Enumeration = 0xFF
	}
}
