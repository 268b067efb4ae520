/*
 * Fills in the lose screen: it pauses time keeping, shows the title for the time survived,
 * compares against and stores the best time, and picks a random tip from the server parameters.
 */
using System;
using Soomla;
using UnityEngine;
using UnityEngine.UI;
using Assets.Common.Source;

public class scr_loseUI : MonoBehaviour
{
	public GameObject[] titles;
	
	public float[] title_times;

	public Text CurrentTimeText;
	public Text BestTimeText;
	public Text bestTimeTitle;
    public Text tipsText;

	public string[] tips;

    public void Start()
    {
        SFAnimatorNotifier notifier = GetComponentInParent<SFAnimatorNotifier>();
        if (notifier != null)
        {
            notifier.TriggeredAction1 = EnableSocialButtons;
        }
    }

	public void UpdateLoseScreen()
	{
		SFTimeKeeping.GetInstance().SetPaused(true);
		int sel = 0;
		// Picks the last title whose threshold is below the timer, so title_times needs at least
		// as many entries as titles. Times {0, 10, 30} with a timer of 15 select index 1.
		for (int i = 0; i < titles.Length; i++)
		{
			titles[i].SetActive(false);

			if (title_times[i] < @global.timer)
			{
				sel = i;
			}
		}
		titles[sel].SetActive(true);

		CurrentTimeText.text = "" + @global.timer;
        float bestTime = @global.GetBestTime();
        if (@global.timer > bestTime)
        {
            bestTimeTitle.text = "New Hiscore!";
            bestTime = @global.timer;
            @global.SetBestTime(bestTime);
        }
        else
        {
            bestTimeTitle.text = "Best Time:";
        }
		BestTimeText.text = "" + bestTime;

		tipsText.text = @global.GetServerParams().Tips[UnityEngine.Random.Range(0, @global.GetServerParams().Tips.Length)];
	}

	public void EnableSocialButtons()
	{
		SFScreenSelection ss = FindObjectOfType<SFScreenSelection>();
		if (ss == null)
		{
			return;
		}
		ss.EnableSocialButtons();
	}
}
