/*
 * Holds the language and asset keys the HUD dialogs use, all in the "hudclock" domain. Caption
 * keys go through Lang.Get to produce localised text. IMAGE_ keys are texture asset paths. The
 * private constructor means no instance can be created, so everything is reached through the
 * static fields.
 */
namespace hudclock.src.ui
{
	public class UiResources
	{
		/// <summary>
		/// Titles for the keybind entries of the time and storm dialogs.
		/// </summary>
		public static string KEYBIND_TIME_DIALOG_TITLE = "hudclock:hudclock-keybind-time-title";
		public static string KEYBIND_STORM_DIALOG_TITLE = "hudclock:hudclock-keybind-storm-title";

		public static string CAPTION_SEASON_FALL = "hudclock:hudclock-caption-season-fall";
		public static string CAPTION_SEASON_SPRING = "hudclock:hudclock-caption-season-spring";
		public static string CAPTION_SEASON_WINTER = "hudclock:hudclock-caption-season-winter";
		public static string CAPTION_SEASON_SUMMER = "hudclock:hudclock-caption-season-summer";

		public static string CAPTION_TEMPERATURE_DEGREES = "hudclock:hudclock-caption-temp-degrees";
		public static string CAPTION_TEMPERATURE_FAHRENHEIT = "hudclock:hudclock-caption-temp-fahrenheit";
		public static string CAPTION_ONLINE_PLAYERS = "hudclock:hudclock-caption-online-players";

		/// <summary>
		/// Holds a {0} placeholder that must be formatted into a name before it becomes a usable
		/// asset path.
		/// </summary>
		public static string IMAGE_HUD_SEASON_ICON = "hudclock:textures/hud/{0}-large.png";
		/// <summary>
		/// Loaded on every draw by StormDialog.OnDraw.
		/// </summary>
		public static string IMAGE_HUD_STORM_ICON = "hudclock:textures/hud/tempstorm-large.png";
		
		public static string CAPTION_STORM_FAR_AWAY = "hudclock:hudclock-caption-temp-storm-far-away";
		public static string CAPTION_STORM_DEACTIVATED = "hudclock:hudclock-caption-temp-storm-deactivated";
		/// <summary>
		/// StormDialog passes the hh:mm countdown as the Lang.Get argument for this caption.
		/// </summary>
		public static string CAPTION_STORM_APPROACHING = "hudclock:hudclock-caption-temp-storm-approaching";
		public static string CAPTION_STORM_ACTIVE = "hudclock:hudclock-caption-temp-storm-active";
		/// <summary>
		/// Used as the hotkey name when the settings dialog toggle is registered.
		/// </summary>
		public static string CAPTION_OPEN_MOD_SETTINGS = "hudclock:hudclock-open-mod-settings";
		public static string CAPTION_SETTINGS_DIALOG_TEMP_FAHRENHEIT = "hudclock:hudclock-mod-settings-temp-fahrenheit";
		public static string CAPTION_SETTINGS_DIALOG_MP_PLAYER_COUNT = "hudclock:hudclock-mod-settings-playercount-mp";
		public static string CAPTION_SETTINGS_DIALOG_CLAIMED_AREA = "hudclock:hudclock-mod-settings-claimed-area";
		public static string CAPTION_SETTINGS_DIALOG_CLAIMED_AREA_SERVER_ADDON = "hudclock:hudclock-mod-settings-claimed-area-server-addon";
		public static string CAPTION_SETTINGS_DIALOG_TEMP_STORM = "hudclock:hudclock-mod-settings-storm-dialog-shown";
		public static string CAPTION_CLAIMED_BY = "hudclock:hudclock-mod-caption-dialog-claimed-by";
		
		private UiResources()
		{
		}
	}
}
