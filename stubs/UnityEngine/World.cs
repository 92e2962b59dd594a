// Stand-in for the Unity engine (not available here): the scene registry, Awake/OnDestroy, destruction, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Everything live in the scene, in creation order. Prefab assets (GameObject.m_IsAsset) are never registered.
    internal static class World
    {
        [ThreadStatic] internal static GameObject s_Constructing;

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
            if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
            if (t == typeof(Renderer)) return typeof(MeshRenderer);
            if (t == typeof(Collider2D)) return typeof(BoxCollider2D);
            return t.IsAbstract ? null : t;
        }

        // ---- Awake: when added to an object active in hierarchy, else when it first becomes active ----

        internal static void AwakeIfActive(MonoBehaviour mb)
        {
            if (mb.m_AwakeCalled || mb.m_Destroyed) return;
            GameObject go = mb.m_GameObject;
            if (go.m_IsAsset || !go.activeInHierarchy) return;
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
            if (!go.m_ActiveSelf || go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && ReferenceEquals(mb.m_GameObject, go)) AwakeIfActive(mb);
            foreach (Transform child in t.m_Children.ToArray())
                if (ReferenceEquals(child.m_Parent, t)) AwakeTree(child);
        }

        // Unity stops a behaviour's coroutines when its object is deactivated.
        internal static void OnDeactivated(GameObject go)
        {
            foreach (Coroutine co in Coroutines.ToArray())
                if (!co.m_Owner.m_GameObject.activeInHierarchy) EndCoroutine(co);
        }

        // ---- finding ----

        internal static Object FindObjectOfType(Type type)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in Objects)
                    if (!go.m_Destroyed && go.activeInHierarchy) return go;
                return null;
            }
            foreach (Component c in Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c) && c.m_GameObject.activeInHierarchy) return c;
            return null;
        }

        // GameObject.Find: "A/B/C", first segment a root (else any scene object of that name), active or not.
        internal static GameObject FindGameObject(string path, bool create)
        {
            string[] parts = Transform.SplitPath(path);
            if (parts.Length == 0) return null;
            string rest = string.Join("/", parts, 1, parts.Length - 1);
            GameObject firstRoot = null;
            foreach (GameObject go in Objects)
            {
                if (go.m_Destroyed || go.m_Transform.m_Parent != null || go.name != parts[0]) continue;
                firstRoot ??= go;
                Transform t = go.m_Transform.FindExisting(rest);
                if (t != null) return t.gameObject;
            }
            foreach (GameObject go in Objects)
            {
                if (go.m_Destroyed || go.m_Transform.m_Parent == null || go.name != parts[0]) continue;
                Transform t = go.m_Transform.FindExisting(rest);
                if (t != null) return t.gameObject;
            }
            if (!create) return null;
            GameObject root = firstRoot ?? new GameObject(parts[0]);
            return root.m_Transform.Find(rest).gameObject;
        }

        // ---- destruction ----

        internal static void Destroy(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                if (go.m_PendingDestroy) return;
                go.m_PendingDestroy = true;
                PendingDestroy.Add(go);
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component c)
            {
                if (!PendingDestroy.Contains(c)) PendingDestroy.Add(c);
            }
            else
                obj.m_Destroyed = true;
        }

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
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            var tree = new List<GameObject>();
            CollectTree(go.m_Transform, tree);
            // OnDestroy while everything is still alive (only for behaviours that got Awake, as in Unity).
            foreach (GameObject o in tree)
                foreach (Component c in o.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_AwakeCalled && !mb.m_Destroyed)
                        Messages.Send(mb, "OnDestroy");
            if (go.m_Destroyed) return;
            go.m_Transform.SetParentRaw(null);
            foreach (GameObject o in tree)
            {
                o.m_Destroyed = true;
                o.m_PendingDestroy = false;
                foreach (Component c in o.m_Components)
                {
                    c.m_Destroyed = true;
                    UnregisterComponent(c);
                }
                if (!o.m_IsAsset) Objects.Remove(o);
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
            if (c.m_Destroyed) return;
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
            UnregisterComponent(c);
        }

        static void UnregisterComponent(Component c)
        {
            if (c.m_GameObject.m_IsAsset) return;
            Components.Remove(c);
            if (c is MonoBehaviour mb)
            {
                Behaviours.Remove(mb);
                foreach (Coroutine co in Coroutines.ToArray())
                    if (ReferenceEquals(co.m_Owner, mb)) EndCoroutine(co);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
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
            co.m_WaitFor = null;
            co.m_WaitOp = null;
            bool more;
            try { more = co.m_Routine.MoveNext(); }
            catch (Exception e) { EngineLoop.LogException(e); more = false; }
            if (co.m_Done) return;                       // stopped from inside
            if (!more) { EndCoroutine(co); return; }
            switch (co.m_Routine.Current)
            {
                case WaitForSeconds w: co.m_WakeTime = Time.s_Time + w.m_Seconds; break;
                case Coroutine other: co.m_WaitFor = other; break;
                case AsyncOperation op: co.m_WaitOp = op; break;
            }
        }

        // Called by the frame loop once per frame: `yield return null` resumes the next frame,
        // WaitForSeconds when game time has reached its end.
        internal static void TickCoroutines()
        {
            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (Object.IsNull(co.m_Owner)) { EndCoroutine(co); continue; }
                if (co.m_LastStepFrame == Time.frameCount) continue;
                if (co.m_WaitFor != null && !co.m_WaitFor.m_Done) continue;
                if (co.m_WaitOp != null && !co.m_WaitOp.m_IsDone) continue;
                if (Time.s_Time + 1e-4f < co.m_WakeTime) continue;
                StepCoroutine(co);
            }
        }
    }

    // Messages (Awake, Update, OnTriggerEnter2D...) found by name on the class and its base classes,
    // private ones included; cached per type.
    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_Cache = new Dictionary<(Type, string, Type), MethodInfo>();

        // argType: the type of the single argument, or null for a message without argument.
        // A one-argument message may also be received by a method without parameters (as in Unity).
        internal static MethodInfo Find(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            if (s_Cache.TryGetValue(key, out MethodInfo m)) return m;
            m = Search(type, name, argType);
            if (m == null && argType != null) m = Search(type, name, null);
            s_Cache[key] = m;
            return m;
        }

        static MethodInfo Search(Type type, string name, Type argType)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(Declared))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = mi.GetParameters();
                    if (argType == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType))
                        return mi;
                }
            }
            return null;
        }

        internal static bool Has(Type type, string name, Type argType = null) => Find(type, name, argType) != null;

        // Calls the message if the component's class has it. Exceptions are logged, never thrown (the loop goes on).
        internal static bool Send(Component target, string name, object arg = null, Type argType = null)
        {
            if (argType == null && arg != null) argType = arg.GetType();
            MethodInfo m = Find(target.GetType(), name, argType);
            if (m == null) return false;
            try { m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { EngineLoop.LogException(e.InnerException ?? e); }
            return true;
        }

        internal static MethodInfo FindCoroutineMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(Declared))
                    if (mi.Name == name && mi.GetParameters().Length == 0 && typeof(IEnumerator).IsAssignableFrom(mi.ReturnType))
                        return mi;
            return null;
        }
    }
}
