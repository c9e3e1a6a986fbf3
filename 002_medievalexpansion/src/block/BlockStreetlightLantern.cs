/*
 * Adds no members, so this block acts as a plain Block.
 */
using Vintagestory.API.Common;

namespace medievalexpansion.src.block
{
    public class BlockStreetlightLantern : Block
    {
    }
}
