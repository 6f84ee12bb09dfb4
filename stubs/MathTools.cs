// Stand-in for the game's modding API: vectors and positions (Vintagestory.API.MathTools). Only what
// the parts, the example host and the tests call.
using System;

namespace Vintagestory.API.MathTools
{
    public class Vec3d
    {
        public double X, Y, Z;

        public Vec3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public Vec3d Add(double x, double y, double z) { X += x; Y += y; Z += z; return this; }
        public double DistanceTo(Vec3d other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));

        /// <summary>The point offset ahead along the view: yaw turns about the Y axis from +Z towards +X, pitch lifts the view.</summary>
        public Vec3d AheadCopy(double offset, double pitch, double yaw) =>
            new Vec3d(X + Math.Sin(yaw) * Math.Cos(pitch) * offset, Y + Math.Sin(pitch) * offset, Z + Math.Cos(yaw) * Math.Cos(pitch) * offset);

        public override string ToString() => $"{X:0.##},{Y:0.##},{Z:0.##}";
    }

    public static class GameMath
    {
        public const float PIHALF = (float)Math.PI / 2;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    public class BlockPos : IEquatable<BlockPos>
    {
        public int X, Y, Z;

        public BlockPos(int x, int y, int z) { X = x; Y = y; Z = z; }

        public BlockPos AddCopy(int dx, int dy, int dz) => new BlockPos(X + dx, Y + dy, Z + dz);
        public BlockPos UpCopy(int length = 1) => AddCopy(0, length, 0);
        public BlockPos DownCopy(int length = 1) => AddCopy(0, -length, 0);
        public BlockPos EastCopy(int length = 1) => AddCopy(length, 0, 0);
        public BlockPos WestCopy(int length = 1) => AddCopy(-length, 0, 0);
        public BlockPos SouthCopy(int length = 1) => AddCopy(0, 0, length);
        public BlockPos NorthCopy(int length = 1) => AddCopy(0, 0, -length);
        public BlockPos Copy() => AddCopy(0, 0, 0);
        public Vec3d ToVec3d() => new Vec3d(X, Y, Z);

        public bool Equals(BlockPos other) => other != null && other.X == X && other.Y == Y && other.Z == Z;
        public override bool Equals(object obj) => Equals(obj as BlockPos);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public class BlockFacing
    {
        public static readonly BlockFacing NORTH = new BlockFacing(0, "north"), EAST = new BlockFacing(1, "east"), SOUTH = new BlockFacing(2, "south"),
            WEST = new BlockFacing(3, "west"), UP = new BlockFacing(4, "up"), DOWN = new BlockFacing(5, "down");
        public static readonly BlockFacing[] ALLFACES = { NORTH, EAST, SOUTH, WEST, UP, DOWN };

        public readonly int Index;
        public readonly string Code;
        BlockFacing(int index, string code) { Index = index; Code = code; }

        public static BlockFacing FromCode(string code) => Array.Find(ALLFACES, f => f.Code == code?.ToLowerInvariant());
        public override string ToString() => Code;
    }
}
