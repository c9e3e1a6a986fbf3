/*
 * Tests for the water wheel: placement against an axle, power from water under its spinning part,
 * the switch to overshot with a penstock, and wear, repair and drops. PlaceWheelEastOfAxle starts
 * the mod with an optional config.json, lays ground and an east-west axle, and places the wheel on
 * the axle's east face. MountWheelOverWater fills some UnderSpin blocks with water and fits the
 * spin item. Behavior reads the server-side behavior that the power checks use.
 */
using System.IO;
using System.Linq;
using System.Text;
using medievalexpansion.src.blockentity.mechanical;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent.Mechanics;
using Xunit;

namespace Tests
{
    public class WaterWheelTests : GameTest
    {
        private static readonly BlockPos Axle = new BlockPos(4, 2, 5), Wheel = new BlockPos(5, 2, 5);

        /// <summary>Below the spinning wheel (one block east of the wheel block), from north to south.</summary>
        private static readonly BlockPos[] UnderSpin = { new BlockPos(6, 1, 4), new BlockPos(6, 1, 5), new BlockPos(6, 1, 6) };

        private BEBehaviorWaterWheel Behavior => Game.BlockEntityAt(Wheel).GetBehavior<BEBehaviorWaterWheel>();

        private void PlaceWheelEastOfAxle(string config = null)
        {
            Start("002_medievalexpansion", beforeStart: _ =>
            {
                if (config == null) return;
                Directory.CreateDirectory(Path.Combine(GamePaths.ModConfig, "medievalexpansion"));
                File.WriteAllText(Path.Combine(GamePaths.ModConfig, "medievalexpansion", "config.json"), config);
            });
            Ground();
            Game.SetBlock("game:woodenaxle-we", Axle);
            Game.Hold("medievalexpansion:waterwheel-north");
            Assert.True(Game.PlaceHeld(Axle, BlockFacing.EAST));
        }

        private void MountWheelOverWater(string water, int blocks)
        {
            // Take(blocks) fills from the north end, so a count of one puts water only at (6,1,4).
            foreach (BlockPos pos in UnderSpin.Take(blocks)) Game.SetBlock(water, pos);
            Game.Hold("medievalexpansion:waterwheelspin-oak");
            Assert.True(Game.Interact(Wheel));
        }

        [Fact]
        public void ItFacesTheAxleAndNoSecondWheelFitsNearIt()
        {
            PlaceWheelEastOfAxle();
            Block wheel = Game.BlockAt(Wheel);
            // Held as -north, the placed wheel becomes -east and has its power connector on the
            // west face, toward the axle at x 4.
            Assert.Equal("medievalexpansion:waterwheel-east", wheel.Code.ToString());
            Assert.True(((BlockMPBase)wheel).HasMechPowerConnectorAt(Game.Server.World, Wheel, BlockFacing.WEST));
            Assert.Contains("Needs a water wheel", Game.BlockInfo(Wheel));

            Game.Hold("medievalexpansion:waterwheel-north");
            // Placing another wheel on top of (8,0,8), a few blocks from Wheel, is refused.
            Assert.False(Game.PlaceHeld(new BlockPos(8, 0, 8), BlockFacing.UP));
        }

        [Fact]
        public void ItsPowerFollowsTheWaterFlowingTowardItUpToTheUndershotCap()
        {
            PlaceWheelEastOfAxle();
            // One block of water flowing south (toward the wheel's left-to-right side), level 3: 40 * (1/7 * 7) / 3 blocks.
            MountWheelOverWater("game:water-s-3", 1);
            Game.Tick(2100);
            // The power of 13.333 is shown as efficiency 13, and a positive AngleRad shows that
            // the wheel has turned.
            Assert.Equal(40f / 3, Behavior.power.PowerSetting, 3);
            Assert.Contains("Type: undershot", Game.BlockInfo(Wheel));
            Assert.Contains("Efficiency: 13", Game.BlockInfo(Wheel));
            Assert.True(Behavior.AngleRad > 0);

            foreach (BlockPos pos in UnderSpin) Game.SetBlock("game:water-s-6", pos);
            Game.Tick(2000);
            // With all three blocks at level 6, power ends at exactly 30, the default undershot
            // MaxStrength.
            Assert.Equal(30f, Behavior.power.PowerSetting);
            Assert.Contains(Game.Client.World.Recorded, r => r.StartsWith("particles"));

            // A penstock two above the spin, facing the wheel's left-to-right side, makes it overshot.
            Game.SetBlock("medievalexpansion:waterwheelpenstock-normal-south", new BlockPos(6, 4, 5));
            Game.Tick(2000);
            Assert.Contains("Type: overshot", Game.BlockInfo(Wheel));
        }

        [Fact]
        public void ItWearsWhileTurningTheRepairKitRestoresItAndBreakingDropsTheWornWheel()
        {
            // A damage multiplier of 100 wears the wheel out within 30000 ticks of turning in
            // three blocks of level 6 water.
            PlaceWheelEastOfAxle("{ \"WaterWheelDamageMultiplier\": 100 }");
            MountWheelOverWater("game:water-s-6", 3);
            Game.Tick(30000);
            Assert.Contains("Worn out", Game.BlockInfo(Wheel));
            Game.Tick(2000);
            // Once the wheel is worn out, power drops to 0 and the client draws the destroyed spin
            // shape.
            Assert.Equal(0f, Behavior.power.PowerSetting);
            Assert.EndsWith("waterwheel-spin-destr.json", Game.Client.World.GetBlockEntity(Wheel).GetBehavior<BEBehaviorWaterWheel>().Shape.Base.Path);

            // The kit is used while sneaking. One interaction uses up the whole kit and brings the
            // wheel to 50% durability.
            Game.SetControls(sneak: true);
            ItemSlot kit = Game.Hold("medievalexpansion:repairkit");
            var info = new StringBuilder();
            kit.Itemstack.Item.GetHeldItemInfo(kit, info, Game.Server.World, false);
            Assert.Contains("Restores 500 durability", info.ToString());
            Assert.Contains("Can repair constructions", info.ToString());
            Assert.True(Game.Interact(Wheel));
            Assert.True(kit.Empty);
            Assert.Contains("Durability: 50%", Game.BlockInfo(Wheel));

            Game.Break(Wheel);
            var dropped = Game.Server.World.Entities.OfType<EntityItem>().Single(e => e.Itemstack.Collectible.Code.Path == "waterwheelspin-oak");
            // The dropped spin item carries a durability attribute of 501, so the worn and
            // repaired state goes with the item.
            Assert.Equal(501, dropped.Itemstack.Attributes.GetInt("durability"));
        }
    }
}
