// Stand-in for Unity's UnityEngine.SceneManagement: scenes are named containers of root GameObjects.
// One scene is active from the start; scene files are the engine's and are not read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LoadSceneParameters(LoadSceneMode mode) => loadSceneMode = mode;
    }

    internal sealed class SceneData
    {
        static int s_next;
        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        internal static readonly SceneData DontDestroy = new SceneData("DontDestroyOnLoad", "");
        internal static SceneData Active = Load("Untitled", "", LoadSceneMode.Single);

        internal readonly int handle = ++s_next;
        internal string name, path;
        internal bool isLoaded;

        SceneData(string name, string path)
        {
            this.name = name;
            this.path = path;
        }

        internal static SceneData Load(string name, string path, LoadSceneMode mode)
        {
            var s = new SceneData(name, path) { isLoaded = true };
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in Loaded.ToArray()) Unload(old);
                Active = s;
            }
            Loaded.Add(s);
            return s;
        }

        internal static void Unload(SceneData s)
        {
            foreach (var go in s.Roots()) Object.DestroyImmediate(go);
            s.isLoaded = false;
            Loaded.Remove(s);
        }

        internal List<GameObject> Roots() => AllRoots().Where(g => g.m_scene == this).ToList();

        internal static List<GameObject> AllRoots()
        {
            Object[] live;
            lock (Object.s_live) live = Object.s_live.ToArray();
            return live.OfType<GameObject>().Where(g => Object.IsAlive(g) && g.transform.parent == null).ToList();
        }
    }

    public struct Scene
    {
        readonly SceneData m_data;

        internal Scene(SceneData data) => m_data = data;

        internal SceneData Data => m_data;

        public string name => m_data?.name;
        public string path => m_data?.path;
        public bool isLoaded => m_data != null && m_data.isLoaded;
        public int handle => m_data?.handle ?? 0;
        public int buildIndex => -1;
        public int rootCount => m_data?.Roots().Count ?? 0;
        public bool IsValid() => m_data != null;
        public GameObject[] GetRootGameObjects() => m_data?.Roots().ToArray() ?? new GameObject[0];

        public static bool operator ==(Scene a, Scene b) => a.m_data == b.m_data;
        public static bool operator !=(Scene a, Scene b) => a.m_data != b.m_data;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static int sceneCount => SceneData.Loaded.Count;

        public static Scene GetActiveScene() => new Scene(SceneData.Active);

        public static Scene GetSceneAt(int index) => new Scene(SceneData.Loaded[index]);

        public static Scene GetSceneByName(string name) => new Scene(SceneData.Loaded.FirstOrDefault(s => s.name == name));

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            SceneData.Active = scene.Data;
            return true;
        }

        // Plain: the scene of that name (or path) is loaded at the next frame.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            op.Finish(() => Load(sceneName, mode));
            return op;
        }

        // Null when no loaded scene has that name, as in Unity.
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var scene = GetSceneByName(System.IO.Path.GetFileNameWithoutExtension(sceneName));
            if (!scene.isLoaded) return null;
            var op = new AsyncOperation();
            op.Finish(() => Unload(scene));
            return op;
        }

        // The scene's content is the engine's: loading makes an empty scene of that name.
        internal static Scene Load(string pathOrName, LoadSceneMode mode)
        {
            var name = System.IO.Path.GetFileNameWithoutExtension(pathOrName);
            var scene = new Scene(SceneData.Load(name, pathOrName.EndsWith(".unity") ? pathOrName : "", mode));
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        internal static void Unload(Scene scene)
        {
            SceneData.Unload(scene.Data);
            sceneUnloaded?.Invoke(scene);
        }
    }
}
