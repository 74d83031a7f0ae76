using System;
using System.Collections.Generic;
using System.Linq;

namespace EVLETEC.Wonderland
{
	/// <summary>
	/// This class describes a player using a joystick to control a player.
	/// </summary>
	/// <typeparam name="ActionType">Type type enumerator who contains the list of possible action (ex : JUMP, BOMB, etc ..).</typeparam>
	public class JoystickPlayer<ActionType> : PlayerControllerBase<int, ActionType> where ActionType : struct, System.IComparable, System.IFormattable
	{
		public JoystickPlayer(Joystick joy) : base(joy){}

		public override void Update ()
		{
			// For a Joystick, the Update call below does nothing; its polling runs in its own
			// MonoBehaviour Update.
			_player.Move = _controller.Axis1;  
			_controller.Update();
		}
	
		public override int JoystickId 
		{ 
			get {
				return _controller.Id;
			}
			protected set {}
		}	
		public override string Name 
		{ 
			get {
				// The prefix is "o" when a player is bound, "x" otherwise.
				return (_player != null ? "o" : "x")+" - Joystick player "+_controller.Id+" - "+_controller.Name;
			}
			protected set {}
		}
	}
}
