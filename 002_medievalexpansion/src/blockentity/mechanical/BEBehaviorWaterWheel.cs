/*
 * Runs a water wheel as a mechanical-power rotor whose output depends on a mounted spin item and
 * how worn it is. Initialize reads the facing and the maximum durability, then registers three
 * server-side timers. The 0.5 s timer wears the spin down while the wheel actually turns. The 1 s
 * timer marks the entity dirty so clients get durability and power. The 2 s timer has the shared
 * helper update power, or zeroes it once durability reaches 1. Players mount and repair the spin
 * through OnInteract, and the client picks a damage-stage shape from the synced durability.
 */
using System;
using System.Linq;
using System.Text;
using gates.src;
using gates.src.util;
using medievalexpansion.src.interfaces;
using medievalexpansion.src.model;
using medievalexpansion.src.util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent.Mechanics;

namespace medievalexpansion.src.blockentity.mechanical
{
    public class BEBehaviorWaterWheel : BEBehaviorMPRotor
    {
        /// <summary>
        /// In-game hour of the last applied wear step; the next step needs at least
        /// durabilityCheckInterval hours since then.
        /// </summary>
        private double runningTotalHours;
        /// <summary>
        /// Rotor angle seen at the previous 0.5 s tick, which isRotating compares against to tell
        /// whether the wheel moved.
        /// </summary>
        private float lastTickAngleRad;

        private readonly string spinName = "waterwheelspin-oak";
        private readonly AssetLocation nothing = new("game:block/basic/nothing.json");
        private int defaultDurability = 1;
        private float configuredDamageModifier = 1;
        /// <summary>
        /// -1 means not set yet, and Initialize replaces any value at or below 0 with the maximum;
        /// during play it never drops below 1, and 1 is the broken state.
        /// </summary>
        private float durability = -1;
        /// <summary>
        /// Measured in game hours, so wear is applied at most about once per in-game minute (0.016
        /// h is about 0.96 min) and at most once per 0.5 s tick.
        /// </summary>
        private float durabilityCheckInterval = 0.016f;
        private float damagePerTick = 1f;

        /// <summary>
        /// Set once a spin item is mounted; IsComplete returns it, and without it no power is
        /// emitted and no spin shape is drawn.
        /// </summary>
        public bool hasSpin = false;
        public float lastAngleRad = 0;
        public WaterwheelPower power;
        public BlockFacing Facing { get; private set; }
        public BlockPos overshotDropParticlePos;
        public BlockPos overshotSplashpParticlePos;
        public BlockPos undershotSplashParticlePos;
        public BlockPos breastshotDownParticlePos;

        protected override AssetLocation Sound => null;
        protected override float Resistance => 0.4f;
        protected override double AccelerationFactor => 0.5D;
        /// <summary>
        /// Scales the rotor's target speed by the power setting, e.g. PowerSetting 50 gives 0.5.
        /// </summary>
        protected override float TargetSpeed => 0.01f * power.PowerSetting;
        protected override float TorqueFactor => power.TorqueFactor;

        public BEBehaviorWaterWheel(BlockEntity blockentity) : base(blockentity)
        {
        }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            // Falls back to north when the side variant holds no valid facing code.
            Facing = BlockFacing.FromCode(Block.Variant["side"]);

            if (Facing == null)
            {
                Facing = BlockFacing.NORTH;
            }


            // A value above 1, for example one restored by FromTreeAttributes, skips the lookup of
            // the spin item's durability.
            if (defaultDurability <= 1)
            {
                defaultDurability = api.World.GetItem(new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + spinName)).Durability;
            }
            // Covers the unset -1, a missing saved value (read as 0) and a saved value above the
            // maximum.
            if (durability <= 0 || durability > defaultDurability)
            {
                durability = defaultDurability;
            }

            
            base.Initialize(api, properties);

            if (power == null)
            {
                power = new WaterwheelPower();
            }

            if (api.Side == EnumAppSide.Server)
            {   
                // Only the server reads the configured wear modifier; a value of 0 or less turns
                // wear off, and clients receive the value through the tree attributes.
                configuredDamageModifier = WaterwheelHelper.Instance((ICoreServerAPI)api).WaterwheelDamageModifier;
            }

            // The listeners are registered on both sides, but each callback checks the side and
            // does nothing on the client.
            Blockentity.RegisterGameTickListener(OnServerTickAngleSync, 500); // every 0.5 sec
            Blockentity.RegisterGameTickListener(OnServerTickClientSync, 1000); // every 1 sec
            Blockentity.RegisterGameTickListener(OnServerTick, 2000); // every 2 sec

            // Particle spots are fixed offsets from the spin's centre, computed once here so that
            // they follow Facing.
            var centerpos = WaterwheelHelper.CalculateSpinPosition(Position, Facing);
            overshotSplashpParticlePos = BlockPosCalculator.GetLeftToRightPositionVertical(-1, -1, Facing, centerpos);
            overshotDropParticlePos = BlockPosCalculator.GetLeftToRightPositionVertical(-1, 1, Facing, centerpos);
            undershotSplashParticlePos = BlockPosCalculator.GetLeftToRightPositionVertical(1, -1, Facing, centerpos);
            breastshotDownParticlePos = BlockPosCalculator.GetLeftToRightPositionVertical(-1, 0, Facing, centerpos);
        }

        private void OnServerTickAngleSync(float tick)
        {
            if (Api.Side.IsServer() && configuredDamageModifier > 0)
            {
                // Wear needs enough elapsed game time, a positive power setting and real movement.
                // Example: with modifier 1.5 each step removes 1.5, so a wheel at 2 drops to 0.5
                // and is clamped back to 1.
                if (Api.World.Calendar.TotalHours - runningTotalHours >= durabilityCheckInterval && power.PowerSetting > 0 && isRotating())
                {
                    durability -= damagePerTick * configuredDamageModifier;
                    
                    if (durability < 1)
                    {
                        durability = 1;
                    }
                    runningTotalHours = Api.World.Calendar.TotalHours;
                }
                // Recorded on every tick, even when no wear was applied, so isRotating always
                // compares against the previous tick.
                lastTickAngleRad = AngleRad;
            }
        }
        private bool isRotating()
        {
            var diff = AngleRad - lastTickAngleRad;
            // Movement counts only when the angle changed by more than 0.001 rad since the last
            // angle tick and the network speed is above 0.001.
            return (diff > 0.001f || diff < -0.001f ) && network.Speed > 0.001f;
        }

        private void OnServerTickClientSync(float tick)
        {
            if (Api.Side == EnumAppSide.Server)
            {
                Blockentity.MarkDirty();
            }
        }
        private void OnServerTick(float tick)
        {
            if (Api.Side == EnumAppSide.Server)
            {
                if (!IsComplete)
                {
                    return;
                }

                // Above 1 the helper updates power for this facing; at 1 the wheel is broken and
                // gives neither speed nor torque until it is repaired.
                if (durability > 1)
                {
                    WaterwheelHelper.Instance((ICoreServerAPI)Api).EmitPowerSetting(this, Facing, power);
                }
                else
                {
                    power.PowerSetting = 0f;
                    power.TorqueFactor = 0f;
                }
            }
        }

        protected override void updateShape(IWorldAccessor worldForResolve)
        {
            if (worldForResolve.Side == EnumAppSide.Client && Block != null)
            {
                if (hasSpin)
                {
                    AssetLocation loc;

                    // Stages are intact at 75% and up, light damage at 25–74%, heavy damage above
                    // 1%, and destroyed otherwise; e.g. 300 of 1200 is 25% and picks the
                    // light-damage shape.
                    if (GetDurabilityPercantage() >= 75)
                        loc = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-spin.json");
                    else if (GetDurabilityPercantage() >= 25)
                        loc = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-spin-ldmg.json");
                    else if (GetDurabilityPercantage() > 1)
                        loc = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-spin-hdmg.json");
                    else if (GetDurabilityPercantage() <= 1)
                        loc = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-spin-destr.json");
                    else
                    {
                        // Reached only when every comparison fails, which for a float means the
                        // percentage is NaN.
                        Api?.Logger.VerboseDebug("Durability problem on Waterwheel, no durability calculation available, loading default shape");
                        loc = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-spin.json");
                    }
                       

                    var rotateY = EmitRotationOfShape();
                    Shape = new CompositeShape() { Base = loc, rotateY = rotateY };
                    

                }
                else
                {
                    // Without a spin, no rotor shape is drawn.
                    Shape = null;   
                }
            }
        }

        private float EmitRotationOfShape()
        {
            // Facing indices 0, 1 and 2 turn the shape by 0, -90 and -180 degrees; any other index
            // gives 90.
            switch (BlockFacing.FromCode(Block.Variant["side"]).Index)
            {
                case 0:
                    return 0f;
                case 1:
                    return -90f;
                case 2:
                    return -180f;
                default:
                    return 90f;
            }
        }

        /// <summary>
        /// Repair is allowed whenever durability is below the maximum, broken or not, while
        /// RequiresRepair means durability is at the floor of 1.
        /// </summary>
        public bool CanRepair => durability < defaultDurability;
        public bool RequiresRepair => durability <= 1;
        public bool IsComplete => hasSpin;


        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!IsComplete)
            {
                var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
                if (!slot.Empty)
                {
                    TryAddWheel(slot);
                }
            }
            // CanRepair is checked after TryAddWheel, so a sneaking player can mount and repair in
            // one interaction; the method always reports the interaction as handled.
            if (CanRepair)
            {
                if (byPlayer.Entity.Controls.Sneak)
                {
                    var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
                    if (!slot.Empty)
                    {
                        TryRepair(slot);
                    }
                }
            }
            return true;

        }
        private void TryRepair(ItemSlot slot)
        {
            // Only items whose attributes set canRepairConstructions count. Each use consumes one
            // item and adds repairDurability (500 when missing), capped at the maximum.
            if (slot.Itemstack.Item != null && slot.Itemstack.Item.Attributes != null && slot.Itemstack.Item.Attributes["canRepairConstructions"].AsBool(false))
            {
                durability += slot.Itemstack.Item.Attributes["repairDurability"].AsInt(500);
                if (durability > defaultDurability)
                {
                    durability = defaultDurability;
                }
                slot.TakeOut(1);
                slot.MarkDirty();
            }
        }
        private void TryAddWheel(ItemSlot slot)
        {
            if (!hasSpin && slot.Itemstack.Collectible.Code.Path == spinName)
            {
                // A worn spin keeps its wear: the stack's own durability attribute is used, or the
                // item's maximum when the attribute is absent.
                durability = slot.Itemstack.Attributes.GetInt("durability", slot.Itemstack.Item.GetMaxDurability(slot.Itemstack));
                defaultDurability = slot.Itemstack.Collectible.GetMaxDurability(slot.Itemstack);
                slot.TakeOut(1);
                slot.MarkDirty();
                hasSpin = true;
                // Marks the entity dirty so clients learn of the spin and draw it.
                Blockentity.MarkDirty();
            }

        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
        {
            // Power values load only into an existing power instance; the other fields always
            // load, reading false or 0 when missing.
            if (power != null)
            {
                power.type = (WaterwheelType)tree.GetInt("type", 0);
                power.PowerSetting = tree.GetFloat("p");
                power.TorqueFactor = tree.GetFloat("t");
            }
            hasSpin = tree.GetBool("hasSpin");
            durability = tree.GetFloat("durability");
            configuredDamageModifier = tree.GetFloat("configuredDamageModifier");
            defaultDurability = tree.GetInt("defaultDurability");

            base.FromTreeAttributes(tree, world);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            tree.SetInt("type", (int)power.type);
            tree.SetFloat("durability", durability);
            tree.SetFloat("configuredDamageModifier", configuredDamageModifier);
            tree.SetInt("defaultDurability", defaultDurability);
            tree.SetFloat("p", power.PowerSetting);
            tree.SetFloat("t", power.TorqueFactor);
            tree.SetBool("hasSpin", hasSpin);
            base.ToTreeAttributes(tree);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            if (!IsComplete)
            {
                sb.AppendLine(Lang.Get(Block.Code.Domain + ":waterwheel-requires-gear"));
            }
            else
            {
                if (RequiresRepair)
                {
                    sb.AppendLine(Lang.Get(Block.Code.Domain + ":waterwheel-requires-repair"));
                }
                else
                {
                    // Shows durability as a truncated percentage and efficiency as the truncated
                    // power setting.
                    sb.AppendLine(Lang.Get(Block.Code.Domain + ":waterwheel-durability", (int)GetDurabilityPercantage()));
                    sb.AppendLine(Lang.Get(Block.Code.Domain + ":waterwheel-efficiency", (int)power.PowerSetting));
                }

                sb.AppendLine(Lang.Get(Block.Code.Domain + ":waterwheel-typ", Lang.Get(Block.Code.Domain + ":waterwheel-typ-" + power.type.ToString().ToLower())));
            }
        }

        private float GetDurabilityPercantage()
        {
            // A maximum of 1 reads as 100% and the broken floor of 1 reads as 0%; otherwise float
            // division is used, e.g. 900 of 1200 gives 75.
            if (defaultDurability == 1) return 100;
            else if (durability == 1) return 0;
            else return durability / defaultDurability * 100;
        }

        internal void DropSpin(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
        {
            if (hasSpin)
            {

                var waterSpinItem = Api.World.GetItem(new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + spinName));
                var itemstack = new ItemStack(waterSpinItem, 1);
                // Spawns a fresh spin item at the block's centre and then gives it the wheel's
                // wear.
                var entityItemSpin = Api.World.SpawnItemEntity(itemstack, Blockentity.Pos.ToVec3d().Add(0.5, 0.5, 0.5));
                if (entityItemSpin != null)
                {
                    // Damage is the item's maximum minus the rounded durability, e.g. 1200 − 900 =
                    // 300.
                    var damage = waterSpinItem.Durability - Convert.ToInt32(durability);
                    EntityItem entityitem = entityItemSpin as EntityItem;
                    entityitem.Itemstack.Item.DamageItem(world, byPlayer.Entity, entityitem.Slot, damage);
                }

                // The flag is cleared even when no item entity was spawned.
                hasSpin = false;
            }
        }
    }
}
