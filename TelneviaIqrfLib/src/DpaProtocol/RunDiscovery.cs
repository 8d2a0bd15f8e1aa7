using Telnevia.Iqrf.Lib.Shared;

namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    /// <summary>
    /// Sealed so the frame pool preallocates an instance of it at startup; discovers the bonded
    /// nodes at full TX power (7) up to MaxAddr, 0 for every address.
    /// </summary>
    public sealed class RunDiscoveryReq : CoordinatorReqBase
    {
        [FramePart(6, BinaryEncoding.LittleEndian)]
        public byte TxPower { get; set; }

        [FramePart(7, BinaryEncoding.LittleEndian)]
        public byte MaxAddr { get; set; }

        public RunDiscoveryReq()
        {
            this.CommandNumber = (byte)CoordinatorCommand.RunDiscovery;
            this.TxPower = 7;
            this.MaxAddr = 0;
        }
    }

    /// <summary>
    /// Carries the number of discovered nodes.
    /// </summary>
    [RspFrameType((byte)CoordinatorCommand.RunDiscovery, PeripheralTypes.Coordinator)]
    public class RunDiscoveryRsp
    {
        [FramePart(8, BinaryEncoding.LittleEndian)]
        public byte NumberOfDiscovered { get; set; }
    }
}
