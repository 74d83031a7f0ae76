/*
 * Defines one tab page the editor window lists, draws, opens and resets.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public interface INetWindowContent
	{
		string Icon { get; }
		string Title { get; }
		bool IsActive { get; }
		Texture2D MinIcon { get; }
		void Draw();

		void Open();
		void Reset();
	}
}
