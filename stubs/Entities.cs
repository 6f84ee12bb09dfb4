// Stand-in for the game's modding API: entities (Vintagestory.API.Common.Entities). Only what the
// parts, the example host and the tests call. No physics: an entity is where the host puts it.
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common.Entities
{
    public class EntityPos
    {
        public double X, Y, Z;
        public float Yaw, Pitch;
        public Vec3d XYZ => new Vec3d(X, Y, Z);
        public void SetPos(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public class Entity
    {
        public long EntityId;
        public AssetLocation Code;
        public ICoreAPI Api;
        public IWorldAccessor World => Api?.World;
        public EntityPos Pos = new EntityPos();
        public EntityPos SidedPos => Pos;
        public Vec3d LocalEyePos = new Vec3d(0, 1.7, 0);
        public IAnimationManager AnimManager;
        /// <summary>Width and height of the selection box, which stands centred on Pos.</summary>
        public float SelectionWidth = 0.6f, SelectionHeight = 1.85f;
        public bool Alive = true;

        public Entity() { AnimManager = new AnimationManager { entity = this }; }

        public virtual string Name => (this as EntityPlayer)?.Player?.PlayerName ?? $"{Code} #{EntityId}";

        /// <summary>How far along the segment it first enters the selection box, or null when it doesn't enter it.</summary>
        public double? Intersect(Vec3d from, Vec3d to)
        {
            double half = SelectionWidth / 2, tmin = 0, tmax = 1;
            double[] start = { from.X, from.Y, from.Z }, delta = { to.X - from.X, to.Y - from.Y, to.Z - from.Z };
            double[] lo = { Pos.X - half, Pos.Y, Pos.Z - half }, hi = { Pos.X + half, Pos.Y + SelectionHeight, Pos.Z + half };
            bool startsInside = true;
            for (int i = 0; i < 3; i++)
            {
                startsInside &= start[i] > lo[i] && start[i] < hi[i];
                if (Math.Abs(delta[i]) < 1e-12)
                {
                    if (start[i] < lo[i] || start[i] > hi[i]) return null;
                    continue;
                }
                double t1 = (lo[i] - start[i]) / delta[i], t2 = (hi[i] - start[i]) / delta[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            return startsInside || tmin > tmax ? null : tmin;
        }
    }
}
