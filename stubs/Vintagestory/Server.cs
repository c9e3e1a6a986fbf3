// Stand-in for the game's Vintagestory.API.Server: the server API, its events, network channels and land claims.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Server
{
    public delegate void NetworkClientMessageHandler<T>(IServerPlayer fromPlayer, T packet);

    public enum EnumServerRunPhase { Initialization, Configuration, LoadGamePre, WorldReady, GameReady, RunGame, Shutdown, Exit }

    public interface ICoreServerAPI : ICoreAPI
    {
        new IServerWorldAccessor World { get; }
        IServerEventAPI Event { get; }
        IServerAPI Server { get; }
        IServerNetworkAPI Network { get; }
    }

    /// <summary>
    /// The game's IServerPlayer adds server-side members such as the player's role and message
    /// sending over IPlayer; here it adds none.
    /// </summary>
    public interface IServerPlayer : IPlayer { }

    public interface IServerWorldAccessor : IWorldAccessor
    {
        ILandClaimAPI Claims { get; }
    }

    public interface IServerEventAPI
    {
        void ServerRunPhase(EnumServerRunPhase runPhase, Action handler);
    }

    public interface IServerConfig
    {
        bool AllowFallingBlocks { get; }
    }

    public interface IServerAPI
    {
        IServerConfig Config { get; }
    }

    public interface IServerNetworkChannel
    {
        IServerNetworkChannel RegisterMessageType(Type type);
        IServerNetworkChannel RegisterMessageType<T>();
        IServerNetworkChannel SetMessageHandler<T>(NetworkClientMessageHandler<T> handler);
        void SendPacket<T>(T message, params IServerPlayer[] players);
    }

    public interface IServerNetworkAPI
    {
        IServerNetworkChannel RegisterChannel(string channelName);
    }

    public class LandClaim
    {
        public string LastKnownOwnerName;
        public List<Cuboidi> Areas = new List<Cuboidi>();
        public bool PositionInside(BlockPos pos) => Areas.Any(area => area.Contains(pos));
    }

    public interface ILandClaimAPI
    {
        LandClaim[] Get(BlockPos pos);
    }
}
