/*
 * Drawbridge block entity that starts a timed open or close on interaction. It supports spacers in
 * both orientations, so horizontal spacers fill the grid and vertical ones begin at row 1.
 */
using gates.src.model;
using gates.src.util;
using System;
using System.Collections.Concurrent;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace gates.src.blockentity
{
    public class DrawbridgeEntity : AbstractMultiBlockEntity
    {
   

        protected override System.Collections.Generic.List<OrientationEnum> SupportedOrientation => new System.Collections.Generic.List<OrientationEnum> { OrientationEnum.HORIZONTAL, OrientationEnum.VERTICAL };

        public void OnBlockInteract()
        {
            if (IsChanging)
            {

                return;
            }

            if (Api.Side == EnumAppSide.Server)
            {
                int sizeIncr = IsClosed() ? GetAnimationLengthForOpening() : GetAnimationLengthForClosing();
                // The delay is the animation length times 31, divided by speed; for example,
                // length 20 at speed 1 gives 620 ms. The state is read before the switch, so a
                // closed bridge plays the open sound.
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
