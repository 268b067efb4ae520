using UnityEngine;
using Assets.Common.Source;

public class SFUrlResolver : MonoBehaviour
{
    private float _startTime;
    private bool _started;
    private UnityEngine.Events.UnityAction<bool,string> _urlResolvedHandler;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (!_started)
        {
            return;
        }

        using (var pluginClass = new AndroidJavaClass("com.cyvafen.utils.SFUrlResolver"))
        using (var instance = pluginClass.CallStatic<AndroidJavaObject>("GetInstance"))
        {
            var url = instance.Call<string>("GetURL");
            if (url != null)
            {
                SFDebug.Log("url=" + url);
            }
            if (url != null && (url.StartsWith("https://play.google.com") || url.StartsWith("market://")))
            {
                // The handler is called without a null check, so one must be added before
                // ResolveUrl.
                _urlResolvedHandler(true, url);
                Completed();
                return;
            }

            if(Time.time - _startTime > 8f)
            {
                _urlResolvedHandler(false, url);
                Completed();
                return;
            }
        }
	}

    void Completed()
    {
        _startTime = 0;
        // Clearing _started stops polling and lets the next ResolveUrl start.
        _started = false;
        using (var pluginClass = new AndroidJavaClass("com.cyvafen.utils.SFUrlResolver"))
        using (var instance = pluginClass.CallStatic<AndroidJavaObject>("GetInstance"))
        {
            instance.Call("CleanUp");
        }
    }

    public void ResolveUrl(string url)
    {
        // A request made while one is running is logged and dropped, with no callback for it.
        if (_started)
        {
            SFDebug.LogError("cann not resolve url" + url + " already running!!!");
            return;
        }

        using (var pluginClass = new AndroidJavaClass("com.cyvafen.utils.SFUrlResolver"))
        using (var instance = pluginClass.CallStatic<AndroidJavaObject>("GetInstance"))
        {
            instance.Call("ResolveURL", url);
        }

        _started = true;
        _startTime = Time.time;
    }

    /// <summary>
    /// Handlers only accumulate, and every one is called for each result.
    /// </summary>
    public void AddUrlResolvedHandler(UnityEngine.Events.UnityAction<bool,string> handler)
    {
        if (_urlResolvedHandler == null)
        {
            _urlResolvedHandler = handler;
        }
        else
        {
            _urlResolvedHandler += handler;
        }
    }
}
