/*
 * Pressure plate that goes down when a player's entity collides with it and rises again after a
 * wait. Each collision refreshes the collision time, so the 200 ms tick keeps the plate down while
 * a player stays on it. On going down, it interacts with closed doors, gates and portcullises on
 * the four horizontal sides. On rising, it interacts with those that are open, using the player
 * remembered from the collision.
 */
using gates.src.block;
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace gates.src.blockentity
{
    public class FloorPlateEntity : BlockEntity
    {
        private IPlayer byPlayer;
        private long lastCollideMillisPlayer = 0;
        /// <summary>
        /// Wait after the last collision before rising. tryInteract sets it to 1500 for doors and
        /// 7000 for gates and portcullises, and it keeps its last value for later cycles.
        /// </summary>
        private long timeToWaitInMillis = 1500;
        public Block OwnBlock { get; private set; }

        private bool IsDown()
        {
            return OwnBlock.Variant["state"] == "down";
        }

        private bool IsInState(Block block, string state)
        {
            return block.Variant["state"] == state;
        }

        protected Block GetUpState()
        {
            return Api.World.BlockAccessor.GetBlock(OwnBlock.CodeWithVariant("state", "up"));
        }

        protected Block GetDownState()
        {
            return Api.World.BlockAccessor.GetBlock(OwnBlock.CodeWithVariant("state", "down"));
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            OwnBlock = api.World.BlockAccessor.GetBlock(Pos);
            RegisterGameTickListener(OnGameTick, 200); 
        }

        private void OnGameTick(float tick)
        {

            if (IsDown())
            {
               // For example, a last collision at 5000 ms with a 1500 ms wait makes the plate rise
               // on the first tick after 6500 ms.
               long endDelayTime = lastCollideMillisPlayer + timeToWaitInMillis;

                if (Api.World.ElapsedMilliseconds  > endDelayTime)
                {
                    lastCollideMillisPlayer = 0;

                    OwnBlock = GetUpState();
                    Api.World.BlockAccessor.ExchangeBlock(OwnBlock.BlockId, Pos);
                    // Neighbours are handled before byPlayer is cleared, because
                    // searchAndInteractWithState does nothing without a player.
                    searchAndInteractWithState("opened");

                    byPlayer = null;

                }

            }
        }

        IPlayer DeterminePlayerOfEntiy(Entity entity)
        {
            var allP = Api.World.AllPlayers;
            foreach (var aPlayer in allP)
            {
                if (aPlayer.Entity == entity)
                {
                    return aPlayer;
                }
            }
            return null;
        }

        bool determineIsPlayerOfEntity(Entity entity)
        {
            var allP = Api.World.AllPlayers;
            foreach (var aPlayer in allP)
            {
                if (aPlayer.Entity == entity)
                {
                    return true;
                }
            }
            return false;
        }

        internal void OnEntityCollide(Entity entity)
        {
            // Non-player entities never trigger the plate. The timestamp is refreshed even when
            // the plate is already down.
            if (!determineIsPlayerOfEntity(entity)) return;
            lastCollideMillisPlayer = Api.World.ElapsedMilliseconds;
            byPlayer = DeterminePlayerOfEntiy(entity);

            if (!IsDown() && determineIsPlayerOfEntity(entity))
            {
                OwnBlock = GetDownState();
                Api.World.BlockAccessor.ExchangeBlock(OwnBlock.BlockId, Pos);
                searchAndInteractWithState("closed");

            }

        }

        private void searchAndInteractWithState(string state)
        {
         
            if (byPlayer != null)
            {
                tryInteract(Api.World.BlockAccessor.GetBlock(Pos.NorthCopy(1)), Pos.NorthCopy(1), state);
                tryInteract(Api.World.BlockAccessor.GetBlock(Pos.EastCopy(1)), Pos.EastCopy(1), state);
                tryInteract(Api.World.BlockAccessor.GetBlock(Pos.SouthCopy(1)), Pos.SouthCopy(1), state);
                tryInteract(Api.World.BlockAccessor.GetBlock(Pos.WestCopy(1)), Pos.WestCopy(1), state);

            } else
            {
                Api.World.Logger.VerboseDebug("tryInteract with neighbour-blockpositions skippen. ByPlayer was null");
            }
        }

        /// <summary>
        /// A door is interacted with as the stored player only when its state equals the requested
        /// one. For a gate or portcullis, the multiblock's start block is checked, and the opened
        /// case compares against that block's own opened state string; the interaction then runs
        /// without a player. The cast requires Portcullis and Gate to derive from
        /// AbstractMultiBlock.
        /// </summary>
        private void tryInteract(Block block, BlockPos pos, string state)
        {
           

            if (block is BlockBaseDoor)
            {
                if (IsInState(block, state))
                {
                    timeToWaitInMillis = 1500;
                    BlockSelection blockSelection = new BlockSelection();
                    blockSelection.Position = pos;
                    if (Api.Side == EnumAppSide.Server)
                    {
                        Api.World.PlaySoundAt(new AssetLocation("game:sounds/block/door"), pos.X, pos.Y, pos.Z);
                    }
                    block.OnBlockInteractStart(Api.World, byPlayer, blockSelection);
                }
            } else if (block is Portcullis || block is Gate)
            {
              BlockPos startPos = ((AbstractMultiBlock)block).FindStartPositionOfMultiblockByPos(pos);

              AbstractMultiBlock found = (AbstractMultiBlock) Api.World.BlockAccessor.GetBlock(startPos);


                if (IsInState(found, state.Equals("opened") ? found.GetOpenedStateString() : state))
                {
                    timeToWaitInMillis = 7000;

                    BlockSelection blockSelection = new BlockSelection();
                    blockSelection.Position = pos;

                    // The interaction starts on the block at the neighbour position, which may
                    // differ from the start block that was checked.
                    block.OnBlockInteractStart(Api.World, null, blockSelection);
                }
            } 
        }
    }
    
}
