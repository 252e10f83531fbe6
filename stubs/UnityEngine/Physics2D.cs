// Stand-in for Unity's 2D physics (not Unity's code): Rigidbody2D, Collider2D, BoxCollider2D, PolygonCollider2D,
// HingeJoint2D, Collision2D, ContactPoint2D, RaycastHit2D, Physics2D, plus the 3D Collider, Rigidbody and ConstantForce src touches.
// Plain: bodies move by velocity (forces and gravity change it) each fixed step; queries are answered
// geometrically from the colliders' world outlines; contacts are delivered by the host (Host.Collide/Trigger).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CollisionDetectionMode2D { None, Continuous }

    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
        static Rigidbody2D() { Host.OnReset += () => all.Clear(); }
        public Rigidbody2D() { all.Add(this); }

        public Vector2 velocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public bool isKinematic;
        public bool fixedAngle;
        public CollisionDetectionMode2D collisionDetectionMode;
        Vector2 force;

        // ForceMode2D.Force: the force acts over the next fixed step.
        public void AddForce(Vector2 f) { force += f; }

        /// <summary>
        /// Only translation happens: no rotation, drag or collision response, so bodies pass
        /// through each other. A kinematic body also stays put whatever its velocity, whereas Unity
        /// moves a kinematic Rigidbody2D by its velocity.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic) { force = Vector2.zero; return; }
            velocity += (force / mass + Physics2D.gravity * gravityScale) * dt;
            force = Vector2.zero;
            transform.position += (Vector3)(velocity * dt);
        }
    }

    public class HingeJoint2D : Behaviour
    {
        internal static readonly List<HingeJoint2D> all = new List<HingeJoint2D>();
        static HingeJoint2D() { Host.OnReset += () => all.Clear(); }
        public HingeJoint2D() { all.Add(this); }

        public Rigidbody2D connectedBody;
        public Vector2 anchor;   // local point pinned to the connected body's position
    }

    // Unity's 3D Rigidbody, plainly: its ConstantForce moves it (below); no gravity, no contacts.
    public class Rigidbody : Component
    {
        internal Vector3 velocity;
        public float mass = 1f;
    }

    // Unity's (3D) ConstantForce: as in Unity it pushes the object's (3D) Rigidbody each fixed step
    // with its force (world).
    public class ConstantForce : Behaviour
    {
        internal static readonly List<ConstantForce> all = new List<ConstantForce>();
        static ConstantForce() { Host.OnReset += () => all.Clear(); }
        public ConstantForce() { all.Add(this); }

        public Vector3 force;
    }

    // 3D collider: only the switches src sets.
    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
    }

    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();
        static Collider2D() { Host.OnReset += () => all.Clear(); }
        protected Collider2D() { all.Add(this); }

        public bool isTrigger;
        internal abstract Vector2[] LocalOutline();

        // The outline in world space (the object's full transform applied).
        internal Vector2[] WorldOutline()
        {
            var l = LocalOutline();
            var w = new Vector2[l.Length];
            for (int i = 0; i < l.Length; i++) w[i] = transform.TransformPoint(l[i]);
            return w;
        }
        internal Rect WorldRect()
        {
            var w = WorldOutline();
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var p in w) { x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y); x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y); }
            return new Rect(x0, y0, x1 - x0, y1 - y0);
        }
        internal bool Live(int layerMask) => this != null && enabled && gameObject.activeInHierarchy && (layerMask & (1 << gameObject.layer)) != 0;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 center;
        internal override Vector2[] LocalOutline()
        {
            float w = size.x / 2, h = size.y / 2;
            return new[] { center + new Vector2(-w, -h), center + new Vector2(w, -h), center + new Vector2(w, h), center + new Vector2(-w, h) };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        internal override Vector2[] LocalOutline() => (Vector2[])points.Clone();
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
        public Collider2D collider; // the other collider
    }

    public class Collision2D
    {
        public Collider2D collider;        // the other object's collider
        public GameObject gameObject;      // the other object
        public Transform transform => gameObject != null ? gameObject.transform : null;
        public Vector2 relativeVelocity;
        public ContactPoint2D[] contacts;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly Vector2 gravity = new Vector2(0, -9.81f);

        static List<Collider2D> Live(int mask)
        {
            Collider2D.all.RemoveAll(c => c == null);
            return Collider2D.all.FindAll(c => c.Live(mask));
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) => Cast(start, end - start, 1f, layerMask);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var d = direction.normalized;
            if (float.IsInfinity(distance)) distance = 1e6f;
            return Cast(origin, d * distance, 1f, layerMask);
        }

        // First collider the segment origin..origin+seg enters (a collider holding the origin is not hit, as in Box2D).
        static RaycastHit2D Cast(Vector2 o, Vector2 seg, float maxT, int mask)
        {
            // Only edges the segment enters are tested, so a collider holding the origin is
            // missed. Unity, with its default queriesStartInColliders, reports such a collider
            // with the hit at the origin.
            var best = new RaycastHit2D();
            float bestT = maxT;
            foreach (var c in Live(mask))
            {
                var w = c.WorldOutline();
                float area = 0;
                for (int i = 0; i < w.Length; i++) { var a = w[i]; var b = w[(i + 1) % w.Length]; area += a.x * b.y - b.x * a.y; }
                for (int i = 0; i < w.Length; i++)
                {
                    Vector2 a = w[i], e = w[(i + 1) % w.Length] - a;
                    var outward = area > 0 ? new Vector2(e.y, -e.x) : new Vector2(-e.y, e.x);
                    if (Vector2.Dot(seg, outward) >= 0) continue;   // only entering crossings
                    float den = seg.x * e.y - seg.y * e.x;
                    if (Math.Abs(den) < 1e-12f) continue;
                    Vector2 ao = a - o;
                    float t = (ao.x * e.y - ao.y * e.x) / den, u = (ao.x * seg.y - ao.y * seg.x) / den;
                    if (t >= 0 && t <= bestT && u >= 0 && u <= 1) { bestT = t; best.collider = c; best.point = o + seg * t; }
                }
            }
            return best;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var found = new List<Collider2D>();
            foreach (var c in Live(layerMask))
                if (Inside(point, c.WorldOutline()) || DistanceToOutline(point, c.WorldOutline()) <= radius) found.Add(c);
            return found.ToArray();
        }

        internal static bool Inside(Vector2 p, Vector2[] w)
        {
            bool inside = false;
            for (int i = 0, j = w.Length - 1; i < w.Length; j = i++)
                if ((w[i].y > p.y) != (w[j].y > p.y) && p.x < (w[j].x - w[i].x) * (p.y - w[i].y) / (w[j].y - w[i].y) + w[i].x) inside = !inside;
            return inside;
        }
        internal static Vector2 Closest(Vector2 p, Vector2[] w)
        {
            Vector2 best = w.Length > 0 ? w[0] : p;
            for (int i = 0; i < w.Length; i++)
            {
                Vector2 a = w[i], e = w[(i + 1) % w.Length] - a;
                float t = e.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, e) / e.sqrMagnitude) : 0;
                Vector2 q = a + e * t;
                if ((q - p).sqrMagnitude < (best - p).sqrMagnitude) best = q;
            }
            return best;
        }
        static float DistanceToOutline(Vector2 p, Vector2[] w) => (Closest(p, w) - p).magnitude;

        // Called by the player loop after each FixedUpdate pass.
        internal static void HostFixedStep(float dt)
        {
            ConstantForce.all.RemoveAll(c => c == null);
            foreach (var cf in ConstantForce.all)
            {
                var body = cf.GetComponent<Rigidbody>();
                if (!cf.enabled || !cf.gameObject.activeInHierarchy || body == null) continue;
                body.velocity += cf.force / body.mass * dt;
                body.transform.position += body.velocity * dt;
            }
            Rigidbody2D.all.RemoveAll(r => r == null);
            foreach (var rb in Rigidbody2D.all.ToArray())
                if (rb != null && rb.gameObject.activeInHierarchy) rb.Step(dt);
            // Hinges: keep each joint's anchor on its connected body (a rigid chain, no swinging).
            HingeJoint2D.all.RemoveAll(h => h == null);
            foreach (var h in HingeJoint2D.all)
                if (h.enabled && h.connectedBody != null && h.gameObject.activeInHierarchy)
                    h.transform.position += (Vector3)((Vector2)h.connectedBody.transform.position - (Vector2)h.transform.TransformPoint(h.anchor));
        }
    }

    public static partial class Host
    {
        // Sends OnCollisionEnter2D (or OnCollisionStay2D when stay) to both objects, each with a Collision2D
        // describing the other; relativeVelocity is a's velocity relative to b (b gets it negated).
        public static void Collide(GameObject a, GameObject b, Vector2 relativeVelocity, bool stay = false)
        {
            var ca = CollisionFor(a, b, relativeVelocity);
            var cb = CollisionFor(b, a, -relativeVelocity);
            string msg = stay ? "OnCollisionStay2D" : "OnCollisionEnter2D";
            if (a.activeInHierarchy) a.SendMessage(msg, ca, SendMessageOptions.DontRequireReceiver);
            if (b.activeInHierarchy) b.SendMessage(msg, cb, SendMessageOptions.DontRequireReceiver);
        }

        static Collision2D CollisionFor(GameObject self, GameObject other, Vector2 rel)
        {
            var oc = other.GetComponent<Collider2D>();
            Vector2 me = self.transform.position;
            // Only one contact is given: the point on the other's outline nearest this object's
            // position, not the touching points Unity's solver reports.
            Vector2 p = oc != null ? Physics2D.Closest(me, oc.WorldOutline()) : (Vector2)other.transform.position;
            return new Collision2D
            {
                collider = oc, gameObject = other, relativeVelocity = rel,
                contacts = new[] { new ContactPoint2D { point = p, collider = oc } }
            };
        }

        // Sends OnTriggerEnter2D (enter) or OnTriggerExit2D to both objects with the other's Collider2D.
        public static void Trigger(GameObject a, GameObject b, bool enter)
        {
            string msg = enter ? "OnTriggerEnter2D" : "OnTriggerExit2D";
            var ca = a.GetComponent<Collider2D>();
            var cb = b.GetComponent<Collider2D>();
            if (a.activeInHierarchy) a.SendMessage(msg, cb, SendMessageOptions.DontRequireReceiver);
            if (b.activeInHierarchy) b.SendMessage(msg, ca, SendMessageOptions.DontRequireReceiver);
        }
    }
}
