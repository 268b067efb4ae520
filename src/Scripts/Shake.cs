/*
 * Jitters the object around its position for Duration seconds after DoShake and then puts it back.
 */
using UnityEngine;

public class SFShaker : MonoBehaviour
{

	/// <summary>
	/// Far in the past, so no shake runs at start.
	/// </summary>
	private float _startTime = -1000;
	public float Duration = 1;
	public Vector3 Amount = new Vector3(0.5f, 0.5f, 0);
	private Vector3 _startPosition;
	private bool _shaking;
	// Use this for initialization
	void Start () {
	
	}

	public void DoShake()
	{
		_startTime = Time.time;
		// The rest position is captured only when no shake is running, so calling again mid-shake
		// extends it without drifting.
		if (!_shaking)
		{
			_startPosition = transform.position;
		}
		_shaking = true;
	}



	public void Update()
	{
	    if (Time.time - _startTime < Duration)
	    {
	        // One random factor scales the whole Amount, so the offset stays on the line through
	        // Amount's direction.
	        transform.position = _startPosition + Random.Range(-1f, 1f) * Amount;
	    }
	    else if (_shaking)
	    {
	        _shaking = false;
	        transform.position = _startPosition;
	    }
	}
}
