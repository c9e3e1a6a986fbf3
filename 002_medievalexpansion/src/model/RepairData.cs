/*
 * One queued Repairer job: the original block, its ID and position.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.model
{
    public class RepairData
    {
        public int Id;
        public Block OldBlock;
        public BlockPos Pos;
    }
}
