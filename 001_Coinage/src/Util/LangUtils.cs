using Vintagestory.API.Config;

namespace Coinage.Util
{
    internal static class LangUtils
    {
        /// <summary>
        /// A translation from this part's own lang file.
        /// </summary>
        public static string Get(string key, params object[] args) => Lang.Get("coinage:" + key, args);
    }
}
