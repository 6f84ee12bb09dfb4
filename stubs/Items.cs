// Stand-in for the game's modding API: collectibles, item stacks and slots (Vintagestory.API.Common).
// Only what the parts, the example host and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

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

    public enum EnumHandHandling { NotHandled, PreventDefault, PreventDefaultAnimation }

    /// <summary>A variant state by group; a group that the code doesn't have reads as null.</summary>
    public class VariantDictionary : Dictionary<string, string>
    {
        public new string this[string key] => TryGetValue(key, out var value) ? value : null;
    }

    public abstract class CollectibleObject
    {
        public int Id;
        public AssetLocation Code;
        public int MaxStackSize = 64;
        public VariantDictionary Variant = new VariantDictionary();
        public JsonObject Attributes = new JsonObject(null);
        public CollectibleBehavior[] CollectibleBehaviors = new CollectibleBehavior[0];
        public int Durability;
        public CreativeTabAndStackList[] CreativeInventoryStacks = new CreativeTabAndStackList[0];
        public Dictionary<string, CompositeTexture> Textures = new Dictionary<string, CompositeTexture>();
        protected ICoreAPI api;
        public abstract EnumItemClass ItemClass { get; }

        internal void SetApi(ICoreAPI coreApi) => api = coreApi;
        public string FirstCodePart(int partNum = 0) => Code.Path.Split('-') is var parts && partNum < parts.Length ? parts[partNum] : null;
        public string LastCodePart(int posFromRight = 0) => Code.Path.Split('-') is var parts && posFromRight < parts.Length ? parts[parts.Length - 1 - posFromRight] : null;

        public virtual void OnLoaded(ICoreAPI api)
        {
            this.api = api;
            foreach (CollectibleBehavior behavior in CollectibleBehaviors) behavior.OnLoaded(api);
        }
        public virtual void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) { }
        public virtual void OnHeldIdle(ItemSlot slot, EntityAgent byEntity) { }
        public virtual void OnHeldDropped(IWorldAccessor world, IPlayer byPlayer, ItemSlot slot, int quantity, ref EnumHandling handling) { }
        public virtual WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot) => new WorldInteraction[0];
        public virtual void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo) { }

        public virtual string GetHeldItemName(ItemStack itemStack) => Lang.Get($"{Code.Domain}:{(ItemClass == EnumItemClass.Item ? "item" : "block")}-{Code.Path}");

        public virtual void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            ItemStack stack = inSlot.Itemstack;
            if (GetMaxDurability(stack) > 0) dsc.AppendLine($"Durability: {GetRemainingDurability(stack)} / {GetMaxDurability(stack)}");
            if (stack.Attributes.HasAttribute("temperature")) dsc.AppendLine($"Temperature: {stack.Attributes.GetFloat("temperature")}°C");
        }

        public virtual int GetMaxDurability(ItemStack itemstack) => Durability;
        public virtual int GetRemainingDurability(ItemStack itemstack) => itemstack.Attributes.GetInt("durability", GetMaxDurability(itemstack));
        public virtual void SetDurability(ItemStack itemstack, int amount) => itemstack.Attributes.SetInt("durability", amount);
        /// <summary>
        /// The world and delayCooldown are ignored, and the value is stored as a plain float
        /// attribute that never cools. The game instead keeps a temperature subtree that records
        /// when it was last updated.
        /// </summary>
        public virtual void SetTemperature(IWorldAccessor world, ItemStack itemstack, float temperature, bool delayCooldown = true) => itemstack.Attributes.SetFloat("temperature", temperature);

        public virtual bool MatchesForCrafting(ItemStack inputStack, GridRecipe gridRecipe, CraftingRecipeIngredient ingredient) => true;
        public virtual void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, GridRecipe byRecipe) { }

        /// <summary>Moves what fits from the source onto the sink when both hold the same collectible with the same attributes, temperature aside.</summary>
        public virtual void TryMergeStacks(ItemStackMergeOperation op)
        {
            ItemStack source = op.SourceSlot.Itemstack, sink = op.SinkSlot.Itemstack;
            if (source.Collectible != sink.Collectible || Unheated(source) != Unheated(sink)) return;
            op.MovedQuantity = Math.Min(Math.Min(op.MovableQuantity, source.StackSize), op.SinkSlot.MaxSlotStackSize - sink.StackSize);
            sink.StackSize += op.MovedQuantity;
            op.SourceSlot.TakeOut(op.MovedQuantity);
        }

        /// <summary>A stack's attributes but its temperature, which stacks may differ in and still merge.</summary>
        static string Unheated(ItemStack stack)
        {
            ITreeAttribute attributes = stack.Attributes.Clone();
            attributes.RemoveAttribute("temperature");
            return attributes.ToString();
        }

        public virtual void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel) { }
    }

    public class ItemStackMergeOperation
    {
        public ItemSlot SourceSlot, SinkSlot;
        public int MovableQuantity, MovedQuantity;
        /// <summary>
        /// The world is not kept here, whereas the game's operation stores it as its World.
        /// </summary>
        public ItemStackMergeOperation(IWorldAccessor world, int requestedQuantity) { MovableQuantity = requestedQuantity; }
    }

    public class CreativeTabAndStackList
    {
        public string[] Tabs = new string[0];
        public JsonItemStack[] Stacks = new JsonItemStack[0];
    }

    /// <summary>A stack as asset data gives it; Resolve finds its collectible.</summary>
    public class JsonItemStack
    {
        public EnumItemClass Type;
        public AssetLocation Code;
        public int StackSize = 1;
        public JsonObject Attributes;
        public ItemStack ResolvedItemstack;

        public bool Resolve(IWorldAccessor resolver, string sourceForErrorLogging, bool printWarningOnError = true)
        {
            CollectibleObject collectible = Type == EnumItemClass.Item ? resolver.GetItem(Code) : resolver.GetBlock(Code);
            if (collectible == null)
            {
                if (printWarningOnError) resolver.Logger.Warning($"{sourceForErrorLogging}: no {Type} {Code}");
                return false;
            }
            ResolvedItemstack = new ItemStack(collectible, StackSize) { Attributes = new TreeAttribute(Attributes?.Token as JObject ?? new JObject()) };
            return true;
        }
    }

    public class Item : CollectibleObject
    {
        public override EnumItemClass ItemClass => EnumItemClass.Item;
    }

    public class Block : CollectibleObject
    {
        public int BlockId => Id;
        /// <summary>Whether each face, by BlockFacing index, is solid to build against.</summary>
        public bool[] SideSolid = new bool[6];
        public override EnumItemClass ItemClass => EnumItemClass.Block;

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) => false;
        public virtual ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos) => new ItemStack(this);
        public virtual ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1) => new[] { new ItemStack(this) };
    }

    public class ItemStack
    {
        public CollectibleObject Collectible;
        public int StackSize;

        public ItemStack(CollectibleObject collectible, int stacksize = 1) { Collectible = collectible; StackSize = stacksize; }

        public ITreeAttribute Attributes = new TreeAttribute();
        public ITreeAttribute TempAttributes = new TreeAttribute();
        public JsonObject ItemAttributes => Collectible.Attributes;

        public EnumItemClass Class => Collectible.ItemClass;
        public Item Item => Collectible as Item;
        public ItemStack Clone() => new ItemStack(Collectible, StackSize) { Attributes = Attributes.Clone() };
        public override string ToString() => $"{StackSize}x {Collectible?.Code}" + (Attributes.ToString() is var json && json != "{}" ? " " + json : "");
    }

    public class ItemSlot
    {
        public ItemStack Itemstack;

        public ItemSlot() { }
        /// <summary>
        /// The inventory is dropped here, whereas the game's slot keeps it as its Inventory.
        /// </summary>
        public ItemSlot(InventoryBase inventory) { }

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

        /// <summary>
        /// Does nothing in this stub, whereas the game's slot reports the change to the inventory
        /// that holds it.
        /// </summary>
        public virtual void MarkDirty() { }
    }

    /// <summary>A slot that stands alone, as crafting previews use.</summary>
    public class DummySlot : ItemSlot { }

    /// <summary>A player's inventory: the hotbar, of which one slot is active.</summary>
    public class PlayerInventoryManager : IPlayerInventoryManager
    {
        public ItemSlot[] Hotbar = Enumerable.Range(0, 10).Select(_ => new ItemSlot()).ToArray();
        public int ActiveHotbarSlotNumber { get; set; }
        public ItemSlot ActiveHotbarSlot => Hotbar[ActiveHotbarSlotNumber];

        /// <summary>Fills matching stacks first, then empty slots, as far as they take it; what doesn't fit stays in
        /// the stack. True when anything moved.</summary>
        public bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false)
        {
            // slotNotifyEffect is ignored and only the hotbar is filled, whereas the game's
            // manager can also place the stack in the player's backpack slots.
            if (itemstack == null || itemstack.StackSize <= 0) return false;
            int before = itemstack.StackSize;
            foreach (ItemSlot slot in Hotbar.Where(s => !s.Empty).Concat(Hotbar.Where(s => s.Empty)))
            {
                if (itemstack.StackSize == 0) break;
                if (slot.Empty) slot.Itemstack = new ItemStack(itemstack.Collectible, 0) { Attributes = itemstack.Attributes.Clone() };
                else if (slot.Itemstack.Collectible != itemstack.Collectible || slot.Itemstack.Attributes.ToString() != itemstack.Attributes.ToString()) continue;
                int moved = Math.Min(itemstack.StackSize, slot.MaxSlotStackSize - slot.StackSize);
                slot.Itemstack.StackSize += moved;
                itemstack.StackSize -= moved;
            }
            return itemstack.StackSize < before;
        }
    }
}
