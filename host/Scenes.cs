// The game's scenes (0 logo, 1 test, 2 shop) built in code from the real classes of src/, wired as the Unity scenes were.
using SFSDK;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Numbered physics layers: Test makes fish ignore fish by FishLayer, Fish puts every fish and
    /// the shark on FishLayer, and World puts the turtle on PlayerLayer and its magnet child on
    /// MagnetLayer.
    /// </summary>
    public const int PlayerLayer = 9, FishLayer = 10, MagnetLayer = 11;

    // The game server's address; the scene points the server client at it.
    public static string ServerUrl;
    /// <summary>
    /// Set by Register. Source and Logo index the first match of FindMatchingGroups, so Register
    /// must run before any scene is built. ShopScene.Build creates its own mixer when this is still
    /// null.
    /// </summary>
    public static AudioMixer Mixer;

    /// <summary>
    /// Given to every button that Btn builds with a click sound. It stays null until Register runs.
    /// </summary>
    static AudioClip _click;

    /// <summary>
    /// The mixer and the click clip are created before the builders are registered, because every
    /// builder reads them through Source and Btn.
    /// </summary>
    public static void Register()
    {
        Mixer = new AudioMixer("Mixer", "Master", "Master/Music", "Master/Sound");
        _click = Clip("click");
        Engine.RegisterScene("logo", Logo);
        Engine.RegisterScene("test", Test);
        Engine.RegisterScene("shop", () =>
        {
            // The server address is applied before the shop scene's managers are built.
            PointServer();
            ShopScene.Build();
        });
    }

    /// <summary>
    /// A null ServerUrl leaves the server client's address untouched. Test and the shop builder
    /// both call this before they build anything else.
    /// </summary>
    public static void PointServer()
    {
        if (ServerUrl != null)
        {
            SFCyvaFenServer.GetInstance().ServerUrl = ServerUrl;
        }
    }

    // ---- scene 0: the studio's logo, whose animation starts its sound and the asynchronous load of `test` ----
    static void Logo()
    {
        Transform canvas = Canvas("Canvas");
        GameObject logo = Ui("Logo", canvas, 0, 0, 400, 200);
        logo.AddComponent<Image>();
        Label("LogoText", logo.transform, "CyvaFen");
        AudioSource jingle = logo.AddComponent<AudioSource>();
        jingle.clip = Clip("logo");
        jingle.playOnAwake = false;
        // Takes the first group the mixer returns for "Sound". An empty result would make the
        // index throw.
        jingle.outputAudioMixerGroup = Mixer.FindMatchingGroups("Sound")[0];
        logo.AddComponent<SFLogo>().audioMixer = Mixer;
        Animator anim = logo.AddComponent<Animator>();
        // The two events fire at 0.2 s and 3 s of the animator's unnamed state. Their handlers are
        // named only by string, so the names must match methods on a component of the logo object.
        Engine.AddAnimationEvent(anim, "", 0.2f, "OnAnimationStarted");
        Engine.AddAnimationEvent(anim, "", 3f, "OnAnimationFinished");
    }

    // ---- scene 1: start screen, game, shop panel, lose screen, quit confirmation, message box ----
    static void Test()
    {
        // The server address is set before any manager below is created.
        PointServer();
        // the project's layer matrix: fish do not hit fish
        Physics2D.IgnoreLayerCollision(FishLayer, FishLayer);

        // managers, first so that they start first
        new GameObject("AudioMixer").AddComponent<SFAudioMixer>().audioMixer = Mixer;
        SFShopManager shopManager = new GameObject("ShopManager").AddComponent<SFShopManager>();
        // The catalog is built under the shop manager's own transform. ShopPanel later finds the
        // categories by searching that same transform.
        ShopCatalog.Build(shopManager.transform);
        SFSocialManager social = new GameObject("SocialManager").AddComponent<SFSocialManager>();
        new GameObject("OfferManager").AddComponent<SFOfferManager>();
        SFScreenSelection ss = new GameObject("ScreenSelection").AddComponent<SFScreenSelection>();
        SFPhotoManager photos = new GameObject("PhotoManager").AddComponent<SFPhotoManager>();
        photos.SocialManager = social;

        Transform canvas = Canvas("Canvas");

        // start screen
        GameObject start = Ui("StartScreen", canvas);
        // Adds an animator notifier whose TriggerAction1 event fires 1 s into the unnamed state.
        Notified(start, "", 1f);
        Label("Title", start.transform, "The Bait");
        Btn("PlayButton", start.transform, ss.OnStartScreenPlayButtonClicked);
        Btn("ShopButton", start.transform, ss.OnStartScreenShopButtonClicked);
        Btn("RateButton", start.transform, social.OpenAppRatingPage);
        ss.TheStartScreen = start;

        // the game: world and its HUD
        GameObject game = Ui("Game", canvas);
        // Only the start screen is active at first. The game, shop, quit and message panels below
        // all start inactive, and the screen selection switches between them through the fields it
        // is given here.
        game.SetActive(false);
        ss.TheGame = game;
        // World must run before Hud, because Hud reads system.pref_player (set in World) to find
        // the turtle's scr_player.
        scr_system system = World(game.transform, ss, photos);
        Hud(game.transform, ss, system, photos, social);

        // the shop panel
        GameObject shop = Ui("Shop", canvas);
        shop.SetActive(false);
        ss.TheShop = shop;
        ShopPanel(shop.transform, ss, shopManager, photos);

        // quit confirmation (the pause menu)
        GameObject quit = Ui("QuitConfirmation", canvas);
        quit.SetActive(false);
        // Unscaled time lets this panel animate even when the game's time scale is zero.
        quit.AddComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
        ss.TheQuitConfirmation = quit;
        Label("QuitText", quit.transform, "Do you really want to quit?");
        Btn("QuitButton", quit.transform, ss.OnQuitButtonClicked);
        Btn("ResumeButton", quit.transform, ss.OnBackButtonClicked);
        ss.MusicButton = Btn("MusicButton", quit.transform, ss.OnMusicButtonToggle);
        ss.SoundButton = Btn("SoundButton", quit.transform, ss.OnSoundButtonToggle);
        // The normal sprites are read from the buttons' own images, which Btn has just set from
        // Art. Only the pressed sprites are separate.
        ss.MusicSpriteNormal = ss.MusicButton.image.sprite;
        ss.MusicSpitePressed = Art("MusicOff");
        ss.SoundSpriteNormal = ss.SoundButton.image.sprite;
        ss.SoundSpritePressed = Art("SoundOff");

        // message box
        GameObject box = Ui("MessageBox", canvas);
        box.SetActive(false);
        Label("MessageText", box.transform, "");
        Btn("OkButton", box.transform, ss.OnGenericOkPressed);
        ss.GenericMessageBox = box;

        // the fader over everything: its animation event calls back halfway through the fade
        GameObject fader = Canvas("Fader").gameObject;
        fader.AddComponent<Image>().color = new Color(0, 0, 0, 0);
        ss.Fader = Notified(fader, "OnFade", 0.5f);
        // Unscaled time lets a fade finish even while the game's time scale is zero.
        ss.Fader.updateMode = AnimatorUpdateMode.UnscaledTime;
    }

    static scr_system World(Transform game, SFScreenSelection ss, SFPhotoManager photos)
    {
        Transform world = Go("World", game).transform;
        // Each effect is built once as a prefab and shared by the turtle, both fish kinds, the
        // shark and the coin.
        Transform splash = Effect("Splash", 1f, true);
        Transform bubbles = Effect("SplashBubbles", 2f, false);
        Transform bite = Effect("BiteEffect", 1f, true);

        // the camera follows the turtle; scr_system runs the round on it
        GameObject cam = Go("Main Camera", world);
        cam.tag = "MainCamera";
        // With an orthographic size of 7 the view is 14 units tall. Centred on y = -5, it shows y
        // from -12 up to 2.
        cam.transform.position = new Vector3(0, -5, -10);
        cam.AddComponent<Camera>().orthographicSize = 7;
        photos.GameCamera = cam.GetComponent<Camera>();
        scr_system system = cam.AddComponent<scr_system>();
        // The music loops on the Music group. The coin sound sits on a child object, so it has its
        // own AudioSource apart from the music.
        system.music = Source(cam, "music", "Music", true);
        system.snd_lose = Clip("lose");
        system.CoinAudioSource = Source(Go("CoinSound", cam.transform), "coins", "Sound", false);
        system.CoinsEffect = Go("CoinsEffect", cam.transform).AddComponent<ParticleSystem>();

        // backgrounds, clouds, a shark fin on the horizon, the water
        ss.Backgrounds = new[] { Sprite("BackgroundDay", world), Sprite("BackgroundDusk", world), Sprite("BackgroundNight", world) };
        GameObject clouds = Go("Clouds", world, 0, 4);
        scr_UVscroll uv = clouds.AddComponent<scr_UVscroll>();
        uv.ren = clouds.AddComponent<MeshRenderer>();
        uv.ren.sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
        uv.scroll = new Vector2(0.02f, 0);
        GameObject fin = Go("SharkFin", world, 5, -6.4f);
        // Zero gravity keeps the fin at its height of -6.4 while scr_sharkfin moves it.
        fin.AddComponent<Rigidbody2D>().gravityScale = 0;
        fin.AddComponent<scr_sharkfin>().spd = 1;
        fin.AddComponent<SpriteRenderer>();
        // The object sits 15 units left of the camera's x of 0, which is half its Width of 30.
        scr_water water = Go("Water", world, -15, -6.34f).AddComponent<scr_water>();
        water.Width = 30;
        water.Height = 20;
        water.WaterMaterial = new Material(Shader.Find("Unlit/Transparent"));

        // the rod holds the rope's top and, through the constraint, the turtle
        Rigidbody2D top = Body(Go("RopeTop", world, 0, 6), true);
        Rigidbody2D constraint = Body(Go("Constraint", world, 0, 6), true);
        GameObject rope = Go("Rope", world);
        // The knots are dynamic bodies at y 2.5 and -1 under the rope, between the rope top at 6
        // and the turtle at -4.5.
        Rigidbody2D knot1 = Body(Go("Knot1", rope.transform, 0, 2.5f), false);
        Rigidbody2D knot2 = Body(Go("Knot2", rope.transform, 0, -1), false);

        // the turtle
        GameObject player = Go("Player", world, 0, -4.5f);
        player.layer = PlayerLayer;
        Rigidbody2D body = Body(player, false);
        body.mass = 10;
        player.AddComponent<CircleCollider2D>().radius = 0.7f;
        player.AddComponent<scr_nullcollision>();
        // Each Hinge call adds a separate HingeJoint2D, so one object can carry two joints. The
        // links are turtle–constraint, knot1–top, knot1–turtle, knot2–knot1 and knot2–turtle.
        Hinge(player, constraint);
        Hinge(knot1.gameObject, top);
        Hinge(knot1.gameObject, body);
        Hinge(knot2.gameObject, knot1);
        Hinge(knot2.gameObject, body);
        scr_player sp = player.AddComponent<scr_player>();
        // With a null clip name, Source leaves the clip empty.
        sp.aud = Source(player, null, "Sound", false);
        sp.rope = top;
        sp.playerPuller = top.transform;
        sp.constraint = constraint.transform;
        sp.fishparent = Go("FishParent", player.transform).transform;
        sp.bubbles = Go("Bubbles", player.transform).AddComponent<ParticleSystem>();
        sp.big_splash = Effect("BigSplash", 2f, true);
        GameObject magnet = Go("Magnet", player.transform);
        magnet.layer = MagnetLayer;
        // A trigger collider detects coins without pushing them. Being on its own layer keeps it
        // apart from the turtle's solid collider.
        sp.MagnetCollider = magnet.AddComponent<CircleCollider2D>();
        sp.MagnetCollider.isTrigger = true;
        // Clips numbers from 1, so this asks for happy1, happy2 and happy3.
        sp.voice_happy = Clips("happy", 3);
        sp.voice_hurt = Clips("hurt", 3);
        sp.voice_die = Clip("die");
        sp.voice_underwater = Clips("underwater", 2);
        sp.ropesound = Clips("rope", 3);
        sp.idlevoice = Clips("idle", 3);
        sp.voice_shark = Clips("shark", 2);
        Paperdoll(player.transform);
        GameObject head = Sprite("Head", player.transform);
        head.AddComponent<scr_positionHolder>();
        // The head is a separate sprite with its own animator, outside the paperdoll built on the
        // line above.
        sp.head_anim = head.AddComponent<Animator>();

        // the rope's line through its parts
        scr_rope line = rope.AddComponent<scr_rope>();
        line.line = rope.AddComponent<SFLineCreator>();
        line.line.LineMaterial = new Material(Shader.Find("Unlit/Color"));
        // The line passes through these transforms in this order, from the rod's top down to the
        // turtle.
        line.ropeparts = new[] { top.transform, knot1.transform, knot2.transform, player.transform };
        line.width = 0.05f;

        // what scr_system spawns
        system.fishes = new[]
        {
            Fish("Fish", false, true, false, 40, 0.4f, splash, bubbles, bite),
            Fish("FlyingFish", true, false, false, 40, 0.35f, splash, bubbles, bite)
        };
        // The Fish arguments, in order, are canfly, canbite, big, verspeed and radius. The shark
        // bites, is big and gray, and has the largest radius and verspeed. The flying fish flies
        // but does not bite.
        system.shark = Fish("Shark", false, true, true, 55, 0.8f, splash, bubbles, bite);
        system.coin = Coin(splash);
        // This points at the turtle already placed in the scene, not at a prefab copy.
        system.pref_player = player.transform;
        system.rope_parent = rope.transform;
        return system;
    }

    static void Hud(Transform game, SFScreenSelection ss, scr_system system, SFPhotoManager photos, SFSocialManager social)
    {
        GameObject ui = Ui("GameUI", game);
        // A canvas of its own under the game panel, so its animator can drive the whole HUD.
        ui.AddComponent<Canvas>();
        system.UIanim = ui.AddComponent<Animator>();
        system.play_timer = Label("Timer", ui.transform, "0.0");
        // The timer and coin labels each get their own animator, separate from the HUD's UIanim.
        system.timeranim = system.play_timer.gameObject.AddComponent<Animator>();
        system.best_time = Label("BestTime", ui.transform, "0");
        system.uicoins = Label("Coins", ui.transform, "0");
        system.coinanim = system.uicoins.gameObject.AddComponent<Animator>();
        system.staminaBar = Ui("StaminaBar", ui.transform).AddComponent<Image>();
        system.staminaBarRed = Ui("StaminaBarRed", ui.transform).AddComponent<Image>();
        ss.PauseButton = Btn("PauseButton", ui.transform, ss.OnChangeGameState);
        Btn("StoreButton", ui.transform, system.OnShopButtonClicked);

        GameObject controls = Ui("Controls", ui.transform);
        scr_player sp = system.pref_player.GetComponent<scr_player>();
        // No listener and no click sound are attached. scr_player holds the two buttons itself,
        // and scr_system gets the same pair as arrow_buttons.
        sp.LeftButton = Btn("LeftButton", controls.transform, null, false);
        sp.RightButton = Btn("RightButton", controls.transform, null, false);
        system.arrow_buttons = new[] { sp.LeftButton, sp.RightButton };
        sp.directions = Label("Directions", controls.transform, "Hold A or D to swing!").transform;

        // passing the best time shows the top score for the length of its animation
        GameObject top = Ui("TopScore", ui.transform);
        top.SetActive(false);
        Label("TopScoreText", top.transform, "New best time!");
        // A notifier event fires 2.5 s into the "top_score_beaten" state.
        Notified(top, "top_score_beaten", 2.5f);
        system.TheTopScore = top;

        // the lose screen, which the UI's "lose" animation brings in; its own animation then enables the social buttons
        GameObject lose = Ui("LoseScreen", ui.transform);
        lose.SetActive(false);
        Notified(lose, "", 1.5f);
        // This sits on the HUD object, whose UIanim carries the "lose" event. At 1 s it hides the
        // controls and then shows the lose screen.
        ClipActivation clip = ui.AddComponent<ClipActivation>();
        clip.Show = new[] { lose };
        clip.Hide = new[] { controls };
        Engine.AddAnimationEvent(system.UIanim, "lose", 1f, "ShowClipObjects");
        scr_loseUI loseUI = lose.AddComponent<scr_loseUI>();
        string[] titles = { "Fish Food", "Tasty Snack", "Tough Turtle", "Survivor", "Legend of the Sea" };
        loseUI.titles = new GameObject[titles.Length];
        // One label per title, created in the order of titles.
        for (int i = 0; i < titles.Length; i++)
        {
            loseUI.titles[i] = Label("LoseTitle", lose.transform, titles[i]).gameObject;
        }
        // Each threshold pairs with the title at the same index, so titles and title_times must
        // stay the same length (five here).
        loseUI.title_times = new[] { 0f, 10f, 20f, 40f, 60f };
        loseUI.CurrentTimeText = Label("CurrentTime", lose.transform, "");
        loseUI.bestTimeTitle = Label("BestTimeTitle", lose.transform, "");
        loseUI.BestTimeText = Label("BestTimeValue", lose.transform, "");
        loseUI.tipsText = Label("Tip", lose.transform, "");
        // An empty tips array.
        loseUI.tips = new string[0];
        system.lose_screen = loseUI;
        Btn("RetryButton", lose.transform, ss.OnRetryButtonClicked);
        Btn("ShopButton", lose.transform, ss.OnShopButtonClicked);
        ss.FacebookButton = Btn("FacebookButton", lose.transform, ss.OnFaceBookButtonClicked);
        ss.TwitterButton = Btn("TwitterButton", lose.transform, ss.OnTwitterButtonClicked);
        ss.LeaderBoardsButton = Btn("LeaderBoardsButton", lose.transform, ss.OnLeaderBoardsButtonClicked);
        // The chained assignment sets all three social buttons to not interactable.
        ss.FacebookButton.interactable = ss.TwitterButton.interactable = ss.LeaderBoardsButton.interactable = false;
        Btn("SnapshotButton", lose.transform, () => photos.TakeInGamePhoto(true));
    }

    static void ShopPanel(Transform shop, SFScreenSelection ss, SFShopManager shopManager, SFPhotoManager photos)
    {
        Label("ShopTitle", shop, "Shop");
        GameObject noCoins = Ui("NotEnoughCoins", shop);
        // The categories come back in the order of these ids, which must match the ids
        // ShopCatalog.Build gives. An unknown id just yields no category.
        SFShopCategory[] categories = ShopCatalog.Categories(shopManager.transform, "upgrades", "hats", "costumes", "shoes", "currency_packs");
        // This list shows a preview image and leaves shop initialization to other code (the last
        // two arguments).
        SFShopList shopList = ShopScene.BuildShopList(shop, "ShopList", categories, (RectTransform)noCoins.transform, true, false);
        shopList.GetComponent<SFExpandableList>().ExpandSound = Clip("expand");
        // Moved to the last sibling after the list is added, so it draws above the list. It is
        // then hidden until the list opens it.
        noCoins.transform.SetAsLastSibling();
        noCoins.SetActive(false);
        Label("NotEnoughCoinsText", noCoins.transform, "Not enough coins!");
        Btn("CloseButton", noCoins.transform, shopList.OnNotEnoughCoinsCloseButtonPressed);

        // the turtle as it is dressed, which the upgrades photo captures
        GameObject doll = Ui("Paperdoll", shop, 0, 0, 200, 200);
        Paperdoll(doll.transform);
        photos.Container = doll.transform;
        GameObject camera = Go("UpgradesCamera", shop);
        camera.transform.position = new Vector3(0, 0, -10);
        photos.UpgradesCamera = camera.AddComponent<Camera>();
        // An orthographic size of 360 gives a view 720 units tall, which is the scale of UI sizes
        // like the 200×200 paperdoll rather than of world units.
        photos.UpgradesCamera.orthographicSize = 360;
        Btn("PhotoButton", shop, photos.TakeUpgradesPhoto);
        Btn("BackButton", shop, ss.OnGameButtonClicked);
    }

    // ---- prefabs ----
    static Transform Fish(string name, bool canfly, bool canbite, bool big, float verspeed, float radius, Transform splash, Transform bubbles, Transform bite)
    {
        GameObject go = new GameObject(name);
        // FishLayer is what lets Test's IgnoreLayerCollision stop fish from hitting fish.
        go.layer = FishLayer;
        Body(go, false);
        go.AddComponent<CircleCollider2D>().radius = radius;
        // The returned source is not kept. It only gives the fish an AudioSource on the Sound
        // group.
        Source(go, null, "Sound", false);
        scr_shark s = go.AddComponent<scr_shark>();
        GameObject gfx = Go("Gfx", go.transform);
        s.gfx = gfx.transform;
        s.anim = gfx.AddComponent<Animator>();
        // The array is sized to match the four parts below, in the same index order.
        s.sprites = new SpriteRenderer[4];
        string[] parts = { "Body", "Fin", "Eye", "Teeth" };
        for (int i = 0; i < parts.Length; i++)
        {
            s.sprites[i] = Sprite(parts[i], gfx.transform).GetComponent<SpriteRenderer>();
        }
        // The big shark gets gray alone. Other fish get three colours: white, yellow and a light
        // red.
        s.colors = big ? new[] { Color.gray } : new[] { Color.white, Color.yellow, new Color(1, 0.5f, 0.5f) };
        s.bubbles = Go("Bubbles", go.transform).AddComponent<ParticleSystem>();
        s.drops = Go("Drops", go.transform).AddComponent<ParticleSystem>();
        s.splash = splash;
        s.splashbubbles = bubbles;
        s.bite_effect = bite;
        // Clip names come from the fish name, e.g. "SharkFly", or "SharkBite1" and "SharkBite2".
        s.flysound = Clip(name + "Fly");
        s.hitsound = Clip(name + "Hit");
        s.jumpsound = Clips(name + "Jump", 2);
        s.snd_bite = Clips(name + "Bite", 2);
        s.snd_splash = Clips(name + "Splash", 2);
        s.snd_divesplash = Clips(name + "Dive", 2);
        s.canfly = canfly;
        s.canbite = canbite;
        s.big_shark = big;
        s.verspeed = verspeed;
        return Engine.MarkPrefab(go).transform;
    }

    static Transform Coin(Transform splash)
    {
        GameObject go = new GameObject("Coin");
        Body(go, false);
        CircleCollider2D col = go.AddComponent<CircleCollider2D>();
        col.radius = 0.3f;
        // A trigger collider detects pickups without bouncing the coin off the turtle.
        col.isTrigger = true;
        scr_coin coin = go.AddComponent<scr_coin>();
        coin.gfx = Sprite("Gfx", go.transform).transform;
        coin.splash = splash;
        // A null parent makes this a root object. It gets a 1 s scr_destroy delay, and its coin
        // sound plays on awake, so the sound starts as soon as a copy appears.
        GameObject pickup = Go("CoinPickup", null);
        pickup.AddComponent<scr_destroy>().delay = 1;
        Source(pickup, "coin", "Sound", false).playOnAwake = true;
        coin.coin_pickup = Engine.MarkPrefab(pickup).transform;
        coin.score = 1;
        return Engine.MarkPrefab(go).transform;
    }

    /// <summary>
    /// life becomes the scr_destroy delay. When sound is true, the effect gets a clip named after
    /// itself that plays on awake, plus scr_randompitch.
    /// </summary>
    static Transform Effect(string name, float life, bool sound)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<ParticleSystem>();
        go.AddComponent<scr_destroy>().delay = life;
        if (sound)
        {
            Source(go, name, "Sound", false).playOnAwake = true;
            go.AddComponent<scr_randompitch>();
        }
        return Engine.MarkPrefab(go).transform;
    }

    // ---- parts ----
    internal static void Paperdoll(Transform parent)
    {
        // Shared by the turtle in World, the shop panel doll and the shop scene. The costume slot
        // is an empty object, while the hat and shoes start with default sprites.
        SFPaperdoll doll = Go("Gfx", parent).AddComponent<SFPaperdoll>();
        Sprite("Shell", doll.transform);
        doll.CostumeSlot = Go("Costume", doll.transform).transform;
        doll.DefaultHat = Sprite("Hat", doll.transform).transform;
        doll.DefaultLeftShoe = Sprite("LeftShoe", doll.transform).transform;
        doll.DefaultRightShoe = Sprite("RightShoe", doll.transform).transform;
    }

    /// <summary>
    /// The notifier is added before the animator, and the event calls TriggerAction1 at the given
    /// second of the named state or trigger.
    /// </summary>
    static Animator Notified(GameObject go, string triggerOrState, float seconds)
    {
        go.AddComponent<SFAnimatorNotifier>();
        Animator anim = go.AddComponent<Animator>();
        Engine.AddAnimationEvent(anim, triggerOrState, seconds, "TriggerAction1");
        return anim;
    }

    static Rigidbody2D Body(GameObject go, bool kinematic)
    {
        Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
        rb.isKinematic = kinematic;
        return rb;
    }

    /// <summary>
    /// Every call adds a new joint rather than reusing one.
    /// </summary>
    static void Hinge(GameObject go, Rigidbody2D to)
    {
        go.AddComponent<HingeJoint2D>().connectedBody = to;
    }

    /// <summary>
    /// The group must exist in Mixer, because the first match is indexed directly. Sources never
    /// play on awake here; callers that want that set it afterwards.
    /// </summary>
    static AudioSource Source(GameObject go, string clip, string group, bool loop)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip == null ? null : Clip(clip);
        source.loop = loop;
        source.playOnAwake = false;
        source.outputAudioMixerGroup = Mixer.FindMatchingGroups(group)[0];
        return source;
    }

    static Transform Canvas(string name)
    {
        // A parentless root canvas with a RectTransform.
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.AddComponent<Canvas>();
        return go.transform;
    }

    internal static GameObject Go(string name, Transform parent, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        // Passing false keeps local values rather than world ones. A null parent makes the object
        // a root.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static GameObject Ui(string name, Transform parent, float x = 0, float y = 0, float w = 160, float h = 40)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        // Defaults to 160×40 at the anchor, which is also the size of every Label and Btn.
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        return go;
    }

    static GameObject Sprite(string name, Transform parent)
    {
        GameObject go = Go(name, parent);
        // The sprite takes the object's name.
        go.AddComponent<SpriteRenderer>().sprite = Art(name);
        return go;
    }

    internal static Text Label(string name, Transform parent, string text)
    {
        Text label = Ui(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    internal static Button Btn(string name, Transform parent, UnityAction onClick, bool clickSound = true)
    {
        GameObject go = Ui(name, parent);
        go.AddComponent<Image>().sprite = Art(name);
        Button button = go.AddComponent<Button>();
        button.targetGraphic = go.GetComponent<Image>();
        // A null onClick adds no listener. That is how the turtle's arrow buttons and the shop
        // rows' buttons are built.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        if (clickSound)
        {
            // The sound is taken from _click as it stands when the button is built.
            go.AddComponent<SFButtonClickSound>().ClickSound = _click;
        }
        return button;
    }

    // blank placeholders for the missing art and sound
    static Sprite Art(string name)
    {
        // A 4×4 texture with the pivot at its centre; the sprite is named after the object.
        Sprite sprite = UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    static AudioClip Clip(string name)
    {
        // 22050 mono samples at 44100 Hz make a 0.5 s clip.
        return AudioClip.Create(name, 22050, 1, 44100, false);
    }

    static AudioClip[] Clips(string name, int count)
    {
        AudioClip[] clips = new AudioClip[count];
        // The suffix starts at 1: Clips("hurt", 3) gives hurt1, hurt2 and hurt3.
        for (int i = 0; i < count; i++)
        {
            clips[i] = Clip(name + (i + 1));
        }
        return clips;
    }
}

// Stands in for an animation clip's curves that turn objects on and off (Unity's clips animate GameObject.activeSelf).
public class ClipActivation : MonoBehaviour
{
    /// <summary>
    /// Both arrays start empty, so ShowClipObjects does nothing rather than fail if they are never
    /// set.
    /// </summary>
    public GameObject[] Show = new GameObject[0];
    public GameObject[] Hide = new GameObject[0];

    /// <summary>
    /// Hide runs before Show, so an object listed in both ends up active.
    /// </summary>
    void ShowClipObjects()
    {
        foreach (GameObject go in Hide)
        {
            go.SetActive(false);
        }
        foreach (GameObject go in Show)
        {
            go.SetActive(true);
        }
    }
}
