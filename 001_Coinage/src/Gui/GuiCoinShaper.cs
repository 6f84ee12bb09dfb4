using Coinage.Classes.Enums;
using Coinage.Database.Entities;
using Vintagestory.API.Client;

namespace Coinage.Gui
{
    /// <summary>
    /// Draws a coin outline, picks its size and saves it as a new shape.
    /// </summary>
    internal sealed class GuiCoinShaper : GuiCoinDrawing
    {
        private CoinSize _size = CoinSize.Medium;

        public GuiCoinShaper(ICoreClientAPI capi) : base(capi, "coinage-shaper")
        {
            SingleComposer.AddDropDown("size", new[] { "sm", "md", "lg" }, 1,
                value => _size = value == "sm" ? CoinSize.Small : value == "md" ? CoinSize.Medium : CoinSize.Large);
            AddButtons();
        }

        protected override void Save() => capi.ModLoader.GetModSystem<CoinageModSystem>()
            .SaveShape(new CoinShape { Name = DrawingName, Size = _size, Outline = Cells });
    }
}
