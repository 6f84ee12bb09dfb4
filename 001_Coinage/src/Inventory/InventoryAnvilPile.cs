/*
 * Holds a two-slot inventory in which slot 0 is meant for an anvil die and slot 1 for planchets.
 * The indexer bounds-checks reads and writes against Count. GetSuitability gives the matching item
 * type a fixed score in its slot, and the tree-attribute methods save and restore the same slot
 * array.
 */
using System;
using Vintagestory.API.Common;
using Coinage.Items;
using Vintagestory.API.Datastructures;

namespace Coinage.Inventory
{
    internal class InventoryAnvilPile : InventoryBase, ISlotProvider
    {
        private ItemSlot[] slots;
        public ItemSlot[] Slots => slots;
        public override int Count => 2;
        public ItemSlot AnvilSlot => slots[0];
        public ItemSlot PlanchetSlot => slots[1];

        public InventoryAnvilPile(string inventoryId, ICoreAPI api) : base(inventoryId, api)
        {
            slots = GenEmptySlots(2);
        }

        public override ItemSlot this[int slotId]
        {
            get
            {
                // An out-of-range read returns null, while the setter below throws for the same
                // indices.
                if (slotId < 0 || slotId >= Count)
                {
                    return null;
                }
                return slots[slotId];
            }
            set
            {
                if (slotId < 0 || slotId >= Count)
                {
                    throw new ArgumentOutOfRangeException("slotId");
                }
                // A null value is rejected, so every index from 0 to Count - 1 keeps holding a
                // slot.
                slots[slotId] = value ?? throw new ArgumentNullException("value");
            }
        }

        protected override ItemSlot NewSlot(int i)
        {
            return new ItemSlotSurvival(this);
        }

        public override float GetSuitability(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge)
        {
            // A die going into slot 0 or a planchet going into slot 1 scores 2; every other
            // pairing takes the base class value.
            if (targetSlot == slots[0] && sourceSlot.Itemstack.Item is ItemAnvilDie)
            {
                return 2f;
            }
            if (targetSlot == slots[1] && sourceSlot.Itemstack.Item is ItemPlanchet)
            {
                return 2f;
            }
            return base.GetSuitability(sourceSlot, targetSlot, isMerge);
        }

        public override void FromTreeAttributes(ITreeAttribute tree)
        {
            // The current array is passed in and the returned array replaces it, so slots must
            // already exist when a load runs.
            slots = SlotsFromTreeAttributes(tree, slots);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            SlotsToTreeAttributes(slots, tree);
        }
    }
}
