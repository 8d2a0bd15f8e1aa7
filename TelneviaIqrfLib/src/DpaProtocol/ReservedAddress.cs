/*
 * Two fixed 16-bit addresses used in place of a node address.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{
	public enum ReservedAddress : ushort
	{
		Coordinator = 0x0000,
		LocalInterface = 0x00FC
	}
}
