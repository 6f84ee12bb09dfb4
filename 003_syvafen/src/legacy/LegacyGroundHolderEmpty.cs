/*
 * Fills the plank-less ground holder with a lit basic torch held in the active hotbar slot,
 * swapping it for "syvafen:groundholderfilled". Breaking it always drops the oak wooden holder
 * item. If that item is missing, the block itself drops instead.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    class LegacyGroundHolderEmpty : Block
    {

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // The held-item check and the block code check are combined, so either failing returns
            // false.
            if (slot?.Itemstack?.Collectible?.Code?.Path == "torch-basic-lit-up" &&
                block?.FirstCodePart(0) == "groundholderempty")
            {
                // Get the filled block
                var filledBlock = world.GetBlock(new AssetLocation("syvafen:groundholderfilled"));

                if (filledBlock != null)
                {
                    world.BlockAccessor.SetBlock(filledBlock.BlockId, pos);
                    slot.TakeOut(1);

                    // Play placement sound
                    AssetLocation placeSound = new AssetLocation("syvafen:sounds/planks");
                    world.PlaySoundAt(placeSound, pos.X, pos.Y, pos.Z, byPlayer, false, 16f, 1f);
                }
                else
                {
                    world.Logger.Warning("NDL-WoodenTorchHolders: Could not resolve filled holder block.");
                }

                // True is returned even when the filled block could not be resolved. In that case
                // nothing is swapped, no torch is taken and a warning is logged.
                return true;
            }

            return false;
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var block = world.BlockAccessor.GetBlock(pos);
            // This block has no plank variant, so the drop is fixed to the oak holder.
            string itemCode = "syvafen:woodenholder-oak";

            Item item = world.GetItem(new AssetLocation(itemCode));
            if (item == null)
            {
                world.Logger.Notification($"NDL-WoodenTorchHolders: Missing drop item {itemCode}, falling back to block itself.");
                return new[] { new ItemStack(block, 1) };
            }

            // The cast truncates the multiplier, so 1.5 yields one holder.
            return new[] { new ItemStack(item, (int)(1 * dropQuantityMultiplier)) };
        }
    }
}
