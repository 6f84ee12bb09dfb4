// Stand-in for the game's modding API: inventories (Vintagestory.API.Common). Only what the parts,
// the example host and the tests call.
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public interface ISlotProvider
    {
        ItemSlot[] Slots { get; }
    }

    public class ItemSlotSurvival : ItemSlot
    {
        public ItemSlotSurvival(InventoryBase inventory) : base(inventory) { }
    }

    public abstract class InventoryBase
    {
        public ICoreAPI Api;

        protected InventoryBase(string inventoryId, ICoreAPI api) { Api = api; }

        public abstract int Count { get; }
        public abstract ItemSlot this[int slotId] { get; set; }
        public abstract void FromTreeAttributes(ITreeAttribute tree);
        public abstract void ToTreeAttributes(ITreeAttribute tree);

        protected virtual ItemSlot NewSlot(int i) => new ItemSlot(this);
        public ItemSlot[] GenEmptySlots(int quantity) => Enumerable.Range(0, quantity).Select(NewSlot).ToArray();

        /// <summary>How much a slot wants what the source slot holds; a moving stack goes where this is highest.</summary>
        public virtual float GetSuitability(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge) => isMerge ? 3 : 1;

        /// <summary>Each slot is kept as "slotN": its stack's class, code, size and attributes, or nothing for an empty slot.</summary>
        public void SlotsToTreeAttributes(ItemSlot[] slots, ITreeAttribute tree)
        {
            tree.SetInt("qslots", slots.Length);
            for (int i = 0; i < slots.Length; i++)
            {
                ItemStack stack = slots[i].Itemstack;
                if (stack == null) tree.RemoveAttribute("slot" + i);
                else tree.SetString("slot" + i, new JObject { ["class"] = stack.Class.ToString(), ["code"] = stack.Collectible.Code.ToString(), ["size"] = stack.StackSize, ["attributes"] = JObject.Parse(stack.Attributes.ToString()) }.ToString());
            }
        }

        public ItemSlot[] SlotsFromTreeAttributes(ITreeAttribute tree, ItemSlot[] slots)
        {
            slots = GenEmptySlots(tree.GetInt("qslots", slots?.Length ?? 0));
            for (int i = 0; i < slots.Length; i++)
            {
                if (tree.GetString("slot" + i) is not string text) continue;
                var json = JObject.Parse(text);
                var code = new AssetLocation((string)json["code"]);
                CollectibleObject collectible = (string)json["class"] == "Item" ? Api.World.GetItem(code) : Api.World.GetBlock(code);
                slots[i].Itemstack = new ItemStack(collectible, (int)json["size"]) { Attributes = new TreeAttribute((JObject)json["attributes"]) };
            }
            return slots;
        }
    }
}
