/*
 * Registers the mod's block, block-entity, block-entity-behavior and item classes under string
 * names on both sides, then applies Harmony patches once per process. The client side creates the
 * RoomRefridgePositionManager singleton and disposes it when the player leaves the world. The
 * server side creates the Repairer, has the FileManager write default general config and power
 * data, creates the same position manager, and disposes these singletons together with
 * WaterwheelHelper at the shutdown run phase.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using medievalexpansion.src.busineslogic;
using medievalexpansion.src.block;
using medievalexpansion.src.blockentity;
using medievalexpansion.src.item;
using medievalexpansion.src.util;
using medievalexpansion.src.interfaces;
using gates.src.block;
using gates.src.blockentity;
using medievalexpansion.src.blockentity.mechanical;
using medievalexpansion.src.block.mechanical;

namespace gates.src
{
    public class MedievalExpansionMod : ModSystem
    {
        /// <summary>
        /// ASSET_DOMAIN is computed once from MOD_ID when the class initializes, giving
        /// "medievalexpansion:". Reassigning MOD_ID later does not change it, and asset locations
        /// elsewhere are built as ASSET_DOMAIN plus a path.
        /// </summary>
        public static string MOD_ID = "medievalexpansion";
        public static string ASSET_DOMAIN = MOD_ID + ":";
        private ICoreServerAPI sapi;

        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            // Start runs on both client and server, so every registration exists on each side.
            // Asset JSON refers to the registered string, not to the C# type, so changing a string
            // breaks the blocks or items that use it, while renaming a type does not.
            api.RegisterBlockClass("BlockGrasIceMixPile", typeof(BlockGrasIceMixPile));
            api.RegisterBlockEntityClass("BEGrasIceMixPile", typeof(BEGrasIceMixPile));
            api.RegisterBlockEntityBehaviorClass("BEBehaviorRoomRefridge", typeof(BEBehaviorRoomRefridge));
            api.RegisterBlockClass("BlockFireBrazier", typeof(BlockFireBrazier));
            api.RegisterBlockEntityClass("BEFireBrazier", typeof(BEFireBrazier));
            api.RegisterBlockClass("Portcullis", typeof(Portcullis));
            api.RegisterBlockEntityClass("PortcullisEntity", typeof(PortcullisEntity));
            api.RegisterBlockClass("Gate", typeof(Gate));
            api.RegisterBlockEntityClass("GateEntity", typeof(GateEntity));
            api.RegisterBlockClass("Drawbridge", typeof(Drawbridge));
            api.RegisterBlockEntityClass("DrawbridgeEntity", typeof(DrawbridgeEntity));
            api.RegisterBlockClass("FloorPlate", typeof(FloorPlate));
            api.RegisterBlockEntityClass("FloorPlateEntity", typeof(FloorPlateEntity));
            api.RegisterBlockClass("Streetlight", typeof(Streetlight));
            api.RegisterBlockClass("BlockStreetLightLantern", typeof(BlockStreetlightLantern));
            api.RegisterBlockEntityClass("BEStreetLightLantern", typeof(BEStreetlightLantern));

            api.RegisterBlockClass("WaterWheel", typeof(WaterWheel));
            api.RegisterBlockEntityClass("BEWaterWheel", typeof(BEWaterWheel));
            api.RegisterBlockEntityBehaviorClass("BEBehaviorWaterWheel", typeof(BEBehaviorWaterWheel));
            api.RegisterBlockClass("WaterWheelPenstock", typeof(WaterWheelPenstock));
            api.RegisterBlockEntityClass("BEWaterWheelPenstock", typeof(BEWaterWheelPenstock));
            api.RegisterBlockEntityBehaviorClass("BEBehaviorWaterWheelPenstock", typeof(BEBehaviorWaterWheelPenstock));

            api.RegisterItemClass("ItemRepairKit", typeof(ItemRepairKit));
            api.RegisterItemClass("ItemGrasIceMix", typeof(ItemGrasIceMix));

            api.World.Logger.Event("Medieval Expansion Mod v3.8.1 loading");
            var harmony = new Harmony("de.syvolor.medievalexpansion.patch356");
            // In singleplayer the client and server share one process and both call Start. The
            // HasAnyPatches check on this id keeps PatchAll from applying the same patches a
            // second time.
            if (!Harmony.HasAnyPatches(harmony.Id)) harmony.PatchAll();
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            RoomRefridgePositionManager.Instance();
            
            api.Event.LeftWorld += OnWorldLeft;
        }

        private void OnWorldLeft()
        {
            RoomRefridgePositionManager.Dispose();
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;

            Repairer.Create(api);
            FileManager.Instance(api).CreateDefaultGeneralConfig();
            FileManager.Instance(api).CreateDefaultPowerData();

            RoomRefridgePositionManager.Instance();

            // When shutting down
            sapi.Event.ServerRunPhase(EnumServerRunPhase.Shutdown, OnShutDown);
            
        }

        /// <summary>
        /// Releases the server-side singletons. RoomRefridgePositionManager is also disposed from
        /// the client's LeftWorld handler.
        /// </summary>
        private void OnShutDown()
        {
            Repairer.Dispose();
            FileManager.Dispose();
            WaterwheelHelper.Dispose();
            RoomRefridgePositionManager.Dispose();
        }

        private void Patch300(ICoreAPI api)
        {
            Patcher patcher = new Patcher(api);
            patcher.WritePatch300();
        }
    }
}
