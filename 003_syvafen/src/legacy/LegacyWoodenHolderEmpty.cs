using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    /// <summary>
    /// Legacy empty wall holder, one block for each side. A lit torch fills it into the legacy
    /// filled block of the same side. It drops the oak holder item, as the legacy ground holder does.
    /// </summary>
    class LegacyWoodenHolderEmpty : LegacyGroundHolderEmpty
    {
        /// <summary>The first code part of the blocks that this class fills.</summary>
        protected virtual string EmptyCode => "woodentorchholderempty";

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;

            if (slot?.Itemstack?.Collectible?.Code?.Path == "torch-basic-lit-up" &&
                block?.FirstCodePart(0) == EmptyCode)
            {
                // The side is carried over: woodentorchholderempty-east fills into
                // woodentorchholderfilled-east.
                var filledBlock = world.GetBlock(new AssetLocation("syvafen:" + block.Code.Path.Replace("empty", "filled")));

                if (filledBlock != null)
                {
                    world.BlockAccessor.SetBlock(filledBlock.BlockId, pos);
                    slot.TakeOut(1);
                    world.PlaySoundAt(new AssetLocation("syvafen:sounds/planks"), pos.X, pos.Y, pos.Z, byPlayer, false, 16f, 1f);
                }
                else
                {
                    world.Logger.Warning("NDL-WoodenTorchHolders: Could not resolve filled holder block.");
                }

                return true;
            }

            return false;
        }
    }
}
