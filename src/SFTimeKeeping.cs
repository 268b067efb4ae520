using UnityEngine;
using Assets.Common.Source;

/// <summary>
/// This class records the amount of time a player has been playing also any kinds of modes they are in 
/// while they do so. For now we are just going to track the amount of time they have been playing not showing ads.
/// 
/// Timestamps should be stored locally as well as in your analytics data, so they can be correlated with serve logs.
/// </summary>
public class SFTimeKeeping : MonoBehaviour 
{
	public float TotalTime;
	public float TotalTimePlaying;
	private float _lastSaveTime;
	/// <summary>
	/// The timer starts paused, so TotalTimePlaying grows only after SetPaused(false).
	/// </summary>
	private bool _paused = true;
	
	private static SFTimeKeeping _instance;
	public static void Initialize()
	{
		// Repeated calls keep the first instance.
		if (_instance != null)
		{
			return;
		}
		GameObject go = new GameObject("TimeKeeping");
		_instance = go.AddComponent<SFTimeKeeping>();
	}
	
	
	public static SFTimeKeeping GetInstance()
	{
		return _instance;
	}
	
	void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
	
	void Start()
	{
		// Totals carry over between sessions from PlayerPrefs.
		TotalTime = PlayerPrefs.GetFloat("TotalTime", 0.0f);
		TotalTimePlaying = PlayerPrefs.GetFloat("TotalTimePlaying", 0.0f);
	}
	
	void Update()
	{
		TotalTime += Time.deltaTime;
		if (!_paused)
		{
			TotalTimePlaying += Time.deltaTime;
		}
		
		// every 5 seconds record our time.
		if (Time.time - _lastSaveTime > 5.0f)
		{
			PlayerPrefs.SetFloat("TotalTime", TotalTime);
			PlayerPrefs.SetFloat("TotalTimePlaying", TotalTimePlaying);
			_lastSaveTime = Time.time;
		}
	}
	
	public void SetPaused(bool paused)
	{
		_paused = paused;
	}
}
