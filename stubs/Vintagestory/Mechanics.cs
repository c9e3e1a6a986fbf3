// Stand-in for the game's mechanical power (Vintagestory.GameContent.Mechanics): one plain network per rotor.
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent.Mechanics
{
    public interface IMechanicalPowerBlock
    {
        bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face);
        void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face);
    }

    public abstract class BlockMPBase : Block, IMechanicalPowerBlock
    {
        public abstract bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face);
        public virtual void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face) { }
        public virtual void WasPlaced(IWorldAccessor world, BlockPos ownPos, BlockFacing connectedOnFacing) { }
    }

    /// <summary>A wooden axle: connects along its rotation variant (ns or we).</summary>
    public class BlockAxle : BlockMPBase
    {
        public override bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face)
            => face.IsHorizontal && (Variant["rotation"] ?? "").Contains(face.Code[0]);
    }

    public class BlockAngledGears : BlockMPBase
    {
        public BlockFacing[] Facings => (Variant["orientation"] ?? "").Select(c => BlockFacing.FromFirstLetter(c.ToString())).ToArray();
        public override bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face) => Facings.Contains(face);
    }

    public class MechanicalNetwork
    {
        public float Speed;
        public float AngleRad;
    }

    public abstract class BEBehaviorMPBase : BlockEntityBehavior
    {
        protected MechanicalNetwork network;
        public CompositeShape Shape;

        protected BEBehaviorMPBase(BlockEntity blockentity) : base(blockentity) { }

        public BlockPos Position => Blockentity.Pos;
        public BlockPos GetPosition() => Position;
        public virtual float AngleRad => network?.AngleRad ?? 0;

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            // Every behavior gets a fresh network of its own, so connected axles and gears never
            // share speed or angle here. In the game, connected power blocks join one shared
            // network.
            network = new MechanicalNetwork();
            updateShape(api.World);
        }

        protected virtual void updateShape(IWorldAccessor worldForResolve) { }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            updateShape(worldAccessForResolve);
        }
    }

    /// <summary>A power source: each tick its network's speed moves toward TargetSpeed by AccelerationFactor, and its angle turns by the speed.</summary>
    public abstract class BEBehaviorMPRotor : BEBehaviorMPBase
    {
        protected BEBehaviorMPRotor(BlockEntity blockentity) : base(blockentity) { }

        protected virtual AssetLocation Sound => null;
        protected virtual float Resistance => 0;
        protected virtual double AccelerationFactor => 1;
        protected virtual float TargetSpeed => 0;
        protected virtual float TorqueFactor => 0;

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            Blockentity.RegisterGameTickListener(OnRotorTick, 50);
        }

        private void OnRotorTick(float dt)
        {
            // Resistance, TorqueFactor and Sound are never read in this stub. The game's rotor
            // uses them for torque and sound.
            network.Speed += (float)((TargetSpeed - network.Speed) * AccelerationFactor);
            network.AngleRad = (network.AngleRad + network.Speed) % (2 * (float)Math.PI);
        }
    }
}
