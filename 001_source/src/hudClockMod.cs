/*
 * Client-side entry point: on start it registers the network channels of the shared messenger, and
 * it disposes that messenger when the world is left. The first time the player is ready, it
 * creates one settings controller and passes it to the time, storm and claim dialog controllers,
 * none of which are kept in fields here.
 */
using hudclock.src.busineslogic;
using SharedLibrary;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace hudlock.src
{
    class HUDClockMod : ModSystem
    {
        #region Fields

        public static readonly string MOD_ID = "hudclock";
        private ClockModSettingsController settingsController;

        private ICoreClientAPI clientApi;

        #endregion Fields

        #region Methods

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);

            clientApi = api;
            clientApi.Event.IsPlayerReady += PlayerReady;

            MessangerUnit.GetInstance().RegisterChannels(clientApi);
            api.Event.LeftWorld += OnWorldLeft;
        }

        private void OnWorldLeft()
        {
            MessangerUnit.Dispose();
        }

        private bool PlayerReady(ref EnumHandling handling)
        {
            // The null check makes this setup run once, even if the ready event fires again.
            if (settingsController == null)
            {
                settingsController = new ClockModSettingsController(clientApi);

                new hudlock.src.busineslogic.TimeDialogController(clientApi, clientApi.IsSinglePlayer, settingsController);
                new hudclock.src.busineslogic.StormDialogController(clientApi, settingsController);
                new hudclock.src.busineslogic.ClaimDialogController(clientApi, settingsController);
            }

            return true;
        }

        private bool IsServerModActive()
        {
            return clientApi.ModLoader.IsModEnabled("hudclockserver");
        }

        #endregion Methods
    }
}
