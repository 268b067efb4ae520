// Sharing the time survived, leaderboards, photos and the rating page, through the `test` scene.
using System.IO;
using System.Linq;
using GooglePlayGames;
using Soomla;
using Soomla.Profile;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SocialTests : GameTest
{
    static Button Button(string name) => Find(name).GetComponent<Button>();

    // plays a round until the bite that takes the last life, then waits for the lose screen and its animation
    void LoseRound()
    {
        Load("test");
        Click("PlayButton");
        Engine.Run(0.6f);
        Engine.SetKey(KeyCode.D, true);
        Engine.Run(0.3f);
        Engine.SetKey(KeyCode.D, false);
        // Zero lives ends the round, and the loop waits up to 600 frames for the lose screen.
        @global.lives = 0;
        for (int i = 0; i < 600 && !Find("LoseScreen").activeInHierarchy; i++)
        {
            Engine.Frame();
        }
        // The share buttons stay disabled while the lose screen animates and are enabled after 1.5
        // seconds.
        Assert.False(Button("FacebookButton").interactable);
        Engine.Run(1.5f);
        Assert.True(Button("FacebookButton").interactable && Button("TwitterButton").interactable);
    }

    [Fact]
    public void LoseScreenButtonsLogInAndPostTheStory()
    {
        LoseRound();
        // A group is added to the canvas before sharing; the check after the post shows the share
        // flow neither removes nor disables it.
        CanvasGroup own = Object.FindObjectOfType<Canvas>().gameObject.AddComponent<CanvasGroup>();
        bool? offAndBlocked = null;
        // Engine.Click returns false when a click is not taken, so this is true only if the
        // Facebook button is off and Retry ignores clicks while login runs.
        ProfileEvents.OnLoginStarted += (p, s) => offAndBlocked = !Button("FacebookButton").interactable && !Engine.Click("RetryButton");
        Click("FacebookButton");
        Assert.True(offAndBlocked);
        // After login the story is posted at once, with the server's link and picture and the time
        // from CurrentTime.
        Assert.True(SoomlaProfile.IsLoggedIn(Provider.FACEBOOK) && Button("FacebookButton").interactable);
        SocialPost post = Assert.Single(SoomlaProfile.Posts);
        Assert.Equal(SocialActionType.UPDATE_STORY, post.Action);
        Assert.Equal("I'm currently playing The Bait and survived for " + Text("CurrentTime") + " seconds. Can you beat my time?", post.Message);
        Assert.Equal("https://social.example/the-bait", post.Link);
        Assert.Equal("https://cdn.example/the-bait-post.png", post.PictureUrl);
        Engine.Frame();
        Assert.True(own && own.interactable);   // the canvas's own group stays

        bool blocked = false;
        // Retry must also ignore clicks while each post is under way.
        ProfileEvents.OnSocialActionStarted += (p, a, s) => blocked = !Engine.Click("RetryButton");
        Click("FacebookButton");
        Click("TwitterButton");
        Assert.True(blocked);
        // Already logged in, Facebook posts again without a login, and Twitter logs in and posts.
        Assert.Equal(new[] { Provider.FACEBOOK, Provider.FACEBOOK, Provider.TWITTER }, SoomlaProfile.Posts.Select(p => p.Provider));
        Click("SnapshotButton");
        Engine.Run(0.05f);   // the screenshot is written at the end of the frame
        post = SoomlaProfile.Posts.Last();
        Assert.Equal(SocialActionType.UPLOAD_IMAGE, post.Action);
        Assert.True(File.Exists(post.FileName));
    }

    [Fact]
    public void FailedLoginShowsTheMessageBoxAndEnablesTheButton()
    {
        LoseRound();
        // A cancelled login shows the message box, re-enables the button and posts nothing.
        SoomlaProfile.LoginCancels = true;
        Click("FacebookButton");
        Assert.True(Find("MessageBox").activeSelf);
        Assert.StartsWith("Facebook login failed.", Text("MessageText"));
        Assert.True(Button("FacebookButton").interactable);
        Click("OkButton");
        Assert.False(Find("MessageBox").activeSelf);
        Click("SnapshotButton");
        Engine.Run(0.05f);
        SoomlaProfile.LoginCancels = false;
        SoomlaProfile.Login(Provider.FACEBOOK);   // a later login does not post the photo of the cancelled one
        Assert.Empty(SoomlaProfile.Posts);
        // A failed Twitter login shows its own message and posts nothing; a later successful
        // attempt posts once.
        SoomlaProfile.LoginFails = true;
        Click("TwitterButton");
        Assert.StartsWith("Twitter login failed.", Text("MessageText"));
        Assert.True(Button("TwitterButton").interactable);
        Assert.Empty(SoomlaProfile.Posts);
        SoomlaProfile.LoginFails = false;
        Click("TwitterButton");
        Assert.Single(SoomlaProfile.Posts);
    }

    [Fact]
    public void LeaderboardsAuthenticateAndShowTheBestTimeInMilliseconds()
    {
        // A stored best time of 32.1 seconds is submitted as 32100 milliseconds to the board named
        // in the server params.
        KeyValueStorage.SetValue("BestTime", "32.1");
        LoseRound();
        // A failed authentication shows the message, re-enables the button and submits nothing.
        PlayGamesPlatform.AuthenticationFails = true;
        Click("LeaderBoardsButton");
        Assert.StartsWith("Google Play Games login failed.", Text("MessageText"));
        Assert.True(Button("LeaderBoardsButton").interactable);
        Assert.DoesNotContain(Output, l => l.StartsWith("Leaderboard"));
        PlayGamesPlatform.AuthenticationFails = false;
        Click("LeaderBoardsButton");
        Assert.Contains("Leaderboard LEADERBOARD_BEST_TIME: 32100", Output);
    }

    [Fact]
    public void PhotosAreWrittenAndPostedToFacebook()
    {
        Load("test");
        // With false, the photo is only written as a png to the data folder and is not posted.
        Object.FindObjectOfType<SFPhotoManager>().TakeInGamePhoto(false);
        Engine.Frame();
        Assert.Single(Directory.GetFiles(DataPath, "*.png"));
        Assert.Empty(SoomlaProfile.Posts);
        Click("ShopButton");
        Engine.Run(1f);
        // The shop's photo button posts the written file to Facebook as an image upload.
        Click("PhotoButton");
        Engine.Frame();
        SocialPost post = Assert.Single(SoomlaProfile.Posts);
        Assert.Equal(Provider.FACEBOOK, post.Provider);
        Assert.Equal(SocialActionType.UPLOAD_IMAGE, post.Action);
        Assert.Equal(DataPath, Path.GetDirectoryName(post.FileName));
        Texture2D png = new Texture2D(0, 0);
        png.LoadImage(File.ReadAllBytes(post.FileName));
        // The saved photo is 200 by 200 pixels.
        Assert.Equal(new[] { 200, 200 }, new[] { png.width, png.height });

        // after a reload of `test`, the scene's own social manager is a destroyed duplicate: the photo goes through the survivor
        Load("test");
        // With true, the photo is posted as well, which raises the count to two.
        Object.FindObjectOfType<SFPhotoManager>().TakeInGamePhoto(true);
        Engine.Run(0.05f);
        Assert.Equal(2, SoomlaProfile.Posts.Count);
    }

    [Fact]
    public void RateButtonOpensTheRatingPage()
    {
        Load("test");
        Click("RateButton");
        // The rating button opens the market details page, which shows up in Output as an OpenURL
        // line.
        Assert.Contains(Output, l => l.StartsWith("OpenURL: market://details?id="));
    }
}
