/*
 * Reverts a filled ground torch holder to its empty plank variant when a player interacts with it,
 * and hands back a lit basic torch. Unlike the empty holder, this interaction does not look at
 * what the player holds. Any use on a block whose code starts with groundfilled swaps it to
 * "syvafen:groundempty-<plank>", gives the torch to the player or drops it at the block, and plays
 * a plank sound. Pick-block yields the wooden holder item for the plank, and breaking drops that
 * holder plus one torch.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    public class GroundFilled : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {

            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // The torch stack is built on every interaction, even when the code check below fails
            // and it goes unused. The code has no domain, so it resolves in the base game domain.
            ItemStack torchItem = new ItemStack(api.World.GetBlock(new AssetLocation("torch-basic-lit-up")));

            if (block?.FirstCodePart(0) == "groundfilled")
            {
                string plank = block.Variant["plank"];
                string replacementBlock = "syvafen:groundempty-" + plank;

                var Newblock = world.GetBlock(new AssetLocation(replacementBlock));

                world.BlockAccessor.SetBlock(Newblock.BlockId, pos);

                // When the inventory cannot take the torch, it is spawned as an item entity at the
                // block's position, so it is not lost.
                if (!byPlayer.InventoryManager.TryGiveItemstack(torchItem))
                    world.SpawnItemEntity(torchItem, pos.ToVec3d());

                AssetLocation placeSound = new AssetLocation("syvafen:sounds/planks");
                world.PlaySoundAt(placeSound, pos.X, pos.Y, pos.Z, byPlayer, false, 16f, 1f);
                
                return true;
            }
            return false;
        }


        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            var block = world.BlockAccessor.GetBlock(pos);
            // Missing variants or a missing plank entry fall back to the oak holder.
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

            List<ItemStack> drops = new List<ItemStack>();

            Item item = world.GetItem(new AssetLocation(itemCode));
            if (item != null)
            {
                // Only the holder is scaled by the multiplier, with truncation (1.5 gives 1). The
                // torch added below is always a single one.
                drops.Add(new ItemStack(item, (int)(1 * dropQuantityMultiplier)));
            }
            else
            {
                world.Logger.Notification($"NDL-WoodenTorchHolders: Missing drop item {itemCode}, falling back to block itself.");
                drops.Add(new ItemStack(block, 1)); // fallback
            }

            // The torch is looked up again here rather than reusing a shared stack. If it is not
            // found, only the holder or fallback block is dropped.
            Block torchBlock = world.GetBlock(new AssetLocation("torch-basic-lit-up"));
            if (torchBlock != null)
            {
                drops.Add(new ItemStack(torchBlock, 1));
            }
            else
            {
                world.Logger.Notification("NDL-WoodenTorchHolders: Torch block not found! Check code name.");
            }

            return drops.ToArray();
        }
    }
}
