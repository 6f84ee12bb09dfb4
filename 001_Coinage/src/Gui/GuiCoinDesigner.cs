using Coinage.Database.Entities;
using Vintagestory.API.Client;

namespace Coinage.Gui
{
    /// <summary>
    /// Draws a coin picture and saves it as a new design.
    /// </summary>
    internal sealed class GuiCoinDesigner : GuiCoinDrawing
    {
        public GuiCoinDesigner(ICoreClientAPI capi) : base(capi, "coinage-designer")
        {
            AddButtons();
        }

        protected override void Save() => capi.ModLoader.GetModSystem<CoinageModSystem>()
            .SaveDesign(new CoinDesign { Name = _drawingName, Picture = _cells });
    }
}
