/*
 * Settings window with labels, three switches and a storm dialog drop-down, laid out in four
 * columns. Every TryOpen rebuilds the composer and then copies the current ModSettings values into
 * the controls. Each control writes its change straight into controller.ModSettings, but the
 * controller is told only on TryClose, so listeners react once per closing, whether it comes from
 * the title bar, the hotkey or code.
 */
using System;
using hudclock.src.busineslogic;
using hudclock.src.model;
using SharedLibrary.vsnetwork;
using Vintagestory.API.Client;
using Vintagestory.API.Config;

namespace hudclock.src.ui
{
	class ModSettingsDialog : GuiDialog
	{
		#region Fields
		private ElementBounds dialogBounds;
		private readonly ClockModSettingsController controller;
		private GuiComposer guiComposer;

		/// <summary>
		/// Shared by every RenderDialog call; its padding is 10 horizontally and 0 vertically, and
		/// it sizes itself to the children listed at the end of RenderDialog.
		/// </summary>
		private ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(10, 0);
		#endregion
		public ModSettingsDialog(ICoreClientAPI capi, ClockModSettingsController controller) : base(capi)
		{
			this.controller = controller;
			dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterFixed);
		}

		#region Properties

		public override string ToggleKeyCombinationCode => "modSettingsDialog";

		#endregion

		#region Rendering
		private void RenderDialog()
		{
			// The label column starts at x 10 and is 240 wide, so the switch column begins at x
			// 250; the storm label sits at x 450 and is 175 wide, and its drop-down starts at x
			// 625.
			ElementBounds tempSwitchTextBounds = ElementBounds.Fixed(10, 50, 240, 42);
			ElementBounds tempSwitchBounds = ElementBounds.Fixed(250, 50, 150, 32);

			ElementBounds stormDialogTextBounds = ElementBounds.Fixed(450, 50, 175, 42);
			ElementBounds stormDialogBounds = ElementBounds.Fixed(625, 50, 150, 32);


			guiComposer = capi.Gui
				.CreateCompo(ToggleKeyCombinationCode, dialogBounds)
				.AddShadedDialogBG(bgBounds)
				.AddDialogTitleBar(Lang.Get(UiResources.CAPTION_OPEN_MOD_SETTINGS), new Action(OnTitleBarClose));

			// Column One
			guiComposer.AddStaticText(Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_TEMP_FAHRENHEIT), CairoFont.WhiteSmallText(), tempSwitchTextBounds = tempSwitchTextBounds.FlatCopy());
			// Each BelowCopy stacks a label under the previous one and reassigns the variable, so
			// after the third label it holds the last row, which is what bgBounds receives as a
			// child.
			guiComposer.AddStaticText(Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_MP_PLAYER_COUNT), CairoFont.WhiteSmallText(), tempSwitchTextBounds = tempSwitchTextBounds.BelowCopy());
			guiComposer.AddStaticText(Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_CLAIMED_AREA), CairoFont.WhiteSmallText(), tempSwitchTextBounds = tempSwitchTextBounds.BelowCopy());
			guiComposer.AddHoverText(Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_CLAIMED_AREA_SERVER_ADDON), CairoFont.WhiteSmallText(), 350, tempSwitchTextBounds.FlatCopy(), "tooltip-"+UiResources.CAPTION_SETTINGS_DIALOG_CLAIMED_AREA_SERVER_ADDON);


			//Column Two
			guiComposer.AddSwitch(ToggleFahrenheit, tempSwitchBounds = tempSwitchBounds.FlatCopy(), "ToggleFahrenheit");
			// BelowCopy(0, 10) adds a 10 unit gap between switch rows.
			guiComposer.AddSwitch(ToggleShowOnlinePlayer, tempSwitchBounds = tempSwitchBounds.BelowCopy(0, 10), "ToggleShowOnlinePlayer");
			guiComposer.AddSwitch(ToggleShowClaimedArea, tempSwitchBounds = tempSwitchBounds.BelowCopy(0, 10), "ToggleShowClaimedArea");

			// Column Three
			guiComposer.AddStaticText(Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_TEMP_STORM), CairoFont.WhiteSmallText(), stormDialogTextBounds = stormDialogTextBounds.FlatCopy());

			// Column Four
			guiComposer.AddDropDown(GetStormDialogStates(), GetStormDialogStatesLocales(), 0, OnStormDialogStateChanged, stormDialogBounds = stormDialogBounds.FlatCopy(), "ToggleStormDialogState");


			bgBounds.BothSizing = ElementSizing.FitToChildren;
			bgBounds.WithChildren(tempSwitchTextBounds, tempSwitchBounds, stormDialogTextBounds, stormDialogBounds);

			SingleComposer = guiComposer.Compose();
		}

		private String[] GetStormDialogStatesLocales()
		{
			String[] states = GetStormDialogStates();
			String[] ret = new String[states.Length];
			for (int i = 0; i < states.Length; i++)
			{
				// The locale key is the storm caption key, a hyphen and the lower-cased enum name.
				ret[i] = Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_TEMP_STORM+"-"+states[i].ToLower());
			}
			return ret;
		}

		private void OnStormDialogStateChanged(string code, bool selected)
		{
			// Codes come from Enum.GetNames, so the parse maps back to the same member.
			StormDialogDisplayState stormdialogstate = (StormDialogDisplayState)Enum.Parse(typeof(StormDialogDisplayState), code);
			controller.ModSettings.ShowStormDialogState = stormdialogstate;
		}

		private String[] GetStormDialogStates()
		{
			return Enum.GetNames(typeof(StormDialogDisplayState));
		}

		private void ToggleShowClaimedArea(bool value)
		{
			controller.ModSettings.IsClaimDisplayEnabled = value;
		}

		private void ToggleShowOnlinePlayer(bool value)
		{
			controller.ModSettings.IsOnlinePlayersDisplayEnabled = value;
		}

		private void ToggleFahrenheit(bool value)
		{
			controller.ModSettings.ShowTemperatureAsFahrenheit = value;
		}

		private void OnTitleBarClose()
		{
			TryClose();
		}
		#endregion

		#region UiKeyHandles
		internal bool ToggleVisible(KeyCombination keyCombination)
		{
			if (IsOpened())
			{
				TryClose();
			}
			else
			{
				TryOpen();
			}
			return true;
		}
		#endregion

		#region UiVisibility
		public override bool TryOpen()
		{
			// Rendering must come before loading, because LoadControllerSettings looks up the
			// switches in the freshly built composer.
			RenderDialog();
			LoadControllerSettings();

			return base.TryOpen();
		}

		public override bool TryClose()
		{
			// The controls only edit ModSettings; this call, made before the base close, is what
			// tells listeners about the changes.
			controller.OnSettingsUpdated();
			return base.TryClose();
		}
		#endregion

		#region StateHandling
		private void LoadControllerSettings()
		{
			guiComposer.GetSwitch("ToggleFahrenheit").On = controller.ModSettings.ShowTemperatureAsFahrenheit;
			guiComposer.GetSwitch("ToggleShowOnlinePlayer").On = controller.ModSettings.IsOnlinePlayersDisplayEnabled;
			guiComposer.GetSwitch("ToggleShowClaimedArea").On = controller.ModSettings.IsClaimDisplayEnabled;
			// The index is the enum's integer value, which matches the position in the names list
			// only while the values run 0, 1, 2 and so on without gaps.
			guiComposer.GetDropDown("ToggleStormDialogState").SetSelectedIndex((int)controller.ModSettings.ShowStormDialogState);
		}
		#endregion
	}
}
