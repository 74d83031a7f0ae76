// Stand-in for Unity's UnityEngine.Object: identity, names, hide flags, "fake null" once destroyed,
// Destroy (end of frame) / DestroyImmediate, Instantiate and the Find functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        static int s_nextId;
        internal static readonly List<Object> s_live = new List<Object>();

        readonly int m_instanceId;
        string m_name = "";
        internal bool m_destroyed;

        public Object()
        {
            lock (s_live)
            {
                m_instanceId = --s_nextId;
                s_live.Add(this);
            }
        }

        // A component's name is its GameObject's.
        public string name
        {
            get => this is Component c && c.m_gameObject != null ? c.m_gameObject.name : m_name;
            set { if (this is Component c && c.m_gameObject != null) c.m_gameObject.name = value; else m_name = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_instanceId;

        public override int GetHashCode() => m_instanceId;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        public override string ToString() => $"{name} ({GetType().FullName})";

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;

        public static implicit operator bool(Object o) => IsAlive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a), bAlive = IsAlive(b);
            if (!aAlive && !bAlive) return ReferenceEquals(a, null) || ReferenceEquals(b, null) || ReferenceEquals(a, b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            if (!Application.isPlaying)
            {
                Debug.LogError("Destroy may not be called from edit mode! Use DestroyImmediate instead.");
                return;
            }
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsAlive(obj)) obj.DestroyNow();
        }

        // Runs the destroy messages and marks the object (and what it owns) destroyed.
        internal virtual void DestroyNow()
        {
            Engine.Destroying(this);
            MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            m_destroyed = true;
            lock (s_live) s_live.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object is silently left in its scene here, unlike Unity, which logs a
            // warning that DontDestroyOnLoad only works for root objects.
            if (go != null && go.transform.parent == null) go.m_scene = SceneManagement.SceneData.DontDestroy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static Object Instantiate(Object original) => Instantiate(original, null);

        /// <summary>
        /// A null original ends in a NullReferenceException from GetType below, unlike Unity, which
        /// throws an ArgumentException saying the object to instantiate is null.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent)
        {
            if (original is GameObject go) return go.Clone(parent);
            if (original is Component c) return c.gameObject.Clone(parent).GetComponents<Component>()[c.gameObject.IndexOf(c)];
            var copy = original is Material m ? new Material(m) : (Object)Activator.CreateInstance(original.GetType(), true);
            SerializedFields.CopyFields(original, copy);
            copy.name = original.name + "(Clone)";
            copy.hideFlags = original.hideFlags;
            return copy;
        }

        public static Object[] FindObjectsOfType(Type type) => FindAll(type).ToArray();

        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();

        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();

        public static T FindObjectOfType<T>() where T : Object => (T)FindAll(typeof(T)).FirstOrDefault();

        static IEnumerable<Object> FindAll(Type type)
        {
            Object[] live;
            lock (s_live) live = s_live.ToArray();
            return live.Where(o => type.IsInstanceOfType(o) && IsAlive(o) && (o.hideFlags & HideFlags.DontSave) != HideFlags.DontSave
                                   && (o as GameObject ?? (o as Component)?.gameObject)?.activeInHierarchy != false);
        }
    }
}
