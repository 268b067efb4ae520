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
    private static Dictionary<FieldInfo, object> _statics;
    protected readonly List<string> Output = new List<string>();
    protected readonly string DataPath;
    protected readonly CyvaFenServer Server;

    protected GameTest(bool server = true)
    {
        DataPath = Path.Combine(Path.GetTempPath(), "thebait-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        Engine.Reset();
        RestoreStatics();
        Engine.Output = Output.Add;
        UnityEngine.Random.InitState(1);
        if (server)
        {
            Server = new CyvaFenServer();
            Server.Start();
        }
        Scenes.Register(Server?.Url ?? "http://127.0.0.1:9/");
    }

    public void Dispose()
    {
        Engine.Reset();
        Server?.Stop();
        Engine.Output = Console.WriteLine;
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    // Static fields of the game and the stand-ins go back to their first values, as in a new process.
    private static void RestoreStatics()
    {
        var types = new[] { typeof(Engine).Assembly, typeof(SFShopManager).Assembly, typeof(Scenes).Assembly }
            .SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters);
        var fields = types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly);
        if (_statics == null)
        {
            _statics = new Dictionary<FieldInfo, object>();
            foreach (var f in fields) _statics[f] = Copy(f.GetValue(null));
        }
        foreach (var pair in _statics) pair.Key.SetValue(null, Copy(pair.Value));
    }

    private static object Copy(object v) =>
        v is ICollection c && v.GetType().IsGenericType && !(v is Array) ? Activator.CreateInstance(v.GetType(), c) : v;

    protected void Load(string scene)
    {
        Engine.LoadScene(scene);
        Engine.Frame();
    }

    protected static GameObject Find(string name) => Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true))
        .Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

    protected void Click(string name) => Assert.True(Engine.Click(name), "could not click " + name);

    protected static string Text(string name) => Find(name).GetComponent<UnityEngine.UI.Text>().text;
}
