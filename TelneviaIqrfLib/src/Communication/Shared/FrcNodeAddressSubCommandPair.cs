/*
 * Timestamp key; struct equality compares both fields by value.
 */
namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	public struct FrcNodeAddressSubCommandPair
	{
		public byte Address;
		public byte SubCommand;
	}
}
