using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	/// <summary>
	/// Body of a Wonderland window or inspector: the background image (fixed to the window when scrolled) behind the content boxes
	/// </summary>
	public class WonderlandBodyScope : GUI.Scope
	{
		/// <summary>
		/// Shared by all scopes and keyed by image name. An entry whose texture has since been
		/// destroyed compares equal to null and is loaded again.
		/// </summary>
		static Dictionary<string, Texture2D> _backgrounds = new Dictionary<string, Texture2D>();

		public WonderlandBodyScope(string backgroundImage, bool scrolled = false, Vector2 scroll = default(Vector2))
		{
			GUILayout.BeginVertical(Style.WonderlandBody);
			if (!string.IsNullOrEmpty(backgroundImage))
			{
				Texture2D background;
				if (!_backgrounds.TryGetValue(backgroundImage, out background) || background == null)
					_backgrounds[backgroundImage] = background = TextureUtility.GetEmbeddedIcon(backgroundImage);
				// Drawn at the texture's own pixel size. When scrolled, it is moved down by
				// scroll.y so it stays still relative to the window while content scrolls.
				GUI.DrawTexture(new Rect(0f, scrolled ? scroll.y : 0f, background.width, background.height), background);
			}
			GUILayout.BeginVertical(Style.WonderlandBodyContent);
		}

		/// <summary>
		/// Closes the two verticals opened in the constructor, the content one first.
		/// </summary>
		protected override void CloseScope()
		{
			GUILayout.EndVertical();
			GUILayout.EndVertical();
		}
	}
}
