/*
 * Defines the trussell, a die that carries a coin design id. On the client, right-clicking a
 * design-less trussell opens the coin designer if the mod system lets the player create coins;
 * otherwise it shows an error message. Name and tooltip come from the design looked up by its id.
 * The "coinage:trussell-blank" recipe accepts only designed trussells whose durability exceeds the
 * "smoothingDamageAmount" attribute (default 100). The crafted blank keeps the input's remaining
 * durability minus that amount.
 */
using Coinage.Extensions;
using Coinage.Gui;
using Coinage.Util;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Util;

namespace Coinage.Items
{
    internal sealed class ItemTrussell : Item
    {
        public const string Identifier = "trussell";
        /// <summary>
        /// Only the latest designer dialog is kept; opening a new one disposes the previous one.
        /// </summary>
        private GuiCoinDesigner _dialog;

        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot) 
            => base.GetHeldInteractionHelp(inSlot).Append(new WorldInteraction
            { 
                MouseButton = EnumMouseButton.Right,
                ActionLangCode = "coinage:itemhelp-create-design",
                ShouldApply = (wi, blockSelection, entitySelection) => inSlot.Itemstack.GetCoinDesignId() == null
            });

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            IPlayer byPlayer = (byEntity as EntityPlayer)?.Player;
            long? designId = slot.Itemstack.GetCoinDesignId();

            // Unlike the punch, sneaking does not skip the dialog here.
            if (api.IsClientSide() && designId is null && byPlayer != null)
            {
                CoinageModSystem modSystem = api.ModLoader.GetModSystem<CoinageModSystem>();
                if (modSystem.CanPlayerCreateCoin(byPlayer))
                {
                    _dialog?.Dispose();
                    _dialog = new GuiCoinDesigner(api as ICoreClientAPI);
                    _dialog.TryOpen();
                }
                else
                    (api as ICoreClientAPI).ShowChatMessage("no-coin-permission".Get().Colorize(GuiStyle.ErrorTextColorHex));

                // Handling is set in both branches; a trussell that already has a design keeps the
                // handling passed in.
                handling = EnumHandHandling.PreventDefault;
            }

            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
        }

        public override string GetHeldItemName(ItemStack itemStack)
        {
            long? designId = itemStack.GetCoinDesignId();
            if (designId == null)
            {
                // A blank trussell is named by material from the code's last part; for example, a
                // code ending in "copper" looks up "material-copper".
                string materialLangCode = "material-" + itemStack.Collectible.LastCodePart();
                string materialName = Lang.Get(materialLangCode);

                return LangUtils.Get("trussell-blank-{0}", materialName);
            }

            CoinageModSystem modSystem = api.ModLoader.GetModSystem<CoinageModSystem>();
            // The design comes from the mod system by id; a missing or unnamed design shows the
            // loading text instead.
            var designData = modSystem.GetCoinDesign(designId.Value);

            if (!string.IsNullOrEmpty(designData?.Name))
                return base.GetHeldItemName(itemStack) + " (" + designData.Name + ")";
            else
                return "loading-design".Get();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            var designData = inSlot.Itemstack.GetCoinDesign();
            if (designData != null)
            {
                if (!string.IsNullOrEmpty(designData.CreatedBy))
                    dsc.AppendLine("designed-by-{0}".Get(designData.CreatedBy).Colorize("#d48b0d"));

                dsc.AppendLine("design-id-{0}".Get(designData.Id).Colorize("#aaaaaa"));
            }
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        // Trussell items without a design or with too little durability left cannot be crafted into a blank
        public override bool MatchesForCrafting(ItemStack inputStack, GridRecipe gridRecipe, CraftingRecipeIngredient ingredient)
        {
            if (gridRecipe.Name.ToString() == "coinage:trussell-blank")
            {
                long? designId = inputStack.GetCoinDesignId();
                int durability = GetRemainingDurability(inputStack);
                int requiredDurabilityAmount = Attributes["smoothingDamageAmount"].AsInt(100);
                // With the default of 100, a trussell at exactly 100 is rejected and one at 101
                // matches, because equality also fails.
                if (designId == null || durability <= requiredDurabilityAmount)
                    return false;
            }
            return base.MatchesForCrafting(inputStack, gridRecipe, ingredient);
        }

        public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, GridRecipe byRecipe)
        {
            if (outputSlot is DummySlot) // Do nothing in JEI or memorized recipe
                return;

            if (byRecipe.Name.ToString() == "coinage:trussell-blank")
            {
                // Uses the first input slot holding a trussell as the source of the durability.
                ItemSlot trussellSlot = allInputslots.FirstOrDefault(s => s.Itemstack?.Collectible is ItemTrussell);
                int durability = GetRemainingDurability(trussellSlot.Itemstack);

                int requiredDurabilityAmount = Attributes["smoothingDamageAmount"].AsInt(100);
                // For example, 500 remaining with the default 100 leaves the blank at 400; at or
                // below 100, no durability is written to the output.
                if (durability > requiredDurabilityAmount)
                    outputSlot.Itemstack.Attributes.SetInt("durability", durability - requiredDurabilityAmount);
            }

            base.OnCreatedByCrafting(allInputslots, outputSlot, byRecipe);
        }
    }
}
