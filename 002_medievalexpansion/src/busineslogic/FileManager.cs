/*
 * Reads and writes the mod's JSON data files through a server API: one general config and one
 * power file per waterwheel type. CreateDefaultPowerData fills type files that still hold class
 * defaults, CreateDefaultGeneralConfig restores negative settings and saves only when something
 * changed, and the Load methods hand stored values to callers such as WaterwheelHelper. The
 * instance is a lazily created singleton that keeps the first API passed to Instance until Dispose
 * clears it, after which the next Instance call binds a new one.
 */
using gates.src;

using medievalexpansion.src.model;
using medievalexpansion.src.util;

using SharedLibrary;

using System;
using System.Collections.Generic;

using Vintagestory.API.Server;

namespace medievalexpansion.src.busineslogic
{
    internal class FileManager
    {
        public static string GENERAL_CONFIG = "config.json";
        public static string WATERWHEEL_TYPE_CONFIG_FILE_NAME = "waterwheelconfig.{0}.json";
        private ICoreServerAPI serverAPI;

        /// <summary>
        /// Lazy builds the single shared instance on first access; every static entry point reads
        /// it through instance.Value.
        /// </summary>
        private static Lazy<FileManager> instance = new Lazy<FileManager>(() => new FileManager());

        public static FileManager Instance(ICoreServerAPI serverAPI)
        {
            FileManager fileManager = instance.Value;
            // While an API is bound, a different one passed later is ignored, so the API must be
            // set before any file method runs.
            if(fileManager.serverAPI == null)
            {
                fileManager.serverAPI = serverAPI;
            }
            return fileManager;
        }

        public static void Dispose()
        {
            // Only the API reference is dropped; the instance itself stays for reuse.
            if(instance.Value.serverAPI != null)
            {
                instance.Value.serverAPI = null;
            }
        }
        public void CreateDefaultPowerData()
        {
            WaterwheelType[] types = (WaterwheelType[])Enum.GetValues(typeof(WaterwheelType));
            foreach (var type in types)
            {
                // The file name embeds the lowercase enum name, e.g. OVERSHOT gives
                // waterwheelconfig.overshot.json.
                string fileName = String.Format(WATERWHEEL_TYPE_CONFIG_FILE_NAME, type.ToString().ToLower());
                WaterwheelPowerData data = serverAPI.LoadOrCreateModDataFile<WaterwheelPowerData>(fileName, MedievalExpansionMod.MOD_ID);
                // WaterwheelPowerData starts MaxStrength at -1, so -1 here means no strength has
                // been stored yet; files with any other value, even zero, are left as they are.
                if (data.MaxStrength == -1) // create default files
                {
                    if (type == WaterwheelType.OVERSHOT)
                    {
                        data.MaxStrength = 85;
                        data.TorqueBonus = 1;
                    }
                    else if (type == WaterwheelType.BREASTSHOT)
                    {
                        data.MaxStrength = 45;
                        data.TorqueBonus = 0;
                    }
                    else if (type == WaterwheelType.UNDERSHOT)
                    {
                        data.MaxStrength = 30;
                        data.TorqueBonus = 0;
                    }
                    else
                    {
                        // Enum values beyond the three named types get zero strength and no torque
                        // bonus.
                        data.MaxStrength = 0;
                        data.TorqueBonus = 0;
                    }
                    serverAPI.SaveModDataFile<WaterwheelPowerData>(fileName, data, MedievalExpansionMod.MOD_ID);
                }
            }
        }

        internal void CreateDefaultGeneralConfig()
        {
            bool configChanged = false;
            GeneralConfigData general = LoadGeneralConfig();
            // Each negative value is logged and reset to the same default GeneralConfigData
            // initializes it with.
            if(general.WaterWheelDamageMultiplier < 0)
            {
                serverAPI.Logger.Warning("Medieval expansion mod detected invalid value for WaterWheelDamageModifier, auto restore valid value");
                general.WaterWheelDamageMultiplier = 1.0f;
                configChanged = true;
            }
            if (general.RoomRefrigeMultiplier < 0)
            {
                serverAPI.Logger.Warning("Medieval expansion mod detected invalid value for RoomRedrigeBonus, auto restore valid value");
                general.RoomRefrigeMultiplier = 0.5f;
                configChanged = true;
            }
            if (general.PileCoolingHoursPerLayer < 0)
            {
                serverAPI.Logger.Warning("Medieval expansion mod detected invalid value for PileCoolingHoursPerLayer, auto restore valid value");
                general.PileCoolingHoursPerLayer = 8;
                configChanged = true;
            }
            // Writing only on change leaves a valid config file untouched.
            if(configChanged)
            {
                serverAPI.SaveModDataFile<GeneralConfigData>(GENERAL_CONFIG, general, MedievalExpansionMod.MOD_ID);
            }
        }

        public GeneralConfigData LoadGeneralConfig()
        {
            return serverAPI.LoadOrCreateModDataFile<GeneralConfigData>(GENERAL_CONFIG, MedievalExpansionMod.MOD_ID);
        }

        internal Dictionary<WaterwheelType, WaterwheelPowerData> LoadWaterwheelsPowerData()
        {
            // Builds one entry per enum value, each loaded from its own type file, so callers can
            // look up any type.
            Dictionary<WaterwheelType, WaterwheelPowerData> dic = new Dictionary<WaterwheelType, WaterwheelPowerData>();
            WaterwheelType[] types = (WaterwheelType[])Enum.GetValues(typeof(WaterwheelType));
            foreach (var type in types)
            {
                dic.Add(type, serverAPI.LoadOrCreateModDataFile<WaterwheelPowerData>(String.Format(WATERWHEEL_TYPE_CONFIG_FILE_NAME, type.ToString().ToLower()), MedievalExpansionMod.MOD_ID));
            }
            return dic;
        }
    }
}
