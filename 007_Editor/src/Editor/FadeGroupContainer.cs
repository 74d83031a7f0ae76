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
        private class TmpSaveData
        {
            public bool Opened = false;
        }
        private TmpSaveData _data;
   
        public string Label = "";
        public Editor Editor = null;
        public EditorWindow EditorWin = null;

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

        public void UpdateAfter()
        {
            if (_anim.isAnimating)
            {
                Editor?.Repaint();
                EditorWin?.Repaint();
            }
        }
    }

    /// <summary>
    /// Scope class for FadeGroup
    /// </summary>
    public class FadeGroupScope : GUI.Scope
    {
        private FadeGroupContainer _fgc;

        public float Width { get; protected set; }

        public float WidthPercent(float percent)
        {
            return Width * percent / 100f;
        }

        public bool Visible
        {
            get
            {
                return _fgc.Visible;
            }
        }

        bool _preview = false;
        bool _visible = false;

        public Action<bool> OnVisibilityChanged = null;

        public FadeGroupScope(FadeGroupContainer fgc, bool isCheckbox = false)
        {
            _fgc = fgc;
            if (_fgc == null) return;

            GUILayout.BeginHorizontal();
            if (!isCheckbox) GUILayout.Space(14f);
            GUILayout.BeginVertical();

            _preview = _fgc.Opened;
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
            if (Visible) GUILayout.Space(_fgc.Value * 14f);

            if (_preview != _fgc.Opened && OnVisibilityChanged != null)
            {
                OnVisibilityChanged(_fgc.Opened);
            }

            _fgc.UpdateAfter();
        }
    }

    /// <summary>
    /// List of Weak References to actual FadeGroupContainer.
    /// If an object owning a fgc destroys, the fgw will destroy as well.
    /// </summary>
    public class FadeGroupContainerWeakList
    {
        Editor _editor;
        EditorWindow _editorWin;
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
            return _dict.Contains(kp => kp.Key.IsAlive && kp.Key.Target == obj);
        }

        public FadeGroupContainer GetFadeGroupContainer(object obj, string label = "", int hashCode = -1)
        {
            Clean();

            KeyValuePair<WeakReference, FadeGroupContainer> pair;

            if(_dict.TryGetValue(kp => kp.Key.IsAlive && kp.Key.Target == obj, out pair))
            {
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
