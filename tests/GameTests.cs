// The start (logo, start screen), a round, pause and quit, music and sound, through the host's scenes.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test loads a scene or starts a round, advances simulated time with Engine.Run, and reads
/// the result back through Find, Text and the static fields of global.
/// </summary>
public class GameTests : GameTest
{
    [Fact]
    public void LogoPlaysItsSoundAndShowsTestOnceLoadedAndTheAnimationEnds()
    {
        Load("logo");
        AudioSource jingle = Find("Logo").GetComponent<AudioSource>();
        // The jingle is silent right after the load and is playing 0.3 s later.
        Assert.False(jingle.isPlaying);
        Engine.Run(0.3f);
        Assert.True(jingle.isPlaying);
        Engine.Run(2.5f); // the load is ready long before, but waits for the animation's end
        Assert.Equal("logo", Application.loadedLevelName);
        // The test scene appears only by 3.1 s of simulated time, with the start screen shown and
        // the game hidden.
        Engine.Run(0.3f);
        Assert.Equal("test", Application.loadedLevelName);
        Assert.True(Find("StartScreen").activeSelf);
        Assert.False(Find("Game").activeSelf);
    }

    [Fact]
    public void StartScreenFadesToTheShopPanelBackAndIntoTheGame()
    {
        Load("test");
        Click("StartScreen/ShopButton");
        // The screens change between 0.4 and 0.6 s after a click, so each later click waits 0.6 s
        // for the fade to finish.
        Engine.Run(0.4f);
        Assert.True(Find("StartScreen").activeSelf); // the fader is still darkening
        Engine.Run(0.2f);
        Assert.False(Find("StartScreen").activeSelf);
        Assert.True(Find("Shop").activeSelf);
        Click("Shop/BackButton");
        Engine.Run(0.6f);
        Assert.False(Find("Shop").activeSelf);
        Assert.True(Find("StartScreen").activeSelf);
        // The play button fades the same way, and ends with the game object active instead of the
        // start screen.
        Click("PlayButton");
        Engine.Run(0.6f);
        Assert.False(Find("StartScreen").activeSelf);
        Assert.True(Find("Game").activeSelf);
    }

    [Fact]
    public void HoldingDOrASwingsTheTurtleOnStaminaAndTheRoundSpawnsFishSharksAndCoins()
    {
        StartRound();
        Rigidbody2D turtle = scr_player.pref_player.GetComponent<Rigidbody2D>();
        Image bar = Find("StaminaBar").GetComponent<Image>();
        Hold(KeyCode.D, 0.3f);
        Assert.True(turtle.velocity.x > 2);
        // Directions is gone once the turtle has been moved. After a retry it is present again
        // (see the retry test).
        Assert.Null(Find("Directions"));
        Hold(KeyCode.A, 0.5f);
        Assert.True(turtle.velocity.x < -2);
        // After 0.8 s of holding, stamina has drained to between 5 and 80, and the bar's fill
        // mirrors stamina / 100 to three decimals.
        Assert.InRange(global.stamina, 5, 80);
        Assert.Equal(global.stamina / 100, bar.fillAmount, 3);
        Assert.True(Find("Timer").GetComponent<Animator>().GetBool("blink"));
        Engine.Run(2);
        // Two seconds without input refill stamina to the full 100.
        Assert.Equal(100, global.stamina);
        Assert.Equal(1, bar.fillAmount);
        // Since StartRound returned, 0.3 + 0.5 + 2 = 2.8 s have passed, so a timer near 2.8 allows
        // for frame rounding.
        Assert.InRange(Seconds("Timer"), 2.7f, 2.9f);

        // fish from 2 s on, the first coins at 10 s, the first shark at 15 s
        var seen = new HashSet<string>();
        // 27 steps of 0.5 s add 13.5 s, taking the timer past the first shark at 15 s. Root names
        // are sampled after every step, so a spawn that leaves the scene between samples is
        // missed.
        for (int i = 0; i < 27; i++)
        {
            Engine.Run(0.5f);
            seen.UnionWith(Engine.Roots().Select(r => r.name));
        }
        // The round must still be running with no input during those 13.5 s.
        Assert.True(global.lives > 0);
        Assert.Contains(seen, n => n.EndsWith("Fish(Clone)"));
        Assert.Contains("Coin(Clone)", seen);
        Assert.Contains("Shark(Clone)", seen);
        // 2.8 + 13.5 = 16.3 s on the timer.
        Assert.InRange(Seconds("Timer"), 16.2f, 16.4f);

        // the host's hold with a duration that is no number holds nothing
        Assert.False((bool)typeof(Program).GetMethod("Command", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "hold", "D", "x" } }));
        Assert.False(Input.GetKey(KeyCode.D));
    }

    [Fact]
    public void ACoinPickedUpIsCountedAndKeptAndAFishBiteCostsALife()
    {
        scr_system system = StartRound();
        Transform turtle = scr_player.pref_player;
        // A coin spawned on the turtle is collected within 0.1 s. It is counted in global.coins,
        // in PlayerPrefs "coins" and in the Coins text, and no scr_coin is left.
        Object.Instantiate(system.coin, turtle.position, Quaternion.identity);
        Engine.Run(0.1f);
        Assert.Equal(1, global.coins);
        Assert.Equal(1, PlayerPrefs.GetInt("coins"));
        Assert.Equal("1", Text("Coins"));
        Assert.Empty(Object.FindObjectsOfType<scr_coin>());

        Assert.Equal(3, global.lives);
        // A fish placed 0.5 right of and 0.6 below the turtle bites within 0.1 s. Lives go from 3
        // to 2, and the fish is reparented under global.fishparent.
        Transform fish = (Transform)Object.Instantiate(system.fishes[0], turtle.position + new Vector3(0.5f, -0.6f, 0), Quaternion.identity);
        Engine.Run(0.1f);
        Assert.Equal(2, global.lives);
        Assert.Equal(global.fishparent, fish.parent);
    }

    [Fact]
    public void ABigSharkEndsTheRoundAndTheBestTimeIsKeptAcrossStarts()
    {
        scr_system system = StartRound();
        Hold(KeyCode.D, 0.1f);
        Engine.Run(2);
        // A dropped shark takes all three lives at once.
        Assert.Equal(0, TheEnd(system));
        // The constraint is removed and the rope is no longer kinematic, so the turtle falls.
        Assert.Null(Find("Constraint"));
        Assert.False(scr_player.pref_player.GetComponent<scr_player>().rope.isKinematic);
        Engine.Run(3.5f);
        // After 3.5 s the turtle is below -7, the system object has moved to -7.5 and the lose
        // screen is showing.
        Assert.True(scr_player.pref_player.position.y < -7);
        Assert.Equal(-7.5f, system.transform.position.y);
        Assert.True(Find("LoseScreen").activeInHierarchy);
        Assert.Equal(new[] { "Fish Food" }, Find("LoseScreen").GetComponentsInChildren<Text>().Where(t => t.name == "LoseTitle").Select(t => t.text));
        // The round lasted 0.1 + 2 + 0.1 = 2.2 s. On the first run this becomes the best time and
        // is titled "New Hiscore!".
        float best = Seconds("CurrentTime");
        Assert.InRange(best, 2, 2.3f);
        Assert.Equal("New Hiscore!", Text("BestTimeTitle"));
        Assert.Equal(best, Seconds("BestTimeValue"));
        Assert.NotEqual("", Text("Tip"));

        // The second round ends after only 0.2 s, so its time is below the stored best. The title
        // then reads "Best Time:" and the best value is unchanged.
        NewStart(); // on the same data folder
        system = StartRound();
        Assert.Equal(best, Seconds("BestTime"));
        Hold(KeyCode.D, 0.1f);
        TheEnd(system);
        Engine.Run(3.5f);
        Assert.Equal("Best Time:", Text("BestTimeTitle"));
        Assert.Equal(best, Seconds("BestTimeValue"));
        Assert.True(Seconds("CurrentTime") < best);
    }

    [Fact]
    public void PassingTheBestTimeShowsTheTopScoreAndQuietsTheMusicAWhile()
    {
        // A stored best of 1 s is passed between 0.9 and 1.4 s into the round. TopScore shows
        // while the music is at half volume, and both are restored after a further 2.4 s.
        global.SetBestTime(1);
        StartRound();
        Hold(KeyCode.D, 0.1f);
        Engine.Run(0.8f);
        Assert.False(Find("TopScore").activeSelf);
        Engine.Run(0.5f);
        Assert.True(Find("TopScore").activeSelf);
        Assert.Equal(0.5f, global.music.volume);
        Engine.Run(2.4f);
        Assert.False(Find("TopScore").activeSelf);
        Assert.Equal(1, global.music.volume);
    }

    [Fact]
    public void EscapePausesAndResumesRetryGoesStraightIntoTheGameAndQuitQuits()
    {
        scr_system system = StartRound();
        Hold(KeyCode.D, 0.1f);
        Engine.Run(0.5f);
        Engine.Press(KeyCode.Escape);
        // The timer text is read while paused. With timeScale 0, one second of running leaves it
        // unchanged.
        string time = Text("Timer");
        Assert.True(Find("QuitConfirmation").activeSelf);
        Assert.Equal(0, Time.timeScale);
        // Pausing lowers the music parameter to -10 and disables the pause button. Resuming
        // restores 0.
        Assert.Equal(-10, Mixer("MusicVolume"));
        Assert.False(Find("PauseButton").GetComponent<Button>().interactable);
        Engine.Run(1);
        Assert.Equal(time, Text("Timer"));
        Engine.Press(KeyCode.Escape);
        Assert.False(Find("QuitConfirmation").activeSelf);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(0, Mixer("MusicVolume"));
        Engine.Run(0.5f);
        Assert.NotEqual(time, Text("Timer"));

        TheEnd(system);
        Engine.Run(3.5f);
        // Retry goes from the lose screen straight to the game with three lives again, without
        // passing the start screen.
        Click("RetryButton");
        Engine.Run(0.1f);
        Assert.True(Find("Game").activeSelf);
        Assert.False(Find("StartScreen").activeSelf);
        Assert.Equal(3, global.lives);
        Assert.NotNull(Find("Directions"));

        // Clicking pause does not quit; only the quit button sets QuitRequested.
        Click("PauseButton");
        Assert.False(Engine.QuitRequested);
        Click("QuitButton");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void MusicAndSoundButtonsToggleTheMixerAndTheirSpritesWithAClick()
    {
        StartRound();
        Engine.Press(KeyCode.Escape);
        // One frame is advanced after pausing before the buttons are looked up.
        Engine.Frame();
        Button music = Find("MusicButton").GetComponent<Button>(), sound = Find("SoundButton").GetComponent<Button>();
        AudioSource click = sound.GetComponent<AudioSource>();
        Assert.False(click.isPlaying);
        Click("MusicButton");
        Click("SoundButton");
        // One click on each button sets its parameter to -80 and swaps its sprite for the Off one.
        // The click clip plays from the sound button's own AudioSource.
        Assert.Equal(-80, Mixer("MusicVolume"));
        Assert.Equal(-80, Mixer("SoundVolume"));
        Assert.Equal("MusicOff", music.image.sprite.name);
        Assert.Equal("SoundOff", sound.image.sprite.name);
        Assert.True(click.isPlaying);
        Assert.Equal("click", click.clip.name);
        // A second click restores 0 and the original sprites.
        Click("MusicButton");
        Click("SoundButton");
        Assert.Equal(0, Mixer("MusicVolume"));
        Assert.Equal(0, Mixer("SoundVolume"));
        Assert.Equal("MusicButton", music.image.sprite.name);
        Assert.Equal("SoundButton", sound.image.sprite.name);
    }

    /// <summary>
    /// Loads the test scene, clicks play, waits out the 0.6 s fade and returns the scene's
    /// scr_system, or null if there is none.
    /// </summary>
    scr_system StartRound()
    {
        Load("test");
        Click("PlayButton");
        Engine.Run(0.6f);
        return Object.FindObjectOfType<scr_system>();
    }

    /// <summary>
    /// The key is released only after the run, so it reads as held for the whole span and as up
    /// afterwards.
    /// </summary>
    static void Hold(KeyCode key, float seconds)
    {
        Engine.SetKey(key, true);
        Engine.Run(seconds);
        Engine.SetKey(key, false);
    }

    // a big shark dropped onto the turtle, as scr_system spawns it
    static int TheEnd(scr_system system)
    {
        // The shark spawns 1.6 above the turtle. Lives are read 0.1 s later, after the hit.
        Object.Instantiate(system.shark, scr_player.pref_player.position + new Vector3(0, 1.6f, 0), Quaternion.identity);
        Engine.Run(0.1f);
        return global.lives;
    }

    /// <summary>
    /// Invariant culture, so a time such as "2.2" parses the same on any machine locale.
    /// </summary>
    static float Seconds(string name) => float.Parse(Text(name), CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads an exposed parameter of the shared mixer. The tests compare it with levels 0, -10 and
    /// -80.
    /// </summary>
    static float Mixer(string name)
    {
        Scenes.Mixer.GetFloat(name, out float value);
        return value;
    }
}
