/*
 * Turns a multi-variant block into a mechanical power source whose one connector faces away from
 * its "side" variant. Placement first rejects any spot with another block of the same first code
 * part inside a box around the target. It then tries to snap to an adjacent mechanical block by
 * placing the variant that faces it, and otherwise falls back to normal placement. At run time,
 * most per-wheel state is read from the BEBehaviorWaterWheel on the block entity: completeness,
 * power type, rotation angle and particle positions. Client particle ticks turn the wheel's
 * rotation since the previous tick into water particles, then store the current angle back on that
 * behaviour.
 */
using gates.src;
using gates.src.util;
using medievalexpansion.src.blockentity.mechanical;
using medievalexpansion.src.businesslogic;
using medievalexpansion.src.model;
using medievalexpansion.src.util;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace medievalexpansion.src.block.mechanical {
  public class WaterWheel : BlockMPBase {

    /// <summary>
    /// Set to the opposite of the "side" variant in OnLoaded. HasMechPowerConnectorAt accepts this
    /// face and no other.
    /// </summary>
    private BlockFacing orientation;
    private WorldInteraction[] interactions;
    /// <summary>
    /// Reused buffer that every particle tick clears and refills, so particles from earlier ticks
    /// are not spawned again.
    /// </summary>
    private List<AdvancedParticleProperties> particles = new List<AdvancedParticleProperties>();

    public override void OnLoaded(ICoreAPI api) {
      base.OnLoaded(api);
      // For example, a block with side "west" gets orientation east, so its connector points east.
      orientation = BlockFacing.FromCode(Variant["side"]).Opposite;

      if (api.Side.IsClient()) {
        ICoreClientAPI capi = api as ICoreClientAPI;
        // Cached under a fixed key, so the item scan runs once per client and all water wheel
        // blocks share the result.
        interactions = ObjectCacheUtil.GetOrCreate(capi, "WaterWheelBlockInteractions", () => {

          List<ItemStack> stacks = new List<ItemStack>();
          // Collects the handbook stacks of every item whose attributes set
          // canRepairConstructions, so the hint shows each item that repairs the wheel.
          api.World.Collectibles.FindAll((CollectibleObject x) => x.ItemClass == EnumItemClass.Item && x.Attributes != null && x.Attributes["canRepairConstructions"].AsBool()).ForEach((x) => stacks.AddRange(x.GetHandBookStacks(capi)));

          return new WorldInteraction[] {
            new WorldInteraction() {
              ActionLangCode = Code.Domain + ":blockhelp-repair",
              HotKeyCode = "sneak",
              MouseButton = EnumMouseButton.Right,
              Itemstacks = stacks.ToArray(),
              GetMatchingStacks = (WorldInteraction wi, BlockSelection bs, EntitySelection es) => {
                // Returning null hides the repair hint. The hint is shown only once the wheel's
                // behaviour reports IsComplete.
                BEBehaviorWaterWheel wheelBehavior = api.World.BlockAccessor.GetBlockEntity(bs.Position)?.GetBehavior<BEBehaviorWaterWheel>();
                if (wheelBehavior != null && wheelBehavior.IsComplete) {
                  return wi.Itemstacks;
                }
                return null;
              }
            }
          };
        });
      }
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer) {
      // Puts the repair hint ahead of the help entries the base block provides.
      return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face) {
      return face == orientation;
    }

    public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode) {
      // The area check runs before both placement paths, so snapping to a neighbour cannot skip
      // it.
      if (!CanPlaceBlock(world, byPlayer, blockSel, ref failureCode)) {
        return false;
      }
      // The first horizontal neighbour whose connector points back at this spot wins. Any other
      // matching neighbours are ignored.
      foreach (BlockFacing blockFacing in BlockFacing.HORIZONTALS) {
        BlockPos pos = blockSel.Position.AddCopy(blockFacing);
        IMechanicalPowerBlock mechanicalPowerBlock = world.BlockAccessor.GetBlock(pos) as IMechanicalPowerBlock;
        if (mechanicalPowerBlock != null && mechanicalPowerBlock.HasMechPowerConnectorAt(world, pos, blockFacing.Opposite)) {
          // Trace: the neighbour lies east, so the "-west" variant is placed. Its orientation is
          // east, which points at that neighbour.
          AssetLocation block = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + FirstCodePart() + "-" + blockFacing.Opposite.Code);
          if (world.GetBlock(block).DoPlaceBlock(world, byPlayer, blockSel, itemstack)) {
            // The neighbour is told about the link, and WasPlaced receives the facing so the new
            // block joins the neighbour's network.
            mechanicalPowerBlock.DidConnectAt(world, pos, blockFacing.Opposite);
            WasPlaced(world, blockSel.Position, blockFacing);
            return true;
          }
        }
      }
      // Used when no neighbour offers a connector. WasPlaced gets a null facing because nothing
      // was connected.
      if (base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode)) {
        WasPlaced(world, blockSel.Position, null);
        return true;
      }
      return false;
    }

    public override void WasPlaced(IWorldAccessor world, BlockPos ownPos, BlockFacing connectedOnFacing) {
      base.WasPlaced(world, ownPos, connectedOnFacing);
    }

    public override bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode) {
      // Corner offsets -5,-5,-3 and 5,5,3 are turned into world positions relative to the side
      // variant, which gives the box searched for other wheels.
      BlockPos firstBlock = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(-5, -5, -3, BlockFacing.FromCode(Variant["side"]), blockSel.Position);
      BlockPos secondBlock = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(5, 5, 3, BlockFacing.FromCode(Variant["side"]), blockSel.Position);

      bool waterwheelInArea = false;

      world.BlockAccessor.WalkBlocks(firstBlock, secondBlock, delegate (Block block, int x, int y, int z) {
        // This is a prefix match on the code path, so any variant of this block family inside the
        // box blocks placement.
        if (block.Code.Path.StartsWith(FirstCodePart(0))) {
          waterwheelInArea = true;
        }
      } );


      if (waterwheelInArea) return false;
      return base.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode);
    }

    public override void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face) {
      //nothing to do
    }

    public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos) {
      // Checks the gear on the connector side. The gear is broken only if its single facing points
      // back at the wheel.
      BlockPos neighbourPos = pos.AddCopy(orientation);
      BlockAngledGears blockAngledGears = world.BlockAccessor.GetBlock(neighbourPos) as BlockAngledGears;
      // Gears with more than one facing are left alone, because they still connect elsewhere.
      if (blockAngledGears != null && blockAngledGears.Facings.Contains(orientation.Opposite) && blockAngledGears.Facings.Length == 1) {
        world.BlockAccessor.BreakBlock(neighbourPos, null);
      }

      // Applies the same check at the opposite end of the wheel's axis.
      neighbourPos = pos.AddCopy(orientation.Opposite);
      blockAngledGears = world.BlockAccessor.GetBlock(neighbourPos) as BlockAngledGears;
      if (blockAngledGears != null && blockAngledGears.Facings.Contains(orientation) && blockAngledGears.Facings.Length == 1) {
        world.BlockAccessor.BreakBlock(neighbourPos, null);
      }

      base.OnNeighbourBlockChange(world, pos, neibpos);
    }


    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) {

      // When there is no BEBehaviorWaterWheel, the result is whatever the base block's interaction
      // returns.
      return world.BlockAccessor.GetBlockEntity(blockSel.Position).GetBehavior<BEBehaviorWaterWheel>()?.OnInteract(byPlayer, blockSel) ?? base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected) {
      // Particles are always requested, and the wind is never applied to them.
      isWindAffected = false;
      return true;
    }

    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking) {
      if (manager == null || pos == null) return;

      try {

        // Cleared first, so this tick spawns only the particles built below.
        particles.Clear();
        BEBehaviorWaterWheel wheelBehavior = this.api.World.BlockAccessor.GetBlockEntity(pos).GetBehavior<BEBehaviorWaterWheel>();
        // Particles appear only while the wheel has a power object, is spinning, and has a
        // PowerSetting above 5.
        if (wheelBehavior != null && wheelBehavior.power != null && wheelBehavior.hasSpin && wheelBehavior.power.PowerSetting > 5f) {

          float angleRadDiff = wheelBehavior.AngleRad - wheelBehavior.lastAngleRad;

          if (wheelBehavior.power.type == WaterwheelType.UNDERSHOT) {
            particles.Add(CreateUpSpinWater(wheelBehavior.power, angleRadDiff, wheelBehavior.undershotSplashParticlePos));
          }

          // A breastshot wheel reuses the undershot splash position for its upward spray and adds
          // a second, downward stream.
          if (wheelBehavior.power.type == WaterwheelType.BREASTSHOT) {
            particles.Add(CreateUpSpinWater(wheelBehavior.power, angleRadDiff, wheelBehavior.undershotSplashParticlePos));
            particles.Add(CreateBreastDownSpinWater(wheelBehavior.power, angleRadDiff, wheelBehavior.breastshotDownParticlePos));
          }

          // Overshot particles do not depend on the rotation difference. They only use the splash
          // and drop positions.
          if (wheelBehavior.power.type == WaterwheelType.OVERSHOT) {
            particles.Add(CreateSplashWater(wheelBehavior.overshotSplashpParticlePos));
            particles.Add(CreateOverShotSpinWater(wheelBehavior.overshotDropParticlePos));
          }


          for (int i = 0; i < particles.Count; i++) {
            AdvancedParticleProperties particle = particles[i];
            particle.WindAffectednesAtPos = windAffectednessAtPos;
            manager.Spawn(particle);
          }

          wheelBehavior.lastAngleRad = wheelBehavior.AngleRad;
        }
      } catch (System.NullReferenceException ex) {
        api.World.Logger.Debug("Seems there was a null reference for particles: ");
        api.World.Logger.Debug(ex.Message);
        api.World.Logger.Debug("--- Stackstrace --- ");
        api.World.Logger.Debug(ex.StackTrace);
        api.World.Logger.Debug("--- Stackstrace end --- ");
      }
    }

    /// <summary>
    /// Builds the water falling from an overshot wheel, at its drop position.
    /// </summary>
    private AdvancedParticleProperties CreateOverShotSpinWater(BlockPos overshotDropParticlePos) {
      AdvancedParticleProperties partWater = CreateWaterParticle();

      partWater.PosOffset = new NatFloat[] {
        NatFloat.createUniform(0.0f, 0.15f),
        NatFloat.createUniform(-0.0f, 0.2f),
        NatFloat.createUniform(0.0f, 0.5f)
      };

      // createUniform takes an average and a variance. A variance of 0 makes the value fixed, so
      // Quantity is always 0.6 here.
      partWater.Quantity = NatFloat.createUniform(0.6f, 0.0f);

      partWater.Velocity = new NatFloat[]
      {
        NatFloat.createUniform(0.2f, 0.1f),
        NatFloat.createUniform(0.2f, 0.0f),
        NatFloat.createUniform(0.2f, 0.1f)
      };

      partWater.LifeLength = NatFloat.createUniform(0.33f, 0.0f);

      // basePos is absolute: the block position from the behaviour plus the block's TopMiddlePos.
      partWater.basePos.X = overshotDropParticlePos.X + TopMiddlePos.X;
      partWater.basePos.Y = overshotDropParticlePos.Y + TopMiddlePos.Y;
      partWater.basePos.Z = overshotDropParticlePos.Z + TopMiddlePos.Z;


      return partWater;
    }

    /// <summary>
    /// Builds the upward splash where overshot water lands. Unlike the other streams it collides
    /// with terrain and floats on liquid.
    /// </summary>
    private AdvancedParticleProperties CreateSplashWater(BlockPos overshotSplashpParticlePos) {
      AdvancedParticleProperties partWater = CreateWaterParticle();

      partWater.PosOffset = new NatFloat[] {
        NatFloat.createUniform(0.0f, 0.15f),
        NatFloat.createUniform(-0.0f, 0.2f),
        NatFloat.createUniform(0.0f, 0.5f)
      };

      partWater.Quantity = NatFloat.createUniform(0.6f, 0.0f);

      partWater.Velocity = new NatFloat[]
      {
        NatFloat.createUniform(0.0f, 0.5f),
        NatFloat.createUniform(1f, 0.0f),
        NatFloat.createUniform(0.0f, 0.5f)
      };

      partWater.LifeLength = NatFloat.createUniform(0.33f, 0.0f);

      partWater.TerrainCollision = true;

      partWater.SwimOnLiquid = true;

      partWater.basePos.X = overshotSplashpParticlePos.X + TopMiddlePos.X;
      partWater.basePos.Y = overshotSplashpParticlePos.Y + TopMiddlePos.Y;
      partWater.basePos.Z = overshotSplashpParticlePos.Z + TopMiddlePos.Z;


      return partWater;
    }

    /// <summary>
    /// Builds the upward spray of an undershot wheel. Its vertical speed comes from the rotation
    /// difference, with a variance of 1.
    /// </summary>
    private AdvancedParticleProperties CreateUpSpinWater(WaterwheelPower power, float rotationSpeed, BlockPos undershotSplashParticlePos) {
      AdvancedParticleProperties partWater = CreateWaterParticle();

      partWater.PosOffset = new NatFloat[] {
        NatFloat.createUniform(0.0f, 0.15f),
        NatFloat.createUniform(-0.0f, 0.2f),
        NatFloat.createUniform(0.0f, 0.5f)
      };

      partWater.Quantity = NatFloat.createUniform(0.4f, 0.0f);

      partWater.Velocity = new NatFloat[]
      {
        NatFloat.createUniform(0.0f, 0.2f),
        NatFloat.createUniform( ParticleUpVelocityWithMax(rotationSpeed, 2), 1),
        NatFloat.createUniform(0.0f, 0.2f)
      };

      partWater.LifeLength = NatFloat.createUniform(1, 0.0f);

      partWater.basePos.X = undershotSplashParticlePos.X + TopMiddlePos.X;
      partWater.basePos.Y = undershotSplashParticlePos.Y + TopMiddlePos.Y;
      partWater.basePos.Z = undershotSplashParticlePos.Z + TopMiddlePos.Z;


      return partWater;
    }

    /// <summary>
    /// Builds the slower downward stream of a breastshot wheel, at its own down position.
    /// </summary>
    private AdvancedParticleProperties CreateBreastDownSpinWater(WaterwheelPower power, float rotationSpeed, BlockPos breastshotDownParticlePos) {
      AdvancedParticleProperties partWater = CreateWaterParticle();

      partWater.PosOffset = new NatFloat[] {
        NatFloat.createUniform(0.0f, 0.15f),
        NatFloat.createUniform(-0.0f, 0.2f),
        NatFloat.createUniform(0.0f, 0.5f)
      };

      partWater.Quantity = NatFloat.createUniform(0.2f, 0.0f);

      partWater.Velocity = new NatFloat[]
      {
        NatFloat.createUniform(0.3f, 0.1f),
        NatFloat.createUniform(0.2f, 0.0f),
        NatFloat.createUniform(0.3f, 0.1f)
      };

      partWater.LifeLength = NatFloat.createUniform(0.4f, 0.0f);

      partWater.basePos.X = breastshotDownParticlePos.X + TopMiddlePos.X;
      partWater.basePos.Y = breastshotDownParticlePos.Y + TopMiddlePos.Y;
      partWater.basePos.Z = breastshotDownParticlePos.Z + TopMiddlePos.Z;


      return partWater;
    }

    /// <summary>
    /// Shared template for all water particles. Callers replace the Velocity, Quantity and
    /// LifeLength set here, and add PosOffset and basePos.
    /// </summary>
    private AdvancedParticleProperties CreateWaterParticle() {
      AdvancedParticleProperties partWater = new AdvancedParticleProperties();

      partWater.ParticleModel = EnumParticleModel.Quad;

      // A negative quadratic opacity evolution lowers opacity over the particle's life.
      partWater.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);

      partWater.GravityEffect = NatFloat.createUniform(0.5f, 0.0f);

      partWater.Velocity = new NatFloat[]
      {
        NatFloat.createUniform(0f, 0.1f),
        NatFloat.createUniform(0f, 0.0f),
        NatFloat.createUniform(0f, 0.1f)
      };

      partWater.Quantity = NatFloat.createUniform(0.2f, 0.0f);

      partWater.LifeLength = NatFloat.createUniform(0.33f, 0.0f);

      partWater.Size = NatFloat.createUniform(0.4f, 0.05f);
      partWater.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0.7f);

      partWater.HsvaColor = new NatFloat[] {
        NatFloat.createUniform(110, 0.1f),
        NatFloat.createUniform(80, 40),
        NatFloat.createUniform(210, 30),
        NatFloat.createUniform(150, 25),
      };
      partWater.TerrainCollision = false;
      return partWater;
    }

    /// <summary>
    /// Scales the angle difference by 20 and caps the result. With a cap of 2, a difference of 0.05
    /// gives 1.0, and 0.2 gives 4, which is clamped to 2.
    /// </summary>
    private float ParticleUpVelocityWithMax(float rotationSpeed, float maxVelocity) {
      float upVelocity = 20.0f * rotationSpeed;
      if (upVelocity > maxVelocity) return maxVelocity;
      return upVelocity;
    }


    public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos) {
      BEBehaviorWaterWheel beb = api.World.BlockAccessor.GetBlockEntity(pos)?.GetBehavior<BEBehaviorWaterWheel>();
      // A complete wheel shows the "waterwheel-complete" name. Otherwise the base name is used.
      if (beb != null && beb.IsComplete) {
        return Lang.Get(Code.Domain + ":waterwheel-complete");
      }
      return base.GetPlacedBlockName(world, pos);
    }

    public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer) {
      return base.GetPlacedBlockInfo(world, pos, forPlayer);
    }

    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1) {
      BEBehaviorWaterWheel beb = api.World.BlockAccessor.GetBlockEntity(pos)?.GetBehavior<BEBehaviorWaterWheel>();
      if (beb != null) {
        // DropSpin runs before the base break, while the block entity and its behaviour can still
        // be read.
        beb.DropSpin(world, pos, byPlayer);
      }
      base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
    }
  }

}
