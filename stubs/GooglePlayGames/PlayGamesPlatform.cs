// Plain stand-in for Google Play Games (PlayGamesPlatform, its local user, client configuration, OurUtils.Logger):
// sign-in answers at once (a test may make it fail); leaderboards keep the best score per board and print it.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Logger = GooglePlayGames.OurUtils.Logger;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool DebugLogEnabled;
        public static bool AuthenticationFails;
        private static PlayGamesPlatform _instance;
        private readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();
        private readonly Dictionary<string, long> _bestScores = new Dictionary<string, long>();
        private string _defaultLeaderboard;

        public static PlayGamesPlatform Instance
        {
            get { return _instance ?? (_instance = new PlayGamesPlatform()); }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            // The configuration is ignored here; the real platform builds its client from it.
            _instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser
        {
            get { return _localUser; }
        }

        public void SetDefaultLeaderboardForUI(string leaderboardId)
        {
            _defaultLeaderboard = leaderboardId;
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!_localUser.authenticated)
            {
                if (Logger.WarningLogEnabled)
                {
                    Debug.LogWarning("ReportScore can only be called after authentication.");
                }
                callback(false);
                return;
            }
            long best;
            if (!_bestScores.TryGetValue(board, out best) || score > best)
            {
                _bestScores[board] = score;
            }
            callback(true);
        }

        // the default leaderboard, or all of them when none is set
        public void ShowLeaderboardUI()
        {
            // Prints the best scores instead of opening the Google Play Games leaderboard screen.
            IEnumerable<string> boards = _defaultLeaderboard != null ? new[] { _defaultLeaderboard } : _bestScores.Keys;
            foreach (string board in boards)
            {
                long best;
                Engine.Print("Leaderboard " + board + ": " + (_bestScores.TryGetValue(board, out best) ? best.ToString() : "no score"));
            }
        }
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            // Answers at once from AuthenticationFails with no sign-in flow, unlike the real user,
            // whose callback follows the Google sign-in.
            authenticated = !PlayGamesPlatform.AuthenticationFails;
            if (Logger.DebugLogEnabled)
            {
                Debug.Log("Google Play Games authentication: " + authenticated);
            }
            callback(authenticated);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new PlayGamesClientConfiguration();
    }
}

namespace GooglePlayGames.OurUtils
{
    public static class Logger
    {
        public static bool DebugLogEnabled;
        public static bool WarningLogEnabled = true;
    }
}
