// Stand-in for the game's modding API: the client side (Vintagestory.API.Client). Only what the
// parts, the example host and the tests call.
using System;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public delegate void NetworkServerMessageHandler<T>(T packet);

    public enum HotkeyType { GUIOrOtherControls, CharacterControls }

    /// <summary>
    /// Only these five keys exist in this stub. The game's GlKeys covers the whole keyboard, so the
    /// host's "key" verb fails Enum.Parse for any other key name.
    /// </summary>
    public enum GlKeys { ShiftLeft, ControlLeft, AltLeft, R, LastKey }

    public enum EnumMouseButton { Right }

    public class WorldInteraction
    {
        public EnumMouseButton MouseButton;
        public string ActionLangCode;
        public Func<WorldInteraction, BlockSelection, EntitySelection, bool> ShouldApply;
    }

    public static class GuiStyle
    {
        public const string ErrorTextColorHex = "#ff8080";
    }

    public class KeyCombination { }

    public interface IInputAPI
    {
        bool[] KeyboardKeyState { get; }
        void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.CharacterControls, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false);
        void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler);
        bool IsHotKeyPressed(string hotkeyCode);
    }

    public interface IClientPlayer : IPlayer { }

    public class TextureAtlasPosition
    {
        public int atlasTextureId;
    }

    public interface ITextureAtlasAPI
    {
        /// <summary>The id of a texture in the atlas, inserting it first if needed; throws for a texture that no asset folder holds.</summary>
        bool GetOrInsertTexture(AssetLocation path, out int textureSubId, out TextureAtlasPosition texPos, float alphaTest = 0);
    }

    public interface IClientWorldAccessor : IWorldAccessor
    {
        IClientPlayer Player { get; }
    }

    public interface IClientEventAPI : IEventAPI { }

    public interface IClientNetworkChannel
    {
        IClientNetworkChannel RegisterMessageType<T>();
        IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler);
        void SendPacket<T>(T message);
    }

    public interface IClientNetworkAPI
    {
        IClientNetworkChannel RegisterChannel(string channelName);
    }

    public interface ICoreClientAPI : ICoreAPI
    {
        new IClientWorldAccessor World { get; }
        new IClientEventAPI Event { get; }
        IClientNetworkAPI Network { get; }
        IInputAPI Input { get; }
        ITextureAtlasAPI EntityTextureAtlas { get; }
        ITextureAtlasAPI ItemTextureAtlas { get; }
        ITesselatorAPI Tesselator { get; }
        IRenderAPI Render { get; }
        void ShowChatMessage(string message);
    }
}
