/*
 * Handles the penstock block, whose "model" variant is normal, output or door and whose "side"
 * variant sets its orientation. A normal or output penstock is placed only next to an existing
 * penstock. It goes at the spot beside that penstock, with the same side, not at the clicked
 * position. A door penstock is placed normally and hands empty-hand or item-holding interactions,
 * and its drops, to its BEWaterWheelPenstock entity. Every model drops the "north" variant.
 */
using gates.src;
using medievalexpansion.src.blockentity.mechanical;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.block.mechanical {

  public class WaterWheelPenstock : Vintagestory.API.Common.Block {
    private BlockFacing orientation;

    public override void OnLoaded(ICoreAPI api) {
      base.OnLoaded(api);
      // Unlike the water wheel, this keeps the side as it is, without taking the opposite.
      orientation = BlockFacing.FromCode(Variant["side"]);
    }

    public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode) {
      if (!CanPlaceBlock(world, byPlayer, blockSel, ref failureCode)) {
        return false;
      }

      if (IsNormalModel()) {
        // Looks one block from the clicked position along the player's suggested horizontal facing
        // for an existing penstock.
        BlockFacing forward = SuggestedHVOrientation(byPlayer, blockSel)[0];
        BlockPos belowPos = blockSel.Position.AddCopy(forward);
        Block belowBlock = world.BlockAccessor.GetBlock(belowPos);
        if ( typeof(WaterWheelPenstock).IsInstanceOfType(belowBlock)) {
          WaterWheelPenstock penstock = belowBlock as WaterWheelPenstock;
          // The new block goes on the side opposite the found penstock's orientation, and the
          // selection face is set to that orientation.
          BlockPos top = belowPos.AddCopy(penstock.orientation.Opposite);
          BlockSelection bsel = blockSel.Clone();
          bsel.Position = top;
          bsel.Face = penstock.orientation;
          // Placement is checked again because the target position differs from the clicked one.
          if (!CanPlaceBlock(world, byPlayer, bsel, ref failureCode)) return false;
          // The code keeps this block's first code part and model but takes the side of the found
          // penstock.
          AssetLocation waterwheel = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + FirstCodePart() + "-" + Variant["model"] + "-" + penstock.orientation.Code);
          return world.GetBlock(waterwheel).DoPlaceBlock(world, byPlayer, bsel, itemstack);
        }
      }

      if(IsDoorModel()) {
        return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
      }

      // A normal or output penstock with no penstock in that direction is not placed.
      return false;
    }

    public override bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode) {
      return base.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode);
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) {
      ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
      // This only applies when the hand is empty or holds an item rather than a block. Holding a
      // block falls through to the base interaction.
      if (slot.Itemstack?.Block == null && IsDoorModel()) {
        BEWaterWheelPenstock beb = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BEWaterWheelPenstock;
        return (beb?.OnInteract(byPlayer, blockSel)).Value;
      }
      return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f) {
      // Every variant drops the "north" form, so all sides stack as one item.
      var itemStack = new ItemStack(world.BlockAccessor.GetBlock(CodeWithParts("north")), 1);

      if (IsDoorModel()) {
        var bewheel = world.BlockAccessor.GetBlockEntity(pos) as BEWaterWheelPenstock;
        if(bewheel != null) {
          return bewheel.getDrops(world, itemStack);
        } else {
          return new ItemStack[] { itemStack };
        }
      }
      return new ItemStack[] { itemStack };
    }

    public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null) {
      base.OnBlockPlaced(world, blockPos, byItemStack);
    }

    public bool IsNormalModel() {
      return Variant["model"].Equals("normal") || Variant["model"].Equals("output");
    }

    public bool IsDoorModel() {
      return Variant["model"].Equals("door");
    }

  }
}
