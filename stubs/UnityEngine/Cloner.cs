// Stand-in for the Unity engine (not available here): Instantiate, copying objects the way Unity serializes them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Copies a GameObject with its children, tag, active flags and components.
    // Engine components: all their instance fields (value types, strings; Object references remapped); other
    //   reference fields are left to AfterCopy.
    // Project components: created with their constructor (which runs), then their PUBLIC instance fields of
    //   primitive, enum, string and Object reference types are copied (the game's components have no other
    //   serialized fields). A reference to something inside the copied hierarchy points to the copy.
    internal sealed class Cloner
    {
        readonly Dictionary<Object, Object> m_Map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        readonly List<(Component src, Component dst)> m_Pairs = new List<(Component, Component)>();

        internal Object Remap(Object o)
        {
            if (ReferenceEquals(o, null)) return null;
            return m_Map.TryGetValue(o, out Object c) ? c : o;
        }

        // The game copies only GameObjects.
        internal static Object Instantiate(Object original, Transform parent)
        {
            var src = (GameObject)original;
            var cloner = new Cloner();
            GameObject copy = cloner.CopyTree(src);
            copy.name = src.name + "(Clone)";
            cloner.CopyComponentState();

            Transform ct = copy.m_Transform, st = src.m_Transform;
            if (parent != null)
                ct.SetParentRaw(parent);                 // keeps the original's local values under the new parent
            else if (st.m_Parent != null)
            {
                ct.m_LocalPosition = st.position;        // a root copy of a child keeps its world placement
                ct.m_LocalRotation = st.rotation;
            }
            World.OnActivated(copy);                     // Awake for the copy's components if active in hierarchy
            return copy;
        }

        GameObject CopyTree(GameObject src)
        {
            var go = new GameObject(src.name, false);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Tag = src.m_Tag;
            m_Map[src] = go;
            m_Map[src.m_Transform] = go.m_Transform;
            CopyTransform(src.m_Transform, go.m_Transform);
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                Component nc = go.AddComponentInternal(c.GetType(), false);
                m_Map[c] = nc;
                m_Pairs.Add((c, nc));
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                GameObject cc = CopyTree(child.gameObject);
                cc.m_Transform.SetParentRaw(go.m_Transform);
            }
            return go;
        }

        static void CopyTransform(RectTransform s, RectTransform d)
        {
            d.m_LocalPosition = s.m_LocalPosition;
            d.m_LocalRotation = s.m_LocalRotation;
            d.m_LocalScale = s.m_LocalScale;
            d.m_SizeDelta = s.m_SizeDelta;
        }

        void CopyComponentState()
        {
            foreach ((Component src, Component dst) in m_Pairs)
            {
                if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
                if (World.IsEngineType(src.GetType()))
                {
                    CopyEngineFields(src, dst);
                    dst.AfterCopy(src, this);
                }
                else
                    CopyProjectFields(src, dst);
            }
        }

        const BindingFlags AllDeclared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        void CopyEngineFields(Component src, Component dst)
        {
            for (Type t = src.GetType(); t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AllDeclared))
                {
                    if (f.IsInitOnly) continue;
                    object v = f.GetValue(src);
                    if (f.FieldType.IsValueType || f.FieldType == typeof(string)) f.SetValue(dst, v);
                    else if (typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(dst, Remap((Object)v));
                }
            }
        }

        void CopyProjectFields(Component src, Component dst)
        {
            for (Type t = src.GetType(); !World.IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !IsSerializable(f.FieldType)) continue;
                    object v = f.GetValue(src);
                    f.SetValue(dst, v is Object o ? Remap(o) : v);
                }
            }
        }

        static bool IsSerializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t);
    }
}
