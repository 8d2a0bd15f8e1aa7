/*
 * Response to the coordinator's discovered-nodes query, holding a 32-byte bitmap from frame byte 8
 * in which bit j of byte i marks address i*8+j.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    [RspFrameType((byte)CoordinatorCommand.GetDiscoveredNodes, PeripheralTypes.Coordinator)]
    public class CoordinatorGetDiscoveredNodesRsp
    {
        internal const byte DiscoveredNodesArrayCount = 32;
        [Shared.FramePart(8, Shared.BinaryEncoding.LittleEndian)]
        public byte[] DiscoveredNodesResponse { get; set; }

        public CoordinatorGetDiscoveredNodesRsp()
        {
            this.DiscoveredNodesResponse = new byte[DiscoveredNodesArrayCount];
        }
        /// <summary>
        /// Clears addressArray, then sets true for each set bit; for example, byte 1 = 0x80 sets
        /// index 15. The array needs 256 entries to cover every bit.
        /// </summary>
        private void DiscoveredNodeAddress(bool[] addressArray)
        {
            for (var i = 0; i < addressArray.Length; i++)
            {
                addressArray[i] = false;
            }
            for (var i = 0; i < this.DiscoveredNodesResponse.Length; i++)
            {
                byte mask = 1;
                for (var j = 0; j < 8; j++)
                {
                    if ((mask & this.DiscoveredNodesResponse[i]) != 0)
                    {
                        addressArray[(i * 8) + j] = true;
                    }
                    mask <<= 1;
                }
            }
        }
    }
}
