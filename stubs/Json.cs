// Stand-in for the maker's JSON helpers (CoreFramework.Json), over System.Text.Json: data parses
// to dictionaries, lists, doubles, strings and bools.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace CoreFramework.Json
{
    public interface ISerializable
    {
        object Serialize();
        void Deserialize(object data);
    }

    public static class JsonWrapper
    {
        public static object ParseJsonFromTextAsset(TextAsset asset) => ParseJson(asset.text);

        public static object ParseJson(string json)
        {
            using var document = JsonDocument.Parse(json);
            return Convert(document.RootElement);
        }

        private static object Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object: return element.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JsonValueKind.Array: return element.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.Number: return element.GetDouble();
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        /// <summary>With required set, data that is not an object throws instead of giving null.</summary>
        public static Dictionary<string, object> AsDictionary(object data, bool required = false)
        {
            if (data is Dictionary<string, object> dictionary || !required) return data as Dictionary<string, object>;
            throw new InvalidDataException("A JSON object was expected.");
        }

        public static object GetValue(Dictionary<string, object> container, string key) => container.TryGetValue(key, out var value) ? value : null;

        public static int AsInt(object data) => data == null ? 0 : System.Convert.ToInt32(data);

        public static float AsFloat(object data) => data == null ? 0 : System.Convert.ToSingle(data);

        public static bool AsBool(object data) => data is bool value && value;

        public static string AsString(object data) => data as string;

        public static List<T> AsList<T>(object data)
        {
            return ((data as List<object>) ?? new List<object>()).Select(item => (T)System.Convert.ChangeType(item, typeof(T))).ToList();
        }

        public static List<T> AsListOfSerializables<T>(object data) where T : ISerializable, new()
        {
            return ((data as List<object>) ?? new List<object>()).Select(item =>
            {
                var value = new T();
                value.Deserialize(item);
                return value;
            }).ToList();
        }

        /// <summary>A save file: the data read from it, or an empty object when there is none.</summary>
        public static Dictionary<string, object> ReadFile(string fileName)
        {
            string path = Path.Combine(Application.persistentDataPath, fileName);
            return File.Exists(path) ? AsDictionary(ParseJson(File.ReadAllText(path))) : new Dictionary<string, object>();
        }

        public static void WriteFile(string fileName, object data)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), JsonSerializer.Serialize(data));
        }
    }
}
