/*
 * Resets the local position to its start value after every frame's updates.
 */
using UnityEngine;

public class scr_positionHolder : MonoBehaviour
{
	
	Vector3 basePos;
	
	void Start()
	{
		basePos = transform.localPosition;
	}
	
	void LateUpdate()
	{
		transform.localPosition = basePos;
	}
}
