// Stand-in replacement for the HUD Clock server mod (hudclockserver), which this project doesn't hold: answers HUD Clock's
// claim info requests with the name of the player who claimed the land at the requested position, or "" where nobody did.
using System.Linq;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace hudclockserver
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class ClaimInfoData
    {
        public BlockPos RequesteBlockPos { get; set; }
        public string ClaimedBy { get; set; } = "";
    }

    public class ClaimInfoServerMod : ModSystem
    {
        private ICoreServerAPI sapi;
        private IServerNetworkChannel responseChannel;

        public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Server;

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;
            api.Network.RegisterChannel("ClaimInfoRequestChannel").RegisterMessageType(typeof(ClaimInfoData)).SetMessageHandler<ClaimInfoData>(OnRequest);
            responseChannel = api.Network.RegisterChannel("ClaimInfoResponseChannel").RegisterMessageType(typeof(ClaimInfoData));
        }

        private void OnRequest(IServerPlayer fromPlayer, ClaimInfoData request)
        {
            LandClaim claim = sapi.World.Claims.Get(request.RequesteBlockPos).FirstOrDefault();
            responseChannel.SendPacket(new ClaimInfoData { RequesteBlockPos = request.RequesteBlockPos, ClaimedBy = claim?.LastKnownOwnerName ?? "" }, fromPlayer);
        }
    }
}
