// Stand-in for the game's modding API: collectibles, item stacks and slots (Vintagestory.API.Common).
// Only what the parts, the example host and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vintagestory.API.Common
{
    public enum EnumItemClass { Block, Item }

    public class AssetLocation : IEquatable<AssetLocation>
    {
        public string Domain;
        public string Path;

        public AssetLocation(string domainAndPath)
        {
            int colon = domainAndPath.IndexOf(':');
            Domain = colon < 0 ? "game" : domainAndPath.Substring(0, colon).ToLowerInvariant();
            Path = colon < 0 ? domainAndPath : domainAndPath.Substring(colon + 1);
        }

        public AssetLocation(string domain, string path) { Domain = domain ?? "game"; Path = path; }

        public override string ToString() => Domain + ":" + Path;
        public bool Equals(AssetLocation other) => other is not null && other.Domain == Domain && other.Path == Path;
        public override bool Equals(object obj) => Equals(obj as AssetLocation);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(AssetLocation a, AssetLocation b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(AssetLocation a, AssetLocation b) => !(a == b);
    }

    public abstract class CollectibleObject
    {
        public int Id;
        public AssetLocation Code;
        public int MaxStackSize = 64;
        public abstract EnumItemClass ItemClass { get; }
    }

    public class Item : CollectibleObject
    {
        public int ItemId => Id;
        public override EnumItemClass ItemClass => EnumItemClass.Item;
    }

    public class Block : CollectibleObject
    {
        public int BlockId => Id;
        public override EnumItemClass ItemClass => EnumItemClass.Block;
    }

    public class ItemStack
    {
        public CollectibleObject Collectible;
        public int StackSize;

        public ItemStack() { }
        public ItemStack(CollectibleObject collectible, int stacksize = 1) { Collectible = collectible; StackSize = stacksize; }

        public EnumItemClass Class => Collectible.ItemClass;
        public int Id => Collectible.Id;
        public Item Item => Collectible as Item;
        public Block Block => Collectible as Block;
        public ItemStack Clone() => new ItemStack(Collectible, StackSize);
        public override string ToString() => $"{StackSize}x {Collectible?.Code}";
    }

    public class ItemSlot
    {
        public ItemStack Itemstack;
        public bool Empty => Itemstack == null;
        public int StackSize => Itemstack?.StackSize ?? 0;
        public virtual int MaxSlotStackSize => Itemstack?.Collectible.MaxStackSize ?? 64;

        /// <summary>Takes up to quantity items out; the slot is emptied when none remain.</summary>
        public virtual ItemStack TakeOut(int quantity)
        {
            if (Itemstack == null) return null;
            if (quantity >= Itemstack.StackSize)
            {
                ItemStack all = Itemstack;
                Itemstack = null;
                return all;
            }
            ItemStack part = Itemstack.Clone();
            part.StackSize = quantity;
            Itemstack.StackSize -= quantity;
            return part;
        }

        public virtual void MarkDirty() { }
    }

    /// <summary>A player's inventory: the hotbar, of which one slot is active.</summary>
    public class PlayerInventoryManager : IPlayerInventoryManager
    {
        public ItemSlot[] Hotbar = Enumerable.Range(0, 10).Select(_ => new ItemSlot()).ToArray();
        public int ActiveHotbarSlotNumber { get; set; }
        public ItemSlot ActiveHotbarSlot => Hotbar[ActiveHotbarSlotNumber];

        /// <summary>Fills matching stacks first, then empty slots; false, and nothing moved, when it doesn't all fit.</summary>
        public bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false)
        {
            if (itemstack == null || itemstack.StackSize <= 0) return false;
            int room = Hotbar.Sum(s => s.Empty ? itemstack.Collectible.MaxStackSize
                : s.Itemstack.Collectible == itemstack.Collectible ? Math.Max(0, s.MaxSlotStackSize - s.StackSize) : 0);
            if (room < itemstack.StackSize) return false;
            foreach (ItemSlot slot in Hotbar.Where(s => !s.Empty).Concat(Hotbar.Where(s => s.Empty)))
            {
                if (itemstack.StackSize == 0) break;
                if (slot.Empty) slot.Itemstack = new ItemStack(itemstack.Collectible, 0);
                else if (slot.Itemstack.Collectible != itemstack.Collectible) continue;
                int moved = Math.Min(itemstack.StackSize, slot.MaxSlotStackSize - slot.StackSize);
                slot.Itemstack.StackSize += moved;
                itemstack.StackSize -= moved;
            }
            return true;
        }
    }
}
