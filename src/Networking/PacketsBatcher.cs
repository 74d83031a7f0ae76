/*
 * Collects outgoing packets and sends them in batches through a caller-supplied callback, timed by
 * the most urgent priority requested since the last send. Push queues either a packet or a
 * function that builds one at send time, lowers the pending delay, and awaits a response until a
 * timeout. Update must be called repeatedly so that it can trigger Send once the delay expires;
 * Send can also be called directly. Each Send drains both queues and resets the pending priority
 * to the batched state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace EVLETEC.Wonderland.Networking {
    public class PacketsBatcher {
        /// <summary>
        /// Delays in seconds of unscaled time. Immediate sends on the next Update, while a negative
        /// value only queues the packet until a later push or an explicit Send flushes it.
        /// </summary>
        public static class Priority {
            public const float immediate = 0;
            public const float fast = 0.05f;
            public const float medium = 0.2f;
            public const float slow = 0.5f;
            public const float batched = -1;
        }

        private float _lastSend = 0;
        private List<Packet> _data = new();
        private List<Func<Packet>> _dataObserver = new();
        private Action<Batch> _sendEvent;
        /// <summary>
        /// Delay in seconds before the next send; a negative value means nothing forces a send.
        /// </summary>
        public float _actualPriority = -1f;
        readonly float _responseTimeout = 5f;
        /// <summary>
        /// Stamped onto every Batch that Send builds.
        /// </summary>
        public uint ForceBatchUID = 0;

        public PacketsBatcher(Action<Batch> sendEvent, float responseTimeout = 5f) {
            _sendEvent = sendEvent;
            _responseTimeout = responseTimeout;
        }

        public void Update() {
            if (_actualPriority < 0) //batched, don't send now.
                return;
            // The delay is measured from the last send, not from the push. For example, after a
            // send at 10.0 a medium push makes Update send once the time passes 10.2, but a push
            // at 12.0 after a quiet spell sends on the very next Update.
            if (_actualPriority == 0 || Time.unscaledTime - _lastSend > _actualPriority) { //0 is immediate, else send when priority queue time is done
                Send();
            }
        }

        public void Send() {
            _actualPriority = -1;
            _lastSend = Time.unscaledTime;
            // Both lists are copied and cleared before the observers run, so packets pushed during
            // observer calls or the send callback go into the next send.
            List<Packet> data = _data.ToList();
            _data.Clear();
            List<Func<Packet>> observers = _dataObserver.ToList();
            _dataObserver.Clear();
            foreach (Func<Packet> function in observers) //call observer to populate packet data we want to send.
                data.Add(function());

            int firstIndex = 0;
            int dataSize = 0;
            while (firstIndex < data.Count) {
                // Each batch holds at most 255 packets, so 600 packets give batches of 255, 255
                // and 90. An empty queue sends nothing.
                dataSize = Mathf.Min(data.Count - firstIndex, byte.MaxValue);
                _sendEvent(new Batch(data.GetRange(firstIndex, dataSize), ForceBatchUID));
                firstIndex += dataSize;
            }
        }

        protected void UpdatePriority(float priority) {
            if (priority < 0) //priority less than 0, still in manual or batched mode.
                return;
            // Keeps the smallest non-negative delay requested, so a fast push after a slow one
            // shortens the wait but never lengthens it.
            if (_actualPriority < 0 || priority < _actualPriority) //If less priority, call update.
                _actualPriority = priority;
        }

        public async Task<Packet> Push(Packet packet, float priority = -1f, bool withoutResponse = false) {
            _data.Add(packet);
            UpdatePriority(priority);
            // The timeout starts at push time, so time the packet spends waiting in the queue
            // counts toward it.
            float timeout = Time.unscaledTime + _responseTimeout;
            if(!withoutResponse)   //Wait for the answer or the timeout.
                await new WaitUntil(() => packet.HasResponse || Time.unscaledTime > timeout);
            // Returns the response set on the packet. On timeout, or when withoutResponse skips
            // the wait, it returns whatever Response holds at that moment.
            return packet != null ? packet.Response : null;
        }

        public async Task<Packet> Push(Func<Packet> value, float priority = -1f, bool withoutResponse = false) {
            Packet packet = null;
            // The wrapper records the packet the function builds during Send so the wait below can
            // see its response. Until Send runs, packet stays null, and a timeout then returns
            // null.
            _dataObserver.Add(() => { Packet p = value(); packet = p; return p; });
            UpdatePriority(priority);
            float timeout = Time.unscaledTime + _responseTimeout;
            if (!withoutResponse)   //Wait for the answer or the timeout.
                await new WaitUntil(() => (packet != null && packet.HasResponse) || Time.unscaledTime > timeout);
            return packet != null ? packet.Response : null;
        }

        public async Task<Packet> Push(Func<Packet> value, Network network, float priority = -1f, bool withoutResponse = false) {
            Packet packet = null;
            USGID netId = network.ID;
            // Works like the overload above, but the network ID is read now and stamped onto the
            // packet when it is built.
            _dataObserver.Add(() => { Packet p = value(); p.Network = netId; packet = p; return p; });
            UpdatePriority(priority);
            float timeout = Time.unscaledTime + _responseTimeout;
            if (!withoutResponse)   //Wait for the answer or the timeout.
                await new WaitUntil(() => (packet != null && packet.HasResponse) || Time.unscaledTime > timeout);
            return packet != null ? packet.Response : null;
        }
    }
}
