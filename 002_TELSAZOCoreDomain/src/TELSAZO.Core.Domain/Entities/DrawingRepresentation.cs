using TELSAZO.Core.Domain.Enums;
using System;

namespace TELSAZO.Core.Domain.Entities;

/// <summary>
/// Drawing-representation attributes layered onto a LegendItem — the way
/// it is drawn in plans, sections, and elevations. Values are stored
/// verbatim. Shares its key with the LegendItem (<see cref="LegendItemId"/>).
/// </summary>
public class DrawingRepresentation
{
    /// <summary>
    /// The key is shared with the LegendItem, so a LegendItem has at most one representation.
    /// </summary>
    public int LegendItemId { get; set; }
    public DrawingRepresentationType RepresentationType { get; set; }

    public string? HatchPatternName { get; set; }
    /// <summary>
    /// Nullable hatch values keep "not set" apart from an explicit 0.
    /// </summary>
    public double? HatchScale { get; set; }
    public double? HatchRotation { get; set; }
    public string? HatchBoundaryLayerPath { get; set; }
    /// <summary>
    /// Not nullable, so false covers both "never set" and "explicitly off".
    /// </summary>
    public bool HatchSuppressBoundary { get; set; }

    /// <summary>Design-library block name.</summary>
    public string? BlockName { get; set; }

    /// <summary>Symbol block identity.</summary>
    public Guid? BlockGuid { get; set; }

    /// <summary>Source path of the symbol block.</summary>
    public string? BlockSourcePath { get; set; }

    public double? SymbolScale { get; set; }
    public string? Colour { get; set; }
    public double? SwatchWidth { get; set; }
    public double? SwatchHeight { get; set; }
}
