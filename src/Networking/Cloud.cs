/*
 * Keeps one optional listening server peer, a list of outgoing client peers and a set of networks
 * keyed by id, and drives them all from the caller's Update loop. The constructor creates a
 * default network with id 0, and RemoveAllNetworks keeps it. Sends go through a chosen peer onto a
 * network. Peers leave the list only through HandleDisconnect, which also raises
 * OnPeerDisconnected. Static injection delegates, when set, run on construction, on finalization
 * and after each Update.
 */
namespace EVLETEC.Wonderland.Networking {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;

	using UnityEngine;

	using Debug = UnityEngine.Debug;
	using Networking = UnityEngine.Networking;

	public class Cloud {
		/// <summary>
		/// These three static hooks run, when assigned, after construction, at finalization and
		/// after each Update.
		/// </summary>
		public static System.Action<Cloud>__instanceInjection;
		public static System.Action<Cloud>__destroyInjection;
		public static System.Action<Cloud>__updateInjection;
		public Peer Server { get; protected set; }
		public List<Peer> Peers { get; protected set; }

		public Network DefaultNetwork { get; protected set; }
		public List<Network> Networks { get; protected set; }
		/// <summary>
		/// Id lookup that mirrors Networks; both are changed together so GetNetwork can answer
		/// without scanning the list.
		/// </summary>
		Dictionary<ushort, Network> _networkCache = new Dictionary<ushort, Network>();

		/// <summary>
		/// Initialised with empty delegates so raising either event needs no null check.
		/// </summary>
		public event Action<Peer, Packet> OnUnknownPeerConnected = delegate { };
		public event Action<Peer> OnPeerDisconnected = delegate { };


		public Cloud() {
			this.Peers = new List<Peer>();
			this.Networks = new List<Network>();

			// create default network
			this.DefaultNetwork = CreateNetwork(0);
			if (__instanceInjection != null) {
				__instanceInjection(this);
			}
		}

		~Cloud() {
			if (__destroyInjection != null) {
				__destroyInjection(this);
			}
			// The finalizer starts the close task but does not await it.
			this.Close().WrapErrors();
		}

		public void Update() {
			if (this.Server != null) {
				this.Server.Update();
			}
			// Iterates a copy so a peer can leave Peers, for example through HandleDisconnect,
			// during its own update without breaking the enumeration.
			foreach(var peer in this.Peers.ToList()) {
				peer.Update();
			}
			if (__updateInjection != null) {
				__updateInjection(this);
			}
		}

		#region Network
		/// <summary>
		/// Asking twice for the same id returns the first network instead of creating a second one.
		/// </summary>
		public Network CreateNetwork(USGID id) {
			var network = GetNetwork(id);
			if (network != null) {
				return network;
			}
			network = new Network(this, id);
			this.Networks.Add(network);
			this._networkCache[network.ID] = network;
			return network;
		}
		public void RemoveNetwork(USGID id) {
			this.Networks.RemoveAll(n => n.ID.Equals(id));
			this._networkCache.Remove(id);
		}
		public void RemoveNetwork(Network network) {
			this.Networks.RemoveAll(n => n.ID.Equals(network.ID));
			this._networkCache.Remove(network.ID);
		}
		public void RemoveAllNetworks() {
			// Keeps id 0, so the default network stays registered after this call.
			this.Networks.RemoveAll(n => n.ID > 0);
			this._networkCache.RemoveAll(kv => kv.Key > 0);
		}
		public Network GetNetwork(USGID id) {
			if (!this._networkCache.ContainsKey(id)) {
				return null;
			}
			return this._networkCache[id];
		}
		#endregion

		#region Peer
		/// <summary>
		/// Allows one server per cloud; a second call logs an error and returns null, and the first
		/// server stays in place.
		/// </summary>
		public Peer CreatePeer(int port, int wport = -1) {
			if (Server != null) {
				TcpServer.DebugLogErr("[Cloud] A server is already created for this cloud");
				return null;
			}
			this.Server = new Peer(this, port, wport);
			return this.Server;
		}
		/// <summary>
		/// The peer is listed before connecting, so it is already in Peers while the connect is
		/// pending.
		/// </summary>
		public async Task<Peer> CreatePeer(string address, int port) {
			var peer = new Peer(this, address, port);
			this.Peers.Add(peer);
			await peer.Connect(true);
			return peer;
		}
		public async Task<Peer> CreatePeer<T>(string address, int port, T config) {
			var peer = new Peer(this, address, port);
			this.Peers.Add(peer);
			await peer.Connect(config);
			return peer;
		}
		/// <summary>
		/// Does not take the peer out of Peers itself; that happens when HandleDisconnect is called
		/// for it. Completes once IsConnected turns false.
		/// </summary>
		public async Task RemovePeer(Peer peer) {
			// close the stream
			peer.Disconnect();
			
			// wait for the stream to be closed
			await new WaitUntil(() => !peer.IsConnected);
		}
		public async Task RemovePeer(string address, int port) {
			var peer = this.Peers.FirstOrDefault(p => p.Address == address && p.Port == port);
			if (peer != null) {
				await this.RemovePeer(peer);
			}
		}
		public async Task Close() {
			foreach(var peer in this.Peers.ToList()) {
				await RemovePeer(peer);
			}
			if (Server != null) {
				if (Server.IsConnected) {
					Server.Disconnect();
					await new WaitUntil(() => !Server.IsConnected);
				}
				Server = null;
			}
		}
		public Peer GetPeer(int id) {
			return this.Peers.FirstOrDefault(p => p.ID == id);
		}
		#endregion

		#region Send
		/// <summary>
		/// Every Send overload ends in Peer.Send with the given network and a default priority of
		/// 0.2, and returns the packet from that call.
		/// </summary>
		public async Task<Packet> Send(USGID code, Peer peer, Network network, float priority = 0.2f) {
			Packet packet = new Packet(code);
			return await this.Send(packet, peer, network, priority);
		}
		public async Task<Packet> Send<T>(USGID code, T obj, Peer peer, Network network, float priority = 0.2f) {
			Packet packet = Packet.CreatePacket(code, obj);
			return await this.Send(packet, peer, network, priority);
		}
		public async Task<Packet> Send(Packet packet, Peer peer, Network network, float priority = 0.2f) {
			return await peer.Send(packet, network, priority);
		}
		public async Task<Packet> Send(Func<Packet> value, Peer peer, Network network, float priority = 0.2f) {
			return await peer.Send(value, network, priority);
		}
		#endregion

		#region Callback
		public void HandleUnknownConnection(Peer peer, Packet config) {
			this.OnUnknownPeerConnected(peer, config);
		}
		public void HandleDisconnect(Peer peer) {
			this.Peers.Remove(peer);
			this.OnPeerDisconnected(peer);
		}
		#endregion

		public static Func<List<Cloud>>_EditorGetClouds_injection;
		/// <summary>
		/// Returns the injected list when a provider is set, otherwise a new empty list.
		/// </summary>
		public static List<Cloud> _EditorGetClouds() {
			if (_EditorGetClouds_injection != null) {
				return _EditorGetClouds_injection();
			}
			return new List<Cloud>();
		}
	}
}
