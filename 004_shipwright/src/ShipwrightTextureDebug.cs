/*
 * Adds a server chat command that switches sail texture debug collection on or off, or dumps it.
 * Each action runs on the server and is also sent to the calling player's client over a network
 * channel. Both sides call BindApi at startup to store their API and register that channel; only
 * the client attaches a packet handler. Log records events into a per-side collector only while
 * that side is enabled, keeps a capped event list, and counts events by type and by atlas index.
 * DumpToJson copies the collector under its lock and writes indented JSON into the data folder.
 * All state sits in static fields, and collectors keyed by side keep client and server data apart
 * when one process holds both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

namespace shipwright
{
    /// <summary>
    /// Field numbers are assigned implicitly from the public fields, so client and server must use
    /// this same class definition for packets to decode.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class TextureDebugNetPacket
    {
        public string action; // "on" | "off" | "dump"
        /// <summary>
        /// Filled from SendClientControl's optional argument; OnClientPacket reads only action.
        /// </summary>
        public string reason;
    }

    /// <summary>
    /// Runs on both sides: the client only binds its API and packet handler, while the server also
    /// binds its API and registers the chat command.
    /// </summary>
    public sealed class ModSystemShipwrightCommands : ModSystem
    {
        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            ShipwrightTextureDebug.BindApi(api);
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            ShipwrightTextureDebug.BindApi(api);
            // Commands exist only on the server, behind the controlserver privilege, and reach the
            // client only as packets.
            RegisterCommands(api);
        }

        private static void RegisterCommands(ICoreServerAPI api)
        {
            api.ChatCommands
                .Create("shipwright")
                .WithDescription("Shipwright commands")
                .RequiresPrivilege(Privilege.controlserver)
                .BeginSubCommand("texturedebug")
                    .WithDescription("Toggle/inspect sail texture atlas caching & baking debug")
                    .BeginSubCommand("on")
                        .WithDescription("Enable texture debug logging (server + requesting client)")
                        .HandleWith((args) =>
                        {
                            // The server flag changes at once, but the client flag changes only
                            // when the packet arrives, so the reply says "requested". If the
                            // caller is not a player, as with a console, the cast yields null and
                            // no packet is sent.
                            ShipwrightTextureDebug.SetEnabled(EnumAppSide.Server, true);
                            ShipwrightTextureDebug.SendClientControl(args?.Caller?.Player as IServerPlayer, "on");
                            ShipwrightTextureDebug.NotifyAlways(EnumAppSide.Server, "TextureDebug", "Enabled (server). Client enable requested.");
                            return TextCommandResult.Success("[shipwright] texturedebug ON (server). Client enable requested.");
                        })
                    .EndSubCommand()
                    .BeginSubCommand("off")
                        .WithDescription("Disable texture debug logging (server + requesting client)")
                        .HandleWith((args) =>
                        {
                            ShipwrightTextureDebug.SetEnabled(EnumAppSide.Server, false);
                            ShipwrightTextureDebug.SendClientControl(args?.Caller?.Player as IServerPlayer, "off");
                            ShipwrightTextureDebug.NotifyAlways(EnumAppSide.Server, "TextureDebug", "Disabled (server). Client disable requested.");
                            return TextCommandResult.Success("[shipwright] texturedebug OFF (server). Client disable requested.");
                        })
                    .EndSubCommand()
                    .BeginSubCommand("dump")
                        .WithDescription("Dump collected texture debug data to ModData/Shipwright as JSON (server + requesting client)")
                        .HandleWith((args) =>
                        {
                            // The server writes its file synchronously before the client is asked,
                            // and any I/O exception from the write escapes this handler.
                            var path = ShipwrightTextureDebug.DumpToJson(api);
                            ShipwrightTextureDebug.SendClientControl(args?.Caller?.Player as IServerPlayer, "dump");
                            ShipwrightTextureDebug.NotifyAlways(EnumAppSide.Server, "TextureDebug", "Dump written (server): " + path + ". Client dump requested.");
                            return TextCommandResult.Success("[shipwright] texturedebug dump written (server): " + path + ". Client dump requested.");
                        })
                    .EndSubCommand()
                .EndSubCommand();
        }
    }

    /// <summary>
    /// Debug collector keeps per-side state and provides dump helpers.
    /// </summary>
    public static class ShipwrightTextureDebug
    {
        /// <summary>
        /// Events and the dictionaries are changed only while LockObj is held; Enabled is read and
        /// written without the lock.
        /// </summary>
        private sealed class Collector
        {
            public bool Enabled;
            public readonly object LockObj = new object();
            /// <summary>
            /// Starts at 1024 slots and grows as needed; Log trims it to MaxEventsPerSide.
            /// </summary>
            public readonly List<LogEvent> Events = new List<LogEvent>(1024);

            public readonly Dictionary<string, int> EventCounts = new Dictionary<string, int>();
            /// <summary>
            /// Keyed by the integer "idx" value in an event's data. These counts are never trimmed
            /// with the event list.
            /// </summary>
            public readonly Dictionary<int, int> BakeCountsByIndex = new Dictionary<int, int>();
            public readonly Dictionary<int, int> CacheHitCountsByIndex = new Dictionary<int, int>();
            /// <summary>
            /// Holds the last "tex" string seen for each index; a later event overwrites it.
            /// </summary>
            public readonly Dictionary<int, string> TextureByIndex = new Dictionary<int, string>();
        }

        public sealed class LogEvent
        {
            public string timeUtc;
            public string side;
            public string type; // e.g. AtlasBake, AtlasCacheHit, ClientControl
            public string message;
            public Dictionary<string, object> data;
        }

        /// <summary>
        /// When the list passes this cap, Log drops the oldest events first.
        /// </summary>
        private const int MaxEventsPerSide = 10000;

        private static ICoreClientAPI CApi;
        private static ICoreServerAPI SApi;

        /// <summary>
        /// The null checks let BindApi run again on the same side without registering the channel a
        /// second time.
        /// </summary>
        private static IClientNetworkChannel ClientChannel;
        private static IServerNetworkChannel ServerChannel;

        // Track enabled state and collected data separately for client and server.
        private static readonly Dictionary<EnumAppSide, Collector> Collectors = new Dictionary<EnumAppSide, Collector>()
        {
            { EnumAppSide.Client, new Collector() },
            { EnumAppSide.Server, new Collector() },
        };

        /// <summary>
        /// The two type tests are independent, so a single call binds whichever side the given API
        /// reports.
        /// </summary>
        public static void BindApi(ICoreAPI api)
        {
            if (api is ICoreClientAPI clientApi)
            {
                CApi = clientApi;
                if (ClientChannel == null)
                {
                    ClientChannel = clientApi.Network.RegisterChannel("shipwright:texturedebug")
                        .RegisterMessageType<TextureDebugNetPacket>()
                        .SetMessageHandler<TextureDebugNetPacket>(OnClientPacket);
                }
            }
            if (api is ICoreServerAPI serverApi)
            {
                SApi = serverApi;
                if (ServerChannel == null)
                {
                    ServerChannel = serverApi.Network.RegisterChannel("shipwright:texturedebug")
                        .RegisterMessageType<TextureDebugNetPacket>();
                }
            }
        }

        /// <summary>
        /// Both sides are added by the static initializer, so this fallback only creates a
        /// collector for any other side value.
        /// </summary>
        private static Collector GetCollector(EnumAppSide side)
        {
            if (!Collectors.TryGetValue(side, out Collector c))
            {
                c = new Collector();
                Collectors[side] = c;
            }
            return c;
        }

        public static void SetEnabled(EnumAppSide side, bool enabled)
        {
            GetCollector(side).Enabled = enabled;
        }

        public static bool IsEnabled(EnumAppSide side)
        {
            return GetCollector(side).Enabled;
        }

        /// <summary>
        /// Returns null before BindApi has run for that side; callers use ?. so their messages are
        /// then dropped silently.
        /// </summary>
        private static ILogger GetLogger(EnumAppSide side)
        {
            if (side == EnumAppSide.Client) return CApi?.Logger;
            return SApi?.Logger;
        }

        /// <summary>
        /// Always prints to logs (useful when enabling debug via command).
        /// </summary>
        public static void NotifyAlways(EnumAppSide side, string tag, string message)
        {
            var logger = GetLogger(side);
            logger?.Notification("[shipwright:" + side + "] " + tag + ": " + message);
        }

        /// <summary>
        /// While the side is disabled, nothing is stored or printed, and the data dictionary is
        /// ignored.
        /// </summary>
        public static void Log(EnumAppSide side, string type, string message, Dictionary<string, object> data = null)
        {
            var c = GetCollector(side);
            if (!c.Enabled) return;

            var ev = new LogEvent
            {
                timeUtc = DateTime.UtcNow.ToString("o"),
                side = side.ToString(),
                type = type,
                message = message,
                data = data
            };

            lock (c.LockObj)
            {
                c.Events.Add(ev);
                // With the cap at 10000, adding event 10001 removes exactly one entry from the
                // front, so the list stays in arrival order.
                if (c.Events.Count > MaxEventsPerSide)
                {
                    c.Events.RemoveRange(0, c.Events.Count - MaxEventsPerSide);
                }

                // This counts every event ever logged on the side, including trimmed ones, so its
                // sum can exceed the list length shown in the dump.
                c.EventCounts[type] = c.EventCounts.TryGetValue(type, out int cnt) ? (cnt + 1) : 1;

                // Per-index tallies need "idx" stored as a boxed int. A long or a string under
                // that key fails the pattern, and the event then updates only the list and the
                // type count.
                if (data != null
                    && data.TryGetValue("idx", out object idxObj) && idxObj is int idx)
                {
                    if (data.TryGetValue("tex", out object texObj) && texObj is string tex)
                    {
                        c.TextureByIndex[idx] = tex;
                    }

                    if (type == "AtlasBake")
                    {
                        c.BakeCountsByIndex[idx] = c.BakeCountsByIndex.TryGetValue(idx, out int v) ? (v + 1) : 1;
                    }
                    else if (type == "AtlasCacheHit")
                    {
                        c.CacheHitCountsByIndex[idx] = c.CacheHitCountsByIndex.TryGetValue(idx, out int v) ? (v + 1) : 1;
                    }
                }
            }

            // The log line is written after the lock is released, so slow log output does not
            // block other writers.
            var logger = GetLogger(side);
            logger?.Notification("[shipwright:" + side + "] " + type + ": " + message);
        }

        public static void SendClientControl(IServerPlayer player, string action, string reason = null)
        {
            // No packet is sent without a player, or before the server channel is bound.
            if (player == null) return;
            if (ServerChannel == null) return;

            var packet = new TextureDebugNetPacket() { action = action, reason = reason };
            ServerChannel.SendPacket(packet, player);
        }

        private static void OnClientPacket(TextureDebugNetPacket pkt)
        {
            // A null packet or a null action becomes "", which matches no case; unknown actions
            // are also ignored.
            var action = pkt?.action ?? "";
            switch (action)
            {
                case "on":
                    SetEnabled(EnumAppSide.Client, true);
                    NotifyAlways(EnumAppSide.Client, "TextureDebug", "Enabled (client) via server command.");
                    // Logged after enabling so the event is recorded. The "off" branch does not
                    // log, because the side is already disabled by then.
                    Log(EnumAppSide.Client, "ClientControl", "Enabled via server command", new Dictionary<string, object>() { { "action", "on" } });
                    break;
                case "off":
                    SetEnabled(EnumAppSide.Client, false);
                    NotifyAlways(EnumAppSide.Client, "TextureDebug", "Disabled (client) via server command.");
                    break;
                case "dump":
                    // A dump needs the client API for its data path, so without it the request is
                    // dropped.
                    if (CApi != null)
                    {
                        var path = DumpToJson(CApi);
                        NotifyAlways(EnumAppSide.Client, "TextureDebug", "Dump written (client): " + path);
                        Log(EnumAppSide.Client, "ClientControl", "Dump requested via server command", new Dictionary<string, object>()
                        {
                            { "action", "dump" },
                            { "file", path }
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// The side of the given API chooses the collector, so the server command and the client
        /// packet each dump their own data.
        /// </summary>
        public static string DumpToJson(ICoreAPI api)
        {
            var side = api.Side;
            var c = GetCollector(side);

            var now = DateTime.UtcNow;

            object dump;
            // Dictionaries and the event list are copied while the lock is held, so JSON
            // serialization can run after release. The LogEvent objects and their data
            // dictionaries are not copied; both copies refer to the same objects.
            lock (c.LockObj)
            {
                dump = new
                {
                    timeUtc = now.ToString("o"),
                    side = side.ToString(),
                    modId = shipwrightCore.ModId,
                    enabled = c.Enabled,
                    maxEvents = MaxEventsPerSide,
                    runtime = new
                    {
                        apiSide = api.Side.ToString(),
                        bothSidesBound = CApi != null && SApi != null,
                        processName = Process.GetCurrentProcess().ProcessName
                    },
                    stats = new
                    {
                        eventCount = c.Events.Count,
                        eventCounts = new Dictionary<string, int>(c.EventCounts)
                    },
                    indexes = new
                    {
                        bakeCountsByIndex = new Dictionary<int, int>(c.BakeCountsByIndex),
                        cacheHitCountsByIndex = new Dictionary<int, int>(c.CacheHitCountsByIndex),
                        textureByIndex = new Dictionary<int, string>(c.TextureByIndex)
                    },
                    events = c.Events.ToArray()
                };
            }

            // The folder is made relative to the game's data path and created if it is missing.
            var dataPath = api.GetOrCreateDataPath(Path.Combine("ModData", "Shipwright"));
            Directory.CreateDirectory(dataPath);

            // The name has second resolution and includes "Server" or "Client". Two dumps from one
            // side in the same second get the same name, and the later write replaces the earlier
            // file.
            var file = "texturedebug_" + now.ToString("yyyyMMdd_HHmmss") + "_" + side + ".json";
            var fullPath = Path.Combine(dataPath, file);

            File.WriteAllText(fullPath, JsonConvert.SerializeObject(dump, Formatting.Indented));

            // Returns a short path with forward slashes for chat and log messages, not the full
            // path on disk.
            return "ModData/Shipwright/" + file;
        }
    }
}
