/*
 * Disables up to two 2D joints when the object's rotation crosses BreakAngle, in either direction,
 * between two frames.
 */
using UnityEngine;
using Assets.Common.Source;


public class SFBreakable : MonoBehaviour {

    public Joint2D BreakableJoint;
    public Joint2D BreakableJoint2;
    private float _lastAngle = 0;
    public float BreakAngle = -45f;
    void Update()
    {
        var unityAngle = Mathf.Deg2Rad*BreakAngle;

        // Quaternion z is sin(θ/2), so doubling it only approximates θ in radians: at −45° it
        // gives about −0.765 against a threshold of −0.785.
        var objectAngle = transform.rotation.z *2;
        var first = _lastAngle - unityAngle;
        var second = objectAngle - unityAngle;
        // A negative product means the threshold lies strictly between last and current angle;
        // landing exactly on it gives zero and does not break.
        if (first * second < 0)
        {
            if(BreakableJoint != null) BreakableJoint.enabled = false;
            if (BreakableJoint2 != null) BreakableJoint2.enabled = false;
        }

        _lastAngle = objectAngle;
    }

}
