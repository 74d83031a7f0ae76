// Stand-in for Unity's EditorApplication: the editor tick's callbacks (update, delayCall), play mode and its
// events, and ExecuteMenuItem, which runs the [MenuItem] method of a path after its validate function (or creates
// the asset of an Assets/Create entry of [CreateAssetMenu]); Menu keeps the menu items' ticks.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
    public enum PlayModeStateChange { EnteredEditMode, ExitingEditMode, EnteredPlayMode, ExitingPlayMode }

    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        static readonly Stopwatch s_clock = Stopwatch.StartNew();

        public static CallbackFunction update;
        public static CallbackFunction delayCall;
        public static event Action<PlayModeStateChange> playModeStateChanged;
        public static event Action hierarchyChanged;

        static EditorApplication()
        {
            Engine.PlayModeChanging += playing => playModeStateChanged?.Invoke(playing ? PlayModeStateChange.ExitingEditMode : PlayModeStateChange.ExitingPlayMode);
            Engine.PlayModeChanged += playing => playModeStateChanged?.Invoke(playing ? PlayModeStateChange.EnteredPlayMode : PlayModeStateChange.EnteredEditMode);
        }

        public static bool isPlaying
        {
            get => Application.isPlaying;
            set
            {
                if (value) Engine.EnterPlayMode();
                else Engine.ExitPlayMode();
            }
        }

        public static bool isPlayingOrWillChangePlaymode => Application.isPlaying;
        public static bool isPaused { get; set; }
        public static bool isCompiling => false;
        public static bool isUpdating => false;
        public static double timeSinceStartup => s_clock.Elapsed.TotalSeconds;

        public static bool ExecuteMenuItem(string menuItemPath)
        {
            var methods = Engine.StaticMethodsWith(typeof(MenuItem))
                .SelectMany(m => m.GetCustomAttributes<MenuItem>().Select(a => new { m, a }))
                .Where(x => x.a.menuItem == menuItemPath).ToList();
            var run = methods.FirstOrDefault(x => !x.a.validate);
            if (run == null && menuItemPath.StartsWith("Assets/Create/"))
            {
                var asset = Engine.ScriptTypes().Select(t => new { t, a = t.GetCustomAttribute<CreateAssetMenuAttribute>() })
                    .FirstOrDefault(x => x.a != null && x.a.menuName == menuItemPath.Substring(14));
                if (asset != null)
                {
                    AssetDatabase.CreateFromMenu(asset.t, asset.a);
                    return true;
                }
            }
            if (run == null)
            {
                UnityEngine.Debug.LogError($"ExecuteMenuItem failed because there is no menu named '{menuItemPath}'");
                return false;
            }
            try
            {
                var check = methods.FirstOrDefault(x => x.a.validate);
                if (check != null && !(bool)check.m.Invoke(null, null)) return false;
                run.m.Invoke(null, run.m.GetParameters().Length == 1 ? new object[] { new MenuCommand(null) } : null);
            }
            catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException); }
            return true;
        }

        internal static void Tick()
        {
            update?.Invoke();
            var calls = delayCall;
            delayCall = null;
            calls?.Invoke();
        }
    }

    public sealed class MenuCommand
    {
        public UnityEngine.Object context;
        public int userData;
        public MenuCommand(UnityEngine.Object inContext) => context = inContext;
    }

    public static class Menu
    {
        static readonly Dictionary<string, bool> s_checked = new Dictionary<string, bool>();

        public static void SetChecked(string menuPath, bool isChecked) => s_checked[menuPath] = isChecked;

        public static bool GetChecked(string menuPath) => s_checked.TryGetValue(menuPath, out var c) && c;
    }
}
