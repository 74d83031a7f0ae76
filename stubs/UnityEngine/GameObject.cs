// Stand-in for Unity's GameObject: a named, layered, activatable holder of components with a Transform,
// with AddComponent ([RequireComponent], [DisallowMultipleComponent]), GetComponent* (interfaces too),
// SetActive with its messages, SendMessage, and destruction of its components and children.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        // A null entry is a missing-script slot (see EngineHost.AddMissingScript).
        internal readonly List<Component> m_components = new List<Component>();
        internal SceneData m_scene;
        bool m_activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_scene = SceneData.Active;
            m_components.Add(new Transform { m_gameObject = this });
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)m_components[0];

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is kept as the layer here, unlike Unity, whose setter rejects a layer outside 0
        /// to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// A tag that is not defined just compares false here, unlike Unity, which logs an error
        /// for it.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public Scene scene => new Scene(transform.root.gameObject.m_scene);

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this);
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError($"AddComponent asking for invalid type {componentType}");
                return null;
            }
            if (componentType == typeof(Transform)) return null;
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning($"Can't add component '{componentType.Name}' to {name} because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && GetComponent(t) == null && !t.IsAbstract) AddComponent(t);

            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            SerializedFields.InitializeFields(c);
            m_components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal int IndexOf(Component c) => m_components.IndexOf(c);

        internal IEnumerable<Component> Live => m_components.Where(c => !ReferenceEquals(c, null) && !c.m_destroyed);

        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(string type) => Live.FirstOrDefault(c => c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public Component[] GetComponents(Type type) => Components(type).ToArray();

        public T[] GetComponents<T>() => Components(typeof(T)).Cast<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        // Missing-script slots answer as null entries to the base types, as in Unity.
        IEnumerable<Component> Components(Type type) => m_components.Where(c =>
            ReferenceEquals(c, null) ? type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Object)
                                     : !c.m_destroyed && type.IsInstanceOfType(c));

        public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in Live.Where(type.IsInstanceOfType)) yield return c;
            foreach (var child in transform.m_children.ToArray())
                foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false) => GetComponentsInParent(type, includeInactive).FirstOrDefault();

        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => InParents(type, includeInactive).ToArray();

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParents(typeof(T), includeInactive).Cast<T>().ToArray();

        IEnumerable<Component> InParents(Type type, bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.Live.Where(type.IsInstanceOfType)) yield return c;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var c in Live.ToArray())
                received |= Engine.SendMessage(c, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>
        /// The options argument is ignored, so no error is logged when nothing in the hierarchy
        /// receives the message, unlike Unity with RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (var child in transform.m_children.ToArray())
                child.gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            var path = name.TrimStart('/').Split('/');
            foreach (var root in SceneData.AllRoots().Where(g => g.activeInHierarchy && g.name == path[0]))
            {
                var t = path.Length == 1 ? root.transform : root.transform.Find(string.Join("/", path, 1, path.Length - 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return FindObjectsOfType<GameObject>().FirstOrDefault(g => path.Length == 1 && g.name == name);
        }

        /// <summary>
        /// An undefined tag gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => FindObjectsOfType<GameObject>().Where(g => g.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            foreach (var child in transform.m_children.ToArray()) child.gameObject.DestroyNow();
            for (int i = m_components.Count - 1; i >= 1; i--)
                if (Object.IsAlive(m_components[i])) m_components[i].DestroyNow();
            transform.SetParent(null, false);
            transform.MarkDestroyed();
            MarkDestroyed();
        }

        internal GameObject Clone(Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(parent, map);
            foreach (var pair in map)
                if (pair.Key is Component src && !(src is Transform))
                    SerializedFields.CopyFields(src, pair.Value, map);
            if (parent == null) copy.name = name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Value is Component c && !(c is Transform)) Engine.ComponentAdded(c);
            return copy;
        }

        GameObject CloneTree(Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(name) { layer = layer, tag = tag, hideFlags = hideFlags, m_activeSelf = m_activeSelf };
            map[this] = go;
            map[transform] = go.transform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = transform.localPosition;
            go.transform.localRotation = transform.localRotation;
            go.transform.localScale = transform.localScale;
            foreach (var c in m_components.Skip(1))
            {
                if (!Object.IsAlive(c)) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_gameObject = go;
                cc.hideFlags = c.hideFlags;
                go.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in transform.m_children) child.gameObject.CloneTree(go.transform, map);
            return go;
        }
    }
}
