// Stand-in for Unity's 2D joints (Joint2D, AnchoredJoint2D, HingeJoint2D, JointAngleLimits2D): rope-like, the body's anchor stays within its starting distance of the connected anchor.
namespace UnityEngine
{
    public struct JointAngleLimits2D
    {
        public float min;
        public float max;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool enableCollision { get; set; }

        [System.NonSerialized] internal bool started;
        [System.NonSerialized] internal Rigidbody2D startedWith;
        [System.NonSerialized] internal float length;
        [System.NonSerialized] internal float referenceAngle;

        // called by Physics2DWorld after the bodies moved: pulls the body back and removes its outward velocity
        internal void Keep()
        {
            Rigidbody2D body = GetComponent<Rigidbody2D>();
            Rigidbody2D other = connectedBody;
            if (!enabled || body == null || (!ReferenceEquals(other, null) && other == null))
            {
                started = false;
                return;
            }
            AnchoredJoint2D anchored = this as AnchoredJoint2D;
            Vector2 a = body.transform.TransformPoint(anchored != null ? anchored.anchor : Vector2.zero);
            // There is no autoConfigureConnectedAnchor here; Unity turns it on by default and puts
            // the connected anchor at the body's anchor.
            Vector2 b = anchored != null ? anchored.connectedAnchor : Vector2.zero;
            if (other != null)
            {
                b = other.transform.TransformPoint(b);
            }
            float angle = body.rotation - (other != null ? other.rotation : 0);
            if (body.isKinematic && other != null && !other.isKinematic)
            {
                (body, other, a, b, angle) = (other, body, b, a, -angle); // a kinematic body holds the connected one: Unity's joints act on both
            }
            if (!started || !ReferenceEquals(startedWith, other))
            {
                started = true;
                startedWith = other;
                length = (a - b).magnitude;
                referenceAngle = angle;
            }
            if (body.isKinematic)
            {
                return;
            }
            Vector2 d = a - b;
            float m = d.magnitude;
            // It pulls back only when stretched, never pushes in, and moves one body; Unity's
            // HingeJoint2D holds both anchors at one point and acts on both bodies.
            if (m > length + 0.0001f)
            {
                Vector2 n = d / m;
                body.transform.position -= (Vector3)(n * (m - length));
                float outward = Vector2.Dot(body.velocity - (other != null ? other.velocity : Vector2.zero), n);
                if (outward > 0)
                {
                    body.velocity -= n * outward;
                }
            }
            HingeJoint2D hinge = this as HingeJoint2D;
            if (hinge != null && hinge.useLimits)
            {
                float rel = Mathf.DeltaAngle(referenceAngle, angle);
                float kept = Mathf.Clamp(rel, hinge.limits.min, hinge.limits.max);
                if (kept != rel)
                {
                    body.rotation += kept - rel;
                    body.angularVelocity = other != null ? other.angularVelocity : 0;
                }
            }
        }
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
        public bool useLimits { get; set; }
        public JointAngleLimits2D limits { get; set; }
    }
}
