/*
 * Keeps a pile of ice mix that melts away layer by layer while chilling its surroundings, and
 * sheds layers onto lower ground when stacked too high. On the server two ten-second timers work
 * together: onRoomTrackerServer records whether the pile sits in an enclosed room and lets it cool
 * unless a neighbour already does, and onCoolingTickServer rechecks neighbours, removes one layer
 * of two items per CoolingHoursPerLayer in-game hours and reports to the BEBehaviorRoomRefridge
 * behaviour. An emptied pile in a room hands cooling to an idle neighbour before removing itself,
 * so piles in a cluster are used up one after another. Clients use the synced cooling flag only
 * for ice particles and draw a layer mesh sized by the stack; player interaction and merging
 * recheck whether the pile should partially collapse into falling blocks.
 */
using gates.src;
using gates.src.util;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace medievalexpansion.src.blockentity
{
    internal class BEGrasIceMixPile : BlockEntityItemPile, ITexPositionSource
    {
        /// <summary>
        /// In-game hour from which the current layer is timed; 0 means cooling has not started.
        /// </summary>
        public double coolingStartTotalHours = 0;
        /// <summary>
        /// Replaced on the server by the general config's PileCoolingHoursPerLayer.
        /// </summary>
        public double CoolingHoursPerLayer = 8;

        /// <summary>
        /// Two items make one layer, so the 16-item cap gives 8 layers.
        /// </summary>
        public int Layers { get => inventory[0].StackSize / 2; }

        bool cooling = false;
        /// <summary>
        /// Set when a nearby pile already cools, which keeps this one idle on the next tracker
        /// tick.
        /// </summary>
        bool isNeighbourCooling = false;

        /// <summary>
        /// One template shared by every pile; each spawn sets position and colour just before
        /// SpawnParticles.
        /// </summary>
        static SimpleParticleProperties iceParticles;

        public override AssetLocation SoundLocation => getRandomSound();
        private AssetLocation? getRandomSound()
        {
            // Next(0, 2) yields 0 or 1, so each placement picks either sound half the time;
            // without Api it falls back to B.
            if (Api != null && Api.World.Rand.Next(0, 2) > 0)
            {
                return SoundLocationA;
            }
            return SoundLocationB;
        }
        public AssetLocation SoundLocationA => new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "sounds/ice_placed");
        public AssetLocation SoundLocationB => new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "sounds/ice_placed_2");

        /// <summary>
        /// Taking and cooling work in whole layers of two items.
        /// </summary>
        public override int DefaultTakeQuantity => 2;
        public override int BulkTakeQuantity => 2;
        public override string BlockCode => MedievalExpansionMod.ASSET_DOMAIN + "grasicemixpile";

        public override int MaxStackSize => 16;
        private ICoreClientAPI capi;
        private RoomRegistry roomRegistry;
        /// <summary>
        /// Set only while the pile is in an enclosed room; it decides whether neighbour
        /// coordination runs and what UpdateCooling is told.
        /// </summary>
        private Room? room;

        public bool IsCooling { get => cooling; }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            capi = api as ICoreClientAPI;

            roomRegistry = api.ModLoader.GetModSystem<RoomRegistry>();
            if (Api.Side == EnumAppSide.Server)
            {
                CoolingHoursPerLayer = medievalexpansion.src.busineslogic.FileManager.Instance((ICoreServerAPI)api).LoadGeneralConfig().PileCoolingHoursPerLayer;
                RegisterGameTickListener(onRoomTrackerServer, 10000);
                RegisterGameTickListener(onCoolingTickServer, 10000);
            }

            if (Api.Side == EnumAppSide.Client)
            {
                RegisterGameTickListener(onCoolingTickClient, 100);
            }
        }




        private void onRoomTrackerServer(float t1)
        {
            Room currentRoom = roomRegistry.GetRoomForPosition(Pos);
            // A room counts when it has no exits or fewer skylit than non-skylit positions;
            // otherwise the pile is treated as outdoors.
            if (currentRoom != null && (currentRoom.ExitCount == 0 || currentRoom.SkylightCount < currentRoom.NonSkylightCount))
            {
                room = currentRoom;
            }
            else room = null;

            // Cooling is granted afresh every tick unless the last neighbour check found another
            // cooling pile.
            cooling = !isNeighbourCooling;

            // The timer starts only on entering cooling; leaving it resets to 0 so a later start
            // times from scratch.
            if (coolingStartTotalHours == 0 && cooling)
            {
                coolingStartTotalHours = Api.World.Calendar.TotalHours;
            }
            else if (!cooling)
            {
                coolingStartTotalHours = 0;
            }
        }

        private void onCoolingTickServer(float dt)
        {
            // Coordination happens only inside a room; outdoors the pile cools regardless of
            // nearby piles.
            if (!(room is null))
                CheckNeighborCoolers();

            bool coolingTickUpdate = false;
            if (cooling)
            {
                // Advancing by one period rather than jumping to now lets missed time be caught
                // up: 20 hours at 8 per layer removes one layer now and another on a later tick,
                // since 12 still exceeds 8.
                if (Api.World.Calendar.TotalHours - coolingStartTotalHours > CoolingHoursPerLayer)
                {
                    coolingStartTotalHours += CoolingHoursPerLayer;
                    inventory[0].TakeOut(DefaultTakeQuantity);
                    
                    
                    if (inventory[0].Empty)
                    {
                        // Hand over first, since the successor must find this pile no longer
                        // cooling.
                        if (!(room is null)) activateNextFirstNeighbour();
                        // Block id 0 replaces the pile, ending its ticks.
                        Api.World.BlockAccessor.SetBlock(0, Pos);
                        return;
                    }
                    else coolingTickUpdate = true;
                }

                GetBehavior<BEBehaviorRoomRefridge>().UpdateCooling(!(room is null), coolingTickUpdate);
                if (coolingTickUpdate)
                {
                    // Syncs the thinner pile so clients redraw it.
                    MarkDirty(true);
                }
            }
        }

        private void onCoolingTickClient(float dt)
        {
            // About 13% of 100 ms ticks, roughly one particle every 0.8 seconds while cooling.
            if (cooling && Api.World.Rand.NextDouble() < 0.13)
            {
                // Just above the block's top; AddPos spreads spawns across the full 1×1 area.
                iceParticles.MinPos.Set(Pos.X, Pos.Y + 1f + 1f / 16, Pos.Z);

                var x = Api.World.Rand.Next(50);
                var y = Api.World.Rand.Next(30);

                // Red 50–99, blue 205–254 and alpha 225–254 vary with x and y; green stays 150.
                iceParticles.Color = ColorUtil.ToRgba(50 + x, 150, 230 - 25 + x, 225 + y);
                Api.World.SpawnParticles(iceParticles);
            }

        }

        static BEGrasIceMixPile()
        {
            // Negative gravity with a slight upward speed makes the flakes drift up for 2 seconds
            // while SizeEvolve shrinks them.
            iceParticles = new SimpleParticleProperties(
               1, 1,
               ColorUtil.ToRgba(80, 150, 230, 255),
               new Vec3d(), new Vec3d(1, 0, 1),
               new Vec3f(-1f / 32f, 0.1f, -1f / 32f),
               new Vec3f(1f / 32f, 0.1f, 1f / 32f),
               2f,
               -0.00625f,
               0.2f, 1f,
               EnumParticleModel.Quad
           );
            iceParticles.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -0.25f);
            iceParticles.SelfPropelled = true;
            iceParticles.AddPos.Set(1, 0, 1);
        }

        // Client
        public TextureAtlasPosition this[string textureCode]
        {
            get
            {
                // The held stack's code path picks the block texture, so the mesh shows the
                // material the pile holds; it relies on capi, so only clients can use it.
                string material = inventory[0].Itemstack.Collectible.Code.Path;
                return capi.BlockTextureAtlas.Positions[Block.Textures[material].Baked.TextureSubId];
            }
        }

        public override bool OnPlayerInteract(IPlayer byPlayer)
        {
            bool handled = base.OnPlayerInteract(byPlayer);
            // Any taking or adding changes the height difference with neighbours, so collapse is
            // rechecked.
            TriggerPileChanged();
            return handled;
        }

        private void activateNextFirstNeighbour()
        {
            bool found = false;
            foreach (BlockFacing face in BlockFacing.HORIZONTALS)
            {
                // Faces are tried in HORIZONTALS order and the first idle pile wins; found stops
                // both the walk callback and the face loop.
                BlockPos left = BlockPosCalculator.GetLeftToRightPositionHorizontal(-2, 1, face, Pos);
                BlockPos right = BlockPosCalculator.GetLeftToRightPositionHorizontal(2, 2, face, Pos);
                Api.World.BlockAccessor.WalkBlocks(left, right, (block, x, y, z) =>
                {
                    BlockPos position = new BlockPos(x, y, z);
                    if (!position.Equals(Pos) && !found)
                    {
                        BEGrasIceMixPile pile = Api.World.BlockAccessor.GetBlockEntity(position) as BEGrasIceMixPile;
                        if (!(pile is null) && !pile.IsCooling)
                        {
                            // Cleared first so the neighbour's CheckNeighborCoolers no longer
                            // counts this emptying pile as a cooler.
                            cooling = false;
                            pile.CheckNeighborCoolers();
                            // Running the neighbour's tracker and cooling tick now starts its
                            // timer at once instead of on its next ten-second tick.
                            pile.onRoomTrackerServer(0f);
                            pile.onCoolingTickServer(0f);
                            found = true;
                        }
                    }
                });
                
                if (found) return;
            }
        }

        private void CheckNeighborCoolers()
        {
            bool found = false;
            // The scan box comes from BlockPosCalculator; the pile itself is skipped.
            BlockPos left = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(-2, -2, 0, BlockFacing.NORTH, Pos);
            BlockPos right = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(2, 2, 1, BlockFacing.NORTH, Pos);
            Api.World.BlockAccessor.WalkBlocks(left, right, (block, x, y, z) =>
            {
                BlockPos position = new BlockPos(x, y, z);
                if (!position.Equals(Pos) && !found)
                {
                    BEGrasIceMixPile pile = Api.World.BlockAccessor.GetBlockEntity(position) as BEGrasIceMixPile;
                    if (!(pile is null) && pile.IsCooling)
                    {
                        // The first cooling pile found is enough to keep this one idle.
                        cooling = false;
                        isNeighbourCooling = true;
                        found = true;
                        MarkDirty(true);
                    }
                }
            });

            if (!found)
            {
                // With no cooler nearby, the next tracker tick lets this pile cool again.
                isNeighbourCooling = false;
            }
        }

        private void TriggerPileChanged()
        {
            if (Api.Side == EnumAppSide.Server)
            {
                // Layer excess above which collapse becomes possible; the chance is the excess
                // divided by it.
                int toleranz = 4;
                medievalexpansion.src.block.BlockGrasIceMixPile below = Api.World.BlockAccessor.GetBlock(Pos.DownCopy()) as medievalexpansion.src.block.BlockGrasIceMixPile;
                int dcount = below == null ? 0 : below.GetLayercount(Api.World, Pos.DownCopy());

                foreach (BlockFacing facing in BlockFacing.HORIZONTALS)
                {
                    int collapseRand = 0;

                    BlockPos npos = Pos.AddCopy(facing);
                    Block block = Api.World.BlockAccessor.GetBlock(npos);
                    medievalexpansion.src.block.BlockGrasIceMixPile pile = Api.World.BlockAccessor.GetBlock(npos) as medievalexpansion.src.block.BlockGrasIceMixPile;
                    int count = pile == null ? 0 : pile.GetLayercount(Api.World, npos);

                    // Beside open space the excess is Layers - 4; beside another pile it is the
                    // difference minus 4, so 7 layers next to a pile reporting 1 gives 2, a 50%
                    // chance.
                    collapseRand = System.Math.Max(block.Replaceable > 6000 ? System.Math.Max(0, Layers - toleranz) : 0, pile != null ? Layers - count - toleranz : 0);

                    if (dcount > 0)
                    {
                        medievalexpansion.src.block.BlockGrasIceMixPile pileb = Api.World.BlockAccessor.GetBlock(npos.DownCopy()) as medievalexpansion.src.block.BlockGrasIceMixPile;
                        int dcountb = pileb == null ? 0 : pileb.GetLayercount(Api.World, npos.DownCopy());

                        // When this pile rests on another, the stacked height is compared with the
                        // pile below the neighbour.
                        collapseRand = System.Math.Max(collapseRand, pileb != null ? Layers + dcount - dcountb - toleranz : 0);
                    }

                    // An excess of 4 or more always collapses; zero or less never does.
                    if (Api.World.Rand.NextDouble() < (float)collapseRand / toleranz)
                    {
                        // At most one side sheds per change.
                        if (TryPartialCollapse(npos.UpCopy(), 2)) break;
                    }
                }
            }
        }


        bool TryPartialCollapse(BlockPos pos, int quantity)
        {
            if (inventory[0].Empty) return false;
            IWorldAccessor world = Api.World;
            if (world.Side == EnumAppSide.Server)
            {
                ICoreServerAPI sapi = ((world as IServerWorldAccessor).Api as ICoreServerAPI);
                // Collapse is off entirely when the server disallows falling blocks.
                if (!sapi.Server.Config.AllowFallingBlocks) return false;
            }

            // Collapse needs open space under the target or beside and below it.
            if (IsReplacableBeneath(world, pos) || IsReplacableBeneathAndSideways(world, pos))
            {
                // Skips when a falling block from this position is already in flight, so repeated
                // changes do not spawn duplicates.
                Entity entityblock = world.GetNearestEntity(pos.ToVec3d().Add(0.5, 0.5, 0.5), 1f, 1.5f, (e) => e is EntityBlockFalling && ((EntityBlockFalling)e).initialPos.Equals(pos));
                if (entityblock == null)
                {
                    int quantityRest = inventory[0].StackSize;
                    
                    // The stack is cut to the shed amount while the falling entity is built from
                    // this block entity, then restored minus it: 10 items shedding 2 leaves 8.
                    inventory[0].Itemstack.StackSize = quantity;
                    EntityBlockFalling entity = new EntityBlockFalling(Block, this, pos, null, 1, true, 0.05f);
                    // The source block stays; only the shed items fall.
                    entity.DoRemoveBlock = false;
                    world.SpawnEntity(entity);
                    // Starts the falling chunk a quarter block lower.
                    entity.ServerPos.Y -= 0.25;
                    entity.Pos.Y -= 0.25;

                    inventory[0].Itemstack.StackSize = quantityRest - quantity;
                   
                    return true;
                }
            }

            return false;
        }

        private bool IsReplacableBeneathAndSideways(IWorldAccessor world, BlockPos pos)
        {
            for (int i = 0; i < 4; i++)
            {
                BlockFacing facing = BlockFacing.HORIZONTALS[i];
                Block ablock = world.BlockAccessor.GetBlockOrNull(pos.X + facing.Normali.X, pos.Y + facing.Normali.Y, pos.Z + facing.Normali.Z, 0x0004);
                Block bblock = world.BlockAccessor.GetBlockOrNull(pos.X + facing.Normali.X, pos.Y + facing.Normali.Y - 1, pos.Z + facing.Normali.Z, 0x0004);
                // A side counts only when both the block beside and the one below it are
                // replaceable.
                if (ablock != null && bblock != null && ablock.Replaceable >= 6000 && bblock.Replaceable >= 6000)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsReplacableBeneath(IWorldAccessor world, BlockPos pos)
        {
            Block block = world.BlockAccessor.GetBlock(pos.X, pos.Y - 1, pos.Z);
            return block != null && block.Replaceable > 6000;
        }

        public void GetDecalMesh(ITexPositionSource decalTexSource, out MeshData meshdata)
        {
            // Layer shapes are named by voxel height, two per layer, clamped to 2–16, so 5 layers
            // load the 10voxel shape.
            int nowLayers = Layers * 2;
            Shape shape = capi.TesselatorManager.GetCachedShape(new AssetLocation("game:block/basic/layers/" + GameMath.Clamp(nowLayers, 2, 16) + "voxel"));
            capi.Tesselator.TesselateShape("grasicemixpile", shape, out meshdata, decalTexSource);
        }


        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Locked because tesselation can read the inventory while it changes.
            lock (inventoryLock)
            {
                if (!inventory[0].Empty)
                {
                    int nowLayers = Layers * 2;
                    // A falling chunk always renders as a single layer.
                    if (mesher is EntityBlockFallingRenderer) nowLayers = 2;
                    Shape shape = capi.TesselatorManager.GetCachedShape(new AssetLocation("block/basic/layers/" + GameMath.Clamp(nowLayers, 2, 16) + "voxel"));
                    capi.Tesselator.TesselateShape("grasicemixpile", shape, out MeshData mesh, this);
                    mesher.AddMeshData(mesh);
                }
            }

            // True replaces the block's default mesh with this layer mesh.
            return true;
        }

        public bool MergeWith(TreeAttribute blockEntityAttributes)
        {
            // Falling-block data arrives as tree attributes, so its inventory is rebuilt and
            // resolved before stacks are compared.
            InventoryGeneric inv = new InventoryGeneric(1, BlockCode, null, null);
            inv.FromTreeAttributes(blockEntityAttributes.GetTreeAttribute("inventory"));
            inv.Api = Api;
            inv.ResolveBlocksOrItems();
            // Only equal stacks merge; otherwise nothing is taken, though true is still returned.
            if (!inventory[0].Empty && inv[0].Itemstack.Equals(Api.World, inventory[0].Itemstack, GlobalConstants.IgnoredStackAttributes))
            {
                // Adds up to the free space: a 12-item pile receiving 6 takes 4, leaving 2.
                int toadd = System.Math.Min(inv[0].StackSize, System.Math.Max(0, MaxStackSize - inventory[0].StackSize));
                inventory[0].Itemstack.StackSize += toadd;
                inv[0].TakeOut(toadd);

                if (inv[0].StackSize > 0)
                {
                    // The leftover becomes a new pile above when that spot is replaceable;
                    // otherwise it is not placed.
                    BlockPos npos = Pos.UpCopy();
                    Block bblock = Api.World.BlockAccessor.GetBlock(npos);
                    if (bblock.Replaceable > 6000)
                    {
                        (base.Block as IBlockItemPile).Construct(inv[0], Api.World, npos, null);
                    }
                }

                MarkDirty(true);
                TriggerPileChanged();
            }
            return true;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            // Clients read cooling from here to decide on particles.
            cooling = tree.GetBool("cooling");
            CoolingHoursPerLayer = tree.GetDouble("CoolingHoursPerLayer");
            coolingStartTotalHours = tree.GetDouble("coolingStartTotalHours");
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            tree.SetBool("cooling", cooling);
            tree.SetDouble("CoolingHoursPerLayer", CoolingHoursPerLayer);
            tree.SetDouble("coolingStartTotalHours", coolingStartTotalHours);
        }
    }
}
