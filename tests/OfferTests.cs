// Free-coin offers through the scenes' offer manager, the bait store's offer list, the phone stand-in and the server stand-in.
using System;
using System.Linq;
using Soomla;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OfferTests : GameTest
{
    const string FishFarm = "com.example.fishfarm", ReefRun = "com.example.reefrun", ShellShock = "com.example.shellshock";

    /// <summary>
    /// Finds the scene's offer manager and returns null when there is none.
    /// </summary>
    static SFOfferManager Manager => UnityEngine.Object.FindObjectOfType<SFOfferManager>();
    static string[] Listed => Manager.Offers.Select(o => o.PackageName).ToArray();
    static int Coins => SFShopManager.GetItemBalance("coin_currency");
    static string Device => SystemInfo.deviceUniqueIdentifier;
    /// <summary>
    /// Reads field key of pending offer i from KeyValueStorage, as "PendingOffer" + key + i.
    /// </summary>
    static string Stored(string key, int i = 0) => KeyValueStorage.GetValue("PendingOffer" + key + i);

    /// <summary>
    /// The analytics actions recorded so far, read from PlayerPrefs in order.
    /// </summary>
    static string[] Recorded => Enumerable.Range(0, PlayerPrefs.GetInt("NumActions")).Select(i => PlayerPrefs.GetString("ActionType" + i)).ToArray();

    // the `test` scene once the device is registered and the offers came
    void StartGame()
    {
        Load("test");
        Engine.Run(0.1f);
    }

    void Take(string package)
    {
        // Single throws unless exactly one listed offer has the package.
        Manager.ClickOffer(Manager.Offers.Single(o => o.PackageName == package));
        Engine.Frame();
    }

    // a pending offer kept by an earlier start, opened that many days ago
    static void OpenedBefore(int i, string package, int days)
    {
        // Sets the count to i + 1, so calls with i = 0 and then 1 leave two records. Each record
        // is an opened offer, state "2", with its click time set days ago in ticks.
        KeyValueStorage.SetValue("PendingOffersCount", "" + (i + 1));
        KeyValueStorage.SetValue("PendingOfferPackageName" + i, package);
        KeyValueStorage.SetValue("PendingOfferTimestamp" + i, "" + DateTime.Now.AddDays(-days).Ticks);
        KeyValueStorage.SetValue("PendingOfferClickID" + i, "c" + i);
        KeyValueStorage.SetValue("PendingOfferOfferID" + i, "o" + i);
        KeyValueStorage.SetValue("PendingOfferReward" + i, "10");
        KeyValueStorage.SetValue("PendingOfferState" + i, "2");
    }

    [Fact]
    public void OffersLeaveOutAppsOnThePhoneUnlessTheirOfferIsNotYetOpened()
    {
        StartGame();
        Assert.Equal(new[] { FishFarm, ReefRun, ShellShock }, Listed);
        Take(ReefRun);
        Take(ShellShock);
        Phone.Install(ShellShock);
        // ShellShock is installed and opened, so its offer is completed. ReefRun was clicked but
        // never opened.
        Phone.Open(ShellShock);

        // the apps are removed; then two are on the phone again
        Phone.Reset();
        Phone.Install(FishFarm);
        Phone.Install(ReefRun);
        StartGame();
        // FishFarm is installed with no pending offer and is hidden. ReefRun stays listed because
        // its offer is still unopened. ShellShock is absent although no longer installed, since
        // its offer was already opened.
        Assert.Equal(new[] { ReefRun }, Listed);
    }

    [Fact]
    public void ClickingAnAppAgainReplacesItsPendingOfferAndAnUnresolvedUrlIsOpenedAllTheSame()
    {
        StartGame();
        Take(FishFarm);
        string click = Stored("ClickID");

        // the same app again replaces its pending offer
        Take(FishFarm);
        // A second click on the same app replaces its record rather than adding one. The new click
        // id is the one sent in the latest startprocess.
        Assert.Equal("1", KeyValueStorage.GetValue("PendingOffersCount"));
        Assert.Equal((string)Server.Received("startprocess")[1]["Data"]["ClickId"], Stored("ClickID"));
        Assert.NotEqual(click, Stored("ClickID"));

        // a tracking URL that never reaches a store: after 8 seconds it is opened all the same
        Manager.ClickOffer(new SFOffer { OfferID = "900", PackageName = "com.example.slow", ObjectiveURL = "https://track.example/[[clickid]]", Reward = 10 });
        Engine.Run(7.8f);
        // The unresolved URL is not opened by 7.9 s of simulated time.
        Assert.DoesNotContain(Output, l => l.StartsWith("OpenURL: https://track.example/"));
        Engine.Run(0.3f);
        Assert.Contains(Output, l => l.Contains("url resolved failed"));
        // At about 8.2 s it is opened with the click id of record 1 put in place of the
        // placeholder.
        Assert.Contains("OpenURL: https://track.example/" + Stored("ClickID", 1), Output);
    }

    [Fact]
    public void AnOfferClickedInTheListIsStartedAndOnceOpenedPaidOnceAndItsRowIsGone()
    {
        Load("shop");
        Engine.Run(0.1f);
        Click("FreeCoinsButton");
        Engine.Run(1.7f);
        Assert.Equal(new[] { FishFarm, ReefRun, ShellShock }, Find("FreeCoinsList").GetComponentsInChildren<Button>().Select(b => b.name));
        Assert.Equal("Fish Farm +150", Find(FishFarm).GetComponentInChildren<Text>().text);
        Click(FishFarm);
        Engine.Frame();
        string click = Stored("ClickID");
        // The click id is all digits. The same id and offer 101 go to startprocess and into the
        // store link.
        Assert.Matches("^[0-9]+$", click);
        var start = Server.Received("startprocess").Single()["Data"];
        Assert.Equal(("101", click), ((string)start["OfferId"], (string)start["ClickId"]));
        // The referrer is URL-encoded: %3D is = and %26 is &.
        Assert.Contains("OpenURL: market://details?id=" + FishFarm + "&referrer=clickid%3D" + click + "%26deviceid%3D" + Device + "%26gameid%3Dthe_bait", Output);
        Assert.Equal(FishFarm, Stored("PackageName"));

        long clicked = long.Parse(Stored("Timestamp"));
        Phone.Install(FishFarm);
        // Installing sets state 1 and a later timestamp but pays nothing.
        Assert.Equal("1", Stored("State"));
        long installed = long.Parse(Stored("Timestamp"));
        Assert.True(installed > clicked);
        Assert.Equal(0, Coins);

        Phone.Open(FishFarm);
        Engine.Frame();
        // Opening sets state 2 and pays 150 coins. It also removes the row and sends one postback,
        // and the three actions are recorded in order.
        Assert.Equal("2", Stored("State"));
        Assert.True(long.Parse(Stored("Timestamp")) > installed);
        Assert.Equal(150, Coins);
        Assert.Null(Find(FishFarm));
        var postback = Server.Received("clientpostback").Single()["Data"];
        Assert.Equal((Stored("ClickID"), "101"), ((string)postback["ClickId"], (string)postback["OfferId"]));
        Assert.Equal(new[] { "OfferClicked", "Offerinstalled", "OfferOpened" }, Recorded);

        // a package the game never sent to the store
        Manager.SendMessage("OnOfferChangedState", "com.example.unknown;2");
        Assert.Contains(Output, l => l.Contains("Pending Offer not found for package com.example.unknown"));
        Assert.Equal(150, Coins);
    }

    [Fact]
    public void AnAppOpenedWhileTheGameWasAwayIsRewardedOnceWhenTheGameIsShown()
    {
        Load("shop");
        Engine.Run(0.1f);
        Take(ReefRun);
        Load("logo");
        Phone.Install(ReefRun);
        Phone.Open(ReefRun);

        StartGame();
        Assert.Contains(ReefRun, Listed);
        Click("PlayButton");
        // The app opened while the logo scene was loaded is paid 200 once, about 2 s after play.
        Engine.Run(2f);
        Assert.Equal(200, Coins);
        Assert.DoesNotContain(ReefRun, Listed);
        Assert.Single(Server.Received("clientpostback"));
        // A further check finds nothing left to pay.
        Manager.CheckForInstalledOffers(string.Empty);
        Assert.Equal(200, Coins);
    }

    [Fact]
    public void CreditsArePolledAfterAClickAndOldOpenedOffersAreDropped()
    {
        OpenedBefore(0, ReefRun, 8);
        OpenedBefore(1, ShellShock, 6);
        Server.AddCredits(Device, 300);
        StartGame();
        // Credits are not polled at start; the first poll follows the click and pays the 300
        // waiting.
        Assert.Empty(Server.Received("getcredits"));
        Take(FishFarm);
        Assert.Equal(300, Coins);
        Assert.Equal(0, Server.Credits(Device));

        Server.AddCredits(Device, 50);
        // About 60 s later a second poll picks up the 50 added since.
        Engine.Run(60.2f);
        Assert.Equal(350, Coins);
        Assert.Equal("2", KeyValueStorage.GetValue("PendingOffersCount"));
        // ReefRun, opened 8 days ago, is dropped, while ShellShock at 6 days is kept. FishFarm's
        // new offer takes index 1.
        Assert.Equal(new[] { ShellShock, FishFarm }, new[] { Stored("PackageName"), Stored("PackageName", 1) });
    }
}
