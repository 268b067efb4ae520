/*
 * Captures screenshots and shares them on Facebook through SFSocialManager. TakeUpgradesPhoto
 * waits for the end of the frame. It then crops the screen area covered by the Container rect, as
 * seen by UpgradesCamera, saves it as a PNG under persistentDataPath and posts it. TakeInGamePhoto
 * saves a full-screen capture and, when asked, waits for the file to exist before loading and
 * posting it. The crop size kept in _width and _height is reused to name later files.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using Soomla.Profile;
using Soomla.Store;

public class SFPhotoManager : MonoBehaviour 
{
	public Camera UpgradesCamera;
	public Transform Container;
	public Camera GameCamera;
	public SFSocialManager SocialManager;

	private RectTransform _rectT;
	private float _width;
	private float _height;
	private Vector3 _screenPos;

	void Start () 
	{
		// Start must run before TakeUpgradesPhoto, because the capture coroutine reads _rectT.
		_rectT = Container.gameObject.GetComponent<RectTransform>();
	}

	void LateUpdate () 
	{
	}

	public void TakeUpgradesPhoto()
	{
		StartCoroutine(TakeScreenShot());
	}

	public void TakeInGamePhoto(bool postInFacebook)
	{
		string imageFullPath = string.Empty;
		string fileName = CreateFileName();
		imageFullPath = Application.persistentDataPath + "/" + fileName;

		// Removes an earlier file with the same name so that the wait in PostInGamePhoto cannot
		// pick up a stale image. Names repeat when two captures share a size and fall within the
		// same second.
		File.Delete(imageFullPath);
		Application.CaptureScreenshot(fileName);
		
		if (!postInFacebook)
		{
			return;
		}
		StartCoroutine(PostInGamePhoto(imageFullPath));
	}

	private IEnumerator PostInGamePhoto(string imageFullPath)
	{
		// the screenshot is only written at the end of the frame
		while (!File.Exists(imageFullPath))
		{
			yield return null;
		}

		byte[] bytes = File.ReadAllBytes(imageFullPath);
		// The 0 by 0 size is a placeholder; LoadImage resizes the texture to the decoded image.
		Texture2D texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
		texture.LoadImage(bytes);
		if (!SocialManager) SocialManager = FindObjectOfType<SFSocialManager>();
		SocialManager.PostImage(Provider.FACEBOOK, "My current cool look", imageFullPath, texture, string.Empty, null);
	}

	private IEnumerator TakeScreenShot()
	{
		// ReadPixels reads the current frame buffer, so it has to wait until this frame has
		// finished rendering.
		yield return new WaitForEndOfFrame();

		Vector3[] corners = new Vector3[4];
		_rectT.GetWorldCorners(corners);
		Vector3[] screenCorners = new Vector3[4];
		for (int i = 0; i < 4; i++)
		{
			screenCorners[i] = UpgradesCamera.WorldToScreenPoint(corners[i]);
		}

		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
		// are opposite. Example: screen corners (100, 50) and (400, 250) give a 300 by 200 crop
		// starting at (100, 50).
		_height = Math.Abs(screenCorners[0].y - screenCorners[2].y);
		_width = Math.Abs(screenCorners[0].x - screenCorners[2].x);
		_screenPos = screenCorners[0];

		Texture2D destinationTexture = new Texture2D((int)_width, (int)_height, TextureFormat.RGB24, false);
		destinationTexture.filterMode = FilterMode.Trilinear;
		destinationTexture.wrapMode = TextureWrapMode.Clamp;

		// read screen contents into the texture
		destinationTexture.ReadPixels(new Rect(_screenPos.x, _screenPos.y, _width, _height), 0, 0);
		destinationTexture.Apply();

		// encode texture into PNG //(for local save)
		byte[] bytes = destinationTexture.EncodeToPNG();

		// Upload screenshot to facebook
		string dataPath = string.Empty;
		string fileName = CreateFileName();
		dataPath = Application.persistentDataPath + "/" + fileName;
		File.WriteAllBytes(dataPath, bytes);

		if (!SocialManager) SocialManager = FindObjectOfType<SFSocialManager>();
		// The handler is set before posting, so a failed Facebook login during the post shows a
		// message box.
		SocialManager.FacebookLoggedInHandler = OnFacebookLoggedIn;
		SocialManager.PostImage(Provider.FACEBOOK, "My current cool look", dataPath, destinationTexture, string.Empty, null);
		Destroy(destinationTexture);
	}

	private void OnFacebookLoggedIn(bool success)
	{
		if (!success)
		{
			SFScreenSelection screenSelection = FindObjectOfType<SFScreenSelection>();
			if (screenSelection != null)
			{
				screenSelection.ShowGenericMessageBox("Facebook login failed. Please check your connection and try again.");
			}
		}
	}
	private string CreateFileName()
	{
		// Uses the size of the last upgrades crop, which is 0x0 before any crop. Example: a 300 by
		// 200 crop gives screen_300x200_ followed by the local time to the second.
		return string.Format("screen_{0}x{1}_{2}.png", (int)_width, (int)_height, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
	}
}
