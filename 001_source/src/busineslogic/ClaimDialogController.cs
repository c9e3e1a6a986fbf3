/*
 * Keeps a ClaimAreaDialog in step with the claim-display setting. The constructor subscribes to
 * SettingsUpdated and then builds the dialog with the current IsClaimDisplayEnabled value. Each
 * later settings update copies the flag into the dialog and toggles it.
 */
using System;
using Vintagestory.API.Client;
using hudclock.src.ui;
using Vintagestory.API.Server;
using SharedLibrary.vsnetwork;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;

namespace hudclock.src.busineslogic
{
    class ClaimDialogController
    {
        private readonly ICoreClientAPI clientApi;
        private readonly ClockModSettingsController clockModSettingsController;
        private readonly ClaimAreaDialog claimAreaDialog;

        public ClaimDialogController(ICoreClientAPI clientApi, ClockModSettingsController clockModSettingsController)
		{
            this.clientApi = clientApi;
            this.clockModSettingsController = clockModSettingsController;
            // The settings controller's event now holds a reference to this instance, which keeps
            // it reachable as long as the settings controller is.
            this.clockModSettingsController.SettingsUpdated += SettingsUpdate;
            claimAreaDialog = new ClaimAreaDialog(clientApi).WithShowClaimArea(clockModSettingsController.ModSettings.IsClaimDisplayEnabled).Build();
        }

        private void onServerData(ClaimInfoData networkMessage)
        {
            
        }

        private void SettingsUpdate(object sender, EventArgs e)
        {
            claimAreaDialog.ShowClaimArea = clockModSettingsController.ModSettings.IsClaimDisplayEnabled;
            // This toggles on every settings update, including updates that leave the claim flag
            // unchanged.
            claimAreaDialog.ToggleOpenClose();
        }
    }
}
