// Stand-in for the game's Block, BlockBehavior, BlockEntity and BlockEntityBehavior (Vintagestory.API.Common).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public class BlockEntityBehaviorType
    {
        public string Name;
        public JsonObject properties;
    }

    public class Block : CollectibleObject
    {
        public string EntityClass;
        public BlockBehavior[] BlockBehaviors = new BlockBehavior[0];
        public BlockEntityBehaviorType[] BlockEntityBehaviors = new BlockEntityBehaviorType[0];
        public int LiquidLevel;
        public int Replaceable;
        public EnumMatterState MatterState;
        public CompositeShape Shape = new CompositeShape();
        public Dictionary<string, CompositeTexture> Textures = new Dictionary<string, CompositeTexture>();
        public AdvancedParticleProperties[] ParticleProperties;
        public Vec3f TopMiddlePos = new Vec3f(0.5f, 1, 0.5f);

        public override EnumItemClass ItemClass => EnumItemClass.Block;
        public int BlockId => Id;
        public bool IsLiquid() => MatterState == EnumMatterState.Liquid;

        public bool HasBehavior<T>(bool withInheritance = false) where T : BlockBehavior
            => BlockBehaviors.Any(b => withInheritance ? b is T : b.GetType() == typeof(T));

        public Block Clone() => (Block)MemberwiseClone();

        /// <summary>The horizontal facing from the targeted block toward the player, and its opposite.</summary>
        public static BlockFacing[] SuggestedHVOrientation(IPlayer byPlayer, BlockSelection blockSel)
        {
            double dx = byPlayer.Entity.Pos.X - (blockSel.Position.X + 0.5);
            double dz = byPlayer.Entity.Pos.Z - (blockSel.Position.Z + 0.5);
            BlockFacing facing = Math.Abs(dx) > Math.Abs(dz) ? (dx > 0 ? BlockFacing.EAST : BlockFacing.WEST) : (dz > 0 ? BlockFacing.SOUTH : BlockFacing.NORTH);
            return new[] { facing, facing.Opposite };
        }

        public virtual bool IsReplacableBy(Block block) => Replaceable >= 6000;

        public virtual bool CanAttachBlockAt(IBlockAccessor blockAccessor, Block block, BlockPos pos, BlockFacing blockFace, Cuboidi attachmentArea = null)
            => Id != 0 && !IsLiquid();

        public virtual bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode)
        {
            if (world.BlockAccessor.GetBlock(blockSel.Position).IsReplacableBy(this)) return true;
            failureCode = "notreplaceable";
            return false;
        }

        /// <summary>The block's behaviours may place it first; else it is placed where it can be.</summary>
        public virtual bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            EnumHandling handling = EnumHandling.PassThrough;
            foreach (BlockBehavior behavior in BlockBehaviors)
            {
                bool placed = behavior.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref handling, ref failureCode);
                if (handling != EnumHandling.PassThrough) return placed;
            }
            return CanPlaceBlock(world, byPlayer, blockSel, ref failureCode) && DoPlaceBlock(world, byPlayer, blockSel, itemstack);
        }

        public virtual bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            world.BlockAccessor.SetBlock(BlockId, blockSel.Position);
            return true;
        }

        /// <summary>Spawns the block entity of this block's entityClass, as the game does on placement.</summary>
        public virtual void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            if (EntityClass != null) ((IBlockEntitySpawner)world.BlockAccessor).SpawnBlockEntity(this, blockPos);
        }

        public virtual void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            if (EntityClass != null) world.BlockAccessor.RemoveBlockEntity(pos);
        }

        public virtual void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            world.BlockAccessor.GetBlockEntity(pos)?.OnBlockBroken(byPlayer);
            // Drops are spawned for any breaking player, creative mode included, while the game's
            // Block skips drops when the player breaking it is in creative mode.
            if (world.Side == EnumAppSide.Server)
            {
                foreach (ItemStack drop in GetDrops(world, pos, byPlayer, dropQuantityMultiplier) ?? new ItemStack[0])
                {
                    if (drop != null) world.SpawnItemEntity(drop, new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                }
            }
            world.BlockAccessor.SetBlock(0, pos);
        }

        /// <summary>
        /// Air and liquids drop nothing and every other block drops one of itself, while the game's
        /// Block builds its drops from the block's Drops list.
        /// </summary>
        public virtual ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
            => Id == 0 || IsLiquid() ? new ItemStack[0] : new[] { new ItemStack(this) };

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            EnumHandling handling = EnumHandling.PassThrough;
            bool result = false;
            foreach (BlockBehavior behavior in BlockBehaviors)
            {
                result |= behavior.OnBlockInteractStart(world, byPlayer, blockSel, ref handling);
                if (handling == EnumHandling.PreventSubsequent) break;
            }
            return result;
        }

        public virtual void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos) { }
        public virtual void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact) { }
        public virtual EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting) => EnumIgniteState.NotIgnitable;
        public virtual void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling) { }
        public virtual WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer) => new WorldInteraction[0];
        public virtual string GetPlacedBlockName(IWorldAccessor world, BlockPos pos) => Config.Lang.Get(Code.Domain + ":block-" + Code.Path);

        public virtual string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            var sb = new StringBuilder();
            world.BlockAccessor.GetBlockEntity(pos)?.GetBlockInfo(forPlayer, sb);
            return sb.ToString();
        }

        /// <summary>
        /// This is always a full 1×1×1 cube, whatever the block's shape, and the next line does the
        /// same for selection, while the game's Block returns the CollisionBoxes and SelectionBoxes
        /// set for the block.
        /// </summary>
        public virtual Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => new[] { new Cuboidf(0, 0, 0, 1, 1, 1) };
        public virtual Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => new[] { new Cuboidf(0, 0, 0, 1, 1, 1) };
        public virtual ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos) => new ItemStack(this);
        public virtual void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource, ref MeshData decalModelData, ref MeshData blockModelData) { }
        public virtual bool OnFallOnto(IWorldAccessor world, BlockPos pos, Block block, TreeAttribute blockEntityAttributes) => false;

        /// <summary>
        /// This always answers false, so a block's particles never tick on the client, while the
        /// game's Block answers true for blocks that have ParticleProperties.
        /// </summary>
        public virtual bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            isWindAffected = false;
            return false;
        }

        public virtual void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking) { }
    }

    /// <summary>What the block accessor does for Block.OnBlockPlaced: create and initialize the block entity.</summary>
    public interface IBlockEntitySpawner
    {
        void SpawnBlockEntity(Block block, BlockPos pos);
    }

    public abstract class BlockBehavior
    {
        public Block block;
        protected BlockBehavior(Block block) { this.block = block; }
        public virtual void Initialize(JsonObject properties) { }
        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling) => false;
        public virtual bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref EnumHandling handling, ref string failureCode) => false;
    }

    public abstract class BlockEntity
    {
        public ICoreAPI Api;
        public BlockPos Pos;
        public Block Block;
        public List<BlockEntityBehavior> Behaviors = new List<BlockEntityBehavior>();
        internal readonly List<long> TickListenerIds = new List<long>();

        public virtual void Initialize(ICoreAPI api)
        {
            Api = api;
            foreach (var behavior in Behaviors.ToArray())
            {
                behavior.Initialize(api, behavior.properties);
            }
        }

        public T GetBehavior<T>() where T : class => Behaviors.OfType<T>().FirstOrDefault();

        public virtual long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
        {
            long id = Api.World.RegisterGameTickListener(onGameTick, millisecondInterval, initialDelayOffsetMs);
            TickListenerIds.Add(id);
            return id;
        }

        /// <summary>On the server: hands this entity's data to the client's entity at the same position.</summary>
        public virtual void MarkDirty(bool redrawOnClient = false, IPlayer skipPlayer = null)
        {
            (Api?.World as ISyncingWorld)?.SyncBlockEntity(this, redrawOnClient);
        }

        /// <summary>
        /// Only the behaviours are told here, so listeners added through RegisterGameTickListener
        /// stay registered, while the game's BlockEntity unregisters them when its block is
        /// removed.
        /// </summary>
        public virtual void OnBlockRemoved() { foreach (var b in Behaviors) b.OnBlockRemoved(); }
        public virtual void OnBlockBroken(IPlayer byPlayer = null) { foreach (var b in Behaviors) b.OnBlockBroken(byPlayer); }
        public virtual void OnBlockUnloaded() { foreach (var b in Behaviors) b.OnBlockUnloaded(); }
        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) { foreach (var b in Behaviors) b.FromTreeAttributes(tree, worldAccessForResolve); }
        /// <summary>
        /// This writes only what the behaviours add, while the game's BlockEntity also stores its
        /// position and block code in the tree.
        /// </summary>
        public virtual void ToTreeAttributes(ITreeAttribute tree) { foreach (var b in Behaviors) b.ToTreeAttributes(tree); }
        public virtual void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc) { foreach (var b in Behaviors) b.GetBlockInfo(forPlayer, dsc); }
        /// <summary>
        /// Any stops at the first behaviour that returns true, so later behaviours are not asked,
        /// while the game's BlockEntity asks every behaviour and combines their answers.
        /// </summary>
        public virtual bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator) => Behaviors.Any(b => b.OnTesselation(mesher, tessThreadTesselator));
    }

    /// <summary>What a world does for BlockEntity.MarkDirty: the server hands the entity's data to the client.</summary>
    public interface ISyncingWorld
    {
        void SyncBlockEntity(BlockEntity blockEntity, bool redrawOnClient);
    }

    public abstract class BlockEntityBehavior
    {
        public BlockEntity Blockentity;
        public ICoreAPI Api;
        protected internal JsonObject properties = new JsonObject(null);

        protected BlockEntityBehavior(BlockEntity blockentity) { Blockentity = blockentity; }

        public Block Block => Blockentity.Block;

        public virtual void Initialize(ICoreAPI api, JsonObject properties)
        {
            Api = api;
            this.properties = properties;
        }

        public virtual void OnBlockRemoved() { }
        public virtual void OnBlockBroken(IPlayer byPlayer = null) { }
        public virtual void OnBlockUnloaded() { }
        public virtual void ToTreeAttributes(ITreeAttribute tree) { }
        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) { }
        public virtual void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc) { }
        public virtual bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator) => false;
    }
}
