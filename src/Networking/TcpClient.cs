/*
 * Keeps a TCP connection to a server and delivers framed messages to a single callback. Connect
 * sends one byte 1, stores the session key the server returns, runs a clock sync on the same
 * stream, then adds the client to a static list. One background thread walks that list, sending a
 * ping about every 0.9 s and queueing each non-empty message under a lock, and it ends once the
 * list is empty. Update drains the queue on the caller's thread, and when the socket has dropped
 * it starts Reconnect, which replays the stored session key and expects a byte 1 back.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System;

namespace EVLETEC.Wonderland.Networking
{
    public class TcpClient : ITcpClient
    {
        /// <summary>
        /// Taken from the static counter in the constructor, so the first client gets 1, the second
        /// 2, and so on.
        /// </summary>
        public int UID { get; protected set; }
        private static int _uid = 0;
        private System.Net.Sockets.TcpClient _client;
        public bool AutoReco = true;
        public string Address { get; protected set; }
        public int Port { get; protected set; }
        /// <summary>
        /// Seconds to wait before each reconnect attempt; Reconnect converts it to milliseconds, so
        /// the default 2 becomes 2000 ms.
        /// </summary>
        public float RecoDelay { get; protected set; }
        /// <summary>
        /// Seconds; the setter writes it to the current socket in milliseconds, so 5 becomes 5000
        /// ms for both receive and send. Connect and Reconnect apply it again.
        /// </summary>
        public float Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                _client.ReceiveTimeout = Mathf.RoundToInt(value * 1000);
                _client.SendTimeout = _client.ReceiveTimeout;
            }
        }

        private float _timeout;

        public bool IsConnected { get; protected set; }
        public bool IsStopped { get { return _stopped; } }
        /// <summary>
        /// Set by Close and by a rejected session key; once true, neither Update nor Reconnect
        /// tries to reconnect.
        /// </summary>
        private bool _stopped;
        /// <summary>
        /// Stops Update from starting a second reconnect chain while one is still waiting or
        /// retrying.
        /// </summary>
        private bool _reconnectProcessRunning = false;

        /// <summary>
        /// Half the measured ping round trip, in seconds.
        /// </summary>
        public float Latency { get; protected set; }
        private double _nextPing;
        private double _lastPing;

        /// <summary>
        /// Created on first access, and from then on Send, Update, Reconnect and Wait_Read take
        /// their debug paths, so merely reading this property changes behaviour.
        /// </summary>
        public DebugClient Debug
        {
            get
            {
                if (_debug == null) _debug = new DebugClient();
                return _debug;
            }
        }
        private DebugClient _debug;
        public class DebugClient
        {
            public Vector2 Latency = new Vector2(0, 0);

            /// <summary>
            /// Uniform value between Latency.x and Latency.y; for (0.1, 0.3) and a draw of 0.5 it
            /// gives 0.1 + 0.5 * 0.2 = 0.2 seconds.
            /// </summary>
            public float RandLatency
            {
                get
                {
                    System.Random rnd = new System.Random();
                    return Latency.x + (((float)rnd.NextDouble()) * (Latency.y - Latency.x));
                }
            }

            /// <summary>
            /// When true, Update closes the socket after delivering queued messages, and Reconnect
            /// keeps waiting instead of connecting.
            /// </summary>
            public bool Disconnected = false;
        }

        public TcpClient(string address, int port)
        {
            if (address == "localhost") address = "127.0.0.1";
            Address = address;
            Port = port;
            _client = new System.Net.Sockets.TcpClient();
            _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            // Must come after the socket is created, because the Timeout setter writes to it.
            Timeout = 5;
            RecoDelay = 2;
            UID = ++_uid;
        }

        ~TcpClient() { Close(); }

        /// <summary>
        /// Filled by the background thread under lock(this) and emptied by Update under the same
        /// lock.
        /// </summary>
        private List<byte[]> _messages = new List<byte[]>();
        private Action<byte[]> _callback = (m) => { };

        /// <summary>
        /// Filled during Connect and sent back unchanged by Reconnect to resume the session.
        /// </summary>
        private byte[] _sessionKey = new byte[TcpSession.SessionKeyMsgLength];
        /// <summary>
        /// Leftover bytes from the previous read, passed back to LLPacket.ReadStreamMsg so that a
        /// frame split across reads can be completed.
        /// </summary>
        private byte[] _moreData = new byte[0];

        public async Task<bool> Connect()
        {
            // Connection errors are swallowed, so the outcome depends only on _client.Connected.
            try { await _client.ConnectAsync(Address, Port); } catch { }

            if (_client.Connected)
            {
                _client.ReceiveTimeout = Mathf.RoundToInt(Timeout * 1000);
                _client.SendTimeout = _client.ReceiveTimeout;
                NetworkStream stream = _client.GetStream();

                await stream.WriteAsync(new byte[] { 1 }, 0, 1);

                // Any read count other than the exact key length fails the handshake and leaves
                // IsConnected false.
                if (await stream.ReadAsync(_sessionKey, 0, TcpSession.SessionKeyMsgLength) != TcpSession.SessionKeyMsgLength)
                {
                    return false;
                }

                // Clock sync runs over the same stream before the client is registered; if it
                // fails, the method returns false.
                LLClock clock = new LLClock(stream, LLClock.TestsNumber);
                if (!clock.Client()) return false;

                IsConnected = true;
                // Read-modify-write of the shared list through the ConcurrentValue wrapper.
                List<TcpClient> clients = _clients.In;
                clients.Add(this);
                _clients.In = clients;

                // Only one loop thread exists for all clients, and it exits when the list empties,
                // so a later connect starts a new one.
                if (_clientThread == null || !_clientThread.IsAlive)
                {
                    _clientThread = new Thread(ThreadedLoop);
                    _clientThread.IsBackground = true;
                    _clientThread.Name = "EVLETEC.Wl.TcpClient";
                    _clientThread.Start();
                }
            }

            return IsConnected;
        }

        public async Task<bool> Reconnect()
        {
            if (!AutoReco) return false;
            _reconnectProcessRunning = true;
            await Task.Delay(Mathf.RoundToInt(RecoDelay * 1000));

            // While the forced disconnect is on, this recurses after every delay without touching
            // the socket.
            if (_debug != null && _debug.Disconnected)
            {
                _reconnectProcessRunning = false;
                return await Reconnect();
            }

            if (IsConnected || _stopped)
            {
                _reconnectProcessRunning = false;
                return false;
            }

            // A new socket is needed because the old one has been closed; keep-alive is set again.
            _client = new System.Net.Sockets.TcpClient();
            _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            try { await _client.ConnectAsync(Address, Port); } catch { }

            if (_client.Connected)
            {
                _client.ReceiveTimeout = Mathf.RoundToInt(Timeout * 1000);
                _client.SendTimeout = _client.ReceiveTimeout;
                NetworkStream stream = _client.GetStream();

                await stream.WriteAsync(_sessionKey, 0, TcpSession.SessionKeyMsgLength);

                byte[] response = new byte[1];

                // A short read or any reply other than 1 means the session was refused, and the
                // client stops for good.
                if (await stream.ReadAsync(response, 0, 1) != 1 || response[0] != 1)
                {
                    _stopped = true;
                    return false;
                }

                IsConnected = true;
                List<TcpClient> clients = _clients.In;
                clients.Add(this);
                _clients.In = clients;

                if (!_clientThread.IsAlive)
                {
                    _clientThread = new Thread(ThreadedLoop);
                    _clientThread.IsBackground = true;
                    _clientThread.Name = "EVLETEC.Wl.TcpClient";
                    _clientThread.Start();
                }
            }

            // A failed attempt retries recursively after another delay, so the flag is cleared
            // only when the whole chain returns.
            if (!IsConnected) await Reconnect();
            _reconnectProcessRunning = false;
            return IsConnected;
        }

        public void Listen(Action<byte[]> callback) { _callback = callback; }

        /// <summary>
        /// Returns false only when not connected. Errors during the write are logged inside the
        /// static Send, so true means the write was attempted; a debug client first waits a random
        /// latency.
        /// </summary>
        public async Task<bool> Send(byte[] data)
        {
            if (IsConnected)
            {
                if (_debug != null)
                {
                    await new WaitForSecondsRealtime(_debug.RandLatency);
                    await Send(_client, data);
                }
                else await Send(_client, data);
                return true;
            }
            else return false;
        }

        public void Update()
        {
            if (!IsConnected) return;
            List<byte[]> msgs = null;

            // Copies and clears the queue under the lock so that callbacks run without holding it.
            lock (this)
            {
                msgs = _messages.ToList();
                _messages.Clear();
            }

            if (_debug != null)
            {
                // Not awaited, so these messages reach the callback after a random delay while
                // Update carries on.
                DebugSendMessages(msgs).WrapErrors();
                if (_debug.Disconnected) // Close after sending the last messages
                {
                    _client.GetStream().Close();
                    _client.Close();
                }
            }
            else foreach (byte[] msg in msgs) _callback(msg);

            // A dropped socket unregisters the client, and a reconnect starts unless it was closed
            // or one is already running.
            if (!_client.Connected)
            {
                IsConnected = false;
                List<TcpClient> clients = _clients.In;
                clients.Remove(this);
                _clients.In = clients;
                if (!_stopped && !_reconnectProcessRunning) Reconnect().WrapErrors();
            }
        }

        private async Task DebugSendMessages(List<byte[]> msgs)
        {
            if (_debug != null) await new WaitForSecondsRealtime(_debug.RandLatency);
            foreach (byte[] msg in msgs) _callback(msg);
        }

        public void Close()
        {
            // Set first so that even an already-disconnected client will not be reconnected.
            _stopped = true;
            if (_client == null || !_client.Connected) return;
            IsConnected = false;
            List<TcpClient> clients = _clients.In;
            clients.Remove(this);
            _clients.In = clients;
            _client.GetStream().Close();
            _client.Close();
        }

        //READ THREAD *****

        public void Wait_Read()
        {
            // Runs on the background thread and reads one message per call; any exception is
            // ignored so the loop keeps going.
            if (!_client.Connected) return;
            try
            {
                NetworkStream stream = _client.GetStream();
                LLPacket.DataAndMore data = LLPacket.ReadStreamMsg(_moreData, stream);
                _moreData = data.More;
                if (data.IsPing)
                {
                    // Half the time since the last ping was sent: a ping sent at 100.00 s and
                    // echoed at 100.08 s gives 0.04 s.
                    Latency = (float)((TimeUtils.GetMilleniumTimestamp().TotalSeconds - _lastPing) * 0.5f);
                    if(_debug != null) Latency += _debug.RandLatency;
                }
                // Only messages with a payload are queued for Update.
                if (data.Data.Length > 0) 
                {
                    lock (this) _messages.Add(data.Data);
                }
            }
            catch
            {

            }
        }

        //WRITE THREAD *****

        private void Wait_Ping()
        {
            // _nextPing starts at 0, so the first pass pings immediately. After that a four-byte
            // int.MaxValue marker goes out about every 0.9 s, and the send time is kept for the
            // latency calculation.
            if (_nextPing < TimeUtils.GetMilleniumTimestamp().TotalSeconds)
            {
                _nextPing = TimeUtils.GetMilleniumTimestamp().TotalSeconds + 0.9f;
                _lastPing = TimeUtils.GetMilleniumTimestamp().TotalSeconds;
                try { _client.GetStream().Write(UnityBitConverter.GetBytes(int.MaxValue), 0, 4); }
                catch { }
            }
        }

        //STATIC CLIENT THREAD *****

        private static ConcurrentValue<List<TcpClient>> _clients = new ConcurrentValue<List<TcpClient>>();

        /// <summary>
        /// Runs on load: resets the shared client list and installs the client factory, which
        /// returns a WebTcpClient on WebGL and this class on every other platform.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void InitStaticClients()
        {
            _clients.In = new List<TcpClient>();
            Peer.__tcpClientInjection = (a, p) => Application.platform == RuntimePlatform.WebGLPlayer ? (ITcpClient)new WebTcpClient(a, p) : new TcpClient(a, p);
        }

        private static Thread _clientThread;

        /// <summary>
        /// Each pass reads the list through Out, then pings and reads every client. An exception
        /// skips the rest of that pass, and the loop ends when a pass finds the list empty.
        /// </summary>
        private static void ThreadedLoop()
        {
            List<TcpClient> clients = null;

            do
            {
                clients = _clients.Out;
                try
                {
                    foreach (TcpClient client in clients)
                    {
                        client.Wait_Ping();
                        client.Wait_Read();
                    }
                }
                catch
                {

                }
            } while (clients.Count > 0);
        }

        /// <summary>
        /// Wraps the payload in an LLPacket frame before writing it; failures are logged rather
        /// than thrown.
        /// </summary>
        private static async Task Send(System.Net.Sockets.TcpClient client, byte[] data)
        {
            try
            {
                if (!client.Connected) return;
                NetworkStream stream = client.GetStream();
                LLPacket packet = new LLPacket(data);
                await stream.WriteAsync(packet.Data, 0, packet.Data.Length);
            }
            catch (Exception e)
            {
                TcpServer.DebugLogErr("[TcpClient] Send error\n" + e);
            }
        }
    }
}
