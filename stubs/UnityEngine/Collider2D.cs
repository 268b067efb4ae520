// Stand-in for Unity's 2D colliders (Collider2D, CircleCollider2D, BoxCollider2D, PolygonCollider2D, EdgeCollider2D): shapes, bounds, IsTouching.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get { return gameObject.GetComponentInParent<Rigidbody2D>(); }
        }

        /// <summary>
        /// Bounds are worked out here even when the collider is disabled or its object inactive;
        /// Unity gives empty bounds then.
        /// </summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(Center, Vector3.zero); }
        }

        internal Vector2 Center
        {
            get { return transform.TransformPoint(offset); }
        }

        public bool IsTouching(Collider2D other)
        {
            Vector2 p;
            return other != null && enabled && other.enabled && gameObject.activeInHierarchy && other.gameObject.activeInHierarchy
                && Physics2DWorld.Overlap(this, other, out p);
        }

        // bounds around the given local points (offset applied), in world space
        internal Bounds Around(params Vector2[][] sets)
        {
            Bounds b = new Bounds(Center, Vector3.zero);
            bool first = true;
            foreach (Vector2[] set in sets)
            {
                foreach (Vector2 p in set)
                {
                    Vector3 w = transform.TransformPoint(p + offset);
                    if (first)
                    {
                        b = new Bounds(w, Vector3.zero);
                        first = false;
                    }
                    else
                    {
                        b.Encapsulate(w);
                    }
                }
            }
            return b;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
        }

        public override Bounds bounds
        {
            get { return new Bounds(Center, new Vector3(2 * WorldRadius, 2 * WorldRadius, 0)); }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);

        internal Vector2 Half
        {
            get { Vector3 s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x) / 2, Mathf.Abs(size.y * s.y) / 2); }
        }

        /// <summary>
        /// The box's rotation is not applied, so a turned box gets the bounds it would have
        /// unturned; Unity's bounds enclose the turned shape.
        /// </summary>
        public override Bounds bounds
        {
            get { return new Bounds(Center, Half * 2); }
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        // replaced, never changed in place, so copies made by Instantiate do not share edits
        private Vector2[][] paths = new Vector2[0][];

        public int pathCount
        {
            get { return paths.Length; }
            set
            {
                Vector2[][] p = new Vector2[value][];
                for (int i = 0; i < value; i++)
                {
                    p[i] = i < paths.Length ? paths[i] : new Vector2[0];
                }
                paths = p;
            }
        }

        public Vector2[] points
        {
            get { return pathCount > 0 ? GetPath(0) : new Vector2[0]; }
            set
            {
                if (pathCount == 0)
                {
                    pathCount = 1;
                }
                SetPath(0, value);
            }
        }

        public Vector2[] GetPath(int index)
        {
            return (Vector2[])paths[index].Clone();
        }

        public void SetPath(int index, Vector2[] path)
        {
            Vector2[][] p = (Vector2[][])paths.Clone();
            p[index] = (Vector2[])path.Clone();
            paths = p;
        }

        public override Bounds bounds
        {
            get { return Around(paths); }
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        private Vector2[] path = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };

        public Vector2[] points
        {
            get { return (Vector2[])path.Clone(); }
            set { path = (Vector2[])value.Clone(); }
        }

        public override Bounds bounds
        {
            get { return Around(path); }
        }
    }
}
