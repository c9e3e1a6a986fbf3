/*
 * Maps field and row offsets to world positions relative to a facing, and tests whether the box
 * they cover holds only blocks with id 0. Rows run along the facing and fields run toward its
 * clockwise side.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace SharedLibrary
{
    public class BlockPosCalculator
    {
        /// <summary>
        /// For example, facing NORTH with field 2 and row 1 lands one block north and two blocks
        /// east of blockPos. Any facing other than NORTH, EAST or SOUTH is treated as WEST.
        /// </summary>
        public static BlockPos GetLeftToRightPositionHorizontal(int addField, int addrow, BlockFacing facing, BlockPos blockPos)
        {
            BlockPos returnPos;

            if (facing == BlockFacing.NORTH)
            {
                returnPos = blockPos.NorthCopy(addrow);
                return returnPos.EastCopy(addField);

            }
            else if (facing == BlockFacing.EAST)
            {
                returnPos = blockPos.EastCopy(addrow);
                return returnPos.SouthCopy(addField);
            }
            else if (facing == BlockFacing.SOUTH)
            {
                returnPos = blockPos.SouthCopy(addrow);
                return returnPos.WestCopy(addField);
            }
            else //West
            {
                returnPos = blockPos.WestCopy(addrow);
                return returnPos.NorthCopy(addField);
            }

        }

        public static  bool GetBlocksAvailableHorizontal(int fields, int rows, BlockFacing facing, BlockPos selectedPos, IWorldAccessor world)
        {
            bool available = true;
            BlockPos startPos = selectedPos;

            BlockPos endPos = selectedPos;

            // Counts become last indexes, so 3 fields by 2 rows walks the box up to field 2, row
            // 1. Any non-zero block id inside it makes the result false.
            endPos = GetLeftToRightPositionHorizontal(fields - 1, rows - 1, facing, selectedPos);

            world.BlockAccessor.WalkBlocks(startPos, endPos, (block, x, y, z) =>
            {
                if (block.Id != 0)
                {
                    available = false;
                }


            });
            return available;
        }
    }
}
