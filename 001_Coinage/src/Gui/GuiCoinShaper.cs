/*
 * Adds a size drop-down to the drawing dialog and saves the outline, the name and the chosen size
 * as a shape.
 */
using System;
using System.Linq;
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
            CoinSize[] sizes = Enum.GetValues<CoinSize>();
            // GetValues lists the sizes in declared order, so start index (int)_size picks Medium,
            // "md"; a picked label is matched back to its size by its short form.
            SingleComposer.AddDropDown("size", sizes.Select(size => size.AsShortString()).ToArray(), (int)_size,
                value => _size = sizes.First(size => size.AsShortString() == value));
            AddButtons();
        }

        protected override void Save() => capi.ModLoader.GetModSystem<CoinageModSystem>()
            .SaveShape(new CoinShape { Name = _drawingName, Size = _size, Outline = _cells });
    }
}
