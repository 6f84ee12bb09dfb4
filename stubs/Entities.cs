// Stand-in for the game's modding API: entities (Vintagestory.API.Common.Entities). Only what the
// parts, the example host and the tests call. No physics: an entity is where the host puts it.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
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

    public class EntityDespawnData { }

    public class EntityClientProperties
    {
        public Dictionary<string, CompositeTexture> Textures = new Dictionary<string, CompositeTexture>();
    }

    /// <summary>An entity type as its asset file gives it.</summary>
    public class EntityProperties
    {
        public AssetLocation Code;
        public string Class;
        public JsonObject Attributes = new JsonObject(null);
        public JsonObject[] Behaviors = new JsonObject[0];
        public EntityClientProperties Client = new EntityClientProperties();
    }

    public abstract class EntityBehavior
    {
        protected Entity entity;
        public EntityBehavior(Entity entity) { this.entity = entity; }
        public virtual void Initialize(EntityProperties properties, JsonObject attributes) { }
        public virtual void OnTesselation(ref Shape entityShape, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements) { }
        public abstract string PropertyName();
    }

    /// <summary>Watched attributes: a change marked dirty on the server reaches each client's copy and its listeners.</summary>
    public class SyncedTreeAttribute : TreeAttribute
    {
        readonly Dictionary<string, List<Action>> listeners = new Dictionary<string, List<Action>>();
        internal Action<string> OnDirty;

        public void RegisterModifiedListener(string path, Action listener)
        {
            if (!listeners.TryGetValue(path, out var list)) listeners[path] = list = new List<Action>();
            list.Add(listener);
        }

        public void MarkPathDirty(string path) => OnDirty?.Invoke(path);

        internal void Receive(string path, object value)
        {
            values[path] = value;
            foreach (Action listener in listeners.TryGetValue(path, out var list) ? list.ToList() : new List<Action>()) listener();
        }

        internal object Get(string path) => values.TryGetValue(path, out var value) ? value : null;
        internal IEnumerable<string> Keys => values.Keys;
    }

    public class Entity
    {
        public long EntityId;
        public AssetLocation Code;
        public ICoreAPI Api;
        public IWorldAccessor World => Api?.World;
        public EntityProperties Properties;
        /// <summary>
        /// There is only Pos here, which the host sets directly; the game's Entity also keeps a
        /// separate ServerPos.
        /// </summary>
        public EntityPos Pos = new EntityPos();
        public Vec3d LocalEyePos = new Vec3d(0, 1.7, 0);
        public IAnimationManager AnimManager;
        public SyncedTreeAttribute WatchedAttributes = new SyncedTreeAttribute();
        internal readonly List<EntityBehavior> behaviors = new List<EntityBehavior>();
        /// <summary>Width and height of the selection box, which stands centred on Pos.</summary>
        public float SelectionWidth = 0.6f, SelectionHeight = 1.85f;
        public bool Alive = true;

        public Entity() { AnimManager = new AnimationManager { entity = this }; }

        public virtual string Name => (this as EntityPlayer)?.Player?.PlayerName ?? $"{Code} #{EntityId}";

        /// <summary>Takes its type and makes the behaviours that the type lists.</summary>
        public virtual void Initialize(EntityProperties properties, ICoreAPI api)
        {
            Properties = properties;
            Code = properties.Code;
            Api = api;
            foreach (JsonObject behavior in properties.Behaviors)
            {
                var made = (EntityBehavior)Activator.CreateInstance(((GameSide)api).EntityBehaviorClass(behavior["code"].AsString()), this);
                behaviors.Add(made);
                made.Initialize(properties, behavior);
            }
        }

        public T GetBehavior<T>() where T : EntityBehavior => behaviors.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Empty in this stub, so behaviours never hear of the interaction; the game's Entity
        /// passes it on to each of its behaviours.
        /// </summary>
        public virtual void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode) { }

        /// <summary>On a client, the entity is tesselated again: each behaviour may change its shape and textures.</summary>
        public void MarkShapeModified()
        {
            if (Api is not GameSide { Side: EnumAppSide.Client } side) return;
            // Behaviours get an empty Shape here, not the entity type's loaded shape as in the
            // game, and the tesselation runs at once, inside this call.
            Shape shape = new Shape();
            bool cloned = false;
            string[] deleted = null;
            foreach (EntityBehavior behavior in behaviors) behavior.OnTesselation(ref shape, Code.ToString(), ref cloned, ref deleted);
            if (Properties.Client.Textures.Count > 0) side.Print($"{Name} tesselated: " + string.Join(", ", Properties.Client.Textures.Select(t => $"{t.Key} = {side.Atlas.NameOf(t.Value)}")));
        }

        /// <summary>
        /// Dying despawns at once here; in the game a dead creature stays in the world, no longer
        /// alive, until it is removed later.
        /// </summary>
        public virtual void Die() => (Api as GameSide)?.Game.Despawn(this);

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
