// Stand-in for Unity (UnityEngine): lets the plug-in run here; not the engine. GameObject and its components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal bool m_inScene;
        [NonSerialized] internal bool m_activeSelf = true;

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when a tag that
        /// is not defined is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)))
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool rectTransform, bool inScene = true)
        {
            this.name = name;
            m_inScene = inScene;
            Transform transform = rectTransform ? new RectTransform() : new Transform();
            transform.m_gameObject = this;
            m_components.Add(transform);
            if (inScene) Scene.Objects.Add(this);
        }

        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_inScene && !m_destroyed && m_activeSelf && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            m_activeSelf = value;
            RefreshHierarchy();
        }

        // Brings every component below this object in line with its active/enabled state (Awake, OnEnable, OnDisable).
        internal void RefreshHierarchy()
        {
            foreach (Component c in m_components.ToArray())
                if (!m_destroyed) c.RefreshState();
            foreach (Transform child in transform.m_children.ToArray())
                if (!m_destroyed) child.gameObject.RefreshHierarchy();
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // Asking for a plain Transform gives back the existing one in this stub, unlike Unity,
            // which logs an error and returns null because the object already has a Transform.
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform)) ReplaceTransform();
                return transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            Component component = AttachComponent(componentType);
            component.RefreshState();
            return component;
        }

        internal Component AttachComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_gameObject = this;
            m_components.Add(component);
            if (component is MonoBehaviour behaviour && m_inScene) Scene.Behaviours.Add(behaviour);
            return component;
        }

        // A RectTransform takes the place of the Transform, keeping its pose, parent and children.
        private void ReplaceTransform()
        {
            Transform old = transform;
            var rect = new RectTransform { m_gameObject = this, m_parent = old.m_parent };
            rect.CopyLocalFrom(old);
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rect;
            foreach (Transform child in old.m_children) { child.m_parent = rect; rect.m_children.Add(child); }
            m_components[0] = rect;
            old.m_destroyed = true;
        }

        public Component GetComponent(Type type) => m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && IsAlive(c));
        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault(c => IsAlive(c as Object));
        public T[] GetComponents<T>() => m_components.OfType<T>().Where(c => IsAlive(c as Object)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Descendants(includeInactive).SelectMany(go => go.GetComponents<T>()).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Descendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => Ancestors(includeInactive).SelectMany(go => go.GetComponents<T>()).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive) => Ancestors(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

        // This object and everything below it, depth first; inactive objects only when asked for.
        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.m_children.ToArray())
                foreach (GameObject go in child.gameObject.Descendants(includeInactive))
                    yield return go;
        }

        private IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.m_parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        // ---- destroy ----

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            GameObject[] all = Descendants(true).ToArray();
            foreach (GameObject go in all)
                foreach (Component c in go.m_components.ToArray())
                    if (c.m_live) c.SetLive(false);
            foreach (GameObject go in all)
                foreach (Component c in go.m_components.ToArray())
                    if (c.m_awake && !c.m_destroyed) Scene.Call(c, "OnDestroy");
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_components) c.m_destroyed = true;
                go.m_destroyed = true;
            }
            transform.AttachTo(null);
        }
    }
}
