/*
 * Tests for moving blocks from the gates domain to the medievalexpansion domain. The first loads a
 * gates mod from tests/data and places old portcullis blocks. It checks that the later replacement
 * turns the intact one into medievalexpansion blocks, while a spot already changed to soil is left
 * alone. The second calls Patcher.WritePatch300 and reads the remap commands it writes.
 */
using System.IO;
using System.Linq;
using System.Threading;
using medievalexpansion.src.util;
using Vintagestory;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests
{
    public class RepairerTests : GameTest
    {
        private static readonly BlockPos Old = new BlockPos(2, 1, 2), Replaced = new BlockPos(2, 1, 8);

        [Fact]
        public void OldGatesBlocksAreReplacedOnceUnlessTheyChangedMeanwhile()
        {
            Start("002_medievalexpansion", beforeStart: game =>
                game.AddMod(new ModInfo { ModID = "gates", Name = "old gates save" }, Path.Combine(RepoRoot, "tests", "data")));
            Game.SetBlock("gates:portcullis3x3-model-closed-north", Old);
            Game.SetBlock("gates:portcullis3x3-model-closed-north", Replaced);
            // Replaced gets the old block, which is then broken and replaced with soil, so it
            // stands for a block that changed before the repair ran.
            Game.Break(Replaced);
            Game.SetBlock("game:soil", Replaced);
            var portcullis = (from row in Enumerable.Range(0, 3) from field in Enumerable.Range(0, 3) select Old.UpCopy(row).EastCopy(field)).ToList();
            Assert.All(portcullis, p => Assert.Equal("gates", Game.BlockAt(p).Code.Domain));

            // A real 6 s wait on its own leaves the old block in place; the swap shows up only
            // after the next tick.
            Thread.Sleep(6000);
            Assert.Equal("gates", Game.BlockAt(Old).Code.Domain);
            Game.Tick(50);

            Assert.Equal("medievalexpansion:portcullis3x3-model-closed-north", Game.BlockAt(Old).Code.ToString());
            Assert.All(portcullis.Skip(1), p => Assert.Equal("medievalexpansion:portcullis3x3-spacer-closed-north", Game.BlockAt(p).Code.ToString()));
            Assert.Equal("game:soil", Game.BlockAt(Replaced).Code.ToString());
            // Exactly one repair line is logged, for the intact old portcullis only.
            Assert.Single(Game.Log, line => line.Contains("## Reparing block: gates:portcullis3x3-model-closed-north"));
        }

        [Fact]
        public void WritePatch300WritesTheRemapCommands()
        {
            Start("002_medievalexpansion");
            new Patcher(Game.Server).WritePatch300();

            string[] lines = File.ReadAllLines(Path.Combine(GamePaths.DataPath, "ModData", Game.Seed.ToString(), "p300.json"));
            Assert.Equal("\"/bir remapq medievalexpansion:drawbridge3x4-model-oak-opened-south gates:drawbridge3x4-model-oak-opened-south force\",", lines[0]);
            // The file sits under DataPath/ModData/<seed>, and each line is a quoted command
            // followed by a comma. This mapping also renames the opened state to open.
            Assert.Contains("\"/bir remapq medievalexpansion:portcullis5x5-model-opened-west gates:portcullis5x5-model-open-west force\",", lines);
        }
    }
}
