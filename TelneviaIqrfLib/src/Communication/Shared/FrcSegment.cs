using Telnevia.Iqrf.Lib.DpaProtocol;
using Telnevia.Iqrf.Lib.Shared;
using System;

namespace Telnevia.Iqrf.Lib.Communication.Shared
{
    internal struct FrcSegment
    {
        /// <summary>
        /// pole bitu pro 8 zarizeni na co se odpovida v user datech
        /// </summary>
        public byte[] SelectionArray { get; set; }

        /// <summary>
        /// posunutí adresy
        /// </summary>
        public byte[] AddressArray { get; set; }

        /// <summary>
        /// počet zarizeni ve frc
        /// </summary>
        public int NodesCount { get; set; }

        /// <summary>
        /// frc prikaz
        /// </summary>
        public byte FrcSubCommand { get; set; }

        /// <summary>
        /// delka hodnoty 
        /// </summary>
        public FrcValueLength ValueLength { get; set; }

        /// <summary>
        /// cas na odpoved
        /// </summary>
        public FrcResponseTimeEnum FrcResponseTime { get; set; }

        /// <summary>
        /// One FRC response holds at most 55 data bytes, so 55 one-byte or, from index 2, 26
        /// two-byte node values fit. Beyond that an extra-result read is required.
        /// </summary>
        public bool NeedExtraFrcResult
        {
            get
            {
                return
                    (this.ValueLength == FrcValueLength.OneByte && this.NodesCount > 55) ||
                    (this.ValueLength == FrcValueLength.TwoBytes && this.NodesCount > 26);
            }
        }

        /// <summary>
        /// Copies each selected node's two bytes into slot 2*address of outputMemory, in ascending
        /// address order. Data past the end of sendData is read from extraSendData, which must then
        /// be non-null.
        /// </summary>
        public void UpdateMemory(byte[] outputMemory, byte[] sendData, byte[] extraSendData = null)
        {
            switch (this.ValueLength)
            {
                case FrcValueLength.OneByte:
                    {
                        throw new NotSupportedException();
                    }
                case FrcValueLength.TwoBytes:
                    {
                        // Two-byte values begin at index 2 of the FRC data.
                        int sendDataIndex = 2; //přeskočí se první byte co je globálně u všech segmentů společný
                        for (int i = 0; i < this.SelectionArray.Length; i++)
                        {
                            for (int j = 0; j < 8; j++)
                            {
                                if (((this.SelectionArray[i] >> j) & 1) == 1)
                                {
                                    //pricitani globalniho offsetu, preskocit prvni byte  
                                    int address = ((i * 8) + j);
                                    if (sendDataIndex + 1 < sendData.Length)
                                    {
                                        outputMemory[(2 * address)] = sendData[sendDataIndex];
                                        outputMemory[(2 * address) + 1] = sendData[sendDataIndex + 1];
                                    }
                                    else if (sendDataIndex < sendData.Length)
                                    {
                                        // The value's second byte is the first of the extra result.
                                        outputMemory[(2 * address)] = sendData[sendDataIndex];
                                        outputMemory[(2 * address) + 1] = extraSendData[0];
                                    }
                                    else
                                    {
                                        outputMemory[(2 * address)] = extraSendData[sendDataIndex - sendData.Length];
                                        outputMemory[(2 * address) + 1] = extraSendData[sendDataIndex - sendData.Length + 1];
                                    }
                                    sendDataIndex += 2;
                                }
                            }
                        }
                        break;
                    }
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// 240 addresses (0 to 239) times 2 bytes gives 480 bytes, indexed as 2*address.
        /// </summary>
        public static byte[] AllocMemory(FrcValueLength valueLength)
        {
            switch (valueLength)
            {
                case FrcValueLength.OneByte:
                    {
                        throw new NotSupportedException();
                    }
                case FrcValueLength.TwoBytes:
                    {
                        return new byte[240 * 2];
                    }
                default: throw new NotSupportedException();
            }
        }
    }

}
