// Replacement for the JSONObject library (JSONObject.cs), over System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public delegate void FieldNotFound(string name);

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public double n;
    public bool b;

    public JSONObject()
    {
        type = Type.OBJECT;
    }

    public JSONObject(JSONObject[] objs)
    {
        type = Type.ARRAY;
        list.AddRange(objs);
    }

    public JSONObject(string json)
    {
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                Read(doc.RootElement);
            }
        }
        catch (JsonException)
        {
            type = Type.NULL;
        }
    }

    private JSONObject(JsonElement e)
    {
        Read(e);
    }

    private void Read(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    keys.Add(p.Name);
                    list.Add(new JSONObject(p.Value));
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                foreach (JsonElement item in e.EnumerateArray())
                {
                    list.Add(new JSONObject(item));
                }
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = e.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                n = e.GetDouble();
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = e.GetBoolean();
                break;
            default:
                type = Type.NULL;
                break;
        }
    }

    public int Count
    {
        get { return list.Count; }
    }

    public JSONObject this[int index]
    {
        get { return list[index]; }
    }

    public void AddField(string name, JSONObject obj)
    {
        type = Type.OBJECT;
        keys.Add(name);
        list.Add(obj ?? new JSONObject { type = Type.NULL });
    }

    public void AddField(string name, string val)
    {
        AddField(name, new JSONObject { type = val == null ? Type.NULL : Type.STRING, str = val });
    }

    public void AddField(string name, float val)
    {
        double d = double.Parse(val.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        AddField(name, new JSONObject { type = Type.NUMBER, n = d });
    }

    public void AddField(string name, int val)
    {
        AddField(name, new JSONObject { type = Type.NUMBER, n = val });
    }

    private JSONObject Field(string name, FieldNotFound fail)
    {
        int index = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        if (index < 0 && fail != null)
        {
            fail(name);
        }
        return index < 0 ? null : list[index];
    }

    public bool GetField(ref string field, string name, FieldNotFound fail = null)
    {
        JSONObject f = Field(name, fail);
        if (f == null)
        {
            return false;
        }
        field = f.type == Type.STRING ? f.str : f.ToString();
        return true;
    }

    public bool GetField(ref float field, string name, FieldNotFound fail = null)
    {
        JSONObject f = Field(name, fail);
        if (f == null || f.type != Type.NUMBER)
        {
            return false;
        }
        field = (float)f.n;
        return true;
    }

    public bool GetField(ref int field, string name, FieldNotFound fail = null)
    {
        JSONObject f = Field(name, fail);
        if (f == null || f.type != Type.NUMBER)
        {
            return false;
        }
        field = (int)f.n;
        return true;
    }

    public override string ToString()
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                Write(writer);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    private void Write(Utf8JsonWriter w)
    {
        switch (type)
        {
            case Type.OBJECT:
                w.WriteStartObject();
                for (int i = 0; i < list.Count; i++)
                {
                    w.WritePropertyName(keys[i]);
                    list[i].Write(w);
                }
                w.WriteEndObject();
                break;
            case Type.ARRAY:
                w.WriteStartArray();
                foreach (JSONObject item in list)
                {
                    item.Write(w);
                }
                w.WriteEndArray();
                break;
            case Type.STRING:
                w.WriteStringValue(str);
                break;
            case Type.NUMBER:
                if (n == System.Math.Floor(n) && System.Math.Abs(n) < 1e15)
                {
                    w.WriteNumberValue((long)n);
                }
                else
                {
                    w.WriteNumberValue(n);
                }
                break;
            case Type.BOOL:
                w.WriteBooleanValue(b);
                break;
            default:
                w.WriteNullValue();
                break;
        }
    }
}
