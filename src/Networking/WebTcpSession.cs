/*
 * Serves one accepted TCP connection as a WebSocket session. The constructor answers the opening
 * handshake, or closes the connection if the request is not a GET. Wait_Read polls the socket and
 * decodes complete client frames from an accumulating buffer. It answers ping frames itself and
 * queues the other frames under a lock. Update drains that queue into a callback tagged with UID,
 * and Write sends data as binary frames. Two deadlines govern the session. A missed ping closes
 * only the socket, leaving a grace window of _sessionTimeout seconds after the last data in which
 * Reconnect can attach a new TcpClient. Closed becomes true when that window expires or Close is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

namespace EVLETEC.Wonderland.Networking
{
    public class WebTcpSession : ITcpSession
    {
        static int _uid = 0;
        public const float PingMaxInterval = 3f;
        public const string RFCMagicString = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        public int UID { get; set; }
        public string Key { get; set; }

        private System.Net.Sockets.TcpClient _client;
        float _sessionTimeout = 10f;

        public double CloseTimestamp;
        public double PingTimestamp;

        public float ClientClockDiff = 0f;

        public bool ClientClosed => _client == null || !_client.Connected;
        bool _closed = false;
        public bool Closed => _closed || (ClientClosed && TimeUtils.GetMilleniumTimestamp().TotalSeconds > CloseTimestamp);

        public bool CanReconnect => ClientClosed && !_closed;

        public WebTcpSession(System.Net.Sockets.TcpClient client, float timeout = 10f)
        {
            _client = client;
            _sessionTimeout = timeout;
            // Each session takes the next value of a static counter, so the first session gets UID
            // 1.
            UID = _uid = _uid + 1;
            Key = TcpSession.CreateKey();

            NetworkStream ns = _client.GetStream();

            // Reads only bytes already buffered, so the whole handshake request must have arrived
            // before construction.
            byte[] bytes = new byte[client.Available];
            ns.Read(bytes, 0, bytes.Length);
            string webData = Encoding.UTF8.GetString(bytes);

            if (Regex.IsMatch(webData, "^GET", RegexOptions.IgnoreCase))
            {
                // Standard WebSocket accept value: the trimmed client key with the magic string
                // appended, SHA-1 hashed and Base64 encoded.
                string key = Regex.Match(webData, "Sec-WebSocket-Key: (.*)").Groups[1].Value.Trim() + RFCMagicString;
                byte[] hashedKey = System.Security.Cryptography.SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
                string accept = Convert.ToBase64String(hashedKey);

                byte[] response = Encoding.UTF8.GetBytes("HTTP/1.1 101 Switching Protocols\r\nConnection: Upgrade\r\nUpgrade: websocket\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");

                ns.Write(response, 0, response.Length);
                CloseTimestamp = TimeUtils.GetMilleniumTimestamp().TotalSeconds + _sessionTimeout;
                PingTimestamp = TimeUtils.GetMilleniumTimestamp().TotalSeconds + PingMaxInterval;
            }
            else
            {
                Close();
            }
        }
        ~WebTcpSession()
        {
            // Also releases this session's key in TcpSession when the object is collected.
            Close();
            TcpSession.RemoveKey(Key);
        }

        public void Reconnect(System.Net.Sockets.TcpClient client)
        {
            // Restarts the ping deadline for the new socket. It does not clear _closed, so it only
            // revives sessions where CanReconnect holds.
            PingTimestamp = TimeUtils.GetMilleniumTimestamp().TotalSeconds + PingMaxInterval;
            _client = client;
        }
        public void Close()
        {
            if (!ClientClosed)
            {
                _client.GetStream().Close();
                _client.Close();
            }
            // Makes Closed true at once and CanReconnect false, unlike a ping timeout.
            _closed = true;
        }

        public byte[] Encode(byte[] buf)
        {
            byte[] head;
            // Header 0x82 marks a final, unmasked binary frame. A 100-byte payload gets [0x82,
            // 100]; 300 bytes use the 126 form with a 2-byte length; 70000 bytes use the 127 form
            // with an 8-byte length. The length bytes are swapped or reversed from
            // UnityBitConverter's output to send them high byte first.
            if (buf.Length < 126)
            {
                head = new byte[] { 0x82, (byte)buf.Length };
            }
            else
            {
                if (buf.Length <= ushort.MaxValue)
                {
                    byte[] len = UnityBitConverter.GetBytes((ushort)buf.Length);
                    head = new byte[] { 0x82, 126, len[1], len[0] };
                }
                else
                {
                    head = UnityBitConverter.Concat(new byte[][] { new byte[] { 0x82, 127 }, UnityBitConverter.GetBytes((ulong)buf.Length).Reverse().ToArray() }).ToArray();
                }
            }

            return head.Concat(buf).ToArray();
        }
        public byte[] Decode(byte[] buf)
        {
            // Only frames whose second byte has its high bit set are decoded. That bit is
            // subtracted below to leave the 7-bit length.
            bool fin = (buf[1] & 0x80) != 0;

            int payloadLength = buf[1] - 0x80;

            int index = 2;
            if (payloadLength == 126 && buf.Length >= 4)
            {
                payloadLength = (buf[2] << 8) | buf[3];
                index = 4;
            }
            else if (payloadLength == 127 && buf.Length >= 10)
            {
                // Only the low four bytes of the eight-byte length are read.
                payloadLength = (buf[6] << 24) | (buf[7] << 16) | (buf[8] << 8) | buf[9];
                index = 10;
            }
            // The whole frame must be present: header, 4 mask bytes and payload. A 5-byte payload
            // in the short form needs 2+4+5 = 11 bytes. Otherwise null is returned and _moreData
            // is kept for the next read.
            if (fin && buf.Length >= index + 4 + payloadLength)
            {
                byte[] message = new byte[payloadLength];

                byte[] mask = new byte[]
                {
                    buf[index],
                    buf[index + 1],
                    buf[index + 2],
                    buf[index + 3]
                };
                index += 4;

                for (int i = 0; i < payloadLength; i++)
                {
                    message[i] = (byte)(buf[index + i] ^ mask[i % 4]);
                }
                // Leftover bytes become the new buffer, letting Wait_Read's loop decode several
                // frames from one read.
                _moreData = buf.Skip(index + payloadLength).ToArray();

                return message;
            }

            return null;
        }

        public void Wait_Read()
        {
            if (ClientClosed)
            {
                return;
            }

            // A missed ping closes only the socket. _closed stays false, so the session can still
            // reconnect until CloseTimestamp passes.
            if (PingTimestamp < TimeUtils.GetMilleniumTimestamp().TotalSeconds)
            {
                //close due ping timeout
                _client.GetStream().Close();
                _client.Close();
                return;
            }

            var rec = new byte[_client.Available];
            var ns = _client.GetStream();
            if (!ns.CanRead)
            {
                return;
            }

            if (!ns.DataAvailable)
            {
                return;
            }

            rec = new byte[_client.Available];
            ns.Read(rec, 0, rec.Length);
            // Any received data extends the grace window by _sessionTimeout.
            CloseTimestamp = TimeUtils.GetMilleniumTimestamp().TotalSeconds + _sessionTimeout;

            _moreData = _moreData.Concat(rec).ToArray();
            while (_moreData.Length > 1 && (rec = Decode(_moreData)) != null)
            {
                // A 4-byte payload equal to int.MaxValue is a ping. It is echoed back, extends the
                // ping deadline by 3 s and is not queued.
                if (rec.Length == 4 && UnityBitConverter.ToInt32(rec, 0) == int.MaxValue)
                {
                    var pong = Encode(UnityBitConverter.GetBytes(int.MaxValue));
                    ns.Write(pong, 0, pong.Length);
                    PingTimestamp = TimeUtils.GetMilleniumTimestamp().TotalSeconds + PingMaxInterval;
                    continue;
                }
                // Shares the lock with Update, so queuing and draining never interleave.
                lock (this)
                {
                    _messages.Add(rec);
                }
            }
        }

        List<byte[]> _messages = new List<byte[]>();
        byte[] _moreData = new byte[0];
        public void Update(Action<int, byte[]> callback)
        {
            if (ClientClosed)
            {
                return;
            }

            List<byte[]> messages = null;
            lock (this)
            {
                // Callbacks run outside the lock on a snapshot. Messages stay queued while the
                // socket is closed.
                messages = _messages.ToList();
                _messages.Clear();
            }

            foreach (var buf in messages)
            {
                callback(UID, buf);
            }
        }

        public async Task Write(byte[] data)
        {
            if (!_client.Connected)
            {
                return;
            }

            NetworkStream ns = _client.GetStream();
            if (!ns.CanWrite)
            {
                return;
            }

            // Encoding and write failures are swallowed, so the call completes normally either
            // way.
            try
            {
                data = Encode(data);
                await ns.WriteAsync(data, 0, data.Length);
            }
            catch { }
        }

        public float ToLocalTime(float time)
        {
            return time + ClientClockDiff;
        }
        public IPEndPoint GetRemoteEndPoint()
        {
            if (ClientClosed)
            {
                return null;
            }
            return _client.Client.RemoteEndPoint as IPEndPoint;
        }
    }
}
