// Stand-in for the Unity engine (not available here): colliders, rigidbodies, 2D physics step, 3D raycasts (boxes, rotation ignored).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Every 2D collider is a box (GetComponent<Collider2D> adds a BoxCollider2D).
    public abstract class Collider2D : Behaviour
    {
        internal bool m_IsTrigger;

        public bool isTrigger
        {
            set => m_IsTrigger = value;
        }

        // World-space box.
        internal abstract void GetWorldBox(out Vector2 min, out Vector2 max);
    }

    // World box = transform.position + offset * lossyScale, size * |lossyScale|.
    public sealed class BoxCollider2D : Collider2D
    {
        internal Vector2 m_Size = new Vector2(1f, 1f);
        internal Vector2 m_Offset;

        public Vector2 size
        {
            set => m_Size = value;
        }

        public Vector2 offset
        {
            set => m_Offset = value;
        }

        internal override void GetWorldBox(out Vector2 min, out Vector2 max)
        {
            Vector3 p = transform.position, s = transform.lossyScale;
            float cx = p.x + m_Offset.x * s.x, cy = p.y + m_Offset.y * s.y;
            float hx = m_Size.x * System.Math.Abs(s.x) * 0.5f, hy = m_Size.y * System.Math.Abs(s.y) * 0.5f;
            min = new Vector2(cx - hx, cy - hy);
            max = new Vector2(cx + hx, cy + hy);
        }
    }

    public sealed class Collision2D
    {
        readonly GameObject m_GameObject;

        internal Collision2D(GameObject other)
        {
            m_GameObject = other;
        }

        // The other object.
        public GameObject gameObject => m_GameObject;
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
    }

    public sealed class Rigidbody2D : Component
    {
        internal RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        internal float m_VelocityY;

        public RigidbodyType2D bodyType
        {
            set => m_BodyType = value;
        }
    }

    // The only 3D collider.
    public sealed class BoxCollider : Component
    {
        internal Vector3 m_Size = Vector3.one;

        public Vector3 size
        {
            set => m_Size = value;
        }

        internal void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.position, s = transform.lossyScale;
            var h = new Vector3(m_Size.x * System.Math.Abs(s.x) * 0.5f, m_Size.y * System.Math.Abs(s.y) * 0.5f, m_Size.z * System.Math.Abs(s.z) * 0.5f);
            min = c - h;
            max = c + h;
        }
    }

    public struct Ray
    {
        internal readonly Vector3 m_Origin;

        internal Ray(Vector3 origin)
        {
            m_Origin = origin;
        }
    }

    public struct RaycastHit
    {
        internal BoxCollider m_Collider;

        public Transform transform => m_Collider.transform;
    }

    // A ray (from Camera.ScreenPointToRay, along +z) hits every BoxCollider on an object active in hierarchy whose
    // world box holds the ray's (x, y). Nearest = smallest box min z.
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            List<BoxCollider> hits = Hits(ray);
            hitInfo = default;
            if (hits.Count == 0) return false;
            hitInfo.m_Collider = hits[0];
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            List<BoxCollider> hits = Hits(ray);
            var result = new RaycastHit[hits.Count];
            for (int i = 0; i < hits.Count; i++) result[i].m_Collider = hits[i];
            return result;
        }

        static List<BoxCollider> Hits(Ray ray)
        {
            var hits = new List<(float z, BoxCollider c)>();
            Vector3 o = ray.m_Origin;
            foreach (Component comp in World.Components)
            {
                if (!(comp is BoxCollider col) || !col.m_GameObject.activeInHierarchy) continue;
                col.GetWorldBox(out Vector3 min, out Vector3 max);
                if (o.x >= min.x && o.x <= max.x && o.y >= min.y && o.y <= max.y) hits.Add((min.z, col));
            }
            return hits.OrderBy(h => h.z).Select(h => h.c).ToList();   // stable: equal z keep creation order
        }
    }

    // The 2D physics step, run by the frame loop once per frame with Time.deltaTime (nothing at timeScale 0).
    // 1. Dynamic bodies fall: v.y -= 9.81 * dt, position.y += v.y * dt.
    // 2. Resting, bottom-up (bodies sorted by y, then creation order): a dynamic body whose box overlaps a non-trigger
    //    collider's box, with its center not below the other's center, is put on top of it (boxes touch) and v.y = 0;
    //    repeated (re-sorting) until nothing moves, so a stack settles in one frame and a rising board (moved by
    //    code) pushes resting bodies up. The body's box is its own object's enabled non-trigger collider (a doll
    //    has one); its own object's and children's colliders are no obstacles. No horizontal resolution.
    //    Kinematic bodies are not moved.
    // 3. Contacts, for every pair of enabled colliders on different objects active in hierarchy, in creation order:
    //    a trigger involved and the boxes overlap strictly -> OnTriggerEnter2D the first frame, OnTriggerStay2D later;
    //    no trigger and the boxes overlap or touch (within 0.01) -> OnCollisionEnter2D once when the contact starts.
    //    Sent to every MonoBehaviour on both objects (disabled ones too, as in Unity), each getting the other's
    //    collider (Collision2D: the other object). A pair is skipped if one of its colliders was
    //    disabled or deactivated by an earlier message of the same step.
    internal static class Physics2DWorld
    {
        const float Gravity = 9.81f;
        const float TouchDistance = 0.01f;
        const float Epsilon = 1e-5f;

        // Pairs in contact after the last step (whether a pair is a trigger one never changes: isTrigger is set
        // only when a collider is made).
        static HashSet<(Collider2D, Collider2D)> s_Contacts = new HashSet<(Collider2D, Collider2D)>();

        struct Box
        {
            public Vector2 Min, Max;
            public float CenterY => (Min.y + Max.y) * 0.5f;
        }

        static bool Live(Collider2D c) => c.m_Enabled && c.m_GameObject.activeInHierarchy;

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
                if (c is Rigidbody2D rb && rb.m_BodyType == RigidbodyType2D.Dynamic && rb.m_GameObject.activeInHierarchy)
                    bodies.Add(rb);
            if (bodies.Count == 0) return;

            foreach (Rigidbody2D rb in bodies)
            {
                rb.m_VelocityY -= Gravity * dt;
                Transform t = rb.transform;
                t.position += new Vector3(0f, rb.m_VelocityY * dt, 0f);
            }

            var solids = new List<(Collider2D col, Box box)>();
            foreach (Component c in World.Components)
                if (c is Collider2D col && !col.m_IsTrigger && Live(col)) solids.Add((col, GetBox(col)));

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
                    rb.m_VelocityY = 0f;
                    moved = true;
                }
                if (!moved) break;
                movedAtAll = true;
            }
            if (movedAtAll)   // the other bodies see where this one ended
                for (int k = 0; k < solids.Count; k++)
                    if (IsInTree(solids[k].col.transform, bt)) solids[k] = (solids[k].col, GetBox(solids[k].col));
            return movedAtAll;
        }

        static bool BodyBox(Rigidbody2D rb, out Box box)
        {
            foreach (Component c in rb.m_GameObject.m_Components)
                if (c is Collider2D col && !col.m_IsTrigger && Live(col))
                {
                    box = GetBox(col);
                    return true;
                }
            box = default;
            return false;
        }

        static bool IsInTree(Transform t, Transform root)
        {
            for (; !ReferenceEquals(t, null); t = t.m_Parent)
                if (ReferenceEquals(t, root)) return true;
            return false;
        }

        static Box GetBox(Collider2D c)
        {
            c.GetWorldBox(out Vector2 min, out Vector2 max);
            return new Box { Min = min, Max = max };
        }

        static void Contacts()
        {
            var cols = new List<(Collider2D col, Box box)>();
            foreach (Component c in World.Components)
                if (c is Collider2D col && Live(col)) cols.Add((col, GetBox(col)));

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
            s_Contacts = new HashSet<(Collider2D, Collider2D)>();
            foreach (((Collider2D a, Collider2D b) pair, bool trigger) in found)
            {
                if (!Live(pair.a) || !Live(pair.b)) continue;
                bool had = previous.Contains(pair);
                s_Contacts.Add(pair);
                if (trigger)
                {
                    string msg = had ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                    SendAll(pair.a.m_GameObject, msg, pair.b, typeof(Collider2D));
                    SendAll(pair.b.m_GameObject, msg, pair.a, typeof(Collider2D));
                }
                else if (!had)
                {
                    SendAll(pair.a.m_GameObject, "OnCollisionEnter2D", new Collision2D(pair.b.m_GameObject), typeof(Collision2D));
                    SendAll(pair.b.m_GameObject, "OnCollisionEnter2D", new Collision2D(pair.a.m_GameObject), typeof(Collision2D));
                }
            }
        }

        static void SendAll(GameObject go, string message, object arg, System.Type argType)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_AwakeCalled)
                    Messages.Send(mb, message, arg, argType);
        }
    }
}
