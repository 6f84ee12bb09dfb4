using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace shipwright
{
    /// <summary>
    /// Rollers: five of them, used on a block, lay out the construction entity that the item's
    /// "constructionEntity" attribute names on top of that block, facing the player.
    /// </summary>
    public class ItemShipwrightRoller : ItemRoller
    {
        public const int RollersNeeded = 5;

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if (blockSel == null || slot.StackSize < RollersNeeded) return;
            handling = EnumHandHandling.PreventDefault;
            // Only the server spawns; the client's stack follows the server's.
            if (byEntity.World.Side != EnumAppSide.Server) return;

            EntityProperties type = byEntity.World.GetEntityType(new AssetLocation(Attributes["constructionEntity"].AsString()));
            Entity construction = byEntity.World.ClassRegistry.CreateEntity(type);
            BlockPos on = blockSel.Position.UpCopy(1);
            construction.Pos.SetPos(on.X + 0.5, on.Y, on.Z + 0.5);
            construction.Pos.Yaw = (float)Math.Atan2(byEntity.Pos.X - construction.Pos.X, byEntity.Pos.Z - construction.Pos.Z);
            byEntity.World.SpawnEntity(construction);

            slot.TakeOut(RollersNeeded);
            slot.MarkDirty();
        }
    }
}
