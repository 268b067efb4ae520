/*
 * Records player actions as numbered PlayerPrefs entries and sends them in batches to the game
 * server. RecordAction appends an entry with the current play-time totals from SFTimeKeeping.
 * Update tries a push every ten seconds once server registration is complete. On success, the sent
 * entries are removed, and any recorded during the request are shifted to the front.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Common.Source;
using System.Linq;


/// <summary>
/// Purpose here is to record a stream of activity for users so we can analyze detailed 
/// behavior of the players.
/// </summary>
public class SFStatisticsManager : MonoBehaviour 
{
	/// <summary>
	/// Time.time of the last push attempt; it stays unchanged while registration is incomplete, so
	/// the check repeats every frame until then.
	/// </summary>
	private float _lastPushTime;
	/// <summary>
	/// True while a request is outstanding, so pushes never overlap; cleared on success or failure.
	/// </summary>
	private bool _pushing;
	/// <summary>
	/// How many entries the outstanding request covers, snapshotted when it was built.
	/// </summary>
	private int _pushedActions;
	
	private static SFStatisticsManager _instance = null;
	public static SFStatisticsManager GetInstance() {return _instance;}
	public static void Initialize()
	{
		// SFTimeKeeping must exist before RecordAction reads its totals. Each call here creates a
		// new GameObject and replaces the instance.
		SFTimeKeeping.Initialize();
		GameObject statisticsManager = new GameObject("StatisticsManager");
		_instance = statisticsManager.AddComponent<SFStatisticsManager>();
	}
	
	
	void Start () 
	{
             
		SFDebug.Log("long date string=" + DateTime.Now.ToLongDateString());
		SFDebug.Log("long time string=" + DateTime.Now.ToLongTimeString());
		SFDebug.Log("millis filetime=" + DateTime.Now.ToFileTime());
		SFDebug.Log("millis filetime UTC=" + DateTime.Now.ToFileTimeUtc());
		SFDebug.Log("Ticks=" + DateTime.Now.Ticks);
	}
	
	void Update()
	{
		// keep track of time
		if (Time.time - _lastPushTime > 10.0f)
		{
			if (SFCyvaFenServer.GetInstance().IsRegistrationCompleted())
			{
			    PushStatistics();
				_lastPushTime = Time.time;
			}
		}
	}
	
	public void RecordAction(string action, string actionDataString1, int actionDataInt1 = 0, float actionDataFloat1 = 0f)
	{
		// Entry n is stored under keys such as "ActionType"+n; NumActions reads as 0 when unset,
		// so the first entry is index 0.
		int numActions = PlayerPrefs.GetInt("NumActions");
		PlayerPrefs.SetString("ActionType" + numActions, action);
		
		PlayerPrefs.SetFloat("TotalTime" + numActions, SFTimeKeeping.GetInstance().TotalTime);
		PlayerPrefs.SetFloat("TotalTimePlaying" + numActions, SFTimeKeeping.GetInstance().TotalTimePlaying);
		
		PlayerPrefs.SetString("TimeStamp" + numActions, string.Empty + DateTime.Now.Ticks);
		
		PlayerPrefs.SetString("ActionDataString1" + numActions, actionDataString1);
		
		PlayerPrefs.SetInt("ActionDataInt1" + numActions, actionDataInt1);
		PlayerPrefs.SetFloat("ActionDataFloat1" + numActions, actionDataFloat1);
		
		numActions++;
		PlayerPrefs.SetInt("NumActions", numActions);
	}
	
	private void PushStatistics()
	{
		int numActions = PlayerPrefs.GetInt("NumActions");
		if (numActions == 0)
		{
			return;
		}
		
		if (_pushing)
		{
			return;
		}
		
		_pushing = true;
		// Entries recorded after this point have indices at or above this count and are kept for
		// the next push.
		_pushedActions = numActions;
		
		List<JSONObject> actions = new List<JSONObject>();
		for (int q=0; q < numActions; q++)
		{
			// make a json object for each action in storage
			JSONObject ja = new JSONObject();
			actions.Add(ja);
			ja.AddField("ActionType", PlayerPrefs.GetString("ActionType" + q));
			
			ja.AddField("TotalTime", PlayerPrefs.GetFloat("TotalTime" + q));
			ja.AddField("TotalTimePlaying", PlayerPrefs.GetFloat("TotalTimePlaying" + q));
			
			ja.AddField("TimeStamp", PlayerPrefs.GetString("TimeStamp" + q));
			
			ja.AddField("ActionDataString1", PlayerPrefs.GetString("ActionDataString1" + q));
			
			ja.AddField("ActionDataInt1", PlayerPrefs.GetInt("ActionDataInt1" + q));
			ja.AddField("ActionDataFloat1", PlayerPrefs.GetFloat("ActionDataFloat1" + q));
		}
		
		JSONObject jog = new JSONObject(actions.ToArray());
		SFCyvaFenServer.GetInstance().SendRequest("saveactions", jog, HandlePushResponse);
	}
	
	private void HandlePushResponse(bool success, JSONObject obj, byte[] data)
	{
		_pushing = false;
		if (!success)
		{
			// On failure nothing is deleted, so the same entries are resent on a later push.
			return;
		}
		OnPushCompleted();
	}
	
	private void OnPushCompleted()
	{
		int numActions = PlayerPrefs.GetInt("NumActions");
		// actions recorded while the push was under way were not sent: they move to the front
		for (int q=_pushedActions; q < numActions; q++)
		{
			// Example: 5 entries sent and 8 stored now, so entries 5, 6 and 7 are copied to 0, 1
			// and 2.
			int p = q - _pushedActions;
			PlayerPrefs.SetString("ActionType" + p, PlayerPrefs.GetString("ActionType" + q));
			PlayerPrefs.SetFloat("TotalTime" + p, PlayerPrefs.GetFloat("TotalTime" + q));
			PlayerPrefs.SetFloat("TotalTimePlaying" + p, PlayerPrefs.GetFloat("TotalTimePlaying" + q));
			PlayerPrefs.SetString("TimeStamp" + p, PlayerPrefs.GetString("TimeStamp" + q));
			PlayerPrefs.SetString("ActionDataString1" + p, PlayerPrefs.GetString("ActionDataString1" + q));
			PlayerPrefs.SetInt("ActionDataInt1" + p, PlayerPrefs.GetInt("ActionDataInt1" + q));
			PlayerPrefs.SetFloat("ActionDataFloat1" + p, PlayerPrefs.GetFloat("ActionDataFloat1" + q));
		}
		// Continuing the example, keys 3 through 7 are deleted, and NumActions becomes 3.
		for (int q=numActions - _pushedActions; q < numActions; q++)
		{
		    PlayerPrefs.DeleteKey("ActionType" + q);
			
			PlayerPrefs.DeleteKey("TotalTime" + q);
			PlayerPrefs.DeleteKey("TotalTimePlaying" + q);
		
			PlayerPrefs.DeleteKey("TimeStamp" + q);
			PlayerPrefs.DeleteKey("ActionDataString1" + q);
		
			PlayerPrefs.DeleteKey("ActionDataInt1" + q);
			PlayerPrefs.DeleteKey("ActionDataFloat1" + q);
		}
		PlayerPrefs.SetInt("NumActions", numActions - _pushedActions);
	}
}
