/*
 * Picks the renderer for a table cell by the cell's exact runtime type. One handler instance per
 * cell type is created up front and reused for every cell of that type.
 */
using TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers;

namespace TELSAZO.Common.RhinoTables.Internal.Rendering;

internal class TableCellHandlerResolver
{
    private readonly Dictionary<Type, ITableCellHandler> _handlers;

    public TableCellHandlerResolver()
    {
        _handlers = new Dictionary<Type, ITableCellHandler>
        {
            { typeof(EmptyCell), new EmptyCellHandler() },
            { typeof(TextCell), new TextCellHandler() },
            { typeof(ImageCell), new ImageCellHandler() },
            { typeof(HatchCell), new HatchCellHandler() },
            { typeof(LineSymbolCell), new LineSymbolCellHandler() },
            { typeof(Cards.CardCell), new CardCellHandler() },
            { typeof(Symbols.SymbolCell), new SymbolCellHandler() },
        };
    }

    public ITableCellHandler Resolve(TableCell cell)
    {
        Type type = cell.GetType();

        // Lookup uses the exact type, so a subclass of a registered cell type is not matched and
        // throws.
        if (_handlers.TryGetValue(type, out ITableCellHandler? handler))
        {
            return handler;
        }

        throw new NotSupportedException($"No handler registered for {type.Name}");
    }
}
