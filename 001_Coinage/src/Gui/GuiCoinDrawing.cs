using System;
using System.Linq;
using Coinage.Database.Entities;
using Vintagestory.API.Client;

namespace Coinage.Gui
{
    /// <summary>
    /// A dialog to draw on a square grid of cells and name the drawing. The grid's value is its
    /// rows, 'x' for a filled cell and '.' for an empty one, separated by '/'. Save hands the
    /// drawing on and closes; cancel or close changes nothing.
    /// </summary>
    internal abstract class GuiCoinDrawing : GuiDialog
    {
        protected string _cells = new('.', CoinShape.GridSize * CoinShape.GridSize);
        protected string _drawingName = "";

        protected GuiCoinDrawing(ICoreClientAPI capi, string dialogName) : base(capi)
        {
            string rows = string.Join("/", Enumerable.Range(0, CoinShape.GridSize).Select(row => _cells.Substring(row * CoinShape.GridSize, CoinShape.GridSize)));
            SingleComposer = new GuiComposer(dialogName)
                .AddElement("cells", new GuiElement { Value = rows, OnSet = SetCells })
                .AddTextInput("name", text => _drawingName = text);
        }

        private void SetCells(string rows)
        {
            string cells = rows.Replace("/", "");
            if (cells.Length != _cells.Length || cells.Any(c => c != 'x' && c != '.'))
                throw new ArgumentException($"the grid is {CoinShape.GridSize} rows of {CoinShape.GridSize} cells, 'x' or '.'");
            _cells = cells;
        }

        /// <summary>Adds the save and cancel buttons; subclasses call it after their own elements.</summary>
        protected void AddButtons()
        {
            SingleComposer
                .AddButton("save", "Save", () =>
                {
                    Save();
                    return TryClose();
                })
                .AddButton("cancel", "Cancel", TryClose);
        }

        protected abstract void Save();
    }
}
