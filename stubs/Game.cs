// Stand-in for the game itself: it loads the parts on one server and on one client per joined
// player, each side in its own AssemblyLoadContext, and moves time only when the host ticks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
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
            foreach (ServerPlayer other in Players) client.AddCopy(other.Entity);
            foreach (GameSide other in Clients.Values.Where(c => c != client)) other.AddCopy(player.Entity);
            Server.Logger.Notification($"{name} joins");
            return player;
        }

        /// <summary>Puts an entity, on the server and every client, at a position and view.</summary>
        public void Move(long entityId, Vec3d pos, float? yaw = null, float? pitch = null)
        {
            foreach (GameSide side in Sides)
            {
                if (!side.Entities.TryGetValue(entityId, out var entity)) continue;
                entity.Pos.SetPos(pos.X, pos.Y, pos.Z);
                entity.Pos.Yaw = yaw ?? entity.Pos.Yaw;
                entity.Pos.Pitch = pitch ?? entity.Pos.Pitch;
            }
        }

        /// <summary>A chat line goes to every player; a /command to the server's commands.</summary>
        public void Chat(ServerPlayer from, string text)
        {
            if (text.StartsWith("/")) from.SendMessage(GlobalConstants.GeneralChatGroup, $"Unknown command {text}", EnumChatType.CommandError);
            else foreach (ServerPlayer player in Players) player.SendMessage(GlobalConstants.GeneralChatGroup, $"{from.PlayerName}: {text}", EnumChatType.OthersMessage);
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

        public string PlayerUID => "uid-" + PlayerName;
        public string PlayerName { get; }
        public string LanguageCode => "en";
        public string[] Privileges { get; }
        public EntityPlayer Entity { get; internal set; }
        public PlayerInventoryManager Inventory { get; } = new PlayerInventoryManager();
        public IPlayerInventoryManager InventoryManager => Inventory;
        public bool HasPrivilege(string privilegeCode) => Privileges.Contains(privilegeCode);
        public void SendMessage(int groupId, string message, EnumChatType chatType, string data = null) => game.Output($"[chat {PlayerName}] {message}");
    }
}
