/*
 * Inspector for ColorMatrix, built on a managed-behaviour base editor that lists attached plugins
 * and color-matrix elements in two titled sections, each drawn by a nested editor class chosen by
 * type. When editor scripts load, it sets the component's gizmo icon and, on the first editor tick
 * after asset updating has finished, loads the shader replacement list asset named in the
 * configuration window. Draw refreshes the plugin list and shows the inheritance status. It then
 * offers add buttons for plugin types found by reflection that are either absent or allow
 * multiples; this list is cached until a plugin is added or removed or the section is closed.
 * Finally it renumbers the elements' Index values contiguously in their current order and calls
 * EditorUpdate.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using UnityEditor;


namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Class that implement user interface for Color Matrix Fx.
    /// </summary>
    [CustomEditor(typeof(ColorMatrix))]
    public class ColorMatrixEditor : WonderlandManagerEditor
    {
        /// <summary>
        /// Runs when editor scripts load; the real work waits for an update tick so assets are
        /// available.
        /// </summary>
        [InitializeOnLoadMethod]
        static void InitStartup()
        {
            GizmosUtility.SetIcon<ColorMatrix>("ColorMatrix_icon_component");

            EditorApplication.update += Init;
        }

        private static void Init()
        {
            // While assets are updating it returns but stays subscribed, so it retries on the next
            // tick.
            if (EditorApplication.isUpdating)
                return;

            // Unsubscribes first so the load happens only once per script reload.
            EditorApplication.update -= Init;

            UpdateShaderReplacementList();
        }


        // Static methods

        protected static void UpdateShaderReplacementList()
        {
            // The configured name is made relative to Assets with .asset appended: the default
            // Wonderland/ColorMatrix/ShaderReplaceList becomes
            // Assets/Wonderland/ColorMatrix/ShaderReplaceList.asset.
            string path = Path.Combine("Assets", ConfigurationWindow.GetString("ColorMatrix", "ShaderReplacement", "") + ".asset");
            ShaderReplaceList asset = AssetDatabase.LoadAssetAtPath(path, typeof(ShaderReplaceList)) as ShaderReplaceList;
            // If the asset is missing or of another type, the current static list is left
            // unchanged.
            if (asset != null)
            {
                ColorMatrix.ShaderReplaceList = asset;
            }
        }


        // Editor

        /// <summary>
        /// Color matrix editor.
        /// </summary>
        private class CMManagedBehaviourEditor : ManagedBehaviourEditor
        {
            // Fields

            private bool _rename = false;
            /// <summary>
            /// Edit buffer for the rename field; it is written to the element only when Apply is
            /// pressed.
            /// </summary>
            private string _tmpName = "";


            // Methods

            protected override void UpdateMenu()
            {
                // The Rename entry is offered only outside rename mode; choosing it seeds the
                // buffer with the current name and opens the fade group so the field is visible.
                if (!_rename)
                    _menu.AddItem(new GUIContent("Rename"), false, () => { _tmpName = (_component as ColorMatrixElement).NameInInspector; _rename = true; if (!_fgc.Opened) { _fgc.Opened = true; } });
            }

            protected override void Update()
            {
            }

            protected override void Draw()
            {
                // Rename
                if (_rename)
                {
                    using (new EditorGUILayout.HorizontalScope())
                    {
                        _tmpName = EditorGUILayout.TextField("Rename", _tmpName);
                        if (GUILayout.Button("Apply"))
                        {
                            (_component as ColorMatrixElement).NameInInspector = _tmpName;
                            // Leaving rename mode hides the field on the next draw.
                            _rename = false;
                            // Drops keyboard focus from the text field after the name is applied.
                            GUI.FocusControl("");
                            _component.EditorSetDirty();
                        }
                    }
                }

                // Show local editor's properties
                base.DrawDefaultContent();
            }
        }

        /// <summary>
        /// Plugin editor.
        /// </summary>
        private class PluginManagedBehaviourEditor : ManagedBehaviourEditor
        {
            // Methods

            protected override void UpdateMenu()
            {
            }

            protected override void Update()
            {
            }

            protected override void Draw()
            {
                // Plugin properties are indented one level, and the indent is restored right
                // after. Plugins with their own custom editor get null instead of the list that
                // hides the script and parent-matrix fields.
                ++EditorGUI.indentLevel;

                // Show local editor's properties
                base.DrawDefaultContent((_component as ColorMatrixPlugin).ActiveCustomEditor() ? null : new string[] { "m_Script", "ColorMatrix", "ParentColorMatrix"});

                --EditorGUI.indentLevel;

                // Show help
                string desc = (_component as ColorMatrixPlugin).EditorDescription;
                // The help box appears only when the plugin supplies a non-empty description.
                if (desc.Length > 0)
                {
                    EditorGUILayout.HelpBox(desc, MessageType.Info);
                }
            }
        }


        // Protected

        protected override Type[] ManagedTypes
        {
            get
            {
                // Order matters: each type pairs by position with the title list below, so plugins
                // are titled "Plugins" and elements "Color Matrices".
                return new Type[] { typeof(ColorMatrixPlugin), typeof(ColorMatrixElement) };
            }
        }

        protected override string[] TitlesInInspector
        {
            get
            {
                // Titles match ManagedTypes by index.
                return new string[] { "Plugins", "Color Matrices" };
            }
        }

        protected new ColorMatrix Target 
        {
            get
            {
                return target as ColorMatrix;
            }
        }

        protected List<ColorMatrixPlugin> Plugins
        {
            get
            {
                // Builds a new list from the components on every access.
                return Target.GetComponents<ColorMatrixPlugin>().ToList();
            }
        }

        protected override ManagedBehaviourEditor CreateManagedBehaviourEditor(Type managedType)
        {
            // Plugin types get the plugin editor; every other managed type, here the matrix
            // elements, gets the rename-capable editor.
            if (managedType == typeof(ColorMatrixPlugin))
            {
                return new PluginManagedBehaviourEditor();
            }
            
            return new CMManagedBehaviourEditor();
        }

        protected override bool CreateAddButton(Type managedType)
        {
            // Plugins cannot be added from the inspector.
            if (managedType == typeof(ColorMatrixPlugin))
            {
                // Plugins are added through the plugin section's own per-type buttons instead of
                // the generic add button.
                return false;
            }

            return true;
        }

        
        // Private

        private List<Type> _pluginListCache = new List<Type>();


        // MonoBehaviour

        private void Awake()
        {
            // Loads the list on demand when the inspector opens before the deferred Init has
            // assigned it.
            if (ColorMatrix.ShaderReplaceList == null)
            {
                UpdateShaderReplacementList();
            }

            // The target is initialized first, then each child ColorMatrix; the target is skipped
            // in the child loop so it is not initialized twice.
            Target.Awake();
            // Configure the inherited parameters
            ColorMatrix[] matrices = Target.GetComponentsInChildren<ColorMatrix>();
            foreach (ColorMatrix cm in matrices)
            {
                if (cm != Target)
                {
                    cm.Awake();
                }
            }
        }


        // Editor

        private void OnEnable()
        {
            // The fade group's Visible state decides whether the plugin add list is built and
            // drawn.
            _fgcPlugins = new FadeGroupContainer(this, "Plugins");
        }


        private FadeGroupContainer _fgcPlugins;


        // Editor implementation

        protected override void OnRemoved(List<Component> components)
        {
            // Reinitialize the plugin list cache
            _pluginListCache.Clear();
        }

        protected override void Draw()
        {
            // The plugin list is refreshed before anything is drawn. When no parent matrix to
            // inherit from is found, the InheritRatio field is hidden.
            Target.RefreshPluginList();

            // Matrix - Initialize parent color matrix
            var inheritMatrix = Target.FindInheritColorMatrix();
            // Matrix - Configure property visibility
            base.DrawDefaultContent(inheritMatrix == null ? new string[] { "m_Script", "InheritRatio" } : null);

            // Setup inheritance
            using (new EditorGUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                // A found parent shows as a green label that selects the parent's GameObject; with
                // no parent and an inheritance mode other than Never, a red warning appears
                // instead. The color is reset to white after each.
                if (inheritMatrix != null)
                {
                    GUI.color = new Color(0.2f, 0.8f, 0.2f);
                    if (GUILayout.Button("Inherited from " + inheritMatrix.name, EditorStyles.whiteLabel))
                    {
                        Selection.activeGameObject = inheritMatrix.gameObject;
                    }
                    GUI.color = Color.white;
                }
                else if (Target.Inherit != ColorMatrix.EInherit.Never)
                {
                    GUI.color = Color.red;
                    GUILayout.Label("No parent to inherit", EditorStyles.whiteLabel);
                    GUI.color = Color.white;
                }
            }
            GUILayout.Space(7);

            // Plugins - Initialize plugin selection list
            using (new FadeGroupScope(_fgcPlugins, false))
            {
                // The candidate list is built only while the section is open and is cleared when
                // it closes, so reopening rescans the types.
                if (_fgcPlugins.Visible)
                {
                    // Init plugin list
                    if (_pluginListCache.Count <= 0)
                    {
                        // Scans every loaded type once per cache rebuild, not once per draw.
                        List<Type> types = ReflectionHelpers.GetAllTypes();

                        // Foreach type block
                        foreach (var elt in types)
                        {
                            // A plugin subclass is offered when the object lacks it, or when the
                            // existing instance reports Multiple() as true.
                            if (elt.IsSubclassOf(typeof(ColorMatrixPlugin)) && ((Target.GetComponent(elt) == null) || (Target.GetComponent(elt) as ColorMatrixPlugin).Multiple()))
                            {
                                _pluginListCache.Add(elt);
                            }
                        }
                    }

                    // Plugin selection
                    foreach (var elt in _pluginListCache)
                    {
                        // Remove class prefix/suffix
                        string name = elt.Name.Replace("ColorMatrix", "").Replace("Plugin", "");

                        // The label drops "ColorMatrix" and "Plugin" from the type name:
                        // ColorMatrixThemePlugin becomes "Theme".
                        if (GUILayout.Button(" Add " + name, "OL Plus"))
                        {
                            // The new plugin is hidden from the hierarchy and inspector, since it
                            // is shown through the managed list. Its Index is set to one above the
                            // highest Index among the object's plugins.
                            Component component = Target.gameObject.AddComponent(elt);
                            component.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                            (component as ColorMatrixPlugin).Index = Target.GetComponents<ColorMatrixPlugin>().Max((e) => e.Index) + 1;
                            // Clearing the cache rechecks the added type's eligibility, and the
                            // break is needed because the list being enumerated was just cleared.
                            _pluginListCache.Clear();
                            Target.EditorSetDirty();
                            break;
                        }
                    }

                    // Warning - No more plugin available
                    if (_pluginListCache.Count == 0)
                    {
                        // Shown when no plugin type is left to add.
                        EditorGUILayout.LabelField("All plugins are enabled");
                    }
                }
                else
                {
                    _pluginListCache.Clear();
                }
            }

            // Internal - Order by index
            var elements = Target.GetComponents<ColorMatrixElement>().OrderBy((cme) => cme.Index);
            // Renumbers elements contiguously while keeping their order: Index values 3, 7 and 9
            // become 0, 1 and 2.
            int index = 0;
            foreach (var elt in elements)
            {
                elt.Index = index++;
            }

            // Called after renumbering so the update sees the final element order.
            Target.EditorUpdate();
        }
    }
}
