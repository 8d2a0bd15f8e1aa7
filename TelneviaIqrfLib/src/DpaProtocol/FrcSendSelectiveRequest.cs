/*
 * FRC request frames addressed to the local interface. FrcReqBase sets the address and the FRC
 * peripheral. The pool preallocates only the sealed subclasses; each one fixes its command number
 * in the constructor and its payload layout through FramePart offsets.
 */
using Telnevia.Iqrf.Lib.Shared;

namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    public class FrcReqBase : RequestBase
    {
        public FrcReqBase()
        {
            this.NodeAddress = (ushort)ReservedAddress.LocalInterface;
            this.PeripheralNumber = PeripheralTypes.Frc;
        }
    }

    public sealed class FrcSendReq : FrcReqBase
    {
        [FramePart(6, BinaryEncoding.LittleEndian)]
        public byte FrcSubCommand { get; set; }

        [FramePart(7, BinaryEncoding.LittleEndian)]
        public byte[] UserData { get; set; }

        public FrcSendReq()
        {
            this.CommandNumber = (byte)FrcCommand.Send;
            // 30 user-data bytes follow the subcommand, starting at byte 7.
            this.UserData = new byte[0x1E];
        }
    }

    /// <summary>
    /// Carries only the header; it asks for the FRC data that did not fit in the last send
    /// response.
    /// </summary>
    public sealed class FrcExtraResultReq : FrcReqBase
    {
        public FrcExtraResultReq()
        {
            this.CommandNumber = (byte)FrcCommand.ExtraResult;
        }
    }

    public sealed class FrcSendSelectiveReq : FrcReqBase
    {
        [FramePart(6, BinaryEncoding.LittleEndian)]
        public byte FrcSubCommand { get; set; }

        /// <summary>
        /// 30 bytes hold bits for 240 addresses at bytes 7 to 36, and user data follows at byte 37.
        /// </summary>
        [FramePart(7, BinaryEncoding.LittleEndian)]
        public byte[] SelectedNodes { get; set; }

        [FramePart(37, BinaryEncoding.LittleEndian)]
        public byte[] UserData { get; set; }

        /// <summary>
        /// Bit i%8 of byte i/8 marks address i, so index 9 ORs 0x02 into byte 1. Bits are only set,
        /// never cleared, so bits from earlier calls on the same instance remain. A true entry past
        /// index 239 indexes beyond the 30 bytes and throws.
        /// </summary>
        public void SetSelectedNodes(bool[] addressArray)
        {
            for (var i = 0; i < addressArray.Length; i++)
            {
                if (addressArray[i])
                {
                    this.SelectedNodes[i / 8] |= (byte)(1 << (i % 8));
                }
            }
        }

        public FrcSendSelectiveReq()
        {
            this.CommandNumber = (byte)FrcCommand.SendSelective;
            this.SelectedNodes = new byte[30];
            this.UserData = new byte[25];
        }
    }


    public sealed class FrcSetParamsReq : FrcReqBase
    {
        [FramePart(6, BinaryEncoding.LittleEndian)]
        public FrcResponseTimeEnum FrcResponseTime { get; set; }

        public FrcSetParamsReq()
        {
            // The default response time, kept until a caller sets another.
            this.FrcResponseTime = FrcResponseTimeEnum.ResponseIn320ms;
            this.CommandNumber = (byte)FrcCommand.SetFrcParams;
        }

    }
}
