using System;
using System.Collections.Generic;
using System.IO;
using Vintagestory.API.Common;

namespace SharedLibrary
{
    /// <summary>
    /// Extension helpers that read and write mod data files through the mod config storage. Paths
    /// are relative to that storage.
    /// </summary>
    public static class ApiExtension
    {
        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename) where TConfig : new()
        {
            return api.LoadOrCreateModDataFile<TConfig>(filename, false);
        }

        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, string subFolder) where TConfig : new()
        {
            return api.LoadOrCreateModDataFile<TConfig>(filename, subFolder, false);
        }

        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, bool useWorldIdSubSubfolder) where TConfig : new()
        {
            return api.LoadOrCreateModDataFile<TConfig>(filename, null, useWorldIdSubSubfolder);
        }

        /// <summary>
        /// The path is built from the optional subfolder, then the optional world id, then the
        /// filename. For example, subfolder "a", world seed 42 and filename "b.json" give
        /// "a/42/b.json", using the platform separator.
        /// </summary>
        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, string subFolder, bool useWorldIdSubSubfolder) where TConfig : new()
        {
            List<string> allPathParts = new List<string>();
            if (!string.IsNullOrEmpty(subFolder))
            {
                allPathParts.Add(subFolder);
            }
            if (useWorldIdSubSubfolder)
            {
                allPathParts.Add(api.GetWorldId());
            }
            allPathParts.Add(filename);

            var path = Path.Combine(allPathParts.ToArray());

            try
            {
                TConfig config = api.LoadModConfig<TConfig>(path);
                // A null result is treated the same as a load failure, so defaults are created and
                // written.
                if (config != null)
                {
                    return config;
                }
            }
            catch (Exception)
            {
                // A file that fails to load is overwritten with defaults by the store below. The
                // log shows only the filename, not the full path.
                api.World.Logger.Event("Failed loading file {0}. Will initialize new one", filename);
            }

            // This store is outside the try, so a failed write reaches the caller, unlike in
            // SaveModDataFile.
            TConfig newConfig = new TConfig();
            api.StoreModConfig<TConfig>(newConfig, path);
            return newConfig;
        }

        public static string GetWorldId(this ICoreAPI api)
        {
            // The world seed, as text, names the per-world subfolder. It is null when api or World
            // is null.
            return api?.World?.Seed.ToString();
        }

        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, string subFolder, bool useWorldIdSubSubfolder) where TData : new()
        {
            List<string> allPathParts = new List<string>();
            if (!string.IsNullOrEmpty(subFolder))
            {
                allPathParts.Add(subFolder);
            }
            if (useWorldIdSubSubfolder)
            {
                allPathParts.Add(api.GetWorldId());
            }
            allPathParts.Add(filename);

            var path = Path.Combine(allPathParts.ToArray());
            
            // Save errors are logged and swallowed, and the caller is not told the write failed.
            try
            {
                api.StoreModConfig<TData>(data, path);
            }
            catch (Exception e)
            {
                api.World.Logger.LogRaw(EnumLogType.Error, $"Failed save file ({path}), error {e}.");
            }
        }

        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data) where TData : new()
        {
            api.SaveModDataFile(filename, data, null, false);
        }

        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, string subFolder) where TData : new()
        {
            api.SaveModDataFile(filename, data, subFolder, false);
        }

        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, bool useWorldIdSubSubfolder) where TData : new()
        {
            api.SaveModDataFile(filename, data, null, useWorldIdSubSubfolder);
        }

        /// <summary>
        /// The message is passed as a "{0}" argument, so braces inside it are not read as format
        /// placeholders.
        /// </summary>
        public static void LogRaw(this ILogger logger, EnumLogType logType, string message)
        {
            logger.Log(logType, "{0}", message);
        }
    }
}
