/*
 * Lets a player hand the item in their active hotbar slot to another player they are looking at,
 * with both players holding R. On the client, changes to the R hotkey are sent to the server as
 * "HandToHandState", and pressing R ray-traces 4 blocks ahead to send a "HandToHandRequest" or a
 * "HandToHandNoTarget". The server records who is holding R and rebroadcasts that state as
 * "HandToHandAnimBroadcast" so each client starts or stops the arm animation. For a request, the
 * server checks the pair cooldown, the sender cooldown, the one-transfer-per-hold rule and the
 * holding state, in that order, before moving items. Every packet is a NetworkMessage: a type
 * string plus a JSON body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.API.Common.Entities;
using System.Text.Json;

namespace HandToHandMod
{
    /// <summary>
    /// Server settings read from HandToHandConfig.json. The string properties ending in Comment are
    /// written into the file next to the options they describe; only the bool properties steer
    /// behavior.
    /// </summary>
    public class HandToHandConfig
    {
        public string AllowGiveWithoutReceiverHoldingComment { get; set; } = "If true, allows giving items without the receiver holding R.";
        /// <summary>
        /// When true, only the sender's hold is checked and the receiver's R state is ignored.
        /// </summary>
        public bool AllowGiveWithoutReceiverHolding { get; set; } = false;
        public string ShowLogsInChatComment { get; set; } = "If false, no log or notification messages will be shown in chat.";
        /// <summary>
        /// Master switch: TrySendMessageOnce returns early when it is false, and every message site
        /// checks it alongside its own option.
        /// </summary>
        public bool ShowLogsInChat { get; set; } = true;
        public string DetailedLogOptionsComment { get; set; } = "These options only apply if ShowLogsInChat is true. Each option toggles a specific log message.";
        public bool ShowPairCooldownActive { get; set; } = true;
        public bool ShowCooldownActive { get; set; } = true;
        public bool ShowTargetNotFound { get; set; } = true;
        public bool ShowSenderNotHoldingR { get; set; } = true;
        public bool ShowTargetNotHoldingR { get; set; } = true;
        public bool ShowTransferSuccessReceived { get; set; } = true;
        public bool ShowNoSpace { get; set; } = true;
        public bool ShowNoTargetMessage { get; set; } = true;
    }

    /// <summary>
    /// ProtoBuf carries only these two strings. MessageType picks the handler branch, and
    /// JsonContent is parsed with JsonDocument; handlers drop a message whose content is empty or
    /// whitespace.
    /// </summary>
    [ProtoContract]
    public class NetworkMessage
    {
        [ProtoMember(1)]
        public string MessageType { get; set; } = "";

        [ProtoMember(2)]
        public string JsonContent { get; set; } = "";
    }

    public class HandToHandMod : ModSystem
    {
        private IClientNetworkChannel? clientChannel = null;
        private IServerNetworkChannel? serverChannel = null;
        private ICoreClientAPI? capi = null;
        private ICoreServerAPI? serverApi = null;

        /// <summary>
        /// Server view of each player's last reported hold state. A missing UID counts as not
        /// holding.
        /// </summary>
        private Dictionary<string, bool> serverPlayersHoldingR = new Dictionary<string, bool>();
        /// <summary>
        /// Last language key sent per pair. TrySendMessageOnce uses it to suppress repeats until
        /// the key changes or the pair is cleared when R is released.
        /// </summary>
        private Dictionary<(string, string), string> lastMessageForPair = new Dictionary<(string, string), string>();
        /// <summary>
        /// Ordered (sender, receiver) pairs that already got a transfer outcome, success or
        /// failure, during the current hold.
        /// </summary>
        private HashSet<(string, string)> completedTransferPairs = new HashSet<(string, string)>();
        /// <summary>
        /// Whether the no-target notice was already sent during the current hold. It is reset to
        /// false when R is released.
        /// </summary>
        private Dictionary<string, bool> noTargetMessageSent = new Dictionary<string, bool>();
        /// <summary>
        /// Previous hotkey state on the client, so that only changes are sent.
        /// </summary>
        private bool lastRState = false;
        private bool isAnimatingLocal = false;
        /// <summary>
        /// Per-UID client flags for whose animation this client has started, including the local
        /// player's own.
        /// </summary>
        private Dictionary<string, bool> clientPlayerAnimating = new Dictionary<string, bool>();
        /// <summary>
        /// Last broadcast hold state per UID. ReassertAnimations reads it to start animations that
        /// failed earlier.
        /// </summary>
        private Dictionary<string, bool> clientIsHoldingR = new Dictionary<string, bool>();

        private HandToHandConfig modConfig = new HandToHandConfig();
        private string ConfigFilePath = "";
        /// <summary>
        /// Server time of each sender's last successful give, in World.ElapsedMilliseconds.
        /// </summary>
        private Dictionary<string, long> lastGiveTime = new Dictionary<string, long>();
        /// <summary>
        /// Last successful trade per ordered pair. Both orders are stamped on success, so either
        /// direction is blocked.
        /// </summary>
        private Dictionary<(string, string), long> lastPairTradeTime = new Dictionary<(string, string), long>();

        /// <summary>
        /// Also used as the interval of the ReassertAnimations tick listener.
        /// </summary>
        private const int GIVE_COOLDOWN_MS = 1000;
        /// <summary>
        /// With 3, the entity lookup runs up to four times: the first call plus three retries.
        /// </summary>
        private const int MAX_ANIM_RETRIES = 3;
        private const float RETRY_DELAY = 0.2f;
        private const int PAIR_TRADE_COOLDOWN_MS = 2000;

        public override void StartClientSide(ICoreClientAPI api)
        {
            capi = api ?? throw new ArgumentNullException(nameof(api));

            // R with no modifiers. Ctrl is read separately from the raw keyboard state in
            // OnHandToHandKey.
            capi.Input.RegisterHotKey(
                "handtohand",
                "Hand to Hand",
                GlKeys.R,
                HotkeyType.GUIOrOtherControls,
                shiftPressed: false,
                ctrlPressed: false,
                altPressed: false
            );

            capi.Input.SetHotKeyHandler(
                "handtohand",
                (KeyCombination hotkey) =>
                {
                    // Returning true marks the key press as handled.
                    OnHandToHandKey(capi);
                    return true;
                }
            );

            clientChannel = capi.Network
                .RegisterChannel("handtohand")
                .RegisterMessageType<NetworkMessage>()
                .SetMessageHandler<NetworkMessage>(OnClientReceivePacket);

            // Polls every 50 ms, so a hold or release reaches the server and the local animation
            // within about one tick.
            capi.Event.RegisterGameTickListener(dt =>
            {
                bool currentRState = capi.Input.KeyboardKeyState[(int)GlKeys.R];
                UpdateRState(capi, currentRState);
            }, 50);

            // Every 1000 ms, restarts animations for players broadcast as holding whose animation
            // flag is off, for example when their entity was not loaded while the broadcast
            // retries ran.
            capi.Event.RegisterGameTickListener(ReassertAnimations, GIVE_COOLDOWN_MS);
        }

        /// <summary>
        /// Only starts animations; stopping happens through broadcasts.
        /// </summary>
        private void ReassertAnimations(float dt)
        {
            if (capi == null) return;

            foreach (var kvp in clientIsHoldingR)
            {
                string playerUID = kvp.Key;
                bool isHoldingR = kvp.Value;

                if (isHoldingR)
                {
                    // A missing entry counts as not animating.
                    if (!clientPlayerAnimating.TryGetValue(playerUID, out bool isCurrentlyAnimating) || !isCurrentlyAnimating)
                    {
                        IPlayer? otherPlayer = capi.World.AllOnlinePlayers.FirstOrDefault(p => p.PlayerUID == playerUID);
                        var otherEntity = otherPlayer?.Entity as EntityPlayer;
                        if (otherEntity != null)
                        {
                            StartHoldAnimation(otherEntity);
                            clientPlayerAnimating[playerUID] = true;
                        }
                    }
                }
            }
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            serverApi = api;
            // Resolves to <data>/ModConfig/HandToHandConfig.json. The config loads before the
            // channel is registered, so the handlers see it.
            ConfigFilePath = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "HandToHandConfig.json");
            LoadConfig();

            // The channel name and message type must match the client registration for packets to
            // arrive.
            serverChannel = api.Network
                .RegisterChannel("handtohand")
                .RegisterMessageType<NetworkMessage>()
                .SetMessageHandler<NetworkMessage>(HandleServerPacket);
        }

        /// <summary>
        /// An existing file is parsed; a null result falls back to defaults, and read or parse
        /// errors are swallowed, leaving the defaults. Properties missing from an older file keep
        /// their initializer values. A missing file is written with defaults so it can be edited.
        /// </summary>
        private void LoadConfig()
        {
            if (!string.IsNullOrEmpty(ConfigFilePath) && File.Exists(ConfigFilePath))
            {
                try
                {
                    string json = File.ReadAllText(ConfigFilePath);
                    modConfig = System.Text.Json.JsonSerializer.Deserialize<HandToHandConfig>(json) ?? new HandToHandConfig();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                SaveConfig();
            }
        }

        private void SaveConfig()
        {
            // Does nothing before StartServerSide has set the path.
            if (string.IsNullOrEmpty(ConfigFilePath)) return;
            try
            {
                var opts = new JsonSerializerOptions { WriteIndented = true };
                string json = System.Text.Json.JsonSerializer.Serialize(modConfig, opts);
                // Creates the ModConfig folder first, so the write does not fail on a fresh
                // install.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath) ?? string.Empty);
                File.WriteAllText(ConfigFilePath, json);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Edge-triggered: it acts only when the hotkey state differs from lastRState. Pressing R
        /// (false to true) sends IsHoldingR true once and starts the local animation; further ticks
        /// while holding send nothing; releasing sends false and stops the animation.
        /// </summary>
        private void UpdateRState(ICoreClientAPI api, bool currentRState)
        {
            bool isHotkeyPressed = api.Input.IsHotKeyPressed("handtohand");
            if (isHotkeyPressed != lastRState)
            {
                lastRState = isHotkeyPressed;
                // The server ignores this PlayerUID and uses the sending connection's UID instead.
                var payload = new { PlayerUID = api.World.Player.PlayerUID, IsHoldingR = isHotkeyPressed };
                var json = System.Text.Json.JsonSerializer.Serialize(payload);
                SendClientMessage("HandToHandState", json);

                EntityPlayer? entity = api.World.Player?.Entity;
                if (entity != null)
                {
                    // The isAnimatingLocal checks keep one press from starting the animation twice
                    // or stopping one that never started.
                    if (isHotkeyPressed && !isAnimatingLocal)
                    {
                        StartHoldAnimation(entity);
                        isAnimatingLocal = true;
                        clientPlayerAnimating[api.World.Player.PlayerUID] = true;
                    }
                    else if (!isHotkeyPressed && isAnimatingLocal)
                    {
                        StopHoldAnimation(entity);
                        isAnimatingLocal = false;
                        clientPlayerAnimating[api.World.Player.PlayerUID] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only animation broadcasts are handled; other types are ignored. If a broadcast arrives
        /// for the local player, the flag already set in UpdateRState prevents a second start.
        /// </summary>
        private void OnClientReceivePacket(NetworkMessage msg)
        {
            if (msg == null) return;
            if (string.IsNullOrWhiteSpace(msg.JsonContent)) return;

            var msgType = msg.MessageType;
            if (msgType == "HandToHandAnimBroadcast")
            {
                using (var doc = JsonDocument.Parse(msg.JsonContent))
                {
                    string playerUID = doc.RootElement.GetProperty("PlayerUID").GetString() ?? "";
                    bool isHoldingR = doc.RootElement.GetProperty("IsHoldingR").GetBoolean();
                    // Stored before the attempt, so ReassertAnimations can retry later if the
                    // entity is not found now.
                    clientIsHoldingR[playerUID] = isHoldingR;
                    AttemptStartOrStopAnimationFromBroadcast(playerUID, isHoldingR, retries: MAX_ANIM_RETRIES);
                }
            }
        }

        /// <summary>
        /// If the player's entity is not available yet, the method reschedules itself with a 0
        /// delay and one fewer retry. Starting at MAX_ANIM_RETRIES it runs at 3, 2, 1 and 0, then
        /// gives up. Once the entity is found, it acts only when the requested state and the
        /// animating flag disagree.
        /// </summary>
        private void AttemptStartOrStopAnimationFromBroadcast(string playerUID, bool isHoldingR, int retries)
        {
            if (capi == null) return;
            IPlayer? otherPlayer = capi.World.AllOnlinePlayers.FirstOrDefault(p => p.PlayerUID == playerUID);
            var otherEntity = otherPlayer?.Entity as EntityPlayer;

            if (otherEntity == null)
            {
                if (retries > 0)
                {
                    capi.Event.RegisterCallback((float dtCallback) =>
                    {
                        AttemptStartOrStopAnimationFromBroadcast(playerUID, isHoldingR, retries - 1);
                    }, 0);
                }
            }
            else
            {
                bool currentlyAnimating = clientPlayerAnimating.TryGetValue(playerUID, out var isAnim) && isAnim;
                if (isHoldingR && !currentlyAnimating)
                {
                    StartHoldAnimation(otherEntity);
                    clientPlayerAnimating[playerUID] = true;
                }
                else if (!isHoldingR && currentlyAnimating)
                {
                    StopHoldAnimation(otherEntity);
                    clientPlayerAnimating[playerUID] = false;
                }
            }
        }

        private void OnHandToHandKey(ICoreClientAPI api)
        {
            // Only left Ctrl counts. When it is held, the whole stack is offered instead of a
            // single item.
            bool ctrlPressed = api.Input.KeyboardKeyState[(int)GlKeys.ControlLeft];

            IClientPlayer player = api.World.Player;
            // Starts at eye height; if LocalEyePos is null, the ray starts at the feet.
            Vec3d reachStart = player.Entity.Pos.XYZ.Add(0, player.Entity.LocalEyePos?.Y ?? 0, 0);
            Vec3d reachEnd = reachStart.AheadCopy(4.0, player.Entity.Pos.Pitch, player.Entity.Pos.Yaw);

            BlockSelection? targetedBlock = null;
            EntitySelection? targetedEntitySel = null;
            api.World.RayTraceForSelection(reachStart, reachEnd, ref targetedBlock, ref targetedEntitySel);

            var targetEntity = targetedEntitySel?.Entity;
            if (targetEntity is EntityPlayer targetPlayer)
            {
                // Maps the hit entity back to its player to get the UID, and skips the local
                // player.
                IPlayer? otherPlayer = api.World.AllOnlinePlayers
                    .FirstOrDefault(p => p.Entity == targetPlayer);
                if (otherPlayer != null && otherPlayer.PlayerUID != player.PlayerUID)
                {
                    var reqPayload = new { PlayerUID = otherPlayer.PlayerUID, CtrlPressed = ctrlPressed };
                    var reqJson = System.Text.Json.JsonSerializer.Serialize(reqPayload);
                    SendClientMessage("HandToHandRequest", reqJson);
                    return;
                }
            }

            // Reached when nothing was hit, the hit entity is not a player, or it is the local
            // player.
            var noTargetPayload = new { PlayerUID = api.World.Player.PlayerUID };
            var noTargetJson = System.Text.Json.JsonSerializer.Serialize(noTargetPayload);
            SendClientMessage("HandToHandNoTarget", noTargetJson);
        }

        /// <summary>
        /// Dispatches on MessageType; unknown types fall through and are ignored. The sender's
        /// identity always comes from fromPlayer, not from the payload.
        /// </summary>
        private void HandleServerPacket(IServerPlayer fromPlayer, NetworkMessage msg)
        {
            if (msg == null) return;
            if (string.IsNullOrWhiteSpace(msg.JsonContent)) return;

            var msgType = msg.MessageType;

            if (msgType == "HandToHandState")
            {
                using (var doc = JsonDocument.Parse(msg.JsonContent))
                {
                    string playerUID = fromPlayer.PlayerUID;
                    bool isHoldingR = doc.RootElement.GetProperty("IsHoldingR").GetBoolean();
                    serverPlayersHoldingR[playerUID] = isHoldingR;

                    // Releasing R clears every pair involving this player and resets the no-target
                    // flag, so the next hold can transfer and show notices again.
                    if (!isHoldingR)
                    {
                        ClearCompletedTransfersForPlayer(playerUID);
                        noTargetMessageSent[playerUID] = false;
                    }
                    else
                    {
                        if (!noTargetMessageSent.ContainsKey(playerUID))
                        {
                            noTargetMessageSent[playerUID] = false;
                        }
                    }

                    // Rebroadcast with the server-side UID so every client updates the animation
                    // for this player.
                    var broadcastPayload = new { PlayerUID = playerUID, IsHoldingR = isHoldingR };
                    var broadcastJson = System.Text.Json.JsonSerializer.Serialize(broadcastPayload);
                    var m = new NetworkMessage { MessageType = "HandToHandAnimBroadcast", JsonContent = broadcastJson };
                    serverChannel?.BroadcastPacket(m);
                }
            }
            else if (msgType == "HandToHandRequest")
            {
                using (var doc = JsonDocument.Parse(msg.JsonContent))
                {
                    string targetUID = doc.RootElement.GetProperty("PlayerUID").GetString() ?? "";
                    bool ctrlPressed = doc.RootElement.GetProperty("CtrlPressed").GetBoolean();

                    string fromUID = fromPlayer.PlayerUID;
                    var pairKey = (fromUID, targetUID);
                    var targetPlayer = serverApi?.World.AllOnlinePlayers.OfType<IServerPlayer>().FirstOrDefault(p => p.PlayerUID == targetUID);

                    bool senderHoldingR = serverPlayersHoldingR.TryGetValue(fromUID, out var senderHolding) && senderHolding;
                    bool targetHoldingR = targetPlayer != null &&
                                          serverPlayersHoldingR.TryGetValue(targetUID, out var tH) && tH;
                    // serverApi is set in StartServerSide, the only place this handler is
                    // registered.
                    var currentTime = serverApi.World.ElapsedMilliseconds;

                    // Example: A gives to B at 5000 ms, which stamps (A,B) and (B,A). A request
                    // from B to A at 6500 ms is 1500 ms later, under 2000, so it is refused with
                    // paircooldown; at 7000 ms it passes this check.
                    if (lastPairTradeTime.TryGetValue(pairKey, out var lastPairTrade))
                    {
                        if (currentTime - lastPairTrade < PAIR_TRADE_COOLDOWN_MS)
                        {
                            if (modConfig.ShowLogsInChat && modConfig.ShowPairCooldownActive)
                            {
                                TrySendMessageOnce(fromPlayer, pairKey, "handtohand:paircooldown", targetPlayer?.PlayerName);
                            }
                            return;
                        }
                    }
                    var reversePairKey = (targetUID, fromUID);
                    if (lastPairTradeTime.TryGetValue(reversePairKey, out var lastReversePairTrade))
                    {
                        if (currentTime - lastReversePairTrade < PAIR_TRADE_COOLDOWN_MS)
                        {
                            if (modConfig.ShowLogsInChat && modConfig.ShowPairCooldownActive)
                            {
                                // The notice is keyed by the forward pair, so its suppression
                                // matches the message sent for the forward check.
                                TrySendMessageOnce(fromPlayer, pairKey, "handtohand:paircooldown", targetPlayer?.PlayerName);
                            }
                            return;
                        }
                    }

                    // Per-sender and independent of the target. A gives to B at 5000 ms, then
                    // tries C at 5800 ms: 800 is under 1000, so the request is refused.
                    if (lastGiveTime.TryGetValue(fromUID, out var lastGive) && (currentTime - lastGive) < GIVE_COOLDOWN_MS)
                    {
                        if (modConfig.ShowLogsInChat && modConfig.ShowCooldownActive)
                            TrySendMessageOnce(fromPlayer, pairKey, "handtohand:cooldown");
                        return;
                    }

                    // A pair already served during the current hold is ignored while both still
                    // hold the key (only the sender, with AllowGiveWithoutReceiverHolding on);
                    // releasing the key on either side clears the pair through
                    // ClearCompletedTransfersForPlayer, so one press gives at most one transfer.
                    if (completedTransferPairs.Contains(pairKey) && senderHoldingR && (targetHoldingR || modConfig.AllowGiveWithoutReceiverHolding))
                    {
                        return;
                    }

                    // Checked after the cooldowns; the target is null when that player is no
                    // longer online.
                    if (targetPlayer == null)
                    {
                        if (modConfig.ShowLogsInChat && modConfig.ShowTargetNotFound)
                            TrySendMessageOnce(fromPlayer, pairKey, "handtohand:targetnotfound");
                        return;
                    }

                    if (!modConfig.AllowGiveWithoutReceiverHolding)
                    {
                        if (!senderHoldingR)
                        {
                            if (modConfig.ShowLogsInChat && modConfig.ShowSenderNotHoldingR)
                                TrySendMessageOnce(fromPlayer, pairKey, "handtohand:sendernotholding");
                            return;
                        }

                        // This notice goes to the target and names the sender, prompting the
                        // target to hold R.
                        if (!targetHoldingR)
                        {
                            if (modConfig.ShowLogsInChat && modConfig.ShowTargetNotHoldingR)
                                TrySendMessageOnce(targetPlayer, pairKey, "handtohand:targetnotholding", fromPlayer.PlayerName);
                            return;
                        }
                    }
                    else
                    {
                        if (!senderHoldingR)
                        {
                            if (modConfig.ShowLogsInChat && modConfig.ShowSenderNotHoldingR)
                                TrySendMessageOnce(fromPlayer, pairKey, "handtohand:sendernotholding");
                            return;
                        }
                    }

                    bool success = TryTransferItem(fromPlayer, targetPlayer, ctrlPressed);
                    if (success)
                    {
                        if (modConfig.ShowLogsInChat && modConfig.ShowTransferSuccessReceived)
                        {
                            TrySendMessageOnce(targetPlayer, pairKey, "handtohand:transfersuccess", fromPlayer.PlayerName);
                        }
                        // The successful pair is marked so that repeated requests during the same
                        // hold do nothing.
                        completedTransferPairs.Add(pairKey);
                        lastGiveTime[fromUID] = serverApi.World.ElapsedMilliseconds;
                        var thisTrade = serverApi.World.ElapsedMilliseconds;
                        // Both orders get the same timestamp, so either player waits 2000 ms
                        // before trading with the other again.
                        lastPairTradeTime[pairKey] = thisTrade;
                        lastPairTradeTime[(targetUID, fromUID)] = thisTrade;
                    }
                    else
                    {
                        if (modConfig.ShowLogsInChat && modConfig.ShowNoSpace)
                        {
                            TrySendMessageOnce(fromPlayer, pairKey, "handtohand:nospace", targetPlayer.PlayerName);
                        }
                        // A failure also marks the pair, so a full inventory produces one nospace
                        // notice and no retries until someone releases R. No cooldown is stamped
                        // in this case.
                        completedTransferPairs.Add(pairKey);
                    }
                }
            }
            else if (msgType == "HandToHandNoTarget")
            {
                using (var doc = JsonDocument.Parse(msg.JsonContent))
                {
                    string playerUID = fromPlayer.PlayerUID;
                    // The notice is sent at most once per hold; the State branch resets the flag
                    // when R is released.
                    if (!noTargetMessageSent.TryGetValue(playerUID, out var sent) || !sent)
                    {
                        if (modConfig.ShowLogsInChat && modConfig.ShowNoTargetMessage)
                        {
                            var noTargetPlayer = serverApi?.World.AllOnlinePlayers.OfType<IServerPlayer>().FirstOrDefault(p => p.PlayerUID == playerUID);
                            if (noTargetPlayer != null)
                            {
                                string msgText = Localize(noTargetPlayer, "handtohand:notarget");
                                noTargetPlayer.SendMessage(GlobalConstants.GeneralChatGroup, msgText, EnumChatType.Notification);
                            }
                        }
                        noTargetMessageSent[playerUID] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for an empty slot. Without Ctrl, or with a stack of 1, one item is taken;
        /// with Ctrl, the whole stack is taken. A partial give counts as failure, so the caller
        /// reports nospace and starts no cooldowns.
        /// </summary>
        private bool TryTransferItem(IServerPlayer fromPlayer, IServerPlayer targetPlayer, bool ctrlPressed)
        {
            var fromInv = fromPlayer.InventoryManager.ActiveHotbarSlot;
            if (fromInv.Empty) return false;

            int amount = 1;
            if (ctrlPressed && fromInv.StackSize > 1)
            {
                amount = fromInv.StackSize;
            }

            // The stack is taken out before the give attempt. On failure, or when only part of it
            // fit, what was not given goes back onto what stayed in the slot.
            ItemStack giveStack = fromInv.TakeOut(amount);
            bool gaveItems = targetPlayer.InventoryManager.TryGiveItemstack(giveStack, false);
            // Example: Ctrl with 64 in the slot takes all 64. If 40 fit, 24 stay in giveStack and
            // go back into the emptied slot, and the result is false.
            if (!gaveItems || giveStack.StackSize > 0)
            {
                if (fromInv.Empty)
                {
                    fromInv.Itemstack = giveStack;
                }
                else
                {
                    // Example: one item taken from a stack of 5 leaves 4 in the slot; a failed
                    // give adds 1 back, giving 5.
                    fromInv.Itemstack.StackSize += giveStack.StackSize;
                }
                fromInv.MarkDirty();
                return false;
            }
            fromInv.MarkDirty();
            return true;
        }

        /// <summary>
        /// The same key for a pair is sent once, and a different key replaces it. The sender and
        /// target notices share one entry per pair. For example, sendernotholding,
        /// sendernotholding, cooldown, sendernotholding sends three messages.
        /// </summary>
        private void TrySendMessageOnce(IServerPlayer player, (string, string) pairKey, string langKey, params object[] args)
        {
            if (!modConfig.ShowLogsInChat) return;

            string? previousMessage;
            if (!lastMessageForPair.TryGetValue(pairKey, out previousMessage) || previousMessage != langKey)
            {
                string message = Localize(player, langKey, args);
                player.SendMessage(GlobalConstants.GeneralChatGroup, message, EnumChatType.Notification);
                lastMessageForPair[pairKey] = langKey;
            }
        }

        private static string Localize(IServerPlayer? player, string key, params object[] args)
        {
            // Uses the player's language, or the default language code when the player is null.
            string langCode = player?.LanguageCode ?? Lang.Get("langcode");
            string translated = Lang.GetL(langCode, key, args);
            // If the lookup returns empty or the key itself, it falls back to the default
            // language, and finally to the raw key.
            if (string.IsNullOrEmpty(translated) || translated == key)
            {
                translated = Lang.Get(key, args);
            }
            return string.IsNullOrEmpty(translated) ? key : translated;
        }

        private void ClearCompletedTransfersForPlayer(string playerUID)
        {
            // Matching pairs, with the player on either side, are collected into a list first,
            // because removing items while enumerating the collections would throw. A key found in
            // both collections appears twice, and removing an absent key does nothing.
            var toRemove = completedTransferPairs.Concat(lastMessageForPair.Keys).Where(k => k.Item1 == playerUID || k.Item2 == playerUID).ToList();
            foreach (var pair in toRemove)
            {
                completedTransferPairs.Remove(pair);
                lastMessageForPair.Remove(pair);
            }
        }

        private void SendClientMessage(string messageType, string jsonContent)
        {
            // Does nothing on the server, where capi is null.
            if (capi == null) return;
            var msg = new NetworkMessage { MessageType = messageType, JsonContent = jsonContent };
            clientChannel?.SendPacket(msg);
        }

        private void StartHoldAnimation(Entity entity)
        {
            // Builds fresh metadata on each call. Both arms are weighted 200 and the item anchor
            // 40, with additive blending; the feet use Average blending so the legs keep their
            // normal motion.
            var animMeta = new AnimationMetaData
            {
                Animation = "interactstaticlong",
                Code = "interactstaticlong",
                EaseInSpeed = 7f,
                EaseOutSpeed = 7f,
                Weight = 10f,
                BlendMode = EnumAnimationBlendMode.AddAverage,
                ElementWeight = new Dictionary<string, float>
                {
                    { "UpperArmR",  200f },
                    { "LowerArmR",  200f },
                    { "UpperArmL",  200f },
                    { "LowerArmL",  200f },
                    { "ItemAnchor",  40f }
                },
                ElementBlendMode = new Dictionary<string, EnumAnimationBlendMode>
                {
                    { "UpperArmR",   EnumAnimationBlendMode.AddAverage },
                    { "LowerArmR",   EnumAnimationBlendMode.AddAverage },
                    { "UpperArmL",   EnumAnimationBlendMode.AddAverage },
                    { "LowerArmL",   EnumAnimationBlendMode.AddAverage },
                    { "UpperFootR",  EnumAnimationBlendMode.Average },
                    { "UpperFootL",  EnumAnimationBlendMode.Average },
                    { "LowerFootR",  EnumAnimationBlendMode.Average },
                    { "LowerFootL",  EnumAnimationBlendMode.Average },
                    { "ItemAnchor",  EnumAnimationBlendMode.AddAverage }
                }
            };

            entity.AnimManager.StartAnimation(animMeta.Init());
        }

        private void StopHoldAnimation(Entity entity)
        {
            // Stops by the Code set in StartHoldAnimation, so the two strings must stay the same.
            entity.AnimManager.StopAnimation("interactstaticlong");
        }
    }
}
