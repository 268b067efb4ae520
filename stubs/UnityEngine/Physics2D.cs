// Stand-in for Unity's Physics2D, Collision2D and ContactPoint2D, with the plain 2D world step (Physics2DWorld) the frame loop runs every 0.02 s.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
        internal static readonly HashSet<(int, int)> Ignored = new HashSet<(int, int)>();

        // The project's layer collision matrix.
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true)
        {
            if (ignore) { Ignored.Add((a, b)); Ignored.Add((b, a)); }
            else { Ignored.Remove((a, b)); Ignored.Remove((b, a)); }
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Collider2D collider { get; internal set; }
    }

    public class Collision2D
    {
        /// <summary>
        /// Every collision here carries exactly one contact point, the one Overlap found, while
        /// Unity can report several.
        /// </summary>
        internal Collision2D(Collider2D other, Rigidbody2D body, Vector2 point)
        {
            collider = other;
            rigidbody = body;
            contacts = new[] { new ContactPoint2D { point = point, collider = other } };
        }

        public Collider2D collider { get; private set; }
        public Rigidbody2D rigidbody { get; private set; }
        public ContactPoint2D[] contacts { get; private set; }

        public Transform transform
        {
            get { return collider.transform; }
        }

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }
    }

    internal static class Physics2DWorld
    {
        private class Contact
        {
            public Collider2D A, B;
            public Rigidbody2D RA, RB;
            public Vector2 Point;
            public bool Trigger;
        }

        // unordered pair of objects, compared by reference
        private class PairComparer<T> : IEqualityComparer<(T, T)> where T : class
        {
            public bool Equals((T, T) p, (T, T) q)
            {
                return ReferenceEquals(p.Item1, q.Item1) && ReferenceEquals(p.Item2, q.Item2)
                    || ReferenceEquals(p.Item1, q.Item2) && ReferenceEquals(p.Item2, q.Item1);
            }

            public int GetHashCode((T, T) p)
            {
                return RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
            }
        }

        private static Dictionary<(Collider2D, Collider2D), Contact> touching = NewPairs();

        private static Dictionary<(Collider2D, Collider2D), Contact> NewPairs()
        {
            return new Dictionary<(Collider2D, Collider2D), Contact>(new PairComparer<Collider2D>());
        }

        /// <summary>
        /// This step only sends events. Overlapping bodies are not pushed apart or bounced as they
        /// are in Unity, so they keep moving through each other.
        /// </summary>
        internal static void Step(float dt)
        {
            // bodies: read every pose first, then write, so a body under another body is not moved twice
            List<Rigidbody2D> bodies = new List<Rigidbody2D>(Engine.FindAll<Rigidbody2D>());
            Vector3[] poses = new Vector3[bodies.Count];
            float[] angles = new float[bodies.Count];
            for (int i = 0; i < bodies.Count; i++)
            {
                Rigidbody2D b = bodies[i];
                poses[i] = b.transform.position;
                angles[i] = b.rotation;
                if (!b.isKinematic)
                {
                    b.velocity = (b.velocity + (Physics2D.gravity * b.gravityScale + b.force / b.mass) * dt) / (1 + dt * b.drag);
                    float spin = b.torque != 0 ? b.torque / b.inertia * Mathf.Rad2Deg * dt : 0;
                    b.angularVelocity = (b.angularVelocity + spin) / (1 + dt * b.angularDrag);
                    poses[i] += (Vector3)(b.velocity * dt);
                    angles[i] += b.angularVelocity * dt;
                }
                b.force = Vector2.zero;
                b.torque = 0;
            }
            for (int i = 0; i < bodies.Count; i++)
            {
                Rigidbody2D b = bodies[i];
                if (!b.isKinematic && b.velocity != Vector2.zero)
                {
                    b.transform.position = poses[i];
                }
                if (!b.isKinematic && b.angularVelocity != 0)
                {
                    b.rotation = angles[i];
                }
            }

            // joints, in creation order
            List<Joint2D> joints = new List<Joint2D>(Engine.FindAll<Joint2D>());
            HashSet<(Rigidbody2D, Rigidbody2D)> apart = new HashSet<(Rigidbody2D, Rigidbody2D)>(new PairComparer<Rigidbody2D>());
            foreach (Joint2D j in joints)
            {
                j.Keep();
                if (j.enabled && !j.enableCollision && j.connectedBody != null)
                {
                    apart.Add((j.GetComponent<Rigidbody2D>(), j.connectedBody));
                }
            }

            // contacts between circles and boxes
            List<Collider2D> cols = new List<Collider2D>();
            // Only circle and box colliders take part here, so other collider types never touch
            // anything, unlike in Unity.
            foreach (Collider2D c in Engine.FindAll<Collider2D>())
            {
                if (c.enabled && (c is CircleCollider2D || c is BoxCollider2D))
                {
                    cols.Add(c);
                }
            }
            List<Rigidbody2D> owners = cols.ConvertAll(c => c.attachedRigidbody);
            Dictionary<(Collider2D, Collider2D), Contact> now = NewPairs();
            for (int i = 0; i < cols.Count; i++)
            {
                for (int k = i + 1; k < cols.Count; k++)
                {
                    Rigidbody2D ra = owners[i], rb = owners[k];
                    bool trigger = cols[i].isTrigger || cols[k].isTrigger;
                    if (ReferenceEquals(ra, rb) || apart.Contains((ra, rb)) || Physics2D.Ignored.Contains((cols[i].gameObject.layer, cols[k].gameObject.layer)))
                    {
                        continue;
                    }
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic))
                    {
                        continue;
                    }
                    Vector2 p;
                    if (Overlap(cols[i], cols[k], out p))
                    {
                        now[(cols[i], cols[k])] = new Contact { A = cols[i], B = cols[k], RA = ra, RB = rb, Point = p, Trigger = trigger };
                    }
                }
            }
            Dictionary<(Collider2D, Collider2D), Contact> old = touching;
            touching = now;
            foreach (KeyValuePair<(Collider2D, Collider2D), Contact> kv in now)
            {
                Send(kv.Value, old.ContainsKey(kv.Key) ? "Stay" : "Enter");
            }
            foreach (KeyValuePair<(Collider2D, Collider2D), Contact> kv in old)
            {
                if (!now.ContainsKey(kv.Key))
                {
                    Send(kv.Value, "Exit");
                }
            }
        }

        private static void Send(Contact c, string phase)
        {
            string name = "On" + (c.Trigger ? "Trigger" : "Collision") + phase + "2D";
            Deliver(c.A, c.RA, name, c.Trigger ? (object)c.B : new Collision2D(c.B, c.RB, c.Point));
            Deliver(c.B, c.RB, name, c.Trigger ? (object)c.A : new Collision2D(c.A, c.RA, c.Point));
        }

        // to the collider's object, and to its body's object when that is another one
        private static void Deliver(Collider2D self, Rigidbody2D body, string name, object arg)
        {
            if (self == null || !self.gameObject.activeInHierarchy)
            {
                return;
            }
            self.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != self.gameObject && body.gameObject.activeInHierarchy)
            {
                body.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        // circles and axis-aligned boxes (scaled by lossyScale); p is a point in the overlap
        internal static bool Overlap(Collider2D a, Collider2D b, out Vector2 p)
        {
            p = Vector2.zero;
            if (a is BoxCollider2D && b is CircleCollider2D)
            {
                return Overlap(b, a, out p);
            }
            Vector2 ca = a.Center, cb = b.Center;
            CircleCollider2D circle = a as CircleCollider2D;
            if (circle != null && b is CircleCollider2D)
            {
                float ra = circle.WorldRadius, rb = ((CircleCollider2D)b).WorldRadius;
                float m = (cb - ca).magnitude;
                p = ca + (cb - ca).normalized * ((m + ra - rb) / 2);
                return m < ra + rb;
            }
            if (circle != null && b is BoxCollider2D)
            {
                // Boxes ignore the transform's rotation here, while Unity's BoxCollider2D turns
                // with its object.
                Vector2 h = ((BoxCollider2D)b).Half;
                p = new Vector2(Mathf.Clamp(ca.x, cb.x - h.x, cb.x + h.x), Mathf.Clamp(ca.y, cb.y - h.y, cb.y + h.y));
                float r = circle.WorldRadius;
                return (p - ca).sqrMagnitude < r * r;
            }
            if (a is BoxCollider2D && b is BoxCollider2D)
            {
                Vector2 ha = ((BoxCollider2D)a).Half, hb = ((BoxCollider2D)b).Half;
                float x0 = Mathf.Max(ca.x - ha.x, cb.x - hb.x), x1 = Mathf.Min(ca.x + ha.x, cb.x + hb.x);
                float y0 = Mathf.Max(ca.y - ha.y, cb.y - hb.y), y1 = Mathf.Min(ca.y + ha.y, cb.y + hb.y);
                p = new Vector2((x0 + x1) / 2, (y0 + y1) / 2);
                return x0 < x1 && y0 < y1;
            }
            return false;
        }
    }
}
