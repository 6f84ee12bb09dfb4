/*
 * Recolors an entity's sail from the item attached to it, acting only on the server. OnAttached
 * turns the item code into a keyword and hands it to the entity's BehSailRecolor behavior.
 * OnDetached sets that behavior back to "plain". Both write an entry through
 * ShipwrightTextureDebug.Log. Attach and detach are always allowed, and the remaining hooks are
 * empty.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace shipwright
{
    public class CollectibleBehaviorTextureSwapper : CollectibleBehavior, IAttachedInteractions, IAttachedListener
    {
        public ICoreAPI _api;

        // Global logger for static debug views
        public static ILogger Logger { get; private set; }

        public CollectibleBehaviorTextureSwapper(CollectibleObject collObj) : base(collObj)
        {
        }

        public bool OnTryAttach(ItemSlot itemslot, int slotIndex, Entity toEntity)
        {
            return true;
        }

        public void OnAttached(
            ItemSlot itemslot,
            int slotIndex,
            Entity toEntity,
            EntityAgent byEntity
        )
        {
            // An empty slot, or a stack holding a block rather than an item, is ignored without
            // logging.
            if (itemslot?.Itemstack?.Item == null) return;
            // Clients, and entities whose Api is null, stop here, so only the server recolors.
            if (toEntity?.Api?.Side != EnumAppSide.Server) return;

            ShipwrightTextureDebug.Log(
                EnumAppSide.Server,
                "AttachmentAttached",
                "Attachment applied to entity",
                new Dictionary<string, object>
                {
                    ["item"] = itemslot.Itemstack?.Item?.Code?.ToString(),
                    ["slotIndex"] = slotIndex,
                    ["entityId"] = toEntity.EntityId,
                    ["entityCode"] = toEntity.Code?.ToString()
                });

            // Get full code, e.g. "shipwright:attachment-bow-green"
            string code = itemslot.Itemstack.Item.Code.ToString();

            // Strip "shipwright:" prefix first
            string attachmentPart = code.Contains(":")
                ? code.Substring(code.IndexOf(':') + 1)
                : code;

            // Now split on the first '-' → "attachment", "bow-green"
            var parts = attachmentPart.Split(new[] { '-' }, 2);
            // When the path has no '-', such as "shipwright:sail", Split yields one part and
            // nothing is applied.
            if (parts.Length < 2) return;

            // Lower-casing makes "Bow-Green" and "bow-green" give the same keyword.
            string keyword = parts[1].Trim().ToLowerInvariant(); // "bow-green"

            // The keyword is empty when the path ends right after its first '-', as in
            // "attachment-".
            if (string.IsNullOrEmpty(keyword)) return;

            // Fetch the sail recolor behavior
            var beh = toEntity.GetBehavior<ModSystemSailSwap.BehSailRecolor>();
            // A missing behavior is written to both the game log and the debug log, and the entity
            // is left unchanged.
            if (beh == null)
            {
                Logger.Notification("[Shipwright] Behavior not found on entity!");
                ShipwrightTextureDebug.Log(
                    EnumAppSide.Server,
                    "AttachmentError",
                    "boatsailrecolor behavior missing on entity",
                    new Dictionary<string, object>
                    {
                        ["item"] = itemslot.Itemstack?.Item?.Code?.ToString(),
                        ["keyword"] = keyword,
                        ["entityId"] = toEntity.EntityId,
                        ["entityCode"] = toEntity.Code?.ToString()
                    });
                return;
            }

            // Everything after the first '-' is passed whole, so "attachment-bow-green" sends
            // "bow-green", not just the colour; how that keyword is matched is decided inside
            // SetColorByKeyword.
            beh.SetColorByKeyword(keyword);
        }

        public void OnDetached(ItemSlot bagSlot, int slotIndex, Entity fromEntity, EntityAgent byEntity)
        {
            // The detached item is not inspected, so removing any attachment carrying this
            // behavior resets the sail.
            if (fromEntity?.Api?.Side != EnumAppSide.Server) return;
            ShipwrightTextureDebug.Log(
                EnumAppSide.Server,
                "AttachmentDetached",
                "Attachment removed from entity (resetting to plain)",
                new Dictionary<string, object>
                {
                    ["slotIndex"] = slotIndex,
                    ["entityId"] = fromEntity.EntityId,
                    ["entityCode"] = fromEntity.Code?.ToString()
                });

            var beh = fromEntity.GetBehavior<ModSystemSailSwap.BehSailRecolor>();
            // The null-conditional call leaves an entity without the behavior untouched.
            beh?.SetColorByKeyword("plain"); // back to unpainted
        }

        public void OnReceivedClientPacket(ItemSlot bagSlot, int slotIndex, Entity onEntity, IServerPlayer player,
            int packetid, byte[] data, ref EnumHandling handled, Action onRequireSave)
        {
        }

        public bool OnTryDetach(ItemSlot itemslot, int slotIndex, Entity fromEntity)
        {
            return true;
        }

        public void OnEntityDeath(ItemSlot itemslot, int slotIndex, Entity onEntity, DamageSource damageSourceForDeath)
        {
        }

        public void OnEntityDespawn(ItemSlot itemslot, int slotIndex, Entity onEntity, EntityDespawnData despawn)
        {
        }

        public virtual void OnInteract(ItemSlot bagSlot, int slotIndex, Entity onEntity, EntityAgent byEntity, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled, Action onRequireSave)
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            // Overwrites the shared static logger on each load.
            Logger = api.Logger;
            _api = api;
        }
    }
}
