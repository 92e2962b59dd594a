// Stand-in for the Unity engine (not available here): Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object, GameObject and component classes: scene objects and their
    /// components register with World when made, a destroyed object compares equal to null, and a
    /// missing engine component that is asked for is added blank.
    /// </summary>
    public class Object
    {
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        // A destroyed object compares equal to null, as in Unity.
        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_Destroyed;
        }

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent);

        // Takes effect at the end of the frame (World.ProcessPendingDestroys, driven by the frame loop).
        public static void Destroy(Object obj) => World.Destroy(obj);

        public static void DestroyImmediate(Object obj) => World.DestroyNow(obj);

        // The game passes root GameObjects.
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).m_DontDestroyOnLoad = true;

        public static Object FindObjectOfType(Type type) => World.FindObjectOfType(type);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal RectTransform m_Transform;
        internal bool m_ActiveSelf = true;
        internal string m_Tag = "Untagged";
        internal bool m_IsAsset;              // part of a prefab/asset: not in the scene, no messages
        internal bool m_DontDestroyOnLoad;

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Transform = new RectTransform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset)
            {
                World.RegisterObject(this);
                World.RegisterComponent(m_Transform);
            }
        }

        // "A/B/C", first segment a root (else any scene object of that name), active or not;
        // what is missing is created empty (a placeholder for the missing scene content).
        public static GameObject Find(string name) => World.FindGameObject(name, true);

        public GameObject gameObject => this;

        public Transform transform => m_Transform;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_IsAsset || m_Destroyed) return false;
                for (Transform t = m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            if (value) World.OnActivated(this);
            else World.OnDeactivated(this);
        }

        /// <summary>
        /// Only a setter, and any string is kept; Unity also has a getter and throws for a tag that
        /// is not defined.
        /// </summary>
        public string tag
        {
            set => m_Tag = value;
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        /// <summary>
        /// Adds a blank component of an engine type when none is found, where Unity returns null; a
        /// type World gives no placeholder for still yields null.
        /// </summary>
        public T GetComponent<T>() => (T)(object)GetComponentOrPlaceholder(typeof(T));

        public T GetComponentInChildren<T>()
        {
            Component c = FindInChildren(m_Transform, typeof(T));
            // As with GetComponent, a miss adds a placeholder to this object, where Unity returns
            // null.
            if (ReferenceEquals(c, null)) c = PlaceholderFor(typeof(T));
            return (T)(object)c;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            CollectInChildren(m_Transform, typeof(T), list);
            return list.ToArray();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponentInternal(typeof(T), true);

        // ---- internals shared with the rest of the stand-in ----

        internal Component FindComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        internal Component GetComponentOrPlaceholder(Type type)
        {
            Component c = FindComponent(type);
            if (!ReferenceEquals(c, null)) return c;
            return PlaceholderFor(type);
        }

        // Engine component types are added blank when asked for and missing (the scenes/prefabs are not here).
        internal Component PlaceholderFor(Type type)
        {
            Type concrete = World.PlaceholderType(type);
            if (concrete == null) return null;
            return AddComponentInternal(concrete, true);
        }

        static Component FindInChildren(Transform t, Type type)
        {
            Component c = t.gameObject.FindComponent(type);
            if (!ReferenceEquals(c, null)) return c;
            foreach (Transform child in t.m_Children)
            {
                if (!child.gameObject.m_ActiveSelf) continue;
                c = FindInChildren(child, type);
                if (!ReferenceEquals(c, null)) return c;
            }
            return null;
        }

        static void CollectInChildren<T>(Transform t, Type type, List<T> list)
        {
            foreach (Component c in t.gameObject.m_Components)
                if (type.IsInstanceOfType(c)) list.Add((T)(object)c);
            foreach (Transform child in t.m_Children)
                if (child.gameObject.m_ActiveSelf) CollectInChildren(child, type, list);
        }

        internal Component AddComponentInternal(Type type, bool awake)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (!m_IsAsset) World.RegisterComponent(c);
            if (awake && c is MonoBehaviour mb) World.AwakeIfActive(mb);
            return c;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public override string name
        {
            get => m_GameObject.name;
            set => m_GameObject.name = value;
        }

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject.m_Transform;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        // Instantiate: called on the copy after its fields were copied from the original (engine types only).
        internal virtual void AfterCopy(Component original, Cloner cloner) { }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        /// <summary>
        /// Setting this only stores the flag; unlike Unity, no OnEnable or OnDisable message is
        /// sent.
        /// </summary>
        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        internal bool isActiveAndEnabled => m_Enabled && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Runtime state for the frame loop (never copied by Instantiate).
        internal bool m_AwakeCalled;
        internal bool m_Started;
        internal int m_AddedFrame = Time.frameCount;

        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, null);
            return World.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }

        public void StopCoroutine(string methodName) => World.StopCoroutines(this, methodName);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    // Yields are WaitForSeconds (the game's only one) or anything else for the next frame.
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_MethodName;
        internal bool m_Done;
        internal float m_WakeTime;           // WaitForSeconds: resume when Time.s_Time >= this
        internal int m_LastStepFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
        }
    }

    // Only declared by the game (no async loading here): never made.
    public class AsyncOperation
    {
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which reports loading progress.
        /// </summary>
        public float progress => 0f;
    }
}
