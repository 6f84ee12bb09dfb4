// Stand-in for the game itself: one side (the server, or one player's client) with its API, world,
// events, network channels and input. The parts' ModSystems run against it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Newtonsoft.Json;
using ProtoBuf;
using ProtoBuf.Meta;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Stubs
{
    public partial class GameSide : ICoreServerAPI, ICoreClientAPI, IServerWorldAccessor, IClientWorldAccessor,
        IServerEventAPI, IClientEventAPI, IServerNetworkAPI, IClientNetworkAPI, IInputAPI, ILogger, IChatCommandApi, IModLoader, IPermissionManager, ITesselatorAPI, IRenderAPI
    {
        /// <summary>How far a client sees other players' entities.</summary>
        public const double TrackingRange = 128;

        public readonly Game Game;
        public EnumAppSide Side { get; }
        /// <summary>The client's own player; null on the server.</summary>
        public readonly ServerPlayer Owner;
        public readonly List<ModSystem> Systems = new List<ModSystem>();
        public readonly Dictionary<long, Entity> Entities = new Dictionary<long, Entity>();
        /// <summary>The client's copy of its own player's hotbar, made from the server's.</summary>
        public readonly PlayerInventoryManager OwnInventory = new PlayerInventoryManager();
        readonly Dictionary<string, ClientPlayer> views = new Dictionary<string, ClientPlayer>();

        public GameSide(Game game, EnumAppSide side, ServerPlayer owner)
        {
            Game = game;
            Side = side;
            Owner = owner;
            if (owner == null) return;
            Atlas = new TextureAtlas(this, "entity");
            ItemAtlas = new TextureAtlas(this, "item");
            DisplayAtlas = new BlockTextureAtlas(this);
        }

        public string Name => Owner == null ? "server" : "client " + Owner.PlayerName;
        public void Print(string text) => Game.Output($"[{Name}] {text}");

        // ---- loading, in the game's order ----

        public void Load()
        {
            var context = new AssemblyLoadContext(Name);
            foreach (Part part in Game.Parts)
            {
                var info = JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(Path.Combine(part.Folder, "modinfo.json")));
                var mod = new Mod { Info = info, Logger = new ModLogger(this, info.ModID) };
                Assembly assembly = context.LoadFromAssemblyPath(Path.GetFullPath(part.AssemblyPath));
                foreach (Type type in assembly.GetTypes().Where(t => typeof(ModSystem).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    var system = (ModSystem)Activator.CreateInstance(type);
                    system.Mod = mod;
                    if (system.ShouldLoad(Side)) Systems.Add(system);
                }
            }
            // Systems start in the order they were found; ExecuteOrder is not consulted here,
            // unlike the game, which sorts mod systems by it before calling them.
            foreach (ModSystem system in Systems) system.StartPre(this);
            foreach (ModSystem system in Systems) system.Start(this);
            AddGameContent();
            foreach (Part part in Game.Parts) LoadAssets(part);
            if (Side == EnumAppSide.Client)
            {
                GridRecipes = Game.Server.GridRecipes.ToList();
                foreach (var block in Game.Server.placed) placed[block.Key] = block.Value;
            }
            foreach (CollectibleObject collectible in Items.Concat<CollectibleObject>(Blocks)) collectible.OnLoaded(this);
            // AssetsLoaded is never called in this stub, unlike the game, which calls it on each
            // system after assets load and before AssetsFinalize.
            foreach (ModSystem system in Systems) system.AssetsFinalize(this);
            foreach (ModSystem system in Systems)
            {
                if (Side == EnumAppSide.Server) system.StartServerSide(this);
                else system.StartClientSide(this);
            }
        }

        public void Dispose()
        {
            foreach (ModSystem system in Systems) system.Dispose();
        }

        // ---- ICoreAPI ----

        IWorldAccessor ICoreAPI.World => this;
        IServerWorldAccessor ICoreServerAPI.World => this;
        IClientWorldAccessor ICoreClientAPI.World => this;
        IEventAPI ICoreAPI.Event => this;
        IServerEventAPI ICoreServerAPI.Event => this;
        IClientEventAPI ICoreClientAPI.Event => this;
        IServerNetworkAPI ICoreServerAPI.Network => this;
        IClientNetworkAPI ICoreClientAPI.Network => this;
        IInputAPI ICoreClientAPI.Input => this;
        public ILogger Logger => this;

        public void Log(string level, string message, params object[] args) =>
            Print($"{level}: {(args.Length > 0 ? string.Format(message, args) : message)}");

        public string GetOrCreateDataPath(string foldername) => Directory.CreateDirectory(Path.Combine(Game.DataPath, foldername)).FullName;

        public IModLoader ModLoader => this;
        public T GetModSystem<T>() where T : ModSystem => Systems.OfType<T>().FirstOrDefault();

        public IPermissionManager Permissions => this;
        /// <summary>
        /// Nothing is registered in this stub, unlike the game, which records the privilege so that
        /// it can be granted.
        /// </summary>
        public void RegisterPrivilege(string code, string shortDescription, bool adminAutoGrant = true) { }

        /// <summary>The client's open dialogs, the last opened last.</summary>
        public readonly List<GuiDialog> Dialogs = new List<GuiDialog>();
        public void ShowChatMessage(string message) => Game.Output($"[chat {Owner.PlayerName}] {message}");

        // ---- meshing: the plain item mesh is a square card, front and back ----

        public ITesselatorAPI Tesselator => this;
        public IRenderAPI Render => this;
        public ITexPositionSource GetTextureSource(Item item) => new AtlasTextureSource(ItemAtlas, item.Textures.ToDictionary(t => t.Key, t => t.Value.Base));
        public int Uploads;

        /// <summary>
        /// No GPU upload happens here: the stub only counts the call in Uploads and wraps the mesh
        /// data in a reference.
        /// </summary>
        public MultiTextureMeshRef UploadMultiTextureMesh(MeshData data)
        {
            Uploads++;
            return new MultiTextureMeshRef(data);
        }

        public void TesselateItem(Item item, out MeshData modeldata, ITexPositionSource texSource)
        {
            modeldata = new MeshData { TextureId = texSource[item.Textures.Keys.FirstOrDefault() ?? ""]?.atlasTextureId ?? 0 };
            foreach (int[] corners in new[] { new[] { 0, 1, 2, 0, 2, 3 }, new[] { 0, 2, 1, 0, 3, 2 } })
            {
                int first = modeldata.VerticesCount;
                foreach ((float x, float y) in new[] { (0f, 0f), (1f, 0f), (1f, 1f), (0f, 1f) }) modeldata.AddVertex(x, y, 0.5f, x, y);
                foreach (int corner in corners) modeldata.AddIndex(first + corner);
            }
        }

        public readonly Dictionary<string, ChatCommand> Commands = new Dictionary<string, ChatCommand>();
        public IChatCommandApi ChatCommands => this;
        public IChatCommand Create(string name) => Commands[name] = new ChatCommand(null);

        // ---- world ----

        public long ElapsedMilliseconds => Game.ElapsedMilliseconds;
        public IClientPlayer Player => Owner == null ? null : View(Owner);
        public IPlayer[] AllOnlinePlayers => Owner == null ? Game.Players.ToArray() : Game.Players.Select(View).ToArray();

        internal ClientPlayer View(ServerPlayer player) => views.TryGetValue(player.PlayerUID, out var view) ? view : views[player.PlayerUID] = new ClientPlayer(this, player);

        /// <summary>This side's stack of the same collectible, quantity and attributes.</summary>
        public ItemStack CopyOf(ItemStack stack) => new ItemStack(GetCollectible(stack.Collectible.Code), stack.StackSize) { Attributes = stack.Attributes.Clone() };

        /// <summary>On a client, an entity is loaded only within tracking range of its own player.</summary>
        public bool IsLoaded(Entity entity) =>
            Owner == null || entity.EntityId == Owner.Entity.EntityId || entity.Pos.XYZ.DistanceTo(Owner.Entity.Pos.XYZ) <= TrackingRange;

        /// <summary>
        /// Only entities are traced, and blockSelection is left as passed in, unlike the game,
        /// which also selects the nearest block along the ray.
        /// </summary>
        public void RayTraceForSelection(Vec3d fromPos, Vec3d toPos, ref BlockSelection blockSelection, ref EntitySelection entitySelection)
        {
            Entity nearest = null;
            double best = double.MaxValue;
            foreach (Entity entity in Entities.Values.Where(e => e.Alive && IsLoaded(e)))
            {
                double? t = entity.Intersect(fromPos, toPos);
                if (t != null && t < best) { best = t.Value; nearest = entity; }
            }
            if (nearest != null)
            {
                var hit = new Vec3d(fromPos.X + (toPos.X - fromPos.X) * best, fromPos.Y + (toPos.Y - fromPos.Y) * best, fromPos.Z + (toPos.Z - fromPos.Z) * best);
                entitySelection = new EntitySelection { Entity = nearest, HitPosition = hit };
            }
        }

        // ---- events: tick listeners and callbacks ----

        class Timer
        {
            public long Id, Due;
            public int Interval;
            public Action<float> Handler;
            public bool Repeat;
        }

        readonly List<Timer> timers = new List<Timer>();
        long nextTimerId = 1;

        long AddTimer(Action<float> handler, int interval, int delay, bool repeat)
        {
            var timer = new Timer { Id = nextTimerId++, Handler = handler, Interval = interval, Due = Game.ElapsedMilliseconds + delay, Repeat = repeat };
            timers.Add(timer);
            return timer.Id;
        }

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0) =>
            AddTimer(onGameTick, millisecondInterval, millisecondInterval + initialDelayOffsetMs, true);

        public long RegisterCallback(Action<float> onDelayedCallback, int millisecondDelay) => AddTimer(onDelayedCallback, millisecondDelay, millisecondDelay, false);

        /// <summary>Runs what is due by now; a timer added while running waits for the next step.</summary>
        internal void RunTimers()
        {
            foreach (Timer timer in timers.Where(t => t.Due <= Game.ElapsedMilliseconds).ToList())
            {
                if (!timers.Contains(timer)) continue;
                if (timer.Repeat) timer.Due += Math.Max(Game.StepMs, timer.Interval);
                else timers.Remove(timer);
                // The handler is given the nominal interval in seconds, here at least one step,
                // not the measured time since its last run as in the game.
                timer.Handler(Math.Max(timer.Interval, Game.StepMs) / 1000f);
            }
            RepeatHeldKeys();
            foreach ((ItemSlot slot, EntityAgent entity) in Owner == null
                ? Game.Players.Select(p => (p.Inventory.ActiveHotbarSlot, (EntityAgent)p.Entity)).ToList()
                : new List<(ItemSlot, EntityAgent)> { (OwnInventory.ActiveHotbarSlot, (EntityAgent)Entities[Owner.Entity.EntityId]) })
                slot.Itemstack?.Collectible.OnHeldIdle(slot, entity);
        }

        // ---- network ----

        readonly Dictionary<string, Channel> channels = new Dictionary<string, Channel>();

        Channel GetChannel(string name) => channels.TryGetValue(name, out var channel) ? channel : channels[name] = new Channel(this, name);
        IServerNetworkChannel IServerNetworkAPI.RegisterChannel(string channelName) => GetChannel(channelName);
        IClientNetworkChannel IClientNetworkAPI.RegisterChannel(string channelName) => GetChannel(channelName);

        /// <summary>Serializes a message now and hands it to the other side's channel when packets are delivered.</summary>
        internal void Send(GameSide to, string channelName, object message, ServerPlayer from)
        {
            var stream = new MemoryStream();
            Serializer.NonGeneric.Serialize(stream, message);
            byte[] bytes = stream.ToArray();
            string typeName = message.GetType().FullName;
            Game.Queue(() =>
            {
                if (!to.channels.TryGetValue(channelName, out var channel) || !channel.Types.TryGetValue(typeName, out var type))
                {
                    to.Logger.Error($"Got a {typeName} on channel {channelName}, which is not registered here");
                    return;
                }
                object received = RuntimeTypeModel.Default.Deserialize(new MemoryStream(bytes), null, type);
                if (channel.Handlers.TryGetValue(typeName, out var handler)) handler(from, received);
            });
        }

        class Channel : IServerNetworkChannel, IClientNetworkChannel
        {
            readonly GameSide side;
            readonly string name;
            public readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
            public readonly Dictionary<string, Action<ServerPlayer, object>> Handlers = new Dictionary<string, Action<ServerPlayer, object>>();

            public Channel(GameSide side, string name) { this.side = side; this.name = name; }

            void Register<T>() => Types[typeof(T).FullName] = typeof(T);
            IServerNetworkChannel IServerNetworkChannel.RegisterMessageType<T>() { Register<T>(); return this; }
            IClientNetworkChannel IClientNetworkChannel.RegisterMessageType<T>() { Register<T>(); return this; }

            IServerNetworkChannel IServerNetworkChannel.SetMessageHandler<T>(NetworkClientMessageHandler<T> handler)
            {
                Handlers[typeof(T).FullName] = (from, message) => handler(from, (T)message);
                return this;
            }

            IClientNetworkChannel IClientNetworkChannel.SetMessageHandler<T>(NetworkServerMessageHandler<T> handler)
            {
                Handlers[typeof(T).FullName] = (from, message) => handler((T)message);
                return this;
            }

            public void SendPacket<T>(T message) => side.Send(side.Game.Server, name, message, side.Owner);

            public void SendPacket<T>(T message, params IServerPlayer[] players)
            {
                foreach (IServerPlayer player in players) side.Send(side.Game.Clients[player.PlayerName], name, message, null);
            }

            public void BroadcastPacket<T>(T message, params IServerPlayer[] exceptPlayers)
            {
                foreach (ServerPlayer player in side.Game.Players.Where(p => !exceptPlayers.Contains(p))) SendPacket(message, player);
            }
        }

        // ---- input ----

        class HotKey
        {
            public GlKeys Key;
            public bool Alt, Ctrl, Shift;
            public ActionConsumable<KeyCombination> Handler;
            public long NextRepeat = long.MaxValue;
        }

        readonly Dictionary<string, HotKey> hotkeys = new Dictionary<string, HotKey>();
        public bool[] KeyboardKeyState { get; } = new bool[(int)GlKeys.LastKey];

        public void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.CharacterControls, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false) =>
            hotkeys[hotkeyCode] = new HotKey { Key = key, Alt = altPressed, Ctrl = ctrlPressed, Shift = shiftPressed };

        public void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler) => hotkeys[hotkeyCode].Handler = handler;

        bool Down(GlKeys key) => KeyboardKeyState[(int)key];

        /// <summary>A hotkey is pressed while its key is down with the modifiers that it asks for.</summary>
        bool IsPressed(HotKey hotkey) => KeyboardKeyState[(int)hotkey.Key]
            && (!hotkey.Ctrl || Down(GlKeys.ControlLeft)) && (!hotkey.Shift || Down(GlKeys.ShiftLeft)) && (!hotkey.Alt || Down(GlKeys.AltLeft));

        public bool IsHotKeyPressed(string hotkeyCode) => hotkeys.TryGetValue(hotkeyCode, out var hotkey) && IsPressed(hotkey);

        void Fire(HotKey hotkey)
        {
            hotkey.NextRepeat = Game.ElapsedMilliseconds + 500;
            hotkey.Handler?.Invoke(new KeyCombination());
        }

        /// <summary>The player presses or releases a key; a press fires the hotkeys that it completes.</summary>
        public void Key(GlKeys key, bool down)
        {
            KeyboardKeyState[(int)key] = down;
            foreach (EntityAgent agent in new[] { Owner.Entity, Entities[Owner.Entity.EntityId] })
            {
                agent.Controls.CtrlKey = Down(GlKeys.ControlLeft);
                agent.Controls.Sneak = Down(GlKeys.ShiftLeft);
            }
            foreach (HotKey hotkey in hotkeys.Values)
            {
                if (!IsPressed(hotkey)) hotkey.NextRepeat = long.MaxValue;
                else if (down && hotkey.Key == key) Fire(hotkey);
            }
        }

        void RepeatHeldKeys()
        {
            foreach (HotKey hotkey in hotkeys.Values.Where(h => h.NextRepeat <= Game.ElapsedMilliseconds && IsPressed(h)).ToList()) Fire(hotkey);
        }
    }

    /// <summary>A player as one client sees it: its entity is that client's copy, while loaded.</summary>
    public class ClientPlayer : IClientPlayer
    {
        readonly GameSide side;
        public readonly ServerPlayer Of;
        public ClientPlayer(GameSide side, ServerPlayer of) { this.side = side; Of = of; }

        public string PlayerUID => Of.PlayerUID;
        public string PlayerName => Of.PlayerName;
        public bool HasPrivilege(string privilegeCode) => Of.HasPrivilege(privilegeCode);
        public IPlayerInventoryManager InventoryManager => Of == side.Owner ? side.OwnInventory : Of.InventoryManager;

        public EntityPlayer Entity =>
            side.Entities.TryGetValue(Of.Entity.EntityId, out var copy) && side.IsLoaded(copy) ? (EntityPlayer)copy : null;
    }

    class ModLogger : ILogger
    {
        readonly GameSide side;
        readonly string modId;
        public ModLogger(GameSide side, string modId) { this.side = side; this.modId = modId; }
        public void Log(string level, string message, params object[] args) => side.Log(level, $"[{modId}] {message}", args);
    }
}
