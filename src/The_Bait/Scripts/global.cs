/*
 * Static state shared by the game scripts: run flags and counters, player values set from
 * upgrades, pause state, upgrade ids, and access to the best time and server parameters.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using Soomla;

public class @global : MonoBehaviour
{
	public static AudioMixer audioMixer;
	
	
	public static bool started = false;
	public static float timer = 0;
	public static int coins = 0;
	
	public static float cointime = 0;
	
	public static Animator playerhead;
	public static Transform fishparent;
	public static AudioSource music;
	
	public static Transform pref_shark;

	public static int lives = 3;
    public static int maxlives = 3;

    public static float stamina = 100;
	public static float player_power = 8;
	
	public static string UpgradeExtraFish = "extra_fish";
	public static string UpgradeStamina = "stamina";
	public static string UpgradeCoinMagnet = "coin_magnet";
	public static string UpgradeRepeller = "repeller";
	public static string UpgradeTough = "tough";
	public static string UpgradeSwing = "swing";
	public static string UpgradeGreedy = "greedy";

	public static bool gamePaused;
	/// <summary>
	/// The time scale saved when pausing and restored on resume.
	/// </summary>
	public static float gameTimeScale;

	private static SFServerParams _serverParams;

	public static float GetBestTime()
	{
		// The best time is stored as text under "BestTime"; a missing or empty value counts as 0.
		string bestTimeStr = KeyValueStorage.GetValue("BestTime");
		if (bestTimeStr != null && bestTimeStr.Length > 0)
		{
			return Convert.ToSingle(bestTimeStr);
		}
		return 0;
	}
	
	public static void SetBestTime(float time)
	{
		KeyValueStorage.SetValue("BestTime", "" + time);
	}

	public static SFServerParamsBait GetServerParams()
	{
		// Created on the first call and kept across scene loads, so every later call returns the
		// same SFServerParamsBait.
		if (_serverParams == null)
		{
	        var obj = new GameObject("ServerParams");
			_serverParams = obj.AddComponent<SFServerParamsBait>();
			DontDestroyOnLoad(obj);
		}
		return (SFServerParamsBait)_serverParams;
	}
}
