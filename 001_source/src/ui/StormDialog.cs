/*
 * A top-left HUD element that shows a storm icon and one line of storm status text. Build lays out
 * the bounds, composes the GUI and registers two tick listeners. Every 5000 ms TickClient asks the
 * controller to refresh StormData, rewrites the text, and opens or closes the dialog according to
 * ShowStormDialogState. Every 250 ms CheckComposer moves the dialog below another left-top dialog.
 * UpdateSettings swaps in new settings and re-evaluates immediately.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using hudclock.src.busineslogic;
using hudclock.src.model;
using SharedLibrary;
using Vintagestory.GameContent;

namespace hudclock.src.ui
{
	class StormDialog : HudElement
	{
		ElementBounds dialogBounds;
		ElementBounds bgBounds;
		readonly List<ElementBounds> elementBounds = new List<ElementBounds>();
		readonly StringBuilder stringBuilder = new StringBuilder();
		int padding = 10;
		int elementPadding = 10;
		int elementHeight = 17;
		/// <summary>
		/// The index of the next text row handed out by GetNextElementHeight; it is reset at the
		/// start of each layout pass.
		/// </summary>
		int elementHeightCounter = 0;
		Settings modSettings;
		StormDialogController controller;

		public StormDialog(ICoreClientAPI capi, StormDialogController controller):base(capi)
		{
			this.controller = controller;
			this.modSettings = this.controller.SettingsController.ModSettings;
		}

		public override string ToggleKeyCombinationCode => "StormDialog";

		public StormDialog Build()
		{
			// The bounds must exist first, because DefineGuiComposer uses elementBounds[0] and
			// elementBounds[1].
			this.PrepareRenderBounds();
			this.DefineGuiComposer();
			capi.Event.RegisterGameTickListener(this.TickClient, 5000);
			capi.Event.RegisterGameTickListener(this.CheckComposer, 250);
			return this;
		}

		private void CheckComposer(float t1)
		{
			if(!this.IsOpened())
			{
				return;
			}
			var dialogs = capi.Gui.GetDialogBoundsInArea(EnumDialogArea.LeftTop);
			// The offset is reset to 0 first, so the dialog returns to the top when no other
			// left-top dialog is open.
			this.SingleComposer.Bounds.absOffsetY = 0;
			for(int i = 0; i < dialogs.Count; i++)
			{
				if(dialogs[i] == this.SingleComposer.Bounds)
				{
					continue;
				}
				var element = dialogs[i];
				// Only the first other dialog is considered. For example, absY 0 and OuterHeight
				// 120 give an offset of 120.
				this.SingleComposer.Bounds.absOffsetY = element.absY + element.OuterHeight;
				break;
			}
		}

		public bool ToggleVisible(KeyCombination comb)
		{
			if (this.IsOpened())
			{
				this.TryClose();
			} else
			{
				// Under NEVER the key can close the dialog but never opens it.
				if (this.modSettings.ShowStormDialogState != StormDialogDisplayState.NEVER)
				{
					this.TryOpen();
				}
			}

			// Returning true reports the key press as handled.
			return true;
		}

		public void UpdateSettings(Settings settings)
		{
			this.modSettings = settings;
			// Passing 0 runs the same refresh as the 5000 ms tick, so new settings show without
			// waiting.
			TickClient(0);
			if(this.modSettings.ShowStormDialogState == StormDialogDisplayState.ALWAYS && !this.IsOpened())
			{
				this.TryOpen();
			}
		}

		public override bool TryOpen()
		{
			return base.TryOpen();
		}

		private void TickClient(float t1)
		{
			// Nothing is updated while the world calendar is unavailable.
			if (capi.World.Calendar == null) return;
			controller.UpdateTemporalStormData();
			this.UpdateTexts();
		}

		private int CalculateImageHeight(int elementsToDraw)
		{
			// A single row gets padding on both sides. One element gives 10*2 + 17 = 37, and two
			// give 10 + 34 = 44.
			return (elementsToDraw == 1 ? elementPadding * 2 : elementPadding) + elementHeight * elementsToDraw;
		}

		private int GetNextElementHeight()
		{
			// The counter is post-incremented, so successive calls return 10, 27 and 44.
			var height = elementPadding + elementHeight * elementHeightCounter;
			elementHeightCounter++;
			return height;
		}

		private void ResetElementHeightCounter()
		{
			elementHeightCounter = 0;
		}

		private void PrepareRenderBounds()
		{
			this.ResetElementHeightCounter();
			dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.LeftTop).WithFixedPadding(padding);

			elementBounds.Clear();
			elementBounds.Add(ElementBounds.Fixed(10, this.GetNextElementHeight(), 180, elementHeight));

			int imageSize = CalculateImageHeight(1);
			// The icon sits at x 145 and is sized for one row, 37 high.
			elementBounds.Add(ElementBounds.Fixed(145, 0, 100, imageSize));

			bgBounds = ElementBounds.Fill;
			// The background sizes itself to enclose both child bounds.
			bgBounds.BothSizing = ElementSizing.FitToChildren;
			bgBounds.WithChildren(elementBounds.ToArray());
			bgBounds.WithFixedPadding(0);
			bgBounds.WithFixedMargin(0);
		}

		private void UpdateTexts()
		{
			this.stringBuilder.Clear();
			if (controller.StormData.StormEnabled && controller.StormData.NowActive)
			{
				// During an active storm the dialog stays up only under ALWAYS; in other modes an
				// open dialog is closed here.
				if(!this.IsOpened() && modSettings.ShowStormDialogState == StormDialogDisplayState.ALWAYS)
				{
					TryOpen();
				} else if(this.IsOpened() && modSettings.ShowStormDialogState != StormDialogDisplayState.ALWAYS)
                {
					this.TryClose();
                }
				this.SingleComposer.GetDynamicText("storm_key").SetNewText(Lang.Get(UiResources.CAPTION_STORM_ACTIVE));
			} else if (controller.StormData.StormEnabled && controller.StormData.DaysLeft < 0.35)
			{
				// Within 0.35 days of a storm, the dialog opens under both ALWAYS and
				// TRIGGER_ONLY.
				if (!this.IsOpened() && modSettings.ShowStormDialogState != StormDialogDisplayState.NEVER)
				{
					TryOpen();
				}
				TimeSpan timeUntilStorm = TimeSpan.FromDays(controller.StormData.DaysLeft);
				// Days become hours, reduced modulo the world's hours per day. For example, 0.3
				// days is 7.2 hours, which prints as 07:12.
				float hoursLeft = (float)(timeUntilStorm.TotalHours % capi.World.Calendar.HoursPerDay);
				int hours = (int)hoursLeft;
				float hourFraction = hoursLeft - hours;
				// Minutes are truncated, not rounded.
				int minutes = (int)(hourFraction * 60f);
				string formattedCounter = string.Format("{0}:{1}", hours.ToString("00"), minutes.ToString("00"));
				SingleComposer.GetDynamicText("storm_key").SetNewText(Lang.Get(UiResources.CAPTION_STORM_APPROACHING, formattedCounter));
			} else
			{
				if(this.IsOpened() && controller.SettingsController.ModSettings.ShowStormDialogState != StormDialogDisplayState.ALWAYS)
                {
					this.TryClose();
                }
				// This separates a distant storm from storms that are switched off.
				if (controller.StormData.StormEnabled)
				{
					this.SingleComposer.GetDynamicText("storm_key").SetNewText(Lang.Get(UiResources.CAPTION_STORM_FAR_AWAY));
				} else
				{
					this.SingleComposer.GetDynamicText("storm_key").SetNewText(Lang.Get(UiResources.CAPTION_STORM_DEACTIVATED));
				}
			}
		}

		private void DefineGuiComposer()
		{
			// The dynamic text id "storm_key" is the key UpdateTexts looks up to change the
			// caption.
			var composer = capi.Gui.CreateCompo(this.ToggleKeyCombinationCode, dialogBounds)
				.AddShadedDialogBG(bgBounds, false)
				.AddStaticCustomDraw(elementBounds[1], OnDraw)
				.AddDynamicText("...", CairoFont.WhiteDetailText(), elementBounds[0], "storm_key")
			;

			SingleComposer = composer.Compose();
		}

		private void OnDraw(Cairo.Context ctx, Cairo.ImageSurface surface, ElementBounds currentBounds)
		{
			// The icon is loaded and converted on each draw and disposed afterwards.
			var bitmapRef = (BitmapExternal)capi.Assets.Get(UiResources.IMAGE_HUD_STORM_ICON).ToBitmap(capi);
			Cairo.SurfaceDrawImage.Image(surface, bitmapRef.bmp, (int)currentBounds.drawX, (int)currentBounds.drawY, (int)currentBounds.InnerWidth, (int)currentBounds.InnerHeight);
			bitmapRef.Dispose();
		}
	}
}
