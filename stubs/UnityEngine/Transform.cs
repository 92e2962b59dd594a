// Stand-in for the Unity engine (not available here): Transform hierarchy and RectTransform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // World values compose through the parent chain as Unity's T*R*S matrices do for points;
    // lossyScale is the product of the local scales (rotation ignored there).
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Transform parent
        {
            set => SetParent(value);
        }

        // Keeps the world position, rotation and scale.
        public void SetParent(Transform newParent)
        {
            if (ReferenceEquals(newParent, m_Parent)) return;
            Vector3 wp = position;
            Quaternion wr = rotation;
            Vector3 ws = lossyScale;
            SetParentRaw(newParent);
            rotation = wr;
            position = wp;
            m_LocalScale = newParent == null ? ws : Vector3.InverseScale(ws, newParent.lossyScale);
            World.OnActivated(gameObject);
        }

        // Structure only: no world-position keeping, no activation (used while building copies and prefabs).
        internal void SetParentRaw(Transform newParent)
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = newParent;
            if (newParent != null) newParent.m_Children.Add(this);
        }

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 localEulerAngles => m_LocalRotation.ToEuler();

        public Vector3 position
        {
            get
            {
                Vector3 p = m_LocalPosition;
                for (Transform t = m_Parent; t != null; t = t.m_Parent)
                    p = t.m_LocalPosition + Quaternion.Rotate(t.m_LocalRotation, Vector3.Scale(t.m_LocalScale, p));
                return p;
            }
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPointInternal(value);
        }

        internal Vector3 InverseTransformPointInternal(Vector3 world)
        {
            if (m_Parent != null) world = m_Parent.InverseTransformPointInternal(world);
            return Vector3.InverseScale(Quaternion.Rotate(Quaternion.Inverse(m_LocalRotation), world - m_LocalPosition), m_LocalScale);
        }

        public Quaternion rotation
        {
            get
            {
                Quaternion r = m_LocalRotation;
                for (Transform t = m_Parent; t != null; t = t.m_Parent)
                    r = Quaternion.Mul(t.m_LocalRotation, r);
                return r;
            }
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Mul(Quaternion.Inverse(m_Parent.rotation), value);
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = m_LocalScale;
                for (Transform t = m_Parent; t != null; t = t.m_Parent)
                    s = Vector3.Scale(t.m_LocalScale, s);
                return s;
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        // Finds the child at a relative path ("A/B/C"), inactive children included;
        // what is missing is created empty (a placeholder for the missing scene/prefab content).
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in SplitPath(path))
            {
                Transform next = t.FindChild(part);
                if (next == null)
                {
                    next = new GameObject(part, t.gameObject.m_IsAsset).transform;
                    next.SetParentRaw(t);
                }
                t = next;
            }
            return t;
        }

        // Like Find, but returns null instead of creating.
        internal Transform FindExisting(string path)
        {
            Transform t = this;
            foreach (string part in SplitPath(path))
            {
                t = t.FindChild(part);
                if (t == null) return null;
            }
            return t;
        }

        internal Transform FindChild(string childName)
        {
            foreach (Transform c in m_Children)
                if (c.gameObject.name == childName) return c;
            return null;
        }

        internal static string[] SplitPath(string path) =>
            path.Split('/', StringSplitOptions.RemoveEmptyEntries);
    }

    // Every object's transform (layout is not done: anchors are not kept).
    public sealed class RectTransform : Transform
    {
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        // Anchors are not laid out here: anchoredPosition is localPosition's x, y.
        public Vector2 anchoredPosition
        {
            get => new Vector2(m_LocalPosition.x, m_LocalPosition.y);
            set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
        }

        public Vector2 sizeDelta
        {
            set => m_SizeDelta = value;
        }

        public Vector2 anchorMin { set { } }

        public Vector2 anchorMax { set { } }

        public Rect rect => new Rect(m_SizeDelta.x, m_SizeDelta.y);
    }
}
