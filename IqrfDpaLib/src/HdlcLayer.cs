using System;
using System.IO;

namespace IqrfDpaLib
{
    /// <summary>
    /// Class for creating encoding DPA into HDLC frames
    /// </summary>
    public class HdlcLayer
    {
        /// <summary>
        /// Check marks '0x7E' starting and ending of frame
        /// </summary>
        /// <param name="inputBuffer">Received buffer</param>
        /// <param name="inputLength">length of buffer</param>
        /// <returns>If frame has marks.</returns>
        public static bool CheckMarks(byte[] inputBuffer, int inputLength)
        {
            if (!(inputBuffer[0] == 0x7E && inputBuffer[inputLength - 1] == 0x7E))
            {
                return false;
            }
            else
                return true;

        }

        /// <summary>
        /// Verify integrity of frame.
        /// </summary>
        /// <param name="inputBuffer">Received buffer.</param>
        /// <param name="inputLength">Lenth of frame.</param>
        /// <returns>If the checksum matches.</returns>
        public static bool CheckCrc(byte[] inputBuffer, int inputLength)
        {
            // The checksum covers bytes 0 to inputLength-2, which excludes the last byte, where
            // the received checksum sits.
            byte calculatedCrc = OneWireCrc.CalcOneWireCrc(inputBuffer, 0, inputLength - 2);
            byte recCrc = inputBuffer[inputLength - 1];

            if (recCrc != calculatedCrc)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Encode HDLC frames into buffer based on RFC1662.
        /// 0x7E ---> marks beginning and ending of frame
        /// 0x7D &amp; 0x20 ---> escape bytes
        /// </summary>
        /// <param name="inputBuffer">Buffer to encode.</param>
        /// <param name="inputLength">Buffer length.</param>
        /// <param name="outputBuffer">Buffer for output.</param>
        /// <returns>Length of encoded frame.</returns>
        public static int PrepareInputBuffer(byte[] inputBuffer, int inputLength, byte[] outputBuffer)
        {
            outputBuffer[0] = 0x7E;
            int i = 1;

            // This writes one byte past the payload, so inputBuffer must be at least inputLength +
            // 1 long. The checksum covers bytes 0 to inputLength-1.
            inputBuffer[inputLength] = OneWireCrc.CalcOneWireCrc(inputBuffer, 0, inputLength - 1);

            // The bound is <= so that the appended checksum byte is escaped along with the
            // payload.
            for (int k = 0; k <= inputLength; k++)
            {
                // Flag and escape bytes are sent as 0x7D followed by the byte XOR 0x20. For
                // example, 0x7E becomes 7D 5E.
                if (inputBuffer[k] == 0x7E || inputBuffer[k] == 0x7D)
                {
                    outputBuffer[i++] = 0x7D;
                    outputBuffer[i++] = (byte)(inputBuffer[k] ^ 0x20);
                }
                else
                    outputBuffer[i++] = inputBuffer[k];
            }

            // The worst case is every byte escaped, so outputBuffer needs 2*(inputLength+1)+2
            // bytes.
            outputBuffer[i++] = 0x7E;

            return i;

        }

        /// <summary>
        /// Check that the received bytes are one whole frame with a valid checksum.
        /// </summary>
        /// <param name="receivedBuffer">Received buffer.</param>
        /// <param name="receivedLength">Count of received bytes.</param>
        /// <param name="decodedBuffer">Buffer for the decoded frame.</param>
        /// <returns>If the frame is complete and its checksum matches.</returns>
        public static bool CheckReceivedFrame(byte[] receivedBuffer, int receivedLength, byte[] decodedBuffer)
        {
            if (receivedLength < 2 || !CheckMarks(receivedBuffer, receivedLength))
            {
                return false;
            }

            int decodedLength = UnEscapeInputBuffer(receivedBuffer, receivedLength - 1, decodedBuffer);
            return decodedLength > 1 && CheckCrc(decodedBuffer, decodedLength);
        }

        /// <summary>
        /// Decode HDLC frames from buffer based on RFC1662.
        /// </summary>
        /// <param name="inputBuffer">Buffer with HDLC frames.</param>
        /// <param name="inputLength">Buffer length.</param>
        /// <param name="outputBuffer">Buffer for decoded frame.</param>
        /// <returns>Length of decoded frame.</returns>
        public static int UnEscapeInputBuffer(byte[] inputBuffer, int inputLength, byte[] outputBuffer)
        {
            int o = 0;

            // The loop starts at 1 to skip the opening 0x7E. inputLength is the index of the
            // closing flag, so that flag is never copied.
            for (int k = 1; k < inputLength; k++)
            {
                if (o >= outputBuffer.Length)
                {
                    throw new InvalidDataException("Decoded frame exceeds output buffer.");
                }

                if (inputBuffer[k] == 0x7D)
                {
                    // The byte after 0x7D is the escaped one; a frame that ends right after 0x7D
                    // is rejected.
                    k++;
                    if (k >= inputLength)
                    {
                        throw new InvalidDataException("Incomplete escape sequence in frame.");
                    }
                    outputBuffer[o++] = (byte)(inputBuffer[k] ^ 0x20);
                }
                else
                {
                    outputBuffer[o++] = inputBuffer[k];
                }

            }

            return o;

        }

    }
}
