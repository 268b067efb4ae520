/*
 * Patrols a fin horizontally between -limitx and +limitx, where limitx is the absolute x it
 * started at. Whenever it passes an edge, it picks a random speed between spd/1.5 and spd*1.5 in
 * the other direction and mirrors its ±2 scale to face that way.
 */
using UnityEngine;

public class scr_sharkfin : MonoBehaviour
{
	private Rigidbody2D rig;
	float limitx;
	public float spd;
	// Use this for initialization
	void Start ()
	{
		limitx = Mathf.Abs(transform.position.x);
		rig = GetComponent<Rigidbody2D>();
		rig.velocity = new Vector2(Random.Range(spd / 1.5f, spd * 1.5f), 0);
	}
	
	void FixedUpdate ()
	{
		if(transform.position.x > limitx)
		{
			rig.velocity = new Vector2(Random.Range(-spd / 1.5f, -spd * 1.5f), 0);
			transform.localScale = new Vector3(-2, 2, 2);
		}

		if(transform.position.x < -limitx)
		{
			rig.velocity = new Vector2(Random.Range(spd / 1.5f, spd * 1.5f), 0);
			transform.localScale = new Vector3(2, 2, 2);
		}
	}
}
