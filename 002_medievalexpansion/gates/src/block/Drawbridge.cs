/*
 * Drawbridge multi-block that uses both vertical and horizontal spacers, so row 0 of its grid
 * holds only horizontal cells and the rows above hold both kinds. Placing it checks the needed
 * space and sets only the closed model block. Clicks and removals on a spacer are routed back to
 * the model, whose DrawbridgeEntity handles interaction and whose removal clears the structure.
 */
using gates.src.blockentity;
using gates.src.model;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API;
using gates.src.util;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using medievalexpansion.src.util;

namespace gates.src.block
{
    public class Drawbridge : AbstractMultiBlock
    {
        /// <summary>
        /// Supporting both orientations turns on the two-layer layout in GenerateSpacerList and the
        /// combined free-space check.
        /// </summary>
        public override List<OrientationEnum> GetSupportedOrientations()
        {
            List<OrientationEnum> orientations = new List<OrientationEnum> { OrientationEnum.VERTICAL, OrientationEnum.HORIZONTAL };
            return orientations;
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            IBlockAccessor blockAccessor = world.BlockAccessor;
            // Placement is accepted only on the top face of a block; anything else fails and
            // leaves failureCode untouched.
            if (blockSel == null || blockSel.Position == null || blockSel.Face != BlockFacing.UP)
                return false;

            // The first suggested horizontal facing is used both as the direction of the space
            // check and as the horizontalorientation variant.
            BlockFacing facingOfPlacement = SuggestedHVOrientation(byPlayer, blockSel)[0];

            if (!BlockPositionsAvailable(FieldsToCheck(), RowsToCheck(), facingOfPlacement, blockSel.Position, world))
            {
                return false;
            }

            // Only the model variant, in the closed state, is set here; no spacer blocks are
            // written by this method.
            var nextBlockCode = CodeWithVariants(new()
            {
                { "horizontalorientation", facingOfPlacement.Code },
                {"block", "model" },
                {"state", "closed" },
            });

            var block = blockAccessor.GetBlock(nextBlockCode);

            blockAccessor.SetBlock(block.BlockId, blockSel.Position);

            return true;
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {

            // If a behavior handled the click, nothing more happens, but the click is still
            // reported as handled.
            if (!DoesBehaviorAllow(world, byPlayer, blockSel))
                return true;

            if (Code.ToString() == ModelBlock().Code.ToString())
            {
                DrawbridgeEntity be = GetBlockEntityOfInteraction<DrawbridgeEntity>(blockSel.Position, world);

                be?.OnBlockInteract();
            }
            else
            {
                // Spacer click: find the model, point a copy of the selection at it, and forward
                // the click only if the block there is the model with this spacer's state and
                // facing.
                List<SpacerHelper> spacerHelpers = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
                BlockPos cloneblockpos = DefineStartPosition(blockSel.Position, spacerHelpers, ModelBlock());
                BlockSelection blockselclone = blockSel.Clone();
                blockselclone.Position = cloneblockpos;
                Drawbridge model = GetBlock<Drawbridge>(cloneblockpos, world);
                if (model?.Code.ToString() == ModelBlock().Code.ToString()) model.OnBlockInteractStart(world, byPlayer, blockselclone);
            }

            return true;
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos blockPos)
        {
            base.OnBlockRemoved(world, blockPos);
            // Removing a spacer passes removal on to the block found at the model position; if
            // that block is the model, its inherited handler clears the whole structure.
            if (Code.ToString() != ModelBlock().Code.ToString())
            {
                List<SpacerHelper> spacerHelpers = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
                BlockPos blockpos = DefineStartPosition(blockPos, spacerHelpers, ModelBlock());
                Drawbridge model = GetBlock<Drawbridge>(blockpos, world);
                model?.OnBlockRemoved(world, blockpos);
            }
        }
    }
}
