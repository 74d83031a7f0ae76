/*
 * Draws a collapsible section. The constructor opens a horizontal and a vertical layout, a foldout
 * or a left checkbox bound to the container's Opened flag, a fade group driven by its animated
 * Value, and, while visible, two styled boxes; CloseScope closes them in reverse order. Used in a
 * using block, each Begin therefore gets its End. After closing, it raises OnVisibilityChanged if
 * Opened flipped during this draw and then calls UpdateAfter on the container.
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
    /// Scope class for FadeGroup
    /// </summary>
    public class FadeGroupScope : GUI.Scope
    {
        private FadeGroupContainer _fgc;

        public float Width { get; protected set; }

        public float WidthPercent(float percent)
        {
            // Example: a Width of 300 and a percent of 25 give 75.
            return Width * percent / 100f;
        }

        public bool Visible
        {
            get
            {
                return _fgc.Visible;
            }
        }

        bool _wasOpened = false;
        bool _visible = false;

        /// <summary>
        /// This is set after construction and read only in CloseScope, so it still catches a toggle
        /// that was drawn in the constructor.
        /// </summary>
        public Action<bool> OnVisibilityChanged = null;

        public FadeGroupScope(FadeGroupContainer fgc, bool isCheckbox = false)
        {
            _fgc = fgc;
            // A null container draws nothing, and CloseScope checks for null too, so no End call
            // is left unmatched.
            if (_fgc == null) return;

            GUILayout.BeginHorizontal();
            // Only foldouts get the 14-pixel indent; checkboxes start flush.
            if (!isCheckbox) GUILayout.Space(14f);
            GUILayout.BeginVertical();

            _wasOpened = _fgc.Opened;
            if (isCheckbox)
            {
                _fgc.Opened = EditorGUILayout.ToggleLeft(_fgc.Label, _fgc.Opened);
                Width = GUILayoutUtility.GetLastRect().width;
            }
            else
            {
                Rect r = GUILayoutUtility.GetRect(100f, 400f, 15f, 15f);
                _fgc.Opened = EditorGUI.Foldout(r, _fgc.Opened, _fgc.Label, true);
                Width = r.width;
            }

            EditorGUILayout.BeginFadeGroup(_fgc.Value);
            // Visibility is cached so that CloseScope ends exactly the boxes begun here, even if
            // the container's visibility changes in between.
            _visible = Visible;
            if (_visible)
            {
                GUILayout.BeginVertical(Style.Container);
                GUILayout.BeginVertical(Style.Content);
            }
        }

        protected override void CloseScope()
        {
            if (_fgc == null) return;

            if (_visible)
            {
                GUILayout.EndVertical();
                GUILayout.EndVertical();
            }
            EditorGUILayout.EndFadeGroup();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            // The trailing space scales with the fade Value; for example, 0.5 gives 7 pixels.
            if (Visible) GUILayout.Space(_fgc.Value * 14f);

            if (_wasOpened != _fgc.Opened && OnVisibilityChanged != null)
            {
                OnVisibilityChanged(_fgc.Opened);
            }

            _fgc.UpdateAfter();
        }
    }
}
