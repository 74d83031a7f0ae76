/*
 * Holds the open/closed state and an animated 0 to 1 value for a collapsible editor section.
 * Setting Opened moves the animation target, and Value and Visible report how far the fade has
 * progressed. UpdateAfter repaints the owning Editor or EditorWindow while the animation runs.
 * When a hashCode is given, the open flag is mirrored into an IMGUI state object keyed by a
 * control ID, so a new container created for the same control starts open again.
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
    /// Actual FadeGroup Container, containing the anim stuff
    /// </summary>
    public class FadeGroupContainer
    {
        /// <summary>
        /// Per-control state object fetched through GUIUtility.GetStateObject; it carries only the
        /// open flag.
        /// </summary>
        private class TmpSaveData
        {
            public bool Opened = false;
        }
        private TmpSaveData _data;
   
        public string Label = "";
        public Editor Editor = null;
        public EditorWindow EditorWin = null;

        /// <summary>
        /// Starts at 0, so a new container is closed and invisible until opened.
        /// </summary>
        AnimFloat _anim = new AnimFloat(0f);
        bool _opened = false;

        public float Speed
        {
            get { return _anim.speed; }
            set { _anim.speed = value; }
        }

        public void OpenImmediately()
        {
            _opened = true;
            // Jumps straight to fully open without a fade. Used when restoring a saved open state.
            _anim.value = 1f;
        }

        public bool Opened
        {
            get
            {
                return _opened;
            }
            set
            {
                // Setting the current value again returns early, so the animation target and saved
                // state are not touched.
                if (_opened == value) return;

                _opened = value;

                _anim.target = _opened ? 1f : 0f;
                if (_data != null)
                {
                    _data.Opened = _opened;
                }
            }
        }

        public bool Visible
        {
            get
            {
                // True as soon as opening begins and until a close has fully finished, so content
                // keeps being drawn during the fade-out.
                return Value > 0f;
            }
        }

        public float Value
        {
            get
            {
                return _anim.value;
            }
        }

        private FadeGroupContainer(string label = "", int hashCode = -1)
        {
            Label = label;
            _anim.speed = 2f;
            if (hashCode != -1)
            {
                // Because GetControlID is called here, a container with a hashCode must be
                // constructed inside GUI code. With the default -1 no GUI call is made and nothing
                // persists.
                int controlId = GUIUtility.GetControlID(hashCode, FocusType.Passive);
                _data = (TmpSaveData)GUIUtility.GetStateObject(typeof(TmpSaveData), controlId);
                if (_data.Opened)
                {
                    OpenImmediately();
                }
            }
        }

        public FadeGroupContainer(Editor editor, string label = "", int hashCode = -1):this(label, hashCode)
        {
            Editor = editor;
        }
        
        public FadeGroupContainer(EditorWindow editor, string label = "", int hashCode = -1):this(label, hashCode)
        {
            EditorWin = editor;
        }

        /// <summary>
        /// Meant to be called after drawing. While the value is still moving it requests a repaint
        /// from whichever owner is set, so the fade keeps advancing without user input.
        /// </summary>
        public void UpdateAfter()
        {
            if (_anim.isAnimating)
            {
                Editor?.Repaint();
                EditorWin?.Repaint();
            }
        }
    }
}
