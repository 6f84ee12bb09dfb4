/*
 * Places one plank holder from the held item. The clicked face must be solid, and the block beyond
 * it on that face must be air and open to the player's claims. Then the ground, hanging or wall
 * holder of the item's plank is set there, a sound plays and one item is taken.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    /// <summary>
    /// Placement item for the plank holders. The face that was clicked decides which holder of the
    /// item's own plank is placed next to the block that was hit.
    /// </summary>
    class WoodenHolder : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);

            // With no selection it logs and returns before handling is set, so the default
            // handling goes on.
            if (blockSel == null || blockSel.Face == null)
            {
                byEntity.Api.Logger.Notification("NDL-WoodenTorchHolders: Block selection or face is null!");
                return;
            }

            Block block = byEntity.World.BlockAccessor.GetBlock(blockSel.Position);
            // SideSolid is indexed by the face's index; a face that isn't solid ends the attempt,
            // again with default handling.
            if (!block.SideSolid[blockSel.Face.Index])
            {
                byEntity.Api.Logger.Notification($"NDL-WoodenTorchHolders: Cannot attach to {block.Code}, the {blockSel.Face.Code} side is not solid.");
                return;
            }

            // woodenholder-oak places the oak holders: on top a ground one, below a hanging one,
            // on a side a wall one.
            string plank = LastCodePart();
            // The remaining face, north, is taken by the default arm.
            BlockPos targetPos = blockSel.Face.Code switch
            {
                "up" => blockSel.Position.UpCopy(1),
                "down" => blockSel.Position.DownCopy(1),
                "east" => blockSel.Position.EastCopy(1),
                "west" => blockSel.Position.WestCopy(1),
                "south" => blockSel.Position.SouthCopy(1),
                _ => blockSel.Position.NorthCopy(1)
            };
            string holder = blockSel.Face.Code == "up" ? "syvafen:groundempty-" + plank
                : blockSel.Face.Code == "down" ? "syvafen:hangingempty-" + plank
                : "syvafen:wallempty-" + plank;

            // Land that another player has claimed is left as it is.
            if (!byEntity.World.Claims.TryAccess((byEntity as EntityPlayer)?.Player, targetPos, EnumBlockAccessFlags.BuildOrBreak))
            {
                // Refused access also prevents the default action, so nothing gets placed.
                handling = EnumHandHandling.PreventDefault;
                return;
            }

            // Block id 0 is air; a target that is occupied is only logged.
            if (byEntity.World.BlockAccessor.GetBlock(targetPos).BlockId == 0)
            {
                Block placedHolder = byEntity.World.BlockAccessor.GetBlock(new AssetLocation(holder));
                // A holder code that resolves to no block leaves the world and the item unchanged.
                if (placedHolder != null)
                {
                    byEntity.World.BlockAccessor.SetBlock(placedHolder.BlockId, targetPos);
                    var player = (byEntity as EntityPlayer)?.Player;
                    if (player != null)
                    {
                        // The sound plays only when the entity is a player, but the item is taken
                        // from any entity.
                        byEntity.World.PlaySoundFor(new AssetLocation("syvafen:sounds/planks"), player, false, 1f, 1f);
                    }
                    slot.TakeOut(1);
                    slot.MarkDirty();
                }
            }
            else
            {
                byEntity.Api.Logger.Notification($"NDL-WoodenTorchHolders: Cannot place Holder: {holder}. Position {targetPos.X}, {targetPos.Y}, {targetPos.Z} is occupied.");
            }

            // Every path past the selection and solidity checks ends with PreventDefault, whether
            // or not a holder was placed.
            handling = EnumHandHandling.PreventDefault;
        }
    }
}
