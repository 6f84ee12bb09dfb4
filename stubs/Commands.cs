// Stand-in for the game's modding API: chat commands with sub-commands and privileges. Only what
// the parts, the example host and the tests call.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common.CommandAbbr;

namespace Vintagestory.API.Common.CommandAbbr
{
    public class Caller
    {
        public IPlayer Player;
    }

    public class TextCommandCallingArgs
    {
        public Caller Caller;
    }
}

namespace Vintagestory.API.Common
{
    public enum EnumCommandStatus { Success, Error }

    public class TextCommandResult
    {
        public EnumCommandStatus Status;
        public string StatusMessage;
        public static TextCommandResult Success(string message = "") => new TextCommandResult { Status = EnumCommandStatus.Success, StatusMessage = message };
        public static TextCommandResult Error(string message) => new TextCommandResult { Status = EnumCommandStatus.Error, StatusMessage = message };
    }

    public delegate TextCommandResult OnCommandDelegate(TextCommandCallingArgs args);

    public interface IChatCommand
    {
        IChatCommand WithDescription(string description);
        IChatCommand RequiresPrivilege(string privilege);
        IChatCommand BeginSubCommand(string name);
        IChatCommand EndSubCommand();
        IChatCommand HandleWith(OnCommandDelegate handler);
    }

    public interface IChatCommandApi
    {
        IChatCommand Create(string name);
    }

    /// <summary>A command or sub-command: what it needs, what handles it, and its sub-commands.</summary>
    public class ChatCommand : IChatCommand
    {
        public string Privilege;
        public OnCommandDelegate Handler;
        public readonly ChatCommand Parent;
        public readonly Dictionary<string, ChatCommand> Subs = new Dictionary<string, ChatCommand>();

        public ChatCommand(ChatCommand parent) { Parent = parent; }

        /// <summary>
        /// In this stub the description is dropped and the same command is returned. The game's
        /// command stores the description for its help output.
        /// </summary>
        public IChatCommand WithDescription(string description) => this;
        public IChatCommand RequiresPrivilege(string privilege) { Privilege = privilege; return this; }
        public IChatCommand BeginSubCommand(string name) => Subs[name] = new ChatCommand(this);
        public IChatCommand EndSubCommand() => Parent;
        public IChatCommand HandleWith(OnCommandDelegate handler) { Handler = handler; return this; }

        /// <summary>Runs the words on the sub-command that they name, if the player has every privilege on the way.</summary>
        public TextCommandResult Run(IPlayer player, string[] words, int at)
        {
            if (Privilege != null && !player.HasPrivilege(Privilege)) return TextCommandResult.Error($"You don't have the privilege {Privilege}");
            if (at < words.Length && Subs.TryGetValue(words[at], out var sub)) return sub.Run(player, words, at + 1);
            if (Handler != null) return Handler(new TextCommandCallingArgs { Caller = new Caller { Player = player } });
            return TextCommandResult.Error($"/{string.Join(' ', words[..at])}: choose one of {string.Join(", ", Subs.Keys)}");
        }
    }
}

namespace Vintagestory.API.Server
{
    public static class Privilege
    {
        public const string controlserver = "controlserver";
    }
}
