using UnityEngine;

public class SFSplineStyles : MonoBehaviour
{
    /// <summary>
    /// Array positions are the style indices used by points and meshes.
    /// </summary>
    public SFSplineStyle[] Styles;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
