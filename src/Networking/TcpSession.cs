/*
 * Wraps one accepted TCP client as a session with a unique key and numeric id that can outlive its
 * socket. Wait_Read, called from a reading loop, answers pings, enforces the ping deadline and
 * queues complete messages. Update then hands the queued messages to a callback, using the same
 * lock. After the socket drops, the session stays reconnectable until CloseTimestamp passes,
 * unless Close was called.
 */
namespace EVLETEC.Wonderland.Networking {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using System.Threading.Tasks;

	using UnityEngine;

	public class TcpSession : ITcpSession {
		private static int _uid = 0;
		public const int SessionKeyLength = 20;
		static HashSet<string> _alreadyUsed = new HashSet<string>();

		/// <summary>
		/// Fills SessionKeyMsgLength (40) bytes, two per step over 20 steps. Each byte falls in
		/// 1..254, since 1 + (0..255 % 254) gives 1..254. Retries until the string form is not
		/// already in _alreadyUsed.
		/// </summary>
		public static string CreateKey() {
			var key = "";
			lock (_alreadyUsed)
			using (var rnd = RandomNumberGenerator.Create()) {
				var one = new byte[1];
				do {
					byte[] arrayId = new byte[SessionKeyMsgLength];
					int b = 0;
					var size = SessionKeyLength;
					while (size-- > 0) {
						for (int i = 0; i < 2; ++i) {
							rnd.GetBytes(one);
							arrayId[b++] = (byte) (1 + one[0] % 254);
						}
					}

					key = UnityBitConverter.ToString(arrayId, 0);
				} while (!_alreadyUsed.Add(key));
			}

			return key;
		}

		public static void RemoveKey(string key) {
			lock (_alreadyUsed) _alreadyUsed.Remove(key);
		}

		public const float PingMaxInterval = 3f;
		
		public static int SessionKeyMsgLength {
			get {
				return 2 * SessionKeyLength;
			}
		}

		public int UID { get; set; }
		public string Key { get; set; }
		public bool ClientClosed { get {
				return this._client == null || !this._client.Connected;
			} }

		/// <summary>
		/// Example: the socket is lost and CloseTimestamp is 110; Closed is false at 105, with
		/// CanReconnect true, and true after 110.
		/// </summary>
		public bool Closed => this._closed || (this.ClientClosed && TimeUtils.GetMilleniumTimestamp().TotalSeconds > this.CloseTimestamp);

		public bool CanReconnect => this.ClientClosed && !this._closed;

		public double CloseTimestamp;
		public double PingTimestamp;
		public float ClientClockDiff;
		private List<byte[]> _messages = new List<byte[]>();
		System.Net.Sockets.TcpClient _client;

		float _sessionTimeout;
		bool _closed;

		private byte[] _moreData = new byte[0];

		public TcpSession(System.Net.Sockets.TcpClient client, float timeout = 10) {
			this._client = client;
			this._sessionTimeout = timeout;

			this.UID = ++_uid;
			this.Key = CreateKey();
			this.CloseTimestamp = TimeUtils.GetMilleniumTimestamp().TotalSeconds + this._sessionTimeout;
			this.PingTimestamp = TimeUtils.GetMilleniumTimestamp().TotalSeconds + PingMaxInterval;
		}

		~TcpSession() {
			this.Close();
			// Frees the key so CreateKey may issue it again.
			RemoveKey(Key);
		}

		/// <summary>
		/// Only the socket and the ping deadline change; UID, Key and queued messages carry over.
		/// </summary>
		public void Reconnect(System.Net.Sockets.TcpClient client) {
			this.PingTimestamp = TimeUtils.GetMilleniumTimestamp().TotalSeconds + PingMaxInterval;

			this._client = client;
		}

		public void Close() {
			if (!ClientClosed) {
				this._client.GetStream().Close();
				this._client.Close();
				TcpServer.DebugLog("[TcpSession] Client#" + this.UID + " closed");
			}
			this._closed = true;
		}

		public void Wait_Read() {
			if (this.ClientClosed) return;
			
			// No ping within PingMaxInterval (3 s), so the socket is closed. _closed stays false,
			// so the session can still be reconnected before CloseTimestamp.
			if (this.PingTimestamp < TimeUtils.GetMilleniumTimestamp().TotalSeconds) {
				this._client.GetStream().Close();
				this._client.Close();
				TcpServer.DebugLog("[TcpSession] Client#" + this.UID + " disconnected (timeout)");
				return;
			}
            
			var stream = this._client.GetStream();
			if (!stream.CanRead) return;
			this.CloseTimestamp = TimeUtils.GetMilleniumTimestamp().TotalSeconds + this._sessionTimeout;

			// Bytes past the end of the current message come back in data.More and are passed in
			// again on the next read.
			var data = LLPacket.ReadStreamMsg(this._moreData, stream);

			this._moreData = data.More;
			if (data.IsPing) {
				// send pong
				var b = UnityBitConverter.GetBytes(int.MaxValue);
				stream.Write(b, 0, 4);
				this.PingTimestamp = TimeUtils.GetMilleniumTimestamp().TotalSeconds + PingMaxInterval;
			}
			if (data.Data.Length != 0) {
				lock (this) {
					this._messages.Add(data.Data);
				}
			}
		}

		public void Update(Action<int, byte[]> callback) {
			// While the socket is down, queued messages are left in place for after reconnection.
			if (ClientClosed) {
				return;
			}

			List<byte[]> messages = null;
			// Swaps the queue out under the lock so the callback runs without holding it.
			lock (this) {
				messages = this._messages.ToList();
				this._messages.Clear();
			}

			foreach (var message in messages) {
				callback(this.UID, message);
			}
		}

		public async Task Write(byte[] data) {
			if (!this._client.Connected) {
				return; // write-failed
			}
			var stream = this._client.GetStream();
			if (!stream.CanWrite) {
				return; // write-failed
			}
            // Any exception from the write is caught and dropped, so the task completes normally
            // either way.
            try {
                var msg = new LLPacket(data);
                await stream.WriteAsync(msg.Data, 0, msg.Data.Length);
            } catch {
                
            }
		}

		public float ToLocalTime(float time) {
			return time + this.ClientClockDiff;
		}
		public IPEndPoint GetRemoteEndPoint() {
			return this.ClientClosed ? null : (IPEndPoint) this._client.Client.RemoteEndPoint;
		}
	}
}
