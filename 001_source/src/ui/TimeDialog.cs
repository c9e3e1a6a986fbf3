/*
 * Draws the top-left HUD panel: a season and temperature line, the calendar date, an online player
 * line in multiplayer when enabled, and a season icon. Nothing is updated in place. Every 5
 * seconds after Build, and on demand from the controller, TickClient fetches the player count,
 * rebuilds the layout and composes a fresh GUI. The layout list holds the text rows first and the
 * icon bounds last, and RenderTime picks bounds by that order. The season field carries the value
 * from RenderTime to the icon draw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using hudclock.src.ui;
using hudlock.src.busineslogic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace hudlock.src.ui
{
	public class TimeDialog : HudElement
	{
		#region Fields
		private ElementBounds dialogBounds;
		private ElementBounds bgBounds;
		private TimeDialogController controller;

		#endregion
		#region Properties
		public override string ToggleKeyCombinationCode => "TimeDialog";
		public bool ShowOnlinePlayers { get; internal set; } = false;
		public bool IsMultiplayer { get; set; } = false;
		public int OnlinePlayers { get; set; } = 0;
		public bool ShowFahrenheit { get; internal set; } = false;

		#endregion	

		public TimeDialog(ICoreClientAPI capi, TimeDialogController controller)
			: base(capi)
		{
			this.controller = controller;
		}

		internal TimeDialog WithIsMultiplayer(bool isMultiplayer)
		{
			this.IsMultiplayer = isMultiplayer;
			return this;
		}

		internal TimeDialog WithShowPlayers(bool showOnlinePlayers)
		{
			this.ShowOnlinePlayers = showOnlinePlayers;
			return this;
		}

		internal TimeDialog WithFahrenHeit(bool showTemperatureAsFahrenheit)
		{
			this.ShowFahrenheit = showTemperatureAsFahrenheit;
			return this;
		}

		#region UiKeyHandles
		public bool ToggleVisible(KeyCombination comb)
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

        #region ElementLayout
        private readonly List<ElementBounds> elementBounds = new List<ElementBounds>();
		private readonly StringBuilder stringBuilder = new StringBuilder();
		private readonly StringBuilder localBuilder = new StringBuilder();
		private EnumSeason season = EnumSeason.Winter;
		private int padding = 10;
		private int elementPadding = 5;
		private int elementHeight = 17;
		private int elementHeightCounter = 0;

		/// <summary>
		/// Padding plus one row height per text row: 2 rows give 10 + 34 = 44, and 3 rows give 61.
		/// </summary>
		private int CalculateImageHeight(int elementsToDraw)
		{
			return padding + (elementHeight * elementsToDraw);
		}

		private int GetNextElementOffsetY()
		{
			// The offset uses the counter before it is incremented, so rows land at y 5, 22 and
			// 39.
			int nextElementOffset = elementPadding + elementHeight * elementHeightCounter;
			elementHeightCounter++;
			return nextElementOffset;
		}
		private void ResetElementHeightCounter()
		{
			elementHeightCounter = 0;
		}

		public TimeDialog Build()
		{
			// Only registers the refresh; no composer is built until TickClient first runs.
			capi.Event.RegisterGameTickListener(TickClient, 5000);
			return this;
		}

		private void PrepareRenderBounds()
		{
			ResetElementHeightCounter();
			elementBounds.Clear();
			dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.LeftTop).WithFixedPadding(padding);

			elementBounds.Add(ElementBounds.Fixed(10, GetNextElementOffsetY(), 180, elementHeight));
			elementBounds.Add(ElementBounds.Fixed(10, GetNextElementOffsetY(), 180, elementHeight));
			if (ShowOnlinePlayers && IsMultiplayer)
			{
				elementBounds.Add(ElementBounds.Fixed(10, GetNextElementOffsetY(), 180, elementHeight));
			}
			// Counted before the icon is added, so the icon is as tall as the text rows plus
			// padding.
			int imageHeight = CalculateImageHeight(elementBounds.Count);
			// The icon bounds go last so RenderTime can find them at Count - 1.
			elementBounds.Add(ElementBounds.Fixed(145, 0, 100, imageHeight));

			bgBounds = ElementBounds.Fill;
			bgBounds.BothSizing = ElementSizing.FitToChildren;
			bgBounds.WithChildren(elementBounds.ToArray());
			bgBounds.WithFixedPadding(0);
			bgBounds.WithFixedMargin(0);
		}
        #endregion

        public void TickClient(float gameTick)
        {
            if (IsMultiplayer)
            {
				// In singleplayer the count is not queried and keeps its previous value.
				OnlinePlayers = controller.GetCurrentOnlinePlayers();
            }			

			// Bounds must be rebuilt first, because RenderTime indexes elementBounds and uses
			// dialogBounds and bgBounds.
			PrepareRenderBounds();
			RenderTime();
		}

		private void RenderTime()
		{
			IGameCalendar calendar = capi.World.Calendar;

			string dateTimeInformation = "";

			// Without a calendar the date is empty and localBuilder is not cleared, so the first
			// row repeats what it held from the previous refresh, or shows nothing before the
			// first one.
			if (calendar != null)
			{
				season = getSeasonAtPlayer(calendar, capi.World.Player);
				localBuilder.Clear();
				localBuilder.AppendFormat("{0}, {1}", getSeasonString(season), getTemperature(capi.World.Player));
				dateTimeInformation = calendar.PrettyDate();
			}
			else
			{
				capi.World.Logger.Warning("TickTack calendar is not loaded yet");
			}
            GuiComposer builtComposer =  capi.Gui.CreateCompo(ToggleKeyCombinationCode, dialogBounds)
			.AddShadedDialogBG(bgBounds, false)
			.AddStaticCustomDraw(elementBounds[elementBounds.Count - 1], new DrawDelegateWithBounds(OnDraw))
			.AddStaticText(localBuilder.ToString(), CairoFont.WhiteDetailText(), elementBounds[0])
			.AddStaticText(dateTimeInformation, CairoFont.WhiteDetailText(), elementBounds[1]);
            // This is the same condition as in PrepareRenderBounds, so elementBounds[2] is the
            // third text row here.
            if (ShowOnlinePlayers && IsMultiplayer)
            {
				builtComposer.AddStaticText(
					Lang.Get(UiResources.CAPTION_ONLINE_PLAYERS, OnlinePlayers),
					CairoFont.WhiteDetailText(), elementBounds[2]);
            }	

			SingleComposer = builtComposer.Compose();
								
		}

		private void OnDraw(Cairo.Context ctx, Cairo.ImageSurface surface, ElementBounds currentBounds)
		{
			string seasonName = season.ToString();

			stringBuilder.Clear();
			// The season's enum name is inserted into the asset path format; the bitmap is loaded
			// on every draw and disposed right after.
			stringBuilder.AppendFormat(UiResources.IMAGE_HUD_SEASON_ICON, seasonName);
			BitmapRef iconOfCurrentSeason = capi.Assets.Get(stringBuilder.ToString()).ToBitmap(capi);

			Cairo.SurfaceDrawImage.Image(surface, ((BitmapExternal)iconOfCurrentSeason).bmp, (int)currentBounds.drawX, (int)currentBounds.drawY, (int)currentBounds.InnerWidth, (int)currentBounds.InnerHeight);			
			iconOfCurrentSeason.Dispose();
		}
        #region StateInfo
        private string getTemperature(IClientPlayer player)
		{
			ClimateCondition conditions = capi.World.BlockAccessor.GetClimateAt(player.Entity.Pos.AsBlockPos, EnumGetClimateMode.NowValues);
			float temperature = conditions.Temperature;
			if (ShowFahrenheit)
			{
				temperature = calculateAsFahrenheit(temperature);
			}
			// Formatted with one decimal in invariant culture, so the separator is always a dot;
			// for example, 21.37 becomes 21.4.
			return Lang.Get(
				ShowFahrenheit
				? UiResources.CAPTION_TEMPERATURE_FAHRENHEIT
				: UiResources.CAPTION_TEMPERATURE_DEGREES,
				string.Format(CultureInfo.InvariantCulture, "{0:0.0}", temperature));
		}

		private float calculateAsFahrenheit(float temperature)
		{
			// The product with 9 is a float before it is divided by 5, so there is no integer
			// division: 20 gives 68 and -40 gives -40.
			return (temperature * 9 / 5) + 32;
		}

		private string getTimeString(IGameCalendar calendar)
		{
			// Fractional hours become minutes and single digits get a leading zero; for example,
			// 9.25 gives 09:15.
			TimeSpan timeOfDay = TimeSpan.FromHours(calendar.HourOfDay);
			return (timeOfDay.Hours < 10 ? "0" : "") + timeOfDay.Hours + ":" + (timeOfDay.Minutes < 10 ? "0" : "") + timeOfDay.Minutes;
		}

		private EnumSeason getSeasonAtPlayer(IGameCalendar calendar, IClientPlayer player)
		{
			if (player == null) return EnumSeason.Winter;

			// Convert.ToInt32 rounds to the nearest integer, with halves going to even, so 10.5
			// gives 10 and 11.5 gives 12.
			int X = Convert.ToInt32(player.Entity.Pos.X);
			int Y = Convert.ToInt32(player.Entity.Pos.Y);
			int Z = Convert.ToInt32(player.Entity.Pos.Z);
			// With areaSize 0, start and end are the same, so the search covers only the block at
			// the rounded position; if no non-null block is passed back, Winter is returned.
			int areaSize = 0;
			EnumSeason season = EnumSeason.Winter;
			BlockPos start = new BlockPos(X - areaSize, Y - areaSize, Z - areaSize);
			BlockPos end = new BlockPos(X + areaSize, Y + areaSize, Z + areaSize);
			capi.World.BlockAccessor.SearchBlocks(start, end, (block, pos) =>
			{
				if (block != null)
				{
					season = calendar.GetSeason(pos);
					return true;
				}
				return false;
			});

			return season;
		}

		private string getSeasonString(EnumSeason season)
		{
			// Any value other than Fall, Winter or Spring falls through to the summer caption.
			switch (season)
			{
				case EnumSeason.Fall:
					return Lang.Get(UiResources.CAPTION_SEASON_FALL);
				case EnumSeason.Winter:
					return Lang.Get(UiResources.CAPTION_SEASON_WINTER);
				case EnumSeason.Spring:
					return Lang.Get(UiResources.CAPTION_SEASON_SPRING);
			}
			return Lang.Get(UiResources.CAPTION_SEASON_SUMMER);
		}
        #endregion

        #region UiVisibility
        public override void OnGuiOpened()
		{
			base.OnGuiOpened();
		}


		public override void OnGuiClosed()
		{
			base.OnGuiClosed();
		}
        #endregion
    }
}
