/*
 * Tests for the temporal storm HUD under each ShowStormDialogState value, which is written to
 * mod.settings.json before start. Each test moves the storm relative to the calendar and ticks
 * 5000 so the HUD refreshes. It then reads the dialog's first text, or checks that the dialog is
 * absent.
 */
using System.IO;
using Vintagestory.API.Config;
using Xunit;

namespace Tests
{
    public class StormHudTests : GameTest
    {
        /// <summary>
        /// Game days that pass in 5 s of real time: 5 seconds times SpeedOfTime, divided by 86400
        /// seconds per day.
        /// </summary>
        private const double DaysPerTick = 5 * Vintagestory.Game.SpeedOfTime / 86400;

        private void StartWith(string stormDialogState)
        {
            Start("001_source", beforeStart: _ =>
            {
                Directory.CreateDirectory(Path.Combine(GamePaths.ModConfig, "hudclock"));
                File.WriteAllText(Path.Combine(GamePaths.ModConfig, "hudclock", "mod.settings.json"), "{ \"ShowStormDialogState\": " + stormDialogState + " }");
            });
        }

        /// <summary>The storm is this many days away when the HUD next looks (every 5 s).</summary>
        private void StormInDaysAtNextTick(double days, bool active = false) => Game.SetStorm(Game.Calendar.TotalDays + DaysPerTick + days, active);

        /// <summary>
        /// Yields null when the dialog's text list is empty.
        /// </summary>
        private string StormText => Game.Texts("StormDialog") is var texts && texts.Count > 0 ? texts[0] : null;

        [Fact]
        public void OnTriggerOnlyItOpensWhenAStormApproachesAndClosesWhenItIsFar()
        {
            StartWith("1");
            // 0.25 day is six hours, and 1/2880 day adds 30 game seconds, giving the expected
            // 06:00 countdown.
            StormInDaysAtNextTick(0.25 + 1 / 2880.0);
            Game.Tick(5000);
            Assert.Equal("Temporal storm approaching in 06:00", StormText);

            StormInDaysAtNextTick(3);
            Game.Tick(5000);
            Assert.Null(Game.Dialog("StormDialog"));
        }

        [Fact]
        public void OnAlwaysItShowsActiveFarAwayAndDeactivated()
        {
            StartWith("0");
            StormInDaysAtNextTick(-0.1, active: true);
            Game.Tick(5000);
            Assert.Equal("Temporal storm active", StormText);

            StormInDaysAtNextTick(3);
            Game.Tick(5000);
            Assert.Equal("Temporal storm far away", StormText);

            // Turning temporal storms off in the world config is enough to change the text at the
            // next refresh.
            Game.WorldConfig.SetString("temporalStorms", "off");
            Game.Tick(5000);
            Assert.Equal("Temporal storms deactivated", StormText);
        }

        [Fact]
        public void OnNeverNeitherAStormNorTheHotkeyOpensIt()
        {
            StartWith("2");
            StormInDaysAtNextTick(0.1);
            Game.Tick(5000);
            Assert.True(Game.PressKey(91, ctrl: true));
            Assert.Null(Game.Dialog("StormDialog"));
        }
    }
}
