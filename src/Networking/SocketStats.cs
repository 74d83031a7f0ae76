/*
 * Counts peers and incoming and outgoing messages and bytes in two ways: _current accumulates
 * since creation, while _last collects the open time bucket. Update must be called repeatedly for
 * buckets to rotate. It closes _last once it is older than Interval, archives it in _histories,
 * and drops archived buckets older than SaveDuration. The windowed getters sum archived buckets
 * plus the open one, and the averages divide by elapsed unscaled seconds.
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
    public class SocketStats
    {
        public float Interval = 1;
        public float SaveDuration = 10;

        /// <summary>
        /// Its Since is the creation time, so the Total getters cover the object's whole life.
        /// </summary>
        private History _current = new History();
        /// <summary>
        /// The open bucket; each new History takes its start time from the moment it is
        /// constructed.
        /// </summary>
        private History _last = new History();

        private List<History> _histories = new List<History>();
        private bool _nextFrameClean;

        private class History
        {
            public float Since = Time.unscaledTime;
            public int PeerNumber;
            public int InMessageNumber;
            public int InMessageSize;
            public int OutMessageNumber;
            public int OutMessageSize;
        }

        //GETTERS

        public float GetSocketCreationTime()
        {
            return _current.Since;
        }

        public int GetTotalInMessageNumber()
        {
            return _current.InMessageNumber;
        }

        public int GetTotalOutMessageNumber()
        {
            return _current.OutMessageNumber;
        }

        public int GetTotalInMessageSize()
        {
            return _current.InMessageSize;
        }

        public int GetTotalOutMessageSize()
        {
            return _current.OutMessageSize;
        }

        public int GetTotalAverageInMessageNumber()
        {
            // Messages per second since creation: 600 messages after 120 seconds give 5.
            return Mathf.RoundToInt(GetTotalInMessageNumber() / (Time.unscaledTime - GetSocketCreationTime()));
        }

        public int GetTotalAverageOutMessageNumber()
        {
            return Mathf.RoundToInt(GetTotalOutMessageNumber() / (Time.unscaledTime - GetSocketCreationTime()));
        }

        public int GetTotalAverageInMessageSize()
        {
            return Mathf.RoundToInt(GetTotalInMessageSize() / (Time.unscaledTime - GetSocketCreationTime()));
        }

        public int GetTotalAverageOutMessageSize()
        {
            return Mathf.RoundToInt(GetTotalOutMessageSize() / (Time.unscaledTime - GetSocketCreationTime()));
        }

        public int GetCurrentPeerNumber()
        {
            return _current.PeerNumber;
        }

        public int GetInMessageNumber(float since = -1)
        {
            // A since of zero or less falls back to Interval.
            if (since <= 0) since = Interval;
            float s = Time.unscaledTime - since;
            // Counts archived buckets that started within the last since seconds, plus the whole
            // open bucket. At time 50 with since 5, buckets starting at 45 or later count. Only
            // SaveDuration seconds of buckets are kept, so a larger since adds nothing older.
            return _histories.Where(h => h.Since >= s).Sum(h => h.InMessageNumber) + _last.InMessageNumber;
        }

        public int GetOutMessageNumber(float since = -1)
        {
            if (since <= 0) since = Interval;
            float s = Time.unscaledTime - since;
            return _histories.Where(h => h.Since >= s).Sum(h => h.OutMessageNumber) + _last.OutMessageNumber;
        }

        public int GetInMessageSize(float since = -1)
        {
            if (since <= 0) since = Interval;
            float s = Time.unscaledTime - since;
            return _histories.Where(h => h.Since >= s).Sum(h => h.InMessageSize) + _last.InMessageSize;
        }

        public int GetOutMessageSize(float since = -1)
        {
            if (since <= 0) since = Interval;
            float s = Time.unscaledTime - since;
            return _histories.Where(h => h.Since >= s).Sum(h => h.OutMessageSize) + _last.OutMessageSize;
        }

        public int GetAverageInMessageNumber()
        {
            // The window starts at the oldest archived bucket, or at creation while none is
            // archived yet.
            float s = _histories.Count > 0 ? _histories[0].Since : _current.Since;
            // The int sum is divided by a float, so the per-second rate is computed before
            // rounding: 40 messages over 12 seconds give 3.33, rounded to 3.
            return Mathf.RoundToInt((_histories.Sum(h => h.InMessageNumber) + _last.InMessageNumber) / (Time.unscaledTime - s));
        }

        public int GetAverageOutMessageNumber()
        {
            float s = _histories.Count > 0 ? _histories[0].Since : _current.Since;
            return Mathf.RoundToInt((_histories.Sum(h => h.OutMessageNumber) + _last.OutMessageNumber) / (Time.unscaledTime - s));
        }

        public int GetAverageInMessageSize()
        {
            float s = _histories.Count > 0 ? _histories[0].Since : _current.Since;
            return Mathf.RoundToInt((_histories.Sum(h => h.InMessageSize) + _last.InMessageSize) / (Time.unscaledTime - s));
        }

        public int GetAverageOutMessageSize()
        {
            float s = _histories.Count > 0 ? _histories[0].Since : _current.Since;
            return Mathf.RoundToInt((_histories.Sum(h => h.OutMessageSize) + _last.OutMessageSize) / (Time.unscaledTime - s));
        }

        public int GetAveragePeerNumber()
        {
            float s = _histories.Count > 0 ? _histories[0].Since : _current.Since;
            // Buckets count joins only, because PeerLeave changes _current alone, so this gives
            // joins per second over the kept window.
            return Mathf.RoundToInt((_histories.Sum(h => h.PeerNumber) + _last.PeerNumber) / (Time.unscaledTime - s));
        }

        public int GetAverageSizePerInMessage()
        {
            // Integer division, and 0 when nothing was received: 1000 bytes over 3 messages gives
            // 333.
            return GetTotalInMessageNumber() > 0 ? GetTotalInMessageSize() / GetTotalInMessageNumber() : 0;
        }

        public int GetAverageSizePerOutMessage()
        {
            return GetTotalOutMessageNumber() > 0 ? GetTotalOutMessageSize() / GetTotalOutMessageNumber() : 0;
        }

        //UPDATE

        public void Update()
        {
            // Rotation takes two calls: one Update finds _last older than Interval and sets the
            // flag, and the next archives it. With Interval 1 and a bucket opened at 10, the first
            // Update after 11 flags it and the following one closes it, so a bucket can span
            // slightly more than Interval.
            if(_nextFrameClean)
            {
                _nextFrameClean = false;
                _histories.Add(_last);
                _last = new History();
                float saveDurationCompare = Time.unscaledTime - SaveDuration;
                // Keeps only buckets that started within the last SaveDuration seconds.
                _histories.RemoveAll(h => h.Since < saveDurationCompare);
            } else if (_last.Since < Time.unscaledTime - Interval)
            {
                _nextFrameClean = true;
            }
        }

        //CALLBACKS

        public void PeerJoin()
        {
            _current.PeerNumber++;
            _last.PeerNumber++;
        }

        public void PeerLeave()
        {
            // A leave lowers only the current peer count, not any bucket.
            _current.PeerNumber--;
        }

        public void NewInMessage(int size)
        {
            // Each message adds one to the count and its size to the byte total, in both records.
            _current.InMessageNumber++;
            _last.InMessageNumber++;
            _current.InMessageSize += size;
            _last.InMessageSize += size;
        }

        public void NewOutMessage(int size)
        {
            _current.OutMessageNumber++;
            _last.OutMessageNumber++;
            _current.OutMessageSize += size;
            _last.OutMessageSize += size;
        }
    }
}
