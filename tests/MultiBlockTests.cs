/*
 * Tests for multi-block gates, which are a model block plus spacer blocks laid out from a fixed
 * origin. PlaceFacingNorth starts the mod and places the held item from the north side. Upright
 * lists the footprint positions, and the assertions read them back through CodesAt. The portcullis
 * test covers refused placements, toggling from spacers, client sync and removal of the whole
 * gate. The drawbridge test checks that both its upright and flat spacer sets switch state.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests
{
    public class MultiBlockTests : GameTest
    {
        private static readonly BlockPos Origin = new BlockPos(2, 1, 5);

        private IEnumerable<string> CodesAt(IEnumerable<BlockPos> positions) => positions.Select(p => Game.BlockAt(p).Code.ToString());

        /// <summary>
        /// Positions come in row-major order from Origin, going up by row and east by field. For 3
        /// by 3, index 0 is Origin, 4 is one up and one east, 5 is one up and two east, and 8 is
        /// two up and two east.
        /// </summary>
        private static IEnumerable<BlockPos> Upright(int fields, int rows)
            => from row in Enumerable.Range(0, rows) from field in Enumerable.Range(0, fields) select Origin.UpCopy(row).EastCopy(field);

        private void PlaceFacingNorth(string code)
        {
            Start("002_medievalexpansion");
            Ground();
            // Stands the player 2.5 blocks north of Origin. Placing on the up face of the block
            // below puts the model at Origin.
            Game.MovePlayer(Origin.X + 0.5, 1, Origin.Z - 2.5);
            Game.Hold(code);
            Assert.True(Game.PlaceHeld(Origin.DownCopy(), BlockFacing.UP));
        }

        [Fact]
        public void APortcullisOpensClosesAndIsRemovedWhole()
        {
            PlaceFacingNorth("medievalexpansion:portcullis3x3-model-closed-north");
            var all = Upright(3, 3).ToList();
            Assert.Equal("medievalexpansion:portcullis3x3-model-closed-north", Game.BlockAt(Origin).Code.ToString());
            Assert.All(CodesAt(all.Skip(1)), code => Assert.Equal("medievalexpansion:portcullis3x3-spacer-closed-north", code));

            Game.Hold("medievalexpansion:portcullis3x3-model-closed-north");
            Assert.False(Game.PlaceHeld(new BlockPos(8, 0, 8), BlockFacing.EAST));
            // A gate placed on top of (8,0,8) would cover (8..10, 1..3, 8), which contains this
            // soil at (9,2,8), so the placement is refused.
            Game.SetBlock("game:soil", new BlockPos(9, 2, 8));
            Assert.False(Game.PlaceHeld(new BlockPos(8, 0, 8), BlockFacing.UP));

            // Opening is triggered from the centre spacer (index 4) and closing from index 8,
            // never from the model. Breaking index 5 then clears all nine positions.
            Game.Interact(all[4]);
            Game.Tick(40 * 31 + 200);
            Assert.All(CodesAt(all), code => Assert.EndsWith("-opened-north", code));
            Assert.Contains("sound medievalexpansion:sounds/portcullis-open", Game.Server.World.Recorded);
            Assert.Contains("animation portcullis3x3-open", Game.Client.World.Recorded);
            Assert.Equal(CodesAt(all), all.Select(p => Game.Client.World.GetBlock(p).Code.ToString()));

            Game.Interact(all[8]);
            Game.Tick(30 * 31 + 200);
            Assert.All(CodesAt(all), code => Assert.EndsWith("-closed-north", code));

            Game.Break(all[5]);
            Assert.All(CodesAt(all), code => Assert.Equal("game:air", code));
        }

        [Fact]
        public void ADrawbridgeSwitchesItsUprightAndFlatSpacers()
        {
            PlaceFacingNorth("medievalexpansion:drawbridge3x4-model-oak-closed-north");
            // Skip(3) drops row 0, which the flat set already covers. The flat set skips Origin
            // itself, leaving 11 positions running north, and Origin is checked on its own after
            // opening.
            var upright = Upright(3, 4).Skip(3).ToList();
            var flat = (from row in Enumerable.Range(0, 4) from field in Enumerable.Range(0, 3) select Origin.NorthCopy(row).EastCopy(field)).Skip(1).ToList();
            Assert.All(CodesAt(upright), code => Assert.StartsWith("medievalexpansion:drawbridge3x4-vspacer-oak-closed", code));
            Assert.All(CodesAt(flat), code => Assert.StartsWith("medievalexpansion:drawbridge3x4-hspacer-oak-closed", code));

            Game.Interact(Origin);
            Game.Tick(50 * 31 + 200);
            Assert.All(CodesAt(upright.Concat(flat).Append(Origin)), code => Assert.EndsWith("-opened-north", code));

            // With the model block swapped for soil, interacting with either kind of spacer must
            // still report the interaction as handled.
            Game.Server.World.ExchangeBlock(Game.Server.World.GetBlock(new AssetLocation("game:soil")).BlockId, Origin);
            Assert.True(Game.Interact(flat[0]));
            Assert.True(Game.Interact(upright[0]));
        }
    }
}
