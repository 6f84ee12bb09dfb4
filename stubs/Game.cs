// Stand-in for the game itself: it loads the parts on one server and on one client per joined
// player, each side in its own AssemblyLoadContext, and moves time only when the host ticks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Server;

namespace Stubs
{
    /// <summary>A part: its folder (modinfo.json, assets/) and its built assembly.</summary>
    public record Part(string Folder, string AssemblyPath);

    public class Game
    {
        public const int StepMs = 10;
        public readonly string DataPath;
        public readonly IReadOnlyList<Part> Parts;
        public readonly Action<string> Output;
        public long ElapsedMilliseconds;
        public GameSide Server;
        public readonly List<ServerPlayer> Players = new List<ServerPlayer>();
        public readonly Dictionary<string, GameSide> Clients = new Dictionary<string, GameSide>();
        /// <summary>Land claims: the owner's name and the area's two opposite corners, both inside it.</summary>
        public readonly List<(string Owner, BlockPos Start, BlockPos End)> LandClaims = new List<(string Owner, BlockPos Start, BlockPos End)>();
        readonly Queue<Action> packets = new Queue<Action>();
        long nextEntityId = 1;

        public Game(string dataPath, IEnumerable<Part> parts, Action<string> output)
        {
            DataPath = dataPath;
            Parts = parts.ToList();
            Output = output;
        }

        public IEnumerable<GameSide> Sides => new[] { Server }.Concat(Clients.Values);

        public void Start()
        {
            Directory.CreateDirectory(DataPath);
            Server = new GameSide(this, EnumAppSide.Server, null);
            Server.Load();
        }

        public void Stop()
        {
            foreach (GameSide side in Sides) side.Dispose();
        }

        public ServerPlayer Player(string name) =>
            Players.FirstOrDefault(p => p.PlayerName == name) ?? throw new ArgumentException($"no player named {name}");

        public ServerPlayer Join(string name, string[] privileges)
        {
            if (Players.Any(p => p.PlayerName == name)) throw new ArgumentException($"{name} has joined already");
            var player = new ServerPlayer(this, name, privileges);
            player.Entity = new EntityPlayer { EntityId = nextEntityId++, Code = new AssetLocation("player"), Api = Server, Player = player };
            Server.Entities[player.Entity.EntityId] = player.Entity;
            Players.Add(player);
            var client = new GameSide(this, EnumAppSide.Client, player);
            Clients[name] = client;
            client.Load();
            foreach (Entity entity in Server.Entities.Values.ToList()) client.AddCopy(entity);
            foreach (GameSide other in Clients.Values.Where(c => c != client)) other.AddCopy(player.Entity);
            Server.Logger.Notification($"{name} joins");
            return player;
        }

        /// <summary>The server spawns an entity; each client gets its copy, which follows the server's watched attributes.</summary>
        public void Spawn(Entity entity)
        {
            entity.EntityId = nextEntityId++;
            entity.Initialize(entity.Properties, Server);
            Server.Entities[entity.EntityId] = entity;
            entity.WatchedAttributes.OnDirty = path =>
            {
                object value = entity.WatchedAttributes.Get(path);
                Queue(() =>
                {
                    foreach (GameSide client in Clients.Values)
                        if (client.Entities.TryGetValue(entity.EntityId, out var copy)) copy.WatchedAttributes.Receive(path, value);
                });
            };
            Server.Print($"entity {entity.Name} spawned at {entity.Pos.XYZ}");
            foreach (GameSide client in Clients.Values) client.AddCopy(entity);
        }

        public void Despawn(Entity entity)
        {
            foreach (GameSide side in Sides)
                if (side.Entities.Remove(entity.EntityId, out var removed)) removed.Alive = false;
            Server.Print($"entity {entity.Name} is gone");
        }

        /// <summary>Puts an entity, on the server and every client, at a position and view.</summary>
        public void Move(long entityId, Vec3d pos, float? yaw = null, float? pitch = null)
        {
            foreach (GameSide side in Sides)
            {
                if (!side.Entities.TryGetValue(entityId, out var entity)) continue;
                // Every side changes at once, with no physics, collision or network delay as in
                // the game.
                entity.Pos.SetPos(pos.X, pos.Y, pos.Z);
                entity.Pos.Yaw = yaw ?? entity.Pos.Yaw;
                entity.Pos.Pitch = pitch ?? entity.Pos.Pitch;
            }
        }

        /// <summary>A chat line goes to every player; a /command to the server's commands.</summary>
        public void Chat(ServerPlayer from, string text)
        {
            if (text.StartsWith("/"))
            {
                string[] words = text.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                TextCommandResult result = words.Length > 0 && Server.Commands.TryGetValue(words[0], out var command)
                    ? command.Run(from, words, 1) : TextCommandResult.Error($"Unknown command {text}");
                from.SendMessage(GlobalConstants.GeneralChatGroup, result.StatusMessage,
                    result.Status == EnumCommandStatus.Success ? EnumChatType.CommandSuccess : EnumChatType.CommandError);
            }
            else foreach (ServerPlayer player in Players) player.SendMessage(GlobalConstants.GeneralChatGroup, $"{from.PlayerName}: {text}", EnumChatType.OthersMessage);
        }

        /// <summary>Right-click with the held item on a block face (or the air, without one): the block's own
        /// interaction first, else the held item's, on the player's client and then on the server.</summary>
        public void Use(ServerPlayer player, BlockSelection blockSel)
        {
            GameSide client = Clients[player.PlayerName];
            // Client and server run one after the other inside this call, with no packet between
            // them; in the game the client sends the interaction to the server.
            foreach ((GameSide side, IPlayer byPlayer) in new (GameSide, IPlayer)[] { (client, client.Player), (Server, player) })
            {
                if (blockSel != null && side.GetBlock(blockSel.Position).OnBlockInteractStart(side, byPlayer, blockSel)) continue;
                ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
                var handling = EnumHandHandling.NotHandled;
                slot.Itemstack?.Collectible.OnHeldInteractStart(slot, byPlayer.Entity, blockSel, null, true, ref handling);
                if (handling != EnumHandHandling.NotHandled) slot.Itemstack?.Collectible.OnHeldInteractStop(0, slot, byPlayer.Entity, blockSel, null);
            }
        }

        /// <summary>Right-click on an entity: on one of its attachment slots, the attached item's interaction;
        /// else the held item's, and if that doesn't handle it, the entity's own; on the client and then the server.</summary>
        public void Use(ServerPlayer player, long entityId, string slotName)
        {
            GameSide client = Clients[player.PlayerName];
            foreach ((GameSide side, IPlayer byPlayer) in new (GameSide, IPlayer)[] { (client, client.Player), (Server, player) })
            {
                if (!side.Entities.TryGetValue(entityId, out var entity)) throw new ArgumentException($"no entity {entityId}");
                Vec3d hit = entity.Pos.XYZ.Add(0, entity.SelectionHeight / 2, 0);
                if (slotName != null)
                {
                    var attachable = entity.GetBehavior<EntityBehaviorAttachable>();
                    attachable.Interact(Array.IndexOf(attachable.SlotNames, slotName), byPlayer.Entity, hit);
                    continue;
                }
                ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
                var handling = EnumHandHandling.NotHandled;
                slot.Itemstack?.Collectible.OnHeldInteractStart(slot, byPlayer.Entity, null, new EntitySelection { Entity = entity, HitPosition = hit }, true, ref handling);
                if (handling == EnumHandHandling.NotHandled) entity.OnInteract(byPlayer.Entity, slot, hit, EnumInteractMode.Interact);
            }
        }

        /// <summary>The player attaches the held item to a named slot of an entity, or takes it off again.</summary>
        public string Attach(ServerPlayer player, long entityId, string slotName, bool attach)
        {
            var attachable = Server.Entities[entityId].GetBehavior<EntityBehaviorAttachable>() ?? throw new ArgumentException($"entity {entityId} takes no attachments");
            int index = Array.IndexOf(attachable.SlotNames, slotName);
            if (index < 0) throw new ArgumentException($"entity {entityId} has no slot {slotName}");
            if (attach) return attachable.TryAttach(index, player.Inventory.ActiveHotbarSlot, player.Entity) ? "attached" : "not attached";
            ItemStack taken = attachable.TryDetach(index, player.Entity);
            if (taken != null && (!player.Inventory.TryGiveItemstack(taken) || taken.StackSize > 0)) Server.SpawnItemEntity(taken, Server.Entities[entityId].Pos.XYZ);
            return taken != null ? "detached" : "not detached";
        }

        /// <summary>Crafts the first grid recipe of that name whose ingredients the player's hotbar holds: each ingredient
        /// of the pattern from its own slot, asking the slot's collectible; the output's collectible is told before the inputs are used up.</summary>
        public string Craft(ServerPlayer player, string recipeName)
        {
            GridRecipe[] recipes = Server.GridRecipes.Where(r => r.Name.ToString() == recipeName || r.Name.Path == recipeName).ToArray();
            if (recipes.Length == 0) throw new ArgumentException($"no recipe {recipeName}");
            string outputCode = null, missing = null;
            List<(ItemSlot Slot, string Key, CraftingRecipeIngredient Ingredient)> used = null;
            GridRecipe recipe = recipes.FirstOrDefault(r => (used = FindIngredients(player, r, out outputCode, out missing)) != null);
            if (recipe == null) return missing;
            var output = new ItemSlot { Itemstack = new ItemStack(Server.GetCollectible(new AssetLocation(outputCode)), recipe.Output.Quantity) };
            if (recipe.CopyAttributesFrom != null) output.Itemstack.Attributes = used.First(u => u.Key == recipe.CopyAttributesFrom).Slot.Itemstack.Attributes.Clone();
            output.Itemstack.Collectible.OnCreatedByCrafting(used.Select(u => u.Slot).ToArray(), output, recipe);
            foreach ((ItemSlot slot, _, CraftingRecipeIngredient ingredient) in used)
            {
                if (!ingredient.IsTool) slot.TakeOut(ingredient.Quantity);
                else if (slot.Itemstack.Collectible.GetMaxDurability(slot.Itemstack) > 0)
                    slot.Itemstack.Collectible.SetDurability(slot.Itemstack, slot.Itemstack.Collectible.GetRemainingDurability(slot.Itemstack) - 1);
            }
            string made = output.Itemstack.ToString();
            if (!player.Inventory.TryGiveItemstack(output.Itemstack) || output.Itemstack.StackSize > 0) Server.SpawnItemEntity(output.Itemstack, player.Entity.Pos.XYZ);
            return $"{player.PlayerName} crafts {made}";
        }

        private static List<(ItemSlot Slot, string Key, CraftingRecipeIngredient Ingredient)> FindIngredients(ServerPlayer player, GridRecipe recipe, out string outputCode, out string missing)
        {
            var used = new List<(ItemSlot Slot, string Key, CraftingRecipeIngredient Ingredient)>();
            outputCode = recipe.Output.Code.ToString();
            missing = null;
            foreach (string key in recipe.IngredientPattern.Select(c => c.ToString()).Where(recipe.Ingredients.ContainsKey))
            {
                CraftingRecipeIngredient ingredient = recipe.Ingredients[key];
                string wildcard = null;
                // Any unused, non-empty hotbar slot may supply an ingredient, in any order; the
                // pattern's layout is not checked, unlike the game's crafting grid, where each
                // ingredient must sit where the pattern puts it.
                ItemSlot slot = player.Inventory.Hotbar.FirstOrDefault(s => !s.Empty && !used.Any(u => u.Slot == s)
                    && ingredient.Matches(s.Itemstack, out wildcard) && s.Itemstack.Collectible.MatchesForCrafting(s.Itemstack, recipe, ingredient));
                if (slot == null)
                {
                    missing = $"{player.PlayerName} has nothing that {recipe.Name} takes as {ingredient.Code}";
                    return null;
                }
                if (ingredient.Name != null) outputCode = outputCode.Replace("{" + ingredient.Name + "}", wildcard);
                used.Add((slot, key, ingredient));
            }
            return used;
        }

        /// <summary>Moves the stack in one hotbar slot onto another: into an empty slot whole, else as the sink's collectible merges it.</summary>
        public string Merge(ServerPlayer player, int from, int to)
        {
            ItemSlot source = player.Inventory.Hotbar[from], sink = player.Inventory.Hotbar[to];
            if (source.Empty) return "nothing to move";
            if (sink.Empty)
            {
                sink.Itemstack = source.TakeOut(source.StackSize);
                return "moved";
            }
            var op = new ItemStackMergeOperation(Server, source.StackSize) { SourceSlot = source, SinkSlot = sink };
            sink.Itemstack.Collectible.TryMergeStacks(op);
            return $"merged {op.MovedQuantity}";
        }

        /// <summary>The player drops from the held stack; each side's collectible hears of it, then the server lets it fall.</summary>
        public void Drop(ServerPlayer player, int quantity)
        {
            GameSide client = Clients[player.PlayerName];
            var handling = EnumHandling.PassThrough;
            foreach ((GameSide side, IPlayer byPlayer) in new (GameSide, IPlayer)[] { (client, client.Player), (Server, player) })
            {
                ItemSlot held = byPlayer.InventoryManager.ActiveHotbarSlot;
                handling = EnumHandling.PassThrough;
                held.Itemstack?.Collectible.OnHeldDropped(side, byPlayer, held, quantity, ref handling);
            }
            ItemSlot slot = player.Inventory.ActiveHotbarSlot;
            if (!slot.Empty && handling != EnumHandling.PreventDefault) Server.SpawnItemEntity(slot.TakeOut(quantity), player.Entity.Pos.XYZ);
        }

        /// <summary>The player breaks a block: it turns to air and its drops go to the player, or fall where it stood.</summary>
        public void Break(ServerPlayer player, BlockPos pos)
        {
            ItemStack[] drops = Server.GetBlock(pos).GetDrops(Server, pos, player, 1);
            Server.SetBlock(0, pos);
            foreach (ItemStack drop in drops.Where(d => d != null && d.StackSize > 0))
            {
                string given = drop.ToString();
                // Drops go straight into the inventory, and only what doesn't fit falls as an item
                // entity; the game spawns broken blocks' drops in the world for the player to pick
                // up.
                if (player.Inventory.TryGiveItemstack(drop)) Output($"{player.PlayerName} gets {given}");
                if (drop.StackSize > 0) Server.SpawnItemEntity(drop, pos.ToVec3d());
            }
        }

        /// <summary>Copies each client's view of its own hotbar and of attached items from the server's, where they differ.</summary>
        public void Sync()
        {
            foreach (Entity entity in Server.Entities.Values)
            {
                if (entity.GetBehavior<EntityBehaviorAttachable>() is not { } truth) continue;
                foreach (GameSide client in Clients.Values)
                {
                    if (client.Entities.TryGetValue(entity.EntityId, out var copy) && copy.GetBehavior<EntityBehaviorAttachable>() is { } mirror)
                        for (int i = 0; i < truth.Slots.Length; i++)
                            if (truth.Slots[i].Itemstack?.ToString() != mirror.Slots[i].Itemstack?.ToString())
                                mirror.Slots[i].Itemstack = truth.Slots[i].Empty ? null : client.CopyOf(truth.Slots[i].Itemstack);
                }
            }
            foreach (GameSide client in Clients.Values)
            {
                PlayerInventoryManager truth = client.Owner.Inventory, copy = client.OwnInventory;
                copy.ActiveHotbarSlotNumber = truth.ActiveHotbarSlotNumber;
                for (int i = 0; i < truth.Hotbar.Length; i++)
                {
                    ItemStack stack = truth.Hotbar[i].Itemstack;
                    if (stack?.ToString() != copy.Hotbar[i].Itemstack?.ToString())
                        copy.Hotbar[i].Itemstack = stack == null ? null : client.CopyOf(stack);
                }
            }
        }

        internal void Queue(Action delivery) => packets.Enqueue(delivery);

        /// <summary>Advances time in steps: timers of every side, held keys, then the packets sent.</summary>
        public void Tick(int ms)
        {
            for (int done = 0; done < ms; done += StepMs)
            {
                ElapsedMilliseconds += Math.Min(StepMs, ms - done);
                foreach (GameSide side in Sides.ToList()) side.RunTimers();
                while (packets.Count > 0) packets.Dequeue()();
                Sync();
            }
        }
    }

    public class ServerPlayer : IServerPlayer
    {
        readonly Game game;
        public ServerPlayer(Game game, string name, string[] privileges)
        {
            this.game = game;
            PlayerName = name;
            Privileges = privileges;
        }

        /// <summary>
        /// Made from the name, whereas the game's player UID is not derived from the player's name.
        /// </summary>
        public string PlayerUID => "uid-" + PlayerName;
        public string PlayerName { get; }
        /// <summary>
        /// Always English here, whatever language the player's client uses.
        /// </summary>
        public string LanguageCode => "en";
        public string[] Privileges { get; }
        public EntityPlayer Entity { get; internal set; }
        public PlayerInventoryManager Inventory { get; } = new PlayerInventoryManager();
        public IPlayerInventoryManager InventoryManager => Inventory;
        /// <summary>
        /// Checks only the list given on joining; the game works privileges out from the player's
        /// role and the privileges granted to them.
        /// </summary>
        public bool HasPrivilege(string privilegeCode) => Privileges.Contains(privilegeCode);
        /// <summary>
        /// Only prints the line to the host's output; the group, chat type and data are ignored,
        /// whereas the game delivers the message to that chat group on the player's client.
        /// </summary>
        public void SendMessage(int groupId, string message, EnumChatType chatType, string data = null) => game.Output($"[chat {PlayerName}] {message}");
    }
}
