/*
 * Drives the menu flow of the scene: it switches between the start screen, shop and game objects,
 * pauses and resumes play, toggles music and sound levels, and sends social and leaderboard
 * actions to SFSocialManager. Screen changes go through the Fader animator: a button sets the
 * OnFade trigger and stores the follow-up method in the fader's SFAnimatorNotifier, and that
 * method swaps the active objects. Pausing saves Time.timeScale into @global and
 * DisableQuitConfirmation restores it, so the two must stay paired. Retrying reloads the scene,
 * and the static _firstTime makes the reloaded instance open straight into the game.
 */
using System;
using Assets.Common.Source;
using Soomla.Profile;
using UnityEngine;
using UnityEngine.UI;

public class SFScreenSelection : MonoBehaviour
{
	public GameObject TheStartScreen;
	public GameObject TheShop;
	public GameObject TheGame;
	public GameObject TheQuitConfirmation;
	public Animator Fader;
	public Button MusicButton;
	public Button SoundButton;
	public GameObject[] Backgrounds = new GameObject[0];
	
	private SFSocialManager _socialManager;
	/// <summary>
	/// True only when the shop was entered from the start screen; OnShopHidden uses it to choose
	/// between returning to the start screen and reloading the level.
	/// </summary>
	private bool _shopCameFromStartScreen;
	
	public Button PauseButton;

	private SFAudioMixer _audioMixer;
	/// <summary>
	/// Levels in decibels passed to the mixer; the toggles only ever set them to 0 (on) or -80
	/// (off), and both start at 0.
	/// </summary>
	private float _musicVolume;
	private float _soundVolume;

	public Sprite MusicSpriteNormal;
	public Sprite MusicSpitePressed;
	public Sprite SoundSpriteNormal;
	public Sprite SoundSpritePressed;
	
	public Button LeaderBoardsButton;
	public Button FacebookButton;
	public Button TwitterButton;

	public GameObject GenericMessageBox;

	public void Awake()
	{
		SFStatisticsManager.Initialize();
		// Called here so the persistent server parameters object exists before any Start method
		// reads it.
		@global.GetServerParams();
	}

	/// <summary>
	/// Static, so it keeps its value when Application.LoadLevel reloads the scene; only the first
	/// load shows the start screen.
	/// </summary>
	private static bool _firstTime = true;
	private void Start() 
	{
		SelectRandomBackground();

		_audioMixer = FindObjectOfType<SFAudioMixer>();
		
		SFAnimatorNotifier notifier = TheStartScreen.GetComponent<SFAnimatorNotifier>();
		notifier.TriggeredAction1 = OnStartAnimationPlayed;

		_socialManager = FindObjectOfType<SFSocialManager>();
		_socialManager.FacebookLoggedInHandler = OnFacebookLoginFinished;
		_socialManager.TwitterLoggedInHandler = OnTwitterLoginFinished;
		
		if (!_firstTime)
		{
			TheStartScreen.SetActive(false);
			TheGame.SetActive(true);
			TheShop.SetActive(false);
		}
		else
		{
			TheStartScreen.SetActive(true);
			TheGame.SetActive(false);
			TheShop.SetActive(false);
		}
		
		_firstTime = false;
	}

	private void CheckForInstalledOffers()
	{
		SFOfferManager offerManager = FindObjectOfType<SFOfferManager>();
		if (offerManager != null)
		{
			offerManager.CheckForInstalledOffers(string.Empty);
		}
	}

	private bool _animationPlayed;
	
	private void OnStartAnimationPlayed()
	{
		if (_animationPlayed)
		{
			return;
		}
		
		_animationPlayed = true;
	}

	private void Update() 
	{
		// Set every frame so the display does not dim during play.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// Follows the device between the two landscape orientations and leaves the screen alone
		// for any other device orientation.
		if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeLeft)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
		else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight && Screen.orientation != ScreenOrientation.LandscapeRight)
		{
			Screen.orientation = ScreenOrientation.LandscapeRight;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape toggles pause only on the start screen or in the game; it is ignored while
			// the shop is showing.
			if (TheStartScreen.gameObject.activeSelf || TheGame.gameObject.activeSelf)
			{
				OnChangeGameState();
			}
		}
	}

	public void OnRetryButtonClicked()
	{
		DisableQuitConfirmation(true);
		Application.LoadLevel(Application.loadedLevel);
	}
	
	/// <summary>
	/// Hides the quit panel and, when asked to and the game is actually paused, undoes what
	/// OnChangeGameState did by restoring the music level, the saved time scale and the pause
	/// button. When the game is not paused it only hides the panel.
	/// </summary>
	private void DisableQuitConfirmation(bool unPauseGame)
	{
		if (TheQuitConfirmation.activeInHierarchy)
			TheQuitConfirmation.SetActive(false);
		if (!unPauseGame) return;
		if (!@global.gamePaused) return;
		// The music level is restored only when a music source is registered in @global.
		if (@global.music != null)
		{
			_audioMixer.SetMusicVolume(_musicVolume);
		}
		Time.timeScale = @global.gameTimeScale;
		@global.gamePaused = false;
		PauseButton.interactable = true;
	}

	public void OnFaceBookButtonClicked()
	{
		// Reassigned on each click so the Facebook login result reaches this screen.
		_socialManager.FacebookLoggedInHandler = OnFacebookLoginFinished;
		// When not logged in, the button stays disabled until OnFacebookLoginFinished re-enables
		// it.
		if (!SFSocialManager.IsLoggedInFacebook())
		{
			FacebookButton.interactable = false;
		}
		PostStory(Provider.FACEBOOK);
	}

	public void OnTwitterButtonClicked()
	{
		if (!SFSocialManager.IsLoggedInTwitter())
		{
			TwitterButton.interactable = false;
		}
		PostStory(Provider.TWITTER);
	}
	
	public void OnLeaderBoardsButtonClicked()
	{
		if (!_socialManager.IsGooglePlayAuthenticated())
		{
			// Disabled until OnGooglePlayAuthenticated runs, which re-enables it on success or
			// failure.
			LeaderBoardsButton.interactable = false;
			_socialManager.GooglePlayAuthenticatedHandler = OnGooglePlayAuthenticated;
			_socialManager.AuthenticateGooglePlay();
		}
		else
		{
			ShowLeaderBoards();
		}
	}

	private void OnGooglePlayAuthenticated(bool success)
	{
		LeaderBoardsButton.interactable = true;
		if (!success)
		{
			ShowGenericMessageBox("Google Play Games login failed. Please check your connection and try again.");
		}
		else
		{
			ShowLeaderBoards();
		}
	}

	private void ShowLeaderBoards()
	{
		float bestTime = @global.GetBestTime();
		_socialManager.SetDefaultLeaderBoardUI(@global.GetServerParams().LeaderBoardId);
		// The best time is in seconds and is posted in milliseconds: 12.3456 s becomes
		// Mathf.Round(12345.6) = 12346.
		_socialManager.PostScore((long) Mathf.Round(bestTime * 1000), @global.GetServerParams().LeaderBoardId);
		_socialManager.ShowLeaderBoardUI();
	}

	private void PostStory(Provider provider)
	{
		string message = "I'm currently playing The Bait and survived for " + @global.timer + " seconds. Can you beat my time?";
		_socialManager.PostStory(	provider,
									message,
		                         	"The Bait",
		                         	"The Bait. How long can you survive?",
		                         	"The Bait",
									@global.GetServerParams().FacebookPostLink,
		                         	@global.GetServerParams().FacebookPostImageUrl,
		                         	null);
	}

	public void OnShopButtonClicked()
	{
		DisableQuitConfirmation(true);
		// Each fade button overwrites TriggeredAction1, so the last button pressed decides what
		// happens when the fader notifies.
		Fader.SetTrigger("OnFade");
		SFAnimatorNotifier notifier = Fader.GetComponent<SFAnimatorNotifier>();
		notifier.TriggeredAction1 = OnGameHidden;
	}

	private void OnGameHidden()
	{
		_shopCameFromStartScreen = false;
		TheShop.SetActive(true);
		TheGame.SetActive(false);
	}

	public void OnGameButtonClicked()
	{
		DisableQuitConfirmation(true);
		Fader.SetTrigger("OnFade");
		SFAnimatorNotifier notifier = Fader.GetComponent<SFAnimatorNotifier>();
		notifier.TriggeredAction1 = OnShopHidden;
	}

	public void OnBackButtonClicked()
	{
		DisableQuitConfirmation(true);
	}

	private void OnShopHidden()
	{
		// From the start screen, leaving the shop returns there and restarts the title idle
		// animation; from the game, it reloads the level through OnRetryButtonClicked.
		if (_shopCameFromStartScreen)
		{
			TheShop.SetActive(false);
			TheStartScreen.SetActive(true);
			
			Animator animator = TheStartScreen.GetComponent<Animator>();
			animator.Play("title_screen_idle");
		}
		else
		{
			DisableQuitConfirmation(true);
			TheShop.SetActive(false);
			OnRetryButtonClicked();
		}
	}

	public void OnStartScreenPlayButtonClicked()
	{
		Fader.SetTrigger("OnFade");
		SFAnimatorNotifier notifier = Fader.GetComponent<SFAnimatorNotifier>();
		notifier.TriggeredAction1 = OnStartScreenHiddenForGame;
	}

	private void OnStartScreenHiddenForGame()
	{
		TheStartScreen.SetActive(false);
		TheGame.SetActive(true);

		// The offer check runs one second after the switch, through the shared timer manager.
		SFTimerManager.GetInstance().AddTimer(1.0f, CheckForInstalledOffers);
	}

	public void OnStartScreenShopButtonClicked()
	{
		Fader.SetTrigger("OnFade");
		SFAnimatorNotifier notifier = Fader.GetComponent<SFAnimatorNotifier>();
		notifier.TriggeredAction1 = OnStartScreenHiddenForShop;
	}
	
	private void OnStartScreenHiddenForShop()
	{
		_shopCameFromStartScreen = true;
		TheStartScreen.SetActive(false);
		TheShop.SetActive(true);

		SFTimerManager.GetInstance().AddTimer(1.0f, CheckForInstalledOffers);
	}
	
	public void OnChangeGameState()
	{
		// Acts as a toggle: a paused game is resumed, and a running one is paused with the quit
		// panel shown.
		bool isPaused = @global.gamePaused;
		if (isPaused)
		{
			DisableQuitConfirmation(true);
			PauseButton.interactable = true;
		}
		else
		{
			// Music is lowered to -10 dB while paused unless it is already muted: a _musicVolume
			// of 0 gives -10, while -80 stays -80.
			_audioMixer.SetMusicVolume(_musicVolume < 0 ? _musicVolume : -10.0f);
			@global.gamePaused = true;
			// The time scale is saved before being set to zero so DisableQuitConfirmation can
			// restore the exact earlier value.
			@global.gameTimeScale = Time.timeScale;
			Time.timeScale = 0.0f;
			TheQuitConfirmation.SetActive(true);
			PauseButton.interactable = false;
			Animator animator = TheQuitConfirmation.GetComponent<Animator>();
			animator.Play("appear");
		}
	}
	
	public void OnQuitButtonClicked() 
	{
		Application.Quit();
	}

	public void OnMusicButtonToggle()
	{
		// Flips between 0 and -80 and shows the pressed sprite while muted; sprite swaps are
		// skipped when the button or sprite is unassigned.
		if (_musicVolume == 0.0f)
		{
			if (MusicButton != null && MusicSpitePressed != null)
			{
				MusicButton.image.sprite = MusicSpitePressed;
			}
			_musicVolume = -80.0f;
		}
		else
		{
			if (MusicButton != null && MusicSpriteNormal != null)
			{
				MusicButton.image.sprite = MusicSpriteNormal;
			}
			_musicVolume = 0.0f;
		}
		_audioMixer.SetMusicVolume(_musicVolume);
	}
	
	public void OnSoundButtonToggle()
	{
		// Uses the same on/off scheme as the music toggle, applied to the sound level.
		if (_soundVolume == 0.0f)
		{
			if (SoundButton != null && SoundSpritePressed != null)
			{
				SoundButton.image.sprite = SoundSpritePressed;
			}
			_soundVolume = -80.0f;
		}
		else
		{
			if (SoundButton != null && SoundSpriteNormal != null)
			{
				SoundButton.image.sprite = SoundSpriteNormal;
			}
			_soundVolume = 0.0f;
		}
		_audioMixer.SetSoundVolume(_soundVolume);
	}

	/// <summary>
	/// Registered as the social manager's Facebook login handler; it re-enables the button whatever
	/// the result and reports a failure in the message box.
	/// </summary>
	public void OnFacebookLoginFinished(bool success)
	{
		if (!success)
		{
			ShowGenericMessageBox("Facebook login failed. Please check your connection and try again.");
		}
		FacebookButton.interactable = true;
	}

	public void OnTwitterLoginFinished(bool success)
	{
		if (!success)
		{
			ShowGenericMessageBox("Twitter login failed. Please check your connection and try again.");
		}
		TwitterButton.interactable = true;
	}

	/// <summary>
	/// Does nothing when no message box is assigned; the text goes to the first Text component
	/// found among its children.
	/// </summary>
	public void ShowGenericMessageBox(string message)
	{
		if (GenericMessageBox != null)
		{
			GenericMessageBox.SetActive(true);
			Text text = GenericMessageBox.GetComponentInChildren<Text>();
			if (text != null)
			{
				text.text = message;
			}
		}
	}

	public void OnGenericOkPressed()
	{
		if (GenericMessageBox != null)
		{
			GenericMessageBox.SetActive(false);
		}
	}

	/// <summary>
	/// Called by scr_loseUI when the lose screen's notifier fires, undoing the disabling done by
	/// the social button handlers.
	/// </summary>
	public void EnableSocialButtons()
	{
		LeaderBoardsButton.interactable = true;
		FacebookButton.interactable = true;
		TwitterButton.interactable = true;
	}

	private void SelectRandomBackground()
	{
		// Integer Random.Range excludes the upper bound, so idx is a valid index and exactly one
		// background ends up active; with an empty array the loop does nothing.
		int idx = UnityEngine.Random.Range(0, Backgrounds.Length);
		for (int i = 0; i < Backgrounds.Length; ++i)
		{
			if (i == idx)
				Backgrounds[i].SetActive(true);
			else
				Backgrounds[i].SetActive(false);
		}
	}
}
