// The client of the game's server, a persistent singleton.
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Assets.Common.Source;
using UnityEngine;
using UnityEngine.Events;

public class SFCyvaFenServer : MonoBehaviour
{
    public string ServerUrl = "http://localhost:8080/";
    public string GameId = "the_bait";

    private static SFCyvaFenServer _instance;
    private string _countryCode = string.Empty;
    private bool _registering;
    private bool _registered;
    private UnityAction<bool> _registrationCompletedHandler;

    /// <summary>
    /// The object is created lazily on first use and survives scene loads. Adding the component
    /// leads to Start, which begins registration.
    /// </summary>
    public static SFCyvaFenServer GetInstance()
    {
        if (_instance == null)
        {
            var obj = new GameObject("CyvaFenServer");
            DontDestroyOnLoad(obj);
            _instance = obj.AddComponent<SFCyvaFenServer>();
        }
        return _instance;
    }

    private void Start()
    {
        SendCountryRequest();
    }

    public string GetCountryCode()
    {
        return _countryCode;
    }

    public bool IsRegistrationCompleted()
    {
        return _registered;
    }

    /// <summary>
    /// If registration has already succeeded, the handler runs at once with true. Otherwise it
    /// waits. Handlers stay queued after a failure, so a later successful retry still reaches them.
    /// </summary>
    public void AddRegistrationCompletedHandler(UnityAction<bool> handler)
    {
        if (_registered)
        {
            handler(true);
        }
        else
        {
            _registrationCompletedHandler += handler;
        }
    }

    public void SendCountryRequest()
    {
        // A second call while a request is in flight, or after success, does nothing. A failure
        // resets _registering, which allows a retry.
        if (_registering || _registered)
        {
            return;
        }
        _registering = true;
        SendRequest("getcountry", null, HandleCountryResponse);
    }

    /// <summary>
    /// Registration takes two steps: getcountry, then register with that country. A failed first
    /// step ends the attempt as failed.
    /// </summary>
    private void HandleCountryResponse(bool success, JSONObject json, byte[] data)
    {
        if (!success)
        {
            OnRegistrationCompleted(false);
            return;
        }
        // If the answer has no CountryCode field, _countryCode keeps its earlier value (empty at
        // first), and that value is what gets sent.
        json.GetField(ref _countryCode, "CountryCode");
        var request = new JSONObject();
        request.AddField("Country", _countryCode);
        SendRequest("register", request, HandleRegisterResponse);
    }

    private void HandleRegisterResponse(bool success, JSONObject json, byte[] data)
    {
        OnRegistrationCompleted(success);
    }

    private void OnRegistrationCompleted(bool success)
    {
        SFDebug.Log("registration completed success=" + success);
        _registering = false;
        _registered = success;
        // The handler is copied first so it still runs after the field is cleared. The field is
        // cleared only on success, so handlers survive a failure.
        UnityAction<bool> handler = _registrationCompletedHandler;
        if (success)
        {
            _registrationCompletedHandler = null;
        }
        if (handler != null)
        {
            handler(success);
        }
    }

    public void SendRequest(string action, JSONObject data, UnityAction<bool, JSONObject, byte[]> handler)
    {
        StartCoroutine(DoRequest(action, data, handler));
    }

    private IEnumerator DoRequest(string action, JSONObject data, UnityAction<bool, JSONObject, byte[]> handler)
    {
        // Every action is posted as the same envelope: device, game and the caller's data nested
        // under "Data".
        var request = new JSONObject();
        request.AddField("DeviceId", SystemInfo.deviceUniqueIdentifier);
        request.AddField("GameId", GameId);
        request.AddField("Data", data);
        var headers = new Dictionary<string, string>();
        headers["Content-Type"] = "application/json";
        var www = new WWW(ServerUrl + action, Encoding.UTF8.GetBytes(request.ToString()), headers);
        yield return www;

        JSONObject json = null;
        // A request succeeds only if there is no transport error and the body parses to non-null
        // JSON. On a transport error the handler gets a null json and null bytes.
        bool success = string.IsNullOrEmpty(www.error);
        if (success)
        {
            json = new JSONObject(www.text);
            success = json.type != JSONObject.Type.NULL;
        }
        else
        {
            SFDebug.LogWarning("request " + action + " failed: " + www.error);
        }
        if (handler != null)
        {
            handler(success, json, success ? www.bytes : null);
        }
    }
}
