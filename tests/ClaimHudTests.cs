/*
 * These tests check the hudclock claim display. Before start, a settings file that turns the
 * display on is written to the mod config folder, and the server stub mod is optionally loaded.
 * Then the player is moved in and out of a claim and the game is ticked, or the client is left to
 * ask without an answer.
 */
using System.IO;
using System.Linq;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests
{
    public class ClaimHudTests : GameTest
    {
        private void StartWithClaimDisplay(bool withServerMod)
        {
            Start("001_source", beforeStart: game =>
            {
                // Only this stub mod answers the client's claim requests, so the second test
                // leaves it out to reach the give-up path.
                if (withServerMod) game.LoadMod(Path.Combine(RepoRoot, "stubs", "HudClockServer"));
                Directory.CreateDirectory(Path.Combine(GamePaths.ModConfig, "hudclock"));
                File.WriteAllText(Path.Combine(GamePaths.ModConfig, "hudclock", "mod.settings.json"), "{ \"IsClaimDisplayEnabled\": true }");
            });
        }

        [Fact]
        public void ShowsWhoClaimedTheLandThePlayerStandsOn()
        {
            StartWithClaimDisplay(withServerMod: true);
            Game.AddClaim("Bob", new BlockPos(10, 0, 10), new BlockPos(20, 10, 20));
            Game.MovePlayer(15.5, 1, 15.5);
            // Five seconds of ticks let the HUD query the claim at the player's new spot and show
            // the owner.
            Game.Tick(5000);
            Assert.Equal(new[] { "Claimed by Bob" }, Game.Texts("ClaimedAreaHud"));

            Game.MovePlayer(30.5, 1, 30.5);
            Game.Tick(5000);
            // Once the player stands at (30.5, 1, 30.5), outside the 10 to 20 box, the HUD dialog
            // is gone entirely, not just emptied.
            Assert.Null(Game.Dialog("ClaimedAreaHud"));
        }

        [Fact]
        public void WithoutTheServerModItStopsAskingAfterSixTries()
        {
            StartWithClaimDisplay(withServerMod: false);
            // With no server mod, a minute of ticks must give exactly six connection warnings and
            // then the shutdown message, not an endless retry.
            Game.Tick(60000);

            Assert.Equal(6, Game.Log.Count(line => line.Contains("Warning") && line.Contains("Request channel not connected")));
            Assert.Contains(Game.Log, line => line.Contains("Shutted down after 6 tries"));
        }
    }
}
