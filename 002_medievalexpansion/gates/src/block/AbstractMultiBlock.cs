/*
 * Lays out a multi-block structure made of one "model" block and a grid of spacer blocks, and
 * keeps those blocks tied together through placement, interaction and removal. The grid size, the
 * spacer names and the free-space check size come from the block's JSON attributes. Each spacer is
 * addressed by a (field, row) offset from the model's position, and BlockPosCalculator turns that
 * offset into a world position using the facing read from the last part of the model's code.
 * GenerateSpacerList builds the offset list, OnBlockPlaced writes it into the world on the server,
 * and DefineStartPosition walks it backwards from a spacer to find the model, so removal and
 * interaction can act on the whole structure.
 */
using gates.src.model;
using gates.src.util;
using medievalexpansion.src.util;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace gates.src.block
{
    /// <summary>
    /// Base for blocks whose code has a "block" variant: the value "model" marks the origin cell,
    /// and the spacer type names mark the other cells. Subclasses choose the orientations and
    /// supply placement and interaction.
    /// </summary>
    public abstract class AbstractMultiBlock : Block
    {

        /// <summary>
        /// Highest field index, inclusive: GenerateSpacerList loops from 0 up to and including this
        /// value, so 2 means three fields per row.
        /// </summary>
        public virtual int LastFieldIndex()
        {
            return Attributes["lastFieldIndex"].AsInt();
        }

        /// <summary>
        /// Highest row index, inclusive, used by the same loop; 0 means a single row.
        /// </summary>
        public virtual int LastrowIndex()
        {
            return Attributes["lastrowIndex"].AsInt();
        }

        /// <summary>
        /// Read separately from LastrowIndex, so the free-space check at placement and the spacer
        /// grid may cover different sizes.
        /// </summary>
        protected virtual int RowsToCheck()
        {
            return Attributes["rowsToCheck"].AsInt();
        }

        protected virtual int FieldsToCheck()
        {
            return Attributes["fieldsToCheck"].AsInt();
        }

        /// <summary>
        /// Swaps only the "block" variant of this block's own code for "model", so orientation and
        /// state stay those of the current block. Code comparisons against this result tell a model
        /// cell from a spacer cell.
        /// </summary>
        protected virtual Block ModelBlock()
        {
            return api.World.BlockAccessor.GetBlock(CodeWithVariant("block", "model"));
        }

        protected virtual string SpacerBlockNameHorizontal()
        {
            return Attributes["spacerBlockNameHorizontal"].AsString();
        }

        protected virtual string SpacerBlockNameVertical()
        {
            return Attributes["spacerBlockNameVertical"].AsString();
        }


        /// <summary>
        /// Returns null when the block at the position is not a T.
        /// </summary>
        protected virtual T GetBlock<T>(BlockPos blockPos, IWorldAccessor world) where T : Block
        {
            return world.BlockAccessor.GetBlock(blockPos) as T;
        }

        protected virtual T GetBlockEntityOfInteraction<T>(BlockPos blockPos, IWorldAccessor world) where T : BlockEntity
        {
            return world.BlockAccessor.GetBlockEntity(blockPos) as T;
        }

        /// <summary>
        /// Sets the "block" variant of this block's code to the given spacer type name, so a spacer
        /// inherits this block's other variants.
        /// </summary>
        protected virtual Block CloneBlockByBlocktype(string blocktype, SpacerGeneratorEnum generator)
        {
            return api.World.BlockAccessor.GetBlock(CodeWithVariant("block", blocktype));
        }

        /// <summary>
        /// The default is vertical only. Adding HORIZONTAL changes both the free-space check and
        /// the spacer layout.
        /// </summary>
        public virtual List<OrientationEnum> GetSupportedOrientations()
        {
            List<OrientationEnum> orientations = new List<OrientationEnum>();
            orientations.Add(OrientationEnum.VERTICAL);
            return orientations;
        }

        /// <summary>
        /// Evaluated again on every access, so each read builds a new list.
        /// </summary>
        protected List<OrientationEnum> SupportedOrientation => GetSupportedOrientations();

        /// <summary>
        /// Returns false if any block in the box from selectedPos to the far corner is not air (id
        /// 0). fields and rows are counts, so the corner offset is count - 1: with fields 3 and
        /// rows 4, the corner sits at field offset 2 and row offset 3.
        /// </summary>
        protected bool BlockPositionsAvailable(int fields, int rows, BlockFacing facing, BlockPos selectedPos, IWorldAccessor world)
        {

            bool available = true;

            BlockPos startPos = selectedPos;
            BlockPos endPos = selectedPos;

            // The calculator that finds the corner depends on the supported orientations; with
            // both, the row offset is passed twice. With neither, endPos stays selectedPos and
            // only that one position is checked.
            if (SupportedOrientation.Contains(OrientationEnum.VERTICAL) && SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
            {
                endPos = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(fields - 1, rows - 1, rows - 1, facing, selectedPos);
            }
            else if (SupportedOrientation.Contains(OrientationEnum.VERTICAL))
            {
                endPos = BlockPosCalculator.GetLeftToRightPositionVertical(fields - 1, rows - 1, facing, selectedPos);
            }
            else if (SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
            {
                endPos = BlockPosCalculator.GetLeftToRightPositionHorizontal(fields - 1, rows - 1, facing, selectedPos);
            }

            // WalkBlocks visits the whole box without stopping early; a single occupied position
            // is enough to fail.
            world.BlockAccessor.WalkBlocks(startPos, endPos, (block, _, _, _) =>
            {
                if (block.Id != 0)
                {
                    available = false;
                }
            });

            return available;
        }

        /// <summary>
        /// Builds one SpacerHelper per spacer cell in row-major order and skips (0, 0), which is
        /// the model itself. index counts every cell, the skipped one included, so the name suffix
        /// is row * (LastFieldIndex + 1) + field; with LastFieldIndex 2, row 1 field 0 gets suffix
        /// 3. With NONE each helper's Block stays null; any other value resolves a spacer block.
        /// </summary>
        protected List<SpacerHelper> GenerateSpacerList(SpacerGeneratorEnum withBlock = SpacerGeneratorEnum.NONE)
        {
            int index = 0;

            List<SpacerHelper> spacerHelpers = new List<SpacerHelper>();
            for (int row = 0; row <= LastrowIndex(); row++)
            {
                for (int field = 0; field <= LastFieldIndex(); field++)
                {
                    // The origin still advances index, so the first spacer's suffix is 1.
                    if (row == 0 && field == 0)
                    {
                        index++;
                        continue;
                    }

                    if (SupportedOrientation.Contains(OrientationEnum.VERTICAL))
                    {
                        int startRow = 0;

                        // With both orientations, row 0 gets only horizontal spacers and vertical
                        // spacers start at row 1; with vertical alone, row 0 is included.
                        if (SupportedOrientation.Count == 2)
                            startRow = 1;

                        if (row >= startRow)
                        {
                            // The helper's name carries the index suffix, but its block is looked
                            // up from the bare spacer name.
                            spacerHelpers.Add(SpacerHelperFactory.CreateSpacerHelper(field, row, SpacerBlockNameVertical() + index.ToString(), OrientationEnum.VERTICAL, withBlock != SpacerGeneratorEnum.NONE ? CloneBlockByBlocktype(SpacerBlockNameVertical(), withBlock) : null));
                        }

                    }


                    // A horizontal spacer is added for every cell except the origin, so with both
                    // orientations each row from 1 up has two helpers at the same offsets.
                    if (SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
                    {
                        spacerHelpers.Add(SpacerHelperFactory.CreateSpacerHelper(field, row, SpacerBlockNameHorizontal() + index.ToString(), OrientationEnum.HORIZONTAL, withBlock != SpacerGeneratorEnum.NONE ? CloneBlockByBlocktype(SpacerBlockNameHorizontal(), withBlock) : null));
                    }
                    index++;
                }
            }

            return spacerHelpers;
        }


        /// <summary>
        /// Finds the model's position from any cell of the structure. If this block is the start
        /// block, pos is returned as is. Otherwise each helper's offsets are negated to get the
        /// origin that pos would have if it were that cell, and the first candidate that holds the
        /// start block's code wins: a spacer at field 2, row 1 looks back by -2, -1. If no
        /// candidate matches, pos comes back unchanged.
        /// </summary>
        protected BlockPos DefineStartPosition(BlockPos pos, List<SpacerHelper> availableBlocks, Block startBlock)
        {
            // This facing must match the one used when the spacers were placed, or the negated
            // offsets point to other positions.
            BlockFacing facingOfPlacement = BlockFacing.FromCode(startBlock.LastCodePart());
            BlockPos cloneblockpos = pos;
            if (Code.ToString() == startBlock.Code.ToString())
            {
                return cloneblockpos;
            }

            foreach (SpacerHelper item in availableBlocks)
            {
                BlockPos bp;
                if (item.Orientation == OrientationEnum.HORIZONTAL)
                {
                    bp = BlockPosCalculator.GetLeftToRightPositionHorizontal(-1 * item.Field, -1 * item.Row, facingOfPlacement, pos);
                }
                else
                {
                    bp = BlockPosCalculator.GetLeftToRightPositionVertical(-1 * item.Field, -1 * item.Row, facingOfPlacement, pos);
                }
                Block block = api.World.BlockAccessor.GetBlock(bp);
                // The whole code is compared, so a model in a different state or facing does not
                // match.
                if (block.Code.ToString() == startBlock.Code.ToString())
                {
                    cloneblockpos = bp;
                    break;
                }
            }

            return cloneblockpos;
        }

        /// <summary>
        /// Sets each helper cell, computed from blockPosStart and facing, to air (id 0). The origin
        /// cell is left to the caller.
        /// </summary>
        protected void RemoveHelperBlocks(BlockFacing facing, BlockPos blockPosStart, IWorldAccessor world, List<SpacerHelper> blocksToCheck)
        {
            blocksToCheck.ForEach(helper =>
            {
                BlockPos blockpos;
                if (helper.Orientation == OrientationEnum.HORIZONTAL)
                {
                    blockpos = BlockPosCalculator.GetLeftToRightPositionHorizontal(helper.Field, helper.Row, facing, blockPosStart);

                }
                else
                {
                    blockpos = BlockPosCalculator.GetLeftToRightPositionVertical(helper.Field, helper.Row, facing, blockPosStart);
                }
                world.BlockAccessor.SetBlock(0, blockpos);
            });
        }


        /// <summary>
        /// Only the model block, and only on the server, expands into spacers; a spacer that
        /// reaches this method fails the code check and does nothing.
        /// </summary>
        public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);
            if (world.Side.IsServer())
            {
                if (Code.ToString() == ModelBlock().Code.ToString())
                {
                    BlockFacing facingOfPlacement = BlockFacing.FromCode(ModelBlock().LastCodePart());
                    // CLONE gives each helper its resolved spacer block, and that block's Id is
                    // written at the computed position.
                    List<SpacerHelper> spacerHelpers = GenerateSpacerList(SpacerGeneratorEnum.CLONE);
                    spacerHelpers.ForEach(spacerHelper =>
                    {
                        // Each helper goes through the calculator of its own orientation, the same
                        // one that DefineStartPosition and RemoveHelperBlocks use to find it
                        // again.
                        if (spacerHelper.Orientation == OrientationEnum.VERTICAL)
                        {
                            PlaceBlockVertical(spacerHelper.Block, spacerHelper.Field, spacerHelper.Row, facingOfPlacement, blockPos, world);
                        }
                        else if (spacerHelper.Orientation == OrientationEnum.HORIZONTAL)
                        {
                            PlaceBlockHorizontal(spacerHelper.Block, spacerHelper.Field, spacerHelper.Row, facingOfPlacement, blockPos, world);
                        }
                    });
                    spacerHelpers.Clear();
                }
            }
        }

        /// <summary>
        /// Removing the model clears the whole structure: the start position is resolved (for the
        /// model this is blockPos itself), the origin cell is set to air, and then every spacer
        /// cell is. Unlike placement, this runs on both sides.
        /// </summary>
        public override void OnBlockRemoved(IWorldAccessor world, BlockPos blockPos)
        {
            base.OnBlockRemoved(world, blockPos);
            if (Code.ToString() == ModelBlock().Code.ToString())
            {
                BlockFacing facingOfPlacement = BlockFacing.FromCode(ModelBlock().LastCodePart());
                List<SpacerHelper> spacerHelpers = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);

                BlockPos blockpos = DefineStartPosition(blockPos, spacerHelpers, ModelBlock());
                // Offsets 0, 0 address the origin cell.
                BlockPos bp = BlockPosCalculator.GetLeftToRightPositionVertical(0, 0, facingOfPlacement, blockpos);
                world.BlockAccessor.SetBlock(0, bp);

                RemoveHelperBlocks(facingOfPlacement, blockpos, world, spacerHelpers);

            }
        }

        protected void PlaceBlockHorizontal(Block block, int addField, int addRow, BlockFacing facing, BlockPos blockPos, IWorldAccessor world)
        {
            BlockPos nextBlockPos = BlockPosCalculator.GetLeftToRightPositionHorizontal(addField, addRow, facing, blockPos);
            world.BlockAccessor.SetBlock(block.Id, nextBlockPos);
        }

        protected void PlaceBlockVertical(Block block, int addField, int addRow, BlockFacing facing, BlockPos blockPos, IWorldAccessor world)
        {
            BlockPos nextBlockPos = BlockPosCalculator.GetLeftToRightPositionVertical(addField, addRow, facing, blockPos);
            world.BlockAccessor.SetBlock(block.Id, nextBlockPos);
        }

        /// <summary>
        /// Lets other code map any cell to the model's position, using the same lookup as removal
        /// and interaction.
        /// </summary>
        public BlockPos FindStartPositionOfMultiblockByPos(BlockPos pos)
        {
            List<SpacerHelper> spacerHelpers = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);

            return DefineStartPosition(pos, spacerHelpers, ModelBlock());
        }

        public virtual string GetOpenedStateString()
        {
            return "opened";
        }

        /// <summary>
        /// Runs each behavior's OnBlockInteractStart in order. The first behavior that sets
        /// handling to anything but PassThrough stops the loop and makes this method return false,
        /// so later behaviors are not called. With no behaviors it returns true.
        /// </summary>
        protected virtual bool DoesBehaviorAllow(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            bool allowBehaviorExecution = true;
            foreach (BlockBehavior behavior in BlockBehaviors)
            {
                EnumHandling handling = EnumHandling.PassThrough;
                behavior.OnBlockInteractStart(world, byPlayer, blockSel, ref handling);
                if (handling != EnumHandling.PassThrough)
                {
                    allowBehaviorExecution = false;
                    break;
                }
            }

            return allowBehaviorExecution;
        }
    }
}
