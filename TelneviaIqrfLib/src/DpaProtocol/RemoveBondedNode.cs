using Telnevia.Iqrf.Lib.Shared;

namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    /// <summary>
    /// Sealed so the frame pool preallocates an instance of it at startup; CommandNumber 5 removes
    /// the bond of the node at BondAddr.
    /// </summary>
    public sealed class RemoveBondedNodeReq : CoordinatorReqBase
    {
        [FramePart(6, BinaryEncoding.LittleEndian)]
        public byte BondAddr { get; set; }

        public RemoveBondedNodeReq()
        {
            this.CommandNumber = (byte)CoordinatorCommand.RemoveBondedNode;
            this.BondAddr = 0;
        }
    }

    /// <summary>
    /// Carries the number of nodes still bonded.
    /// </summary>
    [RspFrameType((byte)CoordinatorCommand.RemoveBondedNode, PeripheralTypes.Coordinator)]
    public class RemoveBondedNodeRsp
    {
        [FramePart(8, BinaryEncoding.LittleEndian)]
        public byte NumberOfBonded { get; set; }
    }
}
