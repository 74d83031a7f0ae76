using System.Collections.Generic;
using UnityEngine;
using System;

namespace EVLETEC.Wonderland
{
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
