using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    /// <summary>
    /// Legacy filled ground holder, with no plank variant. Interacting with it gives the torch back
    /// and turns it into the legacy empty block. Pick block and drops are GroundFilled's, which fall
    /// back to the oak holder item, and the torch.
    /// </summary>
    public class LegacyGroundHolderFilled : GroundFilled
    {
        /// <summary>The first code part of the blocks that this class empties.</summary>
        protected virtual string FilledCode => "groundholderfilled";

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            if (block?.FirstCodePart(0) != FilledCode) return false;

            // The side, if any, is carried over: woodentorchholderfilled-east empties into
            // woodentorchholderempty-east.
            var emptyBlock = world.GetBlock(new AssetLocation("syvafen:" + block.Code.Path.Replace("filled", "empty")));
            world.BlockAccessor.SetBlock(emptyBlock.BlockId, pos);

            ItemStack torchItem = new ItemStack(world.GetBlock(new AssetLocation("torch-basic-lit-up")));
            if (!byPlayer.InventoryManager.TryGiveItemstack(torchItem))
                world.SpawnItemEntity(torchItem, pos.ToVec3d());

            world.PlaySoundAt(new AssetLocation("syvafen:sounds/planks"), pos.X, pos.Y, pos.Z, byPlayer, false, 16f, 1f);
            return true;
        }
    }
}
