// Stand-in for Verso's Client: opens a TCP connection in the background and reports it (or the failure) through the config's TaskQueue.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Verso
{
    public class Client
    {
        private readonly ClientConfig config;

        public Client(ClientConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// Raised (through the task queue) with the open connection.
        /// </summary>
        public event Action<Connection> OnConnected;

        /// <summary>
        /// Raised (through the task queue) with the reason when the connection can't be opened.
        /// </summary>
        public event Action<string> OnError;

        /// <summary>
        /// Starts connecting and returns at once.
        /// </summary>
        public void Connect(string host, int port)
        {
            Task.Run(() => ConnectAsync(host, port));
        }

        private async Task ConnectAsync(string host, int port)
        {
            TcpClient tcpClient = config.supportIPv6 ? new TcpClient() : new TcpClient(AddressFamily.InterNetwork);

            try
            {
                await tcpClient.ConnectAsync(host, port);
                tcpClient.NoDelay = config.realTime;
            }
            catch (Exception exception)
            {
                tcpClient.Dispose();
                config.taskQueue.Enqueue(() => OnError?.Invoke(exception.Message));
                return;
            }

            var connection = new Connection(tcpClient, config.taskQueue);
            config.taskQueue.Enqueue(() => OnConnected?.Invoke(connection));
        }
    }
}
