using TELSAZO.Common.RhinoTables.Internal.Rendering;

namespace TELSAZO.Common.RhinoTables.Internal.Layout;

/// <summary>
/// A table being laid out: filled by <see cref="RhinoTableLayoutFactory"/>, measured and placed by
/// <see cref="RhinoTableLayoutCompute"/>, read by the renderer and the cell handlers.
/// Table coordinates are in <see cref="Units"/>: X runs right along the plane's X axis and Y runs
/// down (the plane's -Y) from the top of the chrome; <see cref="ToWorld"/> maps them into the document.
/// </summary>
internal sealed class RhinoTableLayout
{
    public RhinoTableRuntimeContext RuntimeContext { get; set; } = null!;
    public RhinoTableSpec Spec { get; set; } = null!;
    public List<TableRow> Rows { get; set; } = new();
    public List<TableColumn> Columns { get; set; } = new();
    /// <summary>
    /// ToWorld sends table Y down the plane's -Y axis. With WorldXY and scale 1, table point (10,
    /// 5) becomes world (10, -5, 0).
    /// </summary>
    public Plane Plane { get; set; } = Plane.WorldXY;
    public Point3d TableOrigin { get; set; }
    public bool RenderColumnHeaders { get; set; }
    public UnitSystem Units { get; set; }
    /// <summary>
    /// Multiplies UnitConversionFactor in EffectiveScale. A factor of 1 with ModelScale 50 gives 50
    /// document units per table unit.
    /// </summary>
    public double ModelScale { get; set; } = 1.0;
    public bool DrawBorder { get; set; }
    public CellPadding CellPadding { get; set; }
    public double MaxTableWidth { get; set; }
    public double MinTableWidth { get; set; }

    /// <summary>Document units per table unit.</summary>
    public double UnitConversionFactor { get; set; } = 1.0;
    public double TextHeight { get; set; }

    // ---- compute results ----
    public TableRow? ComputedHeaderRow { get; set; }
    public List<TableRow> ComputedRows { get; set; } = new();
    public bool IsMeasuringAutoWidths { get; set; }
    public double ComputedChromeHeight { get; set; }
    public Interval2d TitleBounds { get; set; }
    public Interval2d DescriptionBounds { get; set; }
    public bool HasBeenComputed { get; set; }
    public Dictionary<RhinoTableRuntimeContext.TableTextRole, double> RoleLineHeightCache { get; } = new();

    /// <summary>
    /// A title counts only when it is enabled and the name is not blank. The description follows
    /// the same rule.
    /// </summary>
    public bool HasTitle => Spec.IncludeTitle && !string.IsNullOrWhiteSpace(Spec.TableName);
    public bool HasDescription => Spec.IncludeDescription && !string.IsNullOrWhiteSpace(Spec.TableDescription);

    /// <summary>Document units per table unit, annotation scale included.</summary>
    public double EffectiveScale => UnitConversionFactor * ModelScale;

    /// <summary>Width of the visible columns, in table units.</summary>
    public double TotalModelWidth => Columns.Where(c => c.IsVisible).Sum(c => c.CalculatedWidth);

    /// <summary>Height of the rows below the chrome, in table units.</summary>
    public double TotalHeight => ComputedRows.Sum(r => r.CalculatedHeight);

    /// <summary>
    /// This is TableOrigin, while ToWorld starts from Plane.Origin. The two agree only when
    /// TableOrigin equals the plane origin.
    /// </summary>
    public Point3d RenderOrigin => TableOrigin;

    /// <summary>One table unit along X, in the document.</summary>
    public Vector3d RenderXAxis => Plane.XAxis * EffectiveScale;

    /// <summary>One table unit down the table, in the document.</summary>
    public Vector3d RenderYAxis => -Plane.YAxis * EffectiveScale;

    /// <summary>
    /// Returns the live list, so changes made by callers affect ComputedRows.
    /// </summary>
    public List<TableRow> GetComputedRows() => ComputedRows;

    /// <summary>A header row of the columns' header texts.</summary>
    public static TableRow BuildHeaderRow(RhinoTableLayout layout)
        => new()
        {
            Type = RowType.HEADER,
            TextRole = RhinoTableRuntimeContext.TableTextRole.Header,
            Cells = layout.Columns.Select(c => (TableCell)new TextCell
            {
                Text = c.EffectiveHeaderText,
                TextRole = RhinoTableRuntimeContext.TableTextRole.Header,
                Padding = c.HeaderCellPadding,
                Column = c,
            }).ToList(),
        };

    /// <summary>The widest the table can be from its declared column widths.</summary>
    public double GetEstimatedMaxWidth() => Columns.Where(c => c.IsVisible).Sum(c => Math.Max(c.DeclaredWidth, c.MinWidth));

    /// <summary>Each row is underlined, but the last when the border closes the table.</summary>
    public bool ShouldUnderline(int rowIndex)
        => Spec.UnderlineStyle == TableRowUnderline.Every
           && rowIndex >= 0 && rowIndex < ComputedRows.Count
           && (rowIndex < ComputedRows.Count - 1 || !DrawBorder);

    /// <summary>The line along the bottom of a row, across the table.</summary>
    public Line GetRowUnderline(int rowIndex)
    {
        // rowIndex must be within ComputedRows. BottomY is in table units, measured downward.
        double y = ComputedRows[rowIndex].BottomY;
        // The line runs from x = 0 to the visible width. With width 100 and EffectiveScale 2, it
        // is 200 document units long along the plane's X axis.
        return new Line(ToWorld(0, y), ToWorld(TotalModelWidth, y));
    }

    /// <summary>The document point of table coordinates (<paramref name="x"/> right, <paramref name="y"/> down).</summary>
    public Point3d ToWorld(double x, double y)
        => Plane.Origin + Plane.XAxis * (x * EffectiveScale) - Plane.YAxis * (y * EffectiveScale);
}
