// Stand-in for the game's two sides: the server API and the client API (events, input, GUI, network, tesselation).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory
{
    /// <summary>A network channel of one side: message types by registration order, handlers by type; messages cross serialized with protobuf-net.</summary>
    public class NetworkChannel : IClientNetworkChannel, IServerNetworkChannel
    {
        private readonly Func<NetworkChannel> peer;
        private readonly Func<IServerPlayer> sender;
        private readonly List<Type> messageTypes = new List<Type>();
        private readonly Dictionary<Type, Action<IServerPlayer, object>> handlers = new Dictionary<Type, Action<IServerPlayer, object>>();

        public NetworkChannel(string name, Func<NetworkChannel> peer, Func<IServerPlayer> sender) { ChannelName = name; this.peer = peer; this.sender = sender; }

        public string ChannelName { get; }
        public bool Connected => peer() != null;

        public NetworkChannel RegisterMessageType(Type type) { messageTypes.Add(type); return this; }
        IClientNetworkChannel IClientNetworkChannel.RegisterMessageType(Type type) => RegisterMessageType(type);
        IServerNetworkChannel IServerNetworkChannel.RegisterMessageType(Type type) => RegisterMessageType(type);
        IClientNetworkChannel IClientNetworkChannel.RegisterMessageType<T>() => RegisterMessageType(typeof(T));
        IServerNetworkChannel IServerNetworkChannel.RegisterMessageType<T>() => RegisterMessageType(typeof(T));

        public IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler) { handlers[typeof(T)] = (_, msg) => handler((T)msg); return this; }
        public IServerNetworkChannel SetMessageHandler<T>(NetworkClientMessageHandler<T> handler) { handlers[typeof(T)] = (from, msg) => handler(from, (T)msg); return this; }

        public void SendPacket<T>(T message) => SendPacket(message, new IServerPlayer[0]);

        /// <summary>Sends to the other side; a client's message arrives as from the (server's) local player.</summary>
        public void SendPacket<T>(T message, params IServerPlayer[] players)
        {
            // The players list is not used here: the message goes to the one peer channel, and its
            // handler runs before this call returns. The game sends only to the listed players and
            // delivers over the network, not within this call.
            int index = messageTypes.IndexOf(typeof(T));
            if (index < 0) throw new InvalidOperationException("Message type not registered on channel " + ChannelName + ": " + typeof(T));
            using var stream = new MemoryStream();
            Serializer.Serialize(stream, message);
            peer()?.Receive(index, stream.ToArray(), sender());
        }

        private void Receive(int index, byte[] data, IServerPlayer from)
        {
            if (index >= messageTypes.Count) return;
            Type type = messageTypes[index];
            object message = Serializer.NonGeneric.Deserialize(type, new MemoryStream(data));
            if (handlers.TryGetValue(type, out var handler)) handler(from, message);
        }
    }

    public class ServerApi : SideApi, ICoreServerAPI, IServerEventAPI, IServerAPI, IServerConfig, IServerNetworkAPI
    {
        private readonly Dictionary<EnumServerRunPhase, List<Action>> runPhaseHandlers = new Dictionary<EnumServerRunPhase, List<Action>>();
        internal readonly Dictionary<string, NetworkChannel> Channels = new Dictionary<string, NetworkChannel>();

        public ServerApi(Game game) : base(game, "Server") { base.World = new ServerWorld(game, this); }

        public override EnumAppSide Side => EnumAppSide.Server;
        public new ServerWorld World => (ServerWorld)base.World;
        IServerWorldAccessor ICoreServerAPI.World => World;
        public IServerEventAPI Event => this;
        public IServerAPI Server => this;
        public IServerConfig Config => this;
        /// <summary>
        /// This is a fixed true here. In the game it follows the server's configuration.
        /// </summary>
        public bool AllowFallingBlocks => true;
        public IServerNetworkAPI Network => this;

        protected override void StartSide(ModSystem system) => system.StartServerSide(this);

        public void ServerRunPhase(EnumServerRunPhase runPhase, Action handler)
        {
            if (!runPhaseHandlers.TryGetValue(runPhase, out var list)) runPhaseHandlers[runPhase] = list = new List<Action>();
            list.Add(handler);
        }

        public void RunPhase(EnumServerRunPhase runPhase)
        {
            if (runPhaseHandlers.TryGetValue(runPhase, out var list)) foreach (Action handler in list) handler();
        }

        public IServerNetworkChannel RegisterChannel(string channelName)
            => Channels[channelName] = new NetworkChannel(channelName, () => game.Client?.Channels.GetValueOrDefault(channelName), () => null);
    }

    public class ClientApi : SideApi, ICoreClientAPI, IClientEventAPI, IInputAPI, IGuiAPI, IClientNetworkAPI, ITesselatorAPI, ITesselatorManager, IBlockTextureAtlasAPI
    {
        internal readonly Dictionary<string, NetworkChannel> Channels = new Dictionary<string, NetworkChannel>();
        public Dictionary<string, HotKey> HotKeys { get; } = new Dictionary<string, HotKey>();
        public List<GuiDialog> OpenedGuis { get; } = new List<GuiDialog>();

        public ClientApi(Game game) : base(game, "Client") { base.World = new ClientWorld(game, this); }

        public override EnumAppSide Side => EnumAppSide.Client;
        public new ClientWorld World => (ClientWorld)base.World;
        IClientWorldAccessor ICoreClientAPI.World => World;
        public IClientEventAPI Event => this;
        public IInputAPI Input => this;
        public IGuiAPI Gui => this;
        public IClientNetworkAPI Network => this;
        public bool IsSinglePlayer => game.IsSinglePlayer;
        public ITesselatorAPI Tesselator => this;
        public ITesselatorManager TesselatorManager => this;
        public IBlockTextureAtlasAPI BlockTextureAtlas => this;
        public TextureAtlasPosition[] Positions { get; } = { new TextureAtlasPosition() };

        protected override void StartSide(ModSystem system) => system.StartClientSide(this);

        public event IsPlayerReadyDelegate IsPlayerReady;
        public event Action LeaveWorld;
        public event Action LeftWorld;
        internal IEnumerable<IsPlayerReadyDelegate> IsPlayerReadyHandlers => IsPlayerReady?.GetInvocationList().Cast<IsPlayerReadyDelegate>() ?? Enumerable.Empty<IsPlayerReadyDelegate>();
        internal Action LeaveWorldHandlers => LeaveWorld;
        internal Action LeftWorldHandlers => LeftWorld;

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0) => World.RegisterGameTickListener(onGameTick, millisecondInterval, initialDelayOffsetMs);
        public void UnregisterGameTickListener(long listenerId) => World.UnregisterGameTickListener(listenerId);

        public void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.GUIOrOtherControls, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false)
            => HotKeys[hotkeyCode] = new HotKey { CurrentMapping = new KeyCombination { KeyCode = (int)key, Alt = altPressed, Ctrl = ctrlPressed, Shift = shiftPressed } };

        public void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler) => HotKeys[hotkeyCode].Handler = handler;
        public HotKey GetHotKeyByCode(string toggleKeyCombinationCode) => HotKeys.GetValueOrDefault(toggleKeyCombinationCode);

        /// <summary>
        /// dialogName is ignored here. The game uses it to name the composer.
        /// </summary>
        public GuiComposer CreateCompo(string dialogName, ElementBounds bounds) => new GuiComposer(bounds);
        public List<ElementBounds> GetDialogBoundsInArea(EnumDialogArea area)
            => OpenedGuis.Select(d => d.SingleComposer?.Bounds).Where(b => b != null && b.Alignment == area).ToList();

        public IClientNetworkChannel RegisterChannel(string channelName)
            => Channels[channelName] = new NetworkChannel(channelName, () => game.Server.Channels.GetValueOrDefault(channelName), () => game.Player);

        public void TesselateShape(CollectibleObject collObj, Shape shape, out MeshData modeldata, Vec3f meshRotationDeg = null)
            => modeldata = new MeshData { Parts = { shape?.Location?.ToString() ?? collObj.Code.ToString() } };

        public void TesselateShape(string typeForLogging, Shape shapeBase, out MeshData modeldata, ITexPositionSource texSource, Vec3f meshRotationDeg = null, int generalGlowLevel = 0, byte climateColorMapId = 0, byte seasonColorMapId = 0)
            => modeldata = new MeshData { Parts = { shapeBase?.Location?.ToString() ?? typeForLogging } };

        public Shape GetCachedShape(AssetLocation location)
            => Assets.TryGet(new AssetLocation(location.Domain, "shapes/" + location.Path + ".json"))?.ToObject<Shape>() ?? new Shape { Location = location };
    }
}
