using Vintagestory.API.Common;

namespace Coinage.Items
{
    /// <summary>
    /// The die that sits in the anvil pile's first slot.
    /// </summary>
    internal sealed class ItemAnvilDie : Item
    {
    }
}
