/*
 * Harmony patch on BlockEntityContainer.GetPerishRate. The prefix returns true, so the original
 * method always runs. The postfix then multiplies its result by GetRefrigeBonus when the
 * container's room has no exits or fewer skylight blocks than non-skylight blocks, and a
 * registered refrigeration position inside that room holds a block entity with
 * BEBehaviorRoomRefridge.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using medievalexpansion.src.busineslogic;
using Newtonsoft.Json.Linq;

namespace medievalexpansion.src.blockentity.harmony
{
    [HarmonyPatch(typeof(BlockEntityContainer), "GetPerishRate")]
    public class BlockEntityContainer_Harmony_PerishRate
    {
        [HarmonyPrefix]
        static bool Prefix(BlockEntityContainer __instance, ref float __result)
        {
            return true;
        }
        [HarmonyPostfix]
        static void Postfix(ref float __result, BlockEntityContainer __instance)
        {
            RoomRegistry roomReg = __instance.Api.ModLoader.GetModSystem<RoomRegistry>(true);

            Room room = roomReg.GetRoomForPosition(__instance.Pos);
            if (room != null && (room.ExitCount == 0 || room.SkylightCount < room.NonSkylightCount))
            {
                // Find returns the first registered position inside the room's bounds, so with
                // several refrigerators in one room only that one's bonus is applied.
                var roomRefridgPos = RoomRefridgePositionManager.Instance().RoomRefridgerPosition.Find(pos => room.Location.Contains(pos));
                if (roomRefridgPos != null)
                {
                    BEBehaviorRoomRefridge roomRefridge = __instance.Api.World.BlockAccessor.GetBlockEntity(roomRefridgPos)?.GetBehavior<BEBehaviorRoomRefridge>();
                    if (roomRefridge != null)
                    {
                        __result = __result * roomRefridge.GetRefrigeBonus();
                    }
                }          
            }
        }
    }
    
}
