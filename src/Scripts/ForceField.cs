/*
 * Pushes every Rigidbody2D on an object inside this trigger by a fixed Force. When ObjRotation is
 * set, the push and the Particles' emission are gated by the z rotation of RotatedObject.
 */
using UnityEngine;

public class SFForceField : MonoBehaviour
{

    public Vector2 Force = new Vector2(0, 1);
    public bool ObjRotation = false;
    public GameObject RotatedObject;
    public ParticleSystem[] Particles;

    private double angle;
    private bool Rotated;

    // Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (RotatedObject != null && ObjRotation)
        {
            angle = RotatedObject.transform.rotation.eulerAngles.z * Mathf.Rad2Deg;
            // True only for z angles strictly between 0 and 350 degrees; particle emission follows
            // this flag.
            Rotated = RotatedObject.transform.rotation.eulerAngles.z > 0 && RotatedObject.transform.rotation.eulerAngles.z < 350;
            foreach (ParticleSystem particle in Particles)
                particle.enableEmission = Rotated;
        }
	}

    private void HandleTrigger(Collider2D collider)
    {
        var rigidBodies = collider.gameObject.GetComponentsInChildren<Rigidbody2D>();
        // Without rotation tracking the force always applies; with it, only while Rotated holds.
        // It is added on both enter and stay, so it repeats every physics step the collider stays
        // inside.
        if (!ObjRotation || Rotated)
            foreach (var rb in rigidBodies)
            {
                rb.AddForce(Force);
            }
    }

    public void OnTriggerEnter2D(Collider2D collider)
    {
        HandleTrigger(collider);
    }

    public void OnTriggerStay2D(Collider2D collider)
    {
        HandleTrigger(collider);
    }
}
