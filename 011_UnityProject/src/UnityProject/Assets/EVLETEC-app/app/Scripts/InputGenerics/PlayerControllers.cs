using System.Collections.Generic;
using UnityEngine;
using System;

namespace EVLETEC.Wonderland
{
	public static class Controller
	{
		private static int _nextId = 0;
		public static int GetUniqId()
		{
			return _nextId++;
		}
		public static int GetMaxUniqId()
		{
			return _nextId-1;
		}
	}

	/// <summary>
	/// description d'un contôleur commun à tout les joueurs. c'est en quelque sorte un joystick broadcast flexible.
	/// pour chaque key on associe un code clavier.
	/// </summary>
	/// <typeparam name="KeyType"></typeparam>
	public interface IController<KeyType>
	{
		/// <summary>
		/// Notify when this key is pressed
		/// </summary>
		event Action<KeyType> OnButtonPressed;
		/// <summary>
		/// Notify when this key is release
		/// </summary>
		event Action<KeyType> OnButtonRelease;

		/// <summary>
		/// A two components axe
		/// </summary>
		UnityEngine.Vector2 Axis1{ get; }

		/// <summary>
		/// Update the joystick
		/// </summary>
		void Update();
		/// <summary>
		/// return the joystick unique id (but for the whole app...)
		/// </summary>
		int GetUid();
		/// <summary>
		/// Return joystick id (for this platform...)
		/// </summary>
		int Id{get;}
		/// <summary>
		/// Return the joystick name
		/// </summary>
		string Name{get;}
		/// <summary>
		/// Create a new KeyCode bridge
		/// </summary>
		void RefreshKeyBridge(List<KeyType> keyList);
	}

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

	/// <summary>
	/// associer un ou plusieurs contrôlleur à une instance de ActionPlayer
	/// ou utiliser les délégués Axe, onxx :)
	/// </summary>
	/// <typeparam name="ActionType"></typeparam>
	public interface IAction<ActionType> where ActionType : struct, System.IComparable, System.IFormattable
	{
		///<summary>Do the action</summary>
		void DoIt();
		///<summary>Stop execution or restore to reset state</summary>
		void StopIt();
	}

}
