/*
 * Response to the coordinator's bonded-nodes query. It carries the bonding bitmap from frame byte
 * 8 and turns it into node addresses, where bit j of byte i stands for address i*8+j.
 */
using System.Collections.Generic;

namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    [RspFrameType((byte)CoordinatorCommand.GetBondedNodes, PeripheralTypes.Coordinator)]
    public class CoordinatorGetBondedNodesRsp
    {
        /// <summary>
        /// 32 bytes give 256 bits, one for each possible address.
        /// </summary>
        internal const byte BondedNodesArrayCount = 32;
        [Shared.FramePart(8, Shared.BinaryEncoding.LittleEndian)]
        public byte[] BondedNodesResponse { get; set; }

        public CoordinatorGetBondedNodesRsp()
        {
            this.BondedNodesResponse = new byte[BondedNodesArrayCount];
        }

        /// <summary>
        /// Clears addressArray, then sets true for each set bit. It needs an entry at i*8+j for
        /// every set bit, so 256 entries cover any response.
        /// </summary>
        private void BondedNodeAddress(bool[] addressArray)
        {
            for (var i = 0; i < addressArray.Length; i++)
            {
                addressArray[i] = false;
            }
            for (var i = 0; i < this.BondedNodesResponse.Length; i++)
            {
                byte mask = 1;
                for (var j = 0; j < 8; j++)
                {
                    if ((mask & this.BondedNodesResponse[i]) != 0)
                    {
                        addressArray[(i * 8) + j] = true;
                    }
                    mask <<= 1;
                }
            }
        }

        /// <summary>
        /// Returns the addresses of set bits in ascending order: bytes 0x05, 0x01 give 0, 2 and 8.
        /// An all-clear bitmap gives an empty array.
        /// </summary>
        public byte[] GetBondedNodeAddress()
        {
            var byteList = new List<byte>();
            for (var i = 0; i < this.BondedNodesResponse.Length; i++)
            {
                byte mask = 1;
                for (var j = 0; j < 8; j++)
                {
                    if ((mask & this.BondedNodesResponse[i]) != 0)
                    {
                        byteList.Add((byte)((i * 8) + j));
                    }
                    mask <<= 1;
                }
            }

            return byteList.ToArray();
        }
    }
}
