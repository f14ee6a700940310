namespace TELSAZO.Common.RhinoTables.Graphics;

/// <summary>What a piece of rendered geometry is: each role gets its own layer and attributes.</summary>
public enum RhinoTableGraphicRole
{
    /// <summary>
    /// Each role is also the cache key in RhinoTableAttributesResolverBase, so a role maps to one
    /// layer per resolver.
    /// </summary>
    CellText,
    CellTextMuted,
    CellHatch,
    CellHatchBoundary,
    CellImage,
    CellLineSymbol,
    GridLine,
    BorderLine,
    Underline,
    DividerLine,
    TableTitle,
    CardTextTitle,
    CardTextLabel,
    CardTextValue,
    Debug,
    DebugCellBounds,
    DebugContentBounds,
}
