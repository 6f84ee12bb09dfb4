// Stand-in for the game's modding API: the server side (Vintagestory.API.Server). Only what the
// parts, the example host and the tests call.
using System;
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public delegate void NetworkClientMessageHandler<T>(IServerPlayer fromPlayer, T packet);

    public interface IServerPlayer : IPlayer
    {
        string LanguageCode { get; }
        void SendMessage(int groupId, string message, EnumChatType chatType, string data = null);
    }

    public interface IServerWorldAccessor : IWorldAccessor { }

    public interface IServerEventAPI : IEventAPI { }

    public interface IServerNetworkChannel
    {
        IServerNetworkChannel RegisterMessageType<T>();
        IServerNetworkChannel SetMessageHandler<T>(NetworkClientMessageHandler<T> handler);
        void SendPacket<T>(T message, params IServerPlayer[] players);
        void BroadcastPacket<T>(T message, params IServerPlayer[] exceptPlayers);
    }

    public interface IServerNetworkAPI
    {
        IServerNetworkChannel RegisterChannel(string channelName);
    }

    public interface ICoreServerAPI : ICoreAPI
    {
        new IServerWorldAccessor World { get; }
        new IServerEventAPI Event { get; }
        IServerNetworkAPI Network { get; }
        IChatCommandApi ChatCommands { get; }
        IPermissionManager Permissions { get; }
    }

    public interface IPermissionManager
    {
        void RegisterPrivilege(string code, string shortDescription, bool adminAutoGrant = true);
    }
}
