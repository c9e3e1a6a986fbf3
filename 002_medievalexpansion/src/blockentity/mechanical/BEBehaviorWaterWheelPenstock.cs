/*
 * Spreads a watered flag along a line of penstock blocks and turns it into real water at an output
 * block. On the server, a timer whose interval comes from the spreadDelay property updates the
 * flag. A door-model penstock sets it from the block in front and its own open state, and every
 * other model copies the flag of the penstock at Pos plus Facing. An output model also places or
 * removes water. Each segment reads its neighbour once per tick, so the flag moves at most one
 * block per interval; at 250 ms, four segments take about one second.
 */
using System;
using medievalexpansion.src.util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;


namespace medievalexpansion.src.blockentity.mechanical
{
    public class BEBehaviorWaterWheelPenstock : BlockEntityBehavior
    {

        private BEWaterWheelPenstock penstockEntity;
        private bool wateredChanged = false;
        private long gametickId = 0L;
        private int spreadDelay = 250;

        public BEBehaviorWaterWheelPenstock(BlockEntity blockentity) : base(blockentity)
        {

        }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            GetBlockEntityPenstock();
            // Replaces the field default, and an absent property yields 0.
            spreadDelay = properties["spreadDelay"].AsInt(0);
            if (api.Side == EnumAppSide.Server)
            {
                gametickId = api.World.RegisterGameTickListener(OnDelayedWaterUpdateCheck, spreadDelay, 0);
            }
        }

        private void OnDelayedWaterUpdateCheck(float tick)
        {
            if (GetBlockEntityPenstock().IsDoorModel)
            {
                TryDetectWaterOnDoor();
            }
            else if (Blockentity.Block.Variant["model"].Equals("output"))
            {
                TryOutputWater();
                TryDetectWateredPenstock();
            }
            else
            {
                TryDetectWateredPenstock();
            }

        }

        private void TryOutputWater()
        {
            var waterOutPos = GetBlockEntityPenstock().Pos.AddCopy(GetBlockEntityPenstock().Facing.Opposite);
            var posBelow = GetBlockEntityPenstock().Pos.AddCopy(BlockFacing.DOWN);
            // Level-7 water whose flow code is the first letter of DOWN's code.
            AssetLocation waterBlockLoc = new("game:water-" + BlockFacing.DOWN.Code[0] + "-7");

            // While watered, water is placed below the outlet; when dry, only level-7 water below
            // and in front of it is removed, so any other water stays.
            if (GetBlockEntityPenstock().Watered)
            {
                BlockSelection blockSelection = new();
                blockSelection.Position = posBelow;
                blockSelection.Face = GetBlockEntityPenstock().Facing.Opposite;

                string failureCode = "0";
                // Placement goes through the waterfall block's own checks, with no player and the
                // face pointing away from the outlet.
                if (Api.World.BlockAccessor.GetBlock(waterBlockLoc) is BlockWaterfall bw && bw.CanPlaceBlock(Api.World, null, blockSelection, ref failureCode))
                {
                    bw.DoPlaceBlock(Api.World, null, blockSelection, new ItemStack());
                }
            }
            else
            {
                var posBelowBlock = Api.World.BlockAccessor.GetBlock(posBelow, BlockLayersAccess.Fluid);
                if (posBelowBlock.Code.FirstPathPart(0).StartsWith("water-")
                &&
                posBelowBlock.Code.Path.EndsWith("-7"))
                {
                    Api.World.BlockAccessor.SetBlock(0, posBelow, BlockLayersAccess.Fluid);
                }

                var waterOutBlock = Api.World.BlockAccessor.GetBlock(waterOutPos);
                if (waterOutBlock.Code.FirstPathPart(0).StartsWith("water-")
                &&
                waterOutBlock.Code.Path.EndsWith("-7"))
                {
                    Api.World.BlockAccessor.SetBlock(0, waterOutPos, BlockLayersAccess.Fluid);
                }
            }
        }

        private void TryDetectWateredPenstock()
        {
            // The upstream neighbour is the block at Pos plus Facing, and anything other than a
            // penstock there dries this segment.
            BlockPos testPos = GetBlockEntityPenstock().Pos.AddCopy(GetBlockEntityPenstock().Facing);
            var component = Api.World.BlockAccessor.GetBlockEntity(testPos) as BEWaterWheelPenstock;
            if (component != null)
            {
                wateredChanged = GetBlockEntityPenstock().Watered != component.Watered;
                GetBlockEntityPenstock().Watered = component.Watered;
            }
            else
            {
                wateredChanged = GetBlockEntityPenstock().Watered;
                GetBlockEntityPenstock().Watered = false;
            }
            // Marking dirty only on a change avoids resending unchanged state on every tick.
            if (wateredChanged)
            {
                wateredChanged = false;
                GetBlockEntityPenstock().MarkDirty();
            }
        }

        private void TryDetectWaterOnDoor()
        {
            BlockPos testPos = GetBlockEntityPenstock().Pos.AddCopy(GetBlockEntityPenstock().Facing);
            var block = Api.World.BlockAccessor.GetBlock(testPos);
            bool wasWatered = GetBlockEntityPenstock().Watered;

            // The door passes water only while open and only when the block in front is water with
            // a level above 2.
            if (block.Code.Path.StartsWith("water-") && block.LiquidLevel > 2 && GetBlockEntityPenstock().IsOpen)
            {
                GetBlockEntityPenstock().Watered = true;
            }
            else
            {
                GetBlockEntityPenstock().Watered = false;
            }
            wateredChanged = wasWatered != GetBlockEntityPenstock().Watered;
            if (wateredChanged)
            {
                wateredChanged = false;
                GetBlockEntityPenstock().MarkDirty();
            }
        }

        private BEWaterWheelPenstock GetBlockEntityPenstock()
        {
            // The cast is cached; for a non-penstock entity it stays null and is retried on every
            // call.
            if (penstockEntity == null) penstockEntity = Blockentity as BEWaterWheelPenstock;
            return penstockEntity;
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            // Stops the timer once the block is gone, so the callback no longer runs for this
            // entity.
            if (gametickId != 0L)
            {
                Api.World.UnregisterGameTickListener(gametickId);
            }
            base.OnBlockBroken(byPlayer);

        }

        public override void OnBlockUnloaded()
        {
            Api.World.UnregisterGameTickListener(gametickId);
            base.OnBlockUnloaded();
        }

    }
}
