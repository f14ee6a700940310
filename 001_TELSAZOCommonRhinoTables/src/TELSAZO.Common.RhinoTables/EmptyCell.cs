/*
 * Marks a table cell that carries no content and reports the EMPTY content type.
 */
namespace TELSAZO.Common.RhinoTables;

internal sealed class EmptyCell : TableCell
{
    public override CellContentType Type => CellContentType.EMPTY;
}
