// Stand-in for the game's entities (Vintagestory.API.Common.Entities and the entity classes of Vintagestory.API.Common).
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common.Entities
{
    public class EntityPos
    {
        public double X, Y, Z;
        public BlockPos AsBlockPos => new BlockPos((int)System.Math.Floor(X), (int)System.Math.Floor(Y), (int)System.Math.Floor(Z));
        public Vec3d XYZ => new Vec3d(X, Y, Z);
        public void SetPos(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public class Entity
    {
        public IWorldAccessor World;
        public EntityPos Pos = new EntityPos();
        public EntityPos ServerPos = new EntityPos();
    }
}

namespace Vintagestory.API.Common
{
    using Vintagestory.API.Common.Entities;

    /// <summary>
    /// The game's EntityControls also carries movement, jump and other flags; here only Sneak and
    /// Sprint exist.
    /// </summary>
    public class EntityControls
    {
        public bool Sneak;
        public bool Sprint;
    }

    public class EntityAgent : Entity
    {
        public EntityControls Controls = new EntityControls();
    }

    public class EntityPlayer : EntityAgent
    {
        public string PlayerUID;
    }

    public class EntityItem : Entity
    {
        public ItemSlot Slot = new ItemSlot();
        public ItemStack Itemstack { get => Slot.Itemstack; set => Slot.Itemstack = value; }
    }
}
