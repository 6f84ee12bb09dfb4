using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace shipwright
{
    /// <summary>
    /// A boat under construction. Its "stages" attribute lists the material of each stage, taken
    /// from the player's held stack; the stage reached is kept in the watched attributes. After the
    /// last stage it becomes the boat that its "boatEntity" attribute names.
    /// </summary>
    public class EntityShipwrightConstruction : EntityBoatConstruction
    {
        public const string StageKey = "stage";

        public class Stage
        {
            public string Code;
            public int Quantity = 1;
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot slot, Vec3d hitPosition, EnumInteractMode mode)
        {
            if (Api.Side != EnumAppSide.Server || mode != EnumInteractMode.Interact) return;

            Stage[] stages = Properties.Attributes["stages"].AsArray<Stage>(new Stage[0]);
            int stage = WatchedAttributes.GetInt(StageKey, 0);
            if (stage >= stages.Length) return;

            Stage needed = stages[stage];
            if (slot.Empty || slot.Itemstack.Collectible.Code.ToString() != needed.Code || slot.StackSize < needed.Quantity) return;

            slot.TakeOut(needed.Quantity);
            slot.MarkDirty();
            WatchedAttributes.SetInt(StageKey, ++stage);
            WatchedAttributes.MarkPathDirty(StageKey);
            if (stage < stages.Length) return;

            Entity boat = World.ClassRegistry.CreateEntity(World.GetEntityType(new AssetLocation(Properties.Attributes["boatEntity"].AsString())));
            boat.Pos.SetPos(Pos.X, Pos.Y, Pos.Z);
            boat.Pos.Yaw = Pos.Yaw;
            World.SpawnEntity(boat);
            Die();
        }
    }
}
