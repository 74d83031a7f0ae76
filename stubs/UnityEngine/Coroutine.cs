// Stand-in for Unity's coroutines and yield instructions: a coroutine runs to its first yield when started,
// then resumes each frame after Update once what it yielded is done (null: next frame; WaitForSeconds: scaled
// time; WaitForEndOfFrame: after LateUpdate; CustomYieldInstruction: keepWaiting false; a Coroutine: that one
// finished; an IEnumerator: run nested; an AsyncOperation: isDone).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// No case in Ready matches this, so a coroutine that yields it resumes like one that yields
    /// null, on the next frame after Update. Unity resumes it after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) => m_Predicate = predicate;
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) => m_Predicate = predicate;
        public override bool keepWaiting => m_Predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_WaitUntil) return true;
                m_WaitUntil = -1;
                return false;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        static bool s_endOfFrame;
        object m_wait;
        float m_resumeAt;
        int m_waitFrame;
        bool m_waitAtEnd;
        internal readonly IEnumerator Routine;
        internal readonly string MethodName;
        internal bool Done { get; private set; }

        Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner;
            Routine = routine;
            MethodName = methodName;
            m_stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            owner.m_coroutines.Add(co);
            lock (s_running) s_running.Add(co);
            co.Advance();
            return co;
        }

        internal void Stop()
        {
            Done = true;
            m_owner.m_coroutines.Remove(this);
            lock (s_running) s_running.Remove(this);
        }

        bool Ready(bool endOfFrame)
        {
            if (m_wait is WaitForEndOfFrame) return endOfFrame && (Time.frameCount > m_waitFrame || !m_waitAtEnd);
            if (endOfFrame || Time.frameCount <= m_waitFrame) return false;
            switch (m_wait)
            {
                case WaitForSeconds _: return Time.time >= m_resumeAt;
                case Coroutine c: return c.Done;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        void Advance()
        {
            while (!Done)
            {
                bool more;
                try { more = m_stack.Peek().MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, m_owner);
                    Stop();
                    return;
                }
                if (!more)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { Stop(); return; }
                    m_wait = null;
                    continue;
                }
                m_wait = m_stack.Peek().Current;
                m_waitFrame = Time.frameCount;
                m_waitAtEnd = s_endOfFrame;
                if (m_wait is WaitForSeconds s) m_resumeAt = Time.time + s.m_Seconds;
                if (m_wait is IEnumerator nested && !(m_wait is CustomYieldInstruction))
                {
                    m_stack.Push(nested);
                    continue;
                }
                return;
            }
        }

        // Resumes the coroutines whose wait is over (endOfFrame: those that wait for WaitForEndOfFrame).
        internal static void Step(bool endOfFrame)
        {
            Coroutine[] all;
            lock (s_running) all = s_running.ToArray();
            s_endOfFrame = endOfFrame;
            foreach (var co in all)
            {
                if (co.Done) continue;
                if (!Object.IsAlive(co.m_owner)) { co.Stop(); continue; }
                if (!Engine.Runs(co.m_owner) || !co.Ready(endOfFrame)) continue;
                co.Advance();
            }
            s_endOfFrame = false;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_done;
        public bool isDone
        {
            get => m_done;
            internal set
            {
                if (m_done || !value) return;
                m_done = true;
                progress = 1f;
                completed?.Invoke(this);
            }
        }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        /// <summary>
        /// This is a plain field-like event, so a handler added after the operation is done is
        /// never called here, whereas Unity calls it right away.
        /// </summary>
        public event Action<AsyncOperation> completed;

        // Done at the start of the next frame, on the main thread, after work.
        internal void Finish(Action work = null) => Engine.MainContext.Post(_ => { work?.Invoke(); isDone = true; }, null);
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.InitializeFields(so);
            Engine.SendMessage(so, "Awake");
            Engine.SendMessage(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// This does nothing here; in the Unity editor it marks the object as changed so it gets
        /// saved.
        /// </summary>
        public void SetDirty() { }
    }
}
