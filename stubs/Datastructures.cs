// Stand-in for the game's modding API: attribute trees and read-only JSON values
// (Vintagestory.API.Datastructures). Only what the parts, the example host and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Vintagestory.API.Datastructures
{
    /// <summary>
    /// Only int, long, float and string accessors exist here; the game's ITreeAttribute also has
    /// bools, doubles, nested trees and more.
    /// </summary>
    public interface ITreeAttribute
    {
        bool HasAttribute(string key);
        void RemoveAttribute(string key);
        int GetInt(string key, int defaultValue = 0);
        void SetInt(string key, int value);
        long GetLong(string key, long defaultValue = 0);
        void SetLong(string key, long value);
        float GetFloat(string key, float defaultValue = 0);
        void SetFloat(string key, float value);
        string GetString(string key, string defaultValue = null);
        void SetString(string key, string value);
        ITreeAttribute Clone();
    }

    /// <summary>Named values, kept in key order; its text form is JSON.</summary>
    public class TreeAttribute : ITreeAttribute
    {
        protected readonly SortedDictionary<string, object> values = new SortedDictionary<string, object>(StringComparer.Ordinal);

        public TreeAttribute() { }
        public TreeAttribute(JObject json)
        {
            foreach (var pair in json)
            {
                values[pair.Key] = pair.Value switch
                {
                    JObject tree => new TreeAttribute(tree),
                    JValue { Type: JTokenType.Integer } number => (object)(long)number,
                    JValue { Type: JTokenType.Float } number => (float)number,
                    JValue value => value.Value,
                    var other => other.ToString()
                };
            }
        }

        T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var value) && value != null ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;
        protected virtual void Set(string key, object value) => values[key] = value;

        public bool HasAttribute(string key) => values.ContainsKey(key);
        public virtual void RemoveAttribute(string key) => values.Remove(key);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public void SetInt(string key, int value) => Set(key, value);
        public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
        public void SetLong(string key, long value) => Set(key, value);
        public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public void SetFloat(string key, float value) => Set(key, value);
        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);
        public void SetString(string key, string value) => Set(key, value);

        public ITreeAttribute Clone() => new TreeAttribute(JObject.Parse(ToString()));
        public override string ToString() => JsonConvert.SerializeObject(values);
    }

    /// <summary>A read-only view of a JSON value; a missing key reads as a value that doesn't exist.</summary>
    public class JsonObject
    {
        public readonly JToken Token;
        public JsonObject(JToken token) { Token = token; }

        public JsonObject this[string key] => new JsonObject((Token as JObject)?[key]);
        public bool Exists => Token != null && Token.Type != JTokenType.Null;
        public int AsInt(int defaultValue = 0) => Exists ? (int)Token : defaultValue;
        public float AsFloat(float defaultValue = 0) => Exists ? (float)Token : defaultValue;
        public string AsString(string defaultValue = null) => Exists ? (string)Token : defaultValue;
        public T[] AsArray<T>(T[] defaultValue = null) => Exists ? Token.ToObject<T[]>() : defaultValue;
    }
}
