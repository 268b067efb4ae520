/*
 * Builds a chain of hinged rope pieces along Points, which are given in this object's local space.
 * CreateRope destroys the previous middle segments and lays copies of Mid, each MidLength long,
 * along each leg. It joins each copy to the one before it with a HingeJoint2D, and hangs the
 * existing First and Last objects at the two ends. The new middle pieces are stored in Segments
 * and parented here, so the next rebuild can remove them.
 */
using Assets.Common.Source;
using UnityEngine;

public class SFRope : MonoBehaviour
{

    /// <summary>
    /// First part
    /// </summary>
    public GameObject First = null;

    /// <summary>
    /// Middle part
    /// </summary>
	public GameObject Mid = null;

    /// <summary>
    /// Ending part
    /// </summary>
	public GameObject Last = null;

    /// <summary>
    /// Enables collision
    /// </summary>
    public bool EnableCollision = false;

    /// <summary>
    /// Rope routes
    /// </summary>
	public Vector3[] Points = new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, -2, 0) };

	/// <summary>
	/// Length of first segment
	/// </summary>
	public float FirstLength = 0.5f;

    /// <summary>
    /// Length of middle segment
    /// </summary>
	public float MidLength = 0.5f;

    /// <summary>
    /// Length of ending segment
    /// </summary>
	public float LastLength = 0.5f;

	/// <summary>
	/// Middle segments for serialization
	/// </summary>
	[HideInInspector]
	public GameObject[] Segments = new GameObject[0];


	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

    /// <summary>
    /// Height of the object's collider bounds; falls back to renderer bounds when there is no
    /// collider or its height is zero. Returns 0 when neither exists.
    /// </summary>
    private float GetLength(GameObject obj)
    {
	    Collider2D collider = obj.GetComponentInChildren<Collider2D>();
	    if (collider == null)
	    {
		    collider = obj.GetComponent<Collider2D>();
	    }

	    Bounds bounds = new Bounds();
	    if (collider != null)
	    {
		    bounds = collider.bounds;
	    }
	    if (bounds.size.y == 0)
	    {
		    Renderer renderer = obj.GetComponentInChildren<Renderer>();
		    if (renderer == null)
		    {
			    renderer = obj.GetComponent<Renderer>();
		    }
		    if (renderer != null)
		    {
			    bounds = renderer.bounds;
		    }
	    }

	    return bounds.size.y;
    }

	//	Create
	public void CreateRope()
	{
		//	Check if mid exist
		if (Mid == null)
		{
            SFDebug.Log("mid can not be null");
			return;
		}

		//	Remove old ones
		for (int i = 0; i < Segments.Length; ++i)
		{
			if (Segments[i] != null)
			{
				DestroyImmediate(Segments[i]);
			}
		}

		//	Delta
		float firstLength = FirstLength;
		float midLength = MidLength;
		float lastLength = LastLength;

		//	Lets create ropes
		var mids = new System.Collections.Generic.List<GameObject>();
		Vector3 prev = Vector3.zero;

		int sortingOrder = 0;
		for (int i = 0; i < Points.Length - 1; ++i)
		{
			//	Start
			Vector3 start = transform.TransformPoint(Points[i]);
			// Later legs start at the far end of the last placed piece rather than at their own
			// point, so the chain stays continuous.
			if (mids.Count > 0)
			{
				start = mids[mids.Count - 1].transform.position + prev * midLength * 0.5f;
			}
			Vector3 end = transform.TransformPoint(Points[i + 1]);
			Vector3 delta = end - start;
			var deltaLen = delta.magnitude;
			delta.Normalize();
			prev = delta;

			//	Rotate
			var rot = Quaternion.FromToRotation(new Vector3(0, -1, 0), delta);

			//	Mids
			var count = (int)(deltaLen / midLength);
			for (var j = 0; j < count; ++j)
			{
				var mid = (GameObject)Instantiate(Mid);
				mid.transform.position = start + delta * midLength * (j + 0.5f);
				mid.transform.rotation = rot;

				Renderer renderer = mid.GetComponentInChildren<Renderer>();
				if (renderer != null)
				{
					// The first piece's renderer order is the base value. The second piece also
					// gets that value, and each later piece gets one more.
					if (j == 0 && i == 0)
					{
						sortingOrder = renderer.sortingOrder;
					}
					else
					{
						renderer.sortingOrder = sortingOrder;
						++sortingOrder;
					}
				}

                if (mids.Count > 0)
				{
				    HingeJoint2D hj = mid.GetComponent<HingeJoint2D>();
				    if (hj == null)
				    {
				        hj = mid.gameObject.AddComponent<HingeJoint2D>();
				    }

                    // The pivot is the previous piece's center, expressed in this piece's local
                    // space, and joined to that piece's origin. Mid therefore needs a Rigidbody2D
                    // for the link.
                    hj.anchor = mid.transform.InverseTransformPoint(mids[mids.Count - 1].transform.position);
                    hj.connectedBody = mids[mids.Count - 1].GetComponent<Rigidbody2D>();
					hj.connectedAnchor = new Vector2(0, 0);
					hj.enableCollision = EnableCollision;
				}

				mids.Add(mid);			
			}

            //  First, attach the first segment to the begining mid segment
            if (First != null && i == 0 && mids.Count > 0)
			{
                GameObject mid = mids[0];

                First.transform.position = mid.transform.position - delta * (midLength * 0.5f + firstLength * 0.5f);

			    HingeJoint2D hj = First.GetComponent<HingeJoint2D>();
			    if (hj == null)
			    {
			        hj = First.gameObject.AddComponent<HingeJoint2D>();
			    }

				Vector3 attachPoint = mid.transform.position - delta * midLength * 0.5f;
				hj.anchor = First.transform.InverseTransformPoint(attachPoint);
				hj.connectedBody = mid.GetComponent<Rigidbody2D>();
				hj.connectedAnchor = mid.transform.InverseTransformPoint(attachPoint);
				hj.enableCollision = EnableCollision;

			}

			//	Attach last
			if (Last != null && i == Points.Length - 2 && mids.Count > 0)
			{
                GameObject mid = mids[mids.Count - 1];

                Last.transform.position = mid.transform.position + delta * (midLength * 0.5f + lastLength * 0.5f);

			    HingeJoint2D hj = Last.GetComponent<HingeJoint2D>();
			    if (hj == null)
			    {
			        hj = Last.gameObject.AddComponent<HingeJoint2D>();
			    }

                Vector3 attachPoint = mid.transform.position + delta * midLength * 0.5f;
				hj.anchor = Last.transform.InverseTransformPoint(attachPoint);
				hj.connectedBody = mid.GetComponent<Rigidbody2D>();
				hj.connectedAnchor = mid.transform.InverseTransformPoint(attachPoint);
				hj.enableCollision = EnableCollision;
            }
        }

                    

		//	Assign
		Segments = mids.ToArray();

		//	Parent
		foreach (var segment in Segments)
		{
			segment.transform.parent = transform;
		}  
    }
}
