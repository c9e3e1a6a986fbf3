/*
 * Tests for a water wheel penstock chain of door, normal and output blocks, running east from Door
 * and fed by still water west of the door. The first test builds the chain by hand, then fits and
 * opens a hatch. It checks that every part becomes watered, that flowing water appears below the
 * output and that the door mesh includes the hatch and water shapes. It then closes the hatch and
 * breaks the door. The second test checks the client-side Watered flags when a link or the water
 * source disappears.
 */
using System.Linq;
using medievalexpansion.src.blockentity.mechanical;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests
{
    public class PenstockTests : GameTest
    {
        private static readonly BlockPos Door = new BlockPos(5, 2, 5), Normal = new BlockPos(6, 2, 5), Output = new BlockPos(7, 2, 5);

        /// <summary>
        /// Both helpers cast the block entity, so they throw rather than return false when the
        /// block at pos holds no penstock entity. The client helper reads the client world's copy.
        /// </summary>
        private bool Watered(BlockPos pos) => ((BEWaterWheelPenstock)Game.BlockEntityAt(pos)).Watered;
        private bool ClientWatered(BlockPos pos) => ((BEWaterWheelPenstock)Game.Client.World.GetBlockEntity(pos)).Watered;
        private string FluidBelowOutput => Game.Server.World.GetBlock(Output.DownCopy(), BlockLayersAccess.Fluid).Code.ToString();

        [Fact]
        public void AnOpenDoorWatersTheChainWhichPoursBelowTheOutput()
        {
            Start("002_medievalexpansion");
            Game.SetBlock("game:soil", Door.DownCopy());
            Game.SetBlock("game:water-still-7", Door.WestCopy());
            Game.MovePlayer(2.5, 1, 5.5);
            Game.Hold("medievalexpansion:waterwheelpenstock-door-north");
            Assert.True(Game.PlaceHeld(Door.DownCopy(), BlockFacing.UP));
            // The held item is the -north variant, yet the placed door is -west, the side where
            // the player and the water are.
            Assert.Equal("medievalexpansion:waterwheelpenstock-door-west", Game.BlockAt(Door).Code.ToString());
            Assert.Contains("Needs a hatch", Game.BlockInfo(Door));

            // The first interaction, holding the hatch item, fits the hatch. The empty-handed
            // interaction that follows opens it, and the later empty-handed one closes it again.
            Game.Hold("medievalexpansion:penstockhatch-oak");
            Assert.True(Game.Interact(Door));
            Game.Hold(null);
            Assert.True(Game.Interact(Door));
            Game.Hold("medievalexpansion:waterwheelpenstock-normal-north");
            // Placing on Door's east face puts the normal piece at x 6, and the output then goes
            // on its east face at x 7.
            Assert.True(Game.PlaceHeld(Door, BlockFacing.EAST));
            Game.Hold("medievalexpansion:waterwheelpenstock-output-north");
            Assert.True(Game.PlaceHeld(Normal, BlockFacing.EAST));
            Assert.Equal("medievalexpansion:waterwheelpenstock-normal-west", Game.BlockAt(Normal).Code.ToString());
            Assert.Equal("medievalexpansion:waterwheelpenstock-output-west", Game.BlockAt(Output).Code.ToString());

            Game.Tick(1500);
            Assert.True(Watered(Door) && Watered(Normal) && Watered(Output));
            // With the chain open, the fluid layer under Output holds flowing water at level 7.
            // After closing, the same check expects air there.
            Assert.Equal("game:water-d-7", FluidBelowOutput);
            string mesh = Game.Client.World.Recorded.Last(r => r.StartsWith("mesh medievalexpansion:waterwheelpenstock-door"));
            Assert.Contains("waterwheel-penstock-hatch.json", mesh);
            Assert.Contains("penstockwater.json", mesh);

            Game.Hold(null);
            Game.Interact(Door);
            Game.Tick(1500);
            Assert.False(Watered(Door) || Watered(Normal) || Watered(Output));
            Assert.Equal("game:air", FluidBelowOutput);

            Game.Break(Door);
            // Breaking the door drops both the door item, as the -north variant, and the fitted
            // hatch.
            var drops = Game.Server.World.Entities.OfType<EntityItem>().Select(e => e.Itemstack.Collectible.Code.ToString()).ToList();
            Assert.Contains("medievalexpansion:waterwheelpenstock-door-north", drops);
            Assert.Contains("medievalexpansion:penstockhatch-oak", drops);
        }

        [Fact]
        public void TheClientSeesTheChainDryWhenItsWaterOrItsUpstreamPartIsGone()
        {
            Start("002_medievalexpansion");
            Game.SetBlock("game:water-still-7", Door.WestCopy());
            Game.SetBlock("medievalexpansion:waterwheelpenstock-door-west", Door);
            Game.SetBlock("medievalexpansion:waterwheelpenstock-normal-west", Normal);
            Game.SetBlock("medievalexpansion:waterwheelpenstock-output-west", Output);
            Game.Hold("medievalexpansion:penstockhatch-oak");
            Game.Interact(Door);
            Game.Hold(null);
            Game.Interact(Door);
            Game.Tick(1500);
            Assert.True(ClientWatered(Output));

            Game.Break(Normal);
            Game.Tick(500);
            Assert.False(ClientWatered(Output));

            // Clears the fluid layer at the water source by setting block id 0.
            Game.Server.World.SetBlock(0, Door.WestCopy(), BlockLayersAccess.Fluid);
            Game.Tick(500);
            Assert.False(ClientWatered(Door));
            // Counts the door mesh records once the chain is dry. The count must stay the same
            // over 2000 more ticks, so an unchanged state triggers no further redraws.
            int redraws = Game.Client.World.Recorded.Count(r => r.StartsWith("mesh medievalexpansion:waterwheelpenstock-door"));
            Game.Tick(2000);
            Assert.Equal(redraws, Game.Client.World.Recorded.Count(r => r.StartsWith("mesh medievalexpansion:waterwheelpenstock-door")));
        }
    }
}
