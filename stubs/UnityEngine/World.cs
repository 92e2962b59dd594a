// Stand-in for the Unity engine (not available here): the scene registry, Awake/OnDestroy, destruction, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Everything live in the scene, in creation order. Prefab assets (GameObject.m_IsAsset) are never registered.
    // Objects are destroyed only at the end of a frame or at a scene load (the game's DestroyImmediate is in a path
    // for the editor), and leave these lists then: what they hold, and copies taken during a frame, is live.
    internal static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        static readonly Assembly s_EngineAssembly = typeof(World).Assembly;

        internal static bool IsEngineType(Type t) => t.Assembly == s_EngineAssembly;

        internal static void RegisterObject(GameObject go) => Objects.Add(go);

        internal static void RegisterComponent(Component c)
        {
            Components.Add(c);
            if (c is MonoBehaviour mb) Behaviours.Add(mb);
        }

        // The concrete engine type to add when GetComponent<T> finds nothing; null for project types and interfaces.
        internal static Type PlaceholderType(Type t)
        {
            if (!typeof(Component).IsAssignableFrom(t) || !IsEngineType(t)) return null;
            if (t == typeof(Renderer)) return typeof(MeshRenderer);
            if (t == typeof(Collider2D)) return typeof(BoxCollider2D);
            return t;
        }

        // ---- Awake: when added to an object active in hierarchy, else when it first becomes active ----

        internal static void AwakeIfActive(MonoBehaviour mb)
        {
            if (mb.m_AwakeCalled || !mb.m_GameObject.activeInHierarchy) return;
            mb.m_AwakeCalled = true;
            Messages.Send(mb, "Awake");
        }

        internal static void OnActivated(GameObject go)
        {
            if (go.activeInHierarchy) AwakeTree(go.m_Transform);
        }

        static void AwakeTree(Transform t)
        {
            GameObject go = t.gameObject;
            if (!go.m_ActiveSelf) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb) AwakeIfActive(mb);
            foreach (Transform child in t.m_Children.ToArray()) AwakeTree(child);
        }

        // Unity stops a behaviour's coroutines when its object is deactivated.
        internal static void OnDeactivated(GameObject go)
        {
            foreach (Coroutine co in Coroutines.ToArray())
                if (!co.m_Owner.m_GameObject.activeInHierarchy) EndCoroutine(co);
        }

        // ---- finding ----

        // The game asks for its own component types.
        internal static Object FindObjectOfType(Type type)
        {
            foreach (Component c in Components)
                if (type.IsInstanceOfType(c) && c.m_GameObject.activeInHierarchy) return c;
            return null;
        }

        // GameObject.Find: "A/B/C", first segment a root (else any scene object of that name), active or not.
        internal static GameObject FindGameObject(string path, bool create)
        {
            string[] parts = Transform.SplitPath(path);
            string rest = string.Join("/", parts, 1, parts.Length - 1);
            GameObject firstRoot = null;
            foreach (GameObject go in Objects)
            {
                if (go.m_Transform.m_Parent != null || go.name != parts[0]) continue;
                firstRoot ??= go;
                Transform t = go.m_Transform.FindExisting(rest);
                if (t != null) return t.gameObject;
            }
            foreach (GameObject go in Objects)
            {
                if (go.m_Transform.m_Parent == null || go.name != parts[0]) continue;
                Transform t = go.m_Transform.FindExisting(rest);
                if (t != null) return t.gameObject;
            }
            if (!create) return null;
            GameObject root = firstRoot ?? new GameObject(parts[0]);
            return root.m_Transform.Find(rest).gameObject;
        }

        // ---- destruction ----

        // The game destroys GameObjects and components (not transforms, not assets); null or a second request for
        // the same object does nothing (DestroyNow skips what is gone).
        internal static void Destroy(Object obj) => PendingDestroy.Add(obj);

        // Called by the frame loop at the end of each frame.
        internal static void ProcessPendingDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                Object[] batch = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else DestroyComponent((Component)obj);
        }

        static void DestroyGameObject(GameObject go)
        {
            var tree = new List<GameObject>();
            CollectTree(go.m_Transform, tree);
            // OnDestroy while everything is still alive (only for behaviours that got Awake, as in Unity).
            foreach (GameObject o in tree)
                foreach (Component c in o.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_AwakeCalled)
                        Messages.Send(mb, "OnDestroy");
            go.m_Transform.SetParentRaw(null);
            foreach (GameObject o in tree)
            {
                o.m_Destroyed = true;
                foreach (Component c in o.m_Components)
                {
                    c.m_Destroyed = true;
                    UnregisterComponent(c);
                }
                Objects.Remove(o);
            }
        }

        static void CollectTree(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform child in t.m_Children) CollectTree(child, list);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.m_AwakeCalled) Messages.Send(mb, "OnDestroy");
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
            UnregisterComponent(c);
        }

        static void UnregisterComponent(Component c)
        {
            Components.Remove(c);
            if (c is MonoBehaviour mb)
            {
                Behaviours.Remove(mb);
                foreach (Coroutine co in Coroutines.ToArray())
                    if (ReferenceEquals(co.m_Owner, mb)) EndCoroutine(co);
            }
        }

        // ---- coroutines ----

        // The game starts coroutines only on active objects.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine(owner, routine, methodName);
            Coroutines.Add(co);
            StepCoroutine(co);     // runs to the first yield at once, as Unity does
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in Coroutines.ToArray())
                if (ReferenceEquals(co.m_Owner, owner) && co.m_MethodName == methodName) EndCoroutine(co);
        }

        static void EndCoroutine(Coroutine co)
        {
            co.m_Done = true;
            Coroutines.Remove(co);
        }

        static void StepCoroutine(Coroutine co)
        {
            co.m_LastStepFrame = Time.frameCount;
            co.m_WakeTime = float.NegativeInfinity;
            bool more;
            try { more = co.m_Routine.MoveNext(); }
            catch (Exception e) { EngineLoop.LogException(e); more = false; }
            if (co.m_Done) return;                       // stopped from inside
            if (!more) { EndCoroutine(co); return; }
            if (co.m_Routine.Current is WaitForSeconds w) co.m_WakeTime = Time.s_Time + w.m_Seconds;
        }

        // Called by the frame loop once per frame: `yield return null` resumes the next frame,
        // WaitForSeconds when game time has reached its end.
        internal static void TickCoroutines()
        {
            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_LastStepFrame == Time.frameCount) continue;
                if (Time.s_Time + 1e-4f < co.m_WakeTime) continue;
                StepCoroutine(co);
            }
        }
    }

    // Messages (Awake, Update, OnTriggerEnter2D...) and coroutine methods started by name, found by name on the
    // class and its base classes, private ones included; cached per type.
    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_Cache = new Dictionary<(Type, string, Type), MethodInfo>();

        // argType: the type of the single argument, or null for a message without argument.
        internal static MethodInfo Find(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            if (!s_Cache.TryGetValue(key, out MethodInfo m)) s_Cache[key] = m = Search(type, name, argType);
            return m;
        }

        static MethodInfo Search(Type type, string name, Type argType)
        {
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(Declared))
                {
                    if (mi.Name != name) continue;
                    ParameterInfo[] ps = mi.GetParameters();
                    if (argType == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType))
                        return mi;
                }
            }
            return null;
        }

        // Calls the message if the component's class has it. Exceptions are logged, never thrown (the loop goes on).
        internal static bool Send(Component target, string name, object arg = null, Type argType = null)
        {
            MethodInfo m = Find(target.GetType(), name, argType);
            if (m == null) return false;
            try { m.Invoke(target, argType == null ? null : new[] { arg }); }
            catch (TargetInvocationException e) { EngineLoop.LogException(e); }
            return true;
        }
    }
}
