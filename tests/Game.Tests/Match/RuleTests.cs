/*
 * Tests the match's rules end to end: matchmaking failures and a cancel must return to the main
 * scene with the cancel popup, and TatamiClient must follow its packet rules against a server the
 * test runs on loopback. Packet builds every server packet as a header, then a byte 1 and the
 * ushort message code, then the payload. The header is a reliable byte 1, or an unreliable byte 0
 * followed by an int32 order tick. TestGameServer frames each TCP packet with an int32 length. It
 * learns the client's UDP endpoint only from a datagram it receives, so ReceiveUdp must run before
 * SendUdp. Its Authenticated method walks the whole handshake and auth sequence, draining each
 * packet the client sends on the way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Pellabex.Outpost;
using Pellabex.Outpost.Game.Message;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.Net;
using Pellabex.Senso.Model.Net;
using UnityEngine;
using Xunit;

namespace Game.Tests.Match
{
    /// <summary>The rules the match rests on: its error paths back to the main scene, and the client's packet
    /// rules, here against a game server played by the test itself.</summary>
    public class RuleTests : EngineTest
    {
        [Theory]
        [InlineData("game/server=500")]
        [InlineData("static/maps/arena_0_matchmaking=404")]
        [InlineData("static/maps/arena_0_supply=404")]
        [InlineData("token")]
        [InlineData("cancel")]
        public void AMatchmakingFailureOrACancelGoesBackToTheMainSceneWithTheCancelPopup(string failure)
        {
            // Only entries containing '=' are passed to Battle as failures; 'token' and 'cancel'
            // pass an empty array and bring about their failure by the steps below.
            using var battle = new Battle(switchScene: false, failures: failure.Contains('=') ? new[] { failure } : new string[0]);
            if (failure == "token")
            {
                // Replaces the user's Token with "stale" through its backing field before the
                // scene switch.
                SetField(AppUser.Instance, "<Token>k__BackingField", "stale");
            }
            battle.App.SwitchScene(OutpostScene.Game, new GameSceneData(Pellabex.Senso.Model.GameMode.Supply, Pellabex.Senso.Model.GameUserMode.Player));
            if (failure == "cancel")
            {
                // The cancel case first brings the battle to a matched state, then feeds it the
                // processor's cancel handler.
                battle.Matched().Feed(GameMessageProcessor.ProcessCancelMessage);
            }

            // Every case, whether a failing request, a stale token or a cancel, must end in the
            // same place: the main scene with exit mode Cancel, the game_cancel_title popup and no
            // exception.
            ConnectionTests.AssertBackInMainScene(battle, GameControllerExitMode.Cancel);
            Popup("game_cancel_title");
            AssertNoException();
        }

        [Fact]
        public void BeforeAuthenticationOnlyTheHandshakeIsReadAndTheAuthRequestHasItsLayout()
        {
            using var battle = new Battle(switchScene: false);
            using var server = new TestGameServer();
            var client = new TatamiClient(Encoding.UTF8);
            var received = new List<ushort>();
            client.MessageReceived += (source, type, reader) => received.Add(type);
            var connected = false;
            client.Connected += source => connected = true;

            client.Connect("127.0.0.1", server.TcpPort, server.UdpPort);
            server.Accept();
            // A chat packet sent before the handshake must be ignored; the final Assert.Empty
            // shows that neither it nor any handshake or auth packet reached MessageReceived.
            server.Send(Reliable(ServerMessageCode.Chat, w => { w.Write("early"); w.Write("ignored"); }));
            server.Send(Reliable(ServerMessageCode.HandshakeToken, w => w.Write("token-1")));
            // The client answers the handshake token by sending its UTF-8 bytes as a UDP datagram,
            // and receiving that datagram is also how the server records the client's UDP
            // endpoint.
            Assert.Equal("token-1", Encoding.UTF8.GetString(server.ReceiveUdp()));
            server.Send(Reliable(ServerMessageCode.HandshakeResult, w => w.Write(true)));
            RunUntil(() => connected, "not connected", 3);

            client.SendAuthRequest(42, "secret");
            var authRequest = server.Receive();
            // The expected bytes are flag 1, byte 1, the little-endian ushort code, the int32 42,
            // and then "secret" as BinaryWriter writes strings, with a length-prefix byte of 6
            // followed by the six characters.
            var expected = new MemoryStream();
            using (var w = new BinaryWriter(expected))
            {
                w.Write((byte)1); w.Write((byte)1); w.Write((ushort)ClientMessageCode.AuthRequest); w.Write(42); w.Write("secret");
            }
            Assert.Equal(expected.ToArray(), authRequest);
            // A refusal leaves the client unauthenticated, with no latency check, so it may ask again.
            server.Send(Reliable(ServerMessageCode.AuthResult, w => w.Write(false)));
            RunUntil(() => client.State == TatamiClientState.Unauthenticated, "a refused client is not unauthenticated", 3);
            // The retry must be byte-for-byte the same request as the first.
            client.SendAuthRequest(42, "secret");
            Assert.Equal(authRequest, server.Receive());
            server.Send(Reliable(ServerMessageCode.AuthResult, w => w.Write(true)));
            RunUntil(() => client.State == TatamiClientState.Authenticated, "not authenticated", 3);
            // Once authenticated, the client sends a Ping, whose ushort code sits at offset 2,
            // after the two header bytes.
            Assert.Equal(ClientMessageCode.Ping, (ClientMessageCode)BitConverter.ToUInt16(server.Receive(), 2));

            Assert.Empty(received);
            client.Close();
        }

        [Fact]
        public void UnreliablePacketsAreAppliedOldestFirstOnlyTheNewestFewAndUdpPongsAreAnswered()
        {
            using var battle = new Battle(switchScene: false);
            using var server = new TestGameServer();
            // Authenticated returns with the handshake echo, the auth request and the first ping
            // already read off the server's side.
            var client = server.Authenticated();
            var received = new List<string>();
            // Every payload here starts with an int32, so each entry is the message name and that
            // number.
            client.MessageReceived += (source, type, reader) => received.Add($"{(ServerMessageCode)type} {reader.ReadInt32()}");

            // Order tick threshold 1 and at most 4 unreliable messages a frame (the stand-in's config).
            foreach (var tick in new[] { 7, 3, 10, 9, 10, 10, 10 })
            {
                // All seven are sent over TCP as unreliable packets. Together with the UDP ItemOut
                // at tick 9, ticks 7 and 3 are dropped, and of the two 9s and four 10s only four
                // are applied, oldest first, giving 9, 9, 10, 10.
                server.Send(Unreliable(tick, ServerMessageCode.CrateOut, w => w.Write(tick)));
            }
            // The 10240 extra bytes make this packet oversized, so tick 11 never shows up in
            // received.
            server.Send(Unreliable(11, ServerMessageCode.CrateOut, w => { w.Write(11); w.Write(new byte[10240]); }));
            server.Send(Reliable(ServerMessageCode.MercenaryOut, w => w.Write(1)));
            server.SendUdp(Unreliable(9, ServerMessageCode.ItemOut, w => w.Write(9)));
            // The sleep lets both sockets' data arrive before one frame applies the whole batch,
            // and the assertions rely on everything landing in that single frame.
            Thread.Sleep(300);
            FrameLoop.Tick();

            // The reliable one at once; of the unreliable ones (the oversized one dropped unread), only ticks 9 and 10,
            // oldest first, four at most. Equal ticks may come in either order.
            Assert.Equal("MercenaryOut 1", received[0]);
            // Skip(1) must leave exactly four unreliable entries, since the reliable MercenaryOut
            // is first.
            Assert.Equal(new[] { 9, 9, 10, 10 }, received.Skip(1).Select(r => int.Parse(r.Split(' ')[1])));
            Assert.Contains("ItemOut 9", received);

            // A one-byte datagram must get two replies: the ping message over UDP and the pong
            // message over TCP.
            server.SendUdp(new byte[] { 0x02 });
            Assert.Equal(TatamiMessage.GetPingMessage(), server.ReceiveUdp());
            Assert.Equal(TatamiMessage.GetPongMessage(), server.Receive());
            client.Close();
        }

        private static byte[] Reliable(ServerMessageCode code, Action<BinaryWriter> payload) => Packet(w => w.Write((byte)1), code, payload);

        private static byte[] Unreliable(int orderTick, ServerMessageCode code, Action<BinaryWriter> payload) => Packet(w => { w.Write((byte)0); w.Write(orderTick); }, code, payload);

        /// <summary>
        /// Reliable(Chat, ...) yields 01, 01, the two code bytes and the payload, while
        /// Unreliable(7, ...) yields 00, 07 00 00 00, 01, the code bytes and the payload.
        /// </summary>
        private static byte[] Packet(Action<BinaryWriter> header, ServerMessageCode code, Action<BinaryWriter> payload)
        {
            var stream = new MemoryStream();
            // Disposing the writer flushes it, and MemoryStream.ToArray still works after the
            // stream is closed.
            using (var w = new BinaryWriter(stream))
            {
                header(w);
                w.Write((byte)1);
                w.Write((ushort)code);
                payload(w);
            }
            return stream.ToArray();
        }

        /// <summary>A game server in the test: TCP in Verso's framing (int32 length, then the packet) and UDP.</summary>
        private sealed class TestGameServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS choose free ports, which TcpPort and UdpPort read back after
            /// binding.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            private TcpClient connection;
            private IPEndPoint clientUdp;

            public TestGameServer()
            {
                listener.Start();
                // The 3-second timeouts keep a silent client from hanging a blocking read forever.
                udp.Client.ReceiveTimeout = 3000;
            }

            public int TcpPort => ((IPEndPoint)listener.LocalEndpoint).Port;

            public int UdpPort => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

            public void Accept()
            {
                connection = listener.AcceptTcpClient();
                connection.ReceiveTimeout = 3000;
            }

            public TatamiClient Authenticated()
            {
                var client = new TatamiClient(Encoding.UTF8);
                // The auth request goes out from the Connected handler as soon as the handshake
                // succeeds. Each following Receive or ReceiveUdp consumes one client packet in
                // order: the UDP token echo, the auth request and then the ping sent after auth.
                client.Connected += source => source.SendAuthRequest(1, "t");
                client.Connect("127.0.0.1", TcpPort, UdpPort);
                Accept();
                Send(Reliable(ServerMessageCode.HandshakeToken, w => w.Write("t")));
                ReceiveUdp();
                Send(Reliable(ServerMessageCode.HandshakeResult, w => w.Write(true)));
                Receive();
                Send(Reliable(ServerMessageCode.AuthResult, w => w.Write(true)));
                RunUntil(() => client.State == TatamiClientState.Authenticated, "not authenticated", 3);
                Receive();
                return client;
            }

            public void Send(byte[] packet)
            {
                var stream = connection.GetStream();
                // Each packet is framed as four BitConverter length bytes followed by the packet
                // itself.
                stream.Write(BitConverter.GetBytes(packet.Length));
                stream.Write(packet);
            }

            public void SendUdp(byte[] datagram) => udp.Send(datagram, datagram.Length, clientUdp);

            /// <summary>The client's next TCP packet, running frames until it has come.</summary>
            public byte[] Receive()
            {
                var stream = connection.GetStream();
                // Waiting on Available runs frames so the client can actually send, and only then
                // does the blocking read start.
                RunUntil(() => connection.Available > 0, "the client sent nothing", 3);
                byte[] Read(int count)
                {
                    var buffer = new byte[count];
                    // Stream.Read may return fewer bytes than asked, so the loop continues until
                    // count bytes are in.
                    for (int read = 0; read < count;)
                    {
                        read += stream.Read(buffer, read, count - read);
                    }
                    return buffer;
                }
                // Reads the 4-byte length first, then exactly that many packet bytes.
                return Read(BitConverter.ToInt32(Read(4)));
            }

            /// <summary>The client's next UDP datagram, running frames until it has come.</summary>
            public byte[] ReceiveUdp()
            {
                // The receive is started before frames run so the client can send during them; the
                // sender's endpoint is kept for later SendUdp calls.
                var task = udp.ReceiveAsync();
                RunUntil(() => task.IsCompleted, "no datagram", 3);
                clientUdp = task.Result.RemoteEndPoint;
                return task.Result.Buffer;
            }

            public void Dispose()
            {
                // connection is still null if Accept never ran.
                connection?.Dispose();
                listener.Stop();
                udp.Dispose();
            }
        }
    }
}
