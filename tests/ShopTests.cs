// The shop through the host's scenes: the shop list, buying, apparel, upgrades, coins shown, coin packs, the bait store.
using System.Linq;
using SFSDK;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests : GameTest
{
    static SFShopManager Manager => Object.FindObjectOfType<SFShopManager>();
    static int Coins => SFShopManager.GetItemBalance("coin_currency");
    static bool Shown(string row, string part) => Find(row).transform.Find(part).gameObject.activeSelf;
    static string RowText(string row, string part) => Find(row).transform.Find(part).GetComponent<Text>().text;
    static bool Expanded(string row) => Find(row).GetComponent<Animator>().GetBool("IsExpanded");
    /// <summary>
    /// Worn apparel is instantiated under the doll, so a child named part plus "(Clone)" anywhere
    /// below it means worn.
    /// </summary>
    static bool Wears(Component doll, string part) => doll.GetComponentsInChildren<Transform>().Any(t => t.name == part + "(Clone)");

    // the `test` scene's shop panel, opened from the start screen, with that many coins
    void OpenShop(int coins = 0)
    {
        Load("test");
        Manager.AddCoins(coins);
        Click("ShopButton");
        // The 0.8 seconds let the panel finish opening before buttons are clicked.
        Engine.Run(0.8f);
    }

    // the next start of the game (the same data folder): the round is shown at once
    void Restart()
    {
        Load("test");
        // One frame is enough for the round's start-up to apply stored upgrades and apparel.
        Engine.Frame();
    }

    void PlayGame()
    {
        Load("test");
        Click("PlayButton");
        // By 0.6 seconds after the Play click, the round is running.
        Engine.Run(0.6f);
    }

    [Fact]
    public void ListShowsItemsByCategoryFirstExpandedAndClickExpandsAnother()
    {
        OpenShop();
        // A child holding an SFShopItemElement is an item row and gives its name; any other child
        // is a category header and gives its text.
        var rows = Find("ShopList").GetComponent<ScrollRect>().content.Cast<Transform>()
            .Select(t => t.GetComponent<SFShopItemElement>() ? t.name : t.GetComponentInChildren<Text>().text);
        // Upgrades, hats, costumes and shoes come grouped under headers, and the coin packs follow
        // with no header of their own.
        Assert.Equal(new[] { "Upgrades", "extra_fish_1", "stamina_1", "coin_magnet_1", "repeller_1", "tough_1", "swing_1", "greedy_1",
            "Hats", "pirate_hat", "crown", "Costumes", "diver_suit", "Shoes", "flippers", "coins_500", "coins_1500", "coins_5000" }, rows);
        // The title shows the level owned out of the highest level, 0 of 3 before any upgrade.
        Assert.Equal("Extra Fish 0/3", RowText("extra_fish_1", "TitleText"));
        Assert.True(Expanded("extra_fish_1"));
        var preview = Find("ShopListPreview").GetComponent<Image>();
        Assert.Equal("extra_fish_1", preview.sprite.name);

        // Expansion moves to the clicked row at once, but the preview sprite changes only after a
        // short delay, hence the 0.2 second run.
        Click("crown");
        Assert.True(Expanded("crown"));
        Assert.False(Expanded("extra_fish_1"));
        Engine.Run(0.2f);
        Assert.Equal("crown", preview.sprite.name);
    }

    [Fact]
    public void BuyingWithCoinsTakesThePriceAndTooFewCoinsOpensTheDialog()
    {
        OpenShop(300);
        // 300 coins is below the crown's 500, so the dialog opens and neither coins nor balance
        // change.
        Click("crown/BuyButton");
        Assert.True(Find("NotEnoughCoins").activeSelf);
        Assert.Equal(300, Coins);
        Assert.Equal(0, SFShopManager.GetItemBalance("crown"));
        Click("NotEnoughCoins/CloseButton");
        Assert.False(Find("NotEnoughCoins").activeSelf);

        Assert.Equal("200", RowText("pirate_hat", "PriceText"));
        // 300 - 200 leaves 100; bought apparel is equipped at once, so Buy gives way to Unequip
        // and the price text is cleared.
        Click("pirate_hat/BuyButton");
        Assert.Equal(100, Coins);
        Assert.Equal(1, SFShopManager.GetItemBalance("pirate_hat"));
        Assert.False(Shown("pirate_hat", "BuyButton"));
        Assert.True(Shown("pirate_hat", "UnequipButton"));
        Assert.Equal("", RowText("pirate_hat", "PriceText"));
    }

    [Fact]
    public void AfterASceneReloadTheRowShowsTheStoredPriceThatIsTaken()
    {
        Load("test");
        Engine.Run(0.1f);
        // The first start fetched the price list; from this start a reload of the shop scene shows
        // the stored 250 and charges it: 300 - 250 = 50.
        NewStart();
        Load("test");
        Manager.AddCoins(300);
        Load("shop");
        Click("ShopButton");
        Assert.Equal("250", RowText("pirate_hat", "PriceText"));
        Click("pirate_hat/BuyButton");
        Assert.Equal(50, Coins);
    }

    [Fact]
    public void ApparelIsWornOneAtATimeInItsCategoryAndAgainAfterARestart()
    {
        // 1000 coins covers both hats and the flippers.
        OpenShop(1000);
        var doll = Find("Paperdoll").GetComponentInChildren<SFPaperdoll>();
        Click("pirate_hat/BuyButton");
        Engine.Frame();
        Assert.True(Wears(doll, "PirateHat"));
        Assert.False(doll.DefaultHat.gameObject.activeSelf);

        // Buying the crown equips it and takes off the pirate hat, one hat at a time, and the
        // pirate hat's row goes back to Equip.
        Click("crown/BuyButton");
        Engine.Frame();
        Assert.True(Wears(doll, "Crown"));
        Assert.False(Wears(doll, "PirateHat"));
        Assert.True(Shown("pirate_hat", "EquipButton"));
        Assert.True(Shown("crown", "UnequipButton"));

        Click("crown/UnequipButton");
        Engine.Frame();
        Assert.False(Wears(doll, "Crown"));
        // With no hat worn, the default hat shows again.
        Assert.True(doll.DefaultHat.gameObject.activeSelf);
        Click("pirate_hat/EquipButton");
        // The flippers are a Shoes item, so the restart checks two categories at once.
        Click("flippers/BuyButton");

        Restart();
        var turtle = Find("Player").GetComponentInChildren<SFPaperdoll>();
        // The player's doll in the round wears what was equipped in the last run, with LeftFlipper
        // coming from the flippers.
        Assert.True(Wears(turtle, "PirateHat") && Wears(turtle, "LeftFlipper") && !Wears(turtle, "Crown"));
    }

    [Fact]
    public void UpgradeLevelsReplaceTheirRowAndChangeTheGame()
    {
        OpenShop(1050);
        // The next level's row must take this same place in the list.
        int index = Find("tough_1").transform.GetSiblingIndex();
        Click("tough_1/UpgradeButton");
        Engine.Frame();
        Assert.Equal(850, Coins);
        // The bought level's row is removed and tough_2 replaces it, already expanded.
        Assert.Null(Find("tough_1"));
        Assert.Equal(index, Find("tough_2").transform.GetSiblingIndex());
        Assert.Equal("Pump Up 1/2", RowText("tough_2", "TitleText"));
        Assert.True(Expanded("tough_2"));

        Click("tough_2/UpgradeButton");
        Engine.Frame();
        Assert.Equal(250, Coins);
        // After the last level, the row is named without a level suffix, shows 2/2 and has no
        // upgrade or buy button.
        Assert.Equal(index, Find("tough").transform.GetSiblingIndex());
        Assert.Equal("Pump Up 2/2", RowText("tough", "TitleText"));
        Assert.False(Shown("tough", "UpgradeButton") || Shown("tough", "BuyButton"));
        Click("extra_fish_1/UpgradeButton");
        Click("stamina_1/UpgradeButton");
        Assert.Equal(0, Coins);

        // the next round: one more fish (life), ten more stamina, and a fish's hit takes (2 - 2) / 2 of 50 stamina
        Restart();
        Assert.Equal(4, global.lives);
        Assert.Equal(110f, global.stamina);
        var system = Object.FindObjectOfType<scr_system>();
        // A fish placed on the player bites within 0.1 seconds, as the BiteEffect clone shows, yet
        // stamina stays at 110.
        Object.Instantiate(system.fishes[1], scr_player.pref_player.position, Quaternion.identity);
        Engine.Run(0.1f);
        Assert.NotNull(Find("BiteEffect(Clone)"));
        Assert.Equal(110f, global.stamina);
    }

    [Fact]
    public void BalanceIsShownAndLargeChangesAnimateWithSoundAndParticles()
    {
        PlayGame();
        var system = Object.FindObjectOfType<scr_system>();
        // A change of 5 is shown at once, with no counting.
        Manager.AddCoins(5);
        Assert.Equal("5", Text("Coins"));
        // A change of 100 counts up: part way through, the text lies strictly between 5 and 105,
        // and the coin sound and particles play.
        Manager.AddCoins(100);
        Engine.Run(0.3f);
        Assert.InRange(int.Parse(Text("Coins")), 6, 104);
        Assert.True(system.CoinAudioSource.isPlaying && system.CoinsEffect.isPlaying);
        Engine.Run(0.8f);
        // After 1.1 seconds in all, the count settles at 105 and the particles stop.
        Assert.Equal("105", Text("Coins"));
        Assert.False(system.CoinsEffect.isPlaying);

        // The balance carries into the shop scene, where the store runs its own counter with its
        // own sound and effect.
        Load("shop");
        var store = Object.FindObjectOfType<SFBaitStore>();
        Assert.Equal("105", Text("CoinsText"));
        Manager.AddCoins(50);
        Engine.Run(0.5f);
        Assert.InRange(int.Parse(Text("CoinsText")), 106, 154);
        Assert.True(store.CoinAudioSource.isPlaying && store.CoinsEffect.isPlaying);
        Engine.Run(0.6f);
        Assert.Equal("155", Text("CoinsText"));
        // Here both the sound and the particles stop once the count settles.
        Assert.False(store.CoinAudioSource.isPlaying || store.CoinsEffect.isPlaying);

        NewStart();
        Engine.LoadScene("test");   // built, before the store's assets are asked for
        var heard = new System.Collections.Generic.List<string>();
        // Added before the first frame, the handler hears the balance reported as the store
        // starts, which is the 155 kept from the last run.
        Manager.AddBalanceChangedHandler((id, balance, change) => heard.Add(id + " " + balance));
        Engine.Frame();
        Assert.Contains("coin_currency 155", heard);
    }

    [Fact]
    public void MarketPricesShowAndACoinPackBoughtWithMoneyIsCancelledUnpaid()
    {
        OpenShop();
        // The market's formatted price string is shown, currency sign included.
        Assert.Equal("$0.99", RowText("coins_500", "PriceText"));
        Click("coins_500/BuyButton");
        // Market purchases are cancelled unless the test makes them pay, so no coins are given and
        // no purchase record is stored.
        Assert.Equal(0, Coins);
        Assert.Contains(Output, l => l.Contains("Purchase Handler Cancelled For Item : coins_500"));
        Assert.False(PlayerPrefs.HasKey("BuyGoogleMarket"));
    }

    [Fact]
    public void MarketPurchaseMadeToPayByTheTestGivesThePacksCoins()
    {
        OpenShop();
        // With paying purchases, the pack's coins are added and a record of action, item and price
        // is stored.
        MarketBilling.PurchasesPay = true;
        Click("coins_1500/BuyButton");
        Assert.Equal(1500, Coins);
        Assert.Equal("Buy;coins_1500;1.99;", PlayerPrefs.GetString("BuyGoogleMarket"));
    }

    [Fact]
    public void FailedMarketRefreshIsLoggedAndTheListKeepsItsOwnPrices()
    {
        // The refresh fails before the shop opens, so the row keeps its own price without the
        // market's formatting.
        MarketBilling.RefreshFails = true;
        OpenShop();
        Assert.Contains(Output, l => l.Contains("Market Items Refreshing Started."));
        Assert.Contains(Output, l => l.Contains("Refreshing Failed Message : Billing service unavailable"));
        Assert.Equal("0.99", RowText("coins_500", "PriceText"));
    }

    /// <summary>
    /// The store has arrived at a page when the camera's x and y match the page's at zero decimal
    /// places, the summed colour difference from the page colour is under 0.05, and the page is
    /// active.
    /// </summary>
    static void At(SFBaitStore store, SFBaitStorePage page)
    {
        Assert.Equal(page.transform.position.x, store.MainCamera.transform.position.x, 0);
        Assert.Equal(page.transform.position.y, store.MainCamera.transform.position.y, 0);
        Color c = store.Background.sharedMaterial.GetColor("_Color");
        Assert.True(Mathf.Abs(c.r - page.PageColor.r) + Mathf.Abs(c.g - page.PageColor.g) + Mathf.Abs(c.b - page.PageColor.b) < 0.05f);
        Assert.True(page.gameObject.activeSelf);
    }

    [Fact]
    public void BaitStorePagesMoveTheCameraAndEscapeGoesBackThenOut()
    {
        PlayGame();
        Click("StoreButton");
        Engine.Frame();
        Assert.Equal("shop", Application.loadedLevelName);
        var store = Object.FindObjectOfType<SFBaitStore>();
        // The 1.6 seconds let the move to the main page finish.
        Engine.Run(1.6f);
        At(store, store.MainPage);
        Assert.False(store.ShopPage.gameObject.activeSelf || store.OffersPage.gameObject.activeSelf || store.UpgradePage.gameObject.activeSelf);

        Click("UpgradesButton");
        Engine.Run(1.7f);
        At(store, store.UpgradePage);
        Assert.False(store.MainPage.gameObject.activeSelf);
        // Escape on a sub page returns to the main page; Escape on the main page loads the test
        // scene.
        Engine.Press(KeyCode.Escape);
        Engine.Run(1.7f);
        At(store, store.MainPage);
        Assert.False(store.UpgradePage.gameObject.activeSelf);
        Engine.Press(KeyCode.Escape);
        Engine.Frame();
        Assert.Equal("test", Application.loadedLevelName);
    }

    [Fact]
    public void NotEnoughCoinsPanelClosesAndFreeOrBuyCoinsSwapTheOffersLists()
    {
        Load("shop");
        var store = Object.FindObjectOfType<SFBaitStore>();
        Click("ShopButton");
        Click("crown/BuyButton");
        // With no coins, the crown opens the store's not-enough-coins panel.
        Assert.True(store.TheNotEnoughCoins.activeSelf);
        Click("NotEnoughCoinsCloseButton");
        Assert.False(store.TheNotEnoughCoins.activeSelf);
        Click("crown/BuyButton");
        // Free coins closes the panel and moves to the offers page showing the free coins list.
        Click("NotEnoughCoinsFreeCoinsButton");
        Assert.False(store.TheNotEnoughCoins.activeSelf);
        Engine.Run(1.7f);
        At(store, store.OffersPage);
        Assert.True(Find("FreeCoinsList").activeSelf && Find("ToCoinPacksButton").activeSelf);
        Assert.False(Find("CoinPacksList").activeSelf || Find("ToFreeCoinsButton").activeSelf);

        Color free = store.OffersPage.PageColor;
        // Swapping to the coin packs also changes the page colour, and swapping back restores it.
        Click("ToCoinPacksButton");
        Assert.True(Find("CoinPacksList").activeSelf && Find("ToFreeCoinsButton").activeSelf);
        Assert.False(Find("FreeCoinsList").activeSelf || Find("ToCoinPacksButton").activeSelf);
        Assert.NotEqual(free, store.OffersPage.PageColor);
        Click("ToFreeCoinsButton");
        Assert.True(Find("FreeCoinsList").activeSelf);
        Assert.Equal(free, store.OffersPage.PageColor);

        Click("OffersBackButton");
        Engine.Run(1.7f);
        // Buy coins from the main page opens the offers page on the coin packs list instead.
        Click("BuyCoinsButton");
        Engine.Run(1.7f);
        At(store, store.OffersPage);
        Assert.True(Find("CoinPacksList").activeSelf);
        Assert.False(Find("FreeCoinsList").activeSelf);
    }
}
