// Stand-in for Verso's wire framing of binary messages (namespace Verso.Net): each message is a 4-byte little-endian length, then that many payload bytes.
namespace Verso.Net
{
    /// <summary>
    /// Frame = 4-byte little-endian unsigned payload length N (header not counted), then the N payload
    /// bytes. N may be 0. A receiver rejects N above its maximum message size as a protocol error.
    /// </summary>
    public static class MessageFraming
    {
        public const int HeaderSize = 4;

        public static byte[] CreateHeader(int payloadLength)
        {
            return new[]
            {
                (byte)payloadLength,
                (byte)(payloadLength >> 8),
                (byte)(payloadLength >> 16),
                (byte)(payloadLength >> 24)
            };
        }

        /// <summary>
        /// The payload length in a header; uint.MaxValue-sized lengths come back as negative.
        /// </summary>
        public static int ReadPayloadLength(byte[] header)
        {
            return header[0] | (header[1] << 8) | (header[2] << 16) | (header[3] << 24);
        }
    }
}
