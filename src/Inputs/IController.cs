using System.Collections.Generic;
using UnityEngine;
using System;

namespace EVLETEC.Wonderland
{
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

}
