using Rhino.Collections;
using Rhino.Geometry;
using System;

namespace TELSAZO.Common.RhinoTables;

/// <summary>
/// Every option here is nullable or defaults to false, so a bare instance carries only its Type.
/// </summary>
public sealed class HatchCell : TableCell
{
    public override CellContentType Type => CellContentType.HATCH;

    // Minimal definition for hatch cells (color override can come later)
    public Guid? LayerId { get; set; }
    public double? ScaleOverride { get; set; }
    public double? RotationOverrideRadians { get; set; }
    public string? PatternNameOverride { get; set; }

    public int? PatternIndexOverride { get; set; }
    public string? TargetLayerPathOverride { get; set; }

    // The decorator provides a relative boundary curve to hatch (preferred over native fill-to-boundaries).
    // The renderer will join it with cell geometry and apply row rotation.
    // In typical decorator flows, we will want to supress the border, as we use it to generate the hatch and then discard it
    public string? BoundaryLayerPath { get; set; }
    public bool SuppressBoundary { get; set; }

    public Size2d? Size { get; set; }
}
