// The host's part of the engine stand-in: what Unity itself does and the project's code never calls
// (enter play mode, run frames, device input). See ../shared/design.md, "The host's part".
using System;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        // Enters play mode: [RuntimeInitializeOnLoadMethod] methods run, scene objects get Awake and OnEnable.
        public static void Play() => Engine.EnterPlayMode();

        // One frame on the calling (main) thread: posted continuations, pending Starts, Update, coroutines,
        // LateUpdate, end-of-frame destroys, then Time advances.
        public static void Frame(float deltaTime = 1 / 60f) => Engine.Frame(deltaTime);

        // Puts a missing-script slot on the GameObject (Unity's loader makes one for a component whose script is gone).
        public static void AddMissingScript(GameObject gameObject) => gameObject.m_components.Add(null);

        // Runs frames, at most one per 1/60 s of wall-clock time, until done() or the time is up.
        public static bool RunUntil(Func<bool> done, float seconds)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                var start = clock.Elapsed.TotalSeconds;
                Frame();
                var wait = 1 / 60.0 - (clock.Elapsed.TotalSeconds - start);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            return true;
        }

        // Device input: a key (KeyCode) or button ("joystick 1 button 0") held or released (GetKeyDown/GetKeyUp
        // answer during the next frame), an axis value, the connected joysticks' names ("" for an unplugged slot).
        public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);
        public static void SetKey(string name, bool down) => Input.SetKey(name, down);
        public static void SetAxis(string axisName, float value) => Input.SetAxis(axisName, value);
        public static void SetJoystickNames(params string[] names) => Input.SetJoystickNames(names);
    }
}
