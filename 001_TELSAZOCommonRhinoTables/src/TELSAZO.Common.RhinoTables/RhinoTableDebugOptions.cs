using System;

namespace TELSAZO.Common.RhinoTables;

/// <summary>
/// Global debug visualization options for RhinoTable rendering.
/// These settings control no normal geometry; they are purely for diagnostics.
///
/// Typical flow is:
///  - Expose these on an Eto dialog.
///  - On apply, assign DebugOptions to RhinoTableRuntimeContext.DebugOptions
///    and re-render.
/// </summary>
public sealed class RhinoTableDebugOptions
{
    /// <summary>
    /// Bitwise combination of debug visualizations to enable.
    /// </summary>
    public RhinoTableDebugFlags Flags { get; set; }
    /// <summary>
    /// Layer path used for all debug geometry.
    /// </summary>
    public string LayerName { get; set; } = "RhinoTable::Debug";

    /// <summary>
    /// If true, debug geometry is moved to back draw order after insertion.
    /// This reduces the chance it will accidentally influence mouse event
    /// hit-testing in ambiguous cases.
    /// </summary>
    public bool SendToBack { get; set; } = true;
}
