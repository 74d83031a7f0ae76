/*
 * Base inspector for a component that owns sibling components of the types in ManagedTypes. It
 * hides those components and draws each one as a collapsible tab inside its own inspector.
 * RefreshData keeps a map from type to component to tab editor in step with the GameObject,
 * creating each ManagedBehaviourEditor through the subclass factory. OnInspectorGUI draws the
 * owner's own fields, then each type's title, tabs and optional add button. Components
 * implementing IIndexabled can be reordered by dragging, and refreshing is paused while a drag is
 * in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVLETEC.Wonderland;
using UnityEditor;
using UnityEngine;
using Event = UnityEngine.Event;

namespace EVLETEC.Wonderland
{
    public abstract class WonderlandManagerEditor : Editor 
    {
        /// <summary>
        /// Draws one managed component as a tab with a title bar, a context menu and a fading body;
        /// subclasses supply the menu items, per-refresh work and body through UpdateMenu, Update
        /// and Draw.
        /// </summary>
        public class ManagedBehaviourEditor
        {
            protected	Component	_component	= null;

            protected	FadeGroupContainer	_fgc;

            protected	GenericMenu	_menu	= new GenericMenu();

            protected	Editor	_editor	= null;

            private Texture2D	_icon;

            protected virtual bool CreateRemoveButton()
            {
                return true;
            }

            public	virtual	bool RequiresConstantRepaint()
            {
                return false;
            }

            public void Init(Editor editor, Component component)
            {
                // The fade state is keyed by the component's hash code; the component is hidden
                // from the hierarchy and default inspector, so it is edited through this tab.
                _fgc = new FadeGroupContainer(editor, "", component.GetHashCode());
                _component = component;
                _component.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
            }

            protected virtual void UpdateMenu()
            {

            }

            protected virtual void Update()
            {
            }

            protected virtual void Draw()
            {
            }

            protected virtual void OnRemoved()
            {
            }

            /// <summary>
            /// Clearing the cached icon makes the next PreDraw rebuild it, so icon changes show up
            /// after each refresh.
            /// </summary>
            public void PreUpdate()
            {
                _icon = null;
                Update();
            }

            public void PreUpdateMenu()
            {
                // A fresh menu is built on each right click so items never pile up; the Remove
                // item comes after the subclass's items unless CreateRemoveButton returns false.
                _menu = new GenericMenu();

                UpdateMenu();

                if (CreateRemoveButton())
                {
                    _menu.AddItem(new GUIContent("Remove"), false, () =>
                    {
                        _component.EditorSetDirty();
                        // The second argument permits destroying the component even when it
                        // belongs to an asset.
                        UnityEngine.Object.DestroyImmediate(_component, true);
                        OnRemoved();
                    });
                }
            }

            public void PreDraw()
            {
                IManagedComponent managedComponent = null;

                // A component that does not implement IManagedComponent logs an error and draws
                // nothing on this pass.
                try
                {
                    managedComponent = (IManagedComponent)_component;
                }
                catch
                {
                    Debug.LogError("Component " + _component + " is not an IManagedComponent");
                    return;
                }

                // EditorIcon is preferred, with the embedded icon at IconPath as the fallback; the
                // wrapped tab icon is cached until PreUpdate clears it.
                if (_icon == null)
                {
                    var overrideIcon = managedComponent.EditorIcon;
                    if (overrideIcon == null)
                    {
                        overrideIcon = TextureUtility.GetEmbeddedIcon(managedComponent.IconPath);
                    }

                    _icon = Style.CreateTabIcon(overrideIcon);
                }

                GUIContent content = new GUIContent(" " + managedComponent.EditorTitle, _icon);

                GUILayout.Box(content, Style.TabTitle);

                Rect rect = GUILayoutUtility.GetLastRect();

                Event e = Event.current;
                // Only a mouse-down inside the title box counts: the right button opens the
                // context menu and any other button toggles the tab. Using the event keeps other
                // controls from reacting to the same click.
                if (e.type == EventType.MouseDown && rect.Contains(e.mousePosition))
                {
                    if (e.button == 1) // Right click
                    {
                        PreUpdateMenu();
                        _menu.ShowAsContext();
                    }
                    else
                    {
                        _fgc.Opened = !_fgc.Opened;
                    }

                    e.Use();
                }

                // The body is laid out only while the fade group is visible, but UpdateAfter runs
                // after the scope closes either way.
                using (new EditorGUILayout.FadeGroupScope(_fgc.Value))
                {
                    if (_fgc.Visible)
                    {
                        using (new GUILayout.VerticalScope(Style.TabContent))
                        {
                            Draw();
                        }
                    }
                }
                _fgc.UpdateAfter();
            }

            protected void DrawDefaultContent(string[] drawPropertiesExcluding = null, Action<UnityEditor.SerializedObject> ApplyModifiedProperties = null)
            {
                // The hide flags are lifted only while the cached editor draws, then set back to
                // the same pair Init applied.
                _component.hideFlags = HideFlags.None;

                if (_editor == null)
                {
                    Editor.CreateCachedEditor(this._component, null, ref _editor);
                }

                // Without exclusions the component's own inspector GUI runs. With exclusions, the
                // properties are drawn, then the optional callback edits the serialized object,
                // and only then are changes applied, so the callback's edits go in with the same
                // apply.
                if (drawPropertiesExcluding == null)
                {
                    _editor.OnInspectorGUI();
                }
                else
                {
                    _editor.serializedObject.Update();

                    DrawPropertiesExcluding(_editor.serializedObject, drawPropertiesExcluding);

                    if (ApplyModifiedProperties != null)
                        ApplyModifiedProperties(_editor.serializedObject);

                    _editor.serializedObject.ApplyModifiedProperties();
                }

                _component.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
            }
        }

        /// <summary>
        /// Type key to component key to tab editor; type keys are added in ManagedTypes order and
        /// never removed, while RefreshData adds and drops component keys.
        /// </summary>
        protected		Dictionary<Type, Dictionary<Component, ManagedBehaviourEditor>>	_managedBehaviourEditors	= new Dictionary<Type, Dictionary<Component, ManagedBehaviourEditor>>();
        /// <summary>
        /// False while a drag is in progress, which freezes both RefreshData and each tab's
        /// PreUpdate.
        /// </summary>
        protected		bool															_refreshData				= true;
        protected virtual string	BackgroundImage						=> null;
        protected virtual Type[]	ManagedTypes						{ get; }
        protected virtual string[]	TitlesInInspector					{ get; }
        protected abstract		ManagedBehaviourEditor	CreateManagedBehaviourEditor(Type managedType);
        protected abstract		bool					CreateAddButton(Type managedType);

        public override bool UseDefaultMargins()
        {
            return false;
        }

        /// <summary>
        /// True as soon as any tab editor asks for a constant repaint.
        /// </summary>
        public override bool RequiresConstantRepaint()
        {
            foreach (var dico in _managedBehaviourEditors)
            {
                foreach (var me in dico.Value)
                {
                    if (me.Value.RequiresConstantRepaint())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For each managed type, it gets that type's components on the target's GameObject sorted
        /// by Index (0 for non-IIndexabled ones), so new editors are created in index order. Keys
        /// not seen in this pass are dropped, and OnRemoved receives each type's dropped components
        /// at once. Example: the map holds A and B and the GameObject now has B and C, so C gets an
        /// editor, A is removed and OnRemoved gets [A].
        /// </summary>
        protected virtual void RefreshData()
        {
            Component component = (this.target as Component);

            foreach (var type in ManagedTypes)
            {
                if (!_managedBehaviourEditors.ContainsKey(type))
                {
                    _managedBehaviourEditors[type] = new Dictionary<Component, ManagedBehaviourEditor>();
                }

                Component[] componentArray = component.GetComponents(type).OrderBy(c => {
                    if (c is IIndexabled) {
                        return (c as IIndexabled).Index;
                    }

                    return 0;
                }).ToArray();

                var compToDelete = _managedBehaviourEditors[type].Keys.ToList();

                foreach (var comp in componentArray)
                {
                    if (!_managedBehaviourEditors[type].ContainsKey(comp))
                    {
                        _managedBehaviourEditors[type][comp] = CreateManagedBehaviourEditor(type);
                        _managedBehaviourEditors[type][comp].Init(this, comp);
                    }

                    compToDelete.Remove(comp);
                }

                if (compToDelete.Count > 0)
                {
                    foreach (var key in compToDelete)
                    {
                        _managedBehaviourEditors[type].Remove(key);
                    }

                    OnRemoved(compToDelete);
                }
            }
        }

        protected virtual void OnRemoved(List<Component> components)
        {

        }

        protected void DrawDefaultContent(string[] excluding = null)
        {
            this.serializedObject.Update();

            // A non-null exclusion list replaces the default m_Script exclusion rather than adding
            // to it.
            DrawPropertiesExcluding(this.serializedObject, excluding != null ? excluding : new string[] { "m_Script" });

            this.serializedObject.ApplyModifiedProperties();
        }

        protected virtual void Draw()
        {
            DrawDefaultContent();
        }

        /// <summary>
        /// Sorts the keys by Index, lets ReorderList move the item from one position to the other,
        /// then renumbers the whole list from 0. Example: indexes 3, 7 and 9 end up as 0, 1 and 2
        /// in the new order, so gaps close after any drop.
        /// </summary>
        protected virtual void DropComponent(Dictionary<Component, ManagedBehaviourEditor> data, int from, int to)
        {
            if (from == to)	return;

            // From / To change

            List<IIndexabled> components = data.Keys.Select(component => component as IIndexabled).OrderBy(indexabled => indexabled.Index).ToList();

            components = ReorderableRectsScope.ReorderList(components, from, to);

            var i = 0;
            foreach (var component in components)
            {
                component.Index = i++;
            }

            ((Component)this.target).EditorSetDirty();
        }

        public override void OnInspectorGUI()
        {
            // Skipped during a drag so that the set of tabs stays fixed while an item is moved.
            if (_refreshData)	RefreshData();

            using (new WonderlandBodyScope(BackgroundImage))	
			{
                using (new SimpleScope())
                {
                    Draw();
                }

                EditorGUILayout.Space();

                int i = 0;

                // Draw each managed types
                foreach (var editorPair in _managedBehaviourEditors)
                {
                    // i counts the types in the map's enumeration order and selects the matching
                    // TitlesInInspector entry; a title appears only when the type has components
                    // or an add button.
                    if (editorPair.Value.Count > 0 || CreateAddButton(editorPair.Key))
                        EditorGUILayout.LabelField(TitlesInInspector[i], EditorStyles.centeredGreyMiniLabel);

                    // Dragging is offered only with two or more components whose first key
                    // implements IIndexabled; the tabs are then sorted by Index so drawn positions
                    // match the order DropComponent sorts.
                    bool reorderable = editorPair.Value.Count > 1 && editorPair.Value.First().Key is IIndexabled;
                    using (var reorder = new ReorderableRectsScope(Style.Colors.Gold, reorderable ? ReorderableRectsScope.EStyle.Drag : ReorderableRectsScope.EStyle.Default))
                    {
                        // Listening to dragging action
                        reorder.OnDrop =		(from, to)	=> DropComponent(editorPair.Value, from, to);
                        reorder.OnDragBegin =	()			=> _refreshData = false;
                        reorder.OnDragEnd =		()			=> _refreshData = true;

                        var editors = editorPair.Value.ToList();

                        if (reorderable) {
                            editors = editors.OrderBy((comp)=> (comp.Key as IIndexabled).Index).ToList();
                        }

                        // Draw the items
                        foreach (var component in editors)
                        {
                            using (new GUILayout.HorizontalScope())
                            {
                                using (new GUILayout.VerticalScope(Style.TabContainer))
                                {
                                    if (_refreshData)
                                        component.Value.PreUpdate();

                                    component.Value.PreDraw();
                                }

                                // Each tab is pushed to the reorder scope right after it is drawn,
                                // in drawing order.
                                reorder.PushItem();

                                GUILayout.Space(12);    // Small space for the reorder widget, avoid looking at the shadow border
                            }

                            EditorGUILayout.Space();
                        }
                    }

                    if (CreateAddButton(editorPair.Key))
                    {
                        using (new GUILayout.HorizontalScope())
                        {
                            GUILayout.FlexibleSpace();

                            // The label is the type name after its last dot, so
                            // "EVLETEC.Wonderland.Foo" becomes " Foo".
                            if (Style.ButtonPlus(" " + editorPair.Key.ToString().Split('.').Last(), ""))
                            {
                                var neocomp = (target as Component).gameObject.AddComponent(editorPair.Key);

                                var indexable = (neocomp as IIndexabled);
                                // A new indexable component whose Index is -1 goes last: with
                                // existing indexes 0, 1 and 4 it gets 5, and with no components it
                                // gets 0.
                                if (indexable != null && indexable.Index == -1)
                                {
                                    if (editorPair.Value.Count > 0)
                                        indexable.Index = editorPair.Value.Keys.Max((e) => (e as IIndexabled).Index) + 1; // new index
                                    else
                                        indexable.Index = 0;
                                }

                                // Hidden at once like the others; RefreshData adds its tab on the
                                // next refreshing pass.
                                neocomp.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                            }
                        }
                    }

                    EditorGUILayout.Space();

                    i++;
                }
            }
        }
    }
}
