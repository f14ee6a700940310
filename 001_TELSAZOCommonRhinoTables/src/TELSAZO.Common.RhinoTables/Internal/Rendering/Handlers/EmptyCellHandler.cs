namespace TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers;

/// <summary>
/// Renders an <see cref="EmptyCell"/>; produces no geometry.
/// </summary>
internal sealed class EmptyCellHandler : ITableCellHandler
{
    Size2d ITableCellHandler.Measure(TableCell cell, RhinoTableLayout layout) => new Size2d { Height = 0, Width = 0 };

    IEnumerable<RenderItem> ITableCellHandler.Render(TableCell cell, RhinoTableLayout layout)
    {
        // The iterator yields nothing, so the cell adds no objects and reports a zero size.
        yield break;
    }
}
