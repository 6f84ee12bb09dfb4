/*
 * Places a wooden torch holder block next to the face of the block the player uses the item on,
 * and consumes one item. The clicked face must exist and be solid. It also decides which holder is
 * placed and where: up places a ground holder above, down a hanging holder below, and a side face
 * a wall holder in the block beyond that face. Placement then requires build access to the target
 * position and an air block there. Success sets the block, plays a plank sound for the player and
 * takes one item from the slot. Every path after the face checks sets PreventDefault.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    class LegacyBaseWoodenHolder : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // The base handler runs first, and the checks below may still override handling.
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);

            // Without a face there is nothing to attach to, so the call logs and returns with
            // handling as the base call left it.
            if (blockSel == null || blockSel.Face == null)
            {
                byEntity.Api.Logger.Notification("NDL-WoodenTorchHolders: Block selection or face is null!");
                return;
            }

            Block block = byEntity.World.BlockAccessor.GetBlock(blockSel.Position);
            // The clicked block's own face must be solid. A non-solid side ends the call after
            // logging.
            if (!block.SideSolid[blockSel.Face.Index])
            {
                byEntity.Api.Logger.Notification($"NDL-WoodenTorchHolders: Cannot attach to {block.Code}, the {blockSel.Face.Code} side is not solid.");
                return;
            }

            byEntity.Api.Logger.Notification("NDL-WoodenTorchHolders: Interacted face: " + blockSel.Face.Code);

            BlockPos targetPos = blockSel.Position;
            string holder = "syvafen:woodentorchholderempty-east";

            // Each face targets the neighbouring block on that side. Wall holders take the
            // opposite direction name, so the east face of a wall yields the -west holder one
            // block east.
            if (blockSel.Face.Code == "up")
            {
                targetPos = blockSel.Position.UpCopy(1);
                holder = "syvafen:groundholderempty";
            }
            else if (blockSel.Face.Code == "down")
            {
                targetPos = blockSel.Position.DownCopy(1);
                holder = "syvafen:hangingwoodenholderempty";
            }
            else if (blockSel.Face.Code == "east")
            {
                targetPos = blockSel.Position.EastCopy(1);
                holder = "syvafen:woodentorchholderempty-west";
            }
            else if (blockSel.Face.Code == "west")
            {
                targetPos = blockSel.Position.WestCopy(1);
                holder = "syvafen:woodentorchholderempty-east";
            }
            else if (blockSel.Face.Code == "south")
            {
                targetPos = blockSel.Position.SouthCopy(1);
                holder = "syvafen:woodentorchholderempty-north";
            }
            else if (blockSel.Face.Code == "north")
            {
                targetPos = blockSel.Position.NorthCopy(1);
                holder = "syvafen:woodentorchholderempty-south";
            }

            byEntity.Api.Logger.Notification($"NDL-WoodenTorchHolders: Target position: {targetPos.X}, {targetPos.Y}, {targetPos.Z}");
            byEntity.Api.Logger.Notification("NDL-WoodenTorchHolders: Holder Selection: " + holder);

            // Land that another player has claimed is left as it is.
            if (!byEntity.World.Claims.TryAccess((byEntity as EntityPlayer)?.Player, targetPos, EnumBlockAccessFlags.BuildOrBreak))
            {
                handling = EnumHandHandling.PreventDefault;
                return;
            }

            // Check if the target position is already occupied
            if (byEntity.World.BlockAccessor.GetBlock(targetPos).BlockId == 0)
            {
                Block placedHolder = byEntity.World.BlockAccessor.GetBlock(new AssetLocation(holder));

                if (placedHolder != null)
                {
                    byEntity.World.BlockAccessor.SetBlock(placedHolder.BlockId, targetPos);
                    byEntity.Api.Logger.Notification($"NDL-WoodenTorchHolders: Placed Holder: {holder} at {targetPos.X}, {targetPos.Y}, {targetPos.Z}");

                    AssetLocation placeSound = new AssetLocation("syvafen:sounds/planks");
                    var player = (byEntity as EntityPlayer)?.Player;
                    if (player != null)
                    {
                        byEntity.World.PlaySoundFor(placeSound, player, false, 1f, 1f);
                    }

                    // The item is used up only after the block is set. MarkDirty flags the changed
                    // slot so the new count is synced.
                    slot.TakeOut(1);
                    slot.MarkDirty();
                }
            }
            else
            {
                byEntity.Api.Logger.Notification($"NDL-WoodenTorchHolders: Cannot place Holder: {holder}. Position {targetPos.X}, {targetPos.Y}, {targetPos.Z} is occupied.");
            }

            // PreventDefault is set whether the holder was placed, the space was occupied or the
            // holder block could not be resolved.
            handling = EnumHandHandling.PreventDefault;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);

        }
    }
}
