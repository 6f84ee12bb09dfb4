/*
 * Reads the shape and design ids that a stack keeps as long attributes and resolves them through
 * the mod system's shared instance, whose lookups may load them or ask the server for them; the
 * rest are small string and side helpers.
 */
using Coinage.Database.Entities;
using Coinage.Util;
using Vintagestory.API.Common;

namespace Coinage.Extensions
{
    internal static class CoinageExtensions
    {
        /// <summary>
        /// For a null stack the test is null rather than true, so it gives null, just as a stack
        /// without the attribute does.
        /// </summary>
        public static long? GetCoinShapeId(this ItemStack itemStack)
            => itemStack?.Attributes.HasAttribute("coinShape") == true ? itemStack.Attributes.GetLong("coinShape") : null;

        public static long? GetCoinDesignId(this ItemStack itemStack)
            => itemStack?.Attributes.HasAttribute("coinDesign") == true ? itemStack.Attributes.GetLong("coinDesign") : null;

        /// <summary>
        /// The shape that the stack's id names; null without an id, or while a client waits for it.
        /// </summary>
        public static CoinShape GetCoinShape(this ItemStack itemStack)
            => itemStack.GetCoinShapeId() is long id ? CoinageModSystem.Instance.GetCoinShape(id) : null;

        public static CoinDesign GetCoinDesign(this ItemStack itemStack)
            => itemStack.GetCoinDesignId() is long id ? CoinageModSystem.Instance.GetCoinDesign(id) : null;

        public static string Get(this string langKey, params object[] args) => LangUtils.Get(langKey, args);

        /// <summary>
        /// Wraps the text in a font tag, e.g. "gold" with "#ffd700" becomes &lt;font
        /// color="#ffd700"&gt;gold&lt;/font&gt;.
        /// </summary>
        public static string Colorize(this string text, string hexColor) => $"<font color=\"{hexColor}\">{text}</font>";

        public static bool IsClientSide(this ICoreAPI api) => api.Side == EnumAppSide.Client;
    }
}
