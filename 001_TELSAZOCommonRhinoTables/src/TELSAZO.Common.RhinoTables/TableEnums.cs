namespace TELSAZO.Common.RhinoTables;

/// <summary>Horizontal placement of a cell's content. Unset takes the column's (a card slot's Inherit).</summary>
public enum CellHorizontalAlignment
{
    Unset,
    Left,
    Center,
    Right,
    Inherit = Unset,
}

/// <summary>Vertical placement of a cell's content. Unset takes the column's (a card slot's Inherit).</summary>
public enum CellVerticalAlignment
{
    Unset,
    Top,
    Middle,
    Bottom,
    Inherit = Unset,
}

public enum ColumnWidthMode
{
    Auto,
    Fixed,
    Fill,
}

public enum RowType
{
    DATA,
    HEADER,
}

public enum TableRowUnderline
{
    None,
    Every,
}

public enum RenderTarget
{
    ModelSpace,
    PaperSpace,
}

public enum LineSymbolType
{
    Circle,
    Cross,
    XCross,
    HorizontalLine,
    VerticalLine,
    DiagonalLine,
    DiagonalLineReverse,
    Square,
    Triangle,
}

[Flags]
public enum RhinoTableDebugFlags
{
    None = 0,
}
