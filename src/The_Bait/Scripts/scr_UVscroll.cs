/*
 * Scrolls the main texture offset by scroll units per second.
 */
using UnityEngine;

public class scr_UVscroll : MonoBehaviour
{
	
	public Vector2 scroll;
	public Renderer ren;
	
	void LateUpdate()
	{
		ren.material.mainTextureOffset += scroll * Time.deltaTime;
	}
	
}
