/*
 * Checks the serial link's byte-level pieces: the one-wire CRC over an inclusive index range, and
 * framing that wraps a payload in 0x7E flags, escapes special bytes and carries a CRC byte after
 * the payload.
 */
using System.Linq;
using IqrfDpaLib;
using Xunit;

namespace IqrfTests
{
    public class FramingTests
    {
        [Fact]
        public void OneWireCrcGivesKnownValues()
        {
            // The end index is inclusive, so start 0 with end -1 covers no byte and returns the
            // CRC's start value, 0xFF.
            Assert.Equal(0xFF, OneWireCrc.CalcOneWireCrc(new byte[] { 0x00 }, 0, -1));
            Assert.Equal(0x35, OneWireCrc.CalcOneWireCrc(new byte[] { 0x00 }, 0, 0));
            // Only bytes start to end count: the 0xAA around them change nothing.
            var check = new byte[] { 0xAA, (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7', (byte)'8', (byte)'9', 0xAA };
            Assert.Equal(0x0B, OneWireCrc.CalcOneWireCrc(check, 1, 9));
            // A reflected CRC without a final XOR comes to zero over the data and its own CRC.
            check[10] = 0x0B;
            Assert.Equal(0x00, OneWireCrc.CalcOneWireCrc(check, 1, 10));
        }

        [Fact]
        public void PayloadWithFlagAndEscapeComesBack()
        {
            var payload = new byte[] { 0x01, 0x00, 0x7E, 0x7D, 0x20, 0xFF, 0 };
            var encoded = new byte[32];
            // Only the first 6 payload bytes are framed, and the result is the whole encoded
            // length with both flags.
            int length = HdlcLayer.PrepareInputBuffer(payload, 6, encoded);

            Assert.Equal(0x7E, encoded[0]);
            Assert.Equal(0x7E, encoded[length - 1]);
            // 0x7E and 0x7D each become 0x7D followed by the byte XOR 0x20, while 0x20 passes
            // unchanged.
            Assert.Equal(new byte[] { 0x01, 0x00, 0x7D, 0x5E, 0x7D, 0x5D, 0x20, 0xFF }, encoded.Skip(1).Take(8).ToArray());
            Assert.True(HdlcLayer.CheckMarks(encoded, length));

            var received = new byte[32];
            Assert.False(HdlcLayer.CheckReceivedFrame(encoded, length - 1, received));
            Assert.True(HdlcLayer.CheckReceivedFrame(encoded, length, received));

            var decoded = new byte[32];
            // Length - 1 leaves out the closing flag, and the 7 bytes returned are the 6 payload
            // bytes plus the CRC byte.
            int decodedLength = HdlcLayer.UnEscapeInputBuffer(encoded, length - 1, decoded);
            Assert.Equal(7, decodedLength);
            Assert.Equal(payload.Take(6), decoded.Take(6));
            Assert.True(HdlcLayer.CheckCrc(decoded, decodedLength));

            // Flipping one bit of byte 4 (0x20 to 0x21) must break the CRC.
            decoded[4] ^= 0x01;
            Assert.False(HdlcLayer.CheckCrc(decoded, decodedLength));
        }
    }
}
