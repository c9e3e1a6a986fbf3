// Stand-in for the game's content classes (Vintagestory.GameContent) that the mods use or that its stand-in game content needs.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>The game's temporal storm system; the game side sets its state.</summary>
    public class SystemTemporalStability : ModSystem
    {
        private TemporalStormRunTimeData data = new TemporalStormRunTimeData();

        public void SetStormState(double nextStormTotalDays, bool nowStormActive)
        {
            data.nextStormTotalDays = nextStormTotalDays;
            data.nowStormActive = nowStormActive;
        }
    }

    public class TemporalStormRunTimeData
    {
        public double nextStormTotalDays;
        public bool nowStormActive;
    }

    public class Room
    {
        public Cuboidi Location;
        public int ExitCount;
        public int SkylightCount;
        public int NonSkylightCount;
    }

    /// <summary>The game's room registry: here the rooms that the game side declares.</summary>
    public class RoomRegistry : ModSystem
    {
        public List<Room> Rooms = new List<Room>();
        public Room GetRoomForPosition(BlockPos pos) => Rooms.FirstOrDefault(room => room.Location.Contains(pos));
    }

    public abstract class BlockBaseDoor : Block { }

    /// <summary>A door: right-click toggles its state between opened and closed.</summary>
    public class BlockDoor : BlockBaseDoor
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Only the clicked block is swapped for its opposite state variant, with no sound. The
            // game's door also changes its other half and plays its open or close sound.
            Block other = world.GetBlock(CodeWithVariant("state", Variant["state"] == "opened" ? "closed" : "opened"));
            world.BlockAccessor.ExchangeBlock(other.BlockId, blockSel.Position);
            return true;
        }
    }

    public class BlockWaterfall : Block { }

    public class BlockBehaviorCanIgnite : BlockBehavior
    {
        public BlockBehaviorCanIgnite(Block block) : base(block) { }
    }

    /// <summary>On placement: places the block's variant whose last code part is the player's horizontal direction from the spot.</summary>
    public class BlockBehaviorHorizontalOrientable : BlockBehavior
    {
        public BlockBehaviorHorizontalOrientable(Block block) : base(block) { }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref EnumHandling handling, ref string failureCode)
        {
            handling = EnumHandling.PreventDefault;
            Block oriented = world.GetBlock(block.CodeWithParts(Block.SuggestedHVOrientation(byPlayer, blockSel)[0].Code));
            return oriented.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode) && oriented.DoPlaceBlock(world, byPlayer, blockSel, itemstack);
        }
    }

    public interface IHeatSource
    {
        float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos);
    }

    public abstract class BlockEntityContainer : BlockEntity
    {
        /// <summary>How fast the contents perish here: the container block's perishRate attribute.</summary>
        public virtual float GetPerishRate() => Block?.Attributes?["perishRate"].AsFloat(1) ?? 1;
    }

    public class BlockEntityGenericContainer : BlockEntityContainer { }

    public interface IBlockItemPile
    {
        bool Construct(ItemSlot slot, IWorldAccessor world, BlockPos pos, IPlayer player);
    }

    /// <summary>An item that the player piles up on the ground with sneak + right-click.</summary>
    public abstract class ItemPileable : Item
    {
        protected abstract AssetLocation PileBlockCode { get; }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if (blockSel == null || !byEntity.Controls.Sneak) return;
            IWorldAccessor world = byEntity.World;
            IPlayer player = world.PlayerByUid((byEntity as EntityPlayer)?.PlayerUID);
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityItemPile pile)
            {
                pile.OnPlayerInteract(player);
                handling = EnumHandHandling.PreventDefaultAction;
                return;
            }
            if (world.GetBlock(PileBlockCode) is IBlockItemPile pileBlock && pileBlock.Construct(slot, world, blockSel.Position.AddCopy(blockSel.Face), player))
            {
                handling = EnumHandHandling.PreventDefaultAction;
            }
        }
    }

    /// <summary>A pile of one kind of item in one slot: sneak + right-click adds, right-click takes back.</summary>
    public abstract class BlockEntityItemPile : BlockEntity
    {
        public InventoryGeneric inventory;
        public object inventoryLock = new object();

        public abstract AssetLocation SoundLocation { get; }
        public abstract string BlockCode { get; }
        public abstract int DefaultTakeQuantity { get; }
        public abstract int BulkTakeQuantity { get; }
        public virtual int MaxStackSize => 64;

        protected BlockEntityItemPile() { inventory = new InventoryGeneric(1, BlockCode, null); }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            inventory.Api = api;
            inventory.ResolveBlocksOrItems();
        }

        public virtual bool OnPlayerInteract(IPlayer byPlayer)
        {
            ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            int quantity = byPlayer.Entity.Controls.Sprint ? BulkTakeQuantity : DefaultTakeQuantity;
            if (byPlayer.Entity.Controls.Sneak)
            {
                if (hotbarSlot.Empty || !hotbarSlot.Itemstack.Equals(Api.World, inventory[0].Itemstack) || inventory[0].StackSize >= MaxStackSize) return false;
                inventory[0].Itemstack.StackSize += hotbarSlot.TakeOut(Math.Min(quantity, MaxStackSize - inventory[0].StackSize)).StackSize;
                hotbarSlot.MarkDirty();
            }
            else
            {
                ItemStack taken = inventory[0].TakeOut(quantity);
                if (taken == null) return false;
                if (hotbarSlot.Empty) hotbarSlot.Itemstack = taken;
                else if (hotbarSlot.Itemstack.Equals(Api.World, taken)) hotbarSlot.Itemstack.StackSize += taken.StackSize;
                else Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
                if (inventory[0].Empty)
                {
                    Api.World.BlockAccessor.SetBlock(0, Pos);
                    return true;
                }
            }
            Api.World.PlaySoundAt(SoundLocation, Pos.X, Pos.Y, Pos.Z, byPlayer);
            MarkDirty(true);
            return true;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            inventory.Api = worldAccessForResolve.Api;
            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            var inventoryTree = new TreeAttribute();
            inventory.ToTreeAttributes(inventoryTree);
            tree["inventory"] = inventoryTree;
        }
    }

    /// <summary>A block falling as an entity; the stand-in does not simulate its fall.</summary>
    public class EntityBlockFalling : Entity
    {
        public BlockPos initialPos;
        public bool DoRemoveBlock = true;

        public EntityBlockFalling(Block block, BlockEntity blockEntity, BlockPos initialPos, AssetLocation fallSound, float impactDamageMul, bool canFallSideways, float dustIntensity)
        {
            this.initialPos = initialPos.Copy();
            Pos.SetPos(initialPos.X + 0.5, initialPos.Y, initialPos.Z + 0.5);
            ServerPos.SetPos(initialPos.X + 0.5, initialPos.Y, initialPos.Z + 0.5);
        }
    }

    public class EntityBlockFallingRenderer : ITerrainMeshPool
    {
        public void AddMeshData(MeshData data, int lodlevel = 1) { }
    }

    public class AnimatorRenderer : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>Keeps the animations a block entity runs; playing them is recorded in the world, not drawn.</summary>
    public class BlockEntityAnimationUtil
    {
        private readonly ICoreAPI api;
        public Dictionary<string, AnimationMetaData> activeAnimationsByAnimCode = new Dictionary<string, AnimationMetaData>();
        public AnimatorRenderer renderer = new AnimatorRenderer();

        public BlockEntityAnimationUtil(ICoreAPI api, BlockEntity blockEntity) { this.api = api; }

        /// <summary>
        /// This does nothing in the stub, whereas the game loads the block's shape here and builds
        /// the animator that plays the animations.
        /// </summary>
        public void InitializeAnimator(string cacheDictKey, Vec3f rotation = null) { }

        public bool StartAnimation(AnimationMetaData meta)
        {
            if (activeAnimationsByAnimCode.ContainsKey(meta.Code)) return false;
            activeAnimationsByAnimCode[meta.Code] = meta;
            (api.World as GameWorld)?.Record("animation " + meta.Code);
            return true;
        }

        public void StopAnimation(string code) { activeAnimationsByAnimCode.Remove(code ?? ""); }
    }

    public class WaterTightContainableProps
    {
        public CompositeTexture Texture;
        public string ClimateColorMap;
    }

    public static class BlockLiquidContainerBase
    {
        public static WaterTightContainableProps GetContainableProps(ItemStack stack)
            => stack?.Collectible?.Attributes?["waterTightContainerProps"].AsObject<WaterTightContainableProps>();
    }

    public class ContainerTextureSource : ITexPositionSource
    {
        public ContainerTextureSource(ICoreClientAPI capi, ItemStack forContents, CompositeTexture contentTexture) { }
        /// <summary>
        /// Every texture code gets a new, empty atlas position. The game's source looks up the
        /// content and container textures in the block atlas.
        /// </summary>
        public TextureAtlasPosition this[string textureCode] => new TextureAtlasPosition();
    }
}
