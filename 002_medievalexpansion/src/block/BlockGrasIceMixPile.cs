/*
 * Forms a grass-ice mix pile whose height, collision and selection boxes, decal and pick stack all
 * come from a BEGrasIceMixPile block entity. Construct places the block on a supporting surface
 * and fills the block entity's first slot from the player's slot. Later right-clicks are handed to
 * the block entity's OnPlayerInteract. The entity's Layers value, from 0 to 8, indexes a table of
 * boxes that grow by one eighth of a block per layer. A pile landing on another pile is merged
 * through MergeWith.
 */
namespace medievalexpansion.src.block
{
    using medievalexpansion.src.blockentity;
    using System;
    using System.Collections.Generic;
    using Vintagestory.API.Client;
    using Vintagestory.API.Common;
    using Vintagestory.API.Datastructures;
    using Vintagestory.API.MathTools;
    using Vintagestory.API.Util;
    using Vintagestory.GameContent;

    public class BlockGrasIceMixPile : Block, IBlockItemPile
    {
        /// <summary>
        /// Indexed by layer count, so Layers must stay within 0 to 8 or the lookups below go out of
        /// range.
        /// </summary>
        private Cuboidf[][] CollisionBoxesByFillLevel;
        WorldInteraction[] interactions;

        public BlockGrasIceMixPile()
        {
            this.CollisionBoxesByFillLevel = new Cuboidf[9][];
            for (int i = 0; i <= 8; i++)
            {
                // Box height is i / 8 blocks; for example, 4 layers give a box 0.5 high.
                CollisionBoxesByFillLevel[i] = new Cuboidf[] { new Cuboidf(0, 0, 0, 1, i * 0.125f, 1) };
            }
        }

        public override void OnLoaded(ICoreAPI api)
        {
            // Help prompts are client-only, so on the server interactions stays unset.
            if (api.Side != EnumAppSide.Client)
            {
                return;
            }

            ICoreClientAPI capi = (ICoreClientAPI)api;

            interactions = ObjectCacheUtil.GetOrCreate(api, "grasIceMixBlockInteractions", () =>
            {
                List<ItemStack> listCoolables = new List<ItemStack>();

                // Prompt stacks come from every item whose code path contains "grasicemix".
                api.World.Collectibles.FindAll(x => x.ItemClass == EnumItemClass.Item && x.Code.Path.Contains("grasicemix")).ForEach(x =>
                {
                    List<ItemStack> stacks = x.GetHandBookStacks(capi);
                    if (stacks != null)
                    {
                        stacks.ForEach(stack =>
                        {
                            // Shows each handbook stack with a size of 2 in the add prompt.
                            stack.StackSize = 2;
                            listCoolables.Add(stack);
                        });
                    }
                });

                return new WorldInteraction[] {
                    new WorldInteraction()
                    {
                        // Adding uses sneak with right-click and lists the mix items, while plain
                        // right-click removes and lists none.
                        ActionLangCode = Code.Domain + ":blockhelp-grasicemix-addfuel",
                        HotKeyCode = "sneak",
                        MouseButton = EnumMouseButton.Right,
                        Itemstacks = listCoolables.ToArray()
                    },
                    new WorldInteraction()
                    {
                        ActionLangCode = Code.Domain + ":blockhelp-grasicemix-removefuel",
                        HotKeyCode = null,
                        MouseButton = EnumMouseButton.Right,
                    }
                };
            });
        }

        public bool Construct(ItemSlot slot, IWorldAccessor world, BlockPos pos, IPlayer player)
        {
            Block block = world.BlockAccessor.GetBlock(pos);
            // Placement fails if the current block at the target cannot be replaced by the pile.
            if (!block.IsReplacableBy(this))
            {
                return false;
            }

            Block belowBlock = world.BlockAccessor.GetBlock(pos.DownCopy());
            // The block below must allow attachment on its top face, otherwise nothing is placed
            // and false is returned.
            if (belowBlock.CanAttachBlockAt(world.BlockAccessor, this, pos.DownCopy(), BlockFacing.UP))
            {
                world.BlockAccessor.SetBlock(BlockId, pos);
                BlockEntity be = world.BlockAccessor.GetBlockEntity(pos);
                if (be is BEGrasIceMixPile)
                {
                    BEGrasIceMixPile bemixtile = (BEGrasIceMixPile)be;
                    if (player == null || player.WorldData.CurrentGameMode != EnumGameMode.Creative)
                    {
                        // In survival the items are taken from the player's slot, using the bulk
                        // quantity while sprinting and the default quantity otherwise.
                        bemixtile.inventory[0].Itemstack = slot.TakeOut((player != null && player.Entity.Controls.Sprint) ? bemixtile.BulkTakeQuantity : bemixtile.DefaultTakeQuantity);
                        slot.MarkDirty();
                    }
                    else
                    {
                        // In creative a copy is stored and the held stack is left alone, capped at
                        // MaxStackSize; for example, a held 40 with a cap of 16 stores 16.
                        bemixtile.inventory[0].Itemstack = slot.Itemstack.Clone();
                        bemixtile.inventory[0].Itemstack.StackSize = Math.Min(bemixtile.inventory[0].Itemstack.StackSize, bemixtile.MaxStackSize);
                    }

                    // Marks both the block entity and the block dirty so the new contents are
                    // synced and the pile is redrawn.
                    bemixtile.MarkDirty();
                    world.BlockAccessor.MarkBlockDirty(pos);
                    world.PlaySoundAt(bemixtile.SoundLocation, pos.X, pos.Y, pos.Z, player, true, 32);
                }
                // Returns true once the block is set, even if no matching block entity was found.
                return true;
            }
            return false;
        }

        public int GetLayercount(IWorldAccessor world, BlockPos pos)
        {
            BEGrasIceMixPile bemixtile = world.BlockAccessor.GetBlockEntity(pos) as BEGrasIceMixPile;
            if (bemixtile != null)
            {
                return bemixtile.Layers;
            }
            // Zero layers are reported when there is no pile entity.
            return 0;
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockEntity blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position);
            if (blockEntity is BEGrasIceMixPile)
            {
                return ((BEGrasIceMixPile)blockEntity).OnPlayerInteract(byPlayer);
            }
            // Interaction is refused when the position holds no pile entity.
            return false;
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BEGrasIceMixPile bemixtile = blockAccessor.GetBlockEntity(pos) as BEGrasIceMixPile;
            if (bemixtile == null)
            {
                // With no block entity there is nothing to collide with.
                return new Cuboidf[0];
            }
            // Uses the same per-layer boxes as collision, so the selected shape matches the pile's
            // height.
            return this.CollisionBoxesByFillLevel[bemixtile.Layers];
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            BEGrasIceMixPile bemixtile = world.BlockAccessor.GetBlockEntity(pos) as BEGrasIceMixPile;
            if (bemixtile != null)
            {
                // Returns a copy of the stored stack, or null if the slot is empty.
                return bemixtile.inventory[0]?.Itemstack?.Clone();
            }
            return base.OnPickBlock(world, pos);
        }

        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BEGrasIceMixPile bemixtile = blockAccessor.GetBlockEntity(pos) as BEGrasIceMixPile;
            if (bemixtile == null)
            {
                return new Cuboidf[0];
            }
            return this.CollisionBoxesByFillLevel[bemixtile.Layers];
        }

        public override void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource, ref MeshData decalModelData, ref MeshData blockModelData)
        {
            BEGrasIceMixPile bemixtile = world.BlockAccessor.GetBlockEntity(pos) as BEGrasIceMixPile;
            if (bemixtile == null)
            {
                base.GetDecal(world, pos, decalTexSource, ref decalModelData, ref blockModelData);
                return;
            }
            // The block's own decal mesh is cleared and then replaced by the block entity's mesh
            // through the out parameter.
            decalModelData.Clear();
            bemixtile.GetDecalMesh(decalTexSource, out decalModelData);
        }

        public override bool OnFallOnto(IWorldAccessor world, BlockPos pos, Block block, TreeAttribute blockEntityAttributes)
        {
            // Merging only happens when the falling block is also a grass-ice mix pile and a pile
            // entity is present; MergeWith's result tells the caller whether the fall was
            // absorbed.
            if (block is BlockGrasIceMixPile && world.BlockAccessor.GetBlockEntity(pos) is BEGrasIceMixPile beGrasIceMix)
            {
                return beGrasIceMix.MergeWith(blockEntityAttributes);
            }
            return base.OnFallOnto(world, pos, block, blockEntityAttributes);
        }
    }
}
