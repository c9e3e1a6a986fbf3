/*
 * Queues broken multi-block constructions and rebuilds them on the game thread after a delay.
 * TryRepair records a position once and raises the static doRepairHandler event; the handler each
 * Repairer subscribes waits five seconds on a worker task, then registers a world callback that
 * drains the queue one entry at a time. Each repair checks that the original block still stands,
 * clears the construction's area and places the matching block from this mod's domain. Create must
 * run before Instance is used, and Dispose drops the instance and all subscribers.
 */
using gates.src;
using gates.src.block;
using gates.src.util;

using medievalexpansion.src.model;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.util
{
    public class Repairer
    {
        public class RepairerArgs : EventArgs
        {
            public RepairData _data;
            public RepairerArgs(RepairData data)
            {
                _data = data;
            }
        }

        public delegate void DoRepairDelegate();
        /// <summary>
        /// Static, so handlers outlive their instance until Dispose clears them.
        /// </summary>
        public static event DoRepairDelegate doRepairHandler;

        private static Repairer instance; // singleton
        private Dictionary<BlockPos, RepairData> blocks2Repair;
        private ICoreAPI api;
        /// <summary>
        /// Keeps a second drain from starting while one is in progress.
        /// </summary>
        private bool repairing;

        private Repairer(ICoreAPI api)
        {
            this.api = api;
            this.blocks2Repair = new Dictionary<BlockPos, RepairData>();
            // subcrible for events
            doRepairHandler += async () => 
            {
                await DoRepair();
            };
        }
        
        private Task DoRepair()
        {
            return Task.Run(async () =>
            {
                // Because each call waits before draining, positions queued within the delay are
                // all handled by the first callback and later callbacks find the queue empty.
                await Task.Delay(5000);
                // the world and blocks2Repair are touched on the main thread only
                api.World.RegisterCallback(_ =>
                {
                    if(!repairing)
                    {
                        repairing = true;
                        while (blocks2Repair.Count > 0)
                        {
                            // Only the first entry is taken and the loop breaks right after
                            // removing it, because changing the dictionary invalidates the running
                            // enumerator; the while loop restarts enumeration until the queue is
                            // empty.
                            foreach (var item in blocks2Repair)
                            {
                                RepairData(item.Value);
                                blocks2Repair.Remove(item.Key);
                                break;
                            }
                        }
                        repairing = false;
                    }
                }, 0);
            });
        }

        public static void Dispose()
        {
            if(instance != null)
            {
                instance.api = null;
                instance = null;
            }

            // Clearing the event drops handlers from every instance created so far.
            doRepairHandler = null;
        }

        public static void Create(ICoreAPI api)
        {
            // Each call replaces the instance and subscribes another handler to the static event.
            instance = new Repairer(api);
        }

        public static Repairer Instance
        {
            get { return instance; }
        }

        internal void TryRepair(Block oldBlock, BlockPos pos)
        {
            RepairData data = new RepairData();
            data.Id = oldBlock.Id;
            data.OldBlock = oldBlock.Clone();
            data.Pos = pos.Copy();
            // A position already queued is ignored, so repeated breaks before the repair runs
            // schedule only one job.
            if(!blocks2Repair.ContainsKey(pos))
            {
                blocks2Repair.Add(pos, data);
                doRepairHandler.Invoke();
            }
        }

        private void RepairData(RepairData repairData)
        {
            Block currentPlaceBlock = api.World.BlockAccessor.GetBlock(repairData.Pos);

            // Comparing full codes, domain included, stops the repair when something else now
            // occupies the position.
            if (!currentPlaceBlock.Code.ToString().Equals(repairData.OldBlock.Code.ToString()))
                return; // CANCEL operation, do not touch other blocks

            api.World.Logger.Notification("## Reparing block: " + repairData.OldBlock.Code.ToString());
            // create new block
            string[] parts = repairData.OldBlock.Code.Path.Split('-');
            AbstractMultiBlock newBlock = EmitNewBlock(repairData.OldBlock);
            // The facing is the fifth segment of a five-part path and the fourth otherwise, e.g.
            // drawbridge3x4-model-oak-opened-south and portcullis3x3-model-open-south both give
            // south.
            BlockFacing facing = BlockFacing.FromCode(parts.Count() == 5 ? parts[4] : parts[3]);

            // clear old spacers
            List<OrientationEnum> supportedOrientations = newBlock.GetSupportedOrientations();

            // The far corner depends on the orientations the new block supports; with none of them
            // clearTo stays null and nothing is cleared.
            BlockPos clearTo = null;
            if (supportedOrientations.Contains(OrientationEnum.VERTICAL) && supportedOrientations.Contains(OrientationEnum.HORIZONTAL))
            {
                api.World.Logger.Notification("going to Both field {0} rows {1} facing {2} ", newBlock.LastFieldIndex(), newBlock.LastrowIndex(), facing.ToString());
                clearTo = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(newBlock.LastFieldIndex(), newBlock.LastrowIndex(), newBlock.LastrowIndex(), facing, repairData.Pos);
            }
            else if (supportedOrientations.Contains(OrientationEnum.VERTICAL))
            {
                api.World.Logger.Notification("going to Vertical field {0} rows {1} facing {2} ", newBlock.LastFieldIndex(), newBlock.LastrowIndex(), facing.ToString());
                clearTo = BlockPosCalculator.GetLeftToRightPositionVertical(newBlock.LastFieldIndex(), newBlock.LastrowIndex(), facing, repairData.Pos);
            }
            else if (supportedOrientations.Contains(OrientationEnum.HORIZONTAL))
            {
                api.World.Logger.Notification("going horizontal to field {0} rows {1} facing {2}", newBlock.LastFieldIndex(), newBlock.LastrowIndex(), facing.ToString());
                clearTo = BlockPosCalculator.GetLeftToRightPositionHorizontal(newBlock.LastFieldIndex(), newBlock.LastrowIndex(), facing, repairData.Pos);
            }

            // remove old spacer blocks
            if (clearTo != null)
            {
                List<BlockPos> listToClear = new List<BlockPos>();
                api.World.BlockAccessor.WalkBlocks(repairData.Pos, clearTo, delegate (Block block, int x, int y, int z)
                {
                    BlockPos pos = new BlockPos(x, y, z);
                    // Every non-air block in the box from the repair position to clearTo,
                    // including the old block itself, loses its block entity and is set to air.
                    if (block.Id != 0)
                    {
                        listToClear.Add(pos);
                        api.World.Logger.Notification("## removing old spacer-block : " + block.Code.ToString());
                        api.World.BlockAccessor.RemoveBlockEntity(pos);
                        api.World.BlockAccessor.SetBlock(0, pos);
                    }
                }, false);
            }

            api.World.Logger.Notification("## Determined new block: " + newBlock.Code.ToString());
            // set new block
            api.World.BlockAccessor.SetBlock(newBlock.BlockId, repairData.Pos);
        }

        private AbstractMultiBlock EmitNewBlock(Block oldBlock)
        {
            // Looks up the block with the same path in this mod's domain; the as cast yields null
            // when that block is not an AbstractMultiBlock.
            AssetLocation codeLoc = new AssetLocation(MedievalExpansionMod.MOD_ID, oldBlock.Code.Path);
            return api.World.BlockAccessor.GetBlock(codeLoc) as AbstractMultiBlock;
        }
    }
}
