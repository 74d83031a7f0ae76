/*
 * Pairs a request code with one peer and network so a caller can send a packet and await the
 * matching reply. The constructor registers a handler that stores any packet arriving for that
 * code and peer. Listen polls for that packet against an unscaled-time deadline. Once Broken is
 * set, whether by Break, a timeout or Dispose, Send still transmits but returns null at once.
 */
namespace EVLETEC.Wonderland.Networking {
	using System;
	using System.Threading.Tasks;

	using UnityEngine;
	using UnityEngine.Networking;

	public class Dialog : IDisposable {
		public USGID Code;
		public Network Network;
		public Peer Peer;
		public float Timeout; // in seconds
		public bool Broken { get;  protected set; }

		public Action<NetworkError> OnError;
		public Packet Packet;

		public void Break() {
			this.Broken = true;
		}

		public Dialog(Network network, Peer peer, USGID code, float timeout = 5) {
			this.Code = code;
			this.Network = network;
			this.Peer = peer;
			this.Timeout = timeout;

			this.Broken = false;

			this.Network.AddHandler(this.Code, this.Peer, (packet) => {
				this.Packet = packet;
			});
		}

		/// <summary>
		/// A positive timeout also replaces Timeout for later calls: with Timeout 5, Listen(2)
		/// followed by Listen() waits 2 seconds both times.
		/// </summary>
		public async Task<Packet> Listen(float timeout = -1) {
			if (timeout > 0) {
				this.Timeout = timeout;
			}

			// Runs before the first await, so when Send calls Listen the stale packet is cleared
			// before the request goes out and a fast reply is not lost.
			this.Packet = null;
			var tout = Time.unscaledTime + this.Timeout;
			await new WaitUntil(() => {
				return this.Broken || this.Packet != null || Time.unscaledTime > tout;
			});

			// handle timeout
			if (this.Broken) {
				OnError?.Invoke(NetworkError.WrongHost);
				return null;
			}
			// The deadline passed with no packet, so the dialog is marked broken and later sends
			// fail fast.
			if (this.Packet == null) {
				this.Broken = true;
				OnError?.Invoke(NetworkError.Timeout);
				return null;
			}

			return this.Packet;
		}

		public async Task<Packet> Send(Packet packet, float priority = 0.2f, float timeout = -1) {
			packet.Code = this.Code;
			packet.Network = this.Network.ID;
			Task<Packet> answer = null;
			if (!this.Broken) {
				answer = this.Listen(timeout);
			}
			// Not awaited; the wait for the reply has already started above.
			this.Network.Send(packet, this.Peer, priority).WrapErrors();

			if (this.Broken) {
				return null; // fails fast
			}
			return await answer;
		}

		public void Dispose() {
			this.Broken = true;
			OnError = null;
			this.Network.RemoveHandler(this.Code, this.Peer);
		}

		public async Task<Packet> Send<A>(A a, float priority = 0.2f, float timeout = -1) {
			return await Send(Packet.CreatePacket(this.Code, a), priority, timeout);
		}
		public async Task<Packet> Send<A, B>(A a, B b, float priority = 0.2f, float timeout = -1) {
			return await Send(Packet.CreatePacket(this.Code, a, b), priority, timeout);
		}
		public async Task<Packet> Send<A, B, C>(A a, B b, C c, float priority = 0.2f, float timeout = -1) {
			return await Send(Packet.CreatePacket(this.Code, a, b, c), priority, timeout);
		}
		public async Task<Packet> Send<A, B, C, D>(A a, B b, C c, D d, float priority = 0.2f, float timeout = -1) {
			return await Send(Packet.CreatePacket(this.Code, a, b, c, d), priority, timeout);
		}
		public async Task<Packet> Send<A, B, C, D, E>(A a, B b, C c, D d, E e, float priority = 0.2f, float timeout = -1) {
			return await Send(Packet.CreatePacket(this.Code, a, b, c, d, e), priority, timeout);
		}
		public async Task<Packet> Send<A, B, C, D, E, F>(A a, B b, C c, D d, E e, F f, float priority = 0.2f, float timeout = -1) {
			return await Send(Packet.CreatePacket(this.Code, a, b, c, d, e, f), priority, timeout);
		}
	}
}
