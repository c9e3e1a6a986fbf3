/*
 * Item whose held-item tooltip adds repair details read from its JSON attributes.
 */
using System.Text;

using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace medievalexpansion.src.item
{
    public class ItemRepairKit : Item
    {
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            dsc.AppendLine();
            // Without attributes only the base text and a blank line show; a missing
            // canRepairConstructions counts as false.
            if (this.Attributes != null)
            {
                dsc.AppendLine(Lang.Get("medievalexpansion:restore-durability", Attributes["repairDurability"].AsInt()));
                if (Attributes["canRepairConstructions"].AsBool(false))
                {
                    dsc.AppendLine(Lang.Get("medievalexpansion:can-repair-constructions"));
                }
            }
        }
    }
}
