// Stand-in for the phone behind AndroidJavaClass and the game's Java plugin (com.cyvafen.utils): installed and opened
// apps; the host's `install`/`open` commands and tests drive it through Phone.
using System.Collections.Generic;
using UnityEngine;

public static class Phone
{
    internal static readonly HashSet<string> Installed = new HashSet<string>();
    internal static readonly HashSet<string> Watched = new HashSet<string>();
    internal static readonly List<string> Opened = new List<string>();

    public static void Install(string pkg)
    {
        Installed.Add(pkg);
        if (Watched.Contains(pkg))
        {
            Report(pkg + ";1");
        }
    }

    public static void Open(string pkg)
    {
        if (!Installed.Contains(pkg))
        {
            Engine.Print("phone: " + pkg + " is not installed");
            return;
        }
        if (Watched.Remove(pkg))
        {
            Opened.Add(pkg);
            Report(pkg + ";2");
        }
    }

    public static void Reset()
    {
        Installed.Clear();
        Watched.Clear();
        Opened.Clear();
    }

    // the plugin's UnitySendMessage to the object holding the offer manager
    private static void Report(string message)
    {
        // UnitySendMessage targets a GameObject by name. This stub instead sends to every distinct
        // object carrying a component whose type is named SFOfferManager.
        List<GameObject> receivers = new List<GameObject>();
        foreach (MonoBehaviour behaviour in Engine.FindAll<MonoBehaviour>())
        {
            if (behaviour.GetType().Name == "SFOfferManager" && !receivers.Contains(behaviour.gameObject))
            {
                receivers.Add(behaviour.gameObject);
            }
        }
        foreach (GameObject receiver in receivers)
        {
            receiver.SendMessage("OnOfferChangedState", message);
        }
    }
}

namespace com.cyvafen.utils
{
    internal static class SFInstallCheck
    {
        public static bool IsPackageInstalled(string pkg)
        {
            return Phone.Installed.Contains(pkg);
        }
    }

    internal static class SFCyvaFenActivity
    {
        public static void MonitorPackageStatic(string pkg)
        {
            Phone.Watched.Add(pkg);
        }

        // the packages kept under the key, space separated; clear empties the list once read
        public static string GetPackageListStatic(string key, bool clear)
        {
            if (key != "OpenedPackage")
            {
                return string.Empty;
            }
            string list = string.Join(" ", Phone.Opened);
            if (clear)
            {
                Phone.Opened.Clear();
            }
            return list;
        }
    }

    internal class SFUrlResolver
    {
        private static SFUrlResolver _instance;
        private string _url;

        public static SFUrlResolver GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SFUrlResolver();
            }
            return _instance;
        }

        public void ResolveURL(string url)
        {
            _url = url;
        }

        public string GetURL()
        {
            return _url;
        }

        public void CleanUp()
        {
            _url = null;
        }
    }
}
