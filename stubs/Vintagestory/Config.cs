// Stand-in for the game's Vintagestory.API.Config: translations, data paths and global constants.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Vintagestory.API.Config
{
    public static class Lang
    {
        private static readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        /// <summary>Loads assets/&lt;domain&gt;/lang/en.json of each asset folder (the game side calls this at start).</summary>
        public static void Load(IEnumerable<string> assetFolders)
        {
            entries.Clear();
            foreach (string folder in assetFolders)
            {
                foreach (string domainDir in Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0])
                {
                    string file = Path.Combine(domainDir, "lang", "en.json");
                    if (!File.Exists(file)) continue;
                    var texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file));
                    foreach (var pair in texts) entries[Path.GetFileName(domainDir) + ":" + pair.Key] = pair.Value;
                }
            }
        }

        public static string Get(string key, params object[] args)
        {
            string fullKey = key.Contains(':') ? key : "game:" + key;
            return entries.TryGetValue(fullKey, out string text) ? (args.Length == 0 ? text : string.Format(text, args)) : key;
        }
    }

    public static class GamePaths
    {
        /// <summary>
        /// This stub defaults to a VintagestoryData folder under the system temp folder, whereas
        /// the game defaults to the user's application data folder.
        /// </summary>
        public static string DataPath { get; set; } = Path.Combine(Path.GetTempPath(), "VintagestoryData");
        public static string ModConfig => Path.Combine(DataPath, "ModConfig");
    }

    public static class GlobalConstants
    {
        public static string[] IgnoredStackAttributes = { "temperature" };
    }
}
