// Stand-in for the game itself: what a side's world holds. The game's own handful of content, the
// parts' item and block types (variant groups expanded) and grid recipes, the placed blocks, land
// claims, configs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Stubs
{
    public partial class GameSide : IBlockAccessor, ILandClaimAPI
    {
        public readonly List<Item> Items = new List<Item>();
        public readonly List<Block> Blocks = new List<Block>();
        public List<GridRecipe> GridRecipes { get; private set; } = new List<GridRecipe>();
        readonly Dictionary<string, Type> classes = new Dictionary<string, Type>();
        readonly Dictionary<BlockPos, int> placed = new Dictionary<BlockPos, int>();

        public void RegisterItemClass(string className, Type itemType) => classes["item:" + className] = itemType;
        public void RegisterBlockClass(string blockClassName, Type blockType) => classes["block:" + blockClassName] = blockType;

        void AddGameContent()
        {
            foreach (string code in new[] { "air", "rock-granite", "planks-oak", "planks-birch", "torch-basic-lit-up" })
                Add(new Block { Code = new AssetLocation(code), SideSolid = Enumerable.Repeat(code.StartsWith("rock") || code.StartsWith("planks"), 6).ToArray() });
            foreach (string code in new[] { "stick", "clay-blue", "ingot-copper" }) Add(new Item { Code = new AssetLocation(code) });
            RegisterEntityBehaviorClass("attachable", typeof(Vintagestory.GameContent.EntityBehaviorAttachable));
        }

        void Add(CollectibleObject collectible)
        {
            collectible.SetApi(this);
            if (collectible is Block block) { block.Id = Blocks.Count; Blocks.Add(block); }
            else { collectible.Id = Items.Count + 1; Items.Add((Item)collectible); }
        }

        public CollectibleObject GetCollectible(AssetLocation code) =>
            (CollectibleObject)Items.FirstOrDefault(i => i.Code == code) ?? Blocks.FirstOrDefault(b => b.Code == code);

        static JToken Prop(JObject json, string name) => json.GetValue(name, StringComparison.OrdinalIgnoreCase);

        /// <summary>One item or block type: a collectible for each combination of its variant groups' states.</summary>
        void LoadType(string domain, string file, bool isBlock)
        {
            var json = JObject.Parse(File.ReadAllText(file));
            var variants = new List<VariantDictionary> { new VariantDictionary() };
            // Every combination of states becomes a collectible, since allowedVariants and
            // skipVariants in the file are not read here as they are in the game.
            foreach (JToken group in Prop(json, "variantgroups") ?? new JArray())
            {
                variants = variants.SelectMany(v => group["states"].Select(state =>
                {
                    var next = new VariantDictionary();
                    foreach (var pair in v) next.Add(pair.Key, pair.Value);
                    next.Add((string)group["code"], (string)state);
                    return next;
                })).ToList();
            }
            string className = (string)Prop(json, "class");
            foreach (VariantDictionary variant in variants)
            {
                Type type = isBlock ? typeof(Block) : typeof(Item);
                if (className != null && !classes.TryGetValue((isBlock ? "block:" : "item:") + className, out type))
                {
                    Logger.Error($"{file}: no {(isBlock ? "block" : "item")} class {className} is registered");
                    type = isBlock ? typeof(Block) : typeof(Item);
                }
                var collectible = (CollectibleObject)Activator.CreateInstance(type);
                collectible.Code = new AssetLocation(domain, string.Join("-", new[] { (string)Prop(json, "code") }.Concat(variant.Values)));
                collectible.Variant = variant;
                collectible.MaxStackSize = (int?)Prop(json, "maxStackSize") ?? 64;
                collectible.Attributes = new JsonObject(Prop(json, "attributes"));
                collectible.CollectibleBehaviors = MakeBehaviors(collectible, Prop(json, "behaviors"));
                collectible.Durability = (int?)Prop(json, "durability") ?? 0;
                foreach (var texture in (JObject)Prop(json, "textures") ?? new JObject())
                    collectible.Textures[texture.Key] = texture.Value.ToObject<CompositeTexture>();
                if (collectible is Block block && Prop(json, "sideSolid") is JObject solid)
                    block.SideSolid = BlockFacing.ALLFACES.Select(f => (bool?)Prop(solid, f.Code) ?? (bool?)Prop(solid, "all") ?? true).ToArray();
                else if (collectible is Block solidBlock) solidBlock.SideSolid = Enumerable.Repeat(true, 6).ToArray();
                Add(collectible);
            }
        }

        void LoadAssets(Part part)
        {
            string assets = Path.Combine(part.Folder, "assets");
            if (!Directory.Exists(assets)) return;
            foreach (string domainDir in Directory.GetDirectories(assets))
            {
                string domain = Path.GetFileName(domainDir);
                IEnumerable<string> Files(string folder) =>
                    Directory.Exists(Path.Combine(domainDir, folder)) ? Directory.GetFiles(Path.Combine(domainDir, folder), "*.json").OrderBy(f => f) : new string[0];
                foreach (string file in Files("itemtypes")) LoadType(domain, file, false);
                foreach (string file in Files("blocktypes")) LoadType(domain, file, true);
                foreach (string file in Files("entities")) LoadEntityType(domain, file);
                foreach (string file in Side == EnumAppSide.Server ? Files(Path.Combine("recipes", "grid")) : new string[0])
                {
                    JToken json = JToken.Parse(File.ReadAllText(file));
                    foreach (JToken recipe in json is JArray array ? array : new JArray(json))
                    {
                        var gridRecipe = recipe.ToObject<GridRecipe>();
                        gridRecipe.Name = new AssetLocation(domain, (string)recipe["name"] ?? "recipes/grid/" + Path.GetFileName(file));
                        gridRecipe.Attributes = recipe["attributes"] == null ? null : new JsonObject(recipe["attributes"]);
                        GridRecipes.Add(gridRecipe);
                    }
                }
                string lang = Path.Combine(domainDir, "lang", "en.json");
                // Only the English file is loaded, whatever language is set, whereas the game also
                // loads the file for the current language.
                if (File.Exists(lang)) Vintagestory.API.Config.Lang.Load(domain, lang);
            }
        }

        // ---- the world's blocks: the server's are the truth, and each change reaches every client ----

        public IBlockAccessor BlockAccessor => this;
        public Block GetBlock(BlockPos pos) => Blocks[placed.TryGetValue(pos, out int id) ? id : 0];
        public Block GetBlock(AssetLocation code) => Blocks.FirstOrDefault(b => b.Code == code);
        public Item GetItem(AssetLocation code) => Items.FirstOrDefault(i => i.Code == code);

        public void SetBlock(int blockId, BlockPos pos)
        {
            // A server change is written straight into every side's block map, where the game
            // would send it to clients over the network. A change made on a client stays on that
            // client.
            foreach (GameSide side in Side == EnumAppSide.Server ? Game.Sides : new[] { this })
            {
                if (blockId == 0) side.placed.Remove(pos);
                else side.placed[pos.Copy()] = blockId;
            }
        }

        // ---- land claims: a player may build only where no other player's claim reaches ----

        public ILandClaimAPI Claims => this;

        public bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag)
        {
            static bool Between(int value, int a, int b) => value >= Math.Min(a, b) && value <= Math.Max(a, b);
            // Only the claim owner's name is compared, and accessFlag goes only into the message.
            // The game also honours access granted on the claim to other players and groups.
            var claim = Game.LandClaims.FirstOrDefault(c => c.Owner != player?.PlayerName
                && Between(pos.X, c.Start.X, c.End.X) && Between(pos.Y, c.Start.Y, c.End.Y) && Between(pos.Z, c.Start.Z, c.End.Z));
            if (claim.Owner == null) return true;
            Print($"{player?.PlayerName} may not {accessFlag} at {pos}: the land is claimed by {claim.Owner}");
            return false;
        }

        public void SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null)
        {
            // No entity is spawned here and the stack is only printed, and only on the server,
            // whereas the game puts an item entity into the world.
            if (Side == EnumAppSide.Server) Print($"item entity {itemstack} dropped at {position}");
        }

        /// <summary>
        /// Plays nothing and ignores range, pitch and volume, printing a line where the game would
        /// play the sound to nearby players.
        /// </summary>
        public void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1) =>
            Print($"sound {location} at {posx},{posy},{posz}");

        public void PlaySoundFor(AssetLocation location, IPlayer forPlayer, bool randomizePitch = true, float range = 32, float volume = 1) =>
            Print($"sound {location} for {forPlayer.PlayerName}");

        // ---- configs under ModConfig/ ----

        public T LoadModConfig<T>(string filename)
        {
            string path = Path.Combine(GetOrCreateDataPath("ModConfig"), filename);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
        }

        public void StoreModConfig<T>(T jsonSerializeableData, string filename)
        {
            string path = Path.Combine(GetOrCreateDataPath("ModConfig"), filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
        }
    }
}
