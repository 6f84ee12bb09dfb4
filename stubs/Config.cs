// Stand-in for the game's modding API: translations and constants (Vintagestory.API.Config). Lang
// holds the game's own few entries and those of the lang files that the host loaded, keyed "domain:key".
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Vintagestory.API.Config
{
    public static class GlobalConstants
    {
        public const int GeneralChatGroup = 0;
    }

    public static class Lang
    {
        static readonly Dictionary<string, string> entries = new Dictionary<string, string>
        {
            ["game:langcode"] = "en", ["game:material-copper"] = "copper", ["game:material-bronze"] = "bronze",
            ["game:item-stick"] = "Stick", ["game:item-ingot-copper"] = "Copper ingot", ["game:block-torch-basic-lit-up"] = "Torch"
        };

        /// <summary>Loads one lang file; a key without a domain gets the file's domain.</summary>
        public static void Load(string domain, string jsonFile)
        {
            var file = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(jsonFile));
            lock (entries) foreach (var pair in file) entries[pair.Key.Contains(':') ? pair.Key : domain + ":" + pair.Key] = pair.Value;
        }

        public static string Get(string key, params object[] args) => GetL("en", key, args);

        public static string GetL(string langCode, string key, params object[] args)
        {
            string value;
            lock (entries) if (!entries.TryGetValue(key.Contains(':') ? key : "game:" + key, out value)) return key;
            try { return args.Length == 0 ? value : string.Format(value, args); }
            catch (FormatException) { return value; }
        }
    }
}
