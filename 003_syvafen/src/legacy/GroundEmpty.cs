/*
 * Turns an empty ground torch holder into its filled form when a player uses it while holding a
 * lit basic torch. It also makes pick-block and breaking yield the wooden holder item instead of
 * the block. The interaction reads the holder's plank variant, builds the matching filled block
 * code, swaps the block in place, takes one torch from the active hotbar slot and plays a plank
 * sound. Both item lookups use the same rule: the plank variant (oak when absent) chooses the
 * woodenholder item, and the block itself stands in when that item is not registered.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    class GroundEmpty : Block
    {

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {

            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Only the path is compared, so a lit basic torch from any domain matches. The
            // null-conditional chain makes an empty hand fall through to false.
            if (slot?.Itemstack?.Collectible?.Code.Path == "torch-basic-lit-up")
            {
                // FirstCodePart(0) is the text before the first dash, so "groundempty-oak" passes
                // this check.
                if (block?.FirstCodePart(0) == "groundempty")
                {
                    // The plank variant is carried over, so an "oak" empty holder becomes
                    // "syvafen:groundfilled-oak".
                    string plank = block.Variant["plank"];
                    string replacementBlock = "syvafen:groundfilled-" + plank;

                    var Newblock = world.GetBlock(new AssetLocation(replacementBlock));

                    if (Newblock != null)
                    {

                        // The block is swapped before the torch is taken. When the filled block is
                        // missing, neither happens and false is returned after logging.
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
            // A block with no variants, or no plank entry, falls back to the oak holder.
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

            // The cast truncates, so a multiplier of 1.5 still drops one holder and 2.7 drops two.
            return new[] { new ItemStack(item, (int)(1 * dropQuantityMultiplier)) };
        }
    }
}
