/*
 * Shows a dropdown window for picking a Type by search and reports the choice through a callback.
 * Each static Show method creates an instance and fills _allTypes with a parallel lowercased name
 * array. The types come from assemblies not matching the filters, from assemblies matching them,
 * from types whose full names equal the list, or from ReflectionHelpers.GetAllTypes. OnGUI draws a
 * search field. A non-empty search lists the _allTypes indices found by RebuildSearch, and an
 * empty one lists a Null row plus _defaultTypes. Hovering, clicking, the arrow keys and Enter move
 * or confirm the selection, and confirming invokes the callback and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using static UnityEditor.EditorGUI;

namespace EVLETEC.Wonderland {
	public class TypeLibraryPopup : EditorWindow {

		/// <summary>
		/// True until the end of the first OnGUI pass, so the search field is focused once on
		/// opening.
		/// </summary>
		bool         _firstOpen = true;
		/// <summary>
		/// In the default list 0 is the Null row and n is _defaultTypes[n - 1]; in the search list
		/// it indexes _searchResults.
		/// </summary>
		int          _selectedItem;
		Vector2      _searchScroll;
		string       _searchString;
		/// <summary>
		/// Holds indices into _allTypes and _allTypeNamesLower, not the types themselves.
		/// </summary>
		List<int>    _searchResults = new List<int>();
		Action<Type> _selectCallback;

		Type[] _defaultTypes;
		Type[] _allTypes;
		/// <summary>
		/// Same order and length as _allTypes, so an index into one matches the other.
		/// </summary>
		string[] _allTypeNamesLower; // to speed up `Contains` operations

		internal static void ShowIgnore(Rect pos, List<string> assemblyNamesFilter, Action<Type> selectCallback) {
			var popup = ScriptableObject.CreateInstance<TypeLibraryPopup>();
			popup.InitIgnore(pos, assemblyNamesFilter, selectCallback);
		}

		void InitIgnore(Rect pos, List<string> assemblyNamesFilter, Action<Type> createCallback) {
			wantsMouseMove = true;
			_selectCallback = createCallback;

			// Filters match as case-insensitive substrings of the assembly full name; an assembly
			// is kept only when no filter matches it.
			var filters = assemblyNamesFilter.Select(f => f.ToLower()).ToList();
			_allTypes = AppDomain.CurrentDomain
					.GetAssemblies()
					.Where(a => filters.FirstOrDefault(f => a.FullName.ToLower().Contains(f)) == null)
					.SelectMany(a => a.GetTypes())
					.ToArray();
			_allTypeNamesLower = _allTypes.Select(t => t.FullName.ToLower()).ToArray();

			// A fixed list of twelve common types, offered even if their assemblies were filtered
			// out of _allTypes.
			_defaultTypes = new[] { typeof(int), typeof(float), typeof(bool), typeof(string), typeof(Vector2), typeof(Vector3), typeof(Quaternion), typeof(object), typeof(UnityEngine.Object), typeof(Component), typeof(Transform), typeof(GameObject) };

			// The anchor rect has zero size at pos.position, and the window takes pos.size.
			ShowAsDropDown(new Rect(pos.position, Vector2.zero), pos.size);
			Focus();
		}

		internal static void ShowAssemblies(Rect pos, List<string> assemblyNamesFilter, Action<Type> selectCallback) {
			var popup = ScriptableObject.CreateInstance<TypeLibraryPopup>();
			popup.InitAssemblies(pos, assemblyNamesFilter, selectCallback);
		}

		void InitAssemblies(Rect pos, List<string> assemblyNamesFilter, Action<Type> createCallback) {
			wantsMouseMove = true;
			_selectCallback = createCallback;

			var filters = assemblyNamesFilter.Select(f => f.ToLower()).ToList();
			// The reverse of the ignore mode: an assembly is kept when at least one filter matches
			// it.
			_allTypes = AppDomain.CurrentDomain
					.GetAssemblies()
					.Where(a => filters.FirstOrDefault(f => a.FullName.ToLower().Contains(f)) != null)
					.SelectMany(a => a.GetTypes())
					.ToArray();
			_allTypeNamesLower = _allTypes.Select(t => t.FullName.ToLower()).ToArray();

			_defaultTypes = new[] { typeof(int), typeof(float), typeof(bool), typeof(string), typeof(Vector2), typeof(Vector3), typeof(Quaternion), typeof(object), typeof(UnityEngine.Object), typeof(Component), typeof(Transform), typeof(GameObject) };

			ShowAsDropDown(new Rect(pos.position, Vector2.zero), pos.size);
			Focus();
		}

		internal static void ShowTypes(Rect pos, List<string> typeNamesFilter, Action<Type> selectCallback) {
			var popup = ScriptableObject.CreateInstance<TypeLibraryPopup>();
			popup.InitTypes(pos, typeNamesFilter, selectCallback);
		}

		void InitTypes(Rect pos, List<string> typeNamesFilter, Action<Type> createCallback) {
			wantsMouseMove = true;
			_selectCallback = createCallback;

			var filters = typeNamesFilter.Select(f => f.ToLower()).ToList();

			var tmpAllTypes = new List<Type>();
			var tmpAllTypeNamesLower = new List<string>();
			foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())) {
				// Exact comparison of lowercased full names, not a substring test; a name found in
				// several assemblies is added once per assembly.
				if (filters.Contains(type.FullName.ToLower())) {
					tmpAllTypes.Add(type);
					tmpAllTypeNamesLower.Add(type.FullName.ToLower());
				}
			}

			_allTypes = tmpAllTypes.ToArray();
			_allTypeNamesLower = tmpAllTypeNamesLower.ToArray();

			// The first twelve matches in assembly order become the default list, or fewer if
			// fewer were found.
			_defaultTypes = _allTypes.Take(12).ToArray();

			ShowAsDropDown(new Rect(pos.position, Vector2.zero), pos.size);
			Focus();
		}

		internal static void ShowInheritance(Rect pos, Type parent, Action<Type> selectCallback) {
			var popup = ScriptableObject.CreateInstance<TypeLibraryPopup>();
			popup.InitInheritance(pos, parent, selectCallback);
		}

		void InitInheritance(Rect pos, Type parent, Action<Type> createCallback) {
			wantsMouseMove = true;
			_selectCallback = createCallback;


			var tmpAllTypes = new List<Type>();
			var tmpAllTypeNamesLower = new List<string>();

			foreach (var type in ReflectionHelpers.GetAllTypes(parent)) {
				tmpAllTypes.Add(type);
				tmpAllTypeNamesLower.Add(type.FullName.ToLower());
			}
			_allTypes = tmpAllTypes.ToArray();
			_allTypeNamesLower = tmpAllTypeNamesLower.ToArray();

			// Same rule as the type-name mode: up to twelve types in the order GetAllTypes yields
			// them.
			_defaultTypes = _allTypes.Take(12).ToArray();

			ShowAsDropDown(new Rect(pos.position, Vector2.zero), pos.size);
			Focus();
		}


		void OnGUI() {
			GUI.Label(new Rect(0, 0, position.width, position.height), GUIContent.none, "grey_border");
			// Runs before the search field is drawn; ev.Use marks handled keys as used so the
			// field does not also react to arrows or Enter.
			HandleKeyboard();

			GUILayout.Space(7);
			var searchRect = GUILayoutUtility.GetRect(10, 20);
			searchRect.x += 8;
			searchRect.width -= 16;

			GUI.SetNextControlName("SearchNode");
			EditorGUI.BeginChangeCheck();
			// EditorGUI.SearchField is non-public, so it is looked up and invoked by reflection
			// each pass.
			_searchString = typeof(EditorGUI).GetMethod("SearchField", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { searchRect, _searchString }) as string;
			if (EditorGUI.EndChangeCheck()) {
				// Any edit resets the selection to the top; results are rebuilt only for non-empty
				// text, and an empty search shows the default list instead.
				_selectedItem = 0;
				if (!string.IsNullOrEmpty(_searchString)) {
					RebuildSearch();
				}
			}

			// Grab the focus on tiny nodes
			if (_firstOpen) {
				EditorGUI.FocusTextInControl("SearchNode");
			}

			if (!string.IsNullOrEmpty(_searchString)) {
				SearchListGUI();
			} else {
				DefaultListGUI();
			}
			_firstOpen = false;
		}

		void HandleKeyboard() {
			var ev = Event.current;
			if (ev.type != EventType.KeyDown)
				return;

			// Escape closes without invoking the callback.
			if (ev.keyCode == KeyCode.Escape) {
				Close();
				ev.Use();
			}

			// Down
			if (ev.keyCode == KeyCode.DownArrow) {
				if (!string.IsNullOrEmpty(_searchString)) {
					_selectedItem = Mathf.Clamp(_selectedItem + 1, 0, _searchResults.Count - 1);
				} else {
					// The upper bound is Length rather than Length - 1 because row 0 is the Null
					// entry; with twelve defaults the range is 0 to 12.
					_selectedItem = Mathf.Clamp(_selectedItem + 1, 0, _defaultTypes.Length);
				}
				ev.Use();
			}

			// Up
			if (ev.keyCode == KeyCode.UpArrow) {
				if (!string.IsNullOrEmpty(_searchString)) {
					_selectedItem = Mathf.Clamp(_selectedItem - 1, 0, _searchResults.Count - 1);
				} else {
					_selectedItem = Mathf.Clamp(_selectedItem - 1, 0, _defaultTypes.Length);
				}
				ev.Use();
			}

			//Close
			if (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter) {
				if (!string.IsNullOrEmpty(_searchString)) {
					// Enter with no search results closes the popup without calling back.
					if (_searchResults.Count > 0) _selectCallback?.Invoke(_allTypes[_searchResults[_selectedItem]]);
				} else {
					// Row 0 yields null; row n yields _defaultTypes[n - 1].
					_selectCallback?.Invoke(_selectedItem > 0 ? _defaultTypes[_selectedItem - 1] : null);
				}
				Close();
				ev.Use();
			}

		}

		void SearchListGUI() {
			// The area starts 30 pixels down, below the search field, and is inset 1 pixel inside
			// the border.
			using (var area = new GUILayout.AreaScope(new Rect(1, 30, position.width - 2, position.height - 30))) {
				GUILayout.Box("Search", Styles.header, GUILayout.Height(25), GUILayout.ExpandWidth(true));
				using (var scroll = new GUILayout.ScrollViewScope(_searchScroll)) {
					// search results hovering
					var ev = Event.current;
					_searchScroll = scroll.scrollPosition;
					// Every row reserves its rect in both the layout and repaint passes, so the
					// layout stays consistent.
					for (int i = 0; i < _searchResults.Count; i++) {
						var text = _allTypes[_searchResults[i]].FullName;
						var guiContent = new GUIContent(text);
						var rect = GUILayoutUtility.GetRect(guiContent, Styles.componentButton, GUILayout.ExpandWidth(true));

						var selected = _selectedItem == i;
						// Drawing happens only on Repaint; the on and focused flags highlight the
						// selected row.
						if (ev.type == EventType.Repaint) {
							Styles.componentButton.Draw(rect, guiContent, false, false, selected, selected);
						}

						// MouseMove events arrive because each Init sets wantsMouseMove; hovering
						// moves the selection and a click picks the row.
						if ((ev.type == EventType.MouseDown || ev.type == EventType.MouseMove) && rect.Contains(ev.mousePosition)) {
							_selectedItem = i;
							Repaint();

							if (ev.type == EventType.MouseDown) {
								_selectCallback?.Invoke(_allTypes[_searchResults[i]]);
								Close();
								ev.Use();
							}
						}
					}
				}
			}
		}

		void DefaultListGUI() {
			using (var area = new GUILayout.AreaScope(new Rect(1, 30, position.width - 2, position.height - 30))) {
				GUILayout.Box("Default Types", Styles.header, GUILayout.Height(25), GUILayout.ExpandWidth(true));
				// Keeps the type thumbnails at 16 by 16 pixels inside the rows.
				EditorGUIUtility.SetIconSize(new Vector2(16, 16));
				using (var scroll = new GUILayout.ScrollViewScope(_searchScroll)) {
					// search results hovering
					var ev = Event.current;
					_searchScroll = scroll.scrollPosition;
					// Row 0 is the Null choice, so the default types start at row index 1.
					ListGUIDrawLine(null, 0, ev);
					for (int i = 0; i < _defaultTypes.Length; i++) {
						ListGUIDrawLine(_defaultTypes[i], i + 1, ev);
					}
				}
			}
		}

		void ListGUIDrawLine(Type type, int i, Event ev) {
			// UnityEngine.Object and System.Object share the short name Object, so both get their
			// full names as titles.
			var title = type != null ? type.Name : "Null";
			if (typeof(UnityEngine.Object) == type) {
				title = "UnityEngine.Object";
			} else if (typeof(System.Object) == type) {
				title = "System.Object";
			}


			var guiContent = new GUIContent(title, AssetPreview.GetMiniTypeThumbnail(type));
			var rect = GUILayoutUtility.GetRect(16, 20, GUILayout.ExpandWidth(true));
			var selected = _selectedItem == i;
			if (ev.type == EventType.Repaint) {
				// Rows with a thumbnail use the style without left padding; the others keep 15
				// pixels of padding.
				var s = (guiContent.image == null) ? Styles.componentButton : Styles.componentButtonWithIcon;
				s.Draw(rect, guiContent, false, false, selected, selected);
			}

			if ((ev.type == EventType.MouseDown || ev.type == EventType.MouseMove) && rect.Contains(ev.mousePosition)) {
				_selectedItem = i;
				Repaint();

				if (ev.type == EventType.MouseDown) {
					_selectCallback?.Invoke(type);
					Close();
					ev.Use();
				}
			}
		}

		void RebuildSearch() {
			var s = _searchString.ToLower();
			// Capacity also sets the cap below: the loop stops when Count reaches Capacity, so
			// typing a single "a" keeps only the first 50 matches in _allTypes order.
			var res = new List<int>(50); // initial capacity 50 to avoid resizes. 

			for (int i = 0; i < _allTypeNamesLower.Length; i++) {
				if (_allTypeNamesLower[i].Contains(s)) {
					res.Add(i);
					// performance hack: If we have many results already there
					// probably is no need to get all of them. Cap it, because
					// otherwise typing in the first letter could block for too long
					if (res.Capacity == res.Count)
						break;
				}
			}
			// The list is replaced as a whole rather than edited in place.
			_searchResults = res;
		}

		/// <summary>
		/// The styles are built on first access to this class, from built-in editor skin style
		/// names.
		/// </summary>
		static class Styles {
			public static readonly GUIStyle header = new GUIStyle("IN BigTitle");
			public static readonly GUIStyle componentButton = new GUIStyle("PR Label");
			public static readonly GUIStyle componentButtonWithIcon;
			public static readonly GUIStyle background = new GUIStyle("grey_border");
			public static readonly GUIStyle previewHeader = new GUIStyle(EditorStyles.label);
			public static readonly GUIStyle previewText = new GUIStyle(EditorStyles.wordWrappedLabel);
			public static readonly GUIStyle rightArrow = new GUIStyle("AC RightArrow");
			public static readonly GUIStyle leftArrow = new GUIStyle("AC LeftArrow");
			public static readonly GUIStyle groupButton;


			static Styles() {
				header.font = EditorStyles.boldLabel.font;
				header.margin = new RectOffset();

				componentButton.alignment = TextAnchor.MiddleLeft;
				componentButton.padding.left = 15;
				componentButton.imagePosition = ImagePosition.ImageLeft;
				componentButton.margin = new RectOffset();

				// The copy is taken before fixedHeight is set, so only componentButton gets the
				// fixed height of 20.
				componentButtonWithIcon = new GUIStyle(componentButton);
				componentButtonWithIcon.padding.left = 0;

				componentButton.fixedHeight = 20;

				groupButton = new GUIStyle(componentButton);
				groupButton.padding.left += 17;

				previewText.padding.left += 3;
				previewText.padding.right += 3;

				previewHeader.padding.left += 1;
				previewHeader.padding.right += 3;
				previewHeader.padding.top += 3;
				previewHeader.padding.bottom += 2;
			}
		}
	}
}
