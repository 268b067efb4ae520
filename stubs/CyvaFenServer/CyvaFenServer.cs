// Stand-in for the game's server (CyvaFen): an HttpListener on 127.0.0.1 answering the client's POSTed JSON actions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public class CyvaFenServer
{
    public JsonObject Data;
    public bool Refuse;
    public string Url { get; private set; }

    private readonly List<KeyValuePair<string, JsonObject>> _received = new List<KeyValuePair<string, JsonObject>>();
    private readonly Dictionary<string, List<JsonNode>> _actions = new Dictionary<string, List<JsonNode>>();
    private readonly Dictionary<string, int> _credits = new Dictionary<string, int>();
    private readonly Dictionary<string, string> _registered = new Dictionary<string, string>();
    private readonly HashSet<string> _clicks = new HashSet<string>();
    private HttpListener _listener;

    public CyvaFenServer(string dataFile = null)
    {
        dataFile = dataFile ?? Path.Combine(AppContext.BaseDirectory, "CyvaFenServer", "server-data.json");
        Data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
    }

    public string Start()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        _listener = new HttpListener();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
        return Url;
    }

    public void Stop()
    {
        _listener.Close();
    }

    public bool IsRegistered(string deviceId)
    {
        lock (this)
        {
            return _registered.ContainsKey(deviceId);
        }
    }

    public List<JsonNode> Actions(string deviceId)
    {
        lock (this)
        {
            return _actions.TryGetValue(deviceId, out List<JsonNode> list) ? new List<JsonNode>(list) : new List<JsonNode>();
        }
    }

    // Every request of that action, in order: {"DeviceId", "GameId", "Data"} as the client sent it.
    public List<JsonObject> Received(string action)
    {
        lock (this)
        {
            return _received.FindAll(r => r.Key == action).ConvertAll(r => r.Value);
        }
    }

    public void AddCredits(string deviceId, int credits)
    {
        lock (this)
        {
            _credits[deviceId] = Credits(deviceId) + credits;
        }
    }

    public int Credits(string deviceId)
    {
        lock (this)
        {
            return _credits.TryGetValue(deviceId, out int c) ? c : 0;
        }
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            JsonNode answer = null;
            int status = 503;
            if (!Refuse)
            {
                try
                {
                    JsonObject request = JsonNode.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()).AsObject();
                    lock (this)
                    {
                        answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), request);
                    }
                    status = answer == null ? 404 : 200;
                }
                catch (Exception)
                {
                    status = 400;
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(answer == null ? "{}" : answer.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    private JsonNode Answer(string action, JsonObject request)
    {
        _received.Add(new KeyValuePair<string, JsonObject>(action, request));
        string device = (string)request["DeviceId"];
        JsonNode data = request["Data"];
        switch (action)
        {
            case "getcountry":
                return new JsonObject { ["CountryCode"] = Data["Country"]?.DeepClone() };
            case "register":
                _registered[device] = (string)data?["Country"] ?? string.Empty;
                return new JsonObject { ["DeviceId"] = device, ["Registered"] = true };
            case "getproducts":
                return Data["Products"].DeepClone();
            case "getparams":
                return Data["Params"].DeepClone();
            case "saveactions":
                if (!_actions.ContainsKey(device))
                {
                    _actions[device] = new List<JsonNode>();
                }
                foreach (JsonNode a in data.AsArray())
                {
                    _actions[device].Add(a.DeepClone());
                }
                return new JsonObject { ["Saved"] = data.AsArray().Count };
            case "getoffers":
                return Data["Offers"].DeepClone();
            case "startprocess":
                _clicks.Add((string)data["ClickId"]);
                return new JsonObject { ["ClickId"] = data["ClickId"].DeepClone(), ["Started"] = true };
            case "clientpostback":
                return new JsonObject { ["ClickId"] = data["ClickId"].DeepClone(), ["Accepted"] = _clicks.Contains((string)data["ClickId"]) };
            case "getcredits":
                int credits = Credits(device);
                _credits.Remove(device);
                return new JsonObject { ["Credits"] = credits };
        }
        return null;
    }
}
