/*
 * Computes waterwheel power from the water around a wheel. A lazily created singleton loads
 * per-type limits and the damage multiplier through FileManager when Instance(api) runs with no
 * API bound; Dispose unbinds the API so the next Instance(api) reloads them. EmitPowerSetting
 * finds the spin position, classifies the wheel by nearby water and penstocks, sums per-block
 * water strength over a type-specific area, divides by three, caps at the type's MaxStrength and
 * sets the torque factor from the count of blocks that delivered strength.
 */
using gates.src.util;
using medievalexpansion.src.blockentity.mechanical;
using medievalexpansion.src.busineslogic;
using medievalexpansion.src.model;
using medievalexpansion.src.util;
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace medievalexpansion.src.interfaces
{
    public sealed class WaterwheelHelper
    {
        private static Lazy<WaterwheelHelper> instance = new Lazy<WaterwheelHelper>(() => new WaterwheelHelper());

        private Dictionary<WaterwheelType, WaterwheelPowerData> powerDataDict = new Dictionary<WaterwheelType, WaterwheelPowerData>();
        private float waterwheelDamageModifier = 1f;

        private ICoreServerAPI serverAPI;

        public static WaterwheelHelper Instance(ICoreServerAPI api)
        {
            WaterwheelHelper helper = instance.Value;
            // Config is read only when no API is bound, so it is loaded once per bind; after
            // Dispose the next call rereads both files.
            if (helper.serverAPI == null)
            {
                helper.serverAPI = api;
                helper.powerDataDict = FileManager.Instance(api).LoadWaterwheelsPowerData();
                helper.waterwheelDamageModifier = FileManager.Instance(api).LoadGeneralConfig().WaterWheelDamageMultiplier;
            }
            return helper;

        }

        /// <summary>
        /// Returns the shared instance without binding anything; before any Instance(api) call its
        /// power data is empty and the multiplier is 1.
        /// </summary>
        public static WaterwheelHelper Instance()
        {
            return instance.Value;
        }

        public static void Dispose()
        {
            // Only the API is cleared; the loaded power data and multiplier stay.
            if(instance != null && instance.Value != null)
            {
                instance.Value.serverAPI = null;
            }
        }

        public float WaterwheelDamageModifier
        {
            get { return waterwheelDamageModifier; }
        }

        /// <summary>
        /// Returns the neighbour one block in the facing direction for indexes 0 to 3 (north, east,
        /// south, west); any other facing, such as up or down, falls back to north.
        /// </summary>
        public static BlockPos CalculateSpinPosition(BlockPos blockposition, BlockFacing facing)
        {
            switch (facing.Index)
            {
                case 0:
                    return blockposition.NorthCopy(1);
                case 1:
                    return blockposition.EastCopy(1);
                case 2:
                    return blockposition.SouthCopy(1);
                case 3:
                    return blockposition.WestCopy(1);
            }
            return blockposition.NorthCopy(1);
        }

        private WaterwheelType DetectType(BlockPos spinPosition, BlockFacing facing)
        {
            // The first probe sits at offset (-2, 0) from the spin position in the frame
            // BlockPosCalculator builds from the facing; water above level 1 there marks a
            // breastshot wheel.
            BlockPos liquidPosition = BlockPosCalculator.GetLeftToRightPositionVertical(-2, 0, facing, spinPosition);

            Block liquidBlock = serverAPI.World.BlockAccessor.GetBlock(liquidPosition);

            // check for breastshot wheel
            if (liquidBlock.Code.Path.StartsWith("water-") && liquidBlock.LiquidLevel > 1)
            {
                // Breastshot is tested first, so it wins even when a penstock would also qualify
                // the wheel as overshot.
                return WaterwheelType.BREASTSHOT;
            }

            BlockPos upperMiddlePenstockPosition = BlockPosCalculator.GetLeftToRightPositionVertical(0, 2, facing, spinPosition);
            BlockPos upperLeftPenstockPosition = BlockPosCalculator.GetLeftToRightPositionVertical(-2, 2, facing, spinPosition);

            // A wheel is overshot when the penstock at (0, 2) ends with the clockwise facing code
            // or the one at (-2, 2) ends with the counterclockwise code; otherwise it counts as
            // undershot.
            Block upperMiddlePenstock = serverAPI.World.BlockAccessor.GetBlock(upperMiddlePenstockPosition);
            Block upperLeftPenstock = serverAPI.World.BlockAccessor.GetBlock(upperLeftPenstockPosition);

            // check for overshoot wheel
            if ((upperMiddlePenstock.Code.Path.StartsWith("waterwheelpenstock-") && upperMiddlePenstock.Code.Path.EndsWith(facing.GetCW().Code)) ||
                (upperLeftPenstock.Code.Path.StartsWith("waterwheelpenstock-") && upperLeftPenstock.Code.Path.EndsWith(facing.GetCCW().Code)))
                return WaterwheelType.OVERSHOT;

            return WaterwheelType.UNDERSHOT; // default
        }

        private float CheckLimit(float current, float max)
        {
            return (current > max) ? max : current;
        }

        /// <summary>
        /// Fills power for the wheel at the behavior's position: type, summed strength divided by
        /// three, capped at the type's MaxStrength, and the torque factor from the number of blocks
        /// that delivered strength.
        /// </summary>
        public void EmitPowerSetting(BEBehaviorWaterWheel blockEntityBehavior, BlockFacing facing, WaterwheelPower power)
        {
            BlockPos spinPos = CalculateSpinPosition(blockEntityBehavior.GetPosition(), facing);
            // The clockwise side is the flow direction sloped water must have to count in
            // GetWaterStrength.
            BlockFacing leftToRightFacing = facing.GetCW();
            power.type = DetectType(spinPos, facing);
            WaterwheelPowerData currentPowerData;
            power.effectiveBlocks = 0;
            powerDataDict.TryGetValue(power.type, out currentPowerData);
            if (power.type == WaterwheelType.OVERSHOT)
            {
                // Overshot samples the column at side offset -1 from height 1 down to -1.
                EmitPowerSetting(power, spinPos, facing, leftToRightFacing, startX: -1, startY: 1, endX: -1, endY: -1);
                power.PowerSetting = (power.PowerSetting != 0 ? power.PowerSetting / 3 : 0);
            }
            else if (power.type == WaterwheelType.BREASTSHOT)
            {
                // we will use this impuls in average with all other water blocks
                BlockPos firstLiquidBlockPos = BlockPosCalculator.GetLeftToRightPositionVertical(-1, 0, facing, spinPos);
                // Breastshot adds the block at (-1, 0) on top of the bottom row, so up to four
                // blocks feed a sum that is still divided by three.
                power.PowerSetting += GetWaterStrength(serverAPI.World.BlockAccessor.GetBlock(firstLiquidBlockPos), leftToRightFacing);
                if(power.PowerSetting > 0)
                {
                    power.effectiveBlocks = 1;
                }
                EmitPowerSetting(power, spinPos, facing, leftToRightFacing, startX: -1, startY: -1, endX: 1, endY: -1);
                power.PowerSetting = (power.PowerSetting != 0 ? power.PowerSetting / 3 : 0);
            }
            else // UNDERSHOT
            {
                // Example: three still water blocks of level 6 under an undershot wheel give 25
                // each, 75 in total, 25 after dividing by three, below the default cap of 30.
                EmitPowerSetting(power, spinPos, facing, leftToRightFacing, startX: -1, startY: -1, endX: 1, endY: -1);
                power.PowerSetting = (power.PowerSetting != 0 ? power.PowerSetting / 3 : 0);
            }
            power.PowerSetting = CheckLimit(power.PowerSetting, currentPowerData.MaxStrength);
            // Uses effectiveBlocks counted during the searches above, so it must run after them.
            power.UpdateTorqueFactor(currentPowerData.TorqueBonus);
        }

        private void EmitPowerSetting(WaterwheelPower power, BlockPos spinPosition, BlockFacing facing, BlockFacing waterFacingRequirement,
            int startX = -1, int startY = -1, int endX = 1, int endY = -1)
        {
            BlockPos fromPos = BlockPosCalculator.GetLeftToRightPositionVertical(startX, startY, facing, spinPosition); // first block
            BlockPos toPos = BlockPosCalculator.GetLeftToRightPositionVertical(endX, endY, facing, spinPosition); //last block

            // Each fluid block reported between the two corners adds its strength; blocks giving
            // zero add nothing and are not counted as effective.
            serverAPI.World.BlockAccessor.SearchFluidBlocks(fromPos, toPos, delegate (Block block, BlockPos pos)
            {
                float currentStrength = GetWaterStrength(block, waterFacingRequirement);
                if(currentStrength > 0) // only add to effective blocks, if there is any power
                {
                    power.effectiveBlocks++;
                }
                power.PowerSetting += currentStrength;
                return true;
            });
        }

        private float GetWaterStrength(Block block, BlockFacing waterFacingRequirement)
        {
            float currentStrength = 0;
            // Only water blocks above level 1 give strength; anything else returns 0.
            if (block.Code.Path.StartsWith("water") && block.LiquidLevel > 1)
            {
                string currentFlow = block.Variant["flow"];
                if (currentFlow.Equals("still"))
                {
                    // Still water ignores the required direction and gives a quarter of the level
                    // strength, e.g. level 6 gives 100 / 4 = 25.
                    currentStrength += (GetStrengthFromLiquidLevel(block.LiquidLevel) / 4f) * 1; //100% flow to both directions
                }
                else if (currentFlow.Equals("d"))
                {
                    int currentLiquidLevel = block.LiquidLevel;
                    if (currentLiquidLevel == 7) // defect in vintagestory, if liquidlevel is max then flow direction is not calculated correctly
                        currentLiquidLevel = 6;
                    currentStrength += GetStrengthFromLiquidLevel(currentLiquidLevel);
                }
                else
                {
                    // calc current strength with precalculated flags and spacing
                    foreach (var item in currentFlow.ToCharArray())
                    {
                        if (BlockFacing.FromFirstLetter(item.ToString()) == waterFacingRequirement)
                        {
                            // The fewer letters the flow code has, the larger the share: one
                            // letter gives 7 × 0.14285715 ≈ 1.0, two letters about 0.86, so a
                            // single matching letter at level 6 yields about 100.
                            float modifier = 0.14285715f * (8 - currentFlow.Length); // 0.14285715f = percentage for one space between directions
                            currentStrength += GetStrengthFromLiquidLevel(block.LiquidLevel) * modifier;
                            break;
                        }
                    }
                }
            }
            return currentStrength;
        }
        private int GetStrengthFromLiquidLevel(int liquidlevel)
        {
            // Levels 2 to 6 rise by 20 from 20 to 100; level 7 drops back to 60, and level 1 or
            // any other value gives 0.
            switch (liquidlevel)
            {
                case 7:
                    return 60;
                case 6:
                    return 100;
                case 5:
                    return 80;
                case 4:
                    return 60;
                case 3:
                    return 40;
                case 2:
                    return 20;
                case 1:
                    return 0;
            }
            return 0;
        }

    }
}
