using System.Collections.Generic;
using System.IO;
using System.Linq;
using Coinage.Classes.Enums;
using Coinage.Database;
using Coinage.Database.Entities;
using Coinage.Extensions;
using Coinage.Items;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace Coinage
{
    /// <summary>
    /// The part's start. It registers the item classes and keeps the coin shapes and designs: the
    /// server in its database, a client in a cache that it fills by asking the server.
    /// </summary>
    public class CoinageModSystem : ModSystem
    {
        public const string CreateCoinPrivilege = "createcoin";

        /// <summary>This side's instance, for the item stack extensions.</summary>
        internal static CoinageModSystem Instance { get; private set; }

        /// <summary>
        /// Asks the server for the shape or design with this id.
        /// </summary>
        [ProtoContract]
        public class CoinDataRequest
        {
            [ProtoMember(1)]
            public bool Design { get; set; }

            [ProtoMember(2)]
            public long Id { get; set; }
        }

        private ICoreServerAPI _sapi;
        private IClientNetworkChannel _clientChannel;
        private IServerNetworkChannel _serverChannel;
        private CoinageDatabase _database;
        private readonly Dictionary<long, CoinShape> _shapes = BuiltInShapes().ToDictionary(shape => shape.Id);
        private readonly Dictionary<long, CoinDesign> _designs = new();
        private readonly HashSet<(bool, long)> _requested = new();

        /// <summary>
        /// -6, -5, -4: round small, medium, large; -3, -2, -1: square small, medium, large.
        /// </summary>
        private static IEnumerable<CoinShape> BuiltInShapes()
        {
            float centre = (CoinShape.GridSize - 1) / 2f, radius = CoinShape.GridSize / 2f;
            string round = string.Concat(Enumerable.Range(0, CoinShape.GridSize * CoinShape.GridSize).Select(i =>
            {
                float dx = i % CoinShape.GridSize - centre, dy = i / CoinShape.GridSize - centre;
                return dx * dx + dy * dy <= radius * radius ? 'x' : '.';
            }));
            string square = new('x', CoinShape.GridSize * CoinShape.GridSize);
            foreach (CoinSize size in new[] { CoinSize.Small, CoinSize.Medium, CoinSize.Large })
            {
                yield return new CoinShape { Id = -6 + (int)size, Name = $"Round ({size.ToString().ToLowerInvariant()})", Size = size, Outline = round };
                yield return new CoinShape { Id = -3 + (int)size, Name = $"Square ({size.ToString().ToLowerInvariant()})", Size = size, Outline = square };
            }
        }

        public override void Start(ICoreAPI api)
        {
            Instance = this;
            api.RegisterItemClass("ItemPlanchet", typeof(ItemPlanchet));
            api.RegisterItemClass("ItemPunch", typeof(ItemPunch));
            api.RegisterItemClass("ItemTrussell", typeof(ItemTrussell));
            api.RegisterItemClass("ItemCoin", typeof(ItemCoin));
            api.RegisterItemClass("ItemAnvilDie", typeof(ItemAnvilDie));
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            _sapi = api;
            api.Permissions.RegisterPrivilege(CreateCoinPrivilege, "Create coin shapes and designs");
            _database = new CoinageDatabase(Path.Combine(api.GetOrCreateDataPath("ModData"), "coinage.db"));
            _serverChannel = api.Network.RegisterChannel("coinage")
                .RegisterMessageType<CoinDataRequest>()
                .RegisterMessageType<CoinShape>()
                .RegisterMessageType<CoinDesign>()
                .SetMessageHandler<CoinDataRequest>(OnDataRequested)
                .SetMessageHandler<CoinShape>(OnShapeSaved)
                .SetMessageHandler<CoinDesign>(OnDesignSaved);
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            _clientChannel = api.Network.RegisterChannel("coinage")
                .RegisterMessageType<CoinDataRequest>()
                .RegisterMessageType<CoinShape>()
                .RegisterMessageType<CoinDesign>()
                .SetMessageHandler<CoinShape>(shape => _shapes[shape.Id] = shape)
                .SetMessageHandler<CoinDesign>(design => _designs[design.Id] = design);
        }

        /// <summary>
        /// The privilege is registered on the server; a client sees the privileges that the server
        /// gave its player.
        /// </summary>
        public bool CanPlayerCreateCoin(IPlayer player) => player.HasPrivilege(CreateCoinPrivilege);

        public CoinShape GetCoinShape(long id) => Lookup(_shapes, false, id, () => _database.GetShape(id));

        public CoinDesign GetCoinDesign(long id) => Lookup(_designs, true, id, () => _database.GetDesign(id));

        /// <summary>
        /// The server reads its database once per id. A client asks the server once for an id it
        /// lacks and has null until the answer comes.
        /// </summary>
        private T Lookup<T>(Dictionary<long, T> cache, bool design, long id, System.Func<T> load) where T : class
        {
            if (cache.TryGetValue(id, out T found)) return found;
            if (_sapi != null)
            {
                found = load();
                if (found != null) cache[id] = found;
                return found;
            }
            if (_requested.Add((design, id))) _clientChannel?.SendPacket(new CoinDataRequest { Design = design, Id = id });
            return null;
        }

        internal void SaveShape(CoinShape shape) => _clientChannel.SendPacket(shape);

        internal void SaveDesign(CoinDesign design) => _clientChannel.SendPacket(design);

        private void OnDataRequested(IServerPlayer fromPlayer, CoinDataRequest request)
        {
            if (request.Design && GetCoinDesign(request.Id) is { } design) _serverChannel.SendPacket(design, fromPlayer);
            else if (!request.Design && GetCoinShape(request.Id) is { } shape) _serverChannel.SendPacket(shape, fromPlayer);
        }

        /// <summary>
        /// A new shape or design needs the privilege and a name; otherwise the player is told why.
        /// </summary>
        private bool MayCreate(IServerPlayer player, string name)
        {
            string refusal = !CanPlayerCreateCoin(player) ? "no-coin-permission" : string.IsNullOrWhiteSpace(name) ? "coin-name-empty" : null;
            if (refusal != null) player.SendMessage(GlobalConstants.GeneralChatGroup, refusal.Get(), EnumChatType.CommandError);
            return refusal == null;
        }

        /// <summary>
        /// A player's new shape (or design, below) is stored under a new id, written onto the blank
        /// tool in the player's active slot, and sent back.
        /// </summary>
        private void OnShapeSaved(IServerPlayer fromPlayer, CoinShape shape)
        {
            if (!MayCreate(fromPlayer, shape.Name)) return;
            shape.Name = shape.Name.Trim();
            shape.CreatedBy = fromPlayer.PlayerName;
            shape.Id = _database.InsertShape(shape);
            _shapes[shape.Id] = shape;
            WriteOntoBlank<ItemPunch>(fromPlayer, "coinShape", shape.Id);
            _serverChannel.SendPacket(shape, fromPlayer);
        }

        private void OnDesignSaved(IServerPlayer fromPlayer, CoinDesign design)
        {
            if (!MayCreate(fromPlayer, design.Name)) return;
            design.Name = design.Name.Trim();
            design.CreatedBy = fromPlayer.PlayerName;
            design.Id = _database.InsertDesign(design);
            _designs[design.Id] = design;
            WriteOntoBlank<ItemTrussell>(fromPlayer, "coinDesign", design.Id);
            _serverChannel.SendPacket(design, fromPlayer);
        }

        private static void WriteOntoBlank<TItem>(IServerPlayer player, string attribute, long id)
        {
            ItemSlot slot = player.InventoryManager.ActiveHotbarSlot;
            if (slot.Itemstack?.Collectible is not TItem || slot.Itemstack.Attributes.HasAttribute(attribute)) return;
            slot.Itemstack.Attributes.SetLong(attribute, id);
            slot.MarkDirty();
        }

        public override void Dispose() => _database?.Dispose();
    }
}
