/*
 * Shows a small top-centre HUD line naming who claimed the block the player stands on. Build
 * registers a handler for claim replies on the messenger's response channel, then sends one
 * request at once and another every 5 seconds. A reply with a name sets the text and opens the
 * panel; an empty one closes it. A second listener runs every second and pushes the open panel
 * below the first other dialog in the same screen area, and ShowClaimArea gates every open through
 * the TryOpen override.
 */
using hudclock.src;
using hudclock.src.busineslogic;
using hudlock.src.busineslogic;
using SharedLibrary.vsnetwork;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace hudclock.src.ui
{
	class ClaimAreaDialog : HudElement
	{
		#region Fields

		private GuiComposer guiComposer;
		private long claimInfoTickListenerId = 0;
		/// <summary>
		/// Counts consecutive failed sends; it resets to 0 on each send, and polling stops once it
		/// reaches maxConnectionTries.
		/// </summary>
		private int maxConnectionTries = 6;
		private int currentConnectionTries = 0;
		private string claimedBy = "";

		#endregion

		#region Constructors
		public ClaimAreaDialog(ICoreClientAPI capi) : base(capi)
		{
			PrepareRenderBounds();
		}

		public ClaimAreaDialog WithShowClaimArea(bool value)
		{
			this.ShowClaimArea = value;
			return this;
		}

		public ClaimAreaDialog Build()
		{
			MessangerUnit.GetInstance().ResponseChannel.SetMessageHandler<ClaimInfoData>(onServerMessageResponse);
			// This first request runs before the listener id is stored; a failure here only raises
			// the count to 1, so the unregister below is not reached with id 0.
			RequestClaimInfoOfPlayerPosition(0f);
			claimInfoTickListenerId = capi.Event.RegisterGameTickListener(RequestClaimInfoOfPlayerPosition, 5000);
			capi.Event.RegisterGameTickListener(CheckComposer, 1000);
			return this;
		}

		#endregion

		#region Properties
		public override string ToggleKeyCombinationCode => "ClaimedAreaHud";
		public bool ShowClaimArea { get; set; }

		private ElementBounds DialogBounds { get; set; }
		private ElementBounds BgBounds { get; set; }
		#endregion

		#region Methods	

		private void RequestClaimInfoOfPlayerPosition(float gameTick)
		{
			if (MessangerUnit.GetInstance().RequestChannel != null && MessangerUnit.GetInstance().RequestChannel.Connected)
			{
				capi.Logger.VerboseDebug("Request Claim info for block");
				ClaimInfoData claimInfoRequest = new ClaimInfoData();
				claimInfoRequest.RequesteBlockPos = capi.World.Player.Entity.Pos.AsBlockPos;
				MessangerUnit.GetInstance().RequestChannel.SendPacket(claimInfoRequest);
				currentConnectionTries = 0;
			}
			else
			{
				currentConnectionTries++;
				capi.Logger.Warning("Request channel not connected. Try " + currentConnectionTries + " of " + maxConnectionTries);
			}
			// With the channel down from the start, tries 1 to 6 fall at 0, 5, 10, 15, 20 and 25
			// seconds, and the sixth removes the polling listener.
			if (currentConnectionTries >= maxConnectionTries)
			{
				capi.Event.UnregisterGameTickListener(claimInfoTickListenerId);
				capi.Logger.Event("Request ClaimInfo not connected. Shutted down after " + maxConnectionTries + " tries");
			}

		}

		private void onServerMessageResponse(ClaimInfoData networkMessage)
		{
			// Stored even when empty, so ToggleOpenClose can tell whether there is a claim to
			// show.
			claimedBy = networkMessage.ClaimedBy;
			if (networkMessage.ClaimedBy.Length > 0)
			{
				UpdateText(networkMessage.ClaimedBy);
				if (!IsOpened()) TryOpen();
			}
			else if (IsOpened()) TryClose();
		}
		#endregion

		#region Rendering

		private void PrepareRenderBounds()
		{
			DialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterTop).WithFixedAlignmentOffset(0, GuiStyle.DialogToScreenPadding);
			BgBounds = new ElementBounds();
			BgBounds.BothSizing = ElementSizing.FitToChildren;
			BgBounds.WithFixedPadding(5, 5);


			ElementBounds textElement = ElementBounds.Fixed(EnumDialogArea.None, 0, 0, 300, 24);

			guiComposer = capi.Gui
			.CreateCompo(ToggleKeyCombinationCode, DialogBounds)
			.AddGameOverlay(BgBounds)
			.BeginChildElements(BgBounds)
			.AddDynamicText("", CairoFont.WhiteSmallishText(), textElement, "playerClaimNfo")
			.EndChildElements();

			SingleComposer = guiComposer.Compose();
		}

		internal void ToggleOpenClose()
		{
			if (ShowClaimArea && claimedBy.Length > 0)
			{
				TryOpen();
			}
			else
			{
				TryClose();
			}
		}

		public override bool TryOpen()
		{
			if(ShowClaimArea){
				return base.TryOpen();
			}
			return false;
		}

		private void UpdateText(string playerName)
		{
			GuiElementDynamicText guiElementDynamicText = SingleComposer.GetDynamicText("playerClaimNfo");
			guiElementDynamicText.SetNewText(Lang.Get(UiResources.CAPTION_CLAIMED_BY, playerName));
		}

		private void CheckComposer(float t1)
		{
			if (!IsOpened()) return;

			// The offset is reset first and then set from the first other dialog in the CenterTop
			// area. For example, one at absY 20 with OuterHeight 60 puts this panel at 80 plus the
			// dialog padding; with no other dialog it stays at 0.
			var dialogs = capi.Gui.GetDialogBoundsInArea(EnumDialogArea.CenterTop);
			SingleComposer.Bounds.absOffsetY = 0;
			for (int i = 0; i < dialogs.Count; i++)
			{
				if (dialogs[i] == SingleComposer.Bounds) continue;
				ElementBounds ele = dialogs[i];
				SingleComposer.Bounds.absOffsetY = ele.absY + ele.OuterHeight + GuiStyle.DialogToScreenPadding;
				break;
			}
		}
		#endregion
	}
}
