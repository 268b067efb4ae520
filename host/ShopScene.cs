// The `shop` scene (the 3D bait store of Assets/3dV2), built from the real classes as the Unity scene wired them.
using SFSDK;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

public static class ShopScene
{
    public static void Build()
    {
        // the statistics of purchases, when the scene is loaded without the game before it
        if (SFStatisticsManager.GetInstance() == null)
        {
            SFStatisticsManager.Initialize();
        }

        var cameraGo = new GameObject("Main Camera");
        cameraGo.tag = "MainCamera";
        var camera = cameraGo.AddComponent<Camera>();
        cameraGo.transform.position = new Vector3(0, 0, -10);

        var mixer = new GameObject("AudioMixer").AddComponent<SFAudioMixer>();
        // Uses the mixer from Scenes.Register when there is one, and otherwise builds one with the
        // same groups.
        mixer.audioMixer = Scenes.Mixer != null ? Scenes.Mixer : new AudioMixer("Mixer", "Master", "Master/Music", "Master/Sound");

        var shopManager = new GameObject("ShopManager").AddComponent<SFShopManager>();
        // As in the test scene, the catalog lives under the shop manager, where the three lists
        // below look up their categories.
        ShopCatalog.Build(shopManager.transform);
        new GameObject("OfferManager").AddComponent<SFOfferManager>();

        var background = new GameObject("Background");
        // At z = 50 the background sits far behind the pages, with the camera at z = -10.
        background.transform.position = new Vector3(0, 0, 50);
        background.AddComponent<MeshFilter>();
        var backgroundRenderer = background.AddComponent<MeshRenderer>();
        backgroundRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Color"));

        var storeGo = new GameObject("BaitStore");
        var store = storeGo.AddComponent<SFBaitStore>();
        store.MainCamera = camera;
        store.Background = backgroundRenderer;
        store.CoinAudioSource = storeGo.AddComponent<AudioSource>();
        // 44100 mono samples at 44100 Hz make a 1 s clip. It loops and does not play on awake.
        store.CoinAudioSource.clip = AudioClip.Create("coins", 44100, 1, 44100, false);
        store.CoinAudioSource.playOnAwake = false;
        store.CoinAudioSource.loop = true;
        store.CoinsEffect = storeGo.AddComponent<ParticleSystem>();
        // The four pages sit apart in world space: main at the origin, offers 30 below, shop 40
        // left and upgrades 40 right. Each has its own colour.
        store.MainPage = Page(storeGo.transform, "MainPage", new Vector3(0, 0, 0), new Color(0.16f, 0.55f, 0.85f, 1));
        store.OffersPage = Page(storeGo.transform, "OffersPage", new Vector3(0, -30, 0), new Color(0.25f, 0.75f, 0.4f, 1));
        store.ShopPage = Page(storeGo.transform, "ShopPage", new Vector3(-40, 0, 0), new Color(0.95f, 0.65f, 0.2f, 1));
        store.UpgradePage = Page(storeGo.transform, "UpgradePage", new Vector3(40, 0, 0), new Color(0.6f, 0.4f, 0.85f, 1));

        // the coins bar and the not-enough-coins panel over every page
        var hud = Canvas(null, "StoreHud");
        var coinsText = Scenes.Label("CoinsText", Rect(hud, "CoinsBar", new Vector2(200, 50)), "0");
        store.CoinTextFields = new[] { coinsText };
        // One dialog, shared by all three shop lists and kept by the store as TheNotEnoughCoins.
        // It starts hidden.
        var notEnough = Panel(hud, "NotEnoughCoins");
        Scenes.Label("NotEnoughCoinsText", notEnough, "You don't have enough coins!");
        Scenes.Btn("NotEnoughCoinsFreeCoinsButton", notEnough, () => store.OnGetFreeCoinsClicked(true), false);
        Scenes.Btn("NotEnoughCoinsCloseButton", notEnough, store.OnNotEnoughCoinsBackButtonClicked, false);
        notEnough.gameObject.SetActive(false);
        store.TheNotEnoughCoins = notEnough.gameObject;

        // main page: the ways to the other pages
        var main = Canvas(store.MainPage.transform, "MainCanvas");
        Scenes.Btn("ShopButton", main, store.OnShopButtonClicked);
        Scenes.Btn("UpgradesButton", main, store.OnUpgradeButtonClicked);
        Scenes.Btn("FreeCoinsButton", main, () => store.OnGetFreeCoinsClicked(true));
        // the free-coins list first, then swapped to the coin packs: buy coins shows the packs whatever was shown last
        var buyCoins = Scenes.Btn("BuyCoinsButton", main, () => store.OnGetFreeCoinsClicked(true));
        buyCoins.onClick.AddListener(() => store.OnBuyCoinsClicked(false));
        Scenes.Btn("ExitButton", main, store.OnExitButtonClicked);

        // offers page: the free coins (offers) and the coin packs, swapped by the button shown with each
        var offers = Canvas(store.OffersPage.transform, "OffersCanvas");
        var freeCoins = Panel(offers, "FreeCoinsList");
        Scenes.Label("FreeCoinsText", freeCoins, "Install and open an app to earn free coins!");
        // a row per offer, named after its app's package
        var offerRow = Scenes.Btn("OfferElement", null, null);
        Scenes.Label("OfferText", offerRow.transform, "");
        Engine.MarkPrefab(offerRow.gameObject);
        freeCoins.gameObject.AddComponent<SFOfferList>().OfferElementPrefab = offerRow;
        var packs = BuildShopList(offers, "CoinPacksList", ShopCatalog.Categories(shopManager.transform, "currency_packs"), notEnough, false, false);
        // The packs list and the "to free coins" button start hidden, so the free-coins list shows
        // first.
        packs.gameObject.SetActive(false);
        var toPacks = Scenes.Btn("ToCoinPacksButton", offers, () => store.OnBuyCoinsClicked(false), false);
        var toFreeCoins = Scenes.Btn("ToFreeCoinsButton", offers, () => store.OnGetFreeCoinsClicked(false), false);
        toFreeCoins.gameObject.SetActive(false);
        Scenes.Btn("OffersBackButton", offers, store.OnBackButtonClicked, false);
        // The two arrays are paired by index: the free-coins list with the button to packs, and
        // the packs with the button to free coins.
        store.OffersPage.ItemLists = new[] { freeCoins.gameObject, packs.gameObject };
        store.OffersPage.Buttons = new[] { toPacks.gameObject, toFreeCoins.gameObject };

        // shop page: the apparel and the turtle wearing it
        var shop = Canvas(store.ShopPage.transform, "ShopCanvas");
        // Unlike the coin packs, the apparel and upgrade lists show a preview image and handle
        // shop initialization themselves.
        BuildShopList(shop, "ApparelList", ShopCatalog.Categories(shopManager.transform, "hats", "costumes", "shoes"), notEnough, true, true);
        Scenes.Btn("ShopBackButton", shop, store.OnBackButtonClicked, false);
        // the turtle on the shop page, wearing its apparel
        Scenes.Paperdoll(Scenes.Go("Turtle", store.ShopPage.transform, 4, -1).transform);

        var upgrade = Canvas(store.UpgradePage.transform, "UpgradeCanvas");
        BuildShopList(upgrade, "UpgradesList", ShopCatalog.Categories(shopManager.transform, "upgrades"), notEnough, true, true);
        Scenes.Btn("UpgradesBackButton", upgrade, store.OnBackButtonClicked, false);
    }

    // A scroll list of the given categories' items (SFShopList, SFExpandableList), with its row and category header
    // prefabs and, when asked, the preview image (name + "Preview") that shows the expanded item.
    public static SFShopList BuildShopList(Transform parent, string name, SFShopCategory[] categories, RectTransform notEnoughCoinsDialog, bool withPreview, bool handleShopInitialization)
    {
        // The list, its content and its scrollbar all share the 700-unit height. The list and
        // content are 600 wide.
        var listGo = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)listGo.transform;
        rect.SetParent(parent, false);
        rect.sizeDelta = new Vector2(600, 700);
        var scroll = listGo.AddComponent<ScrollRect>();
        var content = Rect(rect, "Content", new Vector2(600, 700));
        scroll.content = content;
        Rect(rect, "Scrollbar", new Vector2(20, 700)).gameObject.AddComponent<Scrollbar>();
        listGo.AddComponent<SFExpandableList>();

        var list = listGo.AddComponent<SFShopList>();
        list.ShopCategories = categories;
        list.NotEnoughCoinsDialog = notEnoughCoinsDialog;
        // Passed straight through from the caller. Here the apparel and upgrade lists pass true,
        // and the test scene's panel and the coin packs pass false.
        list._handleShopInitialization = handleShopInitialization;
        list.ShopItemElementPrefab = Row();
        // A parentless header row, marked as the prefab for category headings.
        var header = Rect(null, "CategoryHeader", new Vector2(600, 50));
        Scenes.Label("CategoryName", header, "");
        list.ShopCategoryPrefab = (RectTransform)Engine.MarkPrefab(header.gameObject).transform;

        if (withPreview)
        {
            // The preview is parented to the list's parent, not the list itself, and is named
            // after the list, e.g. "ApparelListPreview".
            var preview = Rect(parent, name + "Preview", new Vector2(256, 256));
            list.PreviewImage = preview.gameObject.AddComponent<Image>();
            // the image's change animation swaps the sprite half way (its clip's event)
            var animator = preview.gameObject.AddComponent<Animator>();
            preview.gameObject.AddComponent<SFAnimatorNotifier>();
            // The event fires 0.15 s into the "OnChangeItem" state.
            Engine.AddAnimationEvent(animator, "OnChangeItem", 0.15f, "TriggerAction1");
        }
        return list;
    }

    // One row of the list (SFShopItemElement's parts are its children by name); the Animator expands it.
    static SFShopItemElement Row()
    {
        // A parentless 600×120 row. Its child names (TitleText, PriceText, BuyButton and so on)
        // are what SFShopItemElement looks for.
        var row = Rect(null, "ShopItemElement", new Vector2(600, 120));
        row.gameObject.AddComponent<Image>();
        row.gameObject.AddComponent<Animator>();
        Scenes.Label("TitleText", row, "");
        Scenes.Label("DescriptionText", row, "");
        Scenes.Label("PriceText", row, "");
        Rect(row, "CoinIcon", new Vector2(32, 32)).gameObject.AddComponent<Image>();
        // The row's buttons get no listener and no click sound.
        Scenes.Btn("BuyButton", row, null, false);
        Scenes.Btn("EquipButton", row, null, false);
        Scenes.Btn("UnequipButton", row, null, false);
        Scenes.Btn("UpgradeButton", row, null, false);
        var element = row.gameObject.AddComponent<SFShopItemElement>();
        Engine.MarkPrefab(row.gameObject);
        return element;
    }

    static SFBaitStorePage Page(Transform parent, string name, Vector3 position, Color color)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // This sets the world position, not the local one, so the value holds wherever the parent
        // sits.
        go.transform.position = position;
        var page = go.AddComponent<SFBaitStorePage>();
        page.PageColor = color;
        return page;
    }

    static RectTransform Rect(Transform parent, string name, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        // A null parent leaves the object at the root, which is how the prefab rows and headers
        // are made.
        if (parent != null)
        {
            rect.SetParent(parent, false);
        }
        rect.sizeDelta = size;
        return rect;
    }

    static RectTransform Canvas(Transform parent, string name)
    {
        // Every canvas is 800×480 and gets a Canvas component.
        var canvas = Rect(parent, name, new Vector2(800, 480));
        canvas.gameObject.AddComponent<Canvas>();
        return canvas;
    }

    static RectTransform Panel(Transform parent, string name)
    {
        // Panels are 500×300 and carry an Image.
        var panel = Rect(parent, name, new Vector2(500, 300));
        panel.gameObject.AddComponent<Image>();
        return panel;
    }
}
