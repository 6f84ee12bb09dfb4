/*
 * Shared base for metal discs such as the planchet. It keeps stacks from holding temperatures
 * below 25 °C. While the holder sneaks with the disc in hand, it plays the "admirecoin" animation.
 * Half a second after an interaction or a drop, it stops that animation if the item then held is
 * not an ItemCoin.
 */
using Coinage.Classes;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Coinage.Items
{
    internal abstract class ItemShapableMetalDisc : ItemShapable
    {
        // thermal conductivity of bare metals would make this annoying to handle, so we negate it
        private const byte RoomTempCelcius = 25; 

        public ItemShapableMetalDisc(string name) : base(name)
        {
            
        }

        public override void SetTemperature(IWorldAccessor world, ItemStack itemstack, float temperature, bool delayCooldown = true)
        {
            // For example, setting 20 removes the temperature attribute entirely, while 30 goes to
            // the base. A disc below 25 therefore carries no temperature attribute at all, rather
            // than a low one.
            if (temperature < RoomTempCelcius)
            {
                itemstack.Attributes.RemoveAttribute("temperature");
                return;
            }

            base.SetTemperature(world, itemstack, temperature, delayCooldown);
        }

        public override void OnHeldIdle(ItemSlot slot, EntityAgent byEntity)
        {
            // This runs on each held-idle call, so the animation follows the sneak key while the
            // disc is held.
            if (byEntity.Controls.Sneak)
                StartCoinAnimation(byEntity);
            else 
                StopCoinAnimation(byEntity);

            base.OnHeldIdle(slot, byEntity);
        }


        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // The check runs 500 ms later, so it sees whatever is in the active hand after the
            // interaction has finished.
            api.Event.RegisterCallback(dt =>
            {
                if (byEntity.ActiveHandItemSlot?.Itemstack?.Collectible is not ItemCoin)
                {
                    StopCoinAnimation(byEntity);
                }
            }, 500);

            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
        }

        public override void OnHeldDropped(IWorldAccessor world, IPlayer byPlayer, ItemSlot slot, int quantity, ref EnumHandling handling)
        {
            // Same delayed check as above, but it reads the player's active hotbar slot, because
            // the dropped slot may be empty by then.
            api.Event.RegisterCallback(dt =>
            {
                if (byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible is not ItemCoin)
                {
                    StopCoinAnimation(byPlayer.Entity);
                }
            }, 500);

            base.OnHeldDropped(world, byPlayer, slot, quantity, ref handling);
        }

        private static void StartCoinAnimation(EntityAgent entity)
        {
            // The activity checks keep repeated calls from restarting a running animation or
            // stopping one that is not running.
            if (!entity.AnimManager.IsAnimationActive("admirecoin"))
                entity.AnimManager.StartAnimation("admirecoin");
        }

        private static void StopCoinAnimation(EntityAgent entity)
        {
            if (entity.AnimManager.IsAnimationActive("admirecoin"))
                entity.AnimManager.StopAnimation("admirecoin");
        }
    }
}
