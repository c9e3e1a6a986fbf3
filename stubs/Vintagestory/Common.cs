// Stand-in for the game's Vintagestory.API.Common: the API surface, collectibles, blocks, items, stacks and block entities.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public enum EnumAppSide { Server = 1, Client = 2, Universal = 3 }
    public enum EnumHandling { PassThrough, Handled, PreventDefault, PreventSubsequent }
    public enum EnumHandHandling { NotHandled, Handled, PreventDefault, PreventDefaultAction }
    public enum EnumItemClass { Block, Item }
    public enum EnumGameMode { Guest, Survival, Creative, Spectator }
    public enum EnumIgniteState { NotIgnitable, NotIgnitablePreventDefault, Ignitable, IgniteNow }
    public enum EnumMouseButton { Left, Middle, Right, None }
    public enum EnumMatterState { Solid, Liquid, Gas }
    public enum EnumParticleModel { Quad, Cube }
    public enum EnumLogType { Chat, Event, StoryEvent, Build, VerboseDebug, Debug, Notification, Warning, Error, Fatal, Audit, Worldgen }

    public delegate bool ActionConsumable<T>(T t);
    public delegate T CreateCachableObjectDelegate<T>();

    public static class EnumAppSideExtensions
    {
        public static bool IsServer(this EnumAppSide side) => side == EnumAppSide.Server;
        public static bool IsClient(this EnumAppSide side) => side == EnumAppSide.Client;
    }

    public static class BlockLayersAccess
    {
        public const int Default = 0;
        public const int Solid = 1;
        public const int Fluid = 2;
    }

    [JsonConverter(typeof(AssetLocationConverter))]
    public class AssetLocation : IEquatable<AssetLocation>
    {
        public string Domain { get; }
        public string Path { get; }

        public AssetLocation(string domainAndPath)
        {
            int colon = domainAndPath.IndexOf(':');
            Domain = colon < 0 ? "game" : domainAndPath.Substring(0, colon).ToLowerInvariant();
            Path = (colon < 0 ? domainAndPath : domainAndPath.Substring(colon + 1)).ToLowerInvariant();
        }

        public AssetLocation(string domain, string path)
        {
            Domain = (domain ?? "game").ToLowerInvariant();
            Path = path.ToLowerInvariant();
        }

        public string FirstPathPart(int posFromLeft = 0) => Path.Split('/')[posFromLeft];
        public bool Equals(AssetLocation other) => other != null && other.Domain == Domain && other.Path == Path;
        public override bool Equals(object obj) => Equals(obj as AssetLocation);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => Domain + ":" + Path;
        public static implicit operator AssetLocation(string code) => code == null ? null : new AssetLocation(code);
    }

    public class AssetLocationConverter : JsonConverter<AssetLocation>
    {
        public override AssetLocation ReadJson(JsonReader reader, Type objectType, AssetLocation existingValue, bool hasExistingValue, JsonSerializer serializer)
            => reader.Value is string code ? new AssetLocation(code) : null;
        public override void WriteJson(JsonWriter writer, AssetLocation value, JsonSerializer serializer) => writer.WriteValue(value.ToString());
    }

    public interface ILogger
    {
        void Log(EnumLogType logType, string format, params object[] args);
        void Event(string format, params object[] args);
        void Notification(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Debug(string format, params object[] args);
        void VerboseDebug(string format, params object[] args);
    }

    public interface IAsset
    {
        T ToObject<T>();
        BitmapRef ToBitmap(ICoreClientAPI capi);
    }

    public interface IAssetManager
    {
        IAsset Get(AssetLocation location);
        IAsset TryGet(AssetLocation location);
    }

    public interface IModLoader
    {
        T GetModSystem<T>(bool withInheritance = true) where T : ModSystem;
        bool IsModEnabled(string modId);
    }

    public interface ICoreAPI
    {
        EnumAppSide Side { get; }
        IWorldAccessor World { get; }
        ILogger Logger { get; }
        IModLoader ModLoader { get; }
        IAssetManager Assets { get; }
        Dictionary<string, object> ObjectCache { get; }
        void RegisterBlockClass(string className, Type blockType);
        void RegisterItemClass(string className, Type itemType);
        void RegisterBlockEntityClass(string className, Type blockEntityType);
        void RegisterBlockEntityBehaviorClass(string className, Type blockEntityBehaviorType);
        T LoadModConfig<T>(string filename);
        void StoreModConfig<T>(T jsonSerializeableData, string filename);
    }

    public abstract class ModSystem
    {
        public virtual bool ShouldLoad(EnumAppSide forSide) => true;
        public virtual void Start(ICoreAPI api) { }
        public virtual void StartClientSide(ICoreClientAPI api) { }
        public virtual void StartServerSide(Server.ICoreServerAPI api) { }
    }

    public interface IGameCalendar
    {
        double TotalHours { get; }
        double TotalDays { get; }
        float HourOfDay { get; }
        float HoursPerDay { get; }
        EnumSeason GetSeason(BlockPos pos);
        string PrettyDate();
    }

    public enum EnumSeason { Spring, Summer, Fall, Winter }

    public interface IPlayerInventoryManager
    {
        ItemSlot ActiveHotbarSlot { get; }
    }

    public interface IWorldPlayerData
    {
        EnumGameMode CurrentGameMode { get; set; }
    }

    public interface IPlayer
    {
        string PlayerUID { get; }
        EntityPlayer Entity { get; }
        IPlayerInventoryManager InventoryManager { get; }
        IWorldPlayerData WorldData { get; }
    }

    public interface IWorldAccessor
    {
        ICoreAPI Api { get; }
        EnumAppSide Side { get; }
        ILogger Logger { get; }
        IBlockAccessor BlockAccessor { get; }
        IGameCalendar Calendar { get; }
        long ElapsedMilliseconds { get; }
        Random Rand { get; }
        int Seed { get; }
        ITreeAttribute Config { get; }
        IPlayer[] AllPlayers { get; }
        IPlayer[] AllOnlinePlayers { get; }
        List<CollectibleObject> Collectibles { get; }
        IPlayer PlayerByUid(string playerUid);
        Block GetBlock(int blockId);
        Block GetBlock(AssetLocation blockCode);
        Item GetItem(AssetLocation itemCode);
        void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        int SpawnParticles(IParticlePropertiesProvider particlePropertiesProvider, IPlayer dualCallByPlayer = null);
        Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null);
        void SpawnEntity(Entity entity);
        Entity GetNearestEntity(Vec3d position, float horRange, float vertRange, ActionConsumable<Entity> matches = null);
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
        void UnregisterGameTickListener(long listenerId);
        long RegisterCallback(Action<float> OnTimePassed, int millisecondDelay);
        int ApplyColorMapOnRgba(string climateColorMap, string seasonColorMap, int color, int rain, int temp, bool flipRb = true);
    }

    public enum EnumGetClimateMode { WorldGenValues, NowValues }

    public class ClimateCondition
    {
        public float Temperature;
    }

    public interface IBlockAccessor
    {
        Block GetBlock(BlockPos pos);
        Block GetBlock(BlockPos pos, int layer);
        Block GetBlock(int x, int y, int z);
        Block GetBlock(AssetLocation code);
        Block GetBlockOrNull(int x, int y, int z, int layer = BlockLayersAccess.Default);
        void SetBlock(int blockId, BlockPos pos);
        void SetBlock(int blockId, BlockPos pos, int layer);
        void ExchangeBlock(int blockId, BlockPos pos);
        void BreakBlock(BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1);
        BlockEntity GetBlockEntity(BlockPos pos);
        void RemoveBlockEntity(BlockPos pos);
        void MarkBlockDirty(BlockPos pos);
        void WalkBlocks(BlockPos minPos, BlockPos maxPos, Action<Block, int, int, int> onBlock, bool centerOrder = false);
        void SearchBlocks(BlockPos minPos, BlockPos maxPos, ActionConsumable<Block, BlockPos> onBlock, Action<int, int, int> onChunkMissing = null);
        void SearchFluidBlocks(BlockPos minPos, BlockPos maxPos, ActionConsumable<Block, BlockPos> onBlock, Action<int, int, int> onChunkMissing = null);
        ClimateCondition GetClimateAt(BlockPos pos, EnumGetClimateMode mode = EnumGetClimateMode.NowValues);
    }

    public delegate bool ActionConsumable<T1, T2>(T1 t1, T2 t2);

    public class CombustibleProperties
    {
        public int BurnTemperature;
        public float BurnDuration;
    }

    public class BlockSelection
    {
        public BlockPos Position;
        public BlockFacing Face;
        public BlockSelection Clone() => new BlockSelection { Position = Position?.Copy(), Face = Face };
    }

    public class EntitySelection
    {
    }

    public delegate ItemStack[] WorldInteractionMatcherDelegate(WorldInteraction wi, BlockSelection blockSelection, EntitySelection entitySelection);

    public class WorldInteraction
    {
        public string ActionLangCode;
        public string HotKeyCode;
        public EnumMouseButton MouseButton;
        public ItemStack[] Itemstacks;
        public WorldInteractionMatcherDelegate GetMatchingStacks;
    }

    public class CompositeShape
    {
        public AssetLocation Base;
        public float rotateX, rotateY, rotateZ;
    }

    public class Shape
    {
        /// <summary>The asset this shape was read from (the stand-in's meshes name their shapes by it).</summary>
        [JsonIgnore] public AssetLocation Location;
    }

    public class BakedCompositeTexture
    {
        public int TextureSubId;
    }

    public class CompositeTexture
    {
        public BakedCompositeTexture Baked = new BakedCompositeTexture();
    }

    public class AnimationMetaData
    {
        public string Animation;
        public string Code;
        public float AnimationSpeed = 1;
    }

    public interface IParticlePropertiesProvider { }

    public class AdvancedParticleProperties : IParticlePropertiesProvider
    {
        public Vec3d basePos = new Vec3d();
        public NatFloat Quantity = NatFloat.createUniform(1, 0);
        public NatFloat[] PosOffset;
        public NatFloat[] Velocity;
        public NatFloat[] HsvaColor;
        public NatFloat LifeLength;
        public NatFloat GravityEffect;
        public NatFloat Size;
        public EvolvingNatFloat SizeEvolve;
        public EvolvingNatFloat OpacityEvolve;
        public EnumParticleModel ParticleModel;
        public bool TerrainCollision = true;
        public bool SwimOnLiquid;
        public float WindAffectednesAtPos;
    }

    public class SimpleParticleProperties : IParticlePropertiesProvider
    {
        public int Color;
        public Vec3d MinPos, AddPos;
        public EvolvingNatFloat SizeEvolve;
        public bool SelfPropelled;

        public SimpleParticleProperties(float minQuantity, float maxQuantity, int color, Vec3d minPos, Vec3d maxPos, Vec3f minVelocity, Vec3f maxVelocity,
            float lifeLength = 1, float gravityEffect = 1, float minSize = 1, float maxSize = 1, EnumParticleModel model = EnumParticleModel.Cube)
        {
            // Only the colour, the lowest position and the spread to the highest position are
            // kept, and quantity, velocities, life length, gravity, size and model are dropped,
            // while the game's class stores every argument.
            Color = color; MinPos = minPos;
            AddPos = new Vec3d(maxPos.X - minPos.X, maxPos.Y - minPos.Y, maxPos.Z - minPos.Z);
        }
    }

    public class SoundParams
    {
        public AssetLocation Location;
        public bool ShouldLoop;
        public Vec3f Position;
        public bool DisposeOnFinish = true;
        public float Volume = 1;
    }

    public interface ILoadedSound : IDisposable
    {
        SoundParams Params { get; }
        bool IsPlaying { get; }
        float SoundLengthSeconds { get; }
        float PlaybackPosition { get; set; }
        void Start();
        void Stop();
    }

    /// <summary>A Block or Item type: what the game reads from a blocktype or itemtype file.</summary>
    public abstract class CollectibleObject
    {
        public int Id;
        public AssetLocation Code;
        public JsonObject Attributes;
        public CombustibleProperties CombustibleProps;
        public int Durability;
        public VariantDictionary Variant = new VariantDictionary();
        public string VariantBaseCode;
        protected ICoreAPI api;

        public abstract EnumItemClass ItemClass { get; }

        public virtual void OnLoaded(ICoreAPI api) { this.api = api; }

        public string FirstCodePart(int partsAfterFirst = 0) => SplitCode().ElementAtOrDefault(partsAfterFirst);
        public string LastCodePart(int partsBeforeLast = 0)
        {
            var parts = SplitCode();
            return parts.Length > partsBeforeLast ? parts[parts.Length - 1 - partsBeforeLast] : null;
        }
        private string[] SplitCode() => Code.Path.Split('-');

        public AssetLocation CodeWithVariant(string type, string value) => CodeWithVariants(new Dictionary<string, string> { { type, value } });

        public AssetLocation CodeWithVariants(Dictionary<string, string> valuesByType)
        {
            var states = Variant.Keys.Select(key => valuesByType.TryGetValue(key, out var v) ? v : Variant[key]);
            return new AssetLocation(Code.Domain, string.Join("-", new[] { VariantBaseCode }.Concat(states)));
        }

        public AssetLocation CodeWithParts(params string[] components)
        {
            var parts = SplitCode();
            Array.Copy(components, 0, parts, parts.Length - components.Length, components.Length);
            return new AssetLocation(Code.Domain, string.Join("-", parts));
        }

        public virtual int GetMaxDurability(ItemStack itemstack) => Durability;

        public virtual void DamageItem(IWorldAccessor world, Entity byEntity, ItemSlot itemslot, int amount = 1)
        {
            ItemStack stack = itemslot.Itemstack;
            int left = stack.Attributes.GetInt("durability", GetMaxDurability(stack)) - amount;
            stack.Attributes.SetInt("durability", left);
            // A worn-out stack just disappears here, while the game's CollectibleObject also plays
            // a tool-break sound when a player's tool breaks.
            if (left <= 0) itemslot.Itemstack = null;
            itemslot.MarkDirty();
        }

        public virtual List<ItemStack> GetHandBookStacks(ICoreClientAPI capi) => new List<ItemStack> { this is Block b ? new ItemStack(b) : new ItemStack((Item)this) };

        public virtual void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) { }

        public virtual void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) { }

        public override string ToString() => Code?.ToString();
    }

    public class VariantDictionary : Dictionary<string, string>
    {
        public new string this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }

    public class Item : CollectibleObject
    {
        public override EnumItemClass ItemClass => EnumItemClass.Item;
    }

    public class ItemStack
    {
        public CollectibleObject Collectible;
        public int StackSize;
        public ITreeAttribute Attributes = new TreeAttribute();

        public ItemStack() { }
        public ItemStack(Block block, int stacksize = 1) { Collectible = block; StackSize = stacksize; }
        public ItemStack(Item item, int stacksize = 1) { Collectible = item; StackSize = stacksize; }

        public Item Item => Collectible as Item;
        public Block Block => Collectible as Block;
        public EnumItemClass Class => Collectible?.ItemClass ?? EnumItemClass.Item;

        public ItemStack Clone() => new ItemStack { Collectible = Collectible, StackSize = StackSize, Attributes = Attributes.Clone() };

        public bool Equals(IWorldAccessor worldForResolve, ItemStack sourceStack, params string[] ignoreAttributeSubTrees)
            => sourceStack != null && sourceStack.Collectible?.Code?.Equals(Collectible?.Code) == true && sourceStack.Class == Class
               && ((TreeAttribute)Attributes).ValuesEqual(sourceStack.Attributes, ignoreAttributeSubTrees);

        public ITreeAttribute ToTree()
        {
            var tree = new TreeAttribute();
            tree.SetString("class", Class.ToString());
            tree.SetString("code", Collectible.Code.ToString());
            tree.SetInt("size", StackSize);
            tree["attributes"] = Attributes.Clone();
            return tree;
        }

        public static ItemStack FromTree(ITreeAttribute tree, IWorldAccessor world)
        {
            if (tree == null) return null;
            var code = new AssetLocation(tree.GetString("code"));
            CollectibleObject collectible = tree.GetString("class") == "Block" ? world?.GetBlock(code) : world?.GetItem(code);
            return new ItemStack { Collectible = collectible, StackSize = tree.GetInt("size"), Attributes = tree.GetTreeAttribute("attributes")?.Clone() ?? new TreeAttribute() };
        }

        public override string ToString() => StackSize + "x " + Collectible?.Code;
    }

    public class ItemSlot
    {
        public ItemStack Itemstack;
        public bool Empty => Itemstack == null || Itemstack.StackSize <= 0;
        public int StackSize => Itemstack?.StackSize ?? 0;

        /// <summary>
        /// This hands back a copy even when the whole stack is taken, while the game's ItemSlot
        /// then hands back the slot's own stack object.
        /// </summary>
        public ItemStack TakeOut(int quantity)
        {
            if (Empty) return null;
            ItemStack split = Itemstack.Clone();
            split.StackSize = Math.Min(quantity, Itemstack.StackSize);
            Itemstack.StackSize -= split.StackSize;
            if (Itemstack.StackSize <= 0) Itemstack = null;
            return split;
        }

        /// <summary>
        /// This does nothing here, while the game's ItemSlot tells its inventory that the slot
        /// changed.
        /// </summary>
        public virtual void MarkDirty() { }
    }

    public class InventoryGeneric
    {
        private readonly ItemSlot[] slots;
        private ITreeAttribute unresolved;
        public ICoreAPI Api;

        /// <summary>
        /// invId and onNewSlot are ignored and every slot is a plain ItemSlot, while the game's
        /// inventory reads its class name and instance from invId and lets onNewSlot create the
        /// slots.
        /// </summary>
        public InventoryGeneric(int quantitySlots, string invId, ICoreAPI api, object onNewSlot = null)
        {
            slots = Enumerable.Range(0, quantitySlots).Select(_ => new ItemSlot()).ToArray();
            Api = api;
        }

        public ItemSlot this[int slotId] => slots[slotId];

        public void FromTreeAttributes(ITreeAttribute tree)
        {
            unresolved = tree;
            if (Api != null) ResolveBlocksOrItems();
        }

        public void ResolveBlocksOrItems()
        {
            if (unresolved == null) return;
            for (int i = 0; i < slots.Length; i++) slots[i].Itemstack = ItemStack.FromTree(unresolved.GetTreeAttribute("slot" + i), Api.World);
            unresolved = null;
        }

        public void ToTreeAttributes(ITreeAttribute tree)
        {
            // Slots are written as slot0, slot1 and so on at the top of the tree, with empty slots
            // as null, while the game's inventory writes a slot count and a separate slots
            // subtree.
            for (int i = 0; i < slots.Length; i++) tree["slot" + i] = slots[i].Empty ? null : slots[i].Itemstack.ToTree();
        }
    }
}
