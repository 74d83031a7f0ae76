/*
 * Maps owner objects, held through WeakReference keys, to FadeGroupContainer instances built for
 * one Editor or EditorWindow. A lookup reuses the container already tied to an object and
 * refreshes its label, or creates a new one; each lookup first drops entries whose owner has been
 * collected. GetScope wraps the container in a FadeGroupScope to draw a foldout section.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEditor.AnimatedValues;
using UnityEngine;
using UnityEngine.Events;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// List of Weak References to actual FadeGroupContainer.
    /// If an object owning a fgc destroys, the fgw will destroy as well.
    /// </summary>
    public class FadeGroupContainerWeakList
    {
        /// <summary>
        /// Only one of these is set, depending on the constructor used; new containers are bound to
        /// whichever one is set.
        /// </summary>
        Editor _editor;
        EditorWindow _editorWin;
        /// <summary>
        /// WeakReference keys compare by reference, so lookups scan all entries by Target instead
        /// of hashing the owner.
        /// </summary>
        System.Collections.Generic.Dictionary<WeakReference, FadeGroupContainer> _dict = new System.Collections.Generic.Dictionary<WeakReference, FadeGroupContainer>();

        public FadeGroupContainerWeakList(Editor editor)
        {
            _editor = editor;
        }

        public FadeGroupContainerWeakList(EditorWindow editor)
        {
            _editorWin = editor;
        }

        /// <summary>
        /// Return if the list contains an element which refers to the given object
        /// </summary>
        public bool Contains(object obj)
        {
            // Checking IsAlive keeps entries of collected owners from matching, because Contains
            // does not call Clean.
            return _dict.Contains(kp => kp.Key.IsAlive && kp.Key.Target == obj);
        }

        public FadeGroupContainer GetFadeGroupContainer(object obj, string label = "", int hashCode = -1)
        {
            Clean();

            KeyValuePair<WeakReference, FadeGroupContainer> pair;

            // Target is compared with object ==, which is reference equality, so distinct but
            // equal owners get separate containers.
            if(_dict.TryGetValue(kp => kp.Key.IsAlive && kp.Key.Target == obj, out pair))
            {
                // The label is replaced on every call, while hashCode is used only when the
                // container is first created.
                pair.Value.Label = label;
                return pair.Value;
            }
            else
            {
                WeakReference wr = new WeakReference(obj);
                if (_editor != null) _dict[wr] = new FadeGroupContainer(_editor, label, hashCode);
                else _dict[wr] = new FadeGroupContainer(_editorWin, label, hashCode);

                return _dict[wr];
            }
        }

        public FadeGroupScope GetScope(object obj, string label = "", bool isCheckbox = false, int hashCode = -1)
        {
            var fgc = GetFadeGroupContainer(obj, label, hashCode);
            return new FadeGroupScope(fgc, isCheckbox);
        }

        public void Clean()
        {
            _dict.RemoveAll(kp => !kp.Key.IsAlive);
        }

        
    }
}
