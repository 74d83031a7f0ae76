/*
 * Runs a UDP server on two ports. The broadcast port answers discovery datagrams that carry the
 * client keyword by sending back the server keyword, and it also receives periodic keep-alives.
 * The message port receives datagrams whose first byte is a message type and hands them to
 * per-peer objects, creating peers on first contact. Outgoing packets are queued by SendTo and
 * flushed once per frame by UpdateLoop, while peers silent for Timeout seconds are removed. All
 * loops run as async tasks over Unity yield instructions and end once Started turns false.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;

namespace EVLETEC.Wonderland.Networking
{
    public class UdpServer
    {
        public const string Keyword = "EWNUServer";

        public int BroadcastPort = 9565;
        public int MsgPort = 9566;
        public float Timeout = 2f;
        public event Action<UdpPeer> OnConnected = peer => { };
        public event Action<UdpPeer> OnDisconnected = peer => { };
        /// <summary>
        /// Started is false outside play mode, so the loops also end when play mode stops, even
        /// without a call to Stop.
        /// </summary>
        public bool Started { get { return _started && Application.isPlaying; } }

        bool _started = false;
        List<UdpPeer> _peers = new List<UdpPeer>();
        /// <summary>
        /// Holds packets queued by SendTo, keyed by peer address, until UpdateLoop sends them.
        /// </summary>
        Dictionary<IPAddress, List<Packet>> _msgsToClients = new Dictionary<IPAddress, List<Packet>>();

        byte[] _keyClient;
        byte[] _keyServer;

        float _nextAliveSend = 0f;

        public UdpServer(int broadcastPort = 9565, int msgPort = 9566, float timeout = 2f)
        {
            BroadcastPort = broadcastPort;
            MsgPort = msgPort;
            Timeout = timeout;

            _keyClient = UnityBitConverter.GetBytes(UdpClient.Keyword);
            _keyServer = UnityBitConverter.GetBytes(Keyword);
        }

        ~UdpServer()
        {
            Stop();
        }

        public void Start()
        {
            _started = true;

            ReceiveMsgLoop().WrapErrors();
            ReceiveBroadcastLoop().WrapErrors();
            AutoRemovePeersLoop().WrapErrors();
            UpdateLoop().WrapErrors();
        }

        /// <summary>
        /// Only clears the flag. Each loop notices on its next check, and the receive loops then
        /// close their sockets.
        /// </summary>
        public void Stop()
        {
            _started = false;
        }

        async Task ReceiveMsgLoop()
        {
            var udp = new System.Net.Sockets.UdpClient();

            udp.Client.Bind(new IPEndPoint(IPAddress.Any, MsgPort));
            udp.EnableBroadcast = true;

            while (this?.Started == true)
            {
                var task = udp.ReceiveAsync();
                // Polls instead of awaiting the task, so a stop can end the wait while a receive
                // is still pending.
                await new WaitUntil(() => task.IsCompleted || !Started);
                if (!task.IsCompleted)
                    break;
                var r = task.Result;

                // The first byte is the message type, and a one-byte datagram carries no packet.
                if (r.Buffer != null && r.Buffer.Length > 0)
                    ReceiveData(r.RemoteEndPoint, r.Buffer[0], r.Buffer.Length == 1 ? null : new Packet(0, r.Buffer, 1));
            }

            udp.Close();
        }
        async Task ReceiveBroadcastLoop()
        {
            var udp = new System.Net.Sockets.UdpClient();

            udp.Client.Bind(new IPEndPoint(IPAddress.Any, BroadcastPort));
            udp.EnableBroadcast = true;
            
            while (this?.Started == true)
            {
                var task = udp.ReceiveAsync();
                await new WaitUntil(() => task.IsCompleted || !Started);
                if (!task.IsCompleted)
                    break;
                var r = task.Result;

                // Only a datagram exactly as long as the client keyword bytes and starting with
                // that keyword gets a reply. The reply goes to the sender's address on
                // BroadcastPort, not to its source port.
                if (r.Buffer != null && r.Buffer.Length == _keyClient.Length && UnityBitConverter.ToString(r.Buffer, 0, UdpClient.Keyword.Length) == UdpClient.Keyword)
                {
                    var sender = new System.Net.Sockets.UdpClient();
                    sender.Connect(r.RemoteEndPoint.Address, BroadcastPort);
                    sender.Send(_keyServer, _keyServer.Length);
                    sender.Close();
                }
            }

            udp.Close();
        }
        async Task AutoRemovePeersLoop()
        {
            while (this?.Started == true)
            {
                // ToList copies the matches before RemovePeer changes _peers. The check runs every
                // Timeout/2 seconds, so with a Timeout of 2 a peer can outlive RemoveAt by up to a
                // second.
                foreach (var peer in _peers.Where(p => p.RemoveAt < Time.unscaledTime).ToList())
                    RemovePeer(peer);

                await new WaitForSecondsRealtime(Timeout / 2f);
            }
        }
        async Task UpdateLoop()
        {
            while(this?.Started == true)
            {
                if (_msgsToClients.Count > 0)
                {
                    // Swapping out the queue first means packets queued during sending wait for
                    // the next frame.
                    var sendCopy = _msgsToClients.ToDictionary(kv => kv.Key, kv => kv.Value);
                    _msgsToClients.Clear();

                    // Queued packets for an address with no current peer are discarded along with
                    // the snapshot.
                    foreach (var peer in _peers)
                    {
                        if (sendCopy.ContainsKey(peer.EndPoint.Address))
                        {
                            var sender = new System.Net.Sockets.UdpClient();
                            sender.Connect(peer.EndPoint.Address, MsgPort);
                            foreach (var packet in sendCopy[peer.EndPoint.Address])
                                sender.Send(packet.Data, packet.Size);
                            sender.Close();
                        }
                    }
                }
                if(_nextAliveSend < Time.unscaledTime)
                {
                    // Keep-alives go out every Timeout*0.4 seconds, which is 0.8 s at the default
                    // of 2.
                    _nextAliveSend = Time.unscaledTime + Timeout * 0.4f;

                    foreach (var peer in _peers)
                    {
                        var sender = new System.Net.Sockets.UdpClient();
                        sender.Connect(peer.EndPoint.Address, BroadcastPort);
                        sender.Send(_keyServer, _keyServer.Length);
                        sender.Close();
                    }
                }

                await new WaitForUpdate();
            }
        }

        void ReceiveData(IPEndPoint endPoint, byte msgType, Packet packet)
        {
            int id = int.Parse(endPoint.Address.ToString().Split('.').Last());

            var peer = _peers.FirstOrDefault(p => p.Id == id);

            if (peer == null)
            {
                // A new peer gets SendTo as its send callback. OnConnected fires before the peer's
                // first message is handled.
                peer = new UdpPeer(id, endPoint, SendTo);
                peer.RemoveAt = Time.unscaledTime + Timeout;
                _peers.Add(peer);

                OnConnected(peer);
            }

            // A false return from the peer drops it at once. Otherwise every received message
            // pushes its removal time forward by Timeout.
            if (!peer.ReceiveData(msgType, packet))
            {
                RemovePeer(peer);
                return;
            }

            peer.RemoveAt = Time.unscaledTime + Timeout;
        }

        void RemovePeer(UdpPeer peer)
        {
            // Handlers run while the peer is still in _peers.
            OnDisconnected(peer);

            _peers.Remove(peer);
        }
        /// <summary>
        /// Only queues the packet, and nothing is sent until UpdateLoop's next pass.
        /// </summary>
        void SendTo(UdpPeer peer, Packet packet)
        {
            if (!_msgsToClients.ContainsKey(peer.EndPoint.Address))
                _msgsToClients[peer.EndPoint.Address] = new List<Packet>();

            _msgsToClients[peer.EndPoint.Address].Add(packet);
        }
    }
}
