/*
 * Status byte of a DPA response. The UART channel accepts only StatusNoError and throws for every
 * other value.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{
	public enum DpaErrors : byte
	{
		StatusNoError = 0x00,
		ErrorFail = 0x01,
		ErrorPcmd = 0x02,
		ErrorPnum = 0x03,
		ErrorAddr = 0x04,
		ErrorDataLen = 0x05,
		ErrorData = 0x06,
		ErrorHwprofile = 0x07,
		ErrorNadr = 0x08,
		ErrorIfaceCustomHandler = 0x09,
		StatusConfirmation = 0xFF
	}
}
