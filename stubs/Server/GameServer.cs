// Stand-in for the game server: TCP and UDP on 127.0.0.1, the handshake, authentication and a short match.
using System;

namespace Pellabex.Server
{
    public class GameServer
    {
        public string Host { get; }
        public int TcpPort { get; }
        public int UdpPort { get; }

        private readonly PlayerStore players;
        private readonly ModelData model;

        public GameServer(string host, int tcpPort, int udpPort, PlayerStore players, ModelData model)
        {
            Host = host;
            TcpPort = tcpPort;
            UdpPort = udpPort;
            this.players = players;
            this.model = model;
        }

        public void Start()
        {
        }
    }
}
