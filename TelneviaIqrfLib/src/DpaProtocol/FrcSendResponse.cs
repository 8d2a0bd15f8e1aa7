/*
 * Response classes for FRC commands, each tagged with RspFrameType so the frame pool keeps one
 * instance per FRC command number. After the header, the status sits at byte 8 and the data starts
 * at byte 9.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{

    [RspFrameType((byte)FrcCommand.Send, PeripheralTypes.Frc)]
    public class FrcSendRsp
    {
        /// <summary>
        /// Sizes the data array that the pool's instance keeps between deserializations; for
        /// example, 26 two-byte node values after 2 leading bytes use 54 of these 55 bytes.
        /// </summary>
        public const int MaxFrcDataLength = 55;

        /// <summary>
        /// Status byte values that mark an error instead of a normal result.
        /// </summary>
        private enum StatusErrorCodes : byte
        {
            NumberOfFrcSelectedNodesExceeded = 0xfd,
            NonConsitentBondDoRebond = 0xfe,
            NoBondedNodes = 0xff,
        }

        [Shared.FramePart(8, Shared.BinaryEncoding.LittleEndian)]
        public byte Status { get; set; }

        [Shared.FramePart(9, Shared.BinaryEncoding.LittleEndian)]
        public byte[] FrcData { get; set; }

        public FrcSendRsp()
        {
            this.FrcData = new byte[MaxFrcDataLength];
        }
    }

    /// <summary>
    /// Shares FrcSendRsp's layout, but its own attribute makes the pool map the selective-send
    /// command to a separate instance.
    /// </summary>
    [RspFrameType((byte)FrcCommand.SendSelective, PeripheralTypes.Frc)]
    public class FrcSendSelectiveRsp : FrcSendRsp
    {
    }

    [RspFrameType((byte)FrcCommand.ExtraResult, PeripheralTypes.Frc)]
    public class FrcExtraResultRsp
    {
        /// <summary>
        /// Holds the remaining 9 bytes of the 64-byte FRC data that did not fit in the main
        /// response.
        /// </summary>
        public const int MaxFrcExtraLength = 9;
        [Shared.FramePart(8, Shared.BinaryEncoding.LittleEndian)]
        public byte Status { get; set; }

        [Shared.FramePart(9, Shared.BinaryEncoding.LittleEndian)]
        public byte[] FrcData { get; set; }

        public FrcExtraResultRsp()
        {
            this.FrcData = new byte[MaxFrcExtraLength];
        }
    }


    [RspFrameType((byte)FrcCommand.SetFrcParams, PeripheralTypes.Frc)]
    public class FrcSetFrcParamsRsp
    {
        [Shared.FramePart(8, Shared.BinaryEncoding.LittleEndian)]
        public FrcResponseTimeEnum LastFrcResponseTime { get; set; }

        public FrcSetFrcParamsRsp()
        {
            // Stays Unknown until a response is deserialized into this instance.
            this.LastFrcResponseTime = FrcResponseTimeEnum.Unknown;
        }
    }

}
