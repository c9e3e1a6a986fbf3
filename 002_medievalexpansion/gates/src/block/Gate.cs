/*
 * Gate multi-block that keeps the default vertical-only layout, so each non-origin cell of its
 * grid gets one vertical spacer named from the "spacerBlockName" attribute. Placement checks the
 * space and sets only the closed model block. Clicks on a spacer are forwarded to the model, whose
 * GateEntity handles them, and removing a spacer passes removal on to the model.
 */
using gates.src.blockentity;
using gates.src.model;
using gates.src.util;
using medievalexpansion.src.util;
using System.Collections.Generic;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace gates.src.block
{
    public class Gate : AbstractMultiBlock
    {
        /// <summary>
        /// Reads spacerBlockName instead of spacerBlockNameVertical; the value is used both for
        /// helper names and for the spacer block lookup.
        /// </summary>
        protected override string SpacerBlockNameVertical()
        {
            return Attributes["spacerBlockName"].AsString();
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // If a behavior handled the click, the gate does nothing more, but the click is still
            // reported as handled.
            if (!DoesBehaviorAllow(world, byPlayer, blockSel))
                return true;

            if (Code.ToString() == ModelBlock().Code.ToString())
            {
                GateEntity be = GetBlockEntityOfInteraction<GateEntity>(blockSel.Position, world);

                be?.OnBlockInteract();
            }
            else
            {
                // Spacer click: find the model, point a copy of the selection at it, and forward
                // the click only if the block there has the model code for this spacer's state and
                // facing.
                List<SpacerHelper> spacerHelpers = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
                BlockPos cloneblockpos = DefineStartPosition(blockSel.Position, spacerHelpers, ModelBlock());
                BlockSelection blockselclone = blockSel.Clone();
                blockselclone.Position = cloneblockpos;
                Gate model = GetBlock<Gate>(cloneblockpos, world);
                if (model?.Code.ToString() == ModelBlock().Code.ToString()) model.OnBlockInteractStart(world, byPlayer, blockselclone);
            }

            return true;
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            IBlockAccessor blockAccessor = world.BlockAccessor;
            // Only a click on a block's top face can place the gate.
            if (blockSel == null || blockSel.Position == null || blockSel.Face != BlockFacing.UP)
                return false;

            // The first suggested horizontal facing drives both the space check and the
            // horizontalorientation variant.
            BlockFacing facingOfPlacement = SuggestedHVOrientation(byPlayer, blockSel)[0];
            if (!BlockPositionsAvailable(FieldsToCheck(), RowsToCheck(), facingOfPlacement, blockSel.Position, world))
            {
                return false;
            }

            // Only the closed model block is set here; no spacers are written by this method.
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

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos blockPos)
        {
            base.OnBlockRemoved(world, blockPos);
            // A removed spacer passes removal on to the block at the model position; if that block
            // is the model, its inherited handler clears the whole structure.
            if (Code.ToString() != ModelBlock().Code.ToString())
            {
                List<SpacerHelper> spacerHelpers = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
                BlockPos blockpos = DefineStartPosition(blockPos, spacerHelpers, ModelBlock());
                Gate model = GetBlock<Gate>(blockpos, world);
                model?.OnBlockRemoved(world, blockpos);
            }
        }
    }
}
