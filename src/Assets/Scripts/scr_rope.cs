/*
 * Draws a rope through a chain of transforms with an SFLineCreator. Start allocates one line point
 * per part plus one between each neighbouring pair, and records each segment's length at that
 * moment. Each frame, Update estimates a direction at every part and places the even points on the
 * parts and the odd points on a bent midpoint. It converts every position into this object's local
 * space and then rebuilds the line mesh.
 */
using UnityEngine;

public class scr_rope : MonoBehaviour
{
	public SFLineCreator line;
	public Transform[] ropeparts = new Transform[4];
	/// <summary>
	/// Entry i is the distance from part i to part i+1, measured once in Start; the last entry
	/// stays zero and is never read.
	/// </summary>
	private float[] partlength;

	public Color color = new Color(1, 1, 1, 1);

	private Vector3[] linevec;
	public float width;
	
	// Use this for initialization
	void Start ()
	{
		// With 4 parts this gives 7 points: indices 0, 2, 4, 6 sit on the parts and 1, 3, 5
		// between them.
		line.Points = new SFLinePoint[ropeparts.Length * 2 - 1];

		for(int i = 0; i < ropeparts.Length * 2 - 1; i++)
		{
			line.Points[i] = new SFLinePoint { Pos = new Vector3(0,0,0), Color = color, Width = width };
		}

		partlength = new float[ropeparts.Length];
		for(int i = 0; i < ropeparts.Length - 1; i++)
		{
			partlength[i] = Vector2.Distance(ropeparts[i].position, ropeparts[i+1].position);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		linevec = new Vector3[ropeparts.Length];
		for(int i = 0; i < ropeparts.Length; i++)
		{
			// End parts take the direction toward or from their single neighbour; interior parts
			// use the direction from the next part back to the previous one as a tangent.
			if(i == 0)
			{
				linevec[i] = (ropeparts[i].position - ropeparts[i+1].position).normalized;
			}
			else if(i == ropeparts.Length - 1)
			{
				linevec[i] = (ropeparts[i - 1].position - ropeparts[i].position).normalized;
			}
			else
			{
				linevec[i] = (ropeparts[i - 1].position - ropeparts[i+1].position).normalized;
			}
		}

		for(int i = 0; i < ropeparts.Length; i++)
		{
			line.Points[i * 2].Pos = transform.InverseTransformPoint(ropeparts[i].position);

			if(i < ropeparts.Length - 1)
			{
				// Each end of the segment is pushed half the rest length along its tangent, and
				// averaging the two ends bows the midpoint outward on a bend; on a straight
				// segment both land at the plain midpoint.
				Vector3 p1 = ropeparts[i].position - linevec[i] * (partlength[i] / 2);
				Vector3 p2 = ropeparts[i+1].position + linevec[i + 1] * (partlength[i] / 2);

				Vector3 avg = (p1 + p2)/2;

				line.Points[i * 2 + 1].Pos = transform.InverseTransformPoint(avg);
			}
		}
		line.UpdateMesh();
	}
}
