/*
 * These tests drive the fire brazier through the player's hands. They add firewood, light it with
 * a torch, put it out with an empty hand and let time pass. After each step they check the
 * burnstate variant, the block entity's fuel and heat, and what the client recorded. Every test
 * starts a fresh game with soil ground and one brazier at (3, 1, 3).
 */
using System.Linq;
using medievalexpansion.src.blockentity;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests
{
    public class FireBrazierTests : GameTest
    {
        private static readonly BlockPos Pos = new BlockPos(3, 1, 3);

        private BEFireBrazier Brazier => (BEFireBrazier)Game.BlockEntityAt(Pos);
        /// <summary>
        /// The lit, extinct and cold states are read from the block's burnstate variant, because
        /// the block itself is swapped as the state changes.
        /// </summary>
        private string BurnState => Game.BlockAt(Pos).Variant["burnstate"];

        private void PlaceBrazier(string mode = "normal")
        {
            Start("002_medievalexpansion");
            Ground();
            Game.SetBlock("medievalexpansion:firebrazier-cold-" + mode, Pos);
        }

        /// <summary>
        /// Two firewood are held but one interaction takes only one of them, as the first test
        /// shows (2 becomes 1). The lighting result is returned so callers can assert it.
        /// </summary>
        private bool AddFuelAndIgnite()
        {
            Game.Hold("game:firewood", 2);
            Assert.True(Game.Interact(Pos));
            Game.Hold("game:torch");
            return Game.Ignite(Pos);
        }

        [Fact]
        public void BurnsItsFuelThenGoesExtinctAndColdTwoHoursLater()
        {
            PlaceBrazier();
            ItemSlot slot = Game.Hold("game:stick", 1);
            // A stick is not fuel, so the interaction is refused and the held stack stays at 1.
            Assert.False(Game.Interact(Pos));
            Assert.Equal(1, slot.StackSize);

            Game.Hold("game:firewood", 2);
            Assert.True(Game.Interact(Pos));
            Assert.Equal(1, Game.Player.InventoryManager.ActiveHotbarSlot.StackSize);
            // One firewood gives a fuelBurnTime of 32 on the block entity.
            Assert.Equal(32, Brazier.fuelBurnTime);
            Game.Hold("game:torch");
            Assert.True(Game.Ignite(Pos));

            Assert.Equal("lit", BurnState);
            // The block info must give a burn time between 300 and 399 seconds, which the
            // 330-second tick below then runs out.
            Assert.Matches("Burns for 3[0-9][0-9] more seconds", Game.BlockInfo(Pos));
            Assert.Equal(20, Brazier.GetHeatStrength(Game.Server.World, Pos, Pos.UpCopy()));
            Assert.Contains("soundstart game:sounds/environment/fireplace.ogg", Game.Client.World.Recorded);
            // The client redrew the brazier with a lit log mesh, matched by substring in the
            // recorded mesh entry.
            Assert.Contains(Game.Client.World.Recorded, r => r.Contains("firebrazier-log1-lit"));
            // The help's first entry offers firewood to add and the second offers a torch to
            // light.
            var help = Game.Client.World.GetBlock(Pos).GetPlacedBlockInteractionHelp(Game.Client.World, new BlockSelection { Position = Pos }, Game.Client.World.Player);
            Assert.Equal(new[] { "game:firewood" }, help[0].Itemstacks.Select(s => s.Collectible.Code.ToString()));
            Assert.Equal(new[] { "game:torch" }, help[1].Itemstacks.Select(s => s.Collectible.Code.ToString()));

            Game.Tick(330 * 1000);
            Assert.Equal("extinct", BurnState);
            // About two game hours after going extinct, the brazier turns cold. The extra 0.1 hour
            // and the one-second tick let that timed check run.
            Game.AddGameHours(2.1);
            Game.Tick(1000);
            Assert.Equal("cold", BurnState);
        }

        [Fact]
        public void WithoutFuelIgnitingIsRefusedAndAnEmptyHandPutsItOut()
        {
            PlaceBrazier();
            Game.Hold("game:torch");
            // With no fuel the torch is refused and the brazier stays cold.
            Assert.False(Game.Ignite(Pos));
            Assert.Equal("cold", BurnState);

            Assert.True(AddFuelAndIgnite());
            // Holding nothing means an empty hand, and interacting with it puts a burning brazier
            // out.
            Game.Hold(null);
            Assert.True(Game.Interact(Pos));
            Assert.Equal("extinct", BurnState);
        }

        [Fact]
        public void TheCreativeBrazierNeverRunsOut()
        {
            // The creative variant comes out lit without any fuel or torch.
            PlaceBrazier("creative");
            Game.Tick(2000);
            Assert.Equal("lit", BurnState);
            // It offers no interaction help, since there is nothing to add or light.
            Assert.Empty(Game.Client.World.GetBlock(Pos).GetPlacedBlockInteractionHelp(Game.Client.World, new BlockSelection { Position = Pos }, Game.Client.World.Player));
            Game.Tick(600 * 1000);
            Assert.Equal("lit", BurnState);
        }
    }
}
