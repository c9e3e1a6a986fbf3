/*
 * User options that ClockModSettingsController stores as JSON. The initialisers below are the
 * values a newly created settings object starts with.
 */
using SharedLibrary;
using Vintagestory.API.Client;

namespace hudclock.src.model
{
	public class Settings
	{
		// Storm Settings
		public StormDialogDisplayState ShowStormDialogState { get; set; } = StormDialogDisplayState.TRIGGER_ONLY;

		public bool IsTemperatureDisplayEnabled { get; set; } = true;

		public bool ShowTemperatureAsFahrenheit { get; set; } = false;

        // Player list Settings
        public bool IsOnlinePlayersDisplayEnabled { get; set; } = true;

		public bool IsClaimDisplayEnabled { get; set; } = false;

		/// <summary>
		/// The default hotkey binding for opening the settings dialog, based on GlKeys.O.
		/// </summary>
		public KeyBindSave SettingsKeyBinding {get; set;} = new KeyBindSave((int)GlKeys.O, false, false, true);

    }
}
