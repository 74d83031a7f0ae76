using System.Collections.Generic;
using UnityEngine;
using System;

namespace EVLETEC.Wonderland
{
	/// <summary>
	///description d'un objet destiné à être contrôlé par un joueur. Ses actions possibles sont liées à des actions clavier via un controlleur.
	/// </summary>
	public interface IPlayer<ActionType> where ActionType : struct, System.IComparable, System.IFormattable
	{
		/// <summary>
		/// Get or set the player number
		/// </summary>
		int Number{get;set;}

		/// <summary>
		/// association d'une action clavier
		/// GOTCHA: be sure not to dereference this object, mandatory for /BINDING/ !
		/// hériter de cette interface permet de partager les contrôleurs sur n'importe quel type de joueur.
		/// </summary>
		void SetAction(ActionType type, IAction<ActionType> act);
		/// <summary>
		/// reccupérer l'action ou lui attribuer des actions directement
		/// </summary>
		IAction<ActionType> GetAction(ActionType type);
		/// <summary>
		/// Call when the controller change
		/// </summary>
		event Action OnControllerChange;
		PlayerControllerBinder<ActionType> Controller{get;set;}
		/// <summary>
		/// JoystickPlayer overwrites this with the controller's Axis1 on every Update, so values
		/// set elsewhere last only until then. For Keyboard, diagonals come scaled to 0.68 per
		/// axis.
		/// </summary>
		Vector2 Move{get;set;}
		/// <summary>
		/// Return if the player is enabled or not. Use by client only
		/// </summary>
		bool Enabled{get;set;}
		/// <summary>
		/// Enable the player. Use by client only
		/// </summary>
		void Enable();
		/// <summary>
		/// Disable the player. Use by client only
		/// </summary>
		void Disable();
		///<summary>Start movement</summary>
		void StartMove();
		///<summary>Stop movement</summary>
		void StopMove();
		/// <summary>
		/// Make the player execute an action
		/// </summary>
		void Action(ActionType type);
		/// <summary>
		/// Release an action launched 
		/// </summary>
		void ActionRelease(ActionType type);
	}

}
