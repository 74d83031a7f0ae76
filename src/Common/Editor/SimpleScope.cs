/*
 * Opens two nested vertical groups, an outer one in the Container style with the caller's options
 * and an inner one in the Content style. CloseScope ends both, in reverse order.
 */
using UnityEditor;
using UnityEngine;

using static UnityEditor.EditorGUILayout;

namespace EVLETEC.Wonderland
{
	public class SimpleScope : GUI.Scope
	{
		public SimpleScope(params GUILayoutOption[] options)
		{
			GUILayout.BeginVertical(Style.Container, options);
			GUILayoutOption expandHeight = GUILayout.ExpandHeight(true);
			bool expandsHeight = false;
			foreach (GUILayoutOption option in options)
			{
				// The inner group stretches vertically only if the caller passed
				// ExpandHeight(true), checked through the Style helper.
				if (Style.GUILayoutOptionEquals(option, expandHeight))
				{
					expandsHeight = true;
					break;
				}
			}
			if (expandsHeight)
			{
				GUILayout.BeginVertical(Style.Content, GUILayout.ExpandHeight(true));
			}
			else
			{
				GUILayout.BeginVertical(Style.Content);
			}
		}
		
		protected override void CloseScope()
		{
			GUILayout.EndVertical();
			GUILayout.EndVertical();
		}
	}
}
