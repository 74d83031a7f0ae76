/*
 * Holds the identity and endpoint of one remote UDP peer and dispatches its incoming message
 * packets to handlers registered by packet code. The owner passes each received command byte and
 * packet to ReceiveData, which reports a disconnection by returning false. Outgoing packets are
 * handed, together with this peer, to the delegate supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace EVLETEC.Wonderland.Networking {
    public class UdpPeer { //Basic class that store peer informations but not the stream associated.
        /// <summary>
        /// Command bytes for ReceiveData: 2 means the peer left, 3 carries a message, and 1 or any
        /// unknown value is ignored.
        /// </summary>
        public const byte CmdConnect = 1, CmdDisconnect = 2, CmdMsg = 3;
        public int Id { get; protected set; }
        public IPEndPoint EndPoint { get; protected set; }
        public float RemoveAt = 0;

        private List<Handler> _handlers = new();
        private Action<UdpPeer, Packet> _sendTo;

        public UdpPeer(int id, IPEndPoint ipep, Action<UdpPeer, Packet> serverSend) {
            Id = id;
            EndPoint = ipep;
            _sendTo = serverSend;
        }

        /// <summary>
        /// packet received, pass message packets to the matching handlers.
        /// </summary>
        /// <returns>Return false if peer disconnected.</returns>
        public bool ReceiveData(byte msgtype, Packet packet) {
            switch (msgtype) {
                case CmdDisconnect:
                    return false;
                case CmdMsg:
                    Handle(packet);
                    break;
                default:
                case CmdConnect:
                    break;
            }
            return true;
        }

        public void Send(Packet packet) {
            // With no send delegate, the packet is silently dropped.
            _sendTo?.Invoke(this, packet);
        }

        /// <summary>
        /// Send packet to the client
        /// </summary>
        /// <typeparam name="T">Type of packet</typeparam>
        /// <param name="code">USGID of the packet header</param>
        /// <param name="value">Type value</param>
        public void Send<T>(USGID code, T value) {
            Send(Packet.CreatePacket<T>(code, value));
        }
        #region Handler
        public void AddHandler(USGID code, Action<Packet> action) {
            // Several handlers may share a code; all of them run, in the order they were added.
            _handlers.Add(new Handler(code, action));
        }

        public void RemoveHandler(USGID code) {
            // Removes every handler with this code, not just the first.
            _handlers.RemoveAll(h => h.Code.Equals(code));
        }

        public void RemoveHandlers() {
            _handlers.Clear();
        }

        public void Handle(Packet packet) {
            // Iterates over a copy, so handlers can add or remove handlers during dispatch; such
            // changes apply from the next packet.
            List<Handler> handlers = _handlers.ToList();
            foreach (Handler h in handlers) {
                if (h.Code.Equals(packet.Code))
                    h.Action(packet);
            }
        }

        class Handler {
            public USGID Code;
            public Action<Packet> Action;

            public Handler() { }
            public Handler(USGID code, Action<Packet> action) {
                Code = code;
                Action = action;
            }
        }
        #endregion
    }
}
