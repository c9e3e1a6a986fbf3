// Stand-in for the game's Vintagestory.API.Datastructures: tree attributes and read-only JSON.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Vintagestory.API.Datastructures
{
    public interface ITreeAttribute
    {
        object this[string key] { get; set; }
        bool GetBool(string key, bool defaultValue = false);
        int GetInt(string key, int defaultValue = 0);
        float GetFloat(string key, float defaultValue = 0);
        double GetDouble(string key, double defaultValue = 0);
        string GetString(string key, string defaultValue = null);
        ITreeAttribute GetTreeAttribute(string key);
        void SetBool(string key, bool value);
        void SetInt(string key, int value);
        void SetFloat(string key, float value);
        void SetDouble(string key, double value);
        void SetString(string key, string value);
        ITreeAttribute Clone();
    }

    /// <summary>A plain key/value tree: values are primitives, strings or other trees.</summary>
    public class TreeAttribute : ITreeAttribute
    {
        /// <summary>
        /// Values are kept as plain objects, so the indexer returns an int or string as is. The
        /// game's TreeAttribute wraps each value in an attribute object, for example IntAttribute,
        /// and its indexer returns that wrapper.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get => values.TryGetValue(key, out var v) ? v : null;
            set { if (value == null) values.Remove(key); else values[key] = value; }
        }

        private T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        public bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public double GetDouble(string key, double defaultValue = 0) => Get(key, defaultValue);
        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);
        public ITreeAttribute GetTreeAttribute(string key) => Get<ITreeAttribute>(key, null);
        public void SetBool(string key, bool value) => values[key] = value;
        public void SetInt(string key, int value) => values[key] = value;
        public void SetFloat(string key, float value) => values[key] = value;
        public void SetDouble(string key, double value) => values[key] = value;
        public void SetString(string key, string value) => this[key] = value;

        public ITreeAttribute Clone()
        {
            var copy = new TreeAttribute();
            foreach (var pair in values) copy.values[pair.Key] = pair.Value is ITreeAttribute tree ? tree.Clone() : pair.Value;
            return copy;
        }

        public bool ValuesEqual(ITreeAttribute other, string[] ignoredKeys)
        {
            var keys = new HashSet<string>(values.Keys);
            if (other is TreeAttribute o) keys.UnionWith(o.values.Keys);
            foreach (var key in keys)
            {
                if (System.Array.IndexOf(ignoredKeys ?? new string[0], key) >= 0) continue;
                if (!Equals(this[key], other?[key])) return false;
            }
            return true;
        }
    }

    /// <summary>Read-only access to a JSON token, as blocktype attributes are read.</summary>
    public class JsonObject
    {
        public JToken Token { get; }
        public JsonObject(JToken token) { Token = token; }

        public JsonObject this[string key] => new JsonObject(Token is JObject obj ? obj[key] : null);
        public bool Exists => Token != null && Token.Type != JTokenType.Null;

        public int AsInt(int defaultValue = 0) => Exists && (Token.Type == JTokenType.Integer || Token.Type == JTokenType.Float) ? (int)Token : defaultValue;
        public float AsFloat(float defaultValue = 0) => Exists && (Token.Type == JTokenType.Integer || Token.Type == JTokenType.Float) ? (float)Token : defaultValue;
        public bool AsBool(bool defaultValue = false) => Exists && Token.Type == JTokenType.Boolean ? (bool)Token : defaultValue;
        public string AsString(string defaultValue = null) => Exists ? (string)Token : defaultValue;
        public T AsObject<T>(T defaultValue = default) => Exists ? Token.ToObject<T>() : defaultValue;
        public override string ToString() => Exists ? Token.ToString() : null;
    }
}
