// Stand-in for the game's worlds: one per side, with two block layers (solid and fluid), block entities, entities,
// tick listeners and the server-to-client mirroring of blocks and block entity data.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory
{
    public class GameCalendar : IGameCalendar
    {
        private static readonly string[] MonthNames = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        public double TotalHours { get; set; }
        public float HoursPerDay => 24;
        public int DaysPerMonth { get; set; } = 9;
        public double TotalDays => TotalHours / HoursPerDay;
        public float HourOfDay => (float)(TotalHours % HoursPerDay);
        public int Month => (int)(TotalDays / DaysPerMonth) % 12 + 1;
        public int Year => (int)(TotalDays / DaysPerMonth / 12) + 1;
        public int DayOfMonth => (int)(TotalDays % DaysPerMonth) + 1;

        /// <summary>
        /// The position is ignored here, so every place gets the same season from the month alone;
        /// the game also takes the hemisphere at the position into account.
        /// </summary>
        public EnumSeason GetSeason(BlockPos pos) => Month switch
        {
            3 or 4 or 5 => EnumSeason.Spring,
            6 or 7 or 8 => EnumSeason.Summer,
            9 or 10 or 11 => EnumSeason.Fall,
            _ => EnumSeason.Winter
        };

        public string PrettyDate()
        {
            int minutes = (int)(HourOfDay * 60);
            return string.Format("{0}. {1}, Year {2}, {3:00}:{4:00}", DayOfMonth, MonthNames[Month - 1], Year, minutes / 60, minutes % 60);
        }

        /// <summary>Sets the calendar to the given day (1-based) of a month at an hour of the first year.</summary>
        public void Set(int month, int day, double hour) => TotalHours = ((month - 1) * DaysPerMonth + day - 1) * HoursPerDay + hour;
    }

    public class GameWorld : IWorldAccessor, IBlockAccessor, ISyncingWorld, IBlockEntitySpawner
    {
        private class TickListener
        {
            public long Id;
            public Action<float> Handler;
            public int Interval;
            public long NextDue;
            public long LastRun;
            public bool Once;
        }

        protected readonly Game game;
        private readonly Dictionary<BlockPos, int> solid = new Dictionary<BlockPos, int>();
        private readonly Dictionary<BlockPos, int> fluid = new Dictionary<BlockPos, int>();
        private readonly Dictionary<BlockPos, BlockEntity> blockEntities = new Dictionary<BlockPos, BlockEntity>();
        private readonly Dictionary<long, TickListener> listeners = new Dictionary<long, TickListener>();
        private long nextListenerId = 1;

        public GameWorld(Game game, ICoreAPI api)
        {
            this.game = game;
            Api = api;
        }

        public ICoreAPI Api { get; }
        public EnumAppSide Side => Api.Side;
        public ILogger Logger => Api.Logger;
        public IBlockAccessor BlockAccessor => this;
        public IGameCalendar Calendar => game.CalendarLoaded ? game.Calendar : null;
        public long ElapsedMilliseconds => game.ElapsedMilliseconds;
        /// <summary>
        /// The seed is fixed at 1, so each run draws the same numbers, unlike the game's world
        /// random.
        /// </summary>
        public Random Rand { get; } = new Random(1);
        public int Seed => game.Seed;
        public ITreeAttribute Config => game.WorldConfig;
        public List<Block> Blocks { get; } = new List<Block>();
        public List<Item> Items { get; } = new List<Item>();
        public List<CollectibleObject> Collectibles => Blocks.Cast<CollectibleObject>().Concat(Items).ToList();
        public List<Entity> Entities { get; } = new List<Entity>();
        public List<GamePlayer> Players { get; } = new List<GamePlayer>();
        public IPlayer[] AllPlayers => Players.ToArray();
        /// <summary>
        /// Every player is listed, online or not, while the game lists only those online.
        /// </summary>
        public IPlayer[] AllOnlinePlayers => Players.ToArray();

        /// <summary>What was played, spawned or animated on this side (sounds, particles, animations, meshes), in order.</summary>
        public List<string> Recorded { get; } = new List<string>();
        public void Record(string what) { lock (Recorded) Recorded.Add(what); }

        public IPlayer PlayerByUid(string playerUid) => Players.FirstOrDefault(p => p.PlayerUID == playerUid);
        public Block GetBlock(int blockId) => blockId >= 0 && blockId < Blocks.Count ? Blocks[blockId] : null;
        public Block GetBlock(AssetLocation code) => code == null ? null : Blocks.FirstOrDefault(b => b.Code.Equals(code));
        public Item GetItem(AssetLocation code) => Items.FirstOrDefault(i => i.Code.Equals(code));

        /// <summary>
        /// Only the sound's location is recorded; nothing is played and the position, range, pitch
        /// and volume are ignored, unlike the game.
        /// </summary>
        public void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1)
            => Record("sound " + location);

        public int SpawnParticles(IParticlePropertiesProvider particlePropertiesProvider, IPlayer dualCallByPlayer = null)
        {
            Record("particles " + particlePropertiesProvider.GetType().Name);
            return 1;
        }

        /// <summary>
        /// The velocity argument is ignored here, while the game gives the spawned item that
        /// motion.
        /// </summary>
        public Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null)
        {
            var entity = new EntityItem { Itemstack = itemstack };
            entity.Pos.SetPos(position.X, position.Y, position.Z);
            SpawnEntity(entity);
            return entity;
        }

        public void SpawnEntity(Entity entity)
        {
            entity.World = this;
            entity.ServerPos.SetPos(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
            Entities.Add(entity);
        }

        public Entity GetNearestEntity(Vec3d position, float horRange, float vertRange, ActionConsumable<Entity> matches = null)
            => Entities.Where(e => Math.Abs(e.Pos.X - position.X) <= horRange && Math.Abs(e.Pos.Z - position.Z) <= horRange && Math.Abs(e.Pos.Y - position.Y) <= vertRange && (matches == null || matches(e)))
                       .OrderBy(e => e.Pos.XYZ.DistanceTo(position)).FirstOrDefault();

        /// <summary>
        /// The colour is returned untouched, while the game tints it by the climate and season
        /// maps.
        /// </summary>
        public int ApplyColorMapOnRgba(string climateColorMap, string seasonColorMap, int color, int rain, int temp, bool flipRb = true) => color;

        public ClimateCondition GetClimateAt(BlockPos pos, EnumGetClimateMode mode = EnumGetClimateMode.NowValues) => new ClimateCondition { Temperature = game.Temperature };

        // ---- tick listeners

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
            => AddListener(onGameTick, millisecondInterval, initialDelayOffsetMs, false);

        /// <summary>Runs the handler once, on a game tick after the delay (safe to call from any thread).</summary>
        public long RegisterCallback(Action<float> onTimePassed, int millisecondDelay) => AddListener(onTimePassed, millisecondDelay, 0, true);

        private long AddListener(Action<float> handler, int millisecondInterval, int initialDelayOffsetMs, bool once)
        {
            lock (listeners)
            {
                long id = nextListenerId++;
                listeners[id] = new TickListener { Id = id, Handler = handler, Interval = millisecondInterval, NextDue = ElapsedMilliseconds + millisecondInterval + initialDelayOffsetMs, LastRun = ElapsedMilliseconds, Once = once };
                return id;
            }
        }

        public void UnregisterGameTickListener(long listenerId)
        {
            lock (listeners) listeners.Remove(listenerId);
        }

        /// <summary>One game tick on this side: entities touch the block they stand on, then the due listeners run.</summary>
        public virtual void Tick()
        {
            foreach (Entity entity in Entities.ToArray())
            {
                var below = new BlockPos((int)Math.Floor(entity.Pos.X), (int)Math.Floor(entity.Pos.Y - 0.01), (int)Math.Floor(entity.Pos.Z));
                GetBlock(below).OnEntityCollide(this, entity, below, BlockFacing.UP, new Vec3d(), false);
            }
            TickListener[] due;
            lock (listeners) due = listeners.Values.Where(l => ElapsedMilliseconds >= l.NextDue).ToArray();
            foreach (var listener in due)
            {
                lock (listeners)
                {
                    if (!listeners.ContainsKey(listener.Id)) continue;
                    if (listener.Once) listeners.Remove(listener.Id);
                }
                float dt = (ElapsedMilliseconds - listener.LastRun) / 1000f;
                listener.LastRun = ElapsedMilliseconds;
                listener.NextDue = ElapsedMilliseconds + Math.Max(listener.Interval, 1);
                listener.Handler(dt);
            }
        }

        // ---- block accessor

        protected IEnumerable<BlockPos> SolidPositions() => solid.Keys;
        private int SolidId(BlockPos pos) => solid.TryGetValue(pos, out int id) ? id : 0;
        private int FluidId(BlockPos pos) => fluid.TryGetValue(pos, out int id) ? id : 0;

        public Block GetBlock(BlockPos pos) => Blocks[SolidId(pos) != 0 ? SolidId(pos) : FluidId(pos)];
        public Block GetBlock(BlockPos pos, int layer) => layer == BlockLayersAccess.Fluid ? Blocks[FluidId(pos)] : layer == BlockLayersAccess.Solid ? Blocks[SolidId(pos)] : GetBlock(pos);
        public Block GetBlock(int x, int y, int z) => GetBlock(new BlockPos(x, y, z));
        /// <summary>
        /// This never gives null here, because every position counts as loaded, while the game
        /// returns null where the chunk is not loaded.
        /// </summary>
        public Block GetBlockOrNull(int x, int y, int z, int layer = BlockLayersAccess.Default) => GetBlock(new BlockPos(x, y, z), layer);
        public BlockEntity GetBlockEntity(BlockPos pos) => pos != null && blockEntities.TryGetValue(pos, out var be) ? be : null;

        public void SetBlock(int blockId, BlockPos pos) => SetBlock(blockId, pos, Blocks[blockId].IsLiquid() ? BlockLayersAccess.Fluid : BlockLayersAccess.Solid);

        /// <summary>Sets a block: the new one goes in, then the old one's OnBlockRemoved and the new one's OnBlockPlaced run.</summary>
        public void SetBlock(int blockId, BlockPos pos, int layer)
        {
            pos = pos.Copy();
            var layerMap = layer == BlockLayersAccess.Fluid ? fluid : solid;
            Block old = Blocks[layerMap.TryGetValue(pos, out int oldId) ? oldId : 0];
            if (blockId == 0) layerMap.Remove(pos); else layerMap[pos] = blockId;
            if (layer != BlockLayersAccess.Fluid)
            {
                old.OnBlockRemoved(this, pos);
                if (GetBlockEntity(pos) is BlockEntity stale && stale.Block == old) RemoveBlockEntity(pos);
            }
            Blocks[blockId].OnBlockPlaced(this, pos);
            game.Mirror(this, w => w.MirrorSetBlock(blockId, pos, layer, GetBlockEntity(pos)));
        }

        public void ExchangeBlock(int blockId, BlockPos pos)
        {
            pos = pos.Copy();
            solid[pos] = blockId;
            if (GetBlockEntity(pos) is BlockEntity be) be.Block = Blocks[blockId];
            game.Mirror(this, w => w.ExchangeBlock(blockId, pos));
        }

        public void BreakBlock(BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            GetBlock(pos).OnBlockBroken(this, pos.Copy(), byPlayer, dropQuantityMultiplier);
            foreach (BlockFacing facing in BlockFacing.ALLFACES)
            {
                BlockPos neighbour = pos.AddCopy(facing);
                GetBlock(neighbour).OnNeighbourBlockChange(this, neighbour, pos);
            }
        }

        public void SpawnBlockEntity(Block block, BlockPos pos)
        {
            BlockEntity be = ((SideApi)Api).CreateBlockEntity(block, pos);
            blockEntities[be.Pos] = be;
            be.Initialize(Api);
        }

        public void RemoveBlockEntity(BlockPos pos)
        {
            if (!blockEntities.TryGetValue(pos, out var be)) return;
            blockEntities.Remove(pos);
            foreach (long id in be.TickListenerIds.ToArray()) UnregisterGameTickListener(id);
            be.OnBlockRemoved();
            game.Mirror(this, w => w.RemoveBlockEntity(pos));
        }

        public void MarkBlockDirty(BlockPos pos)
        {
            if (Side == EnumAppSide.Client && GetBlockEntity(pos) is BlockEntity be) Redraw(be);
        }

        /// <summary>The client redraws a block entity: its OnTesselation runs, its meshes are recorded.</summary>
        public void Redraw(BlockEntity be)
        {
            var pool = new RecordingMeshPool();
            be.OnTesselation(pool, (ITesselatorAPI)Api);
            Record("mesh " + be.Block.Code + " " + string.Join(",", pool.Parts));
        }

        private static IEnumerable<BlockPos> Box(BlockPos a, BlockPos b)
        {
            for (int x = Math.Min(a.X, b.X); x <= Math.Max(a.X, b.X); x++)
                for (int y = Math.Min(a.Y, b.Y); y <= Math.Max(a.Y, b.Y); y++)
                    for (int z = Math.Min(a.Z, b.Z); z <= Math.Max(a.Z, b.Z); z++)
                        yield return new BlockPos(x, y, z);
        }

        /// <summary>
        /// centerOrder is ignored, and blocks are always visited by x, then y, then z ascending.
        /// </summary>
        public void WalkBlocks(BlockPos minPos, BlockPos maxPos, Action<Block, int, int, int> onBlock, bool centerOrder = false)
        {
            foreach (var pos in Box(minPos, maxPos)) onBlock(GetBlock(pos), pos.X, pos.Y, pos.Z);
        }

        /// <summary>
        /// onChunkMissing is never called, because no position counts as missing here.
        /// </summary>
        public void SearchBlocks(BlockPos minPos, BlockPos maxPos, ActionConsumable<Block, BlockPos> onBlock, Action<int, int, int> onChunkMissing = null)
        {
            foreach (var pos in Box(minPos, maxPos)) if (!onBlock(GetBlock(pos), pos)) return;
        }

        public void SearchFluidBlocks(BlockPos minPos, BlockPos maxPos, ActionConsumable<Block, BlockPos> onBlock, Action<int, int, int> onChunkMissing = null)
        {
            foreach (var pos in Box(minPos, maxPos)) if (FluidId(pos) != 0 && !onBlock(Blocks[FluidId(pos)], pos)) return;
        }

        // ---- server to client

        public void SyncBlockEntity(BlockEntity blockEntity, bool redrawOnClient)
        {
            if (Side == EnumAppSide.Client)
            {
                if (redrawOnClient) Redraw(blockEntity);
                return;
            }
            var tree = new TreeAttribute();
            blockEntity.ToTreeAttributes(tree);
            game.Mirror(this, w => w.GetBlockEntity(blockEntity.Pos)?.FromTreeAttributes(tree.Clone(), w));
        }

        /// <summary>The client receives a block change: no placement logic runs, its block entity is made anew.</summary>
        internal void MirrorSetBlock(int blockId, BlockPos pos, int layer, BlockEntity serverEntity)
        {
            var layerMap = layer == BlockLayersAccess.Fluid ? fluid : solid;
            if (blockId == 0) layerMap.Remove(pos); else layerMap[pos] = blockId;
            if (layer == BlockLayersAccess.Fluid) return;
            RemoveBlockEntity(pos);
            if (serverEntity == null) return;
            SpawnBlockEntity(Blocks[blockId], pos);
            var tree = new TreeAttribute();
            serverEntity.ToTreeAttributes(tree);
            GetBlockEntity(pos).FromTreeAttributes(tree, this);
        }
    }

    public class RecordingMeshPool : ITerrainMeshPool
    {
        public List<string> Parts = new List<string>();
        public void AddMeshData(MeshData data, int lodlevel = 1) { if (data != null) Parts.AddRange(data.Parts); }
    }

    public class ServerWorld : GameWorld, IServerWorldAccessor, ILandClaimAPI
    {
        public ServerWorld(Game game, ICoreAPI api) : base(game, api) { }
        public ILandClaimAPI Claims => this;
        public List<LandClaim> All { get; } = new List<LandClaim>();
        public LandClaim[] Get(BlockPos pos) => All.Where(claim => claim.PositionInside(pos)).ToArray();
        public void Add(LandClaim claim) => All.Add(claim);
    }

    public class ClientWorld : GameWorld, IClientWorldAccessor, IAsyncParticleManager
    {
        public ClientWorld(Game game, ICoreAPI api) : base(game, api) { }
        public IClientPlayer Player => Players.FirstOrDefault();

        private static readonly Dictionary<Type, bool> asksForParticleTicks = new Dictionary<Type, bool>();

        /// <summary>Whether the block's class overrides ShouldReceiveClientParticleTicks (looked up once per class).</summary>
        private static bool AsksForParticleTicks(Block block)
        {
            lock (asksForParticleTicks)
            {
                if (!asksForParticleTicks.TryGetValue(block.GetType(), out bool asks))
                {
                    asks = block.GetType().GetMethod(nameof(Block.ShouldReceiveClientParticleTicks)).DeclaringType != typeof(Block);
                    asksForParticleTicks[block.GetType()] = asks;
                }
                return asks;
            }
        }

        public ILoadedSound LoadSound(SoundParams param) => new LoadedSound(this, param);

        public int Spawn(IParticlePropertiesProvider particleProperties) => SpawnParticles(particleProperties);

        /// <summary>Client tick: as the game's, plus the particle ticks of the blocks that ask for them.</summary>
        public override void Tick()
        {
            base.Tick();
            foreach (var pos in SolidPositions().Where(p => AsksForParticleTicks(GetBlock(p))).ToArray())
            {
                Block block = GetBlock(pos);
                // Here particle ticks run inside the client game tick, with no wind (0) and a
                // fixed 0.05 seconds, while the game runs them on its own particle thread.
                if (block.ShouldReceiveClientParticleTicks(this, Player, pos, out _)) block.OnAsyncClientParticleTick(this, pos, 0, 0.05f);
            }
        }
    }

    public class LoadedSound : ILoadedSound
    {
        private readonly GameWorld world;
        public LoadedSound(GameWorld world, SoundParams param) { this.world = world; Params = param; }
        public SoundParams Params { get; }
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// The length is fixed at ten seconds whatever the sound, and Start and Stop only record;
        /// no audio is loaded or played, unlike the game.
        /// </summary>
        public float SoundLengthSeconds => 10;
        public float PlaybackPosition { get; set; }
        public void Start() { IsPlaying = true; world.Record("soundstart " + Params.Location); }
        public void Stop() { IsPlaying = false; world.Record("soundstop " + Params.Location); }
        public void Dispose() { }
    }
}
