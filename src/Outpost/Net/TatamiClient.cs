/*
 * Connects to a server over TCP, through the Verso Client and BinaryConnection, and over a
 * separate UDP socket. It then runs a token handshake and an authentication step, and after that
 * hands incoming messages to subscribers through events. Data from both transports is queued as it
 * arrives and parsed only in OnUpdate, the callback registered with TimeManager between Connect
 * and Close or disconnection. Reliable batches are handled at once; unreliable ones are sorted by
 * order tick and filtered. Once authenticated, a TCP ping/pong loop on timers measures lag. Timer
 * threads only set flags, and OnUpdate raises the high-latency events from those flags.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Parzival.Time;
using Pellabex.Senso.Model.Net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Verso;
using Verso.Protocols;

namespace Pellabex.Outpost.Net
{
    /// <summary>
    /// States run in this order as the connection progresses. ProcessReliableMessage switches on
    /// the current state to decide which server message code it acts on.
    /// </summary>
    public enum TatamiClientState
    {
        // ------------------------------------
        Disconnected,
        //   (no connection)
        Connecting,
        //   (have local connection)
        WaitingHandshakeTokenViaTcp,
        //   (wait for server to send handshake token via tcp)
        SendingHandshakeTokenViaUdp,
        //   (validate connection via udp)
        // ------------------------------------
        Unauthenticated,
        //   (in lobby)
        Authenticating,
        //   (sent credentials, waiting for result)
        // ------------------------------------
        Authenticated
        //   (in game)
    }

    /// <summary>
    /// A reader passed to MessageReceived points into the shared static buffer. Handlers must read
    /// from it during the callback, because the next packet is copied over the same bytes.
    /// </summary>
    public class TatamiClient
    {
        // buffer used for reading from queue as memory stream
        private static byte[] dataBuffer = new byte[10240];
        /// <summary>
        /// Every instance shares this 10240-byte buffer. OnUpdate skips any packet longer than the
        /// buffer and copies each accepted packet to offset 0 before parsing it.
        /// </summary>
        private static MemoryStream memoryStream = new MemoryStream(dataBuffer);
        /// <summary>
        /// Created without an encoding, so ReadString decodes UTF-8 length-prefixed strings.
        /// </summary>
        private static BinaryReader binaryReader = new BinaryReader(memoryStream);

        // task queue
        private readonly TaskQueue taskQueue;

        // handling inbound/outbound connections
        private readonly Queue<byte[]> tcpDataQueue = new Queue<byte[]>();
        // Filled by the UDP receive callback on a thread-pool thread, emptied in OnUpdate.
        private readonly ConcurrentQueue<byte[]> udpDataQueue = new ConcurrentQueue<byte[]>();

        /// <summary>
        /// binaryConnection stays null until ClientOnConnected runs; every use of it goes through a
        /// null check or an IsConnected guard.
        /// </summary>
        private Client client;
        private BinaryConnection binaryConnection;

        /// <summary>
        /// Built in Connect from the first address that DNS returns for the host.
        /// </summary>
        private IPEndPoint udpIPEndPoint;
        private UdpClient udpClient;

        /// <summary>
        /// Both defaults are replaced in the constructor with config values. The first sets how
        /// many ticks older than the youngest packet an unreliable packet may be and still be
        /// processed; the second caps how many are processed per update.
        /// </summary>
        private readonly int orderTickThreshold = 1;
        private readonly int maxProcessedUnreliableMessage = 4;

        /// <summary>
        /// UTF-8 bytes of the token received over TCP. handshakeTimer resends them over UDP until
        /// the server's HandshakeResult arrives.
        /// </summary>
        private byte[] handshakeToken;
        /// <summary>
        /// Sent back over UDP whenever a 0x02 datagram is received.
        /// </summary>
        private byte[] pingMessage;
        private Timer handshakeTimer;

        // caching outbound messages
        private readonly Dictionary<CachedMessageKey, byte[]> messageDataCache =
            new Dictionary<CachedMessageKey, byte[]>();

        // persisting packets for the last second
        private readonly List<Tuple<int, byte[]>> messageDataList = new List<Tuple<int, byte[]>>();
        private readonly MessageDataComparer messageDataComparer = new MessageDataComparer();

        /// <summary>
        /// Highest order tick seen in the current OnUpdate. It is reset to 0 at the start of each
        /// update, so the window is rebuilt from that update's packets only.
        /// </summary>
        private int youngestOrderTick;
        /// <summary>
        /// Counts unreliable packets that passed the tick filter in this update and is compared
        /// against maxProcessedUnreliableMessage.
        /// </summary>
        private int processedUnreliableMessages;

        // extended state info
        private readonly int badConnectionPingThreshold = 200;
        private readonly int highLatencyCounterThreshold = 10;

        /// <summary>
        /// DateTime ticks taken when the TCP ping goes out. ProcessTcpPongMessage subtracts it to
        /// get lag.
        /// </summary>
        private long startTcpLagCheckTicks;
        private Timer tcpPingTimer;
        private Timer tcpPingTimeoutTimer;

        /// <summary>
        /// Incremented by every slow pong and every ping timeout. High latency is declared once it
        /// reaches highLatencyCounterThreshold.
        /// </summary>
        private int highLatencyCounter;
        private bool isHighLatency;

        /// <summary>
        /// Set from ProcessTcpPongMessage or a timer thread and cleared in OnUpdate, which raises
        /// the matching event, so subscribers are called from the update callback rather than from
        /// a timer thread.
        /// </summary>
        private bool dispatchHighLatencyStarted;
        private bool dispatchHighLatencyFinished;

        /// <summary>
        /// The textEncoding parameter is not read. The constructor pre-builds byte arrays for
        /// common messages so SendBinaryCacheMessage can resend them without rebuilding.
        /// </summary>
        public TatamiClient(Encoding textEncoding)
        {
            orderTickThreshold = ConfigManager.Config.OrderTickThreshold;
            maxProcessedUnreliableMessage = ConfigManager.Config.MaxProcessedUnreliableMessage;
            badConnectionPingThreshold = ConfigManager.Config.BadConnectionPingThreshold;
            highLatencyCounterThreshold = ConfigManager.Config.HighLatencyCounterThreshold;

            taskQueue = new TaskQueue();

            CacheMessageData(CachedMessageKey.Ping, TatamiMessage.GetPingMessage());
            CacheMessageData(CachedMessageKey.Pong, TatamiMessage.GetPongMessage());
            CacheMessageData(CachedMessageKey.Ready, TatamiMessage.GetReadyMessage());
            CacheMessageData(CachedMessageKey.LeftDown, TatamiMessage.GetUserControlUpdateMessage(1, 1));
            CacheMessageData(CachedMessageKey.LeftUp, TatamiMessage.GetUserControlUpdateMessage(1, 2));
            CacheMessageData(CachedMessageKey.RightDown, TatamiMessage.GetUserControlUpdateMessage(2, 1));
            CacheMessageData(CachedMessageKey.RightUp, TatamiMessage.GetUserControlUpdateMessage(2, 2));
        }

        public event StateChangedEventHandler StateChanged;
        public event ErrorEventHandler Error;
        public event ConnectedEventHandler Connected;
        public event DisconnectedEventHandler Disconnected;
        public event MessageReceivedEventHandler MessageReceived;
        public event MessageBatchStartedEventHandler MessageBatchStarted;
        public event MessageBatchFinishedEventHandler MessageBatchFinished;
        public event AuthenticationResultEventHandler AuthenticationResult;
        public event HighLatencyEventHandler HighLatencyStarted;
        public event HighLatencyEventHandler HighLatencyFinished;

        public TatamiClientState State { get; private set; }
        public bool IsUdpSupported { get; private set; }

        /// <summary>
        /// True only after the TCP connection has been wrapped and the underlying Verso connection
        /// still reports Connected.
        /// </summary>
        public bool IsConnected
        {
            get { return binaryConnection?.connection != null && binaryConnection.connection.Connected; }
        }

        /// <summary>
        /// Ignored unless the client is fully disconnected. The TCP connect runs through the Verso
        /// client, while the UDP socket binds to an OS-chosen port (0) and starts receiving at
        /// once.
        /// </summary>
        public void Connect(string host, int tcpPort, int udpPort)
        {
            if (State != TatamiClientState.Disconnected)
                return;

            // The task queue given to the client config is drained at the top of OnUpdate, so the
            // update callback must be registered for queued work to run.
            TimeManager.RegisterUpdateCallback(OnUpdate);

            var config = new ClientConfig
            {
                realTime = true,
                supportIPv6 = true,
                taskQueue = taskQueue,
            };

            client = new Client(config);
            client.OnConnected += ClientOnConnected;
            client.OnError += ClientOnError;

            client.Connect(host, tcpPort);

            udpIPEndPoint = new IPEndPoint(Dns.GetHostAddresses(host)[0], udpPort);
            udpClient = new UdpClient(0);
            udpClient.BeginReceive(OnUdpClientBeginReceive, udpClient);

            pingMessage = TatamiMessage.GetPingMessage();

            // While in Connecting, SendBinary drops every outgoing message.
            SwitchState(TatamiClientState.Connecting);
        }

        /// <summary>
        /// Stops the update callback and the handshake timer, then closes the TCP connection. The
        /// switch to Disconnected happens only in ConnectionOnConnectionClosed.
        /// </summary>
        public void Close()
        {
            if (State == TatamiClientState.Disconnected)
                return;

            TimeManager.UnregisterUpdateCallback(OnUpdate);

            StopHandshakeTimer();

            binaryConnection?.connection.Close();
        }

        /// <summary>
        /// Runs once: it unsubscribes itself, wraps the connection, and wires the error and close
        /// handlers that ConnectionOnConnectionClosed later removes.
        /// </summary>
        private void ClientOnConnected(Connection connection)
        {
            client.OnConnected -= ClientOnConnected;

            binaryConnection = new BinaryConnection(connection, 0x8000);
            binaryConnection.OnBinaryMessageReceived += BinaryConnectionOnBinaryMessageReceived;
            binaryConnection.OnProtocolError += BinaryConnectionOnProtocolError;
            binaryConnection.connection.SetKeepAliveStatus(true);

            connection.OnError += ConnectionOnError;
            connection.OnConnectionClosed += ConnectionOnConnectionClosed;

            // Subscribes to application quit so the connection is closed when the app exits.
            OutpostApp.Instance.Quit += OutpostAppOnQuit;

            SwitchState(TatamiClientState.WaitingHandshakeTokenViaTcp);
        }

        private void ClientOnError(string error)
        {
            Error?.Invoke(this, error);
        }

        /// <summary>
        /// Only queues the bytes; parsing waits for the next OnUpdate.
        /// </summary>
        private void BinaryConnectionOnBinaryMessageReceived(BinaryConnection binaryConnection, byte[] message)
        {
            tcpDataQueue.Enqueue(message);
        }

        /// <summary>
        /// Runs on a thread-pool thread. Each call takes one datagram, queues it, and re-arms the
        /// receive so the loop keeps going for the socket's lifetime.
        /// </summary>
        private void OnUdpClientBeginReceive(IAsyncResult result)
        {
            var ipEndPoint = new IPEndPoint(IPAddress.Any, 0);

            var data = udpClient.EndReceive(result, ref ipEndPoint);

            udpDataQueue.Enqueue(data);

            udpClient.BeginReceive(OnUdpClientBeginReceive, udpClient);
        }

        /// <summary>
        /// Undoes each subscription made in ClientOnConnected and stops the update callback and
        /// handshake timer before announcing the disconnect.
        /// </summary>
        private void ConnectionOnConnectionClosed(Connection connection)
        {
            binaryConnection.OnBinaryMessageReceived -= BinaryConnectionOnBinaryMessageReceived;
            binaryConnection.OnProtocolError -= BinaryConnectionOnProtocolError;

            connection.OnError -= ConnectionOnError;
            connection.OnConnectionClosed -= ConnectionOnConnectionClosed;

            OutpostApp.Instance.Quit -= OutpostAppOnQuit;

            TimeManager.UnregisterUpdateCallback(OnUpdate);

            StopHandshakeTimer();

            SwitchState(TatamiClientState.Disconnected);

            Disconnected?.Invoke(this);
        }

        private void ConnectionOnError(Connection connection, string error)
        {
            Error?.Invoke(this, error);
        }

        private void BinaryConnectionOnProtocolError(BinaryConnection connection)
        {
            Error?.Invoke(this, "[TatamiClient.BinaryConnectionOnProtocolError] protocol error");
        }

        private void OutpostAppOnQuit(OutpostApp source)
        {
            Close();
        }

        /// <summary>
        /// Any earlier timer is stopped first, so only one handshake timer exists. The new one
        /// fires immediately and then every 100 ms on a timer thread.
        /// </summary>
        private void StartHandshakeTimer()
        {
            StopHandshakeTimer();

            handshakeTimer = new Timer(HandshakeTimerCallback, null, 0, 100);
        }

        private void StopHandshakeTimer()
        {
            if (handshakeTimer == null)
                return;

            handshakeTimer.Change(Timeout.Infinite, Timeout.Infinite);
            handshakeTimer.Dispose();
            handshakeTimer = null;
        }

        /// <summary>
        /// Fire-and-forget UDP send of the token; the task returned by SendAsync is not awaited.
        /// </summary>
        private void HandshakeTimerCallback(object state)
        {
            udpClient.SendAsync(handshakeToken, handshakeToken.Length, udpIPEndPoint);
        }

        /// <summary>
        /// Sends the request, then waits in Authenticating. AuthResult is accepted in both
        /// Unauthenticated and Authenticating, so a rejected attempt can be retried.
        /// </summary>
        public void SendAuthRequest(int id, string token)
        {
            SendBinary(TatamiMessage.GetAuthRequestMessage(id, token));

            SwitchState(TatamiClientState.Authenticating);
        }

        /// <summary>
        /// A second call with the same key replaces the stored bytes.
        /// </summary>
        public void CacheMessageData(CachedMessageKey key, byte[] data)
        {
            messageDataCache[key] = data;
        }

        /// <summary>
        /// Unknown keys are ignored silently.
        /// </summary>
        public void SendBinaryCacheMessage(CachedMessageKey key)
        {
            if (!messageDataCache.ContainsKey(key))
                return;

            SendBinary(messageDataCache[key]);
        }

        /// <summary>
        /// Drops data before the TCP connection exists. Messages can go out from
        /// WaitingHandshakeTokenViaTcp onward.
        /// </summary>
        public void SendBinary(byte[] data)
        {
            if (State == TatamiClientState.Disconnected || State == TatamiClientState.Connecting)
                return;

            binaryConnection?.SendBinary(data, true);
        }

        /// <summary>
        /// Setting the same state again raises no StateChanged event.
        /// </summary>
        private void SwitchState(TatamiClientState newState)
        {
            if (State == newState)
                return;

            State = newState;

            StateChanged?.Invoke(this, State);
        }

        /// <summary>
        /// Per update: run queued tasks, parse queued TCP then UDP packets, process the filtered
        /// unreliable packets in tick order, then raise any deferred high-latency events.
        /// </summary>
        private void OnUpdate(float deltaTime)
        {
            taskQueue.ProcessPendingTasks();

            messageDataList.Clear();

            youngestOrderTick = 0;

            // process all reliable and unsorted unreliable and record type and order tick
            // track order tick of the youngest packet, sort packets by OT after
            while (tcpDataQueue.Count > 0)
            {
                var data = tcpDataQueue.Dequeue();
                // Null or oversized packets are skipped. Bytes past a short packet's length keep
                // data from earlier packets.
                if (data == null || data.Length > dataBuffer.Length) continue;

                data.CopyTo(dataBuffer, 0);

                memoryStream.Position = 0;

                // The first byte decides handling. 0x01 is a reliable batch processed immediately;
                // any other value is read as an unreliable packet whose next 4 bytes hold an Int32
                // order tick.
                var dataType = binaryReader.ReadByte();

                switch (dataType)
                {
                    case 0x01:
                        ProcessReliableMessage(binaryReader);

                        break;

                    case 0x00: // use first 4 bytes for order tick
                    default: // don't know what it is, try to process as unreliable message
                        var orderTick = binaryReader.ReadInt32();
                        // The original array is stored, not the shared buffer, because the buffer
                        // is overwritten by the next packet before sorting.
                        messageDataList.Add(new Tuple<int, byte[]>(orderTick, data));

                        if (orderTick > youngestOrderTick)
                            youngestOrderTick = orderTick;
                        break;
                }
            }

            // process all reliable and unsorted unreliable and record type and order tick
            // track order tick of the youngest packet, sort packets by OT after
            while (udpDataQueue.TryDequeue(out var data))
            {
                // Same parsing as the TCP loop, plus type 0x02.
                if (data == null || data.Length > dataBuffer.Length) continue;

                data.CopyTo(dataBuffer, 0);

                memoryStream.Position = 0;

                var dataType = binaryReader.ReadByte();

                switch (dataType)
                {
                    // Answers right away, before any ordering, with a UDP ping and a cached TCP
                    // Pong message.
                    case 0x02: // pong1: pong immediately before sorting by OT
                        udpClient.SendAsync(pingMessage, pingMessage.Length, udpIPEndPoint);
                        SendBinaryCacheMessage(CachedMessageKey.Pong);

                        break;

                    case 0x01:
                        ProcessReliableMessage(binaryReader);

                        break;

                    case 0x00: // use first 4 bytes for order tick
                    default: // don't know what it is, try to process as unreliable message
                        var orderTick = binaryReader.ReadInt32();
                        messageDataList.Add(new Tuple<int, byte[]>(orderTick, data));

                        if (orderTick > youngestOrderTick)
                            youngestOrderTick = orderTick;
                        break;
                }
            }

            // process packets that are younger than threshold, sorted by OT, both tcp and udp
            processedUnreliableMessages = 0;

            // A count of zero skips sorting and processing.
            var messageCount = messageDataList.Count;
            if (messageCount > 0)
            {
                messageDataList.Sort(messageDataComparer);

                for (var i = 0; i < messageCount; i++)
                {
                    var data = messageDataList[i];

                    var orderTick = data.Item1;
                    var messageData = data.Item2;

                    // Example: youngest tick 120 with threshold 1 processes ticks 119 and 120 but
                    // skips 118. Skipped packets do not count toward the cap.
                    if (orderTick >= youngestOrderTick - orderTickThreshold)
                    {
                        processedUnreliableMessages++;

                        messageData.CopyTo(dataBuffer, 0);

                        // Offset 5 skips the type byte and the 4-byte order tick, leaving the
                        // reader at the batch's message count.
                        memoryStream.Position = 5;

                        ProcessUnreliableMessage(binaryReader);
                    }

                    // Example: with a cap of 4, once four packets are processed the rest are
                    // dropped, because the list is cleared at the start of the next update.
                    if (processedUnreliableMessages >= maxProcessedUnreliableMessage)
                        break;
                }
            }

            // Flags set by pong handling or by timer threads since the last update are turned into
            // events here.
            if (dispatchHighLatencyStarted)
            {
                dispatchHighLatencyStarted = false;

                HighLatencyStarted?.Invoke(this);
            }

            if (dispatchHighLatencyFinished)
            {
                dispatchHighLatencyFinished = false;

                HighLatencyFinished?.Invoke(this);
            }
        }

        /// <summary>
        /// Reads a count byte, then for each message a ushort type. Beyond the type, a payload is
        /// read only by the branch that handles it or by MessageReceived handlers.
        /// </summary>
        private void ProcessReliableMessage(BinaryReader reader)
        {
            var messageCount = reader.ReadByte();

            MessageBatchStarted?.Invoke(this, messageCount, true);

            for (var i = 0; i < messageCount; i++)
            {
                var type = reader.ReadUInt16();

                switch (State)
                {
                    case TatamiClientState.WaitingHandshakeTokenViaTcp:
                        if (type == (ushort) ServerMessageCode.HandshakeToken)
                        {
                            // Read as a UTF-8 length-prefixed string and re-encoded to UTF-8 bytes
                            // for the UDP send.
                            var token = reader.ReadString();
                            handshakeToken = Encoding.UTF8.GetBytes(token);

                            // The state changes before the timer starts, so HandshakeResult is
                            // recognized even if it arrives quickly.
                            SwitchState(TatamiClientState.SendingHandshakeTokenViaUdp);

                            StartHandshakeTimer();
                        }

                        break;

                    case TatamiClientState.SendingHandshakeTokenViaUdp:
                        if (type == (ushort) ServerMessageCode.HandshakeResult)
                        {
                            StopHandshakeTimer();

                            // The server reports in the result payload whether the UDP path
                            // worked.
                            IsUdpSupported = reader.ReadBoolean();

                            UnityEngine.Debug.LogWarning("IsUdpSupported: " + IsUdpSupported);

                            SwitchState(TatamiClientState.Unauthenticated);

                            Connected?.Invoke(this);
                        }

                        break;

                    case TatamiClientState.Unauthenticated:
                    case TatamiClientState.Authenticating:
                        if (type == (ushort) ServerMessageCode.AuthResult)
                        {
                            var authenticated = reader.ReadBoolean();

                            // A rejection returns the client to Unauthenticated; a success enters
                            // Authenticated.
                            SwitchState(authenticated ? TatamiClientState.Authenticated : TatamiClientState.Unauthenticated);

                            AuthenticationResult?.Invoke(this, authenticated);

                            // The ping/pong lag loop starts only after a successful
                            // authentication.
                            if (authenticated)
                                StartTcpLagCheck();
                        }

                        break;

                    case TatamiClientState.Authenticated:
                        MessageReceived?.Invoke(this, type, reader);

                        break;
                }

                // Checked after the state switch in every state, so in Authenticated a Pong
                // reaches MessageReceived and also feeds the lag measurement.
                if (type == (ushort) ServerMessageCode.Pong)
                    ProcessTcpPongMessage();
            }

            MessageBatchFinished?.Invoke(this, true);
        }

        /// <summary>
        /// Every message type is forwarded whatever the current state, unlike reliable batches.
        /// </summary>
        private void ProcessUnreliableMessage(BinaryReader binaryReader)
        {
            var messageCount = binaryReader.ReadByte();

            MessageBatchStarted?.Invoke(this, messageCount, false);

            for (var i = 0; i < messageCount; i++)
            {
                var messageType = binaryReader.ReadUInt16();

                MessageReceived?.Invoke(this, messageType, binaryReader);
            }

            MessageBatchFinished?.Invoke(this, false);
        }

        /// <summary>
        /// Records the send time, sends the cached Ping over TCP, and arms the timeout. The next
        /// round starts only after a pong arrives.
        /// </summary>
        private void StartTcpLagCheck()
        {
            startTcpLagCheckTicks = DateTime.Now.Ticks;

            SendBinaryCacheMessage(CachedMessageKey.Ping);

            StartTcpPingTimeoutTimer();
        }

        /// <summary>
        /// Example: a pong after 250 ms with a 200 ms threshold adds one to the counter and sets
        /// the started flag once the counter reaches its threshold. A pong within the threshold
        /// clears high latency at once.
        /// </summary>
        private void ProcessTcpPongMessage()
        {
            StopTcpPingTimeoutTimer();

            var lagElapsedMilliseconds = (DateTime.Now.Ticks - startTcpLagCheckTicks) / (float) TimeSpan.TicksPerMillisecond;

            startTcpLagCheckTicks = DateTime.Now.Ticks;

            if (lagElapsedMilliseconds > badConnectionPingThreshold)
            {
                highLatencyCounter++;

                if (highLatencyCounter >= highLatencyCounterThreshold && !isHighLatency)
                {
                    isHighLatency = true;

                    dispatchHighLatencyStarted = true;
                }
            }
            else if (isHighLatency)
            {
                isHighLatency = false;

                dispatchHighLatencyFinished = true;
            }

            // The next ping is scheduled one second later, but only while the connection is up,
            // which ends the loop after disconnection.
            if (IsConnected)
                StartTcpPingTimer();
        }

        private void StartTcpPingTimer()
        {
            StopTcpPingTimer();

            // One-shot timer firing after 1000 ms.
            tcpPingTimer = new Timer(TcpPingTimerCallback, null, 1000, Timeout.Infinite);
        }

        private void StopTcpPingTimer()
        {
            if (tcpPingTimer == null)
                return;

            tcpPingTimer.Change(Timeout.Infinite, Timeout.Infinite);
            tcpPingTimer.Dispose();
            tcpPingTimer = null;
        }

        /// <summary>
        /// Runs on a timer thread, so the ping is sent from that thread.
        /// </summary>
        private void TcpPingTimerCallback(object state)
        {
            StopTcpPingTimer();

            StartTcpLagCheck();
        }

        /// <summary>
        /// One-shot timer with due time badConnectionPingThreshold ms. A pong must arrive before it
        /// fires or the round counts as high latency.
        /// </summary>
        private void StartTcpPingTimeoutTimer()
        {
            StopTcpPingTimeoutTimer();

            tcpPingTimeoutTimer = new Timer(TcpPingTimeoutTimerCallback, null,
                badConnectionPingThreshold, Timeout.Infinite);
        }

        private void StopTcpPingTimeoutTimer()
        {
            if (tcpPingTimeoutTimer == null)
                return;

            tcpPingTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            tcpPingTimeoutTimer.Dispose();
            tcpPingTimeoutTimer = null;
        }

        /// <summary>
        /// Counts a missed pong as a slow one. It does not schedule another ping; a late pong still
        /// restarts the loop through ProcessTcpPongMessage.
        /// </summary>
        private void TcpPingTimeoutTimerCallback(object state)
        {
            StopTcpPingTimeoutTimer();

            highLatencyCounter++;

            if (highLatencyCounter >= highLatencyCounterThreshold && !isHighLatency)
            {
                isHighLatency = true;

                dispatchHighLatencyStarted = true;
            }
        }

        /// <summary>
        /// Calls to these three methods are removed at compile time unless the TATAMI_CLIENT_LOGS
        /// symbol is defined where they are called.
        /// </summary>
        [Conditional("TATAMI_CLIENT_LOGS")]
        public static void Log(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        [Conditional("TATAMI_CLIENT_LOGS")]
        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        [Conditional("TATAMI_CLIENT_LOGS")]
        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }

        public delegate void AuthenticationResultEventHandler(TatamiClient source, bool authenticated);

        public delegate void ConnectedEventHandler(TatamiClient source);

        public delegate void DisconnectedEventHandler(TatamiClient source);

        public delegate void ErrorEventHandler(TatamiClient source, string error);

        public delegate void HighLatencyEventHandler(TatamiClient source);

        public delegate void MessageBatchFinishedEventHandler(TatamiClient source, bool reliable);

        /// <summary>
        /// messageCount is the batch's count byte; reliable is true for 0x01 batches and false for
        /// order-tick batches.
        /// </summary>
        public delegate void MessageBatchStartedEventHandler(TatamiClient source, int messageCount, bool reliable);

        /// <summary>
        /// The reader sits at the start of the message payload. The batch loop reads the next type
        /// as soon as the handler returns, so the handler must consume exactly this message's
        /// payload.
        /// </summary>
        public delegate void MessageReceivedEventHandler(TatamiClient source, ushort type, BinaryReader reader);

        public delegate void StateChangedEventHandler(TatamiClient source, TatamiClientState state);
    }
}
