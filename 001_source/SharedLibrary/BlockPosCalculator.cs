/*
 * Computes block positions on a horizontal grid laid out relative to a facing, and checks whether
 * such a grid is empty. GetBlocksAvailableHorizontal uses GetLeftToRightPositionHorizontal to find
 * the grid's far corner, then scans every block between the selected position and that corner.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace SharedLibrary
{
    public class BlockPosCalculator
    {
        /// <summary>
        /// Moves addrow blocks along the facing and then addField blocks to the right of it. For
        /// example, NORTH with addField 2 and addrow 1 goes one block north, then two east.
        /// </summary>
        public static BlockPos GetLeftToRightPositionHorizontal(int addField, int addrow, BlockFacing facing, BlockPos blockPos)
        {
            if (facing == BlockFacing.NORTH)
            {
                var currentPos = blockPos.NorthCopy(addrow);
                return currentPos.EastCopy(addField);
            }
            if (facing == BlockFacing.EAST)
            {
                var currentPos = blockPos.EastCopy(addrow);
                return currentPos.SouthCopy(addField);
            }
            if (facing == BlockFacing.SOUTH)
            {
                var currentPos = blockPos.SouthCopy(addrow);
                return currentPos.WestCopy(addField);
            }
            else
            {
                var currentPos = blockPos.WestCopy(addrow);
                return currentPos.NorthCopy(addField);
            }
        }

        public static bool GetBlocksAvailableHorizontal(int fields, int rows, BlockFacing facing, BlockPos selectedPos,
            IWorldAccessor world)
        {
            bool available = true;
            BlockPos start = selectedPos;
            BlockPos end = selectedPos;
            // Subtracting one makes the offsets inclusive: 3 fields by 2 rows gives offsets 2 and
            // 1, so a 1 by 1 grid checks only selectedPos.
            end = GetLeftToRightPositionHorizontal(fields - 1, rows - 1, facing, selectedPos);

            world.BlockAccessor.WalkBlocks(start, end, (block, x, y, z) =>
            {
                // Any block with a nonzero id marks the area unavailable; the walk still visits
                // the remaining blocks.
                if (block.Id != 0)
                {
                    available = false;
                }
            });

            return available;
        }
    }
}
