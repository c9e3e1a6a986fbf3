/*
 * Draws the fixed base of a water wheel as a static mesh turned by the block's side variant.
 * Initialize maps facing index 0 to 180 degrees, 1 to 90, 3 to 270 and every other index to 0,
 * falling back to north for an unknown side.
 */
using System;
using gates.src;
using medievalexpansion.src.model;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace medievalexpansion.src.blockentity.mechanical
{
    public class BEWaterWheel : BlockEntity
    {
        public float rotateY { get; private set; }
        BlockFacing Facing;
        public BEWaterWheel()
        {
        }
            
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            Facing = BlockFacing.FromCode(Block.Variant["side"]);
            if (Facing == null)
            {
                Facing = BlockFacing.NORTH;
            }

            rotateY = 0f;
            switch (Facing.Index)
            {
                case 0: 
                    rotateY = 180f;
                  break;
                case 1:
                    rotateY = 90f;
                    break;
                case 3:
                    rotateY = 270f;
                    break;
                default:
                    break;
            }
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            base.OnTesselation(mesher, tesselator);

            var capi = Api as ICoreClientAPI;
            // The tesselated base is cached under a key that holds rotateY, so all wheels with the
            // same rotation share one mesh.
            var meshdata = ObjectCacheUtil.GetOrCreate<MeshData>(capi, "waterwheel-base-" +rotateY, delegate
            {
                Shape shape = capi.Assets.TryGet(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-base.json").ToObject<Shape>();       
                MeshData meshdata;
                capi.Tesselator.TesselateShape(Block, shape, out meshdata, new Vintagestory.API.MathTools.Vec3f(0f, rotateY, 0f));
                return meshdata;
            });
            mesher.AddMeshData(meshdata, 1);
            // Returning true keeps the default block mesh from being added.
            return true;
        }
    }
}
