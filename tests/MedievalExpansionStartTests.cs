/*
 * Start-up tests for the medievalexpansion mod. The first starts the mod on an empty config
 * folder, then checks the loading line in the log, the defaults in config.json and the three water
 * wheel files. The second writes a config.json with a negative damage multiplier before start,
 * then checks that the value is set back to 1.0 and that a warning is logged.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Config;
using Xunit;

namespace Tests
{
    public class MedievalExpansionStartTests : GameTest
    {
        /// <summary>
        /// Reads and parses a file from the mod's folder under GamePaths.ModConfig. Each call reads
        /// the disk again, so it sees what the mod wrote during Start.
        /// </summary>
        private static JObject ConfigFile(string name) => JObject.Parse(File.ReadAllText(Path.Combine(GamePaths.ModConfig, "medievalexpansion", name)));

        [Fact]
        public void StartWritesTheDefaultConfigFiles()
        {
            Start("002_medievalexpansion");

            Assert.Contains(Game.Log, line => line.Contains("Medieval Expansion Mod v3.8.1 loading"));
            JObject config = ConfigFile("config.json");
            Assert.Equal(1.0, (double)config["WaterWheelDamageMultiplier"]);
            Assert.Equal(0.5, (double)config["RoomRefrigeMultiplier"]);
            Assert.Equal(8.0, (double)config["PileCoolingHoursPerLayer"]);
            // Each wheel type has its own waterwheelconfig.<type>.json file. The int tuple values
            // widen to double so they compare with the parsed numbers; for example, overshot
            // expects MaxStrength 85 and TorqueBonus 1.
            foreach (var (type, strength, torque) in new[] { ("undershot", 30, 0), ("overshot", 85, 1), ("breastshot", 45, 0) })
            {
                JObject power = ConfigFile("waterwheelconfig." + type + ".json");
                Assert.Equal(strength, (double)power["MaxStrength"]);
                Assert.Equal(torque, (double)power["TorqueBonus"]);
            }
        }

        [Fact]
        public void ANegativeDamageMultiplierIsRestoredWithAWarning()
        {
            Start("002_medievalexpansion", beforeStart: game =>
            {
                Directory.CreateDirectory(Path.Combine(GamePaths.ModConfig, "medievalexpansion"));
                File.WriteAllText(Path.Combine(GamePaths.ModConfig, "medievalexpansion", "config.json"), "{ \"WaterWheelDamageMultiplier\": -2 }");
            });

            Assert.Equal(1.0, (double)ConfigFile("config.json")["WaterWheelDamageMultiplier"]);
            Assert.Contains(Game.Log, line => line.Contains("Warning") && line.Contains("invalid value for WaterWheelDamageModifier"));
        }
    }
}
