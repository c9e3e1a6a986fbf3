/*
 * Compares BlockPos values: true when == holds, false when exactly one is null, otherwise equal
 * only if X, Y and Z all match; hashing defers to BlockPos itself.
 */
using System.Collections.Generic;

using Vintagestory.API.MathTools;

namespace medievalexpansion.src.util
{
    class BlockPosComparer : IEqualityComparer<BlockPos>
    {
        public bool Equals(BlockPos objA, BlockPos objB)
        {
            if (objA == objB)
                return true;
            else if (objA == null || objB == null)
                return false;
            else
                return objA.X == objB.X && objA.Y == objB.Y && objA.Z == objB.Z;
        }

        public int GetHashCode(BlockPos pos)
        {
            return pos.GetHashCode();
        }
    }
}
