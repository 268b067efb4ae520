// Helpers for the tests: each test gets its own data folder, a fresh engine with the host's scenes,
// the game's static state as it was at start, and the server stand-in on 127.0.0.1.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Taken once, at the first start in the run, and used by every later test as the values a new
    /// process would have.
    /// </summary>
    private static Dictionary<FieldInfo, object> _statics;
    protected readonly List<string> Output = new List<string>();
    protected readonly string DataPath;
    protected readonly CyvaFenServer Server;

    protected GameTest(bool server = true)
    {
        DataPath = Path.Combine(Path.GetTempPath(), "thebait-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        // Application.persistentDataPath reads this variable, so PlayerPrefs and the device id
        // land in this test's own folder.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        if (server)
        {
            Server = new CyvaFenServer();
            Server.Start();
        }
        NewStart();
    }

    // A new start of the game, as a new process: same data folder and server, a fresh engine and statics.
    protected void NewStart()
    {
        Engine.Reset();
        RestoreStatics();
        Engine.Output = Output.Add;
        // A fixed seed gives every start the same random sequence, so spawns repeat from run to
        // run.
        UnityEngine.Random.InitState(1);
        Scenes.ServerUrl = Server?.Url ?? "http://127.0.0.1:9/";
        Scenes.Register();
    }

    public void Dispose()
    {
        Engine.Reset();
        Server?.Stop();
        Engine.Output = Console.WriteLine;
        // A folder that cannot be deleted is left behind rather than failing the test.
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    // Static fields of the game and the stand-ins go back to their first values, as in a new process.
    private static void RestoreStatics()
    {
        if (_statics == null)
        {
            _statics = new Dictionary<FieldInfo, object>();
            var types = new[] { typeof(Engine).Assembly, typeof(SFShopManager).Assembly, typeof(Scenes).Assembly }
                .SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters);
            foreach (var f in types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                if (!f.IsLiteral) _statics[f] = Copy(f.GetValue(null), null);
        }
        foreach (var pair in _statics)
            if (pair.Key.IsInitOnly) Copy(pair.Value, pair.Key.GetValue(null));
            else pair.Key.SetValue(null, Copy(pair.Value, null));
    }

    // A copy of a collection (into `into` when given), else the value itself.
    private static object Copy(object v, object into)
    {
        // Arrays, strings and non-generic collections are not copied, so they are shared with the
        // kept value.
        if (!(v is IEnumerable e) || v is string || !v.GetType().IsGenericType) return v;
        var copy = into ?? Activator.CreateInstance(v.GetType());
        copy.GetType().GetMethod("Clear").Invoke(copy, null);
        if (copy is IDictionary d)
            foreach (DictionaryEntry x in (IDictionary)v) d[x.Key] = x.Value;
        else
            foreach (var x in e) copy.GetType().GetMethod("Add").Invoke(copy, new[] { x });
        return copy;
    }

    protected void Load(string scene)
    {
        Engine.LoadScene(scene);
        // One frame lets the new scene's objects start before the test looks at them.
        Engine.Frame();
    }

    protected static GameObject Find(string name) => Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true))
        .Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

    protected void Click(string name) => Assert.True(Engine.Click(name), "could not click " + name);

    protected static string Text(string name) => Find(name).GetComponent<UnityEngine.UI.Text>().text;
}
