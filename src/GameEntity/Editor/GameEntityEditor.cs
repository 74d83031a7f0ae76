/*
 * Drives the Unity inspector for GameEntity components. It lists their attached stat and aspect
 * components through the managed-behaviour base editor, and adds collapsible lists of buttons that
 * attach any concrete stat or aspect type the object lacks. Static gizmo hooks forward scene-view
 * gizmo drawing to each aspect's non-public gizmo methods by reflection. Each add list is built on
 * first display from ReflectionHelpers.GetAllTypes and cached until a component is added or
 * removed, or its group is hidden. Stats get a nested editor that recomputes them and lists their
 * modifiers, while aspects use default content.
 */
#region NAMESPACES

using System;
using EVLETEC.Wonderland;
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

#endregion

namespace EVLETEC.Wonderland
{
    #region CUSTOM EDITOR
    [CustomEditor(typeof(GameEntity))]
    public class GameEntityEditor : WonderlandManagerEditor
    {
        #region GIZMOS

        /// <summary>
        /// Runs whether or not the entity is selected. The lookup asks only for non-public instance
        /// methods, and an aspect type without a match is skipped.
        /// </summary>
        [DrawGizmo(GizmoType.NonSelected | GizmoType.Selected)]
        static void OnDrawGizmos(GameEntity ge, GizmoType gizmoType)
        {
            GameEntityAspect[] aspects = ge.GetComponents<GameEntityAspect>();
            foreach (var aspect in aspects)
            {
                MethodInfo method = aspect.GetType().GetMethod("OnDrawGizmos", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                if (method != null)
                    method.Invoke(aspect, null);
            }
        }

        /// <summary>
        /// Same forwarding as above, but only while the entity is selected.
        /// </summary>
        [DrawGizmo(GizmoType.Selected)]
        static void OnDrawGizmosSelected(GameEntity ge, GizmoType gizmoType)
        {
            GameEntityAspect[] aspects = ge.GetComponents<GameEntityAspect>();
            foreach (var aspect in aspects)
            {
                MethodInfo method = aspect.GetType().GetMethod("OnDrawGizmosSelected", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                if (method != null)
                    method.Invoke(aspect, null);
            }
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Titles are listed in the same order as ManagedTypes: IStat is shown as "Stats" and
        /// GameEntityAspect as "Aspects".
        /// </summary>
        protected override Type[] ManagedTypes => new Type[] { typeof(IStat), typeof(GameEntityAspect) };

        protected override string[] TitlesInInspector => new string[] { "Stats", "Aspects" };

        protected GameEntity Element => target as GameEntity;

        /// <summary>
        /// Each access queries the components again and builds a fresh list.
        /// </summary>
        protected List<IStat> Stats => Element.GetComponents<IStat>().ToList();

        protected List<GameEntityAspect> Aspects => Element.GetComponents<GameEntityAspect>().ToList();
        #endregion

        #region METHODS

        void OnEnable()
        {
            _fgcIStat = new FadeGroupContainer(this, "Stat list", -1);
            _fgcAspect = new FadeGroupContainer(this, "Aspect list", -1);
        }

        protected override void RefreshData()
        {
            base.RefreshData();
            Element.Refresh();
        }

        /// <summary>
        /// Emptying both caches makes the next Draw rescan, so a removed type shows up again as
        /// addable.
        /// </summary>
        protected override void OnRemoved(List<Component> components)
        {
            _statListCache.Clear();
            _aspectListCache.Clear();
        }

        FadeGroupContainer _fgcIStat;
        /// <summary>
        /// Holds the stat types that can still be added. An empty list means "rebuild on next
        /// draw".
        /// </summary>
        List<System.Type> _statListCache = new List<System.Type>();

        FadeGroupContainer _fgcAspect;
        List<System.Type> _aspectListCache = new List<System.Type>();

        protected override void Draw()
        {
            DrawDefaultContent();

            using (FadeGroupScope fgs = new FadeGroupScope(_fgcIStat))
            {
                if (fgs.Visible)
                {
                    // Emptiness is the rebuild signal. If every stat type is already attached, the
                    // list stays empty and the scan repeats on each draw.
                    if (_statListCache.Count <= 0)
                    {
                        // Keeps concrete IStat implementations other than the open StatBase<> that
                        // the object does not already carry.
                        foreach (var type in ReflectionHelpers.GetAllTypes())
                            if (typeof(IStat).IsAssignableFrom(type) && type != typeof(StatBase<>) && !type.IsInterface && !type.IsAbstract)
                                if ((target as GameEntity).GetComponent(type) == null)
                                    _statListCache.Add(type);
                    }


                    foreach (var type in _statListCache)
                    {
                        // For example, Health in EVLETEC.Wonderland.Stats is shown as "Health
                        // (Default.Stats)". A type with no namespace is shown as "Health ()".
                        string typeName = type.Name + " (" + (type.Namespace ?? "").Replace(nameof(EVLETEC) + "." + nameof(Wonderland), "Default") + ")";

                        if (GUILayout.Button(" Add " + typeName, new GUIStyle("OL Plus")))
                        {
                            var comp = (target as GameEntity).gameObject.AddComponent(type);
                            // The new component is hidden from both hierarchy and inspector, so it
                            // is only reachable through this editor.
                            comp.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                            _statListCache.Clear();
                            // Marks the entity dirty so Unity saves the added component.
                            GameObjectExtensionsEditor.EditorSetDirty(target as Component);
                            // Clearing the list invalidates the running foreach, so leaving the
                            // loop here avoids an InvalidOperationException on the next iteration.
                            break;
                        }
                    }
                }
                else
                {
                    // Collapsing the group drops the cache, so reopening it rescans the types.
                    _statListCache.Clear();
                }
            }

            using (FadeGroupScope fgs = new FadeGroupScope(_fgcAspect))
            {
                if (fgs.Visible)
                {
                    if (_aspectListCache.Count <= 0)
                    {
                        // Keeps concrete GameEntityAspect subclasses that are missing from the
                        // object, excluding the base class itself.
                        foreach (var type in ReflectionHelpers.GetAllTypes())
                            if (typeof(GameEntityAspect).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(GameEntityAspect))
                                if ((target as GameEntity).GetComponent(type) == null)
                                    _aspectListCache.Add(type);
                    }

                    foreach (var type in _aspectListCache)
                    {
                        string typeName = type.Name + " (" + (type.Namespace ?? "").Replace(nameof(EVLETEC) + "." + nameof(Wonderland), "Default") + ")";

                        if (GUILayout.Button(" Add " + typeName, new GUIStyle("OL Plus")))
                        {
                            var comp = (target as GameEntity).gameObject.AddComponent(type);
                            comp.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                            _aspectListCache.Clear();
                            GameObjectExtensionsEditor.EditorSetDirty(target as Component);
                            break;
                        }
                    }
                }
                else
                {
                    _aspectListCache.Clear();
                }
            }
        }

        /// <summary>
        /// IStat gets the stat editor. Every other managed type, which here can only be
        /// GameEntityAspect, gets the aspect editor.
        /// </summary>
        protected override ManagedBehaviourEditor CreateManagedBehaviourEditor(Type managedType)
        {
            if (managedType == typeof(IStat))
                return new StatManagedBehaviourEditor();

            return new AspectManagedBehaviourEditor();
        }

        /// <summary>
        /// Returning false suppresses the base add button, since adding is handled by the
        /// fade-group lists in Draw.
        /// </summary>
        protected override bool CreateAddButton(Type managedType)
        {
            return false;
        }

        #endregion

        #region CLASS MANAGED BEHAVIOUR EDITOR

        class StatManagedBehaviourEditor : ManagedBehaviourEditor
        {
            /// <summary>
            /// Snapshot of the stat's modifiers, refreshed in Update and read in Draw.
            /// </summary>
            List<StatModifier> _modifiers = new List<StatModifier>();

            protected override void Update()
            {
                IStat stat = _component as IStat;
                // Forces a recomputation before reading Modifiers, so the list matches the current
                // state.
                stat.ForceUpdate();
                _modifiers = stat.Modifiers;
            }

            protected override void Draw()
            {
                // Any field edit made in the default content causes the stat to be recomputed and
                // its value applied.
                EditorGUI.BeginChangeCheck();
                DrawDefaultContent(new string[] { "m_Script" });
                if (EditorGUI.EndChangeCheck())
                {
                    IStat stat = _component as IStat;
                    stat.ForceUpdate();
                    stat.ApplyValue();
                }


                if (_modifiers.Count > 0)
                {
                    // Uses the last dot-separated part of the type name, so for example
                    // A.B.FlatModifier becomes "FlatModifier". Names are indexed in parallel with
                    // _modifiers.
                    string[] names = _modifiers.Select(modifier =>
                        modifier.GetType().ToString().Split('.').Last().Replace(")", "")).ToArray();

                    for (int i = 0; i < _modifiers.Count; i++)
                    {
                        if (i > 0)
                            EditorGUILayout.Separator();

                        using (new SimpleScope())
                        {
                            using (new EditorGUILayout.HorizontalScope())
                            {
                                GUILayout.Label(names[i], EditorStyles.boldLabel);
                                EditorGUILayout.LabelField(_modifiers[i].ToString());
                            }
                        }
                    }
                }
                else
                    EditorGUILayout.HelpBox("No modifiers", MessageType.Info);
            }
            /// <summary>
            /// Repaints continuously only in play mode, where stat values and modifiers can change
            /// without inspector input.
            /// </summary>
            public override bool RequiresConstantRepaint()
            {
                return Application.isPlaying;
            }
        }

        class AspectManagedBehaviourEditor : ManagedBehaviourEditor
        {
            /// <summary>
            /// Unlike stats, aspects are drawn with default content and no excluded fields.
            /// </summary>
            protected override void Draw()
            {
                DrawDefaultContent();
            }
        }

        #endregion
    }

    #endregion
}
