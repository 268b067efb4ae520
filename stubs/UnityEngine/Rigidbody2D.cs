// Stand-in for Unity's Rigidbody2D and ForceMode2D: a body that Physics2DWorld moves by gravity, forces, drag and velocity.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public float gravityScale { get; set; } = 1;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public Vector2 centerOfMass { get; set; }

        internal Vector2 force;
        internal float torque;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public float rotation
        {
            get { return Mathf.DeltaAngle(0, transform.eulerAngles.z); } // signed, as in Unity
            set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        public Vector2 worldCenterOfMass
        {
            get { return transform.TransformPoint(centerOfMass); }
        }

        // moment of inertia, taken as a box around the body's collider
        internal float inertia
        {
            get
            {
                Collider2D c = GetComponent<Collider2D>();
                Vector3 e = c != null ? c.bounds.extents : Vector3.zero;
                // Unity derives inertia from the attached colliders' shapes and density; this stub
                // treats the body as a solid box of the collider bounds, mass*(ex²+ey²)/3 with a
                // floor of 0.01*mass, so half-extents 1 and 2 give mass*5/3.
                return mass * Mathf.Max((e.x * e.x + e.y * e.y) / 3, 0.01f);
            }
        }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                velocity += f / mass;
            }
            else
            {
                force += f;
            }
        }

        public void AddForceAtPosition(Vector2 f, Vector2 pos, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic)
            {
                return;
            }
            Vector2 r = pos - worldCenterOfMass;
            float t = r.x * f.y - r.y * f.x;
            AddForce(f, mode);
            if (mode == ForceMode2D.Impulse)
            {
                angularVelocity += t / inertia * Mathf.Rad2Deg;
            }
            else
            {
                torque += t;
            }
        }
    }
}
