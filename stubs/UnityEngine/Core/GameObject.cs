// Stand-in for Unity's GameObject: components, activation with the Awake/OnEnable/OnDisable messages, tags, layers, scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject owns its component list, Transform first, and its activation flags; SetActive
    /// compares activeInHierarchy before and after and lets EngineHost send Awake/OnEnable or
    /// OnDisable to the subtree only when that changes. Prefab assets flip the flag silently.
    /// Component lookups skip destroyed components, and child and parent searches walk the
    /// Transform tree.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_IsAsset;
        [NonSerialized] internal int m_Scene;
        [NonSerialized] Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool addTransform)
        {
            m_Name = name ?? "";
            m_Scene = SceneManager.ActiveSceneHandle;
            m_Transform = new Transform();
            m_Components.Add(m_Transform);
            EngineHost.Attach(this, m_Transform);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept; Unity rejects layers outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted and CompareTag is a plain comparison; Unity reports an error for
        /// a tag not defined in the Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool CompareTag(string t) => tag == t;
        public Scene scene => new Scene(m_Scene);
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // A destroyed object is ignored here, where Unity throws MissingReferenceException.
            if (m_ActiveSelf == value || m_Destroyed) return;
            if (m_IsAsset) { m_ActiveSelf = value; return; }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) EngineHost.Activate(this); else EngineHost.Deactivate(this);
        }

        internal void ReplaceTransform(Transform t)
        {
            var old = m_Transform;
            t.m_GameObject = this;
            m_Components[m_Components.IndexOf(old)] = t;
            m_Transform = t;
            if (old.m_Parent != null) { old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t; t.m_Parent = old.m_Parent; }
            foreach (var c in old.m_Children) { c.m_Parent = t; t.m_Children.Add(c); }
            t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
            old.m_Destroyed = true;
        }

        internal void MoveToScene(int scene)
        {
            foreach (var t in m_Transform.SelfAndDescendants()) t.gameObject.m_Scene = scene;
        }

        // Components
        public Component AddComponent(Type componentType) => EngineHost.AddComponent(this, componentType);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public Component[] GetComponents(Type type) => m_Components.Where(c => type.IsInstanceOfType(c) && !c.m_Destroyed).ToArray();
        public T[] GetComponents<T>() => m_Components.Where(c => c is T && !c.m_Destroyed).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public void GetComponents(Type type, List<Component> results) { results.Clear(); results.AddRange(GetComponents(type)); }

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in m_Transform.m_Children.ToArray())
                foreach (var g in child.gameObject.Descendants(includeInactive)) yield return g;
        }
        internal IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => Descendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Descendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => Ancestors(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }

        // Messages
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (var g in Descendants(true).ToArray()) any |= Messages.Send(g, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        // Find
        public static GameObject Find(string name)
        {
            foreach (var go in EngineHost.LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains('/')) { var path = name.TrimStart('/'); if (go.transform.m_Parent == null && go.transform.Find(path.Substring(path.IndexOf('/') + 1)) is Transform t && go.name == path.Split('/')[0] && t.gameObject.activeInHierarchy) return t.gameObject; }
                else if (go.name == name) return go;
            }
            return null;
        }

        internal override void DestroyNow() => EngineHost.DestroyGameObject(this);
    }
}
