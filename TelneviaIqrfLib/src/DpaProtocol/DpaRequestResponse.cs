/*
 * Defines the DPA frame header shared by requests and responses, and the key that links a response
 * command to its class. FramePart offsets put the node address at 0–1, peripheral at 2, command at
 * 3 and hardware profile at 4–5. Requests place their payload from byte 6. Responses add error and
 * value bytes at 6 and 7, so response payloads start at 8. DpaFramePool uses RspFrameType to index
 * one response instance by ResponseId.
 */
using System;

namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    /// <summary>
    /// Serves as a dictionary key under default struct equality, so both the command number and the
    /// peripheral must match.
    /// </summary>
    public struct ResponseId
    {
        public byte CommandNumber { get; set; }
        public PeripheralTypes Peripheral { get; set; }
    }

    /// <summary>
    /// Trida umoznujici najit odpovidajici response frame k danemu commandNumber a PNUM
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RspFrameType : Attribute
    {
        public ResponseId ResponseParams { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="command">Command number.</param>
        /// <param name="peripheral">Peripheral type.</param>
        public RspFrameType(byte command, PeripheralTypes peripheral)
        {
            // ResponseParams is a struct property, so its fields can't be set in place; the code
            // changes a copy and assigns it back.
            var responseParams = this.ResponseParams;
            responseParams.CommandNumber = command;
            responseParams.Peripheral = peripheral;
            this.ResponseParams = responseParams;
        }
    }

    /// <summary>
    /// Instance je pre-alokovana pri startu 
    /// </summary>
    public class RequestBase
    {
        [Shared.FramePart(0, Shared.BinaryEncoding.LittleEndian)]
        public UInt16 NodeAddress { get; set; }

        [Shared.FramePart(2, Shared.BinaryEncoding.LittleEndian)]
        public PeripheralTypes PeripheralNumber { get; set; }

        [Shared.FramePart(3, Shared.BinaryEncoding.LittleEndian)]
        public byte CommandNumber { get; set; }

        [Shared.FramePart(4, Shared.BinaryEncoding.LittleEndian)]
        public UInt16 HwProfile { get; set; }
    }

    public struct ResponseBase
    {
        [Shared.FramePart(0, Shared.BinaryEncoding.LittleEndian)]
        public UInt16 NodeAddress { get; set; }

        [Shared.FramePart(2, Shared.BinaryEncoding.LittleEndian)]
        public PeripheralTypes PeripheralNumber { get; set; }

        [Shared.FramePart(3, Shared.BinaryEncoding.LittleEndian)]
        public byte CommandNumber { get; set; }

        [Shared.FramePart(4, Shared.BinaryEncoding.LittleEndian)]
        public UInt16 HwProfile { get; set; }

        [Shared.FramePart(6, Shared.BinaryEncoding.LittleEndian)]
        public DpaErrors DpaError { get; set; }

        [Shared.FramePart(7, Shared.BinaryEncoding.LittleEndian)]
        public DpaErrors DpaValue { get; set; }
    }

    /// <summary>
    /// Fields start at byte 8, right after the 8-byte response header.
    /// </summary>
    public class Confirmation
    {
        [Shared.FramePart(8, Shared.BinaryEncoding.LittleEndian)]
        public byte TimeSlots { get; set; }

        [Shared.FramePart(9, Shared.BinaryEncoding.LittleEndian)]
        public byte Hops { get; set; }

        [Shared.FramePart(10, Shared.BinaryEncoding.LittleEndian)]
        public byte ResponseHops { get; set; }
    }
}
