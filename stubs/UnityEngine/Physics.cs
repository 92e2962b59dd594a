// Stand-in for the Unity engine (not available here): colliders, rigidbodies, 2D physics step, 3D raycasts (boxes, rotation ignored).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal bool m_IsTrigger;

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        // World-space box; false if the collider has no area.
        internal virtual bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            Vector3 p = transform.position;
            min = max = new Vector2(p.x, p.y);
            return false;
        }
    }

    // World box = transform.position + offset * lossyScale, size * |lossyScale|.
    public sealed class BoxCollider2D : Collider2D
    {
        internal Vector2 m_Size = new Vector2(1f, 1f);
        internal Vector2 m_Offset;

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        public Vector2 offset
        {
            get => m_Offset;
            set => m_Offset = value;
        }

        internal override bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            Vector3 p = transform.position, s = transform.lossyScale;
            float cx = p.x + m_Offset.x * s.x, cy = p.y + m_Offset.y * s.y;
            float hx = m_Size.x * System.Math.Abs(s.x) * 0.5f, hy = m_Size.y * System.Math.Abs(s.y) * 0.5f;
            min = new Vector2(cx - hx, cy - hy);
            max = new Vector2(cx + hx, cy + hy);
            return true;
        }
    }

    public sealed class Collision2D
    {
        readonly GameObject m_GameObject;
        readonly Collider2D m_Collider;

        internal Collision2D(GameObject other, Collider2D otherCollider)
        {
            m_GameObject = other;
            m_Collider = otherCollider;
        }

        // The other object and its collider.
        public GameObject gameObject => m_GameObject;
        public Collider2D collider => m_Collider;
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2,
    }

    public sealed class Rigidbody2D : Component
    {
        internal RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        internal float m_GravityScale = 1f;
        internal Vector2 m_Velocity;

        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set => m_BodyType = value;
        }

        public float gravityScale
        {
            get => m_GravityScale;
            set => m_GravityScale = value;
        }

        public Vector2 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }
    }

    public class Collider : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        internal virtual bool GetWorldBox(out Vector3 min, out Vector3 max)
        {
            min = max = transform.position;
            return false;
        }
    }

    public sealed class BoxCollider : Collider
    {
        internal Vector3 m_Center;
        internal Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        public Vector3 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override bool GetWorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 p = transform.position, s = transform.lossyScale;
            Vector3 c = p + Vector3.Scale(m_Center, s);
            var h = new Vector3(m_Size.x * System.Math.Abs(s.x) * 0.5f, m_Size.y * System.Math.Abs(s.y) * 0.5f, m_Size.z * System.Math.Abs(s.z) * 0.5f);
            min = c - h;
            max = c + h;
            return true;
        }
    }

    public struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction;
        }

        public Vector3 origin => m_Origin;
        public Vector3 direction => m_Direction;
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Collider collider => m_Collider;
        public Transform transform => Object.IsNull(m_Collider) ? null : m_Collider.transform;
    }

    // A ray (from Camera.ScreenPointToRay, along +z) hits every enabled 3D collider on an object active in
    // hierarchy whose world box holds the ray's (x, y). Nearest = smallest box min z.
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            List<(float z, Collider c)> hits = Hits(ray);
            hitInfo = default;
            if (hits.Count == 0) return false;
            hitInfo.m_Collider = hits[0].c;
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            List<(float z, Collider c)> hits = Hits(ray);
            var result = new RaycastHit[hits.Count];
            for (int i = 0; i < hits.Count; i++) result[i].m_Collider = hits[i].c;
            return result;
        }

        static List<(float z, Collider c)> Hits(Ray ray)
        {
            var hits = new List<(float z, Collider c)>();
            Vector3 o = ray.origin;
            foreach (Component comp in World.Components)
            {
                if (!(comp is Collider col) || col.m_Destroyed || !col.m_Enabled || !col.m_GameObject.activeInHierarchy) continue;
                if (!col.GetWorldBox(out Vector3 min, out Vector3 max)) continue;
                if (o.x >= min.x && o.x <= max.x && o.y >= min.y && o.y <= max.y) hits.Add((min.z, col));
            }
            // stable sort by z (List.Sort is not stable)
            var ordered = new List<(float z, Collider c)>(hits.Count);
            foreach ((float z, Collider c) h in hits)
            {
                int i = ordered.Count;
                while (i > 0 && ordered[i - 1].z > h.z) i--;
                ordered.Insert(i, h);
            }
            return ordered;
        }
    }

    // The 2D physics step, run by the frame loop once per frame with Time.deltaTime (nothing at timeScale 0).
    // 1. Dynamic bodies fall: v.y -= 9.81 * gravityScale * dt, position += v * dt.
    // 2. Resting, bottom-up (bodies sorted by y, then creation order): a dynamic body whose box overlaps a non-trigger
    //    collider's box, with its center not below the other's center, is put on top of it (boxes touch) and v.y = 0;
    //    repeated (re-sorting) until nothing moves, so a stack settles in one frame and a rising board (moved by
    //    code) pushes resting bodies up. The body's box is the union of its own object's enabled non-trigger
    //    colliders; its own object's and children's colliders are no obstacles. No horizontal resolution.
    //    Kinematic and Static bodies are not moved.
    // 3. Contacts, for every pair of enabled colliders on different objects active in hierarchy, in creation order:
    //    a trigger involved and the boxes overlap strictly -> OnTriggerEnter2D the first frame, OnTriggerStay2D later;
    //    no trigger and the boxes overlap or touch (within 0.01) -> OnCollisionEnter2D once when the contact starts.
    //    Sent to every MonoBehaviour on both objects (disabled ones too, as in Unity), each getting the other's
    //    collider (Collision2D: the other object and collider). A pair is skipped if one of its colliders was
    //    disabled, deactivated or destroyed by an earlier message of the same step.
    internal static class Physics2DWorld
    {
        const float Gravity = 9.81f;
        const float TouchDistance = 0.01f;
        const float Epsilon = 1e-5f;

        sealed class PairComparer : IEqualityComparer<(Collider2D, Collider2D)>
        {
            public bool Equals((Collider2D, Collider2D) x, (Collider2D, Collider2D) y) =>
                ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2);

            public int GetHashCode((Collider2D, Collider2D) p) =>
                RuntimeHelpers.GetHashCode(p.Item1) * 31 + RuntimeHelpers.GetHashCode(p.Item2);
        }

        // Pairs in contact after the last step: true = trigger contact, false = collision contact.
        static Dictionary<(Collider2D, Collider2D), bool> s_Contacts = new Dictionary<(Collider2D, Collider2D), bool>(new PairComparer());

        struct Box
        {
            public Vector2 Min, Max;
            public float CenterY => (Min.y + Max.y) * 0.5f;
        }

        static bool Live(Collider2D c) => !c.m_Destroyed && c.m_Enabled && c.m_GameObject.activeInHierarchy;

        static bool Overlap(Box a, Box b, float margin) =>
            a.Min.x < b.Max.x + margin && b.Min.x < a.Max.x + margin &&
            a.Min.y < b.Max.y + margin && b.Min.y < a.Max.y + margin;

        internal static void Step(float dt)
        {
            if (dt <= 0f) return;
            MoveBodies(dt);
            Contacts();
        }

        static void MoveBodies(float dt)
        {
            var bodies = new List<Rigidbody2D>();
            foreach (Component c in World.Components)
                if (c is Rigidbody2D rb && !rb.m_Destroyed && rb.m_BodyType == RigidbodyType2D.Dynamic && rb.m_GameObject.activeInHierarchy)
                    bodies.Add(rb);
            if (bodies.Count == 0) return;

            foreach (Rigidbody2D rb in bodies)
            {
                rb.m_Velocity.y -= Gravity * rb.m_GravityScale * dt;
                Transform t = rb.transform;
                t.position += new Vector3(rb.m_Velocity.x * dt, rb.m_Velocity.y * dt, 0f);
            }

            var solids = new List<(Collider2D col, Box box)>();
            foreach (Component c in World.Components)
                if (c is Collider2D col && !col.m_IsTrigger && Live(col) && GetBox(col, out Box b)) solids.Add((col, b));

            // Bottom-up passes until nothing moves: a body lifted above another one is looked at again.
            for (int round = 0; round < 2 * bodies.Count + 2; round++)
            {
                var order = new List<(float y, int i, Rigidbody2D rb)>();
                for (int i = 0; i < bodies.Count; i++) order.Add((bodies[i].transform.position.y, i, bodies[i]));
                order.Sort((a, b) => a.y != b.y ? a.y.CompareTo(b.y) : a.i.CompareTo(b.i));
                bool anyMoved = false;
                foreach ((float _, int _, Rigidbody2D rb) in order)
                    if (Rest(rb, solids)) anyMoved = true;
                if (!anyMoved) break;
            }
        }

        // Puts the body on top of every solid it overlaps from above; true if it moved.
        static bool Rest(Rigidbody2D rb, List<(Collider2D col, Box box)> solids)
        {
            if (!BodyBox(rb, out Box box)) return false;
            Transform bt = rb.transform;
            bool movedAtAll = false;
            for (int pass = 0; pass <= solids.Count; pass++)
            {
                bool moved = false;
                for (int k = 0; k < solids.Count; k++)
                {
                    (Collider2D col, Box ob) = solids[k];
                    if (IsInTree(col.transform, bt)) continue;
                    if (!Overlap(box, ob, -Epsilon) || box.CenterY < ob.CenterY - Epsilon) continue;
                    float dy = ob.Max.y - box.Min.y;
                    bt.position += new Vector3(0f, dy, 0f);
                    box.Min.y += dy;
                    box.Max.y += dy;
                    rb.m_Velocity.y = 0f;
                    moved = true;
                }
                if (!moved) break;
                movedAtAll = true;
            }
            if (movedAtAll)   // the other bodies see where this one ended
                for (int k = 0; k < solids.Count; k++)
                    if (IsInTree(solids[k].col.transform, bt) && GetBox(solids[k].col, out Box nb)) solids[k] = (solids[k].col, nb);
            return movedAtAll;
        }

        static bool BodyBox(Rigidbody2D rb, out Box box)
        {
            box = default;
            bool any = false;
            foreach (Component c in rb.m_GameObject.m_Components)
            {
                if (!(c is Collider2D col) || col.m_IsTrigger || !Live(col) || !GetBox(col, out Box b)) continue;
                if (!any) box = b;
                else
                {
                    box.Min = new Vector2(System.Math.Min(box.Min.x, b.Min.x), System.Math.Min(box.Min.y, b.Min.y));
                    box.Max = new Vector2(System.Math.Max(box.Max.x, b.Max.x), System.Math.Max(box.Max.y, b.Max.y));
                }
                any = true;
            }
            return any;
        }

        static bool IsInTree(Transform t, Transform root)
        {
            for (; !ReferenceEquals(t, null); t = t.m_Parent)
                if (ReferenceEquals(t, root)) return true;
            return false;
        }

        static bool GetBox(Collider2D c, out Box box)
        {
            bool ok = c.GetWorldBox(out Vector2 min, out Vector2 max);
            box = new Box { Min = min, Max = max };
            return ok;
        }

        static void Contacts()
        {
            var cols = new List<(Collider2D col, Box box)>();
            foreach (Component c in World.Components)
                if (c is Collider2D col && Live(col) && GetBox(col, out Box b)) cols.Add((col, b));

            var found = new List<((Collider2D, Collider2D) pair, bool trigger)>();
            for (int i = 0; i < cols.Count; i++)
            {
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i].col, b = cols[j].col;
                    if (ReferenceEquals(a.m_GameObject, b.m_GameObject)) continue;
                    bool trigger = a.m_IsTrigger || b.m_IsTrigger;
                    if (trigger ? Overlap(cols[i].box, cols[j].box, 0f) : Overlap(cols[i].box, cols[j].box, TouchDistance))
                        found.Add(((a, b), trigger));
                }
            }

            var previous = s_Contacts;
            s_Contacts = new Dictionary<(Collider2D, Collider2D), bool>(new PairComparer());
            foreach (((Collider2D a, Collider2D b) pair, bool trigger) in found)
            {
                if (!Live(pair.a) || !Live(pair.b)) continue;
                bool had = previous.TryGetValue(pair, out bool wasTrigger) && wasTrigger == trigger;
                s_Contacts[pair] = trigger;
                if (trigger)
                {
                    string msg = had ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                    SendAll(pair.a.m_GameObject, msg, pair.b, typeof(Collider2D));
                    SendAll(pair.b.m_GameObject, msg, pair.a, typeof(Collider2D));
                }
                else if (!had)
                {
                    SendAll(pair.a.m_GameObject, "OnCollisionEnter2D", new Collision2D(pair.b.m_GameObject, pair.b), typeof(Collision2D));
                    SendAll(pair.b.m_GameObject, "OnCollisionEnter2D", new Collision2D(pair.a.m_GameObject, pair.a), typeof(Collision2D));
                }
            }
        }

        static void SendAll(GameObject go, string message, object arg, System.Type argType)
        {
            if (go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_AwakeCalled && !mb.m_Destroyed)
                    Messages.Send(mb, message, arg, argType);
        }
    }
}
