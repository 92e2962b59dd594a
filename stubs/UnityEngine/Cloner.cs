// Stand-in for the Unity engine (not available here): Instantiate, copying objects the way Unity serializes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Copies a GameObject with its children, tag, active flags and components.
    // Engine components: all their instance fields (value types, strings; Object references remapped); fields
    //   marked [NonSerialized] are runtime state and are not copied; other reference fields are left to AfterCopy.
    // Project components: created with their constructor (which runs), then their PUBLIC instance fields are copied
    //   when the type is serializable the Unity way (primitives, enums, strings, Unity structs, Object references,
    //   arrays and List<T> of those). A reference to something inside the copied hierarchy points to the copy.
    internal sealed class Cloner
    {
        readonly Dictionary<Object, Object> m_Map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        readonly List<(Component src, Component dst)> m_Pairs = new List<(Component, Component)>();

        internal Object Remap(Object o)
        {
            if (ReferenceEquals(o, null)) return null;
            return m_Map.TryGetValue(o, out Object c) ? c : o;
        }

        internal static Object Instantiate(Object original, Transform parent, bool withParent)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (ReferenceEquals(src, null)) throw new ArgumentException("Instantiate: cannot copy a " + original.GetType().Name);

            var cloner = new Cloner();
            GameObject copy = cloner.CopyTree(src);
            copy.name = src.name + "(Clone)";
            cloner.CopyComponentState();

            Transform ct = copy.m_Transform, st = src.m_Transform;
            if (withParent && !Object.IsNull(parent))
                ct.SetParentRaw(parent);                 // keeps the original's local values under the new parent
            else if (st.m_Parent != null)
            {
                ct.m_LocalPosition = st.position;        // a root copy of a child keeps its world placement
                ct.m_LocalRotation = st.rotation;
            }
            World.OnActivated(copy);                     // Awake for the copy's components if active in hierarchy
            return cloner.Remap(original);
        }

        GameObject CopyTree(GameObject src)
        {
            var go = new GameObject(src.name, false);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Tag = src.m_Tag;
            m_Map[src] = go;
            m_Map[src.m_Transform] = go.m_Transform;
            CopyTransform(src.m_Transform, go.m_Transform);
            foreach (Component c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component nc = go.AddComponentInternal(c.GetType(), false);
                m_Map[c] = nc;
                m_Pairs.Add((c, nc));
            }
            foreach (Transform child in src.m_Transform.m_Children.ToArray())
            {
                if (child.m_Destroyed) continue;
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
            for (Type t = src.GetType(); t != null && t != typeof(Behaviour) && t != typeof(MonoBehaviour)
                 && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AllDeclared))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    object v = f.GetValue(src);
                    if (f.FieldType.IsValueType || f.FieldType == typeof(string)) f.SetValue(dst, v);
                    else if (typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(dst, Remap((Object)v));
                }
            }
        }

        void CopyProjectFields(Component src, Component dst)
        {
            for (Type t = src.GetType(); t != null && !World.IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerializable(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src)));
                }
            }
        }

        static bool IsSerializable(Type t)
        {
            if (IsSerializableElement(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableElement(t.GetGenericArguments()[0]);
            return false;
        }

        static bool IsSerializableElement(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion)
            || t == typeof(Color) || t == typeof(Color32) || t == typeof(Rect);

        object CopyValue(object v)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return Remap(o);
                case Array a:
                {
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i)), i);
                    return na;
                }
                case IList list when v.GetType().IsGenericType:
                {
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list) nl.Add(CopyValue(item));
                    return nl;
                }
                default: return v;
            }
        }
    }
}
