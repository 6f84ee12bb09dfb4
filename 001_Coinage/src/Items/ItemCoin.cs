using Vintagestory.API.Common;

namespace Coinage.Items
{
    /// <summary>
    /// A struck coin. Holding one keeps the admire animation of a metal disc running.
    /// </summary>
    internal sealed class ItemCoin : Item
    {
    }
}
