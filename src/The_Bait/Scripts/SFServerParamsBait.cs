/*
 * Holds the game's server parameters: coin spawn timing, the magnet radius step, social post
 * settings, the leaderboard id and lose-screen tips, each with a built-in default.
 * LoadParamsFromConfig runs the base loading and then passes each field by ref to
 * SFServerParams.GetValue under its "Param" key.
 */
using Assets.Common.Source;
using Soomla;
using UnityEngine;
using System.Collections.Generic;

public class SFServerParamsBait : SFServerParams
{
	public float MinCoinSpawnTime = 9f;
	public float MaxCoinSpawnTime = 15f;
	public float CoinStripDivider = 15f;
	public float MagnetRadiusPerLevel = 0.8f;

	public string FacebookPostImageUrl = "https://cdn.example/post-image.png";
	public string FacebookPostLink = "https://social.example/game-page";
	public string LeaderBoardId = "LEADERBOARD_ID_PLACEHOLDER";

	/// <summary>
	/// scr_loseUI picks a tip from this array at random, so it must not be empty.
	/// </summary>
	public string[] Tips = new string[]	{
											"Visit the Shop to upgrade your turtle and survive longer!",
											"Want a fresh new look? Customize your turtle at the Shop!",
											"Not enough coins? Visit the Shop to earn FREE coins!",
											"Get the \"Pump Up\" upgrade at the Shop, to withstand more fish attacks!",
											"The longer you survive, the more coins appear!",
											"Avoid long pressing on swing buttons as it consumes all your stamina!",
											"Visit the Shop to dress up your turtle and share funny snapshots on FB!",
											"Join the leaderboards to beating your friends' scores!",
											"Avoid long pressing on swing buttons as it consumes all your stamina!",
											"Visit the Shop to dress up your turtle and share funny snapshots on FB!",
											"Join the leaderboards to beating your friends' scores!",
										};

	public override void LoadParamsFromConfig()
	{
		base.LoadParamsFromConfig ();

		SFServerParams.GetValue("ParamMinCoinSpawnTime", ref MinCoinSpawnTime);
		SFServerParams.GetValue("ParamMaxCoinSpawnTime", ref MaxCoinSpawnTime);
		SFServerParams.GetValue("ParamCoinStripDivider", ref CoinStripDivider);
		SFServerParams.GetValue("ParamFacebookPostImageUrl", ref FacebookPostImageUrl);
		SFServerParams.GetValue("ParamMagnetRadiusPerLevel", ref MagnetRadiusPerLevel);
		SFServerParams.GetValue("ParamLeaderBoardId", ref LeaderBoardId);
		SFServerParams.GetValue("ParamFacebookPostLink", ref FacebookPostLink);
		// -1 means no count was read; the tip list is replaced only when the count is positive.
		int numTips = -1;
		SFServerParams.GetValue("ParamNumTips", ref numTips);
		if (numTips > 0)
		{
			List<string> tips = new List<string>();
			// Reads ParamTip1 to ParamTipN and skips empty ones: a count of 3 with ParamTip2 empty
			// yields two tips. If every tip is empty, the default tips stay.
			for (int i = 0; i < numTips; ++i)
			{
				string tip = string.Empty;
				SFServerParams.GetValue("ParamTip" + (i + 1), ref tip);
				if (tip.Length > 0)
				{
					tips.Add(tip);
				}
			}
			if (tips.Count > 0)
			{
				Tips = tips.ToArray();
			}
		}
	}
}
