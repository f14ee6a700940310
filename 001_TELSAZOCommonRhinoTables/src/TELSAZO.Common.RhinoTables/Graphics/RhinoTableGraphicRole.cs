namespace TELSAZO.Common.RhinoTables.Graphics;

/// <summary>What a piece of rendered geometry is: each role gets its own layer and attributes.</summary>
public enum RhinoTableGraphicRole
{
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

/// <summary>Resolves a hatch style key to a pattern, layer and transform in a document.</summary>
public interface IGraphicStyleResolver
{
    ResolvedHatchStyle? ResolveHatchStyle(string? styleKey, Rhino.RhinoDoc doc);
}
