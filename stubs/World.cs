// Stand-in for the game itself: the collectibles a side knows, the game's own handful of content
// first, then the parts' assets.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace Stubs
{
    public partial class GameSide
    {
        public readonly List<Item> Items = new List<Item>();
        public readonly List<Block> Blocks = new List<Block>();

        void AddGameContent()
        {
            foreach (string code in new[] { "air", "rock-granite", "planks-oak", "torch-basic-lit-up" }) Add(new Block { Code = new AssetLocation(code) });
            Add(new Item { Code = new AssetLocation("stick") });
        }

        void Add(CollectibleObject collectible)
        {
            if (collectible is Block block) { block.Id = Blocks.Count; Blocks.Add(block); }
            else { collectible.Id = Items.Count + 1; Items.Add((Item)collectible); }
        }

        public CollectibleObject GetCollectible(AssetLocation code) =>
            (CollectibleObject)Items.FirstOrDefault(i => i.Code == code) ?? Blocks.FirstOrDefault(b => b.Code == code);
    }
}
