// Stand-in for Unity (UnityEngine): lets the plug-in run here; not the engine.
// UnityEngine.Object with Unity's null semantics, Instantiate (hierarchy clone with references remapped) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

    // Behaviours with a lower order run first within each phase of a frame (0 when not given).
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }
        public int order { get; }
    }

    // Adding a component first adds the components it requires (a RectTransform replaces the Transform).
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    public class Object
    {
        private static int s_nextInstanceId;

        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] private int m_instanceId;
        [NonSerialized] private string m_name;

        public virtual string name { get => m_name ?? ""; set => m_name = value; }

        /// <summary>
        /// IDs are handed out on first call, counting up from 1, so they follow the order in which
        /// objects are asked. Unity gives every object its ID when it is created.
        /// </summary>
        public int GetInstanceID() => m_instanceId != 0 ? m_instanceId : m_instanceId = ++s_nextInstanceId;
        public override int GetHashCode() => GetInstanceID();
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override string ToString() => $"{name} ({GetType().FullName})";

        internal static bool IsAlive(Object o) => (object)o != null && !o.m_destroyed;

        // Unity: a destroyed object equals null; two live objects are equal only when they are the same object.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null, yNull = (object)y == null;
            if (xNull && yNull) return true;
            if (yNull) return !IsAlive(x);
            if (xNull) return !IsAlive(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---- Destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            Scene.PendingDestroy.Add((obj, Time.time + Mathf.Max(0f, t)));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            obj.DestroyNow();
        }

        // Runs the destroy callbacks of this object and marks it dead.
        internal virtual void DestroyNow() => m_destroyed = true;

        /// <summary>
        /// Does nothing in this stub. Unity moves the object to a scene that survives scene loads;
        /// here the object stays where it is.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)InstantiateCore(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)InstantiateCore(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)InstantiateCore(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)InstantiateCore(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)InstantiateCore(original, parent, false, position, rotation);

        private static Object InstantiateCore(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { Scene.Call(copy, "Awake"); Scene.Call(copy, "OnEnable"); }
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) Cloner.CopyFields(from, pair.Value, map);
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, worldPositionStays);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            clone.RefreshHierarchy();
            return original is GameObject ? clone : map[original];
        }

        // Creates the GameObjects and components of the copy; Awake waits until the whole copy is placed.
        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform) { tag = source.tag, layer = source.layer };
            copy.m_activeSelf = source.m_activeSelf;
            copy.transform.CopyLocalFrom(source.transform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.m_components)
                if (!(c is Transform) && IsAlive(c)) map[c] = copy.AttachComponent(c.GetType());
            foreach (Transform child in source.transform.m_children.ToArray())
                CloneTree(child.gameObject, map).transform.AttachTo(copy.transform);
            return copy;
        }

        // Copies a non-scene object (ScriptableObject, texture, material, ...).
        internal virtual Object CloneAsset()
        {
            Object copy = Cloner.CreateInstance(GetType()) as Object;
            Cloner.CopyFields(this, copy, null);
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Scene.Call(so, "Awake");
            Scene.Call(so, "OnEnable");
            return so;
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            Scene.Call(this, "OnDisable");
            Scene.Call(this, "OnDestroy");
            m_destroyed = true;
        }
    }

    // Field copy for Instantiate, close to what Unity's serializer carries over: every instance field except
    // [NonSerialized] ones and delegates; references into the copied hierarchy point to the copies; arrays, lists and
    // [Serializable] classes are copied deeply; other objects that the constructor already made stay fresh.
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> s_holdsReferences = new Dictionary<Type, bool>();
        private static readonly object Keep = new object();

        internal static object CreateInstance(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);

        /// <summary>
        /// Collects every instance field of the type and its bases, private ones included, unless
        /// it is marked [NonSerialized]. Unity's Instantiate carries over only public or
        /// [SerializeField] fields of serializable types, so private state that Unity would reset
        /// is copied here.
        /// </summary>
        private static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false)) list.Add(f);
            return s_fields[type] = list.ToArray();
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                object value = Copy(f.GetValue(from), f.GetValue(to), map, depth);
                if (value != Keep) f.SetValue(to, value);
            }
        }

        private static bool HoldsReferences(Type t)
        {
            if (s_holdsReferences.TryGetValue(t, out bool holds)) return holds;
            s_holdsReferences[t] = false;
            return s_holdsReferences[t] = !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal)
                && Fields(t).Any(f => !f.FieldType.IsValueType || (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && HoldsReferences(f.FieldType)));
        }

        private static bool IsDeep(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);

        private static object CopyItem(object item, Dictionary<Object, Object> map, int depth) =>
            Copy(item, null, map, depth + 1) is var copy && copy == Keep ? item : copy;

        private static object Copy(object value, object fresh, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Delegate _: return Keep;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return value;
            if (t.IsArray)
            {
                var source = (Array)value;
                Array array = Array.CreateInstance(t.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++) array.SetValue(CopyItem(source.GetValue(i), map, depth), i);
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(CopyItem(item, map, depth));
                return list;
            }
            if (t.IsValueType ? HoldsReferences(t) : IsDeep(t))
            {
                object copy = t.IsValueType ? value : CreateInstance(t);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            // A non-deep object that the fresh copy already holds is kept. When the constructor
            // left that field null, the original's reference is copied, so both copies share one
            // object; Unity would leave such a field at its default.
            return fresh != null && !t.IsValueType ? Keep : value;
        }
    }
}
