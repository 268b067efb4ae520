// Stand-in for Unity's runtime services: Time, Input, Application, PlayerPrefs, Debug, Screen, SystemInfo,
// coroutine yield instructions, AsyncOperation, UnityEngine.Events and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static float _time, _unscaled, _delta, _unscaledDelta;
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static float time => _time;
        public static float deltaTime => Engine.InFixedUpdate ? fixedDeltaTime : _delta;
        public static float unscaledDeltaTime => _unscaledDelta;
        public static float unscaledTime => _unscaled;

        internal static void Advance(float dt)
        {
            _unscaledDelta = dt;
            _unscaled += dt;
            _delta = dt * timeScale;
            _time += _delta;
        }

        internal static void Reset()
        {
            _time = _unscaled = _delta = _unscaledDelta = 0;
            timeScale = 1;
        }
    }

    /// <summary>
    /// These members are numbered 0 to 14 in order, unlike Unity, where for example Backspace is 8
    /// and A is 97, so KeyCode values cast to int or stored as numbers differ.
    /// </summary>
    public enum KeyCode { None, Backspace, Tab, Return, Escape, Space, A, D, S, W, LeftArrow, RightArrow, UpArrow, DownArrow, Mouse0 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _before = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        public static Touch[] touches = new Touch[0];
        public static DeviceOrientation deviceOrientation = DeviceOrientation.LandscapeLeft;
        public static int touchCount => touches.Length;
        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        internal static void SetKey(KeyCode key, bool down) { if (down) _held.Add(key); else { _held.Remove(key); _before.Remove(key); } }

        internal static void BeginFrame()
        {
            _down.Clear();
            foreach (var k in _held) if (!_before.Contains(k)) _down.Add(k);
            _before.Clear();
            _before.UnionWith(_held);
        }

        internal static void Reset()
        {
            _held.Clear();
            _before.Clear();
            _down.Clear();
            touches = new Touch[0];
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// These are plain fields fixed at 1280 by 720 unless code assigns them; Unity's
        /// Screen.width and height are read-only and report the real window size.
        /// </summary>
        public static int width = 1280, height = 720;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        // The device's id: the machine's name and the data folder, so one install keeps one id.
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(
                System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + Application.persistentDataPath))).ToLowerInvariant();
    }

    public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer, WindowsEditor }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "TheBait");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        /// <summary>
        /// This stub always reports Android, even on a desktop host, so code that branches on the
        /// platform always takes its Android path.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static int loadedLevel => Engine.LoadedLevel;
        public static string loadedLevelName => Engine.SceneName(Engine.LoadedLevel);
        public static void LoadLevel(int index) => Engine.RequestLoad(index);
        public static void LoadLevel(string name) => Engine.RequestLoad(Index(name));
        public static AsyncOperation LoadLevelAsync(int index)
        {
            var op = new AsyncOperation { Level = index };
            Engine._loads.Add(op);
            return op;
        }
        public static AsyncOperation LoadLevelAsync(string name) => LoadLevelAsync(Index(name));
        private static int Index(string name)
        {
            int i = Engine.SceneIndex(name);
            if (i < 0) Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return i;
        }
        public static void Quit()
        {
            Engine.Print("Application.Quit()");
            Engine.QuitRequested = true;
        }
        /// <summary>
        /// Only prints the address; Unity opens it in the device's browser.
        /// </summary>
        public static void OpenURL(string url) => Engine.Print("OpenURL: " + url);
        public static void CaptureScreenshot(string fileName) => Screenshot.Pending.Add(fileName);
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> _prefs;
        private static string _file;

        private static Dictionary<string, JsonElement> Prefs
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (_prefs == null || file != _file)
                {
                    _file = file;
                    _prefs = File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                        : new Dictionary<string, JsonElement>();
                }
                return _prefs;
            }
        }

        private static void Set(string key, object value)
        {
            Prefs[key] = JsonSerializer.SerializeToElement(value);
            // Every Set and Delete writes the whole file at once; Unity keeps changes in memory
            // until Save or quit.
            Save();
        }
        public static void Save() => File.WriteAllText(_file ?? Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonSerializer.Serialize(Prefs));
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) =>
            Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) =>
            Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild = true;
        public static void Log(object message) => Engine.Print(message?.ToString());
        public static void LogWarning(object message) => Engine.Print("Warning: " + message);
        public static void LogError(object message) => Engine.Print("Error: " + message);
        public static void LogException(Exception e) =>
            Engine.Print(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        internal float Until;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal int Level;
        public bool allowSceneActivation = true;
        public float progress { get; internal set; }
        public bool isDone { get; private set; }
        internal void Complete()
        {
            progress = 1;
            isDone = true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> Listeners = new List<Delegate>();
    }

    /// <summary>
    /// Only AddListener and Invoke exist here; Unity's UnityEvent also has RemoveListener,
    /// RemoveAllListeners and listeners set in the inspector, none of which this stub has.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Listeners.Add(call);
        public void Invoke() { foreach (var d in Listeners.ToArray()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var d in Listeners.ToArray()) ((UnityAction<T0>)d)(arg0); }
    }
}
