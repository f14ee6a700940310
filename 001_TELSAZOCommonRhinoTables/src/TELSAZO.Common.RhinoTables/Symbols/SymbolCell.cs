using System;
using TELSAZO.Common.RhinoTables;

namespace TELSAZO.Common.RhinoTables.Symbols
{
    /// <summary>
    /// A table cell that draws a Rhino block (as a <see cref="SymbolDefinition"/>) at the cell's
    /// insertion plane. Follows the same pattern as <see cref="Cards.CardCell"/> but samples an
    /// arbitrary block definition rather than the card's sidecar file-based geometry.
    /// </summary>
    public sealed class SymbolCell : TableCell
    {
        /// <summary>
        /// Always reports SYMBOL, even when Symbol is null. A non-null Size takes precedence over
        /// Symbol.Size, so a null Symbol with a null Size leaves this cell with no size of its own.
        /// </summary>
        public override CellContentType Type => CellContentType.SYMBOL;

        /// <summary>
        /// The block geometry definition. When null, the layout pass uses the symbol's bounds
        /// from a different source (or zero-size if truly unavailable).
        /// </summary>
        public SymbolDefinition Symbol { get; set; } = null;

        /// <summary>
        /// Optional size override. When non-null, replaces <see cref="SymbolDefinition.Size"/>
        /// for layout and rendering (analogous to CardCell.DesiredSize).
        /// </summary>
        public Size2d? Size { get; set; } = null;

        /// <summary>
        /// When true, the renderer draws a thin bounding-box rectangle around the symbol instance.
        /// Useful for debugging or for showing the exact symbol extents in table previews.
        /// </summary>
        public bool DrawBorder { get; set; } = false;
    }
}
