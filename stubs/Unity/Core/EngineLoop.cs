// Stand-in for Unity (UnityEngine): lets the plug-in run here; not the engine.
// The frame loop that the host advances, the scene registry, Time and Debug.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // One frame: Start for new behaviours, FixedUpdate, Update, coroutines, LateUpdate, canvas update, end-of-frame
        // coroutines, due Destroy calls, then the input edges of the frame are cleared.
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Scene.Objects.RemoveAll(go => go.m_destroyed);
            Scene.Behaviours.RemoveAll(b => b.m_destroyed);
            MonoBehaviour[] behaviours = Scene.Behaviours.OrderBy(b => Scene.ExecutionOrder(b.GetType())).ToArray();
            foreach (MonoBehaviour b in behaviours)
                if (b.m_live && !b.m_started) { b.m_started = true; Scene.Call(b, "Start"); }
            // FixedUpdate runs exactly once per step here, whatever the delta. Unity runs it zero
            // or more times per frame, depending on how much time has built up against the fixed
            // time step.
            foreach (string phase in new[] { "FixedUpdate", "Update" })
                foreach (MonoBehaviour b in behaviours)
                    if (b.m_live && b.m_started) Scene.Call(b, phase);
            RunCoroutines(behaviours, endOfFrame: false);
            foreach (MonoBehaviour b in behaviours)
                if (b.m_live && b.m_started) Scene.Call(b, "LateUpdate");
            Canvas.ForceUpdateCanvases();
            RunCoroutines(behaviours, endOfFrame: true);
            var due = Scene.PendingDestroy.Where(p => p.time <= Time.time).ToList();
            Scene.PendingDestroy.RemoveAll(due.Contains);
            foreach ((Object obj, float _) in due) Object.DestroyImmediate(obj);
            Input.EndFrame();
        }

        // Destroys every live scene object and clears input and the registry; Time keeps running.
        public static void Reset()
        {
            foreach (GameObject go in Scene.Objects.ToArray())
                if (!go.m_destroyed && go.transform.m_parent == null) Object.DestroyImmediate(go);
            Scene.Objects.Clear();
            Scene.Behaviours.Clear();
            Scene.PendingDestroy.Clear();
            Input.Clear();
        }

        private static void RunCoroutines(MonoBehaviour[] behaviours, bool endOfFrame)
        {
            foreach (MonoBehaviour b in behaviours)
                if (!b.m_destroyed && b.gameObject.activeInHierarchy)
                    foreach (Coroutine c in b.m_coroutines.ToArray())
                        if (endOfFrame ? !c.m_done && c.WaitsForEndOfFrame : c.Ready) c.Advance();
        }
    }

    internal static class Scene
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float time)> PendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> s_orders = new Dictionary<Type, int>();

        internal static int ExecutionOrder(Type type)
        {
            if (!s_orders.TryGetValue(type, out int order))
                s_orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        // Calls a message method (Awake, Update, ...) by reflection, as Unity does; an exception is logged and the loop goes on.
        internal static void Call(Object target, string method)
        {
            Type type = target.GetType();
            if (!s_methods.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; info == null && t != null && t != typeof(Object); t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[(type, method)] = info;
            }
            if (info == null) return;
            try { info.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = 1f / 60f;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; } = 1f / 60f;
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// In this stub the value is fixed at 0.02 and cannot be set, unlike Unity. Nothing here
        /// uses it to pace FixedUpdate, because Step calls that once per frame.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // This advances by the step's delta, not by wall-clock time as in Unity, so it only
            // tracks the simulated frames.
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// The messages go to the process console in this stub rather than to the Unity log. Logs
        /// and warnings are written to standard output, and errors and exceptions to standard
        /// error.
        /// </summary>
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }
}
