// The host's part of the editor stand-in: what Unity's editor itself does and the project's code never calls
// (load the scripts, tick, click a control, read what the GUI drew). See ../shared/design.md, "The host's part".
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityEditor
{
    public static class EditorHost
    {
        static bool s_loaded;

        // The text each control of the last GUI pass drew, one entry a control.
        public static List<string> Screen => GUIRecord.Screen;

        // The editor's start (the project gets its Assets folder): [InitializeOnLoad] static constructors, then
        // [InitializeOnLoadMethod] methods.
        public static void Load()
        {
            Engine.BindMainThread();
            System.IO.Directory.CreateDirectory(Application.dataPath);
            if (s_loaded) return;
            s_loaded = true;
            foreach (var t in Engine.ScriptTypes().Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
            {
                try { RuntimeHelpers.RunClassConstructor(t.TypeHandle); }
                catch (System.TypeInitializationException e) { UnityEngine.Debug.LogException(e.InnerException); }
            }
            foreach (var m in Engine.StaticMethodsWith(typeof(InitializeOnLoadMethodAttribute)))
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException); }
            }
        }

        // One editor tick: update and delayCall callbacks, Update and OnGUI of every open window, then a frame.
        public static void Frame()
        {
            Engine.BindMainThread();
            EditorApplication.Tick();
            Screen.Clear();
            foreach (var w in EditorWindow.s_open.ToArray())
            {
                Engine.SendMessage(w, "Update");
                if (w) EditorWindow.DrawGUI(w);
            }
            EngineHost.Frame();
        }

        // The next GUI control (button, toggle, foldout or menu entry) drawn with this label reports a click;
        // "label#N" clicks the Nth control drawn with that label.
        public static void Click(string label)
        {
            int i = label.LastIndexOf('#'), n = 1;
            bool nth = i > 0 && int.TryParse(label.Substring(i + 1), out n) && n > 0;
            GUIRecord.PendingClick = nth ? label.Substring(0, i) : label;
            GUIRecord.PendingSkip = nth ? n - 1 : 0;
        }

        // The user types: the next field drawn with this label (an unlabelled one: the field showing this text)
        // returns the text converted to its type (an object field: the asset at that path), and GUI.changed is set.
        public static void Type(string label, string text)
        {
            GUIRecord.PendingTypes[label.Trim()] = text;
        }
    }
}
