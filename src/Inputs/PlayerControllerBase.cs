/*
 * Connects one IController's button events to one IPlayer's actions. The constructor translates
 * each pressed or released key through KeyBridge and invokes the matching actionEvent, if that
 * action was bound. Setting Player clears all bindings, registers this as the player's controller
 * and enables it. Bind calls must therefore come after Player is set, to wire actions to the
 * player's Action and ActionRelease.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace EVLETEC.Wonderland
{

	public class PlayerControllerBase<KeyType, ActionType> : PlayerControllerBinder<ActionType>
		where ActionType : struct, IComparable, IFormattable
	{
		protected class actionEvent {
			public bool pressed = false;
			public Action<ActionType> press = (ActionType x) => { };
			public Action<ActionType> release = (ActionType x) => { };
		}

		

		Action _removePlayerListener;

		protected bool _enabled;

		protected IPlayer<ActionType> _player = null;
		protected IController<KeyType> _controller = null;

		private KeyBridge<KeyType, ActionType> _keyBridge = new KeyBridge<KeyType, ActionType>();

		protected Dictionary<ActionType, actionEvent> _actions = new Dictionary<ActionType, actionEvent>();

		public PlayerControllerBase(IController<KeyType> ctrl) {
			_controller = ctrl;

			_controller.OnButtonPressed += (KeyType button) => {
				// Keys missing from the bridge and unbound actions are ignored; the callback runs
				// before the pressed flag changes.
				if (KeyBridge.Contains(button) &&_actions.ContainsKey(KeyBridge[button])) {
					_actions[KeyBridge[button]].press(KeyBridge[button]);
					_actions[KeyBridge[button]].pressed = true;
				}
			};
			_controller.OnButtonRelease += (KeyType button) => {
				if (KeyBridge.Contains(button) &&_actions.ContainsKey(KeyBridge[button])) {
					_actions[KeyBridge[button]].release(KeyBridge[button]);
					_actions[KeyBridge[button]].pressed = false;
				}
			};
		}

		public KeyBridge<KeyType, ActionType> KeyBridge { get { return _keyBridge; } set { _keyBridge = value; RefreshKeyBridge(); } }

		public virtual void RefreshKeyBridge() {
		}

		public virtual void Update() {

		}

		public virtual int JoystickId { get { return 0; } protected set { } }

		public virtual int GetControllerUid() { return _controller.GetUid(); }

		public virtual string Name { get { return "Unknown"; } protected set { } }
		public virtual string ControllerName { get { return _controller.Name; } protected set { } }

		public Type ControllerType { get { return _controller.GetType(); } }

		public string ActionString(ActionType type) {
			return KeyBridge.GetKeyString(type);
		}
			

		/// <summary>
		/// Acts only on a change and forwards to _player, so it needs a player whenever the value
		/// changes.
		/// </summary>
		public bool Enabled {
			get { return _enabled; }
			set {
				if (_enabled == value) return;
				_enabled = value;
				if (_enabled) _player.Enable();
				else _player.Disable();

			}
		}

		/// <summary>
		/// Rebinding resets the delegates first, so repeated Bind calls leave one subscription.
		/// </summary>
		public virtual void Bind(ActionType type) {
			if (!_actions.ContainsKey(type)) {
				_actions[type] = new actionEvent();
			} else {
				_actions[type].press = (ActionType x) => { };
				_actions[type].release = (ActionType x) => { };
				_actions[type].pressed = false;
			}

			_actions[type].press += _player.Action;
			_actions[type].release += _player.ActionRelease;
		}

		public virtual void Unbind(ActionType type) {
			if (_actions.ContainsKey(type)) {
				_actions[type].press -= _player.Action;
				_actions[type].release -= _player.ActionRelease;
			}
		}

		void removePlayerListener() {
			this.Player = null;
			_removePlayerListener = null;
		}


		public IPlayer<ActionType> Player {
			get { return _player; }
			set {
				if (_player == value) return;
				// The old player's listener is removed and Enabled is set false before _player
				// changes, so Disable reaches the old player. Every binding is dropped here and
				// must be made again.
				if (_removePlayerListener != null && _player != null) _player.OnControllerChange -= _removePlayerListener;
				foreach (var aep in _actions) {
					aep.Value.press = (ActionType x) => { };
					aep.Value.release = (ActionType x) => { };
				}
				_actions.Clear();
				if (value == null) Enabled = false;
				_player = value;
				if (_player != null) {
					_player.Controller = this;
					// The listener is stored so it can be removed later, and it is added only
					// after _player.Controller = this. It lets the player detach this controller
					// by setting Player to null.
					_removePlayerListener = removePlayerListener;
					_player.OnControllerChange += _removePlayerListener;
					Enabled = true;
				}
			}
		}

	}

}
