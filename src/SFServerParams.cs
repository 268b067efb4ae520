// Parameters that the game server gives, stored in KeyValueStorage.
using System.Globalization;
using Soomla;
using UnityEngine;

public class SFServerParams : MonoBehaviour
{
    /// <summary>
    /// Loading here uses values stored on an earlier run, so they apply before the server answers.
    /// </summary>
    protected virtual void Awake()
    {
        LoadParamsFromConfig();
    }

    protected virtual void Start()
    {
        // If registration is already done, this handler is called at once.
        SFCyvaFenServer.GetInstance().AddRegistrationCompletedHandler(OnRegistrationCompleted);
    }

    public virtual void LoadParamsFromConfig()
    {
    }

    private void OnRegistrationCompleted(bool success)
    {
        // A failed registration is ignored here. Because the handler stays queued, a later success
        // still fetches the parameters.
        if (success)
        {
            SFCyvaFenServer.GetInstance().SendRequest("getparams", null, HandleParamsResponse);
        }
    }

    private void HandleParamsResponse(bool success, JSONObject json, byte[] data)
    {
        if (!success)
        {
            return;
        }
        for (int i = 0; i < json.keys.Count; i++)
        {
            JSONObject field = json[i];
            // Strings are stored raw and other values as JSON text; for example, the number 2.5 is
            // stored as "2.5". The reload below then applies them.
            KeyValueStorage.SetValue(json.keys[i], field.type == JSONObject.Type.STRING ? field.str : field.ToString());
        }
        LoadParamsFromConfig();
    }

    public static void GetValue(string key, ref string value)
    {
        // A missing key leaves value unchanged, as do the numeric overloads when the stored text
        // does not parse, so callers pass their default in.
        string stored = KeyValueStorage.GetValue(key);
        if (stored != null)
        {
            value = stored;
        }
    }

    public static void GetValue(string key, ref float value)
    {
        float parsed;
        if (float.TryParse(KeyValueStorage.GetValue(key), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
        {
            value = parsed;
        }
    }

    public static void GetValue(string key, ref int value)
    {
        int parsed;
        if (int.TryParse(KeyValueStorage.GetValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
        {
            value = parsed;
        }
    }
}
