using System;
using System.IO;
namespace IqrfDpaLib
{

    /// <summary>
    /// Commands of On-Board sensor.
    /// </summary>
    public enum SensorCmd
    {
        /// <summary>
        /// Command tells to return sensor data of temperature.
        /// </summary>
        Temperature = 0x00,

        /// <summary>
        /// Command tells to return sensor data of humidity.
        /// </summary>
        Humidity = 0x01
    }


    /// <summary>
    /// GPIO Direction settings.
    /// </summary>
    /// <remarks>
    /// if bit set on direction value = 0 : pull-up on input, 0 : output, 1 : input
    /// Mask &amp; Direction values can be overwritten by signal after command.
    /// device can overwrite settings.
    /// </remarks>
    public struct DigitalIoDirectionSettings
    {
        /// <summary>
        /// Port A,B,C possible values 0,1,2.
        /// </summary>
        public byte Port { get; set; }

        /// <summary>
        /// Mask Description.
        /// </summary>
        public byte Mask { get; set; }

        /// <summary>
        /// Direction description.
        /// Direction settings, 0-output, 1-input.
        /// </summary>
        public byte Direction { get; set; }
    }

    /// <summary>
    /// GPIO Value settings.
    /// </summary>
    /// <remarks>
    /// 0=Select port A,    value = A (reset)
    /// 1=Select port A,    set=A|par2
    /// 2=Select port A,    clear=A&amp;~par2;
    /// 3=Select port B,    value = B(reset)
    /// 4=Select port B,    set=B|par2
    /// 5=Select port B,    clear=B&amp;~par2;
    /// 6=Select port C,    value = C (reset)
    /// 7=Select port C,    set=C|par2
    /// 8=Select port C,    clear=C&amp;~par2;
    /// 
    /// Par1 select the command for choosed Port from above options.
    /// Par2 select the pin of the port.
    /// Par3 it is not used. (Value = 0)
    /// </remarks>
    public struct DigitalIoValueSettings
    {
        /// <summary>
        /// Params byte 1.
        /// </summary>
        public byte Par1 { get; set; }

        /// <summary>
        /// Params byte 2.
        /// </summary>
        public byte Par2 { get; set; }

        /// <summary>
        /// params byte 3.
        /// </summary>
        public byte Par3 { get; set; }
    }


    /// <summary>
    /// IO digital state response.
    /// </summary>
    public struct DigitalIoState
    {

        /// <summary>
        /// State of Port A.
        /// </summary>
        public byte PortA { get; set; }

        /// <summary>
        /// State of Port B.
        /// </summary>
        public byte PortB { get; set; }

        /// <summary>
        /// State of Port C.
        /// </summary>
        public byte PortC { get; set; }
    }


    /// <summary>
    /// Content od Confirmation respose.
    /// </summary>
    public struct ConfirmationContent
    {
        /// <summary>
        /// This value can set number of BONDED devices.
        /// </summary>
        public byte DPA_Val { get; set; }

        /// <summary>
        /// This value contain max. hops number from coordinator to nodes.
        /// </summary>
        public byte Hops { get; set; }

        /// <summary>
        /// This value contains time needed for TX answer in 10ms.
        /// All values from range 0..255
        /// </summary>
        public byte TimeSlotLength { get; set; }

        /// <summary>
        /// This value contain max hops number from node to coordinator.
        /// </summary>
        public byte HopsRsp { get; set; }

        /// <summary>
        /// Print contain members.
        /// </summary>
        /// <returns>Contain Str.</returns>
        public override string ToString()
        {
            return string.Format("Confirmation Hops = {0} HopsRsp = {1} TimeSlotLength {2}", Hops, HopsRsp, TimeSlotLength);
        }
    }


    /// <summary>
    /// Class for creating encodding DPA frames
    /// </summary>
    public class DpaFrame
    {
        /// <summary>
        /// Prepare on-board sensor request into allocated buffer.
        /// </summary>
        /// <param name="buffer">For sensor commnad.</param>
        /// <param name="address">Node address.</param>
        /// <param name="cmd">Sensor command.</param>
        /// <returns>Prepared frame length.</returns>
        public static int SensorReq(byte[] buffer, byte address, SensorCmd cmd)
        {
            // The caller's buffer must hold at least six bytes, plus one spare byte for the
            // checksum that PrepareInputBuffer writes after the payload.
            buffer[0] = address; //node addr
            buffer[1] = 0x00;
            buffer[2] = 0x20; //sensor
            buffer[3] = (byte)cmd;
            buffer[4] = 0xFF; //DpaValue
            buffer[5] = 0xFF; //Hwpid

            return 6;
        }


        /// <summary>
        /// Parse sensor response frame.
        /// </summary>
        /// <param name="buffer">Entering buffer.</param>
        /// <param name="cmd">Sensor command.</param>
        /// <returns>Humidity or Temperature.</returns>
        public static float ParseSensorRsp(byte[] buffer, SensorCmd cmd)
        {
            // A response echoes the request command with bit 0x80 set, and byte 6 must be zero for
            // the response to be accepted.
            if (buffer[3] != ((byte)cmd | 0x80) || buffer[6] != 0x00)
            {
                throw new InvalidDataException("Error in response structure.");
            }

            // The reading is little-endian, low byte first, as a 16-bit raw value; the frame must
            // hold at least ten bytes or this index throws.
            UInt16 data = (UInt16)(buffer[8] | (buffer[9] << 8));

            // Bit[7 & 6] == 11 if things are all right over I2C, 
            // else 10
            if ((data & 0xC000) != 0xC000)
            {
                throw new InvalidDataException("I2C communication error on sensor.");
            }

            // The top two status bits are cleared so only the 14-bit reading is scaled; the
            // divisor 16384 is 2^14.
            data &= unchecked((UInt16)~(0xC000));
            float fret = 0;
            switch (cmd)
            {
                case SensorCmd.Temperature:
                    // Worked example: a raw value of 8192 (half of 16384) gives -46.85 + 87.86 =
                    // 41.01 degrees.
                    fret = (float)(-46.85 + 175.72 * data / 16384);
                    break;

                case SensorCmd.Humidity:
                    // Worked example: a raw value of 8192 gives -6 + 62.5 = 56.5 percent.
                    fret = (float)(-6 + 125.0 * data / 16384);
                    break;
            }

            // Both enum values are handled above; any other cmd value is rejected by the check at
            // the top, because the echoed command byte would not match.
            return fret;
        }


        /// <summary>
        /// Preapre Digital Output/Input Direction in allocated buffer.
        /// </summary>
        /// <param name="buffer">Request buffer for Direction settings.</param>
        /// <param name="address">Address of node.</param>
        /// <param name="directionSettings">Direction settings.</param>
        /// <returns>Lenght of preparing frame.</returns>
        public static int IoDirectionReq(byte[] buffer, byte address, DigitalIoDirectionSettings[] directionSettings)
        {
            buffer[0] = address; //node addr
            buffer[1] = 0x00;
            buffer[2] = 0x09; //digital I/O
            buffer[3] = 0x00; //General

            buffer[4] = 0xFF; //DpaValue
            buffer[5] = 0xFF; //Hwpid

            // Each setting takes three bytes after the six-byte header, so the buffer must hold at
            // least 6 + 3*n bytes plus one checksum byte.
            for (int i = 0; i < directionSettings.Length; ++i)
            {                
                buffer[(3 * i) + 6] = directionSettings[i].Port;
                buffer[(3 * i) + 7] = directionSettings[i].Mask;
                buffer[(3 * i) + 8] = directionSettings[i].Direction;
            }

            // Example: two settings give 6 + 6 = 12 bytes.
            return 6 + (3 * directionSettings.Length);
        }


        /// <summary>
        /// parse directions response frame, throw exception if response is incorrect.
        /// </summary>
        /// <param name="buffer">Buffer with directions response.</param>
        public static void ValidateIoDirectionRsp(byte[] buffer)
        {
            if (buffer[3] != 0x80 || buffer[6] != 0x00)
            {
                throw new InvalidDataException("Error in response structure. I/O driection.");
            }
        }


        /// <summary>
        /// Prepare Digital Output set request.
        /// </summary>
        /// <param name="buffer">Request buffer.</param>
        /// <param name="address">Address of node.</param>
        /// <param name="valueSettings">Value setting for Digital IO</param>
        /// <returns>Lenght of preparing frame.</returns>
        public static int IoSetReq(byte[] buffer, byte address, DigitalIoValueSettings[] valueSettings)
        {
            buffer[0] = address; //node addr
            buffer[1] = 0x00;
            buffer[2] = 0x09; //digital I/O
            buffer[3] = 0x01; //SetOutput

            buffer[4] = 0xFF; //DpaValue
            buffer[5] = 0xFF; //Hwpid

            // Same layout as IoDirectionReq: three bytes per entry after the six-byte header.
            for (int i = 0; i < valueSettings.Length; ++i)
            {
                buffer[(3 * i) + 6] = valueSettings[i].Par1;
                buffer[(3 * i) + 7] = valueSettings[i].Par2;
                buffer[(3 * i) + 8] = valueSettings[i].Par3;
            }

            return 6 + (3 * valueSettings.Length);
        }


        /// <summary>
        /// Validate response frame of set request.
        /// </summary>
        /// <param name="buffer">bytes of response frame.</param>
        public static void ValidateIoSetRsp(byte[] buffer)
        {
            if (buffer[3] != 0x81 || buffer[6] != 0x00)
            {
                throw new InvalidDataException("Error in response frame structure. I/O get.");
            }
        }


        /// <summary>
        /// Prepare Digital Input Request.
        /// </summary>
        /// <param name="buffer">Prealocating buffer for Digital Input Request directions.</param>
        /// <param name="address">Address of node.</param>
        /// <returns>Length of Prepared frame.</returns>
        public static int IoGetReq(byte[] buffer, byte address)
        {
            buffer[0] = address; //node addr
            buffer[1] = 0x00;
            buffer[2] = 0x09; //digital I/O
            buffer[3] = 0x02; //GetInput

            buffer[4] = 0xFF; //DpaValue
            buffer[5] = 0xFF; //Hwpid

            return 6;
        }


        /// <summary>
        /// parse response for ioget cmd.
        /// </summary>
        /// <param name="buffer">content of response frame.</param>
        /// <returns>Struct with Digital I/O state.</returns>
        public static DigitalIoState ParseIoGetRsp(byte[] buffer)
        {
            if (buffer[3] != 0x82 || buffer[6] != 0x00)
            {
                throw new InvalidDataException("Error in response frame structure. I/O get.");
            }

            // The port states sit at bytes 8 to 10; byte 7 is skipped.
            return new DigitalIoState()
            {
                PortA = buffer[8],
                PortB = buffer[9],
                PortC = buffer[10]
            };
        }


        /// <summary>
        /// Parse confirmation response buffer to structure.
        /// </summary>
        /// <param name="buffer">Content of confirmation response.</param>
        /// <returns>Get Content of Confirmation.</returns>
        public static ConfirmationContent ParseConfirmationRsp(byte[] buffer)
        {
            // Confirmation frames carry 0xFF at byte 6, unlike responses, which require 0x00
            // there.
            if (buffer[6] != 0xFF)
            {
                throw new InvalidDataException("Error in response frame structure. I/O get.");
            }

            return new ConfirmationContent()
            {
                DPA_Val = buffer[7],
                Hops = buffer[8],
                TimeSlotLength = buffer[9],
                HopsRsp = buffer[10],

            };
        }
    }
}
