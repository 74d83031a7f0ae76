using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wonderland.Tests
{
    // Base of the tests: edit mode and a fresh project folder as the current directory at the start (scenes are
    // built, then Play() enters play mode), the logs of the test, and no GameObject left behind.
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// Taken before the constructor changes directory, so Dispose can go back.
        /// </summary>
        readonly string _oldDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new folder for each test; relative paths such as "Assets/..." land in it.
        /// </summary>
        protected readonly string ProjectDir = Path.Combine(Path.GetTempPath(), "wl-" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> Logs = new List<string>();

        protected EngineTest()
        {
            Directory.CreateDirectory(ProjectDir);
            Directory.SetCurrentDirectory(ProjectDir);
            Application.logMessageReceived += OnLog;
            EditorHost.Load();
            Edit();
        }

        /// <summary>
        /// Only plain logs stay bare; others get a "[Type]" prefix, as in "[Warning] ...".
        /// </summary>
        void OnLog(string condition, string stackTrace, LogType type) => Logs.Add(type == LogType.Log ? condition : $"[{type}] {condition}");

        protected static void Play() => EngineHost.Play();

        protected static void Edit() => EditorApplication.isPlaying = false;

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineHost.Frame();
        }

        /// <summary>
        /// Fails the test with "timed out" when done is still false after the given seconds, 5 by
        /// default.
        /// </summary>
        protected static void Until(Func<bool> done, float seconds = 5f) => Assert.True(EngineHost.RunUntil(done, seconds), "timed out");

        // Runs a menu item (it must exist), or clicks a control, then one editor frame.
        protected static void Menu(string path)
        {
            Assert.True(EditorApplication.ExecuteMenuItem(path));
            EditorHost.Frame();
        }

        protected static void ClickFrame(string label)
        {
            EditorHost.Click(label);
            EditorHost.Frame();
        }

        // Runs frames until the task is over (its continuations resume on the main thread, as in Unity).
        protected static T Done<T>(System.Threading.Tasks.Task<T> task)
        {
            // Result is read only after completion: blocking on it earlier would stop the frames
            // the continuations need.
            Until(() => task.IsCompleted);
            return task.Result;
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            for (int i = 0; i < SceneManager.sceneCount; i++)
                foreach (var go in SceneManager.GetSceneAt(i).GetRootGameObjects()) Object.DestroyImmediate(go);
            // Also catches objects outside the loaded scenes; AsyncCoroutineRunner is kept.
            foreach (var go in Object.FindObjectsOfType<GameObject>().Where(g => g.name != "AsyncCoroutineRunner")) Object.DestroyImmediate(go);
            // Open windows would otherwise draw into the next test's screen.
            foreach (var w in Resources.FindObjectsOfTypeAll<EditorWindow>()) w.Close();
            EditorHost.Screen.Clear();
            // The folder is left before it is deleted.
            Directory.SetCurrentDirectory(_oldDirectory);
            // A folder that cannot be deleted stays in the temp directory without failing the
            // test.
            try { Directory.Delete(ProjectDir, true); } catch (IOException) { }
        }
    }
}
