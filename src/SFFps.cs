using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attach this to a text element, it will show you the FPS(frames per second) 
/// that your build is running at.
/// </summary>
public class SFFps : MonoBehaviour {
    public Text txt;
    private float fps;
    private float update;
    private float frames;
    private float updaterate = 1.0f;
    
	void Start()
	{
		
	}
    
    /// <summary>
    /// Counts frames until the next one-second boundary, then shows that count. With updaterate
    /// 1.0, the count is frames per second.
    /// </summary>
    void Update() 
    { 
        if (Time.time < update) 
        { 
            frames++; 
        } 
        else 
        { 
            fps = frames * updaterate; 
            txt.text = "fps: " + Mathf.Round(fps); 
            frames = 1; 
            update += updaterate; 
        }
 
    } 
}
