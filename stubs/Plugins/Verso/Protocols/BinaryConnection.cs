// Stand-in for Verso's BinaryConnection (namespace Verso.Protocols): whole binary messages over a Connection, framed as a 4-byte little-endian length then the payload (see Verso.Net.MessageFraming).
using System;
using System.IO;
using System.Threading;
using Verso.Net;

namespace Verso.Protocols
{
    /// <summary>
    /// Wire format, both directions: [uint32 little-endian N][N payload bytes], one frame per message.
    /// A received N above maxMessageSize raises OnProtocolError and closes the connection.
    /// Received messages are raised through the connection's TaskQueue, in arrival order.
    /// </summary>
    public class BinaryConnection
    {
        private readonly int maxMessageSize;

        public Connection connection;

        /// <summary>
        /// Starts reading the connection's messages on a background thread.
        /// </summary>
        public BinaryConnection(Connection connection, int maxMessageSize)
        {
            this.connection = connection;
            this.maxMessageSize = maxMessageSize;

            new Thread(Receive) { IsBackground = true, Name = "Verso.BinaryConnection" }.Start();
        }

        /// <summary>
        /// Raised (through the task queue) with each whole message received.
        /// </summary>
        public event Action<BinaryConnection, byte[]> OnBinaryMessageReceived;

        /// <summary>
        /// Raised (through the task queue) when a received frame is larger than the maximum message size.
        /// </summary>
        public event Action<BinaryConnection> OnProtocolError;

        /// <summary>
        /// Sends data as one message; flush pushes it out at once instead of leaving it buffered.
        /// </summary>
        public void SendBinary(byte[] data, bool flush)
        {
            connection.Send(MessageFraming.CreateHeader(data.Length), data, flush);
        }

        private void Receive()
        {
            var header = new byte[MessageFraming.HeaderSize];

            try
            {
                while (ReadExactly(header))
                {
                    int length = MessageFraming.ReadPayloadLength(header);

                    if (length < 0 || length > maxMessageSize)
                    {
                        connection.TaskQueue.Enqueue(() => OnProtocolError?.Invoke(this));
                        connection.CloseFromNetwork(null);
                        return;
                    }

                    var message = new byte[length];
                    if (!ReadExactly(message))
                        break;

                    connection.TaskQueue.Enqueue(() => OnBinaryMessageReceived?.Invoke(this, message));
                }

                connection.CloseFromNetwork(null);
            }
            catch (Exception exception)
            {
                // After a local Close this reports nothing: the connection is already closed.
                connection.CloseFromNetwork(exception.Message);
            }
        }

        // False when the other side closed the connection before the buffer was full.
        private bool ReadExactly(byte[] buffer)
        {
            int offset = 0;

            while (offset < buffer.Length)
            {
                int read = connection.ReadStream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                    return false;

                offset += read;
            }

            return true;
        }
    }
}
