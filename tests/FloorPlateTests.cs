/*
 * These tests check that the floor plate reacts only to a player standing on it. A portcullis
 * model is placed west of the plate and a door east of it. The tests then check the state variants
 * after a player steps on, steps off, or a plain entity is spawned on the plate. The waits in
 * milliseconds give each part time to switch.
 */
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests
{
    public class FloorPlateTests : GameTest
    {
        /// <summary>
        /// The plate is at (5, 1, 5) and the door is its east neighbour (6, 1, 5). The portcullis
        /// model is at (2, 1, 5), three blocks west.
        /// </summary>
        private static readonly BlockPos Plate = new BlockPos(5, 1, 5), Door = new BlockPos(6, 1, 5), PortcullisModel = new BlockPos(2, 1, 5);

        private string StateAt(BlockPos pos) => Game.BlockAt(pos).Variant["state"];

        private void BuildPlateBetweenDoorAndPortcullis()
        {
            Start("002_medievalexpansion");
            Ground();
            // The player stands at (2.5, 1, 2.5), in front of the model spot, before placing.
            Game.MovePlayer(PortcullisModel.X + 0.5, 1, PortcullisModel.Z - 2.5);
            Game.Hold("medievalexpansion:portcullis3x3-model-closed-north");
            // Placing aims at the top face of the soil below, so the block lands at the wanted
            // position.
            Assert.True(Game.PlaceHeld(PortcullisModel.DownCopy(), BlockFacing.UP));
            Game.Hold("medievalexpansion:floorplate-up-north");
            Assert.True(Game.PlaceHeld(Plate.DownCopy(), BlockFacing.UP));
            Game.SetBlock("game:door-closed", Door);
        }

        [Fact]
        public void StandingOnItOpensDoorAndPortcullisAndLeavingClosesThem()
        {
            BuildPlateBetweenDoorAndPortcullis();
            Game.StandOn(Plate);
            Game.Tick(300);
            Assert.Equal("down", StateAt(Plate));
            Assert.Equal("opened", StateAt(Door));
            // This waits 40 × 31 + 200 = 1440 ms more for the portcullis to finish opening.
            Game.Tick(40 * 31 + 200);
            Assert.Equal("opened", StateAt(PortcullisModel));
            // Plate.WestCopy() is (4, 1, 5), which the opened portcullis also covers and which
            // must show opened.
            Assert.Equal("opened", StateAt(Plate.WestCopy()));

            Game.MovePlayer(8.5, 1, 8.5);
            // The plate springs back up and the door closes only after a delay, which 7.4 seconds
            // of ticks covers.
            Game.Tick(7400);
            Assert.Equal("up", StateAt(Plate));
            Assert.Equal("closed", StateAt(Door));
            // This waits 30 × 31 + 200 = 1130 ms for the portcullis to close again.
            Game.Tick(30 * 31 + 200);
            Assert.Equal("closed", StateAt(PortcullisModel));
        }

        [Fact]
        public void AnEntityThatIsNoPlayerDoesNotPressIt()
        {
            BuildPlateBetweenDoorAndPortcullis();
            // A bare Entity, not a player, is set half a block into the plate's space above and
            // spawned on the server.
            var entity = new Entity();
            entity.Pos.SetPos(Plate.X + 0.5, Plate.Y + 1, Plate.Z + 0.5);
            Game.Server.World.SpawnEntity(entity);
            Game.Tick(2000);

            Assert.Equal("up", StateAt(Plate));
            Assert.Equal("closed", StateAt(Door));
            Assert.Equal("closed", StateAt(PortcullisModel));

            // The same plate still works for the player afterwards, so the entity did not leave it
            // stuck.
            Game.StandOn(Plate);
            Game.Tick(300);
            Assert.Equal("opened", StateAt(Door));
            Game.MovePlayer(8.5, 1, 8.5);
            Game.Tick(7400);
            Assert.Equal("up", StateAt(Plate));
            Assert.Equal("closed", StateAt(Door));
        }
    }
}
