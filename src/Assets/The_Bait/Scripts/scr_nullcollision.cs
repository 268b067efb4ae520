/*
 * Provides a 2D collision-enter handler whose body is empty.
 */
using UnityEngine;

public class scr_nullcollision : MonoBehaviour
{
	void OnCollisionEnter2D(Collision2D coll)
	{
        
	}
}
