/*
 * Filters and formats debug-build log output, and sets the Google Play Games logging switches.
 * Configure stores the switches in static fields. Each public Log, LogWarning or LogError call
 * checks the build type and its own switch, then reads the caller's file and method name from the
 * stack. It hands these to the private Log, which applies the filter list and writes one colored
 * rich-text line through Debug.Log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Common.Source;
using GooglePlayGames;
using GooglePlayGames.OurUtils;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Logger = GooglePlayGames.OurUtils.Logger;

namespace Assets.Common.Source
{
    static class SFDebug
    {
        /// <summary>
        /// Substrings matched case-insensitively against the message, file name and method name.
        /// Null means no filtering. Only Configure sets it.
        /// </summary>
        private static List<string> _debugFilters;
        /// <summary>
        /// When true, silences every level whatever the three per-level switches say.
        /// </summary>
        private static bool _turnOffEverything;

        private static bool _logMessages = true;
        private static bool _logWarnings = true;
        private static bool _logErrors = true;

        public static void Configure(
            bool turnOffEverything = false,
            bool googlePlayGamesDebugLogEnabled = false,
            bool googlePlayGamesWarningLogEnabled = true,
            bool googlePlayNativeDebug = false,
            bool faceBookLogging = false,
            bool logMessages = true,
            bool logWarnings = true,
            bool logErrors = true,
            string[] debugFilters = null
            )
        {
            PlayGamesPlatform.DebugLogEnabled = googlePlayNativeDebug;
            Logger.DebugLogEnabled = googlePlayGamesDebugLogEnabled;
            Logger.WarningLogEnabled = googlePlayGamesWarningLogEnabled;
            _turnOffEverything = turnOffEverything;

            _logMessages = logMessages;
            _logErrors = logErrors;
            _logWarnings = logWarnings;

            // A null filter array keeps the list an earlier call stored; it does not clear it.
            if (debugFilters != null)
            {
                _debugFilters = debugFilters.ToList();
            }
        }

        public static void LogWarning(string message)
        {
            // Release builds log nothing, whatever Configure set.
            if (!Debug.isDebugBuild)
                return;

            if (!_logWarnings || _turnOffEverything)
                return;

            // Frame 0 is this method and frame 1 its caller. Passing true requests file info, so
            // className actually holds the caller's source file path.
            var stackTrace = new StackTrace(true);
            var className = stackTrace.GetFrame(1).GetFileName();
            var methodName = stackTrace.GetFrame(1).GetMethod().Name;

            Log(message, SFLogTypes.WARNING, className, methodName);
        }

        public static void LogError(string message)
        {
            if (!Debug.isDebugBuild)
                return;

            if (!_logErrors || _turnOffEverything)
                return;

            var stackTrace = new StackTrace(true);
            var className = stackTrace.GetFrame(1).GetFileName();
            var methodName = stackTrace.GetFrame(1).GetMethod().Name;

            Log(message, SFLogTypes.ERROR, className, methodName);
        }

        public static void Log(string message)
        {
            if (!Debug.isDebugBuild)
                return;

            if (!_logMessages || _turnOffEverything)
                return;

            var stackTrace = new StackTrace(true);
            var className = stackTrace.GetFrame(1).GetFileName();
            var methodName = stackTrace.GetFrame(1).GetMethod().Name;

            Log(message, SFLogTypes.VERBOSE, className, methodName);
        }

        private static void Log(string message, SFLogTypes logType, string className, string methodName)
        {
            className = className ?? string.Empty;   // no file name when the build has no debug symbols
            var execute = true;

            // With filters set, a line is printed only when some filter occurs in the message,
            // file name or method name. An empty list therefore prints nothing.
            if (_debugFilters != null)
            {
                foreach (var item in _debugFilters)
                {
                    if (message.ToLower().Contains(item.ToLower()))
                    {
                        execute = false;
                        break;
                    }

                    if (className.ToLower().Contains(item.ToLower()))
                    {
                        execute = false;
                        break;
                    }

                    if (methodName.ToLower().Contains(item.ToLower()))
                    {
                        execute = false;
                        break;
                    }
                }

                if (execute)
                {
                    return;
                }
            }

            var created = new StringBuilder();

            // Rich-text color tags for the Unity console; INFO and VERBOSE both use green.
            switch (logType)
            {
                case SFLogTypes.ERROR:
                    created.Append("<color=red>");
                    break;
                case SFLogTypes.INFO:
                case SFLogTypes.VERBOSE:
                    created.Append("<color=green>");
                    break;
                case SFLogTypes.WARNING:
                    created.Append("<color=yellow>");
                    break;
            }

            // Keeps the text after the last backslash and drops ".cs", so a path ending in
            // "\Player.cs" becomes "Player". Paths that use forward slashes keep their
            // directories.
            className = className.Substring(className.LastIndexOf("\\", StringComparison.Ordinal) + 1).Replace(".cs",
                string.Empty);
            created.Append(" <b>[" + DateTime.Now + "] [" + logType + "]</b> " + className + " " + methodName +
                           "()");
            created.Append("</color>");
            created.Append("<b>  " + message + "</b>");
            created.Append("\n");

            // Every level, warnings and errors included, is written through Debug.Log. The level
            // appears only as the color and the [logType] tag.
            Debug.Log(created);
        }
    }
}
