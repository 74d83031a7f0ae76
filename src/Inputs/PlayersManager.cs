/*
 * Keeps controllers keyed by uid, a Players list, and _links from player Number to controller uid.
 * AutoAttachJoystick turns each JoysticksViewer connect into an added JoystickPlayerType
 * controller and each disconnect into a removal. The assign methods set a controller's Player and
 * record the link, and the unassign methods undo both. Update forwards to enabled controllers each
 * frame, and static actions report controller and player changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// The players manager.
    /// 
    /// Some managing processes for your players 
    /// - Detect controller when plug
    /// - Link controller to players
    /// - Give the current controller of players before updates
    /// </summary>
	public class PlayersManager<ActionType> : MonoSingleton<PlayersManager<ActionType>>
		where ActionType : struct, IComparable, IFormattable
	{
		/// <summary>
		/// Static fields of a generic class are separate per ActionType, so each closed
		/// PlayersManager type has its own listeners.
		/// </summary>
		public static Action OnControllersUpdate = () => { };
		public static Action<int> OnControllerAdd = (int x) => { };
		public static Action<int, int> OnControllerRemove = (int x, int y) => { };

		public static Action OnPlayersUpdate = () => { };



		protected Dictionary<int, int> _links = new Dictionary<int, int>();
		protected Dictionary<int, PlayerControllerBinder<ActionType>> _controllers = new Dictionary<int, PlayerControllerBinder<ActionType>>();


		public List<IPlayer<ActionType>> Players = new List<IPlayer<ActionType>>();

		/// <summary>
		/// A controller is enabled once it has a player, so unassigned controllers are not updated.
		/// </summary>
		protected virtual void Update() {
			foreach (var kv in _controllers) {
				if (kv.Value.Enabled) _controllers[kv.Key].Update();
			}
		}

		public void AutoAttachJoystick<JoystickPlayerType>() where JoystickPlayerType : JoystickPlayer<ActionType> {

			// JoystickPlayerType needs a constructor taking a Joystick, since Activator builds it
			// from the connected pad.
			JoysticksViewer.Events.OnConnect += (Joystick ctrl) => {

				// NEW controller
				AddController(Activator.CreateInstance(typeof(JoystickPlayerType), new object[] { ctrl }) as JoystickPlayerType);
			};

			JoysticksViewer.Events.OnDisconnect += (Joystick ctrl) => {
				// REMOVE controller
				RemoveController(ctrl.GetUid());
			};

			// deja connecte ?
			JoysticksViewer.CallConnects();


			AutoAssignPlayers(); // older players synchronisation

		}

		public int AssignedPlayerCount() { return _links.Count; }

		/// <summary>
		/// With disabled true, returns the uid of the last controller in enumeration order that has
		/// no player; with false, the last controller of all. Returns -1 when none qualifies.
		/// </summary>
		public int GetLastUid(bool disabled = true) {
			int assigned = -1;
			foreach (var kv in _controllers) {
				if (!disabled || !kv.Value.Enabled) assigned = kv.Key;
			}
			return assigned;
		}

		public int GetLastPlayerNumber() {
			if (Players.Count <= 0) return -1;
			return Players.Last().Number;
		}



		public int AddController(PlayerControllerBinder<ActionType> ctrl) {
			_controllers.Add(ctrl.GetControllerUid(), ctrl);
			OnControllersUpdate();
			OnControllerAdd(ctrl.GetControllerUid());
			return ctrl.GetControllerUid();
		}

		// Remove controller
		public void RemoveController(int uid) {
			//- Remove from _controllers
			_controllers.Remove(uid);

			//- Remove the disconnected controllers from _links
			foreach (var lk in _links) {
				// Only the first link to this uid is cleared. The break also stops enumeration
				// right after _links.Remove, since continuing over a modified dictionary throws.
				if (lk.Value == uid) {
					_links.Remove(lk.Key);
					foreach (var player in Players) {
						if (player.Number == lk.Key) {
							player.Controller = null;
						}
					}
					OnControllerRemove(uid, lk.Key);
					break;
				}
			}
			OnControllersUpdate();
		}




		public string[] GetControllerNameList(bool notAssigned = false) {
			List<string> cStrList = new List<string>();
			
			List<int> uidList = new List<int>();
			// Lists the uids 0 through Controller.GetMaxUniqId() that have no controller. If that
			// returns 3 and controllers 0 and 2 exist, the result ends with "Removed : 1, 3".
			for (int i = 0; i <= Controller.GetMaxUniqId(); i++) uidList.Add(i);
			foreach (var c in _controllers) {
				uidList.Remove(c.Key);
				if(!notAssigned || !c.Value.Enabled) cStrList.Add(c.Key + " ~ " + c.Value.Name);
			}
			if (uidList.Count > 0) {
				string removedControllers = "";
				foreach(var id in uidList) {
					if (removedControllers.Length == 0) { removedControllers = "Removed : "; }
					else { removedControllers += ", "; }
					removedControllers += id;
				}
				cStrList.Add(removedControllers);
			}
			return cStrList.ToArray();
		}

		public string[] GetStringLinks() {
			// id |type| n-player, controller type (magic things)
			List<KeyValuePair<int, int>> l = _links.ToList();
			string[] ls = new string[_links.Count];
			// A linked number with no player makes GetPlayer return null. The exception then ends
			// the filling, and the remaining entries stay null.
			try {
				for (int i = 0; i < l.Count; i++) {
					ls[i] = GetPlayer(l[i].Key).Number + " ~ " + (_controllers.ContainsKey(l[i].Value) ? _controllers[l[i].Value].Name : "???");
				}
			} catch {
				return ls;
			}
			return ls;
		}

		public string GetActionString(int index, ActionType type) {
			return _controllers[_links[index]].ActionString(type);
		}

		public IPlayer<ActionType> GetPlayer(int playerId) {
			foreach (var player in Players) {
				if (player.Number == playerId) return player;
			}
			return null;
		}



		public void AutoAssignPlayers() {
			List<KeyValuePair<int, int>> l = _links.ToList();
			for (int i = 0; i < l.Count; i++) {
				AssignPlayer(l[i].Key, l[i].Value);
			}
		}

		public void AssignPlayer(int playerId, int controllerId) {

			var player = GetPlayer(playerId);
			if (player != null && _controllers.ContainsKey(controllerId)) {
				_controllers[controllerId].Player = player;
				_links[playerId] = controllerId;
				OnPlayersUpdate();
			}

		}

		public void AutoAssignPlayer(int playerId) {

			int last = GetLastUid(true);
			var player = GetPlayer(playerId);
			// Takes the last controller without a player, as GetLastUid(true) picks it.
			if (player != null && _controllers.ContainsKey(last)) {
				_controllers[last].Player = player;
				_links[playerId] = last;
				OnPlayersUpdate();
			}
		}

		public void UnassignPlayer(int playerId) {

			if (GetPlayer(playerId) == null) return;

			foreach (var kv in _controllers) {
				// Clears the player's Controller, then Player = null drops the controller's
				// bindings and disables it. Only the first matching controller is handled.
				if (kv.Value.Player != null && kv.Value.Player.Number == playerId) {
					if (kv.Value.Player != null) kv.Value.Player.Controller = null;
					kv.Value.Player = null;
					_links.Remove(playerId);
					OnPlayersUpdate();
					return;
				}
			}
		}
		public void UnassignAll() {
			_links.Clear();
			foreach (var ct in _controllers) {
				if (ct.Value.Player != null) ct.Value.Player.Controller = null;
				ct.Value.Player = null;
			}
			OnPlayersUpdate();
		}
		public void RemoveUnassignedPlayers() {
			// Removes every player whose Controller is null, such as those left by
			// RemoveController or the unassign methods.
			Players.RemoveAll((IPlayer<ActionType> player) => { return player.Controller == null; });
		}

	}
}
