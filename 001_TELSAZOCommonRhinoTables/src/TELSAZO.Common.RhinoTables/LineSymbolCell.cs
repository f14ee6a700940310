using Rhino.Geometry;
using System;

namespace TELSAZO.Common.RhinoTables;

public sealed class LineSymbolCell : TableCell
{
    public override CellContentType Type => CellContentType.LINESYMBOL;
    public LineSymbolType Symbol { get; set; }
    public Size2d? Size { get; set; }
    public Guid? LayerId { get; set; }
    public string? TargetLayerPathOverride { get; set; }
    /// <summary>
    /// Explicit line weight for line-symbol strokes.
    /// Units: millimeters (document units).
    /// </summary>
    public double? LineWeightMm { get; set; }
}
