/*
 * Drives a player from a Keyboard controller: each Update copies the controller's axis to the
 * player's Move, then updates the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public class KeyboardPlayer<ActionType> : PlayerControllerBase<KeyCode, ActionType>
		where ActionType : struct, IComparable, IFormattable
	{

		public KeyboardPlayer(Keyboard kb) : base(kb) {

		}

		public override void RefreshKeyBridge() {
			_controller.RefreshKeyBridge(this.KeyBridge.getKeyList());
		}

		public override void Update()
		{
			// The axis is read before _controller.Update, so the player gets the value from the
			// previous update.
			_player.Move = _controller.Axis1;
			_controller.Update();
			
		}

		public override int JoystickId { get { return _controller.Id; } protected set {} }

		public override string Name { get { return (_player != null ? "o" : "x")+ " - Keyboard player "+JoystickId ; } protected set {} }
	}



}
