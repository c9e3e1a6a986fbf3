using Vintagestory.API.Client;
using SharedLibrary;
using hudlock.src;
using Vintagestory.API.Common;
using Vintagestory.GameContent;
using hudclock.src.model;
using hudclock.src.ui;
using System;
using Vintagestory.API.Config;
using System.Reflection;

namespace hudclock.src.busineslogic
{
    /// <summary>
    /// Owns the storm HUD dialog. It loads and registers the dialog's toggle hotkey, refreshes the
    /// storm data the dialog shows, and passes settings changes on to it.
    /// </summary>
    public class StormDialogController : AbstractLoadSaveKeybinding
    {
        private ICoreClientAPI clientApi;
        private readonly string fileName = "stormdialog.keybinding.json";
        private StormDialog dialog;
        public SystemTemporalStability temporalSystem { get; private set; }

        internal StormData StormData { get; private set; }
        public ClockModSettingsController SettingsController { get; }

        public StormDialogController(ICoreClientAPI clientApi, ClockModSettingsController settings)
        {
            this.clientApi = clientApi;
            this.SettingsController = settings;
            this.temporalSystem = clientApi.ModLoader.GetModSystem<SystemTemporalStability>(true);
            // The dialog has to exist before the hotkey is registered, because registration uses
            // its ToggleKeyCombinationCode and ToggleVisible.
            dialog = new StormDialog(clientApi, this).Build();
            InitKeyBinding();
            this.SettingsController.SettingsUpdated += SettingsUpdate;
        }

        private void SettingsUpdate(object sender, EventArgs e)
        {
            this.dialog.UpdateSettings(SettingsController.ModSettings);
        }

        private void InitKeyBinding()
        {
            KeyBindSave keybindSave = LoadOrCreateKeyBinding(clientApi, fileName, HUDClockMod.MOD_ID);
            clientApi.Input.RegisterHotKey(dialog.ToggleKeyCombinationCode, Lang.Get(UiResources.KEYBIND_STORM_DIALOG_TITLE), (GlKeys)keybindSave.KeyCode, HotkeyType.GUIOrOtherControls, keybindSave.UseAlt, keybindSave.UseCtrl, keybindSave.UseShift);
            clientApi.Input.SetHotKeyHandler(dialog.ToggleKeyCombinationCode, dialog.ToggleVisible);
            // save the key binding when leaving the world
            clientApi.Event.LeaveWorld += OnLeaveWorld;
        }

        /// <summary>
        /// Save the current key binding when leaving the world
        /// </summary>
        private void OnLeaveWorld()
        {
            // Saves whatever mapping the hotkey has at that moment, so a rebind made in the game
            // controls is loaded next time.
            SaveKeyBindingToFile(clientApi, clientApi.Input.GetHotKeyByCode(dialog.ToggleKeyCombinationCode).CurrentMapping, fileName, HUDClockMod.MOD_ID);
        }
        
        internal void UpdateTemporalStormData()
        {
            if (null == StormData) StormData = new StormData();
            // Any world config value other than "off" counts as enabled. The storm fields below
            // are refreshed only when storms are enabled; otherwise they keep their last values.
            StormData.StormEnabled = clientApi.World.Config.GetString("temporalStorms") != "off";
            if(StormData.StormEnabled)
            {
                // Depends on SystemTemporalStability keeping a private instance field named "data"
                // with nextStormTotalDays and nowStormActive members.
                FieldInfo field = typeof(SystemTemporalStability).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance);
                dynamic data = field.GetValue(temporalSystem).ToDynamic();
                double nextStormTime = (double)data.nextStormTotalDays;
                StormData.NowActive = (bool)data.nowStormActive;
                // Goes negative once the scheduled time has passed. For example, a next storm at
                // day 12.3 with TotalDays at 12.1 gives 0.2.
                StormData.DaysLeft = nextStormTime - clientApi.World.Calendar.TotalDays;
            }           
        }


        protected override KeyBindSave DefaultKeyBinding()
        {
            KeyBindSave keyBindData = new KeyBindSave();
            // Default toggle is Ctrl+I.
            AssignBinding(keyBindData, (int)GlKeys.I, false, true, false);
            return keyBindData;
        } 
    }       
}
