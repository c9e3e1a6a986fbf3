/*
 * Creates the time HUD from the current mod settings, opens it at once and wires its toggle
 * hotkey, loading the key from a per-mod JSON file and writing the live mapping back when the
 * player leaves the world. When settings change, the online-player and Fahrenheit flags are copied
 * into the dialog and it is redrawn. The dialog calls back here for the online player count.
 */
using hudclock.src;
using hudclock.src.busineslogic;
using hudclock.src.ui;
using hudlock.src.ui;
using SharedLibrary;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace hudlock.src.busineslogic
{
	public class TimeDialogController : AbstractLoadSaveKeybinding
	{
		#region Fields

		private readonly string fileName = "hudclock.timedialog.json";
		private readonly ICoreClientAPI clientAPI;
		private readonly TimeDialog dialog;
		private readonly ClockModSettingsController settingsController;

		#endregion

		#region Constructors

		public TimeDialogController(ICoreClientAPI clientAPI, bool isSingleplayer, ClockModSettingsController settings)
		{
			this.clientAPI = clientAPI;
			settingsController = settings;
			// The dialog counts as multiplayer exactly when the world is not singleplayer; Build
			// only registers its 5-second refresh.
			dialog = new TimeDialog(clientAPI, this)
			.WithIsMultiplayer(!isSingleplayer)
			.WithShowPlayers(settings.ModSettings.IsOnlinePlayersDisplayEnabled)
			.WithFahrenHeit(settings.ModSettings.ShowTemperatureAsFahrenheit)
			.Build();
			
					dialog.TryOpen();
			InitKeyBinding();
			settingsController.SettingsUpdated += SettingsUpdate;
		}

		#endregion

		#region Methods

		private void SettingsUpdate(object sender, System.EventArgs e)
		{
			dialog.ShowOnlinePlayers = settingsController.ModSettings.IsOnlinePlayersDisplayEnabled;
			dialog.ShowFahrenheit = settingsController.ModSettings.ShowTemperatureAsFahrenheit;
			// Redraws right away with a zero tick, so the new flags show without waiting up to 5
			// seconds for the next refresh.
			dialog.TickClient(0f);

		}

		public int GetCurrentOnlinePlayers()
		{
			return clientAPI.World.AllOnlinePlayers.Length;
		}

		private void InitKeyBinding()
		{
			KeyBindSave timeDialogKeybind = LoadOrCreateKeyBinding(clientAPI, fileName, HUDClockMod.MOD_ID);

			// The hotkey code is the dialog's ToggleKeyCombinationCode, so the handler set below
			// attaches to this same entry and the save on leaving reads it back.
			clientAPI.Input.RegisterHotKey(dialog.ToggleKeyCombinationCode,
					Lang.Get(UiResources.KEYBIND_TIME_DIALOG_TITLE),
					(GlKeys)timeDialogKeybind.KeyCode,
					HotkeyType.GUIOrOtherControls,
					timeDialogKeybind.UseAlt,
					timeDialogKeybind.UseCtrl,
					timeDialogKeybind.UseShift);

			clientAPI.Input.SetHotKeyHandler(dialog.ToggleKeyCombinationCode, dialog.ToggleVisible);
			clientAPI.Event.LeaveWorld += OnLeaveWorld;
		}

		private void OnLeaveWorld()
		{
			clientAPI.World.Logger.Event("TimeDialogController::onLeaveWorld");
			// Saves the hotkey's current mapping rather than the values loaded at start, so a
			// rebinding made in game is what the next load finds.
			SaveKeyBindingToFile(clientAPI, clientAPI.Input.GetHotKeyByCode(dialog.ToggleKeyCombinationCode).CurrentMapping, fileName, HUDClockMod.MOD_ID);
		}

		protected override KeyBindSave DefaultKeyBinding()
		{
			KeyBindSave initialSetting = new SharedLibrary.KeyBindSave();
			AssignBinding(initialSetting, (int)GlKeys.U, false, true, false);
			return initialSetting;
		}

		#endregion
	}
}
