// Stand-in for Unity's player loop: message dispatch (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy, ...), found by name on the most derived type with any visibility, the main-thread
// SynchronizationContext, end-of-frame destroys and the frame order that EngineHost.Frame runs.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> m_queue = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state) => m_queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == Engine.MainThreadId) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs what was posted before this call; later posts wait for the next frame, as in Unity.
        internal void Execute()
        {
            var batch = Interlocked.Exchange(ref m_queue, new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>());
            while (batch.TryDequeue(out var work))
            {
                try { work.Key(work.Value); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    internal static class Engine
    {
        internal static readonly MainThreadContext MainContext = new MainThreadContext();
        internal static int MainThreadId;
        internal static bool IsPlaying;
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        static readonly Dictionary<Type, bool> s_editMode = new Dictionary<Type, bool>();

        // Raised around play mode changes (UnityEditor turns them into EditorApplication.playModeStateChanged).
        internal static Action<bool> PlayModeChanging, PlayModeChanged;

        internal static void BindMainThread()
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            if (SynchronizationContext.Current != MainContext) SynchronizationContext.SetSynchronizationContext(MainContext);
        }

        internal static MethodInfo FindMessage(Type type, string name, int args)
        {
            var key = new KeyValuePair<Type, string>(type, name + args);
            lock (s_messages)
            {
                if (s_messages.TryGetValue(key, out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
                return s_messages[key] = m;
            }
        }

        // Messages reach a MonoBehaviour in play mode, or in edit mode when it is [ExecuteInEditMode]/[ExecuteAlways].
        internal static bool Runs(Object o)
        {
            if (!(o is MonoBehaviour mb)) return true;
            if (IsPlaying || mb.runInEditMode) return true;
            var t = o.GetType();
            bool e;
            lock (s_editMode)
                if (!s_editMode.TryGetValue(t, out e))
                    s_editMode[t] = e = t.IsDefined(typeof(ExecuteInEditMode), true) || t.IsDefined(typeof(ExecuteAlways), true);
            return e;
        }

        // Calls the message if the object has it; an exception is logged, as Unity does. A method returning
        // IEnumerator starts as a coroutine.
        internal static bool SendMessage(Object target, string name, object arg = null, bool withArg = false)
        {
            var m = withArg ? FindMessage(target.GetType(), name, 1) ?? FindMessage(target.GetType(), name, 0) : FindMessage(target.GetType(), name, 0);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // Here any message that returns IEnumerator is started as a coroutine, Awake and
                // Update included; Unity does not run Awake, Update, LateUpdate or FixedUpdate as
                // coroutines.
                if (result is IEnumerator routine && target is MonoBehaviour mb) Coroutine.Start(mb, routine, name);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target); }
            catch (ArgumentException e) { Debug.LogException(e, target); }
            return true;
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            lock (Behaviours) Behaviours.Add(mb);
            Wake(mb);
            if (!IsPlaying) { SendMessage(mb, "Reset"); SendMessage(mb, "OnValidate"); }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!Runs(mb) || !mb.gameObject.activeInHierarchy || mb.m_destroyed) return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                SendMessage(mb, "Awake");
            }
            if (mb.m_enabled && !mb.m_onEnabled && mb.gameObject.activeInHierarchy && !mb.m_destroyed)
            {
                mb.m_onEnabled = true;
                SendMessage(mb, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.m_onEnabled) return;
            mb.m_onEnabled = false;
            SendMessage(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (mb.m_enabled) Wake(mb);
            else Sleep(mb);
        }

        internal static void ActivationChanged(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (var c in go.Live.ToArray())
                if (c is MonoBehaviour mb)
                {
                    if (active) Wake(mb);
                    else
                    {
                        Sleep(mb);
                        foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
                    }
                }
            foreach (var child in go.transform.m_children.ToArray())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject);
        }

        // The destroy messages: OnDisable (if enabled) and OnDestroy (if awoken) for scripts; always for ScriptableObjects.
        internal static void Destroying(Object o)
        {
            if (o is ScriptableObject)
            {
                SendMessage(o, "OnDisable");
                SendMessage(o, "OnDestroy");
            }
            if (!(o is MonoBehaviour mb)) return;
            Sleep(mb);
            if (mb.m_awoken) SendMessage(mb, "OnDestroy");
            foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
            lock (Behaviours) Behaviours.Remove(mb);
        }

        internal static void ScheduleDestroy(Object o, float delay)
        {
            lock (s_toDestroy) s_toDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
        }

        // Awake and OnEnable of everything in the loaded scenes that waits for play mode.
        internal static void EnterPlayMode()
        {
            BindMainThread();
            if (IsPlaying) return;
            PlayModeChanging?.Invoke(true);
            IsPlaying = true;
            RunInitializeMethods(RuntimeInitializeLoadType.BeforeSceneLoad);
            foreach (var root in SceneManagement.SceneData.AllRoots()) WakeTree(root);
            RunInitializeMethods(RuntimeInitializeLoadType.AfterSceneLoad);
            PlayModeChanged?.Invoke(true);
        }

        internal static void ExitPlayMode()
        {
            // Leaving play mode only clears the flag and raises the two events: scripts get no
            // OnDisable or OnDestroy and keep their awoken and started flags. Unity instead
            // destroys the play-mode objects and restores the edit-time scene when play mode ends.
            if (!IsPlaying) return;
            PlayModeChanging?.Invoke(false);
            IsPlaying = false;
            PlayModeChanged?.Invoke(false);
        }

        static void WakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.Live.ToArray()) if (c is MonoBehaviour mb) Wake(mb);
            foreach (var child in go.transform.m_children.ToArray()) WakeTree(child.gameObject);
        }

        static void RunInitializeMethods(RuntimeInitializeLoadType when)
        {
            // Only the two load types that EnterPlayMode passes are ever matched, so a method
            // marked with any other load type is never invoked; Unity also runs its earlier load
            // types, such as SubsystemRegistration and AfterAssembliesLoaded.
            foreach (var m in StaticMethodsWith(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                if (((RuntimeInitializeOnLoadMethodAttribute)m.GetCustomAttribute(typeof(RuntimeInitializeOnLoadMethodAttribute))).loadType == when)
                {
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
        }

        // The project's script assemblies: those in the program's folder or loaded, that reference the engine.
        internal static IEnumerable<Assembly> ScriptAssemblies()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(dir, "*.dll").Concat(Directory.GetFiles(dir, "*.exe")))
            {
                try
                {
                    var an = AssemblyName.GetAssemblyName(file);
                    if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == an.Name)) Assembly.Load(an);
                }
                catch (Exception) { }
            }
            var engine = typeof(Object).Assembly.GetName().Name;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == engine) && a.GetName().Name != "UnityEditor")
                .OrderBy(a => a.GetName().Name);
        }

        internal static IEnumerable<Type> ScriptTypes() => ScriptAssemblies().SelectMany(a =>
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        });

        internal static IEnumerable<MethodInfo> StaticMethodsWith(Type attribute) => ScriptTypes()
            .Where(t => !t.IsGenericTypeDefinition)
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(m => m.IsDefined(attribute, false));

        internal static void Frame(float deltaTime)
        {
            BindMainThread();
            Time.BeginFrame(deltaTime);
            MainContext.Execute();
            MonoBehaviour[] all;
            for (bool again = true; again;)
            {
                again = false;
                lock (Behaviours) all = Behaviours.ToArray();
                foreach (var mb in all)
                    if (!mb.m_started && mb.m_awoken && Object.IsAlive(mb) && mb.isActiveAndEnabled && Runs(mb))
                    {
                        mb.m_started = again = true;
                        SendMessage(mb, "Start");
                    }
            }
            // FixedUpdate is sent once per Frame call, whatever deltaTime is, and no physics step
            // follows it; Unity calls it zero or more times per frame to keep a fixed timestep,
            // each time followed by a physics step.
            Call("FixedUpdate");
            Call("Update");
            Coroutine.Step(false);
            Call("LateUpdate");
            Coroutine.Step(true);
            KeyValuePair<Object, float>[] due;
            lock (s_toDestroy)
            {
                due = s_toDestroy.Where(p => p.Value <= Time.time).ToArray();
                s_toDestroy.RemoveAll(p => p.Value <= Time.time);
            }
            foreach (var p in due) Object.DestroyImmediate(p.Key);
            Time.EndFrame();
        }

        static void Call(string message)
        {
            MonoBehaviour[] all;
            lock (Behaviours) all = Behaviours.ToArray();
            foreach (var mb in all)
                if (mb.m_started && Object.IsAlive(mb) && mb.isActiveAndEnabled && Runs(mb) && FindMessage(mb.GetType(), message, 0) != null)
                    SendMessage(mb, message);
        }
    }
}
