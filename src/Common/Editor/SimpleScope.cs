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
			bool flag = false;
			foreach (GUILayoutOption option in options)
			{
				if (Style.GUILayoutOptionEquals(option, expandHeight))
				{
					flag = true;
					break;
				}
			}
			if (flag)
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
