using System.Collections.Generic;
using System.IO;
using Vintagestory.API.Common;

namespace SharedLibrary
{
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

        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, bool useWorldIdSubSubfolder) where TConfig: new()
        {
            return api.LoadOrCreateModDataFile<TConfig>(filename, null, useWorldIdSubSubfolder);
        }

        /// <summary>
        /// Builds the path subFolder/worldSeed/filename, leaving out a null or empty subFolder. If
        /// reading throws or returns null, a new default TConfig is written to that path and
        /// returned, replacing any file that was there.
        /// </summary>
        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, string subFolder, bool useWorldIdSubSubfolder) where TConfig : new()
        {
            List<string> folderlist = new List<string>();
            if (!string.IsNullOrEmpty(subFolder))
            {
                folderlist.Add(subFolder);
            }

            if (useWorldIdSubSubfolder)
            {
                // The world seed names the per-world folder, so worlds with the same seed share
                // one folder.
                folderlist.Add(api?.World?.Seed.ToString());
            }

            folderlist.Add(filename);

            string fileAdress = Path.Combine(folderlist.ToArray());

            try
            {
                TConfig data = default(TConfig);
                data = api.LoadModConfig<TConfig>(fileAdress);
                if (data != null)
                {
                    return data;
                }
            }
            catch (System.Exception)
            {
                // Only the bare filename is logged, not the combined path. The method then goes on
                // to create a fresh object.
                api.World.Logger.Event("Failed loading file {0}. Will initialize new one", filename);
            }

            TConfig configObject = new TConfig();
            api.StoreModConfig(configObject, fileAdress);
            return configObject;
        }

        /// <summary>
        /// The world id is the seed as text. It is null when api or World is null.
        /// </summary>
        public static string GetWorldId(this ICoreAPI api)
        {
            return api?.World?.Seed.ToString();
        }

        /// <summary>
        /// Uses the same path layout as LoadOrCreateModDataFile so that saved data can be loaded
        /// again. Failures are logged, not thrown, so the caller cannot tell whether the save
        /// worked.
        /// </summary>
        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, string subFolder, bool useWorldIdSubSubfolder) where TData : new()
        {
            List<string> folderlist = new List<string>();
            if (!string.IsNullOrEmpty(subFolder))
            {
                folderlist.Add(subFolder);
            }

            if (useWorldIdSubSubfolder)
            {
                folderlist.Add(api?.GetWorldId());
            }

            folderlist.Add(filename);

            string fileAdress = Path.Combine(folderlist.ToArray());
            try
            {
                api.StoreModConfig(data, fileAdress);
            }
            catch (System.Exception exception)
            {
                api.World.Logger.LogRaw(EnumLogType.Error, string.Format("Failed save file ({0}), error {1}.", fileAdress, exception));
            }
        }

        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data) where TData : new()
        {
            api.SaveModDataFile<TData>(filename, data, null, false);
        }

        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, string subFolder) where TData : new()
        {
            api.SaveModDataFile<TData>(filename, data, subFolder, false);
        }

        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, bool useWorldIdSubSubfolder) where TData : new()
        {
            api.SaveModDataFile<TData>(filename, data, null, useWorldIdSubSubfolder);
        }

        public static void LogRaw(this ILogger logger, EnumLogType logType, string message)
        {
            // The message is passed as an argument, not as the format string, so braces in it are
            // not read as placeholders.
            logger.Log(logType, "{0}", message);
        }
    }
}
