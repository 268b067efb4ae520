/*
 * Data holders for social posting. A story or a photo carries its provider, message and reward,
 * and SFProviderState keeps each provider's login flag, profile and one cached story and photo.
 */
using UnityEngine;
using Soomla;
using Soomla.Profile;
using Soomla.Store;
using UnityEngine.Events;

class SFSocialStory
{
	public Provider Provider;
	public string Message;
	public string Name;
	public string Caption;
	public string Description;
	public string Link;
	public string PictureUrl;
	public Reward StoryReward;
}

class SFSocialPhoto
{
	public Provider Provider;
	public string Message;
	public string FileName;
	public Texture2D Texture;
	public string Payload;
	public Reward PhotoReward;
}

class SFProviderState
{
	public Provider Provider;
	public bool LoggedIn;
	public SFSocialStory CachedStory;
	public SFSocialPhoto CachedPhoto;
	public UserProfile Profile;
}
