/*
 * Pileable item whose pile block is grasicemixpile in the mod's asset domain.
 */
using gates.src;

using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace medievalexpansion.src.item
{
    public class ItemGrasIceMix : ItemPileable
    {
        protected override AssetLocation PileBlockCode => new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "grasicemixpile");
    }

}
