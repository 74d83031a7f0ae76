/*
 * Runs a binary message client over a WebSocket. Connect opens the socket, and on open
 * FirstHandshake sends one byte of 1, reads a session key of fixed length, then answers
 * LLClock.TestsNumber 8-byte pings with local timestamps before setting IsConnected. OnReceive
 * queues incoming frames in _messages. ReadAsync consumes that queue during handshakes, and
 * afterwards Update drains it into the Listen callback and sends a latency ping. Once a handshake
 * succeeds, a socket close starts Reconnect, which resends the session key on a new socket and
 * waits for a one-byte acceptance. The Debug object, once created, adds random delays and can
 * force disconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVLETEC.Wonderland.Networking.NativeWebSocket;
using UnityEngine;

namespace EVLETEC.Wonderland.Networking
{
    public class WebTcpClient : ITcpClient
    {
        /// <summary>
        /// Shared by all instances; each constructor increments it first, so UIDs start at 1.
        /// </summary>
        static int _uid;
        public int UID { get; protected set; }
        WebSocket _socket;
        public string Address { get; protected set; }
        public int Port { get; protected set; }
        public float RecoDelay { get; protected set; }
        public float Timeout { get; set; } = 5f;
        public bool IsConnected { get; protected set; }
        public bool IsStopped { get; protected set; }
        public bool AutoReco = true;
        public float Latency { get; protected set; }
        bool _reconnectProcessRunning;

        /// <summary>
        /// FIFO of received frames; appended by OnReceive, popped by ReadAsync and cleared in bulk
        /// by Update.
        /// </summary>
        List<byte[]> _messages = new List<byte[]>();

        Action<byte[]> _callback = (a) => { };
        double _nextPing;
        /// <summary>
        /// Timestamp in seconds of the last ping sent, read by OnReceive when the echo arrives.
        /// </summary>
        double _lastPing;

        byte[] _sessionKey = new byte[TcpSession.SessionKeyMsgLength];

        TcpClient.DebugClient _debug;

        public WebTcpClient(string address, int port)
        {
            if (address == "localhost") address = "127.0.0.1";
            Address = address;
            Port = port;
            Timeout = 5f;
            RecoDelay = 2f;
            UID = ++_uid;
        }

        ~WebTcpClient()
        {
            // Marks the client stopped so a resulting close does not start reconnection.
            Close();
        }

        public async Task WriteAsync(byte[] data)
        {
            await _socket.Send(data);
        }

        public async Task<byte[]> ReadAsync()
        {
            // Has no timeout of its own; it resumes only once a frame is queued, then removes the
            // oldest.
            await new WaitUntil(() => _messages.Count > 0);
            var msg = _messages[0];
            _messages.RemoveAt(0);
            return msg;
        }

        public async Task<bool> Connect()
        {
            _socket = new WebSocket("ws://" + Address + ":" + Port);

            IsConnected = false;
            IsStopped = false;
            _socket.OnOpen += FirstConnect;

            _socket.OnError += (e) =>
            {
                TcpServer.DebugLogErr("[WebTcpClient] Socket error \n" + e);
            };

            await _socket.Connect();

            // Bounds the wait in unscaled seconds, e.g. 5 s by default; it returns false if the
            // handshake neither succeeded nor failed by then.
            var timeout = Time.unscaledTime + Timeout;
            await new WaitUntil(() => IsConnected || IsStopped || Time.unscaledTime > timeout);
            return IsConnected;
        }

        void FirstConnect()
        {
            // Detaching makes the handshake run once for this socket.
            _socket.OnOpen -= FirstConnect;
            FirstHandshake().WrapErrors();
        }

        async Task FirstHandshake()
        {
            // Removing before adding keeps exactly one OnReceive subscription.
            _socket.OnMessage -= OnReceive;
            _socket.OnMessage += OnReceive;

            _socket.OnClose += (e) =>
            {
                TcpServer.DebugLog("[WebTcpClient] Socket Closed \n" + e);
            };

            await WriteAsync(new byte[] { 1 });  //Send first handshake

            _sessionKey = await ReadAsync(); // read session key
            // A wrong-length reply aborts; IsStopped ends Connect's wait and later blocks
            // Reconnect.
            if (_sessionKey.Length != TcpSession.SessionKeyMsgLength)
            {
                _sessionKey = null;
                IsConnected = false;
                IsStopped = true;
                return;
            }
            for (int i = 0; i < LLClock.TestsNumber; i++)
            {
                var ping = await ReadAsync(); //read ping
                if (ping.Length != 8)
                {
                    IsConnected = false;
                    IsStopped = true;
                    return;
                }
                // Each ping is answered with the local runtime time in milliseconds, without
                // waiting for the send.
                WriteAsync(UnityBitConverter.GetBytes(TimeUtils.GetRuntimeTimestamp().TotalMilliseconds)).WrapErrors();
            }

            IsConnected = true;

            if (IsConnected)
            {
                // OnClose is attached only after success, so a close during the handshake never
                // triggers reconnection.
                _socket.OnClose -= OnClose;
                _socket.OnClose += OnClose;
            }
        }

        public async Task<bool> Reconnect()
        {
            if (!AutoReco)
                return false;

            // While set, OnClose will not start a second reconnect loop.
            _reconnectProcessRunning = true;
            // With RecoDelay 2, this waits 2000 ms.
            await Task.Delay(Mathf.RoundToInt(RecoDelay * 1000f));

            // During a simulated debug disconnection it keeps delaying and retrying without
            // opening a socket.
            if (_debug != null && _debug.Disconnected)
            {
                _reconnectProcessRunning = false;
                return await Reconnect();
            }

            if (IsConnected || IsStopped)
            {
                _reconnectProcessRunning = false;
                return false;
            }

            _socket = new WebSocket("ws://" + Address + ":" + Port);

            IsConnected = false;
            IsStopped = false;
            _socket.OnOpen += OnReopen;
            await _socket.Connect();

            var timeout = Time.unscaledTime + Timeout;
            await new WaitUntil(() => IsConnected || IsStopped || Time.unscaledTime > timeout);

            // Each failed attempt recurses after another delay, until connected or stopped.
            if (!IsConnected)
                await Reconnect();

            _reconnectProcessRunning = false;
            return IsConnected;
        }

        void OnReopen()
        {
            _socket.OnOpen -= OnReopen;
            ReopenHandshake().WrapErrors();
        }

        async Task ReopenHandshake()
        {
            _socket.OnMessage -= OnReceive;
            _socket.OnMessage += OnReceive;

            // Reuses the key from the first handshake; the server must reply with the single byte
            // 1.
            await WriteAsync(_sessionKey);

            var isAccepted = await ReadAsync();
            if (isAccepted.Length != 1 || isAccepted[0] != 1)
            {
                _sessionKey = null;
                IsConnected = false;
                IsStopped = true;
                return;
            }

            IsConnected = true;
            if (IsConnected)
            {
                _socket.OnClose -= OnClose;
                _socket.OnClose += OnClose;
            }
        }

        void OnClose(WebSocketCloseCode closeCode)
        {
            IsConnected = false;
            // Closes seen while stopped or during a running reconnect are ignored.
            if (!IsStopped && !_reconnectProcessRunning)
                Reconnect().WrapErrors();
        }

        void OnReceive(byte[] data)
        {
            // A 4-byte frame holding int.MaxValue is a ping echo and is never queued. Latency is
            // half the round trip in seconds, e.g. sent at 100.0 and echoed at 100.2 gives 0.1.
            if(data.Length == 4 && UnityBitConverter.ToInt32(data, 0) == int.MaxValue)
            {

                Latency = (float)(TimeUtils.GetMilleniumTimestamp().TotalSeconds - _lastPing) * 0.5f;
                if (_debug != null)
                    Latency += _debug.RandLatency;
            }
            else
                _messages.Add(data);
        }

        public void Listen(Action<byte[]> callback)
        {
            _callback = callback;
        }

        public async Task<bool> Send(byte[] data)
        {
            // Data is dropped, returning false, whenever the handshake has not completed.
            if (IsConnected)
            {
                if (_debug != null)
                    await new WaitForSecondsRealtime(_debug.RandLatency);
                await WriteAsync(data);
                return true;
            }
            return false;
        }

        public void Update()
        {
            if (!IsConnected) return;

            List<byte[]> msgs = null;

            // Callbacks run on a snapshot; frames arriving during them wait for the next Update.
            msgs = _messages.ToList();
            _messages.Clear();
            if (_debug != null)
            {
                DebugSendMessages(msgs).WrapErrors();

                if(_debug.Disconnected)
                {
                    // Closing fires OnClose, which begins Reconnect.
                    _socket.Close().WrapErrors();
                }
            }
            else
            {
                foreach (var item in msgs)
                {
                    _callback(item);
                }
            }
            Wait_Ping();
        }

        void Wait_Ping()
        {
            if(_nextPing < TimeUtils.GetMilleniumTimestamp().TotalSeconds)
            {
                // Schedules the next ping 0.9 s later, so pings go out at most once per 0.9 s of
                // Update calls.
                _nextPing = TimeUtils.GetMilleniumTimestamp().TotalSeconds + 900 * 0.001f;
                _lastPing = TimeUtils.GetMilleniumTimestamp().TotalSeconds;
                try
                {
                    Send(UnityBitConverter.GetBytes(int.MaxValue)).WrapErrors();
                }
                catch
                {}
            }
        }

        async Task DebugSendMessages(List<byte[]> msgs)
        {
            // Delivery is delayed as a whole by one random latency.
            if (_debug != null)
                await new WaitForSecondsRealtime(_debug.RandLatency);

            foreach (var item in msgs)
            {
                _callback(item);
            }
        }

        public void Close()
        {
            // Setting IsStopped before closing keeps OnClose and Reconnect from reopening.
            IsStopped = true;
            if(_socket != null)
                _socket.Close().WrapErrors();
        }

        public TcpClient.DebugClient Debug
        {
            get
            {
                // Created lazily; from then on Send, Update and latency take their debug paths.
                if (_debug == null)
                {
                    _debug = new TcpClient.DebugClient();
                }
                return _debug;
            }
        }
    }
}
