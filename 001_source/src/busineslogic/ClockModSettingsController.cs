/*
 * Owns the client-side Settings object. It loads the object from "mod.settings.json" under the mod
 * id at construction, saves it when the player leaves the world, and registers a hotkey that
 * toggles the ModSettingsDialog. The constructor order matters: settings load before the dialog is
 * created, and before RegisterHotKey reads SettingsKeyBinding. Other code reacts to changes by
 * subscribing to SettingsUpdated, which is raised through OnSettingsUpdated.
 */
using hudclock.src.model;
using hudclock.src.ui;
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using SharedLibrary;
using hudlock.src;
using Vintagestory.API.Common;

namespace hudclock.src.busineslogic
{
    public class ClockModSettingsController
    {
        private ICoreClientAPI clientApi;
        private ModSettingsDialog dialog;
        public event EventHandler SettingsUpdated;

        public Settings ModSettings { get; set; }
        private readonly string fileName = "mod.settings.json";


        public ClockModSettingsController(ICoreClientAPI clientApi)
        {
            this.clientApi = clientApi;
            LoadSettings();
            this.clientApi.Event.LeaveWorld += SaveSettings;
            dialog = new ModSettingsDialog(clientApi, this);
            RegisterHotKey();
        }

        private void RegisterHotKey()
        {
            // The key code and modifiers come from the loaded SettingsKeyBinding, with the code
            // cast to GlKeys. The dialog's ToggleKeyCombinationCode is the hotkey id that
            // SetHotKeyHandler uses below.
            clientApi.Input.RegisterHotKey(dialog.ToggleKeyCombinationCode, Lang.Get(UiResources.CAPTION_OPEN_MOD_SETTINGS), (GlKeys)ModSettings.SettingsKeyBinding.KeyCode, HotkeyType.GUIOrOtherControls, ModSettings.SettingsKeyBinding.UseAlt, ModSettings.SettingsKeyBinding.UseCtrl, ModSettings.SettingsKeyBinding.UseShift);
            clientApi.Input.SetHotKeyHandler(dialog.ToggleKeyCombinationCode, dialog.ToggleVisible);
        }

        /// <summary>
        /// Save current settings
        /// </summary>
        private void SaveSettings()
        {
            // Writes the whole Settings object. In this class this happens only when LeaveWorld
            // fires.
            clientApi.SaveModDataFile(fileName, ModSettings, HUDClockMod.MOD_ID);
        }

        /// <summary>
        /// Load settings with all settings read from file
        /// </summary>
        private void LoadSettings()
        {
            ModSettings = clientApi.LoadOrCreateModDataFile<Settings>(fileName, HUDClockMod.MOD_ID);
        }

        public virtual void OnSettingsUpdated()
        {
            // The null-conditional invoke makes raising the event a no-op when nobody is
            // subscribed.
            this.SettingsUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
