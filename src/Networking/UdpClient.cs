/*
 * Finds a server on the local network over UDP broadcast, then keeps a message link to it until
 * its beacons stop. MainLoop listens on BroadcastPort while StartingBroadcastLoop announces the
 * client. The first datagram carrying the server keyword sets _server, aimed at the sender's
 * address on MsgPort. From then on UpdateLoop flushes queued packets or sends keepalives each
 * frame, and ReceiveMsgLoop passes incoming datagrams to the registered handlers. MainLoop keeps
 * listening for beacons from that same address and tears the link down when none arrives within
 * Timeout seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

namespace EVLETEC.Wonderland.Networking
{
    public class UdpClient
    {
        private const float _broadcastInterval = 1f;
        public const string Keyword = "EWNUClient";

        public int BroadcastPort = 9565;
        public int MsgPort = 9566;
        public IPAddress BroadcastAddress = IPAddress.Broadcast;
        public float Timeout = 2f;

        /// <summary>
        /// Precomputed keyword bytes, so received buffers can be length-checked against _keyServer
        /// and the announce can be sent without re-encoding.
        /// </summary>
        private byte[] _keyClient;
        private byte[] _keyServer;
        private System.Net.Sockets.UdpClient _server;

        private bool _started;

        public bool IsConnected => _server != null;
        /// <summary>
        /// Also needs Application.isPlaying, so every loop ends when play mode stops even if Stop
        /// is never called.
        /// </summary>
        public bool Started => _started && Application.isPlaying;

        public event Action OnConnected = () => { };
        public event Action OnDisconnected = () => { };

        private List<Packet> _packets = new List<Packet>();

        /// <summary>
        /// Shared by MainLoop and UpdateLoop: the unscaled time at or after which UpdateLoop sends
        /// a keepalive or rebroadcasts.
        /// </summary>
        private float _nextForceConnect;

        private List<Handler> _handlers = new List<Handler>();

        private class Handler
        {
            public USGID Code;
            public Action<Packet> Action;

            public Handler()
            {
            }

            public Handler(USGID code, Action<Packet> action)
            {
                Code = code;
                Action = action;
            }
        }
        public UdpClient(int broadcastPort = 9565, int msgPort = 9566, float timeout = 2f)
        {
            BroadcastPort = broadcastPort;
            MsgPort = msgPort;
            Timeout = timeout;

            _keyClient = UnityBitConverter.GetBytes(Keyword);
            _keyServer = UnityBitConverter.GetBytes(UdpServer.Keyword);
        }
        ~UdpClient()
        {
            Stop();
        }

        /// <summary>
        /// Starts the loops only once; the flag is set inside MainLoop, so a second call in the
        /// same frame is already rejected.
        /// </summary>
        public void Start()
        {
            if (_started)
            {
                return;
            }
            MainLoop().WrapErrors();
        }
        private async Task MainLoop()
        {
            _started = true;

            float timeout = 0f;

            var serverRec = new System.Net.Sockets.UdpClient();
            // The listening socket stays open through both phases: discovery, then beacon
            // watching.
            serverRec.Client.Bind(new IPEndPoint(IPAddress.Any, BroadcastPort));
            serverRec.EnableBroadcast = true;

            string serverAddress = "";

            StartingBroadcastLoop().WrapErrors();
            while (_server == null && Started)
            {
                var task = serverRec.ReceiveAsync();
                // If Stop runs before a datagram arrives, the pending receive is abandoned and the
                // socket is closed below. In that case OnDisconnected still fires even though
                // OnConnected never did.
                await new WaitUntil(() => task.IsCompleted || !Started);
                if (!task.IsCompleted)
                    break;
                var recive = task.Result;
                if (recive.Buffer != null && recive.Buffer.Length >= _keyServer.Length && UnityBitConverter.ToString(recive.Buffer, 0, UdpServer.Keyword.Length) == UdpServer.Keyword)
                {
                    _server = new System.Net.Sockets.UdpClient();
                    _server.Connect(new IPEndPoint(recive.RemoteEndPoint.Address, MsgPort));
                    serverAddress = recive.RemoteEndPoint.Address.ToString();

                    // Makes the first keepalive in UpdateLoop go out on the next frame.
                    _nextForceConnect = Time.unscaledTime;
                    OnConnected();
                }
            }

            ReceiveMsgLoop().WrapErrors();

            UpdateLoop().WrapErrors();
            // With the default Timeout of 2, the link drops when no matching beacon arrives for
            // more than 2 seconds.
            timeout = Time.unscaledTime + Timeout;
            while (_server != null && Started)
            {
                if (Time.unscaledTime > timeout)
                {
                    _started = false;
                    break;
                }

                Task<UdpReceiveResult> task = null;
                UdpReceiveResult recive = new UdpReceiveResult();
                task = serverRec.ReceiveAsync();
                // On timeout the receive stays pending and recive keeps its default null Buffer.
                // The beacon check then fails, and the next pass sees the expired timeout and
                // leaves.
                await new WaitUntil(() => task.IsCompleted || Time.unscaledTime > timeout);
                if (task.IsCompleted)
                {
                    recive = task.Result;
                }

                // The address check stops beacons from other servers on the network from keeping
                // this link alive.
                if (recive.Buffer != null && recive.Buffer.Length >= _keyServer.Length && recive.RemoteEndPoint.Address.ToString() == serverAddress && UnityBitConverter.ToString(recive.Buffer, 0, UdpServer.Keyword.Length) == UdpServer.Keyword)
                {
                    timeout = Time.unscaledTime + Timeout;
                }
            }

            if (_server != null)
            {
                try { _server.Send(new byte[] { UdpPeer.CmdDisconnect }, 1); }
                catch (SocketException) { } // the server's port is closed: it is gone already
                _server.Close();
                _server = null;

                // Packets still queued when the link ends are dropped.
                _packets.Clear();
            }

            serverRec.Close();
            OnDisconnected();
        }
        public void Stop()
        {
            _started = false;
        }

        private async Task StartingBroadcastLoop()
        {
            // Repeats the announce every Timeout/2 seconds (1 s by default) until a server
            // answers.
            while (_server == null && true == this?.Started)
            {
                Broadcast();
                await new WaitForSecondsRealtime(Timeout * 0.5f);
            }
        }
        private async Task UpdateLoop()
        {
            while (true == this?.Started)
            {
                if (_packets.Count > 0)
                {
                    // Sending data counts as activity, so a keepalive follows only after Timeout/2
                    // seconds with nothing queued.
                    _nextForceConnect = Time.unscaledTime + Timeout * 0.5f;
                    // The queue is copied and cleared before sending, so packets queued during the
                    // sends go out on the next frame.
                    var packets = _packets.ToList();
                    _packets.Clear();

                    foreach (var packet in packets)
                    {
                        byte[] data = new byte[] { UdpPeer.CmdMsg };
                        // Each datagram is the CmdMsg byte followed by the packet data; two data
                        // bytes a,b are sent as CmdMsg,a,b.
                        data = data.Concat(packet.Data).ToArray();
                        _server.Send(data, data.Length);
                    }
                }
                else if (Time.unscaledTime >= _nextForceConnect)
                {
                    if (_server == null)
                    {
                        // Without a server, this branch falls back to a broadcast every
                        // _broadcastInterval (1 s).
                        _nextForceConnect = Time.unscaledTime + _broadcastInterval;
                        Broadcast();
                    }
                    else
                    {
                        _nextForceConnect = Time.unscaledTime + Timeout * 0.5f;
                        _server.Send(new byte[] { UdpPeer.CmdConnect }, 1);
                    }
                }
                await new WaitForUpdate();
            }
        }

        private async Task ReceiveMsgLoop()
        {
            var serverRec = new System.Net.Sockets.UdpClient();
            // Binds MsgPort on all interfaces; datagrams from any host other than the server's
            // address, and empty ones, are ignored.
            serverRec.Client.Bind(new IPEndPoint(IPAddress.Any, MsgPort));

            while (_server != null && Started)
            {
                var task = serverRec.ReceiveAsync();
                await new WaitUntil(() => task.IsCompleted || _server == null || !Started);
                if (_server == null || !task.IsCompleted)
                    break;
                var recive = task.Result;

                if (recive.RemoteEndPoint.Address.Equals((_server.Client.RemoteEndPoint as IPEndPoint).Address) && recive.Buffer.Length > 0)
                {
                    Handle(new Packet(0, recive.Buffer));
                }
            }

            serverRec.Close();
        }
        /// <summary>
        /// Uses a throwaway broadcast-enabled socket for each announce.
        /// </summary>
        private void Broadcast()
        {
            var client = new System.Net.Sockets.UdpClient();
            client.EnableBroadcast = true;

            client.Send(_keyClient, _keyClient.Length, new IPEndPoint(BroadcastAddress, BroadcastPort));
            client.Close();
        }
        /// <summary>
        /// Packets are only queued and go out on UpdateLoop's next frame. While disconnected they
        /// are silently discarded.
        /// </summary>
        public void Send(Packet packet)
        {
            if (IsConnected)
            {
                _packets.Add(packet);
            }
        }

        public void Send<T>(USGID code, T value)
        {
            Send(Packet.CreatePacket(code, value));
        }

        public void AddHandler(USGID code, Action<Packet> action)
        {
            _handlers.Add(new Handler(code, action));
        }
        /// <summary>
        /// Removes every handler registered under the code, not just one.
        /// </summary>
        public void RemoveHandler(USGID code)
        {
            _handlers.RemoveAll(h => h.Code.Equals(code));
        }
        public void RemoveHandlers()
        {
            _handlers.Clear();
        }

        private void Handle(Packet packet)
        {
            // Iterates a copy, so a handler may add or remove handlers during dispatch. Every
            // handler whose code matches runs, in registration order, including duplicates.
            foreach (var handler in _handlers.ToList())
            {
                if (handler.Code.Equals(packet.Code))
                {
                    handler.Action(packet);
                }
            }
        }
    }
}
