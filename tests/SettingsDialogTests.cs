/*
 * Tests for the HUD clock settings dialog and its mod.settings.json file. The first opens the
 * dialog with Shift+O and changes two settings. It checks that they apply only once the dialog
 * closes, that they are written when the world is left and that a restart reads them back. The
 * second supplies an unparsable file and checks that the defaults are used and saved.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Xunit;

namespace Tests
{
    public class SettingsDialogTests : GameTest
    {
        private const string Dialog = "modSettingsDialog";
        private static string SettingsFile => Path.Combine(GamePaths.ModConfig, "hudclock", "mod.settings.json");

        [Fact]
        public void ChangesApplyWhenTheDialogClosesAndAreSavedOnLeaving()
        {
            Start("001_source");
            Game.Tick(5000);
            Assert.True(Game.PressKey(GlKeys.O, shift: true));
            Assert.Contains("HUD Clock settings", Game.Texts(Dialog));
            Assert.False(((GuiElementSwitch)Game.Element(Dialog, "ToggleFahrenheit")).On);
            Assert.Equal("When a storm is near", Game.Element(Dialog, "ToggleStormDialogState").Text);

            Game.FlipSwitch(Dialog, "ToggleFahrenheit");
            Game.PickDropDown(Dialog, "ToggleStormDialogState", "NEVER");
            // While the dialog is still open, the time HUD keeps Celsius. After closing, 20.0 °C
            // shows as 20.0 * 9 / 5 + 32 = 68.0 °F.
            Assert.EndsWith("20.0 °C", Game.Texts("TimeDialog")[0]);
            Game.CloseByTitleBar(Dialog);

            Assert.Null(Game.Dialog(Dialog));
            Assert.EndsWith("68.0 °F", Game.Texts("TimeDialog")[0]);
            Game.PressKey(91, ctrl: true);
            Assert.Null(Game.Dialog("StormDialog"));

            // Read before leaving so that the second Start uses the same data directory and finds
            // the saved file.
            string dataPath = GamePaths.DataPath;
            Game.LeaveWorld();
            JObject saved = JObject.Parse(File.ReadAllText(SettingsFile));
            Assert.True((bool)saved["ShowTemperatureAsFahrenheit"]);
            // NEVER is stored as 2. The storm HUD tests use 0, 1 and 2 for always, on trigger and
            // never.
            Assert.Equal(2, (int)saved["ShowStormDialogState"]);

            Start("001_source", dataPath: dataPath);
            Game.Tick(5000);
            Assert.EndsWith("°F", Game.Texts("TimeDialog")[0]);
        }

        [Fact]
        public void AnUnreadableSettingsFileGivesTheDefaults()
        {
            Start("001_source", beforeStart: _ =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllText(SettingsFile, "{ not json");
            });

            Assert.Contains(Game.Log, line => line.Contains("Failed loading file mod.settings.json"));
            JObject saved = JObject.Parse(File.ReadAllText(SettingsFile));
            Assert.False((bool)saved["ShowTemperatureAsFahrenheit"]);
            Assert.Equal(1, (int)saved["ShowStormDialogState"]);
        }
    }
}
