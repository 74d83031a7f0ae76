// Stand-in for Unity's Time: frame time follows EngineHost.Frame, unscaled/realtime follow the wall clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static float s_unscaledAtFrame;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedTime => time;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;
        /// <summary>
        /// Keeps running inside a frame, while Unity's unscaledTime stays the same for the whole
        /// frame.
        /// </summary>
        public static float unscaledTime => realtimeSinceStartup;

        internal static void BeginFrame(float delta)
        {
            deltaTime = delta * timeScale;
            unscaledDeltaTime = realtimeSinceStartup - s_unscaledAtFrame;
            s_unscaledAtFrame = realtimeSinceStartup;
        }

        internal static void EndFrame()
        {
            time += deltaTime;
            frameCount++;
        }
    }
}
