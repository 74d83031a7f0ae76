/*
 * Shows every component of each selected GameObject in an editor window, marks missing scripts and
 * components hidden from the Inspector, and lets them be removed. A menu command also strips
 * missing scripts from every root object of the active scene. OnGUI wraps all sections in one
 * scroll view. It calls DrawSection per selected object, which sends null components to
 * DrawMissing and the rest to DrawComponent. Update repaints periodically so the list follows
 * changes without user input.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
	public class DebugInspectorWindow : EditorWindow
	{
		Vector2 _scrollPosition = Vector2.zero;

		/// <summary>
		/// Counts Update calls since the last repaint; it is a float but only ever holds whole
		/// numbers.
		/// </summary>
		float _frameCount = 0f;

		[MenuItem("Wonderland/Missings/Clean up the active scene")]
		public static void CleanUp()
		{
			Scene activeScene = SceneManager.GetActiveScene();

			// An invalid scene is skipped silently, with no log message.
			if (activeScene.IsValid())
			{
				foreach (GameObject root in activeScene.GetRootGameObjects())
				{
					AssetsUtility.RemoveAllMissingsRecursive(root);
				}
				Debug.Log("All Missings removed.");
			}
		}

		[MenuItem("Wonderland/Missings/DebugInspectorWindow")]
		public static void ShowWindow()
		{
			// GetWindow reuses an already open instance instead of creating a second one.
			EditorWindow window = EditorWindow.GetWindow(typeof(DebugInspectorWindow));
			window.minSize = new Vector2(200f, 200f);
		}

		public void Awake()
		{
			titleContent = new GUIContent("DebugInspector");
		}

		public void OnGUI()
		{
			using (EditorGUILayout.ScrollViewScope scope = new EditorGUILayout.ScrollViewScope(_scrollPosition))
			{
				bool first = true;
				foreach (GameObject go in UnityEditor.Selection.gameObjects)
				{
					DrawSection(go, first);
					first = false;
				}
				_scrollPosition = scope.scrollPosition;
			}
		}

		void DrawSection(GameObject go, bool first = false)
		{
			GUI.Scope scope = null;
			// Only the first section gets the full-background body scope, which also receives the
			// scroll position; every later section uses the secondary scope.
			if (first) scope = new WonderlandBodyScope("Wonderland_bgfull", true, _scrollPosition);
			else       scope = new WonderlandSecondaryBodyScope();

			EditorGUILayout.LabelField(go.name, EditorStyles.centeredGreyMiniLabel);
			Component[] comps = go.GetComponents<Component>();

			// i is the position in the GetComponents array, counting missing entries too, and is
			// what DrawMissing passes as the id.
			int i = 0;
			foreach (Component comp in comps)
			{
				// A component whose script cannot be loaded comes back from GetComponents as a
				// null entry.
				if (comp == null)
				{
					DrawMissing(comp, go, id: i);
				}
				else
				{
					DrawComponent(comp);
				}
				i++;
			}
			EditorGUILayout.Space();
			scope.Dispose();
		}

		void DrawComponent(Component comp)
		{
			string label = comp.GetType().Name;

			if (comp.hideFlags.HasFlag(HideFlags.HideInInspector))
			{
				using (new GUILayout.HorizontalScope())
				{
					GUI.color = Color.blue;
					GUILayout.Label(new GUIContent(label, "Hide In Inspector"), EditorStyles.whiteBoldLabel);
					GUI.color = Color.white;
					GUILayout.FlexibleSpace();
					if (GUILayout.Button(new GUIContent("HideFlags"), "OL Minus"))
					{
						// Clearing every flag makes the component show in the Inspector again.
						comp.hideFlags = HideFlags.None;
					}

					if (GUILayout.Button("Remove"))
					{
						// Undo.DestroyObjectImmediate records the removal so it can be undone.
						Undo.DestroyObjectImmediate(comp);
					}
				}
			}
			else
			{
				EditorGUILayout.LabelField(label, EditorStyles.boldLabel);
			}
		}

		void DrawMissing(UnityEngine.Object obj, GameObject go, int id)
		{
			using (new GUILayout.HorizontalScope())
			{
				GUI.color = Color.red;
				GUILayout.Label(new GUIContent("Missing", "Script not found"), EditorStyles.whiteBoldLabel);
				GUI.color = Color.white;
				GUILayout.FlexibleSpace();
				if (GUILayout.Button("Remove"))
				{
					AssetsUtility.RemoveComponentById(go, id);
				}
			}
		}

		private void Update()
		{
			_frameCount++;

			// Fires on the 31st call: the counter goes 0 to 31, exceeds 30, resets and repaints,
			// then starts again.
			if (_frameCount > 30)
			{
				_frameCount = 0;
				Repaint();
			}
		}
	}
}
