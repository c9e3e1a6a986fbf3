/*
 * Runs a fuel-burning brazier as a heat source whose lit, extinct and cold looks are separate
 * block variants swapped by setBlockState. The server drives all state: a one-second burn tick
 * spends fuel, puts the fire out at zero and relights it when fuel returns, while a five-second
 * tick re-sends the entity to clients. Clients receive isBurning through FromTreeAttributes, which
 * starts or stops the looping fire sound, and redraw a log mesh sized by the remaining fuel.
 * Players feed fuel or put the fire out by hand through OnPlayerInteract; blocks whose mode
 * variant is creative never run out and never go out.
 */
using System.Text;
using gates.src;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace medievalexpansion.src.blockentity
{
    public class BEFireBrazier : BlockEntity, IHeatSource
    {
        /// <summary>
        /// Fuel cap, replaced by the block's maxFuelBurnTime attribute; feeding is allowed whenever
        /// fuel is below it and adds the item's whole duration.
        /// </summary>
        public float maxFuelBurnTime = 1000f;
        ILoadedSound ambientSound;
        /// <summary>
        /// Last burning state seen on the client, so the sound is toggled only when the synced
        /// state changes.
        /// </summary>
        bool clientSidePrevBurning;
        public double extinguishedTotalHours;
        /// <summary>
        /// True while lit or still warm after running out; it lets new fuel relight the brazier on
        /// the next burn tick and gives the residual heat of 8 in GetHeatStrength.
        /// </summary>
        bool canIgniteFuel;
        public float fuelBurnTime;
        public bool IsBurning { get; private set; }
        public bool CanIgnite { get => fuelBurnTime > 0; }
        public bool IsInfinite { get; private set; }
        /// <summary>
        /// Divisor on fuel spending: with the one-second tick fuel drops by about 0.1 per second,
        /// so 250 units last roughly 2500 seconds.
        /// </summary>
        float burnTimeSlowing = 10f;

        public virtual float SoundLevel { get => 0.66f; }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            if (Block.Attributes != null)
            {
                maxFuelBurnTime = Block.Attributes["maxFuelBurnTime"].AsFloat(1000);
            }

            IsInfinite = Block.Variant["mode"] == "creative";

            if (!IsInfinite && fuelBurnTime > maxFuelBurnTime)
            {
                fuelBurnTime = maxFuelBurnTime;
            }

            RegisterGameTickListener(OnBurnTick, 1000);
            RegisterGameTickListener(OnClientSyncTick, 5000);
        }

        private void OnClientSyncTick(float t1)
        {
            // Only the server pushes state to clients.
            if (Api is ICoreClientAPI) return;
            MarkDirty(true);
        }

        void OnBurnTick(float tick)
        {
            if (Api is ICoreClientAPI) return;

            if (IsBurning)
            {
                canIgniteFuel = true;
                fuelBurnTime -= tick / burnTimeSlowing;

                if (fuelBurnTime <= 0f)
                {
                    fuelBurnTime = 0f;
                    // Infinite braziers stay lit at zero fuel, which is also why OnTesselation
                    // draws logs for them regardless of fuel.
                    if (!IsInfinite) Extinguish();
                }

                return;
            }

            // Relights a still-warm brazier once fuel is added, or an infinite one at once; after
            // a hand extinguish or going cold canIgniteFuel is false, so only TryIgnite lights it
            // again.
            if (!IsBurning && (IsInfinite || (canIgniteFuel && fuelBurnTime > 0)))
            {
                Ignite();
                return;
            }

            if (!IsInfinite && !IsBurning && Block.Variant["burnstate"] == "extinct")
            {
                double hoursPassed = Api.World.Calendar.TotalHours - extinguishedTotalHours;

                // After more than two in-game hours extinct the embers are gone: no residual heat,
                // no auto relight, and the cold variant is shown.
                if (hoursPassed > 2)
                {
                    canIgniteFuel = false;
                    setBlockState("cold");
                }

                return;
            }

        }

        void Extinguish(bool autoIgnite = true)
        {
            IsBurning = false;
            extinguishedTotalHours = Api.World.Calendar.TotalHours;
            // Running out of fuel passes true so refuelling during the warm period relights it; a
            // player putting it out passes false to keep it dark.
            this.canIgniteFuel = autoIgnite;
            setBlockState("extinct");
        }

        internal void TryIgnite()
        {
            if (!IsBurning && fuelBurnTime > 0)
            {
                Ignite();
            }
        }

        void Ignite()
        {
            IsBurning = true;
            setBlockState("lit");

            MarkDirty();
        }

        internal bool OnPlayerInteract(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {

            if (!IsInfinite)
            {
                ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
                if (slot.Empty)
                {
                    if (IsBurning)
                    {
                        Extinguish(false);
                        return true;
                    }

                    return false;
                }

                CombustibleProperties props = slot.Itemstack.Collectible.CombustibleProps;

                // Only items, not blocks, burning at 700 or more for at least 24 are accepted;
                // fuel 990 with max 1000 plus a 48-duration item gives 1038.
                if (slot.Itemstack.Item != null && props != null && props.BurnTemperature >= 700 && props.BurnDuration >= 24 && fuelBurnTime < maxFuelBurnTime)
                {
                    fuelBurnTime += props.BurnDuration;

                    MarkDirty(true);
                    // Creative players feed without losing the item.
                    if (byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
                    {
                        slot.TakeOut(1);
                        slot.MarkDirty();
                    }

                    return true;
                }
            }

            return false;
        }


        public float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos)
        {
            float strength = 20;

            if (!IsBurning)
            {
                // Unlit but still warm gives 8, cold gives 0.
                strength = canIgniteFuel ? 8 : 0;
            }

            return strength;
        }

        public void setBlockState(string state)
        {
            // ExchangeBlock keeps this block entity; Block is reassigned so later Variant reads,
            // such as the burnstate check in OnBurnTick, see the new state. An unresolved variant
            // code changes nothing.
            var metalAssetLocation = Block.CodeWithVariant("burnstate", state);
            Block? metalBlock = Api.World.GetBlock(metalAssetLocation);

            if (metalBlock != null)
            {
                Api.World.BlockAccessor.ExchangeBlock(metalBlock.Id, Pos);
                Block = metalBlock;
            }
        }



        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);

            this.fuelBurnTime = tree.GetFloat("fuelBurnTime", 0);
            this.canIgniteFuel = tree.GetBool("canIgniteFuel", false);
            this.IsBurning = tree.GetBool("isBurning", false);
            this.extinguishedTotalHours = tree.GetDouble("extinguishedTotalHours", 0);

            if (Api?.Side == EnumAppSide.Client)
            {
                if (clientSidePrevBurning != IsBurning)
                {
                    ToggleAmbientSounds(IsBurning);
                    clientSidePrevBurning = IsBurning;
                    // Forces a redraw so the log mesh picks up the new burnstate.
                    MarkDirty(true);
                }
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            tree.SetFloat("fuelBurnTime", fuelBurnTime);
            tree.SetBool("isBurning", IsBurning);
            tree.SetBool("canIgniteFuel", canIgniteFuel);
            tree.SetDouble("extinguishedTotalHours", extinguishedTotalHours);
        }

        public void ToggleAmbientSounds(bool on)
        {
            if (Api.Side != EnumAppSide.Client)
            {
                return;
            }

            if (on)
            {
                if (ambientSound == null || !ambientSound.IsPlaying)
                {
                    ambientSound = (Api.World as IClientWorldAccessor).LoadSound(new SoundParams()
                    {
                        Location = new AssetLocation("game:sounds/environment/fireplace.ogg"),
                        ShouldLoop = true,
                        Position = Pos.ToVec3f().Add(0.5f, 0.25f, 0.5f),
                        DisposeOnFinish = false,
                        Volume = SoundLevel
                    });

                    // A random start offset keeps several braziers from playing the loop in
                    // unison.
                    ambientSound.PlaybackPosition = ambientSound.SoundLengthSeconds * (float)Api.World.Rand.NextDouble();

                    ambientSound.Start();
                }
            }
            else
            {
                ambientSound.Stop();
                ambientSound.Dispose();
                ambientSound = null;
            }
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            base.OnTesselation(mesher, tesselator);
            var capi = Api as ICoreClientAPI;
            if (IsInfinite || fuelBurnTime > 0)
            {
                // Fuel 200 on a lit brazier loads firebrazier-log2-lit.json, for example.
                var shape = capi.Assets.TryGet(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/metal/firebrazier-log" + (IsInfinite ? 3 : EmitLogLevel(fuelBurnTime)) + "-" + Block.Variant["burnstate"] + ".json").ToObject<Vintagestory.API.Common.Shape>();

                MeshData mesh = null;
                capi.Tesselator.TesselateShape(Block, shape, out mesh);

                mesher.AddMeshData(mesh);
            }
            // Returning false keeps the block's own mesh drawn beneath the added logs.
            return false;
        }

        /// <summary>
        /// Fuel up to 120 gives 1, up to 300 gives 2, anything above gives 3.
        /// </summary>
        private int EmitLogLevel(float time)
        {
            if (time <= 120)
            {
                return 1;
            }
            if (time <= 300)
            {
                return 2;
            }
            return 3;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            if (fuelBurnTime > 0)
            {
                // Fuel times burnTimeSlowing approximates the seconds left at one tick per second.
                sb.AppendLine(Lang.Get(Block.Code.Domain + ":firebrazier-burningtime", (int)(fuelBurnTime * burnTimeSlowing)));
            }
        }

        public override void OnBlockBroken(IPlayer byPlayer)
        {
            base.OnBlockBroken(byPlayer);

            // The sound exists only on clients that played it, so the null check avoids stopping
            // nothing.
            if (ambientSound != null)
            {
                this.ToggleAmbientSounds(false);
            }
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();

            if (ambientSound != null)
            {
                ToggleAmbientSounds(false);
            }
        }
    }
}
