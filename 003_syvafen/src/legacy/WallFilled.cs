/*
 * Takes the torch back out of a filled wall holder on any interaction, without checking the held
 * item. It swaps the block to "syvafen:wallempty-<plank>", gives a lit basic torch to the player
 * or drops it at the block when the inventory refuses it, and plays a plank sound. Pick-block
 * returns the plank's wooden holder item. Breaking drops that holder together with one torch, and
 * the block itself replaces the holder if that item is missing.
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
    class WallFilled : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {

            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // This stack is created on every call, before the block code is checked. The code
            // carries no domain, so it resolves in the base game domain.
            ItemStack torchItem = new ItemStack(api.World.GetBlock(new AssetLocation("torch-basic-lit-up")));

            // A code such as "wallfilled-oak" has "wallfilled" as its first part.
            if (block?.FirstCodePart(0) == "wallfilled")
            {
                string plank = block.Variant["plank"];
                string replacementBlock = "syvafen:wallempty-" + plank;

                var Newblock = world.GetBlock(new AssetLocation(replacementBlock));

                // This line assumes "syvafen:wallempty-<plank>" exists for every filled plank.
                world.BlockAccessor.SetBlock(Newblock.BlockId, pos);

                // If the inventory cannot accept the torch, it is spawned at the block's position
                // instead.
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
            // Missing variants or a missing plank entry default to oak.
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
                // The holder count follows the multiplier with truncation (1.5 gives 1). The torch
                // below is not scaled.
                drops.Add(new ItemStack(item, (int)(1 * dropQuantityMultiplier)));
            }
            else
            {
                world.Logger.Notification($"NDL-WoodenTorchHolders: Missing drop item {itemCode}, falling back to block itself.");
                drops.Add(new ItemStack(block, 1)); // fallback
            }

            // The torch is always one. If its block is not found, that is logged and only the
            // holder or fallback block is dropped.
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
