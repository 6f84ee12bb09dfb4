// Stand-in for the game's built-in content types (Vintagestory.GameContent) that the parts derive
// from or call: plain and empty where the parts only build on them; the attachable behaviour holds
// items in named slots and hands each event to the attached item's collectible behaviours.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.GameContent
{
    public delegate object GetMountableDelegate(IWorldAccessor world, TreeAttribute tree);

    public class ItemRoller : Item { }
    public class EntityBoatConstruction : Entity { }
    public class EntityBoat : Entity { }

    public class EntityRideableSeat
    {
        public static object GetMountable(IWorldAccessor world, TreeAttribute tree) => null;
    }

    public interface IAttachedListener
    {
        void OnAttached(ItemSlot itemslot, int slotIndex, Entity toEntity, EntityAgent byEntity);
        void OnDetached(ItemSlot itemslot, int slotIndex, Entity fromEntity, EntityAgent byEntity);
    }

    public interface IAttachedInteractions
    {
        bool OnTryAttach(ItemSlot itemslot, int slotIndex, Entity toEntity);
        bool OnTryDetach(ItemSlot itemslot, int slotIndex, Entity fromEntity);
        void OnInteract(ItemSlot bagSlot, int slotIndex, Entity onEntity, EntityAgent byEntity, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled, Action onRequireSave);
    }

    /// <summary>Named slots ("slots" in the entity type) that items attach to.</summary>
    public class EntityBehaviorAttachable : EntityBehavior
    {
        public string[] SlotNames = new string[0];
        public ItemSlot[] Slots = new ItemSlot[0];

        public EntityBehaviorAttachable(Entity entity) : base(entity) { }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            SlotNames = attributes["slots"].AsArray<string>(new string[0]);
            Slots = SlotNames.Select(_ => new ItemSlot()).ToArray();
        }

        public override string PropertyName() => "attachable";

        static IEnumerable<T> Of<T>(ItemSlot slot) => slot.Itemstack?.Collectible.CollectibleBehaviors.OfType<T>() ?? Enumerable.Empty<T>();

        /// <summary>Moves one item from the player's slot onto a free named slot, if every attached behaviour agrees.</summary>
        public bool TryAttach(int index, ItemSlot from, EntityAgent byEntity)
        {
            var probe = new ItemSlot { Itemstack = from.Itemstack };
            if (from.Empty || !Slots[index].Empty || !Of<IAttachedInteractions>(probe).All(b => b.OnTryAttach(probe, index, entity))) return false;
            Slots[index].Itemstack = from.TakeOut(1);
            foreach (IAttachedListener listener in Of<IAttachedListener>(Slots[index])) listener.OnAttached(Slots[index], index, entity, byEntity);
            return true;
        }

        /// <summary>Takes the item off a slot, if its behaviours agree; the caller gets it.</summary>
        public ItemStack TryDetach(int index, EntityAgent byEntity)
        {
            ItemSlot slot = Slots[index];
            if (slot.Empty || !Of<IAttachedInteractions>(slot).All(b => b.OnTryDetach(slot, index, entity))) return null;
            foreach (IAttachedListener listener in Of<IAttachedListener>(slot)) listener.OnDetached(slot, index, entity, byEntity);
            return slot.TakeOut(slot.StackSize);
        }

        public void Interact(int index, EntityAgent byEntity, Vec3d hitPosition)
        {
            var handled = EnumHandling.PassThrough;
            foreach (IAttachedInteractions behavior in Of<IAttachedInteractions>(Slots[index]).ToList())
                behavior.OnInteract(Slots[index], index, entity, byEntity, hitPosition, EnumInteractMode.Interact, ref handled, null);
        }
    }
}
