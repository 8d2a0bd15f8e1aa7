/*
 * Each value is the width in bits of one node's result.
 */
namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	public enum FrcValueLength : byte
	{
		TwoBits = 2,
		OneByte = 8,
		TwoBytes = 16
	}
}
