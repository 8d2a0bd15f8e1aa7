/*
 * First code of the two-byte user range.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{
	public enum FrcSubCommand : byte
	{
		Start_User2Byte = 0xF0
	}
}
