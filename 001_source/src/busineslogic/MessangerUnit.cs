/*
 * A lazily created single instance that holds the client network channels for claim-info requests
 * and responses. RegisterChannels must run before either channel property is read. Both channels
 * register ClaimInfoData as their message type.
 */
using SharedLibrary.vsnetwork;
using Vintagestory.API.Client;

namespace hudclock.src.busineslogic
{
    public class MessangerUnit
    {
        public IClientNetworkChannel ResponseChannel { get; set; }
        public IClientNetworkChannel RequestChannel { get; set; }

        private MessangerUnit()
        {
        }

        public void RegisterChannels(ICoreClientAPI api)
        {
            api.Logger.Event("Registering network channels");
            RequestChannel = api.Network.RegisterChannel(ChannelNames.ClaimInfoRequest).RegisterMessageType(typeof(ClaimInfoData));
            ResponseChannel = api.Network.RegisterChannel(ChannelNames.ClaimInfoRespone).RegisterMessageType(typeof(ClaimInfoData));
        }

        private static MessangerUnit messanger;
        public static MessangerUnit GetInstance() {
            if (messanger == null)
            {
                messanger = new MessangerUnit();
            }
            return messanger;
        }

        public static void Dispose()
        {
            if (messanger != null)
            {
                // Only the static reference is dropped, so the next GetInstance builds a new
                // instance with no channels registered.
                messanger = null;
            }
        }
    }
}
