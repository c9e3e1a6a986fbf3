/*
 * Block entity for a penstock whose "model" variant selects its behavior: "normal" starts open,
 * while "door" needs an oak hatch fitted before interaction toggles it open or closed. Open,
 * watered and hatch state are saved to tree attributes. On the client, loading that state rebuilds
 * the mesh from the model shape plus optional hatch and water shapes, rotated by the "side"
 * variant. Drops include the hatch when one is fitted.
 */
using System;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using gates.src;

namespace medievalexpansion.src.blockentity.mechanical
{
    public class BEWaterWheelPenstock : BlockEntity
    {
        MeshData currentMesh;
        ItemStack stack;
        /// <summary>
        /// Defaults to NORTH, and Initialize falls back to NORTH again when the "side" variant
        /// isn't a facing code.
        /// </summary>
        public BlockFacing Facing { get; protected set; } = BlockFacing.NORTH;

        public bool hasHatch = false;
        /// <summary>
        /// When fitting a hatch, only the item code's path is compared with this name. When
        /// dropping it, the name is resolved under the mod's asset domain.
        /// </summary>
        private readonly string hatchName = "penstockhatch-oak";

        public BEWaterWheelPenstock()
        {

        }

        public string BlockModelType
        {
            get
            {
                return Block.Variant["model"];
            }
        }

        public bool IsOpen
        {
            get; set;
        }

        public bool IsDoorModel
        {
            get
            {
                return BlockModelType.Equals("door");
            }
        }

        public bool Watered
        {
            get; set;
        }

        /// <summary>
        /// For "normal" models, IsOpen is forced true on every initialize, overriding any loaded
        /// value. Facing must be set before base.Initialize.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            if (Block.Variant["model"].Equals("normal"))
            {
                this.IsOpen = true;
            }

            Facing = BlockFacing.FromCode(Block.Variant["side"]);
            if (Facing == null)
            {
                Facing = BlockFacing.NORTH;
            }

            base.Initialize(api);

            if (api.Side == EnumAppSide.Client && currentMesh == null)
            {
                // A one-unit water portion whose liquid props supply the texture and climate color
                // map for the water overlay in GenMesh. It is set here, before the first GenMesh
                // call. FromTreeAttributes only rebuilds the mesh once Api is set, which happens
                // in base.Initialize.
                stack = new ItemStack(api.World.GetItem(new AssetLocation("game:waterportion")), 1);
                currentMesh = this.GenMesh((ICoreClientAPI)api);
                MarkDirty(true);
            }
        }
        
        public bool IsComplete
        {
            get
            {
                if (this.hasHatch)
                {
                    return true;
                }
                return false;
            }
        }



        /// <summary>
        /// Only door models react. Once a hatch is fitted, each interaction flips IsOpen and
        /// resends the entity so the mesh is redrawn; without a hatch it tries to fit one from the
        /// active hotbar slot. It returns true for every model, so the interaction always counts as
        /// handled.
        /// </summary>
        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            
            if (this.IsDoorModel)
            {
                if (this.IsComplete)
                {
                    this.IsOpen = !this.IsOpen;
                    MarkDirty(true);
                }
                else
                {
                    ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
                    if (!slot.Empty)
                    {
                        this.TryAddHatch(slot);
                    }
                }
            }
            return true;
        }

        private void TryAddHatch(ItemSlot slot)
        {
            // The caller has already checked that the slot is not empty, so Itemstack is non-null
            // here. One item is taken and both the slot and the entity are marked dirty, so the
            // inventory and the mesh update.
            if (!this.hasHatch && slot.Itemstack.Collectible.Code.Path == hatchName)
            {
                slot.TakeOut(1);
                slot.MarkDirty();
                this.hasHatch = true;
                this.MarkDirty(true);
            }
        }

        public ItemStack[] getDrops(IWorldAccessor world, ItemStack penstock)
        {
            // The penstock stack is always first; the array holds 2 entries with a hatch and 1
            // without.
            ItemStack[] allDrops = new ItemStack[this.hasHatch? 2 : 1];

            allDrops[0] = penstock;

            if (this.hasHatch)
            {
                allDrops[1] = new ItemStack(world.GetItem(new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + this.hatchName)), 1);
            }

            return allDrops;
        }

       

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            // Returning true after adding the cached mesh stops the engine from also drawing the
            // default block mesh.
            mesher.AddMeshData(this.currentMesh);
            return true;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            IsOpen = tree.GetBool("isopen");
            Watered = tree.GetBool("watered");
            this.hasHatch = tree.GetBool("hasHatch");

            // On the client, regenerate the mesh if any data changed
            if (Api != null && Api.Side == EnumAppSide.Client)
            {
                currentMesh = GenMesh((ICoreClientAPI)Api);
                if (currentMesh.CustomInts != null)
                {
                    // GenMesh has already filled every value with 0x4000000 (bit 26). OR-ing in
                    // bits 26 and 27 turns each into 0xC000000, so meshes rebuilt on load carry
                    // both flags, while the Initialize path keeps only bit 26.
                    for (int i = 0; i < currentMesh.CustomInts.Count; i++)
                    {
                        currentMesh.CustomInts.Values[i] |= 1 << 26; // Enables water wavey
                        currentMesh.CustomInts.Values[i] |= 1 << 27; // Weak foam
                    }
                }
                MarkDirty(true);
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // The keys must match the ones read in FromTreeAttributes: "isopen", "watered" and
            // "hasHatch".
            tree.SetBool("isopen", IsOpen);
            tree.SetBool("watered", Watered);
            tree.SetBool("hasHatch", this.hasHatch);

            // We don't need to sync mesh, it's being regenerated on client side anyway
        }

        private float EmitRotationOfShape()
        {
            BlockFacing dir = BlockFacing.FromCode(Block.Variant["side"]);
            // BlockFacing indices 0–3 are north, east, south and west, giving Y rotations of 0,
            // -90, -180 and 90 degrees. Any other index also returns 90.
            switch (dir.Index)
            {
                case 0:
                    return 0.0f;
                case 1:
                    return -90.0f;
                case 2:
                    return -180.0f;
                case 3:
                    return 90.0f;
            }
            return 90;
        }

        private MeshData GenMesh(ICoreClientAPI api)
        {
            // The base shape path is chosen by the model variant; for example, "door" loads
            // waterwheel-penstock-door.json.
            Shape blockShape = Api.Assets.TryGet(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-penstock-" + Block.Variant["model"] + ".json").ToObject<Shape>();
            MeshData mesh;
            api.Tesselator.TesselateShape(Block, blockShape, out mesh, null);

            if (this.IsDoorModel && this.hasHatch)
            {
                Shape hatchShape = Api.Assets.TryGet(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-penstock-hatch.json").ToObject<Shape>();
                MeshData hatchMesh;
                api.Tesselator.TesselateShape(Block, hatchShape, out hatchMesh, null);
                if (this.IsOpen)
                {
                    // An open hatch is raised 0.5625 of a block (9/16); a closed hatch stays where
                    // the shape puts it.
                    hatchMesh.Translate(new Vec3f(0, 0.5625f, 0));
                } else
                {
                    hatchMesh.Translate(new Vec3f(0, 0f, 0));
                }
                mesh.AddMeshData(hatchMesh);
            }

            if (this.Watered)
            {
                Shape waterShape = Api.Assets.TryGet(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/penstockwater.json").ToObject<Shape>();
                WaterTightContainableProps containableProps = BlockLiquidContainerBase.GetContainableProps(this.stack);
                ITexPositionSource source = new ContainerTextureSource(api, this.stack, containableProps.Texture);
                MeshData watermesh;
                api.Tesselator.TesselateShape("barrel", waterShape, out watermesh, source, new Vec3f(0, 0, 0), 0, 0, 0);

                
                int color = api.World.ApplyColorMapOnRgba(containableProps.ClimateColorMap, null, -1, 196, 128, false);
               
                byte[] colorBytes = ColorUtil.ToBGRABytes(color);
                // The tint is in BGRA byte order, and each vertex colour byte is scaled by the
                // tint byte in the same position using integer arithmetic. For example, a byte of
                // 200 with a tint byte of 128 becomes 200*128/255 = 100.
                for (int j = 0; j < watermesh.Rgba.Length; j++)
                {
                    watermesh.Rgba[j] = (byte)(watermesh.Rgba[j] * colorBytes[j % 4] / 255);
                }

                mesh.AddMeshData(watermesh);
            }

           

            // The rotation runs after the hatch and water parts are merged, so all parts turn
            // together around the block centre.
            mesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0.0f, this.EmitRotationOfShape() * GameMath.DEG2RAD, 0.0f);
            
            // One custom int per vertex flag entry and two custom floats per entry are allocated,
            // with Count set to match.
            mesh.CustomInts = new CustomMeshDataPartInt(mesh.FlagsCount);
            mesh.CustomInts.Values.Fill(0x4000000); // light foam only
            mesh.CustomInts.Count = mesh.FlagsCount;
            mesh.CustomFloats = new CustomMeshDataPartFloat(mesh.FlagsCount * 2);
            mesh.CustomFloats.Count = mesh.FlagsCount * 2;
            return mesh;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            if (this.IsDoorModel)
            {
                // The hint is shown only for door models that have no hatch, and the language key
                // is taken from the block's own code domain.
                if (!this.hasHatch)
                {
                    sb.AppendLine(Lang.Get(Block.Code.Domain + ":penstock-requires-hatch"));
                }
            }
        }  
    }
}
