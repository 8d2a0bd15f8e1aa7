using Telnevia.Iqrf.Lib.Shared;

namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    /// <summary>
    /// Sealed so the frame pool preallocates an instance of it at startup; CommandNumber 4 is the
    /// bond request sent to the coordinator.
    /// </summary>
    public sealed class BondNodeReq : CoordinatorReqBase
    {
        [FramePart(6, BinaryEncoding.LittleEndian)]
        public byte ReqAddr { get; set; }

        [FramePart(7, BinaryEncoding.LittleEndian)]
        public byte BondingMask { get; set; }

        public BondNodeReq()
        {
            this.CommandNumber = (byte)CoordinatorCommand.BondNode;
            this.ReqAddr = 0;
            this.BondingMask = 0;
        }

    }

    /// <summary>
    /// Found by the pool through command 4 on the coordinator peripheral; fields start at offset 8,
    /// after the response header.
    /// </summary>
    [RspFrameType((byte)CoordinatorCommand.BondNode, PeripheralTypes.Coordinator)]
    public class BondNodeRsp
    {
        [FramePart(8, BinaryEncoding.LittleEndian)]
        public byte BondAddr { get; set; }

        [FramePart(9, BinaryEncoding.LittleEndian)]
        public byte NumberOfBonded { get; set; }

        public BondNodeRsp()
        {
            this.BondAddr = 0;
            this.NumberOfBonded = 0;
        }
    }

}
