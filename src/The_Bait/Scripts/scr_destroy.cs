using UnityEngine;

public class scr_destroy : MonoBehaviour
{
	
	public float delay;
	// Use this for initialization
	void Start()
	{
		// Removes this object delay seconds after start; a delay of 0 removes it at the end of the
		// frame.
		Destroy(gameObject, delay);
	}
}
