/*
 * Four FRC subcommand codes, all in the two-byte user range.
 */
namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	enum FrcConfigSubCommandSet : byte
	{
		SerialNumberLowWord = 0xF0,
		SerialNumberHighWord = 0xF1,
		HwPid = 0xF2,
		HwPidVer = 0xF3,
	}
}
