// Replacement for Soomla's KeyValueStorage: string values kept in one JSON file in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Soomla
{
    public static class KeyValueStorage
    {
        private static string _file;
        private static Dictionary<string, string> _values;

        public static string GetValue(string key)
        {
            string value;
            return Values().TryGetValue(key, out value) ? value : null;
        }

        public static void SetValue(string key, string val)
        {
            Values()[key] = val;
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonSerializer.Serialize(_values));
        }

        // (re)reads the file whenever persistentDataPath points at another folder
        private static Dictionary<string, string> Values()
        {
            string file = Path.Combine(Application.persistentDataPath, "soomla_kvs.json");
            if (file != _file)
            {
                _file = file;
                _values = File.Exists(file)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                    : new Dictionary<string, string>();
            }
            return _values;
        }
    }
}
