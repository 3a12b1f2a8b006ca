// Stand-in for UnityEngine.GameObject: a real headless hierarchy node with components, active flag, tag, layer
// and scene membership. Only the members the game calls.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a headless node's components, own active flag, tag and scene. Whether it counts as
    /// active walks up the parent chain, and component lookups skip destroyed components and,
    /// unless asked otherwise, inactive children. Objects built as templates stay out of the
    /// engine's scene list and are never active in the hierarchy.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;            // a Resources template: never in a scene, gets no messages
        internal SceneData m_Scene;
        string m_Tag = "Untagged";

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset, bool rect = false)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset) Engine.Register(this);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        /// <summary>
        /// Any int is stored here, unlike Unity, which logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public bool CompareTag(string t) => m_Tag == t;
        public Scene scene => new Scene(m_Scene);

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || m_IsAsset) return false;
                for (var t = m_Transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool parentActive = m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy;
            m_ActiveSelf = value;
            if (m_IsAsset || !parentActive) return;
            if (value) Engine.OnBecameActive(this); else Engine.OnBecameInactive(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(m_Transform is RectTransform)) m_Transform.ReplaceWith(new RectTransform());
                return m_Transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1 })
                    if (rt != null && !rt.IsAbstract && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            Events.UnityEventBase.CreateEmptyEvents(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { var l = new List<T>(); CollectComponents(l); return l.ToArray(); }
        internal void CollectComponents<T>(List<T> into)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) into.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        /// <summary>This object is always searched, active or not (Unity's rule); children only when active unless includeInactive.</summary>
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var child in m_Transform.m_Children)
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
                var r = child.m_GameObject.GetComponentInChildren(type, includeInactive);
                if (r != null) return r;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectInChildren(l, includeInactive); return l.ToArray(); }
        void CollectInChildren<T>(List<T> into, bool includeInactive)
        {
            CollectComponents(into);
            foreach (var child in m_Transform.m_Children)
                if (includeInactive || child.m_GameObject.m_ActiveSelf) child.m_GameObject.CollectInChildren(into, includeInactive);
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                var c = t.m_GameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        // ---- find ----
        /// <summary>Finds an active object by name, or by a path "a/b/c" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                // As Unity: a leading '/' starts at a root object; otherwise the path may start at any object.
                var rooted = name.StartsWith("/");
                var path = name.TrimStart('/');
                var first = path.Split('/')[0];
                foreach (var go in Engine.SceneObjects())
                    if ((!rooted || go.m_Transform.m_Parent == null) && go.name == first && go.activeInHierarchy)
                    {
                        var rest = path.Length > first.Length ? path.Substring(first.Length + 1) : "";
                        var t = rest.Length == 0 ? go.m_Transform : go.m_Transform.Find(rest);
                        if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
                    }
                return null;
            }
            foreach (var go in Engine.SceneObjects()) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.SceneObjects()) if (go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        internal void SetSceneRecursive(SceneData s)
        {
            m_Scene = s;
            foreach (var c in m_Transform.m_Children) c.m_GameObject.SetSceneRecursive(s);
        }
    }
}
