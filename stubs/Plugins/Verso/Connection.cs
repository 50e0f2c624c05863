// Stand-in for Verso's Connection: an open TCP connection; it raises its errors and its closing through the TaskQueue.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Verso
{
    public class Connection
    {
        private readonly TcpClient tcpClient;
        private readonly TaskQueue taskQueue;
        private readonly object sendLock = new object();
        private readonly Stream writeStream;
        private int closed;

        internal Connection(TcpClient tcpClient, TaskQueue taskQueue)
        {
            this.tcpClient = tcpClient;
            this.taskQueue = taskQueue;
            // Reading (on the receiving thread) and writing each get their own buffer over the socket.
            NetworkStream networkStream = tcpClient.GetStream();
            ReadStream = new BufferedStream(networkStream);
            writeStream = new BufferedStream(networkStream);
        }

        /// <summary>
        /// Raised (through the task queue) with the reason when sending or receiving fails; the
        /// connection then closes.
        /// </summary>
        public event Action<Connection, string> OnError;

        /// <summary>
        /// Raised once when the connection closes: at once, on the caller's thread, when Close is
        /// called; through the task queue when the other side closes it or it fails.
        /// </summary>
        public event Action<Connection> OnConnectionClosed;

        public bool Connected
        {
            get { return closed == 0 && tcpClient.Connected; }
        }

        /// <summary>
        /// What the other side sends; read by one thread only.
        /// </summary>
        internal Stream ReadStream { get; }

        internal TaskQueue TaskQueue
        {
            get { return taskQueue; }
        }

        public void SetKeepAliveStatus(bool enabled)
        {
            // The other side may already have closed it before the caller got here.
            if (closed != 0)
                return;

            tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, enabled);
        }

        public void Close()
        {
            if (!MarkClosed())
                return;

            OnConnectionClosed?.Invoke(this);
        }

        /// <summary>
        /// Writes the bytes (and flushes when asked); a failure closes the connection.
        /// </summary>
        internal void Send(byte[] header, byte[] data, bool flush)
        {
            if (closed != 0)
                return;

            try
            {
                lock (sendLock)
                {
                    writeStream.Write(header, 0, header.Length);
                    writeStream.Write(data, 0, data.Length);

                    if (flush)
                        writeStream.Flush();
                }
            }
            catch (Exception exception)
            {
                CloseFromNetwork(exception.Message);
            }
        }

        /// <summary>
        /// Closes after the other side closed (error null) or a failure; does nothing once closed.
        /// </summary>
        internal void CloseFromNetwork(string error)
        {
            if (!MarkClosed())
                return;

            if (error != null)
                taskQueue.Enqueue(() => OnError?.Invoke(this, error));

            taskQueue.Enqueue(() => OnConnectionClosed?.Invoke(this));
        }

        private bool MarkClosed()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
                return false;

            tcpClient.Close();

            return true;
        }
    }
}
