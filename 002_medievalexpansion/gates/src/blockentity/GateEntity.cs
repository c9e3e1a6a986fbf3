/*
 * Gate block entity that starts a timed open or close when interacted with, using vertical spacers
 * only.
 */
using System;
using gates.src.util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace gates.src.blockentity
{
    public class GateEntity : AbstractMultiBlockEntity
    {
        /// <summary>
        /// Both orientations use the single spacerBlockName attribute, giving an empty string when
        /// it is missing. Since every code contains the empty string, the base Initialize would
        /// then treat this block as a spacer and return early.
        /// </summary>
        protected override string SpacerBlockNameHorizontal()
        {
            return OwnBlock?.Attributes?["spacerBlockName"] == null ? "" : OwnBlock?.Attributes?["spacerBlockName"]?.AsString();
        }

        protected override string SpacerBlockNameVertical()
        {
            return OwnBlock?.Attributes?["spacerBlockName"] == null ? "" : OwnBlock?.Attributes?["spacerBlockName"]?.AsString();
        }

        public void OnBlockInteract()
        {
            if (IsChanging)
            {

                return;
            }

            if (Api.Side == EnumAppSide.Server)
            {
                // The delay is the animation length times 31, divided by speed, in milliseconds.
                // The sound is chosen from the state before the switch.
                int sizeIncr = IsClosed() ? GetAnimationLengthForOpening() : GetAnimationLengthForClosing();
                milliSecondsForAnimationDelay = (int)System.Math.Round((sizeIncr * 31) / speed);
                lastInteractionInMillis = Api.World.ElapsedMilliseconds;
                IsChanging = true;
                if (IsClosed())
                    Api.World.PlaySoundAt(GetOpenSound(), CurrentPos.X, CurrentPos.Y, CurrentPos.Z);
                else
                    Api.World.PlaySoundAt(GetCloseSound(), CurrentPos.X, CurrentPos.Y, CurrentPos.Z);
            }


        }
    }
}
