/*
 * These tests check the grass-ice pile. They build it layer by layer with sneak-interactions,
 * check that it lowers the perish rate of a chest only inside a closed room, and check that it
 * loses a layer after eight game hours. Every test starts with soil ground, a closed room and two
 * chests, one inside the room and one outside.
 */
using medievalexpansion.src.block;
using medievalexpansion.src.blockentity;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Xunit;

namespace Tests
{
    public class GrasIceMixPileTests : GameTest
    {
        private static readonly BlockPos Pile = new BlockPos(3, 1, 3), ChestInside = new BlockPos(6, 1, 6), ChestOutside = new BlockPos(10, 1, 10);

        private void StartWithClosedRoom()
        {
            Start("002_medievalexpansion");
            Ground();
            // The room spans (1, 1, 1) to (7, 4, 7) with no exits, so it holds the pile at (3, 1,
            // 3) and the chest at (6, 1, 6) but not the chest at (10, 1, 10).
            Game.DeclareRoom(new Room { Location = new Cuboidi(1, 1, 1, 7, 4, 7), ExitCount = 0, SkylightCount = 0, NonSkylightCount = 20 });
            Game.SetBlock("game:chest", ChestInside);
            Game.SetBlock("game:chest", ChestOutside);
        }

        /// <summary>Sneak + right-click with 2 items at a time on the ground, then on the pile.</summary>
        private void PileUp(BlockPos pos, int items)
        {
            Game.Hold("medievalexpansion:grasicemix", items);
            Game.SetControls(sneak: true);
            Assert.True(Game.Interact(pos.DownCopy()));
            // Each interaction adds 2 items. For 8 items, the ground click and then three clicks
            // at 2, 4 and 6 use them all and give 4 layers. For 2 items the loop does not run.
            for (int added = 2; added < items; added += 2) Assert.True(Game.Interact(pos));
            // Calling with no arguments releases sneak so later interactions are plain ones.
            Game.SetControls();
        }

        private float PerishRate(BlockPos chest) => ((BlockEntityContainer)Game.BlockEntityAt(chest)).GetPerishRate();
        private bool IsCooling(BlockPos pile) => Game.BlockEntityAt(pile).GetBehavior<BEBehaviorRoomRefridge>().IsCooling;
        private int Layers(BlockPos pile) => ((BlockGrasIceMixPile)Game.BlockAt(pile)).GetLayercount(Game.Server.World, pile);

        [Fact]
        public void APileCoolsItsClosedRoomAndMeltsALayerEveryEightHours()
        {
            StartWithClosedRoom();
            PileUp(Pile, 8);
            Assert.Equal(4, Layers(Pile));
            Assert.True(Game.Player.InventoryManager.ActiveHotbarSlot.Empty);

            Game.Tick(20000);
            // Inside the cooled room the chest's perish rate is halved to 0.5, while the outside
            // chest stays at 1.
            Assert.Equal(0.5f, PerishRate(ChestInside));
            Assert.Equal(1f, PerishRate(ChestOutside));

            Game.AddGameHours(8.1);
            Game.Tick(10000);
            // After 8.1 game hours and ten seconds of ticks, the pile has gone from 4 layers to 3.
            Assert.Equal(3, Layers(Pile));
        }

        [Fact]
        public void ASecondPileBesideItAndAPileInTheOpenDoNotCool()
        {
            StartWithClosedRoom();
            PileUp(Pile, 2);
            // The first pile gets ten seconds to start cooling before the others are placed.
            Game.Tick(10000);
            // Pile.EastCopy() is (4, 1, 3), still inside the room, but it must not cool because
            // the first pile already does.
            PileUp(Pile.EastCopy(), 2);
            // ChestOutside.EastCopy() is (11, 1, 10), on the ground's last row and outside any
            // room.
            PileUp(ChestOutside.EastCopy(), 2);
            Game.Tick(20000);

            Assert.True(IsCooling(Pile));
            Assert.False(IsCooling(Pile.EastCopy()));
            Assert.False(IsCooling(ChestOutside.EastCopy()));
            Assert.Equal(1f, PerishRate(ChestOutside));
        }
    }
}
