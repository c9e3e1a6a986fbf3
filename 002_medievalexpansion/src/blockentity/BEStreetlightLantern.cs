/*
 * Adds no members, so this block entity acts as a plain BlockEntity.
 */
using Vintagestory.API.Common;

namespace medievalexpansion.src.blockentity
{
    public class BEStreetlightLantern : BlockEntity
    {
    }
}
