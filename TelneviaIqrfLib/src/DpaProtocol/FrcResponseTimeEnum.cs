/*
 * Larger values stand for longer times, and the FRC manager relies on this with its > comparison.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{
	public enum FrcResponseTimeEnum : byte
	{
		ResponseIn40ms = 0x00,
		ResponseIn320ms = 0x10,
		ResponseIn640ms = 0x20,
		ResponseIn1280ms = 0x30,
		ResponseIn2560ms = 0x40,
		ResponseIn5120ms = 0x50,
		ResponseIn10240ms = 0x60,
		ResponseIn20480ms = 0x70,
		Unknown = 0xFF
	}
}
