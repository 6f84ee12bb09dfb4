/*
 * Fills an empty hanging torch holder when a player uses it with a lit basic torch in the active
 * hotbar slot. It swaps the block for the filled block of the same plank, takes one torch and
 * plays a plank sound. If the filled block is not registered, it logs the missing code and reports
 * the interaction as unhandled. Pick-block and breaking both resolve to the wooden holder item
 * named by the plank variant (oak by default), with the block itself used when that item does not
 * exist.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    class HangingEmpty : Block
    {

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {

            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Only the code path is checked, so the torch's domain is ignored. An empty slot or
            // empty hand yields null and skips the interaction.
            if (slot?.Itemstack?.Collectible?.Code.Path == "torch-basic-lit-up")
            {
                // "hangingempty-oak" has "hangingempty" as its first code part.
                if (block?.FirstCodePart(0) == "hangingempty")
                {
                    // The plank is kept, so "hangingempty-oak" becomes
                    // "syvafen:hangingfilled-oak".
                    string plank = block.Variant["plank"];
                    string replacementBlock = "syvafen:hangingfilled-" + plank;

                    var Newblock = world.GetBlock(new AssetLocation(replacementBlock));

                    if (Newblock != null)
                    {

                        // The new block is placed first and the torch is taken afterwards, so a
                        // failed lookup never consumes a torch.
                        world.BlockAccessor.SetBlock(Newblock.BlockId, pos);
                        slot.TakeOut(1);

                        AssetLocation placeSound = new AssetLocation("syvafen:sounds/planks");
                        world.PlaySoundAt(placeSound, pos.X, pos.Y, pos.Z, byPlayer, false, 16f, 1f);

                        return true;
                    }
                    else
                    {
                        world.Logger.Notification($"NDL-WoodenTorchHolders: Missing block {replacementBlock}");
                    }
                }
            }
            return false;
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            var block = world.BlockAccessor.GetBlock(pos);
            // Without variants or a plank entry, the oak holder is used.
            string plank = block.Variant?["plank"] ?? "oak";
            string itemCode = "syvafen:woodenholder-" + plank;

            Item item = world.GetItem(new AssetLocation(itemCode));
            if (item == null)
            {
                world.Logger.Notification($"NDL-WoodenTorchHolders: Missing item for {itemCode}, falling back to block itself.");
                return new ItemStack(block, 1); // fallback
            }

            return new ItemStack(item, 1);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var block = world.BlockAccessor.GetBlock(pos);
            string plank = block.Variant?["plank"] ?? "oak";
            string itemCode = "syvafen:woodenholder-" + plank;

            Item item = world.GetItem(new AssetLocation(itemCode));
            if (item == null)
            {
                world.Logger.Notification($"NDL-WoodenTorchHolders: Missing drop item {itemCode}, falling back to block itself.");
                return new[] { new ItemStack(block, 1) };
            }

            // The multiplier is truncated by the cast, for example 2.7 gives 2.
            return new[] { new ItemStack(item, (int)(1 * dropQuantityMultiplier)) };
        }
    }
}
