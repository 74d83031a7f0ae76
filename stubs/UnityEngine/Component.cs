// Stand-in for Unity's Component, Behaviour and MonoBehaviour: components forward to their GameObject;
// Behaviour.enabled drives OnEnable/OnDisable; MonoBehaviour runs coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;

        public Transform transform => m_gameObject?.transform;

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public bool CompareTag(string t) => gameObject.CompareTag(t);

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentInChildren(type, includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => gameObject.GetComponentInParent(type, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => gameObject.GetComponentsInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(methodName, parameter, options);

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                Debug.LogError("Can't destroy Transform component. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            base.DestroyNow();
            m_gameObject?.m_components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Message state: Awake delivered, OnEnable delivered (and not yet OnDisable), Start delivered.
        internal bool m_awoken, m_onEnabled, m_started;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        public bool runInEditMode { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Engine.FindMessage(GetType(), methodName, value == null ? 0 : 1);
            return m == null ? null : Coroutine.Start(this, (IEnumerator)m.Invoke(this, value == null ? null : new[] { value }), methodName);
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopCoroutine(IEnumerator routine) => m_coroutines.Find(c => c.Routine == routine)?.Stop();

        public void StopCoroutine(string methodName) => m_coroutines.FindAll(c => c.MethodName == methodName).ForEach(c => c.Stop());

        public void StopAllCoroutines()
        {
            foreach (var c in m_coroutines.ToArray()) c.Stop();
        }

        /// <summary>
        /// Invoke runs here as a coroutine named "&lt;Invoke&gt;", so StopAllCoroutines and
        /// StopCoroutine("&lt;Invoke&gt;") cancel it. In Unity, Invoke is kept apart from
        /// coroutines and only CancelInvoke stops it.
        /// </summary>
        public void Invoke(string methodName, float time) => Coroutine.Start(this, Later(methodName, time, -1f), "<Invoke>");

        IEnumerator Later(string methodName, float time, float repeat)
        {
            yield return new WaitForSeconds(time);
            do
            {
                Engine.SendMessage(this, methodName);
                if (repeat >= 0) yield return new WaitForSeconds(repeat);
            } while (repeat >= 0);
        }

    }
}
