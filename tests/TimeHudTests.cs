/*
 * Tests for the time HUD: season with temperature, the date, a player count in multiplayer, the
 * Ctrl+U toggle and a warning while the calendar is not loaded. StartInSummer sets the temperature
 * and the calendar, and optionally a settings file, before start. The last test checks how a
 * stored key binding with code 0 is replaced and saved.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Xunit;

namespace Tests
{
    public class TimeHudTests : GameTest
    {
        private static void WriteModFile(string name, string json)
        {
            Directory.CreateDirectory(Path.Combine(GamePaths.ModConfig, "hudclock"));
            File.WriteAllText(Path.Combine(GamePaths.ModConfig, "hudclock", name), json);
        }

        private void StartInSummer(bool singlePlayer = true, string settings = null)
        {
            Start("001_source", singlePlayer, game =>
            {
                game.Temperature = 20.5f;
                // The arguments are month 7, day 4 and hour 13.5, which the date line shows as "4.
                // July, Year 1, 13:".
                game.Calendar.Set(7, 4, 13.5);
                if (settings != null) WriteModFile("mod.settings.json", settings);
            });
        }

        [Fact]
        public void ShowsSeasonTemperatureAndDateAndTheHotkeyTogglesIt()
        {
            StartInSummer();
            Game.Tick(5000);

            var texts = Game.Texts("TimeDialog");
            Assert.Equal("Summer, 20.5 °C", texts[0]);
            Assert.Equal(Game.Calendar.PrettyDate(), texts[1]);
            Assert.StartsWith("4. July, Year 1, 13:", texts[1]);
            // In single player only the season and date lines exist; the player count appears as a
            // third line in multiplayer.
            Assert.Equal(2, texts.Count);
            var icon = Game.Dialog("TimeDialog").SingleComposer.Elements.OfType<GuiElementCustomDraw>().Single();
            Assert.Single(icon.Surface.Drawn);

            Assert.True(Game.PressKey(GlKeys.U, ctrl: true));
            Assert.Null(Game.Dialog("TimeDialog"));
            Game.PressKey(GlKeys.U, ctrl: true);
            Assert.NotNull(Game.Dialog("TimeDialog"));
        }

        [Fact]
        public void BeforeTheCalendarIsLoadedItWarnsInsteadOfFailing()
        {
            StartInSummer();
            Game.CalendarLoaded = false;
            Game.Tick(5000);

            Assert.Contains(Game.Log, line => line.Contains("Warning") && line.Contains("TickTack calendar is not loaded yet"));
        }

        [Fact]
        public void ShowsFahrenheitAndThePlayersOnlineInMultiplayer()
        {
            StartInSummer(singlePlayer: false, settings: "{ \"ShowTemperatureAsFahrenheit\": true }");
            Game.Join("Bob", "uid-bob");
            Game.Join("Carl", "uid-carl");
            Game.Tick(5000);

            var texts = Game.Texts("TimeDialog");
            // 20.5 °C gives 20.5 * 1.8 + 32 = 68.9 °F. The three players are the two who joined
            // plus the local one.
            Assert.Equal("Summer, 68.9 °F", texts[0]);
            Assert.Equal("Players online: 3", texts[2]);
        }

        [Fact]
        public void AKeyBindingWithKeyCodeZeroIsReplacedByCtrlU()
        {
            Start("001_source", beforeStart: _ => WriteModFile("hudclock.timedialog.json", "{ \"KeyCode\": 0 }"));
            string file = Path.Combine(GamePaths.ModConfig, "hudclock", "hudclock.timedialog.json");

            Assert.Equal("Ctrl + U", Game.Client.GetHotKeyByCode("TimeDialog").CurrentMapping.ToString());
            // The file is deleted first, so the file read afterwards is the one written on
            // leaving, holding U with Ctrl.
            File.Delete(file);
            Game.LeaveWorld();
            JObject saved = JObject.Parse(File.ReadAllText(file));
            Assert.Equal((int)GlKeys.U, (int)saved["KeyCode"]);
            Assert.True((bool)saved["UseCtrl"]);
            Game = null;
        }
    }
}
