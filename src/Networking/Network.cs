namespace EVLETEC.Wonderland.Networking {
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	// A channel of a Cloud: packets of its ID go to the handlers registered for their code and peer.
	public class Network {
		class Handler {
			public USGID Code;
			public Peer Peer;
			public Func<Packet, Task<Packet>> Func;
		}

		public Cloud Cloud { get; protected set; }
		public USGID ID { get; protected set; }
		public SocketStats SocketStats { get; set; }
		public float LastDataEvent;

		List<Handler> _handlers = new List<Handler>();

		public Network(Cloud cloud, USGID id) {
			this.Cloud = cloud;
			this.ID = id;
			// Stats exist only if the injection flag is set at construction; otherwise SocketStats
			// stays null and is skipped.
			if (Peer.__statsInjection)
				this.SocketStats = new SocketStats();
		}

		public void AddHandler(USGID code, Peer peer, Action<Packet> action) {
			// An action becomes a handler with no response, so nothing is batched back.
			this.AddHandler(code, peer, (p) => {
				action(p);
				return Task.FromResult<Packet>(null);
			});
		}

		public void AddHandler(USGID code, Peer peer, Func<Packet, Task<Packet>> func) {
			// Duplicates are not checked: the same code and peer registered twice run twice.
			this._handlers.Add(new Handler() { Code = code, Peer = peer, Func = func });
		}

		public void RemoveHandler(USGID code, Peer peer) {
			this._handlers.RemoveAll(h => h.Peer == peer && h.Code.Equals(code));
		}

		public void RemoveHandlers(Peer peer) {
			this._handlers.RemoveAll(h => h.Peer == peer);
		}

		// Calls the handlers of the packet's code for this peer; their answers go in the response batcher.
		public async Task Handle(Peer peer, Packet packet, PacketsBatcher batcher) {
			if (this.SocketStats != null)
				this.SocketStats.NewInMessage(packet.Size);
			// Handlers run one after another, each awaited; FindAll copies the list, so a handler
			// may remove handlers safely.
			foreach (var handler in this._handlers.FindAll(h => h.Peer == peer && h.Code.Equals(packet.Code))) {
				var response = await handler.Func(packet);
				if (response != null) {
					response.Network = this.ID;
					// The response takes this network's ID and waits in the batcher, unsent and
					// without awaiting a reply, until the next flush.
					batcher.Push(response, -1, true).WrapErrors();
				}
			}
		}

		public Task<Packet> Send(Packet packet, Peer peer, float priority) {
			return peer.Send(packet, this, priority);
		}
	}
}
