// The game server through the real client and the server stand-in: registration, price list, statistics, server params.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class ServerTests : GameTest
{
    // records an action in the frame whose Update sent the statistics, before the server's answer is handled
    class Recorder : MonoBehaviour
    {
        public System.Func<bool> Sent;

        void Update()
        {
            if (Sent())
            {
                SFStatisticsManager.GetInstance().RecordAction("Retry", "while the push is answered");
                Destroy(this);
            }
        }
    }

    static SFCyvaFenServer Client => SFCyvaFenServer.GetInstance();
    static SFShopManager Manager => Object.FindObjectOfType<SFShopManager>();
    static string Device => SystemInfo.deviceUniqueIdentifier;


    [Fact]
    public void RegistrationAsksTheCountryThenRegistersAndHandlersHearItOnce()
    {
        var before = new List<bool>();
        Client.AddRegistrationCompletedHandler(before.Add);
        Load("test");
        Engine.Run(0.1f);
        Assert.Single(Server.Received("getcountry"));
        // The country answered by getcountry is what the register request carries in its Data.
        Assert.Equal("US", (string)Server.Received("register").Single()["Data"]["Country"]);
        Assert.True(Server.IsRegistered(Device) && Client.IsRegistrationCompleted());
        Assert.Equal("US", Client.GetCountryCode());

        var after = new List<bool>();
        Client.AddRegistrationCompletedHandler(after.Add);
        // A second load in the same run must not register again, so register stays at a single
        // request.
        Load("test");
        Engine.Run(0.1f);
        Assert.Equal(new[] { true }, before);
        Assert.Equal(new[] { true }, after);
        Assert.Single(Server.Received("register"));
    }

    [Fact]
    public void UnreachableServerFailsRegistrationAndFreeCoinsAsksAgain()
    {
        // With nothing answering at this URL, registration fails and every handler hears false.
        Scenes.ServerUrl = "http://127.0.0.1:9/";
        var heard = new List<bool>();
        Client.AddRegistrationCompletedHandler(heard.Add);
        Load("shop");
        Engine.Run(0.1f);
        Assert.Equal(new[] { false }, heard);
        Assert.False(Client.IsRegistrationCompleted());

        // The live client is pointed at the working server; the free coins button then retries
        // registration before asking for offers, so the same handler hears true second.
        Client.ServerUrl = Server.Url;
        Click("FreeCoinsButton");
        Engine.Run(0.1f);
        Assert.Equal(new[] { false, true }, heard);
        Assert.True(Server.IsRegistered(Device));
        Assert.Single(Server.Received("getoffers"));
    }

    [Fact]
    public void PriceListIsAskedOnceAndItsPricesAreTheCostsFromTheNextStart()
    {
        Load("test");
        Engine.Run(0.1f);
        Load("test");
        Engine.Run(0.1f);
        // Both loads in one run share a single getproducts request.
        Assert.Single(Server.Received("getproducts"));
        // Until a later start, costs stay the built-in ones, with the crown at 500.
        Assert.Equal(500, Manager.GetShopItem("crown").Cost);

        // NewStart begins another run over the same stored data, so the prices fetched earlier are
        // now the costs.
        NewStart();
        Load("test");
        foreach (JsonNode product in Server.Data["Products"].AsArray())
        {
            Assert.Equal((int)product["Price"], Manager.GetShopItem((string)product["ProductID"]).Cost);
        }
        // With 450 coins the crown leaves exactly 0, so the crown's fetched price is 450.
        Manager.AddCoins(450);
        Manager.BuyItem("crown");
        Assert.Equal(1, SFShopManager.GetItemBalance("crown"));
        Assert.Equal(0, SFShopManager.GetItemBalance("coin_currency"));
    }

    [Fact]
    public void StatisticsArePushedEveryTenSecondsAndKeptWhenThePushFails()
    {
        Load("test");
        Engine.Run(0.1f);
        Manager.AddCoins(500);
        Manager.BuyItem("pirate_hat");
        // This is the play time at the buy, which the pushed action must carry to three decimals.
        float total = SFTimeKeeping.GetInstance().TotalTime;
        // The push near ten seconds is refused: the failure is logged and the one Buy action stays
        // stored.
        Server.Refuse = true;
        Engine.Run(10.2f);
        Assert.Contains(Output, l => l.Contains("request saveactions failed"));
        Assert.Equal(1, PlayerPrefs.GetInt("NumActions"));

        Server.Refuse = false;
        // The Recorder fires in the frame the server first holds an action, which is the next push
        // about ten seconds on.
        new GameObject("Recorder").AddComponent<Recorder>().Sent = () => Server.Actions(Device).Count > 0;
        Engine.Run(10f);
        JsonNode action = Assert.Single(Server.Actions(Device));
        Assert.Equal("Buy", (string)action["ActionType"]);
        Assert.Equal("pirate_hat", (string)action["ActionDataString1"]);
        Assert.Equal(200, (int)action["ActionDataInt1"]);
        Assert.Equal(total, (float)action["TotalTime"], 3);
        Assert.Equal(1, PlayerPrefs.GetInt("NumActions"));   // the action that was not sent is kept
        Assert.Equal("Retry", PlayerPrefs.GetString("ActionType0"));
        // After about 20.3 seconds of running, the saved play time must lie between 15 and 20.5.
        Assert.InRange(PlayerPrefs.GetFloat("TotalTime"), 15f, 20.5f);
    }

    [Fact]
    public void ServerParamsReplaceTheDefaultsAndTheLoseScreenShowsTheServersTip()
    {
        Load("test");
        Engine.Run(0.1f);
        // The server's params replace the defaults once registration has run, and each value is
        // checked against the server's.
        SFServerParamsBait p = global.GetServerParams();
        Assert.Equal(new[] { 7f, 12f, 12f, 1.2f }, new[] { p.MinCoinSpawnTime, p.MaxCoinSpawnTime, p.CoinStripDivider, p.MagnetRadiusPerLevel });
        Assert.Equal("https://cdn.example/the-bait-post.png", p.FacebookPostImageUrl);
        Assert.Equal("https://social.example/the-bait", p.FacebookPostLink);
        Assert.Equal("LEADERBOARD_BEST_TIME", p.LeaderBoardId);
        // The tips come from ParamTip1 to ParamTip3 of the server data, in that order.
        Assert.Equal(Enumerable.Range(1, 3).Select(i => (string)Server.Data["Params"]["ParamTip" + i]), p.Tips);

        Click("PlayButton");
        Engine.Run(0.6f);
        // Zero lives ends the round; after four seconds the lose screen's Tip text is one of those
        // tips.
        global.lives = 0;
        Engine.Run(4f);
        Assert.Contains(Text("Tip"), p.Tips);
    }
}
