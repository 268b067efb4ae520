/*
 * Manages app-install offers. After server registration it fetches offers, drops those whose
 * package is installed or already opened, and notifies listeners. Clicking an offer builds a click
 * id, reports it, starts polling credits on a schedule and resolves the offer URL; once resolved,
 * the offer is saved as pending in key-value storage, handed to the Android side and opened.
 * Native callbacks move pending offers to Installed or Opened, add the coin reward and post back
 * to the server, and a once-a-minute check purges offers opened seven or more days ago.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Common.Source;
using Soomla;

/// <summary>
/// Saved as its int value, so the order of members must match existing stored data.
/// </summary>
public enum EPendingOfferState
{
    Unknown,
    Installed,
    Opened
}

public class SFOfferManager : MonoBehaviour
{
    private UnityEngine.Events.UnityAction _onGotOffersHandler;
    public UnityEngine.Events.UnityAction<string> PackageInstalledHandler;
    public UnityEngine.Events.UnityAction UrlResolvedHandler;
	public List<SFOffer> Offers = new List<SFOffer>();
    private SFTimerManager _timerManager;
    private SFShopManager _shopManager;
    private SFUrlResolver _urlResolver;

    /// <summary>
    /// A click sends an immediate getcredits query, then one more after each of these delays,
    /// making 7 queries over 500 s; after the last, _currentInterval returns to -1.
    /// </summary>
    private float[] _queryIntervals = {60f,60f,80f,100f,100f,100f};
    /// <summary>
    /// -1 means no credit schedule is running; ClickOffer starts one only then, so a click during a
    /// running schedule does not restart it.
    /// </summary>
    private int _currentInterval = -1;
    private float _lastCheckPendingOffersTime;
    private List<SFPendingOffer> _pendingOffers = new List<SFPendingOffer>();
    /// <summary>
    /// Set by ClickOffer and read by OnUrlResolved when the resolve finishes.
    /// </summary>
    private SFPendingOffer _pendingOffer;
	
	// Use this for initialization
	void Start ()
	{
        // Loaded first so the pending list is ready to filter offers that arrive later.
        LoadPendingOffers();
        _timerManager = gameObject.AddComponent<SFTimerManager>();
        _shopManager = FindObjectOfType<SFShopManager>();
        SFCyvaFenServer.GetInstance().AddRegistrationCompletedHandler(OnRegistrationCompleted);
	    _urlResolver = gameObject.AddComponent<SFUrlResolver>();
	    _urlResolver.AddUrlResolvedHandler(OnUrlResolved);
	}


    public void Update()
    {
        // _lastCheckPendingOffersTime starts at 0, so the first purge runs once Time.time passes
        // 60 s.
        if (Time.time - _lastCheckPendingOffersTime > 60f)
        {
            _lastCheckPendingOffersTime = Time.time;
            CheckPendingOffers();
        }
    }

    void OnRegistrationCompleted(bool success)
    {
        SFDebug.Log("offermanager on registration completed succes=" + success);
        if (success)
        {
            SendGetOffersRequest();
        }
    }

    /// <summary>
    /// If offers already exist the handler runs at once and is not kept; otherwise it waits for a
    /// getoffers response and then stays subscribed.
    /// </summary>
    public void AddOnGotOffersHandler(UnityEngine.Events.UnityAction handler)
    {
        if (Offers.Count > 0)
        {
            handler();
        }
        else if (_onGotOffersHandler == null)
        {
            _onGotOffersHandler = handler;
        }
        else
        {
            _onGotOffersHandler += handler;
        }
    }

    public void ClickOffer(SFOffer offer)
    {
        var now = System.DateTime.Now;
        // Device id, offer id and the current file time are concatenated, then reduced to the
        // unsigned 32-bit value of the string's hash; a hash of -5, for example, becomes
        // "4294967291".
        var clickid = SystemInfo.deviceUniqueIdentifier + offer.OfferID + now.ToFileTimeUtc();
        clickid = Convert.ToString((uint)clickid.GetHashCode());

        var url = offer.ObjectiveURL;
        // Placeholders are replaced where present; a URL without them is used unchanged.
        url = url.Replace("[[clickid]]", clickid);
        url = url.Replace("[[deviceid]]", SystemInfo.deviceUniqueIdentifier);
        url = url.Replace("[[gameid]]", SFCyvaFenServer.GetInstance().GameId);

        SFDebug.Log("new url = " + url);
        _pendingOffer = new SFPendingOffer()
        {
            PackageName = offer.PackageName,
            TimeStamp = System.DateTime.Now,
            ClickId = clickid,
            OfferId = offer.OfferID,
            Reward = offer.Reward
        };
        SFStatisticsManager.GetInstance().RecordAction("OfferClicked", _pendingOffer.PackageName);
        SendOfferClickRequest(offer.OfferID, clickid);
        if (_currentInterval == -1) QueryInstalledOffers();
        _urlResolver.ResolveUrl(url);

    }

    private void OnUrlResolved(bool success,string url)
    {
        if (UrlResolvedHandler != null)
        {
            UrlResolvedHandler();
        }
        
        if (!success)
        {
            SFDebug.Log("url resolved failed. final url=" + url);
        }
        else
        {
            SFDebug.Log("url resolved succesfully. final url=" + url);
        }

        // Passes the clicked package to the static MonitorPackageStatic method of the Android
        // activity class.
        using (var activityClass = new AndroidJavaClass("com.cyvafen.utils.SFCyvaFenActivity"))
        {
            activityClass.CallStatic("MonitorPackageStatic", _pendingOffer.PackageName);
        }

        bool offerFound = false;
        // A package already pending is updated in place rather than added, and its State is not
        // reset, so a re-click on an Opened package stays Opened.
        foreach (var pendingOffer in _pendingOffers)
        {
            if (pendingOffer.PackageName.Equals(_pendingOffer.PackageName) )
            {
                pendingOffer.ClickId = _pendingOffer.ClickId;
                pendingOffer.Reward = _pendingOffer.Reward;
                pendingOffer.OfferId = _pendingOffer.OfferId;
                pendingOffer.ClickId = _pendingOffer.ClickId;
                pendingOffer.TimeStamp = _pendingOffer.TimeStamp;
                offerFound = true;
                break;
            }
        }

        if (!offerFound)
        {
            _pendingOffers.Add(_pendingOffer);
        }

        SavePendingOffers();

        // The URL opens whether resolution succeeded or timed out; after a timeout it is the last
        // URL the plugin reported.
        Application.OpenURL(url);
    }

    void QueryInstalledOffers()
    {
        SendGetCreditsRequest();
        _currentInterval++;
        if (_currentInterval >= _queryIntervals.Length)
        {
            _currentInterval = -1;
            return;
        }

        _timerManager.AddTimer(_queryIntervals[_currentInterval], QueryInstalledOffers);
    }

    void SendGetOffersRequest()
    {
        var request = new JSONObject();
        request.AddField("GoogleAccount", string.Empty);
        request.AddField("Country", SFCyvaFenServer.GetInstance().GetCountryCode());
        SFDebug.Log("sending get offers request");
        SFCyvaFenServer.GetInstance().SendRequest("getoffers", request, HandleGetOffersResponse);
    }

    void HandleGetOffersResponse(bool success, JSONObject obj, byte[] data)
    {
        if (obj == null)
        {
            return;
        }

        // The response is read as a JSON array of offer objects, and null entries are skipped.
        for (int i = 0; i < obj.Count; i++)
        {
            var offerJson = obj[i];
            if (offerJson == null)
            {
                continue;
            }

            var offer = new SFOffer();
            offerJson.GetField(ref offer.OfferID, "OfferId", null);
            offerJson.GetField(ref offer.AppTitle, "AppTitle", null);
            offerJson.GetField(ref offer.ObjectiveURL, "ObjectiveURL", null);
            offerJson.GetField(ref offer.IconURL, "IconURL", null);
            offerJson.GetField(ref offer.PackageName, "AppId", null);
            offerJson.GetField(ref offer.Reward, "Reward", null);

            // An offer without a package name is dropped, since installs are tracked by package.
            if (string.IsNullOrEmpty(offer.PackageName))
            {
                continue;
            }

            bool installed = false;
            if (IsPackageInstalled(offer.PackageName))
            {
                installed = true;
            }

            // A pending entry overrides the install check: Opened hides the offer, while Installed
            // or Unknown shows it even if the package is present.
            foreach (var pOffer in _pendingOffers)
            {
                if (pOffer.PackageName.Equals(offer.PackageName))
                {
                    if (pOffer.State == EPendingOfferState.Opened)
                    {
                        installed = true;
                    }
                    else if (pOffer.State == EPendingOfferState.Installed || pOffer.State == EPendingOfferState.Unknown)
                    {
                        installed = false;
                    }

                    break;
                }

            }

            if (installed)
            {
                continue;
            }

            Offers.Add(offer);
        }

        // Listeners fire even when the response added no offers, but not when obj is null.
        if (_onGotOffersHandler != null)
        {
            _onGotOffersHandler();
        }
    }


    void SendOfferClickRequest(string offerid,string clickid)
    {
        var request = new JSONObject();
        request.AddField("OfferId", offerid);
        request.AddField("ClickId", clickid);
        SFDebug.Log(request.ToString());
        SFCyvaFenServer.GetInstance().SendRequest("startprocess", request, HandleOfferClickResponse);
    }

    void HandleOfferClickResponse(bool success, JSONObject obj, byte[] data)
    {

    }

    void SendClientPostBackRequest(SFPendingOffer pendingOffer)
    {
        var request = new JSONObject();
        request.AddField("ClickId", pendingOffer.ClickId);
        request.AddField("OfferId", pendingOffer.OfferId);
        SFCyvaFenServer.GetInstance().SendRequest("clientpostback", request, null);
    }

    void SendGetCreditsRequest()
    {
        var request = new JSONObject();
        SFCyvaFenServer.GetInstance().SendRequest("getcredits", request, HandleGetCreditsResponse);
    }

    void HandleGetCreditsResponse(bool success, JSONObject obj, byte[] data)
    {
        if (!success)
        {
            return;
        }

        int totalCredit = 0;
        // A missing Credits field leaves 0, and only a positive total is added to coins.
        obj.GetField(ref totalCredit, "Credits", null);
        if (totalCredit > 0)
        {
            _shopManager.AddCoins(totalCredit);
        }
    }

    bool IsPackageInstalled(string packageName)
    {
        using (var activityClass = new AndroidJavaClass("com.cyvafen.utils.SFInstallCheck"))
        {
            return activityClass.CallStatic<bool>("IsPackageInstalled",packageName);
        }
    }

    void SavePendingOffers()
    {
        // Stored as a count plus six string keys per index. Keys for indices beyond a smaller
        // count stay in storage but are never read, since loading stops at the count.
        KeyValueStorage.SetValue("PendingOffersCount",string.Empty + _pendingOffers.Count);
        for (int i = 0; i < _pendingOffers.Count; i++)
        {
            KeyValueStorage.SetValue("PendingOfferPackageName" + i,string.Empty+_pendingOffers[i].PackageName);
            KeyValueStorage.SetValue("PendingOfferTimestamp" + i, string.Empty + _pendingOffers[i].TimeStamp.Ticks);
            KeyValueStorage.SetValue("PendingOfferClickID" + i, string.Empty + _pendingOffers[i].ClickId);
            KeyValueStorage.SetValue("PendingOfferOfferID" + i, string.Empty + _pendingOffers[i].OfferId);
            KeyValueStorage.SetValue("PendingOfferReward" + i, string.Empty + _pendingOffers[i].Reward);
            KeyValueStorage.SetValue("PendingOfferState" + i, string.Empty + (int)_pendingOffers[i].State);
        }
    }


    void LoadPendingOffers()
    {
        _pendingOffers.Clear();
        int offersCount = 0;
        String value = KeyValueStorage.GetValue("PendingOffersCount");
        // A missing or empty count means no pending offers.
        if (value != null && value.Length > 0)
        {
            offersCount = Convert.ToInt32(value);
        }

        SFDebug.Log("pendingOfferCount=" + offersCount);

        for (int i = 0; i < offersCount; i++)
        {
            SFPendingOffer offer = new SFPendingOffer();
            _pendingOffers.Add(offer);
            offer.PackageName = KeyValueStorage.GetValue("PendingOfferPackageName" + i);
            // Convert returns 0 for a null string, so a missing timestamp, reward or state key
            // loads as tick 0, reward 0 and Unknown.
            offer.TimeStamp = new DateTime(Convert.ToInt64(KeyValueStorage.GetValue("PendingOfferTimestamp" + i)));
            offer.ClickId = KeyValueStorage.GetValue("PendingOfferClickID" + i);
            offer.OfferId = KeyValueStorage.GetValue("PendingOfferOfferID" + i);
            offer.Reward = Convert.ToInt32(KeyValueStorage.GetValue("PendingOfferReward" + i));
            offer.State =
                (EPendingOfferState)Convert.ToInt32(KeyValueStorage.GetValue("PendingOfferState" + i));
            SFDebug.Log("pendingOffer name=" + offer.PackageName + " state="+offer.State+" timestamp = "+offer.TimeStamp.ToLongDateString());
        }
    }

    void CheckPendingOffers()
    {
        bool changed = false;
        int i = 0;
        // The index advances only when nothing is removed, so RemoveAt does not skip the element
        // shifted into place.
        while (i < _pendingOffers.Count)
        {
            bool removeOffer = false;
            var offer = _pendingOffers[i];
            if (offer.State == EPendingOfferState.Opened)
            {
                var timeSinceOpening = DateTime.Now - offer.TimeStamp;
                // Only Opened offers expire, 7 days after being marked; Installed and Unknown
                // entries stay.
                if (timeSinceOpening.TotalDays >= 7)
                {
                    removeOffer = true;
                }
            }
            if (removeOffer)
            {
                changed = true;
                _pendingOffers.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        if (changed)
        {
            SavePendingOffers();
        }
    }

    public void OnOfferChangedState(string pars)
    {
        // pars has the form "package;state"; for example "pkg;2" marks that package Opened.
        string[] splittedPars = pars.Split(";".ToCharArray());
        string packageName = splittedPars[0];
        int state = Convert.ToInt32(splittedPars[1]);

        SFDebug.Log("offer state changed package=" + packageName + " state=" + state);


        SFPendingOffer offer = null;
        foreach (var pOffer in _pendingOffers)
        {
            if (pOffer.PackageName.Equals(packageName))
            {
                offer = pOffer;
                break;
            }
        }

        if (offer == null)
        {
            SFDebug.LogError("Pending Offer not found for package " + packageName);
            return;
        }

        // State codes other than 1 and 2 are logged and change nothing.
        if (state == 1) //installed
        {
            offer.State = EPendingOfferState.Installed;
            offer.TimeStamp = DateTime.Now;
            SavePendingOffers();
            SFStatisticsManager.GetInstance().RecordAction("Offerinstalled", offer.PackageName);
        }
        else if (state == 2) //opened
        {
            offer.State = EPendingOfferState.Opened;
            offer.TimeStamp = DateTime.Now;
            // Unlike CheckForInstalledOffers, this path does not skip an offer that is already
            // Opened before adding its reward.
            _shopManager.AddCoins(offer.Reward);
            SavePendingOffers();

            if (PackageInstalledHandler != null)
            {
                PackageInstalledHandler(packageName);
            }

            SendClientPostBackRequest(offer);
            SFStatisticsManager.GetInstance().RecordAction("OfferOpened", offer.PackageName);

        }
    }

    public void CheckForInstalledOffers(string data)
    {
        SFDebug.Log("check for installed offers called");
        using (var activityClass = new AndroidJavaClass("com.cyvafen.utils.SFCyvaFenActivity"))
        {
            var packagesString = activityClass.CallStatic<string>("GetPackageListStatic", "OpenedPackage",true);
            SFDebug.Log("packages=" + packagesString);
            // Split() with no arguments splits on any whitespace, and Contains then needs an exact
            // package-name match.
            var packageList = packagesString.Split();

            foreach (var offer in _pendingOffers)
            {
                if (offer.State == EPendingOfferState.Opened)
                {
                    continue;
                }

                if(packageList.Contains(offer.PackageName))
                {
                    offer.State = EPendingOfferState.Opened;
                    offer.TimeStamp = DateTime.Now;
                    _shopManager.AddCoins(offer.Reward);
                    SavePendingOffers();
                    // Removes every listed offer for that package so it no longer shows;
                    // OnOfferChangedState leaves Offers unchanged.
                    int i = 0;
                    while (i < Offers.Count)
                    {
                        if (Offers[i].PackageName == offer.PackageName)
                        {
                            Offers.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }

                    if (PackageInstalledHandler != null)
                    {
                        PackageInstalledHandler(offer.PackageName);
                    }

                    SendClientPostBackRequest(offer);
                    SFStatisticsManager.GetInstance().RecordAction("OfferOpened", offer.PackageName);
                }
            }
        }
    }
}
