/*
 * Wraps social login and posting through the Soomla profile library, plus Google Play Games
 * sign-in and leaderboards, in one component that persists across scenes. PostStory and PostImage
 * log in first when the provider has no login recorded here, caching the post in that provider's
 * state; OnLoginFinished then sends the cached item. Before any login or post, BlockInput makes
 * every canvas non-interactable. Login cancel or failure, or any social action callback, makes
 * them interactable again. Google Play authentication is tracked separately and gates PostScore.
 */
using UnityEngine;
using Soomla.Profile;
using Soomla;
using Assets.Common.Source;

public class SFSocialManager : MonoBehaviour 
{
	
	/// <summary>
	/// Set only by OnAuthenticated; PostScore refuses to report while it is false.
	/// </summary>
	private bool _googlePlayAuthenticated = false;
	public UnityEngine.Events.UnityAction<bool> GooglePlayAuthenticatedHandler;
	
	public UnityEngine.Events.UnityAction<bool> FacebookLoggedInHandler;
	
	public UnityEngine.Events.UnityAction<bool> TwitterLoggedInHandler;
	
	/// <summary>
	/// Order must match the indices in GetProviderState: 0 Facebook, 1 Twitter, 2 Google. Each
	/// entry holds the login flag, the profile and at most one pending story and one pending photo.
	/// </summary>
	private SFProviderState[] ProviderStates = new SFProviderState[] 
	{ 
		new SFProviderState() {Provider = Provider.FACEBOOK}, 
	    new SFProviderState() {Provider = Provider.TWITTER}, 
	    new SFProviderState() {Provider = Provider.GOOGLE}
	}; 
	
	/// <summary>
	/// Canvas groups that BlockInput created itself, so unblocking destroys only these and leaves
	/// groups that were already on a canvas in place.
	/// </summary>
	private System.Collections.Generic.List<CanvasGroup> _addedGroups = new System.Collections.Generic.List<CanvasGroup>();
	
	
	public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
	
	// Use this for initialization
	void Start () 
	{
	    // When more than one SFSocialManager is found, this component destroys itself and skips
	    // library setup and event subscription.
	    SFSocialManager[] smanagers = GameObject.FindObjectsOfType<SFSocialManager>();
		if(smanagers.Length > 1)
        {
            Destroy(this);
            return;
        }
		// Initialization comes before the event subscriptions and before any Login, UpdateStory or
		// UploadImage call made through this class.
		SoomlaProfile.Initialize();
		
		ProfileEvents.OnLoginFinished += OnLoginFinished;
		ProfileEvents.OnLoginCancelled += OnLoginCancelled;
		ProfileEvents.OnLoginFailed += OnLoginFailed;
		
		ProfileEvents.OnSocialActionCancelled += OnSocialActionCancelled;
		ProfileEvents.OnSocialActionFailed += OnSocialActionFailed;
		ProfileEvents.OnSocialActionFinished += OnSocialActionFinished;
		
		InitializeGooglePlayServices();
	}	
	
	private void OnSocialActionCancelled(Provider provider, SocialActionType actionType, string s)
	{
		SFDebug.Log("action cancelled");
		// Every social action outcome ends the input block that was set when the post began.
		BlockInput(false);
	}
	
	private void OnSocialActionFailed(Provider provider, SocialActionType actionType, string s1, string s2)
	{
		SFDebug.LogError("action cancelled s1=" + s1 + " s2=" + s2);
		BlockInput(false);
	}
	
	private void OnSocialActionFinished(Provider provider, SocialActionType actionType, string s1)
	{
		BlockInput(false);
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	/// <summary>
	/// Raises the login finished event.
	/// </summary>
	/// <param name="profile">Profile.</param>
	/// <param name="text">Text.</param>
	public void OnLoginFinished(UserProfile profile, string text)
	{
		// Only Facebook and Twitter have handlers; a Google login only updates the stored state
		// below.
		if (profile.Provider == Provider.FACEBOOK && FacebookLoggedInHandler != null)
		{
			FacebookLoggedInHandler.Invoke(true);
		}
		if (profile.Provider == Provider.TWITTER && TwitterLoggedInHandler != null)
		{
			TwitterLoggedInHandler.Invoke(true);
		}
		
		
		SFDebug.Log("logging in to " + profile.Provider + " completed succesfully");
		SFProviderState state = GetProviderState(profile.Provider);
		state.LoggedIn = true;
		state.Profile = profile;
		// A pending story wins: if both a story and a photo are cached, only the story is posted
		// here and the photo stays cached. After a post, input stays blocked until the matching
		// social action callback.
		if (state.CachedStory != null)
		{
			PostStory(state.CachedStory);
			state.CachedStory = null;
		}
		else if (state.CachedPhoto != null)
		{
			PostImage(state.CachedPhoto);
			state.CachedPhoto = null;
		}
		else
		{
			// Nothing was pending, so the block set by the login request is released here instead.
			BlockInput(false);
		}
		
	}
	
	
	
	/// <summary>
	/// Raises the login cancelled event.
	/// </summary>
	/// <param name="provider">Provider.</param>
	/// <param name="t1">T1.</param>
	public void OnLoginCancelled(Provider provider, string t1)
	{
		SFDebug.Log("logging to " + provider + " was cancelled by user.");
		// Releases input and drops any pending story or photo, so the caller must start the post
		// again after a cancelled login.
		ProviderLoginFailed(provider);
		if (provider == Provider.FACEBOOK && FacebookLoggedInHandler != null)
		{
			FacebookLoggedInHandler.Invoke(false);
		}
		if (provider == Provider.TWITTER && TwitterLoggedInHandler != null)
		{
			TwitterLoggedInHandler.Invoke(false);
		}
	}
	
	/// <summary>
	/// Raises the login failed event.
	/// </summary>
	/// <param name="provider">Provider.</param>
	/// <param name="t1">T1.</param>
	/// <param name="t2">T2.</param>
	public void OnLoginFailed(Provider provider, string t1, string t2)
	{
		SFDebug.LogError("logging to " + provider + " failed. t1 =" + t1 + " t2=" + t2);
		ProviderLoginFailed(provider);
		if (provider == Provider.FACEBOOK && FacebookLoggedInHandler != null)
		{
			FacebookLoggedInHandler.Invoke(false);
		}
		if (provider == Provider.TWITTER && TwitterLoggedInHandler != null)
		{
			TwitterLoggedInHandler.Invoke(false);
		}
	}
	
	/// <summary>
	/// Callback that informs that the login to a provider could not be completed
	/// </summary>
	/// <param name="provider"></param>
	private void ProviderLoginFailed(Provider provider)
	{
		BlockInput(false);
		SFProviderState state = GetProviderState(provider);
		// Both pending items are cleared, whichever one triggered the login.
		state.CachedStory = null; // forget about the story, sory.
		state.CachedPhoto = null;
	}
	
	#region Posting Stories
	/// <summary>
	/// Initiate a login and story posting operation.
	/// </summary>
	/// <param name="provider"></param>
	/// <param name="message"></param>
	/// <param name="caption"></param>
	/// <param name="description"></param>
	/// <param name="link"></param>
	/// <param name="pictureUrl"></param>
	/// <param name="reward"></param>
	public void PostStory(Provider provider, string message, string name, string caption, string description, string link, string pictureUrl, Soomla.Reward reward)
	{
		SFSocialStory story = new SFSocialStory(){
			Provider = provider, 
				Message = message, 
				Name = name,
				Caption = caption, 
				Description = description, 
				Link = link, 
				PictureUrl = pictureUrl, 
				StoryReward = reward};
		
		SFProviderState state = GetProviderState(provider);
		// Without a recorded login the story is cached and a login starts; a second call before
		// login finishes replaces the cached story, since each provider keeps only one.
		if (!state.LoggedIn) 
		{
			state.CachedStory = story;
			SFDebug.Log("logging in to provider " + provider);
			BlockInput(true);
			// Login passes an empty payload and no reward; the outcome arrives through the
			// subscribed login events.
			SoomlaProfile.Login(provider, string.Empty, null);
		}
		else
		{
			// Input is blocked here and released by OnSocialActionFinished, Cancelled or Failed.
			BlockInput(true);
			PostStory(story);
		}
	}
	#endregion
	#region Posting Images
	
	public void PostImage(Provider provider, string message, string filename, Texture2D texture, string payLoad, Soomla.Reward reward)
	{
		SFSocialPhoto photo = new SFSocialPhoto()
		{
			Provider = provider, 
			Message = message, 
			FileName = filename, 
			Texture = texture, 
			Payload=payLoad, 
			PhotoReward = reward
		};
		
		SFProviderState state = GetProviderState(provider);
		if (!state.LoggedIn)
		{
			// Same flow as PostStory: one cached photo per provider, sent by OnLoginFinished.
			state.CachedPhoto = photo;
			SFDebug.Log("logging in to provider " + provider);
			BlockInput(true);
			SoomlaProfile.Login(provider, string.Empty, null);
		}
		else
		{
			BlockInput(true);
			PostImage(photo);   
		}
	}
	
	private void PostImage(SFSocialPhoto photo)
	{
		SoomlaProfile.UploadImage(photo.Provider, photo.Message, photo.FileName, photo.Texture, photo.Payload, photo.PhotoReward);
	}
	#endregion
	
	
	private void PostStory(SFSocialStory story)
	{
		SFProviderState state = GetProviderState(story.Provider);
		// The slot after the picture URL is filled with an empty string.
		SoomlaProfile.UpdateStory(story.Provider, story.Message, story.Name, story.Caption, story.Description, story.Link, story.PictureUrl, string.Empty, story.StoryReward);
	}
	
	
	/// <summary>
	/// Providers other than these three get null.
	/// </summary>
	private SFProviderState GetProviderState(Provider provider)
	{
		if (provider == Provider.FACEBOOK)
		{
			return ProviderStates[0];
		}
		else if (provider == Provider.TWITTER)
		{
			return ProviderStates[1];
		}
		else if (provider == Provider.GOOGLE)
		{
			return ProviderStates[2];
		}
		
		return null;
	}	

	private void BlockInput(bool block)
	{
		// Only canvases that exist at call time are affected; a canvas created while blocked stays
		// interactable.
		Canvas[] canvases = GameObject.FindObjectsOfType<Canvas>();
		
		foreach (Canvas canvas in canvases)
		{
			CanvasGroup group = canvas.gameObject.GetComponent<CanvasGroup>();
			
			if (block)
			{
				if (group == null)
				{
					group = canvas.gameObject.AddComponent<CanvasGroup>();
					_addedGroups.Add(group);
				}
				group.interactable = false;
			}
			else if (group != null)
			{
				group.interactable = true;
				// Remove succeeds only for groups added by the blocking branch, so pre-existing
				// groups are re-enabled but kept.
				if (_addedGroups.Remove(group))
				{
					Destroy(group);
				}
			}
		}
	}
	
	#region Google Play Services
	
	// Calling this function once during boot allows playGames features to become active.
	public void InitializeGooglePlayServices()
	{
		// Called once from Start, after the profile library is set up.
		GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = GooglePlayGames.BasicApi.PlayGamesClientConfiguration.DefaultConfiguration;
	  
		GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
		
		GooglePlayGames.PlayGamesPlatform.Activate();
	}
	
	public void AuthenticateGooglePlay()
	{
		// The result is delivered asynchronously to OnAuthenticated.
		Social.localUser.Authenticate(OnAuthenticated);  
	}
	
	public void SetDefaultLeaderBoardUI(string leaderboardId)
	{
		// Does nothing unless Play Games is the active social platform.
		if (Social.Active is GooglePlayGames.PlayGamesPlatform)
		{
			GooglePlayGames.PlayGamesPlatform platform = (GooglePlayGames.PlayGamesPlatform)Social.Active;
			platform.SetDefaultLeaderboardForUI(leaderboardId);
		}	
	}
	
	public void ShowLeaderBoardUI()
	{
		Social.Active.ShowLeaderboardUI();
	}
	
	/// <summary>
	/// Show the page where you can leave app ratings and reviews.
	/// </summary>
	public void OpenAppRatingPage()
	{
		SoomlaProfile.OpenAppRatingPage();	
	}
	
	/// <summary>
	/// On Android this method opens a confirmation dialog that lets the user submit this score. 
	/// on iOS it will submit immediately
	/// </summary>
	/// <param name="score">Score.</param>
	public void PostScore(long score, string leaderBoardId)
	{
		// Silently skipped until AuthenticateGooglePlay has succeeded.
		if (!_googlePlayAuthenticated)
		{
			SFDebug.Log("trying to post a score without being authenticated");
			return;
		}
		// OnPostedScore only logs the outcome; no handler is raised.
		Social.Active.ReportScore(score, leaderBoardId, OnPostedScore);
			                           
	}
	
	private void OnPostedScore(bool success)
	{
		if (success)
		{
			SFDebug.Log("score posted successfully");
		}	
		else
		{
			SFDebug.Log("failed to post score");
		}
	}
	
	
	
	/// <summary>
	/// to make this work you must explicitly enable the the GooglePlay services and OAUTH 
	/// for your app, otherwise the attempt will hang indefinitely.
	/// </summary>
	private void OnAuthenticated(bool success)
	{
		SFDebug.Log("Google Play authentication result="+success);
		// A failed attempt resets the flag to false even after an earlier success.
		_googlePlayAuthenticated = success;
		if (GooglePlayAuthenticatedHandler != null)
		{	
			GooglePlayAuthenticatedHandler.Invoke(success);
		}
	}
	
	#endregion
	
	#region Utilities
	public static bool IsLoggedInFacebook()
	{
		// These query the profile library directly, not the login flags kept in ProviderStates.
		return SoomlaProfile.IsLoggedIn(Provider.FACEBOOK);
	}
		
	public static bool IsLoggedInTwitter()
	{
		return SoomlaProfile.IsLoggedIn(Provider.TWITTER);
	}
	
	public bool IsGooglePlayAuthenticated()
	{
		return _googlePlayAuthenticated;
	}
	#endregion
}
