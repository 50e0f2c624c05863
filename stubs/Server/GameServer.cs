// Stand-in for the game server: TCP and UDP on 127.0.0.1, the handshake, authentication, ping and a short match.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Pellabex.Outpost.Model.Net;

namespace Pellabex.Server
{
    /// <summary>
    /// TCP messages travel in Verso's framing: a 4-byte little-endian payload length, then the
    /// payload. Each connection gets a handshake token over TCP; the token coming back as a UDP
    /// datagram names the connection's UDP endpoint and earns HandshakeResult(true). Without it
    /// within HandshakeTimeout the connection goes on over TCP only (HandshakeResult(false)).
    /// </summary>
    public class GameServer
    {
        private const int HandshakeTimeout = 3000;

        public string Host { get; }
        public int TcpPort { get; }
        public int UdpPort { get; }

        private readonly PlayerStore players;
        private readonly ModelData model;
        private readonly ConcurrentDictionary<string, Session> sessions = new ConcurrentDictionary<string, Session>();
        private TcpListener listener;
        private UdpClient udp;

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
            listener = new TcpListener(IPAddress.Parse(Host), TcpPort);
            listener.Start();
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(Host), UdpPort));

            new Thread(Accept) { IsBackground = true, Name = "GameServer.Accept" }.Start();
            new Thread(ReceiveUdp) { IsBackground = true, Name = "GameServer.Udp" }.Start();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new Session(this, client, Guid.NewGuid().ToString("N"));
                sessions[session.Token] = session;
                new Thread(session.Run) { IsBackground = true, Name = "GameServer.Session" }.Start();
            }
        }

        private void ReceiveUdp()
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try
                {
                    datagram = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    // A datagram sent to a closed client port comes back as an error here.
                    continue;
                }

                if (sessions.TryGetValue(Encoding.UTF8.GetString(datagram), out Session session))
                {
                    session.UdpHandshake(from);
                }
            }
        }

        internal void SendUdp(byte[] datagram, IPEndPoint to)
        {
            udp.Send(datagram, datagram.Length, to);
        }

        internal void Remove(Session session)
        {
            sessions.TryRemove(session.Token, out _);
        }

        internal PlayerStore Players => players;

        internal ModelData Model => model;

        /// <summary>
        /// One client connection: its handshake, its requests, and its match once it asks for one.
        /// </summary>
        internal class Session
        {
            private readonly GameServer server;
            private readonly TcpClient client;
            private readonly NetworkStream stream;
            private readonly object sendLock = new object();
            private bool handshakeDone;
            private IPEndPoint udpEndPoint;
            private Match match;

            public string Token { get; }

            public GameServer Server => server;

            public Session(GameServer server, TcpClient client, string token)
            {
                this.server = server;
                this.client = client;
                stream = client.GetStream();
                Token = token;
            }

            public bool Closed { get; private set; }

            public void Run()
            {
                Log($"connected {client.Client.RemoteEndPoint}");
                try
                {
                    SendReliable(Packets.HandshakeToken(Token));
                    new Timer(_ => FinishHandshake(null), null, HandshakeTimeout, Timeout.Infinite);

                    byte[] header = new byte[4];
                    while (ReadExactly(header))
                    {
                        byte[] payload = new byte[BitConverter.ToInt32(header, 0)];
                        if (!ReadExactly(payload))
                        {
                            break;
                        }
                        Receive(payload);
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                }
                Close();
                Log("disconnected");
            }

            private bool ReadExactly(byte[] buffer)
            {
                int read = 0;
                while (read < buffer.Length)
                {
                    int count = stream.Read(buffer, read, buffer.Length - read);
                    if (count == 0)
                    {
                        return false;
                    }
                    read += count;
                }
                return true;
            }

            public void Close()
            {
                Closed = true;
                server.Remove(this);
                client.Close();
            }

            public void UdpHandshake(IPEndPoint from)
            {
                FinishHandshake(from);
            }

            private void FinishHandshake(IPEndPoint from)
            {
                lock (sendLock)
                {
                    if (handshakeDone || Closed)
                    {
                        return;
                    }
                    handshakeDone = true;
                    udpEndPoint = from;
                }
                Log($"handshake, udp {(from == null ? "not supported" : from.ToString())}");
                SendReliable(Packets.HandshakeResult(from != null));
            }

            /// <summary>
            /// A client packet: byte 0x01, byte count, then count x (ushort code, payload).
            /// </summary>
            private void Receive(byte[] payload)
            {
                var reader = new BinaryReader(new MemoryStream(payload));
                if (reader.ReadByte() != 0x01)
                {
                    Log($"skipped a packet of {payload.Length} bytes that is not a reliable batch");
                    return;
                }
                int count = reader.ReadByte();
                for (int i = 0; i < count; i++)
                {
                    var code = (ClientMessageCode)reader.ReadUInt16();
                    if (!Handle(code, reader))
                    {
                        Log($"skipped the rest of a packet at unknown code {(ushort)code}");
                        return;
                    }
                }
            }

            private bool Handle(ClientMessageCode code, BinaryReader reader)
            {
                switch (code)
                {
                    case ClientMessageCode.AuthRequest:
                    {
                        int userId = reader.ReadInt32();
                        string token = reader.ReadString();
                        bool authenticated;
                        lock (server.Players.Sync)
                        {
                            var player = server.Players.Get((uint)userId);
                            authenticated = player != null && player.Token == token;
                            match = authenticated ? new Match(this, player) : null;
                        }
                        Log($"auth user {userId}: {authenticated}");
                        SendReliable(Packets.AuthResult(authenticated));
                        return true;
                    }
                    case ClientMessageCode.MatchmakingRequest:
                    {
                        byte gameMode = reader.ReadByte();
                        byte gameUserMode = reader.ReadByte();
                        string classId = reader.ReadString();
                        Log($"matchmaking mode {gameMode} user mode {gameUserMode} class '{classId}'");
                        match?.Request(gameMode, gameUserMode, classId);
                        return true;
                    }
                    case ClientMessageCode.Ready:
                        Log("ready");
                        match?.Ready();
                        return true;
                    case ClientMessageCode.Ping:
                        Log("ping");
                        SendReliable(Packets.Pong());
                        return true;
                    case ClientMessageCode.Pong:
                        return true;
                    case ClientMessageCode.UserControlUpdate:
                        Log($"control {reader.ReadByte()} state {reader.ReadByte()}");
                        return true;
                    case ClientMessageCode.UserJoystickControlUpdate:
                        Log($"joystick control {reader.ReadByte()} state {reader.ReadByte()} angle {reader.ReadByte()} forward {reader.ReadByte()}");
                        return true;
                    case ClientMessageCode.UserInputFireUpdate:
                    case ClientMessageCode.UserInputFire:
                        Log($"{(code == ClientMessageCode.UserInputFire ? "fire" : "fire update")} special {reader.ReadBoolean()} at {reader.ReadSingle():0.##} {reader.ReadSingle():0.##} {reader.ReadSingle():0.##}");
                        return true;
                    case ClientMessageCode.CameraTargetPosition:
                        Log($"camera at {reader.ReadSingle():0.##} {reader.ReadSingle():0.##}");
                        return true;
                    case ClientMessageCode.DeploymentPosition:
                    {
                        var position = new Senso.Math.Point(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        match?.Deploy(position);
                        return true;
                    }
                    case ClientMessageCode.DeathBet:
                        Log($"death bet on {reader.ReadInt32()}");
                        return true;
                    case ClientMessageCode.TeamBet:
                        Log($"team bet on {reader.ReadByte()}");
                        return true;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Sends a reliable packet over TCP, framed.
            /// </summary>
            public void SendReliable(byte[] packet)
            {
                lock (sendLock)
                {
                    if (Closed)
                    {
                        return;
                    }
                    byte[] frame = new byte[4 + packet.Length];
                    BitConverter.GetBytes(packet.Length).CopyTo(frame, 0);
                    packet.CopyTo(frame, 4);
                    try
                    {
                        stream.Write(frame, 0, frame.Length);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                        Closed = true;
                    }
                }
            }

            /// <summary>
            /// Sends an unreliable packet over UDP when the handshake named an endpoint, else over TCP.
            /// </summary>
            public void SendUnreliable(byte[] packet)
            {
                if (udpEndPoint != null)
                {
                    server.SendUdp(packet, udpEndPoint);
                }
                else
                {
                    SendReliable(packet);
                }
            }

            public void Log(string text)
            {
                Console.WriteLine($"[GameServer {Token.Substring(0, 6)}] {text}");
            }
        }
    }
}
