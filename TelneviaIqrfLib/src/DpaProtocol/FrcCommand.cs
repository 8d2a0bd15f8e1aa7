/*
 * FRC peripheral command codes, numbered 0 to 3.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{
	public enum FrcCommand : byte
	{
		Send = 0x00,
		ExtraResult = 0x01,
		SendSelective = 0x02,
		SetFrcParams = 0x03
	}
}
