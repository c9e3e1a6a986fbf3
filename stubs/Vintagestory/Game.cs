// Stand-in for the game itself (its mod loader, both sides in one process, assets, network and the player's actions):
// the "game side" that the start example and the tests drive. Nothing here is drawn or played; it is recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace Vintagestory
{
    public class ModInfo
    {
        public string Name;
        public string ModID;
        public string Version;
        public string Side = "Universal";
    }

    public class LoadedMod
    {
        public ModInfo Info;
        public string AssetFolder;
        public Type[] Systems;
    }

    public class Game
    {
        public GameCalendar Calendar { get; } = new GameCalendar();
        /// <summary>False while the calendar is not loaded yet: the worlds then have none.</summary>
        public bool CalendarLoaded { get; set; } = true;
        public long ElapsedMilliseconds { get; private set; }
        public int Seed { get; set; } = 1234567;
        public ITreeAttribute WorldConfig { get; } = new TreeAttribute();
        public float Temperature { get; set; } = 20;
        public bool IsSinglePlayer { get; }
        public List<string> Log { get; } = new List<string>();
        public List<LoadedMod> Mods { get; } = new List<LoadedMod>();
        public ServerApi Server { get; private set; }
        public ClientApi Client { get; private set; }
        public GamePlayer Player => Server.World.Players.FirstOrDefault();
        private SideApi[] Sides => new SideApi[] { Server, Client };

        /// <summary>Game seconds that pass in one real second (a game day lasts 48 real minutes).</summary>
        public const double SpeedOfTime = 30;
        public static string GameAssetFolder => Path.Combine(AppContext.BaseDirectory, "assets");

        public Game(string dataPath = null, bool singlePlayer = true)
        {
            GamePaths.DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "vsstandin-" + Guid.NewGuid().ToString("N"));
            IsSinglePlayer = singlePlayer;
            Calendar.Set(5, 4, 13);
        }

        public IEnumerable<string> AssetFolders => new[] { GameAssetFolder }.Concat(Mods.Select(m => m.AssetFolder));

        /// <summary>Loads a mod as the game does: its modinfo.json, its assembly (named as its mod id) and its assets folder.</summary>
        public LoadedMod LoadMod(string folder)
        {
            ModInfo info = JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(Path.Combine(folder, "modinfo.json")));
            Assembly assembly = Assembly.Load(new AssemblyName(info.ModID));
            // The mod's assembly is looked up by its mod id among those the process can already
            // resolve, and each non-abstract ModSystem subclass in it becomes one of its systems;
            // the game itself reads the DLL files in the mod's folder instead.
            return AddMod(info, Path.Combine(folder, "assets"), assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ModSystem)) && !t.IsAbstract).ToArray());
        }

        public LoadedMod AddMod(ModInfo info, string assetFolder, params Type[] systems)
        {
            var mod = new LoadedMod { Info = info, AssetFolder = assetFolder, Systems = systems };
            Mods.Add(mod);
            return mod;
        }

        /// <summary>Starts both sides (server, then client) and lets the player join.</summary>
        public void Start()
        {
            Lang.Load(AssetFolders);
            Server = new ServerApi(this);
            Server.Start(Mods.Where(m => m.Info.Side != "Client"));
            Client = new ClientApi(this);
            Client.Start(Mods.Where(m => m.Info.Side != "Server"));
            SetStorm(Calendar.TotalDays + 7, false);
            Join("Player", "player-uid-1");
            EnumHandling handling = EnumHandling.PassThrough;
            foreach (IsPlayerReadyDelegate handler in Client.IsPlayerReadyHandlers) handler(ref handling);
        }

        /// <summary>Another player joins (multiplayer).</summary>
        public void Join(string name, string uid)
        {
            foreach (SideApi side in Sides)
            {
                var player = new GamePlayer(name, uid, side.World);
                player.Entity.Pos.SetPos(0.5, 1, 0.5);
                side.World.Players.Add(player);
                // Only the first player to join gets an entity spawned in each world; later
                // players' entities are built but never spawned, whereas the game spawns one for
                // every player.
                if (side.World.Players.Count == 1) side.World.SpawnEntity(player.Entity);
            }
        }

        public void LeaveWorld()
        {
            Client.LeaveWorldHandlers?.Invoke();
            Client.LeftWorldHandlers?.Invoke();
            Server.RunPhase(EnumServerRunPhase.Shutdown);
        }

        internal void Mirror(GameWorld from, Action<GameWorld> onClient)
        {
            // Server-world changes are handed straight to the client world in the same process,
            // where the game sends them to clients over the network; changes made on the client
            // world are not copied back.
            if (from is ServerWorld && Client != null) onClient(Client.World);
        }

        /// <summary>Game time passes: in steps of at most 50 ms the calendar moves on and each side runs its tick.</summary>
        public void Tick(int milliseconds)
        {
            long target = ElapsedMilliseconds + milliseconds;
            while (ElapsedMilliseconds < target)
            {
                long step = Math.Min(50, target - ElapsedMilliseconds);
                ElapsedMilliseconds += step;
                Calendar.TotalHours += step / 1000.0 * SpeedOfTime / 3600;
                Server.World.Tick();
                Client?.World.Tick();
            }
        }

        public void AddGameHours(double hours) => Calendar.TotalHours += hours;

        // ---- the world, as the game side sets it up

        public void SetBlock(string code, BlockPos pos) => Server.World.SetBlock(Server.World.GetBlock(new AssetLocation(code)).BlockId, pos);
        public Block BlockAt(BlockPos pos) => Server.World.GetBlock(pos);
        public BlockEntity BlockEntityAt(BlockPos pos) => Server.World.GetBlockEntity(pos);

        public void SetStorm(double nextStormTotalDays, bool nowStormActive)
        {
            foreach (SideApi side in Sides) side.ModLoader.GetModSystem<SystemTemporalStability>().SetStormState(nextStormTotalDays, nowStormActive);
        }

        public void DeclareRoom(Room room)
        {
            foreach (SideApi side in Sides) side.ModLoader.GetModSystem<RoomRegistry>().Rooms.Add(room);
        }

        public void AddClaim(string ownerName, BlockPos from, BlockPos to)
            => Server.World.Add(new LandClaim { LastKnownOwnerName = ownerName, Areas = { new Cuboidi(from, to) } });

        // ---- acting as the player

        public void MovePlayer(double x, double y, double z)
        {
            // Only the first player in each world is moved, and SetControls and the held slot
            // likewise touch only that player, so later joiners are never moved or given controls
            // here.
            foreach (SideApi side in Sides) side.World.Players[0].Entity.Pos.SetPos(x, y, z);
        }

        /// <summary>The player stands on top of the block at pos.</summary>
        public void StandOn(BlockPos pos) => MovePlayer(pos.X + 0.5, pos.Y + 1, pos.Z + 0.5);

        public void SetControls(bool sneak = false, bool sprint = false)
        {
            foreach (SideApi side in Sides)
            {
                side.World.Players[0].Entity.Controls.Sneak = sneak;
                side.World.Players[0].Entity.Controls.Sprint = sprint;
            }
        }

        /// <summary>Puts a stack of the given block or item into the player's active hotbar slot (null empties it).</summary>
        public ItemSlot Hold(string code, int quantity = 1)
        {
            ItemSlot slot = Player.InventoryManager.ActiveHotbarSlot;
            if (code == null) slot.Itemstack = null;
            else
            {
                var location = new AssetLocation(code);
                Block block = Server.World.GetBlock(location);
                slot.Itemstack = block != null ? new ItemStack(block, quantity) : new ItemStack(Server.World.GetItem(location) ?? throw new ArgumentException("No block or item " + code), quantity);
            }
            SyncSlot();
            return slot;
        }

        private void SyncSlot()
        {
            ItemStack stack = Player.InventoryManager.ActiveHotbarSlot.Itemstack;
            // The client's copy of the held stack is rebuilt from the server stack's tree
            // attributes in place of the inventory packets the game sends, so every player action
            // here calls this itself.
            Client.World.Players[0].InventoryManager.ActiveHotbarSlot.Itemstack = stack == null ? null : ItemStack.FromTree(stack.ToTree(), Client.World);
        }

        /// <summary>Places the held block on the given face of the block at pos; it takes one from the slot when placed.</summary>
        public bool PlaceHeld(BlockPos pos, BlockFacing face)
        {
            ItemSlot slot = Player.InventoryManager.ActiveHotbarSlot;
            var sel = new BlockSelection { Position = pos.AddCopy(face), Face = face };
            string failureCode = null;
            bool placed = slot.Itemstack?.Block?.TryPlaceBlock(Server.World, Player, slot.Itemstack, sel, ref failureCode) == true;
            if (placed && Player.WorldData.CurrentGameMode != EnumGameMode.Creative) slot.TakeOut(1);
            SyncSlot();
            return placed;
        }

        /// <summary>Right-click on the block at pos: the held item may handle it, else the block's OnBlockInteractStart runs.</summary>
        public bool Interact(BlockPos pos, BlockFacing face = null)
        {
            ItemSlot slot = Player.InventoryManager.ActiveHotbarSlot;
            var sel = new BlockSelection { Position = pos.Copy(), Face = face ?? BlockFacing.UP };
            EnumHandHandling handling = EnumHandHandling.NotHandled;
            slot.Itemstack?.Collectible.OnHeldInteractStart(slot, Player.Entity, sel, null, true, ref handling);
            bool result = handling == EnumHandHandling.PreventDefault || handling == EnumHandHandling.PreventDefaultAction
                || Server.World.GetBlock(pos).OnBlockInteractStart(Server.World, Player, sel);
            SyncSlot();
            return result;
        }

        public void Break(BlockPos pos)
        {
            Server.World.BreakBlock(pos, Player);
            SyncSlot();
        }

        /// <summary>Ignites the block at pos with the held igniter: OnTryIgniteBlock as the seconds pass, then OnTryIgniteBlockOver.</summary>
        public bool Ignite(BlockPos pos)
        {
            if (Player.InventoryManager.ActiveHotbarSlot.Itemstack?.Block?.HasBehavior<BlockBehaviorCanIgnite>() != true) return false;
            Block block = Server.World.GetBlock(pos);
            // In place of the igniter's held-interaction steps, ignition is tried up to 200 times,
            // 0.05 s apart, with a 50 ms Tick after each, so at most ten seconds of holding pass
            // before it gives up.
            for (float seconds = 0; seconds < 10; seconds += 0.05f)
            {
                EnumIgniteState state = block.OnTryIgniteBlock(Player.Entity, pos, seconds);
                if (state == EnumIgniteState.NotIgnitable || state == EnumIgniteState.NotIgnitablePreventDefault) return false;
                if (state == EnumIgniteState.IgniteNow)
                {
                    EnumHandling handling = EnumHandling.PassThrough;
                    block.OnTryIgniteBlockOver(Player.Entity, pos, seconds, ref handling);
                    return true;
                }
                Tick(50);
            }
            return false;
        }

        public string BlockInfo(BlockPos pos) => Server.World.GetBlock(pos).GetPlacedBlockInfo(Server.World, pos, Player);

        /// <summary>Presses a key combination: the hotkey mapped to it runs its handler.</summary>
        public bool PressKey(GlKeys key, bool ctrl = false, bool alt = false, bool shift = false) => PressKey((int)key, ctrl, alt, shift);

        public bool PressKey(int keyCode, bool ctrl = false, bool alt = false, bool shift = false)
        {
            var combination = new KeyCombination { KeyCode = keyCode, Ctrl = ctrl, Alt = alt, Shift = shift };
            HotKey hotkey = Client.HotKeys.Values.FirstOrDefault(h => h.CurrentMapping.Matches(combination));
            return hotkey?.Handler?.Invoke(combination) == true;
        }

        // ---- the screen

        public List<GuiDialog> OpenDialogs => Client.OpenedGuis;

        public GuiDialog Dialog(string toggleKeyCombinationCode) => OpenDialogs.FirstOrDefault(d => d.ToggleKeyCombinationCode == toggleKeyCombinationCode);

        /// <summary>The texts that an open dialog shows, in order.</summary>
        public List<string> Texts(string toggleKeyCombinationCode)
            => Dialog(toggleKeyCombinationCode)?.SingleComposer?.Elements.Where(e => e.Text != null).Select(e => e.Text).ToList() ?? new List<string>();

        public string Screen() => string.Join(Environment.NewLine, OpenDialogs.Select(d => "[" + d.ToggleKeyCombinationCode + "] " + string.Join(" | ", Texts(d.ToggleKeyCombinationCode))));

        public GuiElement Element(string dialogCode, string key) => Dialog(dialogCode)?.SingleComposer?.Elements.FirstOrDefault(e => e.Key == key);

        public void FlipSwitch(string dialogCode, string key)
        {
            var element = (GuiElementSwitch)Element(dialogCode, key);
            element.On = !element.On;
            element.Handler(element.On);
        }

        public void PickDropDown(string dialogCode, string key, string value)
        {
            var element = (GuiElementDropDown)Element(dialogCode, key);
            element.SelectedIndex = Array.IndexOf(element.Values, value);
            element.Handler(value, true);
        }

        public void CloseByTitleBar(string dialogCode) => ((GuiElementDialogTitleBar)Element(dialogCode, "title")).OnClose();

        internal void Write(string side, EnumLogType type, string message)
        {
            lock (Log) Log.Add("[" + side + " " + type + "] " + message);
        }
    }

    public class GameLogger : ILogger
    {
        private readonly Game game;
        private readonly string side;
        public GameLogger(Game game, string side) { this.game = game; this.side = side; }

        public void Log(EnumLogType logType, string format, params object[] args) => game.Write(side, logType, args.Length == 0 ? format : string.Format(format, args));
        public void Event(string format, params object[] args) => Log(EnumLogType.Event, format, args);
        public void Notification(string format, params object[] args) => Log(EnumLogType.Notification, format, args);
        public void Warning(string format, params object[] args) => Log(EnumLogType.Warning, format, args);
        public void Error(string format, params object[] args) => Log(EnumLogType.Error, format, args);
        public void Debug(string format, params object[] args) => Log(EnumLogType.Debug, format, args);
        public void VerboseDebug(string format, params object[] args) => Log(EnumLogType.VerboseDebug, format, args);
    }

    public class GamePlayer : IClientPlayer, IServerPlayer, IPlayerInventoryManager, IWorldPlayerData
    {
        public GamePlayer(string name, string uid, IWorldAccessor world)
        {
            PlayerName = name;
            PlayerUID = uid;
            Entity = new EntityPlayer { PlayerUID = uid, World = world };
        }

        public string PlayerName { get; }
        public string PlayerUID { get; }
        public EntityPlayer Entity { get; }
        public IPlayerInventoryManager InventoryManager => this;
        public IWorldPlayerData WorldData => this;
        public ItemSlot ActiveHotbarSlot { get; } = new ItemSlot();
        public EnumGameMode CurrentGameMode { get; set; } = EnumGameMode.Survival;
    }

    public class Asset : IAsset
    {
        public Asset(AssetLocation location, byte[] data) { Location = location; Data = data; }
        public AssetLocation Location { get; }
        public byte[] Data { get; }

        public T ToObject<T>()
        {
            T result = JsonConvert.DeserializeObject<T>(System.Text.Encoding.UTF8.GetString(Data));
            if (result is Shape shape) shape.Location = Location;
            return result;
        }

        public BitmapRef ToBitmap(ICoreClientAPI capi) => new BitmapExternal(Data);
    }

    /// <summary>What both sides share: class registries, mod systems, mod config files, assets and the loading of block and item types.</summary>
    public abstract class SideApi : ICoreAPI, IModLoader, IAssetManager
    {
        protected readonly Game game;
        private readonly Dictionary<string, Type> blockClasses = new Dictionary<string, Type>(), itemClasses = new Dictionary<string, Type>(),
            blockEntityClasses = new Dictionary<string, Type>(), blockEntityBehaviorClasses = new Dictionary<string, Type>(), blockBehaviorClasses = new Dictionary<string, Type>();
        private readonly HashSet<string> enabledMods = new HashSet<string>();

        protected SideApi(Game game, string side)
        {
            this.game = game;
            Logger = new GameLogger(game, side);
        }

        public abstract EnumAppSide Side { get; }
        public GameWorld World { get; protected set; }
        IWorldAccessor ICoreAPI.World => World;
        public ILogger Logger { get; }
        public IModLoader ModLoader => this;
        public IAssetManager Assets => this;
        public Dictionary<string, object> ObjectCache { get; } = new Dictionary<string, object>();
        public List<ModSystem> Systems { get; } = new List<ModSystem>();

        public void RegisterBlockClass(string className, Type blockType) => blockClasses[className] = blockType;
        public void RegisterItemClass(string className, Type itemType) => itemClasses[className] = itemType;
        public void RegisterBlockEntityClass(string className, Type blockEntityType) => blockEntityClasses[className] = blockEntityType;
        public void RegisterBlockEntityBehaviorClass(string className, Type blockEntityBehaviorType) => blockEntityBehaviorClasses[className] = blockEntityBehaviorType;
        public void RegisterBlockBehaviorClass(string className, Type blockBehaviorType) => blockBehaviorClasses[className] = blockBehaviorType;

        public T LoadModConfig<T>(string filename)
        {
            string path = Path.Combine(GamePaths.ModConfig, filename);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
        }

        public void StoreModConfig<T>(T jsonSerializeableData, string filename)
        {
            string path = Path.Combine(GamePaths.ModConfig, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
        }

        public T GetModSystem<T>(bool withInheritance = true) where T : ModSystem
            => (T)Systems.FirstOrDefault(s => withInheritance ? s is T : s.GetType() == typeof(T));

        public bool IsModEnabled(string modId) => enabledMods.Contains(modId);

        public IAsset TryGet(AssetLocation location)
        {
            string path = game.AssetFolders.Select(root => Path.Combine(root, location.Domain, location.Path)).LastOrDefault(File.Exists);
            return path == null ? null : new Asset(location, File.ReadAllBytes(path));
        }

        public IAsset Get(AssetLocation location) => TryGet(location) ?? throw new FileNotFoundException("Asset not found: " + location);

        /// <summary>Start on this side: Start of every mod system, block and item types from the assets, OnLoaded, then the side's start.</summary>
        public void Start(IEnumerable<LoadedMod> mods)
        {
            // Only these block, block entity and behaviour classes and the two systems below are
            // built in, whereas the game registers its full set.
            RegisterBlockClass("BlockDoor", typeof(BlockDoor));
            RegisterBlockClass("BlockWaterfall", typeof(BlockWaterfall));
            RegisterBlockClass("BlockAxle", typeof(BlockAxle));
            RegisterBlockEntityClass("GenericContainer", typeof(BlockEntityGenericContainer));
            RegisterBlockBehaviorClass("CanIgnite", typeof(BlockBehaviorCanIgnite));
            RegisterBlockBehaviorClass("HorizontalOrientable", typeof(BlockBehaviorHorizontalOrientable));
            Systems.Add(new RoomRegistry());
            Systems.Add(new SystemTemporalStability());
            foreach (LoadedMod mod in mods)
            {
                enabledMods.Add(mod.Info.ModID);
                Systems.AddRange(mod.Systems.Select(t => (ModSystem)Activator.CreateInstance(t, true)));
            }
            foreach (ModSystem system in Systems.Where(s => s.ShouldLoad(Side))) system.Start(this);
            LoadCollectibles();
            foreach (CollectibleObject collectible in World.Collectibles) collectible.OnLoaded(this);
            foreach (ModSystem system in Systems.Where(s => s.ShouldLoad(Side))) StartSide(system);
        }

        protected abstract void StartSide(ModSystem system);

        private void LoadCollectibles()
        {
            World.Blocks.Add(new Block { Code = new AssetLocation("game:air"), VariantBaseCode = "air", Replaceable = 9999, MatterState = EnumMatterState.Gas });
            foreach (string root in game.AssetFolders.Where(Directory.Exists))
            {
                foreach (string domainDir in Directory.GetDirectories(root))
                {
                    foreach (string kind in new[] { "blocktypes", "itemtypes" })
                    {
                        string dir = Path.Combine(domainDir, kind);
                        if (!Directory.Exists(dir)) continue;
                        foreach (string file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                        {
                            LoadType(Path.GetFileName(domainDir), JObject.Parse(File.ReadAllText(file)), kind == "blocktypes");
                        }
                    }
                }
            }
        }

        /// <summary>One type file: its variant groups expand, in order, into one block or item per combination of states.</summary>
        private void LoadType(string domain, JObject type, bool isBlock)
        {
            // Type files are read only for the fields used below; the game's variant filters such
            // as skipVariants and allowedVariants, its ByType properties and its placeholders in
            // strings are not applied, so every combination of states becomes a block or item.
            var groups = (type["variantgroups"] as JArray ?? new JArray()).Select(g => (Code: (string)g["code"], States: g["states"].Values<string>().ToArray())).ToList();
            IEnumerable<string[]> combinations = new[] { new string[0] };
            foreach (var group in groups) combinations = combinations.SelectMany(c => group.States.Select(s => c.Append(s).ToArray())).ToList();

            foreach (string[] states in combinations)
            {
                string className = (string)type["class"];
                var registry = isBlock ? blockClasses : itemClasses;
                Type classType = className != null && registry.TryGetValue(className, out var t) ? t : isBlock ? typeof(Block) : typeof(Item);
                var collectible = (CollectibleObject)Activator.CreateInstance(classType);
                collectible.VariantBaseCode = (string)type["code"];
                collectible.Code = new AssetLocation(domain, string.Join("-", new[] { collectible.VariantBaseCode }.Concat(states)));
                for (int i = 0; i < groups.Count; i++) collectible.Variant[groups[i].Code] = states[i];
                collectible.Attributes = type["attributes"] != null ? new JsonObject(type["attributes"]) : null;
                collectible.Durability = (int?)type["durability"] ?? 0;
                collectible.CombustibleProps = type["combustibleProps"]?.ToObject<CombustibleProperties>();
                if (collectible is Block block)
                {
                    block.EntityClass = (string)type["entityClass"];
                    block.Replaceable = (int?)type["replaceable"] ?? 0;
                    block.MatterState = (string)type["matterState"] == "liquid" ? EnumMatterState.Liquid : EnumMatterState.Solid;
                    block.LiquidLevel = block.IsLiquid() ? int.Parse(block.Variant["height"] ?? "0") : 0;
                    block.Shape = type["shape"]?.ToObject<CompositeShape>() ?? new CompositeShape();
                    block.Textures = type["textures"]?.ToObject<Dictionary<string, CompositeTexture>>() ?? new Dictionary<string, CompositeTexture>();
                    block.ParticleProperties = type["particleProperties"]?.ToObject<AdvancedParticleProperties[]>();
                    block.BlockBehaviors = (type["behaviors"] as JArray ?? new JArray()).Select(b =>
                    {
                        var behavior = (BlockBehavior)Activator.CreateInstance(blockBehaviorClasses[(string)b["name"]], block);
                        behavior.Initialize(new JsonObject(b["properties"]));
                        return behavior;
                    }).ToArray();
                    block.BlockEntityBehaviors = (type["entityBehaviors"] as JArray ?? new JArray())
                        .Select(b => new BlockEntityBehaviorType { Name = (string)b["name"], properties = new JsonObject(b["properties"]) }).ToArray();
                    block.Id = World.Blocks.Count;
                    World.Blocks.Add(block);
                }
                else
                {
                    collectible.Id = World.Items.Count + 1;
                    World.Items.Add((Item)collectible);
                }
            }
        }

        /// <summary>A new block entity of the block's entityClass, with the entity behaviours its type names.</summary>
        public BlockEntity CreateBlockEntity(Block block, BlockPos pos)
        {
            if (!blockEntityClasses.TryGetValue(block.EntityClass, out Type type)) throw new InvalidOperationException("Block entity class not registered: " + block.EntityClass);
            var be = (BlockEntity)Activator.CreateInstance(type);
            be.Pos = pos.Copy();
            be.Block = block;
            foreach (BlockEntityBehaviorType behaviorType in block.BlockEntityBehaviors)
            {
                var behavior = (BlockEntityBehavior)Activator.CreateInstance(blockEntityBehaviorClasses[behaviorType.Name], be);
                behavior.properties = behaviorType.properties;
                be.Behaviors.Add(behavior);
            }
            return be;
        }
    }
}
