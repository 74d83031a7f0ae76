// The host's part: a console program that loads the editor, then takes its arguments in order
// (add:OBJECT/PATH:TYPE, play:FRAMES, menu:PATH, inspect:OBJECT/PATH, click:LABEL, type:LABEL=VALUE, tick).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

static class Program
{
    // The inspectors of the selected GameObject, kept while it stays selected, as Unity's inspector keeps them.
    static readonly Dictionary<Component, Editor> s_inspectors = new Dictionary<Component, Editor>();

    /// <summary>
    /// Arguments run left to right; the first unknown verb, or an inspect of an object that is not
    /// found, stops the run with exit code 1, else the result is 0.
    /// </summary>
    static int Main(string[] args)
    {
        EditorHost.Load();
        foreach (var arg in args)
        {
            // The split stops at the first colon, so "add:Hero/Gun:Gun" gives the verb "add" and
            // the value "Hero/Gun:Gun".
            var verb = arg.Split(new[] { ':' }, 2);
            var value = verb.Length > 1 ? verb[1] : "";
            switch (verb[0])
            {
                case "add":
                    // The type name follows the last colon: for "Hero/Gun:Gun", cut is 8, so the
                    // path is "Hero/Gun" and the type is "Gun".
                    int cut = value.LastIndexOf(':');
                    var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(value.Substring(cut + 1))).FirstOrDefault(t => t != null);
                    if (type == null) Console.Error.WriteLine("Unknown type " + value.Substring(cut + 1) + ": its slot is a missing script");
                    // The path's objects are created either way, so an unknown type still leaves
                    // them, holding a missing-script slot.
                    if (type == null) EngineHost.AddMissingScript(GameObjectAt(value.Substring(0, cut), true));
                    else GameObjectAt(value.Substring(0, cut), true).AddComponent(type);
                    break;
                case "play":
                    EngineHost.Play();
                    // Play is entered before any frame runs; a count of zero or less runs no
                    // frame.
                    for (int i = int.Parse(value); i > 0; i--) EditorHost.Frame();
                    break;
                case "menu":
                    EditorApplication.ExecuteMenuItem(value);
                    Tick();
                    break;
                case "inspect":
                    // When GameObject.Find gives null, the path is walked from the active scene's
                    // roots without creating anything.
                    var go = GameObject.Find(value) ?? GameObjectAt(value, false);
                    if (go == null) { Console.Error.WriteLine("No GameObject " + value); return 1; }
                    // Editors are reused only while the same object stays selected, so a click
                    // between two inspects of it shows the changed state. Selecting another object
                    // destroys them.
                    if (Selection.activeGameObject != go) { foreach (var ed in s_inspectors.Values) Object.DestroyImmediate(ed); s_inspectors.Clear(); }
                    Selection.activeGameObject = go;
                    // Null entries, which are the missing scripts, and components hidden from the
                    // inspector are skipped.
                    foreach (var c in go.GetComponents<Component>().Where(c => c != null && (c.hideFlags & HideFlags.HideInInspector) == 0))
                    {
                        // The screen is cleared for each component, so each header is followed
                        // only by its own editor's lines.
                        EditorHost.Screen.Clear();
                        if (!s_inspectors.TryGetValue(c, out var editor)) s_inspectors[c] = editor = Editor.CreateEditor(c);
                        // A throwing inspector is logged, and the lines it drew before the throw
                        // are still printed.
                        try { editor.OnInspectorGUI(); }
                        catch (Exception e) { Debug.LogException(e); }
                        Console.WriteLine("== " + c.GetType().Name);
                        Print();
                    }
                    break;
                case "click":
                    EditorHost.Click(value);
                    break;
                case "type":
                    int eq = value.IndexOf('=');
                    // Without '=', eq is -1, so the label is "" and the value is the whole text:
                    // "type:5" gives label "" and value "5".
                    EditorHost.Type(value.Substring(0, Math.Max(eq, 0)), value.Substring(eq + 1));
                    break;
                case "tick":
                    Tick();
                    break;
                default:
                    Console.Error.WriteLine("Unknown verb " + arg);
                    return 1;
            }
        }
        return 0;
    }

    static void Tick()
    {
        EditorHost.Frame();
        Print();
    }

    static void Print()
    {
        foreach (var line in EditorHost.Screen) Console.WriteLine("  " + line);
    }

    /// <summary>
    /// Each '/'-separated name is looked up under the previous one, the first among the active
    /// scene's roots. With create, a missing name becomes a new object, parented with its local
    /// transform kept; without it, the first missing name gives null.
    /// </summary>
    static GameObject GameObjectAt(string path, bool create)
    {
        var names = path.Split('/');
        var go = SceneManager.GetActiveScene().GetRootGameObjects().FirstOrDefault(g => g.name == names[0]);
        if (go == null && create) go = new GameObject(names[0]);
        foreach (var n in names.Skip(1))
        {
            if (go == null) return null;
            var child = go.transform.Find(n);
            if (child == null && create)
            {
                child = new GameObject(n).transform;
                child.SetParent(go.transform, false);
            }
            go = child?.gameObject;
        }
        return go;
    }
}
