/*
 * Runs the logo scene. It keeps the screen orientation matched to the device's landscape side,
 * plays the logo audio when the animation starts and begins loading the "test" scene at that
 * moment. The animation end and the load completion can arrive in either order. Each sets its own
 * flag, and whichever comes second calls SFLevelLoader.Instance.ResetState. Once both flags are
 * set, Update also calls it every frame.
 */
using System;
using Assets.Common.Source;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;

public class SFLogo : MonoBehaviour
{
    public AudioMixer audioMixer;
    private Action _onLoadLevelActionHandler;
    private bool _sceneLoaded = false;
    private bool _animationFinished = false;

    void Start()
    {
        @global.audioMixer = audioMixer;
        _onLoadLevelActionHandler = OnLoadLevelActionHandler;
    }

    void Update()
    {
        // Only the two landscape device orientations are followed; portrait, face-up or unknown
        // orientations leave the screen orientation unchanged.
        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeLeft)
        {
            Screen.orientation = ScreenOrientation.LandscapeLeft;		
        }
        else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight && Screen.orientation != ScreenOrientation.LandscapeRight)
        {
            Screen.orientation = ScreenOrientation.LandscapeRight;
        }

        if (_animationFinished && _sceneLoaded)
        {
            SFLevelLoader.Instance.ResetState();
        }
    }

    // Called from animation to sync animation start with audio start
    [UsedImplicitly]
    public void OnAnimationStarted()
    {
        // Ignored once the animation has finished, so a repeated start event restarts neither the
        // audio nor the load.
        if (_animationFinished)
            return;

        var audio = GetComponent<AudioSource>();

        audio.Play();

        SFDebug.Log("Animation started. Start loaded level now! Time : " + DateTime.Now);

        // At this time let's start loading the main menu.
        StartCoroutine(SFLevelLoader.Instance.LoadLevelAsync("test", false, _onLoadLevelActionHandler));
    }

    // Called from animation to know when it's done
    [UsedImplicitly]
    public void OnAnimationFinished()
    {
        if (_animationFinished)
            return;

        SFDebug.Log("Animation Finished!! Time : " + DateTime.Now);

        _animationFinished = true;

        if (_sceneLoaded)
        {
            SFLevelLoader.Instance.ResetState();
        }
    }

    void OnLoadLevelActionHandler()
    {
        // A repeated completion callback is ignored.
        if (_sceneLoaded) 
            return;

        SFDebug.Log("OnLoadLevelActionHandler() Loading complete! Time : " + DateTime.Now);

        _sceneLoaded = true;
        if (_animationFinished)
        {
            SFLevelLoader.Instance.ResetState();
        }
    }
}
