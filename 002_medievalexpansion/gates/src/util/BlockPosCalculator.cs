/*
 * Converts grid offsets that are relative to a block facing into world positions. Field steps go
 * to the right of the facing (north→east, east→south, south→west, west→north), row steps go along
 * the facing, and height steps go up. The three variants combine these axes differently, and every
 * branch uses the Copy methods, so the passed position is never modified.
 */
using Vintagestory.API.MathTools;

namespace gates.src.util
{
    public class BlockPosCalculator
    {
        /// <summary>
        /// Example: facing NORTH, addField 2, addrow 1, addHeight 3 gives the position 3 blocks up,
        /// 1 block north and 2 blocks east of blockPos. Any facing other than NORTH, EAST or SOUTH,
        /// including UP and DOWN, falls into the west branch.
        /// </summary>
        public static BlockPos GetLeftToRightPositionVerticalAndHorizontal(int addField, int addrow, int addHeight, BlockFacing facing, BlockPos blockPos)
        {
            BlockPos positionNext = blockPos.UpCopy(addHeight);
            if (facing == BlockFacing.NORTH)
            {
                positionNext = positionNext.NorthCopy(addrow);
                return positionNext.EastCopy(addField);
            }
            else if (facing == BlockFacing.EAST)
            {
                positionNext = positionNext.EastCopy(addrow);
                return positionNext.SouthCopy(addField);
            }
            else if (facing == BlockFacing.SOUTH)
            {
                positionNext = positionNext.SouthCopy(addrow);
                return positionNext.WestCopy(addField);
            }
            else
            {
                positionNext = positionNext.WestCopy(addrow);
                return positionNext.NorthCopy(addField);
            }
        }
        public static BlockPos GetLeftToRightPositionVertical(int addField, int addHeight, BlockFacing facing, BlockPos blockPos)
        {
            BlockPos positionNext = blockPos.UpCopy(addHeight);
            if (facing == BlockFacing.NORTH)
            {
                return positionNext.EastCopy(addField);
            }
            else if (facing == BlockFacing.EAST)
            {
                return positionNext.SouthCopy(addField);
            }
            else if (facing == BlockFacing.SOUTH)
            {
                return positionNext.WestCopy(addField);
            }
            else
            {
                return positionNext.NorthCopy(addField);
            }
        }
        /// <summary>
        /// Same as the combined variant without the upward step, so the result stays on blockPos's
        /// Y level.
        /// </summary>
        public static BlockPos GetLeftToRightPositionHorizontal(int addField, int addrow, BlockFacing facing, BlockPos blockPos)
        {
            BlockPos positionNext;

            if (facing == BlockFacing.NORTH)
            {
                positionNext = blockPos.NorthCopy(addrow);
                return positionNext.EastCopy(addField);
            }
            else if (facing == BlockFacing.EAST)
            {
                positionNext = blockPos.EastCopy(addrow);
                return positionNext.SouthCopy(addField);
            }
            else if (facing == BlockFacing.SOUTH)
            {
                positionNext = blockPos.SouthCopy(addrow);
                return positionNext.WestCopy(addField);
            }
            else
            {
                positionNext = blockPos.WestCopy(addrow);
                return positionNext.NorthCopy(addField);
            }
        }
    }
}
