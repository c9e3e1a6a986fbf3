/*
 * Floor block that can only be placed on top of another block and that passes entity collisions,
 * on the server side, to its FloorPlateEntity. GetDirection reads its facing from the
 * horizontalorientation variant.
 */
using gates.src.blockentity;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace gates.src.block
{
    public class FloorPlate : Block
    {
        public BlockFacing GetDirection()
        {
            return BlockFacing.FromCode(Variant["horizontalorientation"]);
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            // Any face but the top is refused before the normal placement logic runs.
            if (blockSel == null || blockSel.Position == null || blockSel.Face != BlockFacing.UP)
                return false;

            return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);

            var be = world.BlockAccessor.GetBlockEntity(pos) as FloorPlateEntity;

            // Collisions are dropped on the client and when no FloorPlateEntity is present, so the
            // entity only sees server-side contacts.
            if (world.Side == EnumAppSide.Client || be == null) return;

            be.OnEntityCollide(entity);
        }
    }
}
