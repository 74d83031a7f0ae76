/*
 * Wraps one TCP endpoint in one of three roles, chosen by the constructor: a listening server, a
 * client that dials out, or an "unknown" peer that stands for one remote connection on a server.
 * The roles are told apart by which of _tcpClient or _tcpServer is set and by whether _clientUid
 * is non-negative. A client runs a handshake in Connect: it sends a code-0 packet with its config
 * and waits for a single reply byte, which the server side sends from Accept or Reject. Outgoing
 * packets go into a PacketsBatcher that flushes through Send(Batch), which appends a message-type
 * byte and records the batch until it expires. Incoming batches are either dispatched to Network
 * handlers, whose replies return under the same batch UID, or matched against recorded batches to
 * attach responses; Update must be called regularly to drive batching, socket polling and
 * disconnect detection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EVLETEC.Wonderland.Networking;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace EVLETEC.Wonderland.Networking
{
    public class Peer
    {
        /// <summary>
        /// Trailing byte appended to every batch on the wire: 0 marks a batch of requests, 1 a
        /// batch of replies.
        /// </summary>
        private enum EMsgType
        {
            Normal,
            Response,
        }

        /// <summary>
        /// Shared counter behind ID; each constructor pre-increments it, so the first peer created
        /// gets 1.
        /// </summary>
        private static int _uid = 0;

        // Injection
        public static bool __statsInjection;
        /// <summary>
        /// When set, SetLatencySimulation applies min and max to a client socket's debug latency;
        /// otherwise that call does nothing.
        /// </summary>
        public static bool __latencySimInjection;
        /// <summary>
        /// Factory the client constructor calls to build its socket, so it must be assigned before
        /// any client peer is created.
        /// </summary>
        public static Func<string, int, ITcpClient> __tcpClientInjection;

        // === Properties & Fields ===
        public SocketStats SocketStats { get; protected set; }
        public Cloud Cloud { get; protected set; }
        public int ID { get; protected set; }
        public string Address { get; protected set; }
        public int Port { get; protected set; }
        /// <summary>
        /// Seconds, used as the handshake deadline in Connect, as the batcher timeout, and as how
        /// long a sent batch waits for a reply.
        /// </summary>
        public float Timeout { get; set; }
        /// <summary>
        /// A client or an unknown peer counts as connected only once accepted, so this is false
        /// during the handshake; Update therefore also checks IsLoading before tearing a peer down.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // if client
                if (IsClient)
                    return this.IsAccepted && _tcpClient.IsConnected;
                // if server
                else if (_tcpServer != null)
                {
                    // The listening server has no client uid and reflects only the state of its
                    // own socket.
                    if (_clientUid < 0)
                        return _tcpServer.IsConnected;
                    return this.IsAccepted && _tcpServer.IsClientConnected(_clientUid);
                }
                return false;
            }
        }
        public bool IsLoading { get; protected set; }
        public bool IsAccepted { get; protected set; }
        public bool IsServer => _tcpServer != null && _clientUid < 0;
        public bool IsUnknown => _tcpServer != null && _clientUid >= 0;
        public bool IsClient => _tcpClient != null;
        /// <summary>
        /// Reply byte a client stores when the server refuses its handshake; the parameterless
        /// Reject sends 0.
        /// </summary>
        public byte RejectErr;
        public Exception ConnectionException { get; protected set; }

        // Private
        private ITcpClient _tcpClient;
        private TcpServer _tcpServer;
        /// <summary>
        /// -1 means no remote connection; a value of 0 or more names one connection on _tcpServer.
        /// </summary>
        private int _clientUid = -1;
        /// <summary>
        /// Null for a listening server, which never batches because its Send overloads forward to
        /// its connections before reaching the batcher.
        /// </summary>
        private PacketsBatcher _batcher;

        /// <summary>
        /// Batches sent and still awaiting a reply, each with an absolute unscaledTime deadline;
        /// ReceiveData prunes the expired ones.
        /// </summary>
        private List<SendedBatch> _sendedList = new List<SendedBatch>();

        /// <summary>
        /// Starts as an empty delegate so it can be invoked without a null check.
        /// </summary>
        public Action OnDisconnect = () => { };

        struct SendedBatch
        {
            public Batch Batch;
            public float Timeout;
        }
        // ===========================

        public bool UnknownEquals(TcpServer server, int clientUid = -1)
        {
            // Without a uid, this matches any peer that shares the listener, which is how
            // GetUnknowns collects its connections; with a uid, it picks exactly one connection.
            if (clientUid < 0)
                return _tcpServer != null && (_tcpServer.UID == server.UID);
            return _tcpServer != null && (_tcpServer.UID == server.UID) && (_clientUid == clientUid);
        }

        public void SetLatencySimulation(float min, float max)
        {
            if (__latencySimInjection && _tcpClient != null)
                _tcpClient.Debug.Latency = new Vector2(min, max);
        }

        /// <summary>
        /// Only an unknown peer reports times from a remote clock, so the listener converts them
        /// per connection; other roles already use local time.
        /// </summary>
        public float ToLocalTime(float time)
        {
            if (this.IsUnknown)
                return _tcpServer.ToLocalTime(_clientUid, time);
            return time;
        }

        /// <summary>
        /// Only a client socket measures latency; server-side peers report 0.
        /// </summary>
        public float Latency
        {
            get
            {
                if (IsClient)
                    return this._tcpClient.Latency;
                return 0;
            }
        }

        public List<Peer> GetUnknowns()
        {
            if (!IsServer)
                return new List<Peer>();
            // Picks every peer in Cloud.Peers on this listener; since Accept is what adds peers
            // there, pending connections are not included.
            return this.Cloud.Peers.Where(p => p.UnknownEquals(this._tcpServer)).ToList();
        }

        // Either creates a Server peer
        // Or a SubServer
        public Peer(Cloud cloud, int port, int wport = -1, float timeout = 5f)
        {
            this.ID = ++_uid;
            this.Cloud = cloud;
            this.Address = null;
            this.Port = port;
            this.Timeout = timeout;
            if (__statsInjection)
                this.SocketStats = new SocketStats();
            // Every message the listener receives goes through ServerReceiveData, which finds the
            // matching unknown peer or creates one.
            _tcpServer = new TcpServer(port, wport);
            _tcpServer.Listen(this.ServerReceiveData);

            this.IsLoading = false;
            // A listening server needs no handshake, so it is usable at once.
            this.IsAccepted = true;
        }

        // Either creates a Client peer
        public Peer(Cloud cloud, string address, int port, float timeout = 5f)
        {
            this.ID = ++_uid;
            // Rewritten to the loopback IP; any other address is passed through unchanged.
            if (address == "localhost")
                address = "127.0.0.1";
            this.Cloud = cloud;
            this.Address = address;
            this.Port = port;
            this.Timeout = timeout;
            // IsLoading and IsAccepted stay false until Connect starts the handshake.
            _tcpClient = __tcpClientInjection(address, port);
            _tcpClient.Timeout = timeout;
            _tcpClient.Listen(this.ClientReceiveData);
            // The batcher flushes into Send(Batch), so pushed packets reach the socket only
            // through the batch path.
            _batcher = new PacketsBatcher(this.Send, Timeout);
        }

        // Either creates an Unknown peer
        // Or a client for a SubServer
        public Peer(Cloud cloud, TcpServer server, int clientUid, float timeout = 5f)
        {
            this.ID = ++_uid;
            this.Cloud = cloud;
            _tcpServer = server;
            _clientUid = clientUid;
            this.Timeout = timeout;
            if (__statsInjection)
                this.SocketStats = new SocketStats();
            _batcher = new PacketsBatcher(this.Send, Timeout);

            // Starts mid-handshake: Update does not drop a loading peer, and only Accept or Reject
            // move it out of this state.
            this.IsLoading = true;
            this.IsAccepted = false;
        }

        // === Connect ===
        public async Task Connect<T>(T config)
        {
            // Only client peers dial out; for any other role this returns at once.
            if (_tcpClient != null)
            {
                if (__statsInjection)
                    this.SocketStats = new SocketStats();
                IsLoading = true;
                // A failed connect is kept in ConnectionException instead of being thrown; the
                // IsConnected check below then tears the peer down.
                try
                {
                    await _tcpClient.Connect();
                }
                catch (Exception e)
                {
                    this.ConnectionException = e;
                }

                if (!_tcpClient.IsConnected)
                {
                    this.Disconnect();
                    return;
                }
                // Code 0 marks the handshake message, which the server passes to
                // Cloud.HandleUnknownConnection along with the new unknown peer.
                var packet = new Packet(0);
                packet.Write(config);
                if (__statsInjection)
                    this.SocketStats.NewOutMessage(packet.Size);
                await _tcpClient.Send(packet.Data);
                // Absolute deadline: with unscaledTime 12 and Timeout 5, it is 17. The wait ends
                // when ClientReceiveData clears IsLoading or when that time passes.
                var timeout = Time.unscaledTime + Timeout;
                await new WaitUntil(() => !IsLoading || Time.unscaledTime > timeout);
                // A timeout leaves IsAccepted false just as a reject reply does, so both cases
                // disconnect.
                if (!IsAccepted)
                    this.Disconnect();
            }
        }
        // ==============

        // Disconnect Peer if destroyed (posted to the context it was created on, not run on the finalizer thread)
        private System.Threading.SynchronizationContext _context = System.Threading.SynchronizationContext.Current;
        /// <summary>
        /// The finalizer never touches sockets itself; it posts Disconnect to the context captured
        /// at construction, and it does nothing if there was no context or the peer already
        /// stopped.
        /// </summary>
        ~Peer()
        {
            if (!_stopped) _context?.Post(_ => Disconnect(), null);
        }

        // === Disconnect ===
        public void Disconnect()
        {
            PeerDisconnected();
        }
        // ==================

        // === Accept ===
        public void Accept()
        {
            // Only a pending unknown peer can be answered, so any further Accept or Reject on it
            // is ignored.
            if (this.IsUnknown && this.IsLoading)
            {
                // Joining Cloud.Peers is what lets ServerReceiveData route this uid's later
                // messages here; until then, each message from that uid creates a fresh unknown
                // peer.
                Cloud.Peers.Add(this);
                // The single byte 1 is the accept reply that ClientReceiveData looks for.
                _tcpServer.Send(_clientUid, new byte[] { 1 }).WrapErrors();
                if (__statsInjection)
                {
                    this.SocketStats.NewOutMessage(1);
                    this.Cloud.Server.SocketStats.PeerJoin();
                }
                this.IsLoading = false;
                this.IsAccepted = true;
            }
        }
        // ==============

        // === Reject ===
        public void Reject()
        {
            if (this.IsUnknown && this.IsLoading)
            {
                // A new one-byte array holds 0, the plain reject reply.
                _tcpServer.Send(_clientUid, new byte[1]).WrapErrors();
                if (__statsInjection)
                    this.SocketStats.NewOutMessage(1);
                // With both flags false, IsConnected turns false and the next Update tears this
                // peer down.
                this.IsLoading = false;
                this.IsAccepted = false;
            }
        }

        public void Reject(byte err)
        {
            if (this.IsUnknown && this.IsLoading)
            {
                // The client reads any single byte other than 1 as a rejection and stores it in
                // RejectErr.
                _tcpServer.Send(_clientUid, new byte[] { err }).WrapErrors();
                if (__statsInjection)
                    this.SocketStats.NewOutMessage(1);
                this.IsLoading = false;
                this.IsAccepted = false;
            }
        }
        // ==============

        // === Send (push) ===
        // Simple Packet
        public async Task<Packet> Send(
            USGID code,
            Network network,
            float priority = 0.2f
        )
        {
            return await Send(new Packet(code), network, priority);
        }

        // Packet with an object
        public async Task<Packet> Send<T>(
            USGID code,
            T obj,
            Network network,
            float priority = 0.2f
        )
        {
            return await Send(Packet.CreatePacket(code, obj), network, priority);
        }

        // Packet builded
        public async Task<Packet> Send(
            Packet packet,
            Network network,
            float priority = 0.2f
            )
        {
            // A listening server has no socket to a single client, so it forwards the packet to
            // each accepted connection and returns null instead of a response.
            if (IsServer)
            {
                foreach (Peer peer in this.GetUnknowns())
                    peer.Send(packet, network, priority).WrapErrors();
                return null;
            }
            // Byte counts go to the network, to this peer and, for server-side connections, to the
            // listener's totals.
            if (__statsInjection)
            {
                if (network.SocketStats != null)
                    network.SocketStats.NewOutMessage(packet.Size);
                this.SocketStats.NewOutMessage(packet.Size);
                if (IsUnknown && Cloud.Server != null && Cloud.Server.SocketStats != null)
                    Cloud.Server.SocketStats.NewOutMessage(packet.Size);
            }
            // Stamps the network id so that the receiver groups the packet under its Network.
            packet.Network = network.ID;
            return await _batcher.Push(packet, priority);
        }

        // Lazy Packet
        public async Task<Packet> Send(
            Func<Packet> value,
            Network network,
            float priority = 0.2f
        )
        {
            if (IsServer)
            {
                foreach (Peer peer in this.GetUnknowns())
                    peer.Send(value, network, priority).WrapErrors();
                return null;
            }
            // The factory is wrapped so sizes are counted only when the batcher actually builds
            // the packet; unlike the eager overload, this path creates network.SocketStats when it
            // is missing.
            if (__statsInjection)
            {
                // Captures the caller's factory, because value is then reassigned to the wrapper
                // that calls it.
                var current = value;
                value = () =>
                {
                    var p = current();
                    if (network.SocketStats == null)
                        network.SocketStats = new SocketStats();
                    network.SocketStats.NewOutMessage(p.Size);
                    this.SocketStats.NewOutMessage(p.Size);
                    if (IsUnknown && Cloud.Server != null && Cloud.Server.SocketStats != null)
                        Cloud.Server.SocketStats.NewOutMessage(p.Size);
                    return p;
                };
            }
            return await _batcher.Push(value, network, priority);
        }
        // ===================

        // === Send (process) ===
        private void Send(Batch batch)
        {
            Send(batch, false);
        }

        /// <summary>
        /// Nothing is sent or recorded while disconnected, so batches flushed before acceptance are
        /// dropped; reply batches are recorded like any other.
        /// </summary>
        private void Send(Batch batch, bool response)
        {
            if (this.IsConnected)
            {
                // Add in sended list
                _sendedList.Add(new SendedBatch() { Batch = batch, Timeout = Time.unscaledTime + Timeout });
                // Send
                var concatBuffer = batch.Data.Concat(new byte[] { (byte)( response ? 1 : 0 ) });
                // The wire format is the batch bytes plus one type byte: a 10-byte reply batch
                // goes out as 11 bytes ending in 1. The branches pick the client socket, the whole
                // listener, or one connection.
                if (IsClient)
                    _tcpClient.Send(concatBuffer.ToArray()).WrapErrors();
                else if (this.IsServer)
                    _tcpServer.Send(concatBuffer.ToArray()).WrapErrors();
                else if (_clientUid >= 0)
                    _tcpServer.Send(_clientUid, concatBuffer.ToArray()).WrapErrors();
            }
        }
        // ======================

        public void Update()
        {
            // Sockets are polled below only by clients and the listening server; unknown peers
            // leave the shared listener socket to the server peer's Update.
            if (__statsInjection)
                this.SocketStats.Update();

            // If not connected
            if (!IsConnected && !this.IsLoading)
            {
                // A peer that lost its connection or was rejected is torn down here, while a
                // pending handshake is spared because IsLoading is still true.
                PeerDisconnected();
                return;
            }
            // Batching
            if (_batcher != null)
                _batcher.Update();
            // If client
            if (IsClient)
                _tcpClient.Update();
            else if (IsServer)
                _tcpServer.Update();
        }

        /// <summary>
        /// Set once by PeerDisconnected, so teardown runs only once and the finalizer can skip it.
        /// </summary>
        bool _stopped;
        private void PeerDisconnected()
        {
            // Handlers are removed and Cloud is notified before the socket closes.
            if (_stopped) return;
            _stopped = true;

            // Only accepted connections were counted by PeerJoin in Accept, so only they are
            // subtracted.
            if (__statsInjection && Cloud.Server != null && IsUnknown && IsAccepted)
                Cloud.Server.SocketStats.PeerLeave();
            // Remove network handlers
            Cloud.Networks.ForEach(n => n.RemoveHandlers(this));
            // Disconnect from cloud if not disconnected
            Cloud.HandleDisconnect(this);
            // Stop loading
            IsLoading = false;
            // Close tcp
            if (IsClient)
                _tcpClient.Close();
            else if (IsServer)
                _tcpServer.Close();
            else if (IsUnknown)
                _tcpServer.Close(_clientUid);
        }

        /// <summary>
        /// During the handshake, only a single-byte message counts (1 accepts, anything else
        /// rejects) and longer messages are discarded; afterwards, messages of one byte or less are
        /// ignored and the rest go to ReceiveData.
        /// </summary>
        private void ClientReceiveData(byte[] data)
        {
            // If accepted state not received
            if (IsLoading)
            {
                // Counted as one byte whatever the message length.
                if (__statsInjection)
                    this.SocketStats.NewInMessage(1);
                if (data.Length == 1)
                {
                    if (data[0] == 1)
                        IsAccepted = true;
                    else
                    {
                        this.RejectErr = data[0];
                        IsAccepted = false;
                    }
                    IsLoading = false;
                }
            }
            // If already accepted
            else if (data.Length > 1)
                ReceiveData(data).WrapErrors();
        }
        /// <summary>
        /// Messages for the whole listener arrive here, tagged with the connection uid.
        /// </summary>
        private void ServerReceiveData(int uid, byte[] data)
        {
            if (__statsInjection)
                this.SocketStats.NewInMessage(data.Length);
            // Only peers already in Cloud.Peers match, which means accepted connections.
            Peer peer = Cloud.Peers.FirstOrDefault(p => p.UnknownEquals(_tcpServer, uid));
            // If none matches, a new pending unknown peer is built for this uid, and the raw bytes
            // are handed to Cloud as a code-0 handshake packet.
            if (peer != null)
                peer.ReceiveData(data).WrapErrors();
            else
                Cloud.HandleUnknownConnection(new Peer(Cloud, _tcpServer, uid, Timeout), new Packet(0, data, 0));
        }
        private void UnknownReceiveData(byte[] data)
        {
            ReceiveData(data).WrapErrors();
        }
        private async Task ReceiveData(byte[] data)
        {
            if (__statsInjection)
                this.SocketStats.NewInMessage(data.Length);
            // The type is the trailing byte added by Send(Batch, bool).
            EMsgType msgType = (EMsgType)data[data.Length - 1];
            // Shorter messages are dropped, and expired sent batches are not pruned on this path.
            if (data.Length < 4)
                return;
            // The batch is parsed from everything before the type byte.
            Batch batch = new Batch(data, 0, data.Length - 1);
            // Normal message
            if (msgType == EMsgType.Normal)
            {
                // Batching real time
                PacketsBatcher batcher = new PacketsBatcher((rbatch) =>
                {
                    // Replies produced by handlers go back flagged as responses.
                    this.Send(rbatch, true);
                }, Timeout);
                // Force the batch UID to match response messages
                batcher.ForceBatchUID = batch.UID;
                // The forced UID lets the sender match the reply to its recorded batch. Packets
                // are grouped by network id, and groups whose network Cloud does not know are
                // skipped.
                foreach (KeyValuePair<USGID, List<Packet>> pair in batch.Packets)
                {
                    // Handlers run one after another in batch order, each able to push replies
                    // into the shared batcher.
                    Network network = Cloud.GetNetwork(pair.Key);
                    if (network != null)
                    {
                        network.LastDataEvent = Time.unscaledTime;
                        foreach (Packet packet in pair.Value)
                            await network.Handle(this, packet, batcher);
                    }
                }
                // Flushes the replies the handlers pushed into this batcher.
                batcher.Send();
            }
            // Response message
            else if (msgType == EMsgType.Response)
            {
                // Matches are collected first and removed after the loop, because _sendedList is
                // being enumerated.
                List<SendedBatch> removeBatches = new List<SendedBatch>();
                foreach (SendedBatch sended in _sendedList)
                {
                    if (sended.Batch.UID == batch.UID)
                    {
                        bool hasAnswer = false;
                        foreach (KeyValuePair<USGID, List<Packet>> pair in sended.Batch.Packets)
                        {
                            List<Packet> rPackets = null;
                            if (batch.Packets.ContainsKey(pair.Key))
                                rPackets = batch.Packets[pair.Key];
                            foreach (Packet packet in pair.Value)
                            {
                                if (rPackets != null)
                                {
                                    // Each reply packet is used once, since matched replies are
                                    // flagged HasResponse. For example, two sent code-5 packets
                                    // and two code-5 replies pair first with first and second with
                                    // second.
                                    Packet response = rPackets.FirstOrDefault(p => p.Code.Equals(packet.Code) && !p.HasResponse);
                                    if (response != null)
                                    {
                                        packet.HasResponse = response.HasResponse = true;
                                        packet.Response = response;
                                        // On the first match in a group, every sent packet in that
                                        // network group is flagged as answered, including ones
                                        // that no reply matched.
                                        if (!hasAnswer)
                                        {
                                            hasAnswer = true;
                                            foreach (Packet packet2 in pair.Value)
                                            {
                                                packet2.HasResponse = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Stops at the first recorded batch with this UID that got an answer; a
                        // batch with no matching codes stays recorded until it expires.
                        if (hasAnswer) // If a response was found
                        {
                            removeBatches.Add(sended);
                            break;
                        }
                    }
                }
                foreach (SendedBatch rbatch in removeBatches)
                    _sendedList.Remove(rbatch);
            }
            // Expired batches are dropped after every message of 4 bytes or more, whatever its
            // type.
            _sendedList.RemoveAll(s => Time.unscaledTime > s.Timeout);
        }

        // Easier Network Handlers
        public void AddHandler(USGID code, Network network, Action<Packet> action)
        {
            // Handlers are keyed by this peer, which lets PeerDisconnected drop them all through
            // RemoveHandlers.
            network.AddHandler(code, this, action);
        }

        public void AddHandler(USGID code, Network network, Func<Packet, Task<Packet>> func)
        {
            network.AddHandler(code, this, func);
        }

        /// <summary>
        /// The synchronous function is wrapped in an async lambda, so it is registered through the
        /// same Func&lt;Packet, Task&lt;Packet&gt;&gt; path as the overload above.
        /// </summary>
        public void AddHandler(USGID code, Network network, Func<Packet, Packet> func)
        {
            network.AddHandler(code, this, async (p) =>
            {
                await Task.CompletedTask;
                return func(p);
            });
        }

        public void RemoveHandler(USGID code, Network network)
        {
            network.RemoveHandler(code, this);
        }
        // ========================
    }
}
