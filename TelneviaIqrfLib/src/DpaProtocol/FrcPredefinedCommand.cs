/*
 * Predefined FRC subcommand codes. They lie outside the user ranges, so GetFrcInfo rejects all of
 * them.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{
	public enum FrcPredefinedCommand : byte
	{
        Prebonding = 0x00,
        UartSpiData = 0x01,
        AcknowledgedBroadcastBits = 0x02,
        Temperature = 0x80,
        AcknowledgedBroadcastBytes = 0x81,
        MemoryRead = 0x82,
        MemoryReadPlus1 = 0x83,
        FrcResponseTime = 0x84
	}
}
