// Stand-in for the game's Vintagestory.API.MathTools: positions, facings, vectors and small math helpers.
using System;
using ProtoBuf;

namespace Vintagestory.API.MathTools
{
    [ProtoContract]
    public class BlockPos : IEquatable<BlockPos>
    {
        [ProtoMember(1)] public int X;
        [ProtoMember(2)] public int Y;
        [ProtoMember(3)] public int Z;

        public BlockPos() { }
        public BlockPos(int x, int y, int z) { X = x; Y = y; Z = z; }

        public BlockPos Copy() => new BlockPos(X, Y, Z);
        public BlockPos AddCopy(int dx, int dy, int dz) => new BlockPos(X + dx, Y + dy, Z + dz);
        public BlockPos AddCopy(BlockFacing facing) => AddCopy(facing.Normali.X, facing.Normali.Y, facing.Normali.Z);
        public BlockPos NorthCopy(int length = 1) => AddCopy(0, 0, -length);
        public BlockPos EastCopy(int length = 1) => AddCopy(length, 0, 0);
        public BlockPos SouthCopy(int length = 1) => AddCopy(0, 0, length);
        public BlockPos WestCopy(int length = 1) => AddCopy(-length, 0, 0);
        public BlockPos UpCopy(int length = 1) => AddCopy(0, length, 0);
        public BlockPos DownCopy(int length = 1) => AddCopy(0, -length, 0);
        public Vec3d ToVec3d() => new Vec3d(X, Y, Z);
        public Vec3f ToVec3f() => new Vec3f(X, Y, Z);

        public bool Equals(BlockPos other) => other != null && other.X == X && other.Y == Y && other.Z == Z;
        public override bool Equals(object obj) => Equals(obj as BlockPos);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => X + ", " + Y + ", " + Z;
    }

    public class Vec3i
    {
        public int X, Y, Z;
        public Vec3i(int x, int y, int z) { X = x; Y = y; Z = z; }
    }

    public class Vec3d
    {
        public double X, Y, Z;
        public Vec3d() { }
        public Vec3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vec3d Add(double x, double y, double z) { X += x; Y += y; Z += z; return this; }
        public Vec3d Set(double x, double y, double z) { X = x; Y = y; Z = z; return this; }
        public double DistanceTo(Vec3d other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
    }

    public class Vec3f
    {
        public float X, Y, Z;
        public Vec3f() { }
        public Vec3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vec3f Add(float x, float y, float z) { X += x; Y += y; Z += z; return this; }
    }

    public class BlockFacing
    {
        public static readonly BlockFacing NORTH = new BlockFacing("north", 0, new Vec3i(0, 0, -1));
        public static readonly BlockFacing EAST = new BlockFacing("east", 1, new Vec3i(1, 0, 0));
        public static readonly BlockFacing SOUTH = new BlockFacing("south", 2, new Vec3i(0, 0, 1));
        public static readonly BlockFacing WEST = new BlockFacing("west", 3, new Vec3i(-1, 0, 0));
        public static readonly BlockFacing UP = new BlockFacing("up", 4, new Vec3i(0, 1, 0));
        public static readonly BlockFacing DOWN = new BlockFacing("down", 5, new Vec3i(0, -1, 0));
        public static readonly BlockFacing[] HORIZONTALS = { NORTH, EAST, SOUTH, WEST };
        public static readonly BlockFacing[] ALLFACES = { NORTH, EAST, SOUTH, WEST, UP, DOWN };

        public string Code { get; }
        public int Index { get; }
        public Vec3i Normali { get; }
        public bool IsHorizontal => Index < 4;

        private BlockFacing(string code, int index, Vec3i normal) { Code = code; Index = index; Normali = normal; }

        public BlockFacing Opposite => ALLFACES[Index < 4 ? (Index + 2) % 4 : 9 - Index];
        public BlockFacing GetCW() => Index < 4 ? HORIZONTALS[(Index + 1) % 4] : this;
        public BlockFacing GetCCW() => Index < 4 ? HORIZONTALS[(Index + 3) % 4] : this;

        public static BlockFacing FromCode(string code) => Array.Find(ALLFACES, f => f.Code == code?.ToLowerInvariant());
        public static BlockFacing FromFirstLetter(string letter) => Array.Find(ALLFACES, f => letter?.Length > 0 && f.Code[0] == char.ToLowerInvariant(letter[0]));
        public override string ToString() => Code;
    }

    public class Cuboidi
    {
        public int X1, Y1, Z1, X2, Y2, Z2;
        public Cuboidi(int x1, int y1, int z1, int x2, int y2, int z2) { X1 = x1; Y1 = y1; Z1 = z1; X2 = x2; Y2 = y2; Z2 = z2; }
        public Cuboidi(BlockPos a, BlockPos b) : this(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z)) { }
        public bool Contains(BlockPos pos) => pos.X >= X1 && pos.X <= X2 && pos.Y >= Y1 && pos.Y <= Y2 && pos.Z >= Z1 && pos.Z <= Z2;
    }

    public class Cuboidf
    {
        public float X1, Y1, Z1, X2, Y2, Z2;
        public Cuboidf() { }
        public Cuboidf(float x1, float y1, float z1, float x2, float y2, float z2) { X1 = x1; Y1 = y1; Z1 = z1; X2 = x2; Y2 = y2; Z2 = z2; }
    }

    public enum EnumDistribution { UNIFORM }

    public class NatFloat
    {
        public float avg;
        public NatFloat() { }
        /// <summary>
        /// The variance and distribution are dropped, so only avg is kept. The game's NatFloat
        /// stores both and uses them to draw random values around avg.
        /// </summary>
        public NatFloat(float averagevalue, float variance, EnumDistribution distribution) { avg = averagevalue; }
        public static NatFloat createUniform(float averagevalue, float variance) => new NatFloat(averagevalue, variance, EnumDistribution.UNIFORM);
    }

    public enum EnumTransformFunction { IDENTICAL, LINEAR, QUADRATIC }

    public class EvolvingNatFloat
    {
        public EnumTransformFunction Transform;
        public float Factor;
        public EvolvingNatFloat() { }
        public EvolvingNatFloat(EnumTransformFunction transform, float factor) { Transform = transform; Factor = factor; }
    }

    public static class GameMath
    {
        public const float DEG2RAD = (float)Math.PI / 180f;
        public static int Clamp(int val, int min, int max) => val < min ? min : val > max ? max : val;
        public static float Clamp(float val, float min, float max) => val < min ? min : val > max ? max : val;
    }

    public static class ColorUtil
    {
        public static int ToRgba(int a, int r, int g, int b) => (a << 24) | (b << 16) | (g << 8) | r;
        public static byte[] ToBGRABytes(int color) => new[] { (byte)(color >> 16), (byte)(color >> 8), (byte)color, (byte)(color >> 24) };
    }
}
