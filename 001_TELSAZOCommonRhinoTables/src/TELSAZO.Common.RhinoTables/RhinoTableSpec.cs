/*
 * Describes a table to be rendered: units, font sizes, column definitions, padding, the title and
 * description blocks, border and underline choices, and the placement plane. ModelScale and Target
 * guard each other, so a paper-space table keeps a scale of 1. ConvertUnits and
 * WithUpperCaseStrings each build a new spec from the current one, converting lengths or
 * upper-casing display text. ToDebugString and ToString dump the settings as readable text.
 * SerializablePlane stores a plane as plain settable values, and Size2d is a bare height and width
 * pair.
 */
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TELSAZO.Common.RhinoTables;

public class RhinoTableSpec
{
    /// <summary>
    /// Backing value for ModelScale. It starts at 1 and is written directly by the Target setter
    /// when the spec switches to paper space.
    /// </summary>
    private double _modelScale = 1.0;

    /// <summary>
    /// Explicit font height in model units (mm).
    /// </summary>
    public double ExplicitFontHeightModelUnits { get; set; }
    /// <summary>
    /// Annotation scale and unit conversion factor.
    /// If Target is PaperSpace, ModelScale is forced to 1.0 (ignored).
    /// </summary>
    public double ModelScale
    {
        get => _modelScale;
        set
        {
            // Examples: in paper space any assigned value stores 1.0. Otherwise 2.5 stores 2.5,
            // while 0 or -3 store 1.0, so the stored scale is never zero or negative. Setting
            // ModelScale before Target in an initializer still ends at 1.0 once Target becomes
            // PaperSpace, because that setter resets it.
            if (Target == RenderTarget.PaperSpace)
            {
                _modelScale = 1.0;
            }
            else
            {
                _modelScale = value > 0 ? value : 1.0;
            }
        }
    }

    private RenderTarget _target;

    /// <summary>
    /// Where the table should be rendered (Model vs Paper).
    /// Forces ModelScale = 1.0 when PaperSpace.
    /// </summary>
    public RenderTarget Target
    {
        get => _target;
        set
        {
            _target = value;
            // Only the move into paper space touches the scale. Setting Target back to another
            // value leaves it at 1.0 and does not restore the earlier scale.
            if (_target == RenderTarget.PaperSpace)
            {
                _modelScale = 1.0;
            }
        }
    }
    /// <summary>
    /// Builds a multi-line dump with one setting per line. Blank names, a null plane, a null column
    /// list, null columns and null keys print as placeholders instead of throwing.
    /// </summary>
    public string ToDebugString()
    {
        var sb = new StringBuilder();
        sb.AppendLine("RhinoTableSpec:");
        sb.AppendLine($"  Units: {Units}");
        sb.AppendLine($"  BaseFontSizePaperUnits: {BaseFontSizePaperUnits}");
        sb.AppendLine($"  ExplicitFontHeightModelUnits: {ExplicitFontHeightModelUnits}");
        sb.AppendLine($"  TableIdentifier: {TableIdentifier}");
        sb.AppendLine($"  Version: {Version}");
        sb.AppendLine($"  ModelScale: {ModelScale}");
        sb.AppendLine($"  Target: {Target}");
        sb.AppendLine($"  IncludeHeaderRow: {IncludeHeaderRow}");
        sb.AppendLine($"  DrawBorder: {DrawBorder}");
        sb.AppendLine($"  UnderlineStyle: {UnderlineStyle}");
        sb.AppendLine($"  MinTableWidth: {MinTableWidth}");
        sb.AppendLine($"  CellPadding: L={CellPadding.Left}, R={CellPadding.Right}, T={CellPadding.Top}, B={CellPadding.Bottom}");
        sb.AppendLine($"  IncludeTitle: {IncludeTitle}");
        sb.AppendLine($"  TableName: {(string.IsNullOrWhiteSpace(TableName) ? "<none>" : TableName)}");
        sb.AppendLine($"  TableDescription: {(string.IsNullOrWhiteSpace(TableDescription) ? "<none>" : TableDescription)}");
        sb.AppendLine($"  ChromeGapAfterTitle: {ChromeGapAfterTitle}");
        sb.AppendLine($"  ChromeGapBeforeTable: {ChromeGapBeforeTable}");
        sb.AppendLine($"  ChromePadding: L={ChromePadding.Left}, R={ChromePadding.Right}, T={ChromePadding.Top}, B={ChromePadding.Bottom}");
        sb.AppendLine($"  RenderPlane.Origin: {RenderPlane?.ToRhinoPlane().Origin.ToString() ?? "<null>"}");
        sb.AppendLine($"  Columns: {TableColumns?.Count ?? 0}");
        if (TableColumns != null)
        {
            for (int i = 0; i < TableColumns.Count; i++)
            {
                var col = TableColumns[i];
                // Null entries are printed rather than skipped, so each printed index still
                // matches its position in the list.
                if (col == null)
                {
                    sb.AppendLine($"    [{i}]: <null>");
                    continue;
                }
                sb.AppendLine($"    [{i}]: Key={col.ColumnKey ?? "<none>"}, Header=\"{col.DefaultHeaderText}\", Visible={col.IsVisible}, WidthMode={col.WidthMode}, DeclaredWidth={col.DeclaredWidth}");
            }
        }

        return sb.ToString();
    }
    /// <summary>
    /// Returns the same multi-line text, so debugger views and string interpolation show the full
    /// dump.
    /// </summary>
    public override string ToString() => ToDebugString();
    public RhinoTableSpec ConvertUnits(UnitSystem targetUnits)
    {
        // When the units already match, this same instance is returned, not a copy, so changes to
        // the result also change the original.
        if (Units == targetUnits)
            return this;

        // Every length goes through UnitHelpers.ConvertLength from the current units to the
        // target, while flags, texts, identifier and times are copied as they are. An
        // ExplicitFontHeightModelUnits of zero or less becomes 0.0 instead of being converted. The
        // same SerializablePlane object is shared with the original, so editing its fields through
        // either spec changes both. ModelScale is assigned before Target, and a PaperSpace target
        // then resets it to 1.
        var converted = new RhinoTableSpec
        {
            Units = targetUnits,
            TableName = this.TableName,
            TableDescription = this.TableDescription,
            Version = this.Version,
            TableIdentifier = this.TableIdentifier,
            BaseFontSizePaperUnits = UnitHelpers.ConvertLength(this.BaseFontSizePaperUnits, this.Units, targetUnits),
            ExplicitFontHeightModelUnits = this.ExplicitFontHeightModelUnits > 0
                ? UnitHelpers.ConvertLength(this.ExplicitFontHeightModelUnits, this.Units, targetUnits)
                : 0.0,
            MinTableWidth = UnitHelpers.ConvertLength(this.MinTableWidth, this.Units, targetUnits),
            CellPadding = ConvertPadding(this.CellPadding, this.Units, targetUnits),
            ChromeGapAfterTitle = UnitHelpers.ConvertLength(this.ChromeGapAfterTitle, this.Units, targetUnits),
            ChromeGapBeforeTable = UnitHelpers.ConvertLength(this.ChromeGapBeforeTable, this.Units, targetUnits),
            ChromePadding = ConvertPadding(this.ChromePadding, this.Units, targetUnits),
            RenderPlane = this.RenderPlane, // Plane is unit-less in Rhino, so usually keep, or re-origin if needed

            // Convert columns
            TableColumns = this.TableColumns?
                .Select(c => ConvertColumn(c, this.Units, targetUnits))
                .ToList(),

            // No change
            ModelScale = this.ModelScale,
            Target = this.Target,
            IncludeHeaderRow = this.IncludeHeaderRow,
            DrawBorder = this.DrawBorder,
            UnderlineStyle = this.UnderlineStyle,
            IncludeTitle = this.IncludeTitle,
            IncludeDescription = this.IncludeDescription,
            ForceUpperCase = this.ForceUpperCase,
            Timestamp = this.Timestamp,
            LastUpdated = this.LastUpdated,
        };

        return converted;
    }

    /// <summary>
    /// Converts each side separately and returns a new value. The struct arrives as a copy, so the
    /// caller's padding is untouched.
    /// </summary>
    private static CellPadding ConvertPadding(CellPadding padding, UnitSystem from, UnitSystem to)
    {
        return new CellPadding(
            UnitHelpers.ConvertLength(padding.Top, from, to),
            UnitHelpers.ConvertLength(padding.Bottom, from, to),
            UnitHelpers.ConvertLength(padding.Left, from, to),
            UnitHelpers.ConvertLength(padding.Right, from, to)
        );
    }

    /// <summary>
    /// Copies a column and converts DeclaredWidth, MinWidth and HeaderCellPadding. CalculatedWidth
    /// and Offset are not set here, so the new column holds whatever values TableColumn starts them
    /// at.
    /// </summary>
    private static TableColumn ConvertColumn(TableColumn col, UnitSystem from, UnitSystem to)
    {
        return new TableColumn
        {
            ColumnKey = col.ColumnKey,
            DefaultHeaderText = col.DefaultHeaderText,
            HeaderTextOverride = col.HeaderTextOverride,
            IsVisible = col.IsVisible,
            ShowHeaderCell = col.ShowHeaderCell,
            IsVirtual = col.IsVirtual,
            WidthMode = col.WidthMode,
            DeclaredWidth = UnitHelpers.ConvertLength(col.DeclaredWidth, from, to),
            MinWidth = UnitHelpers.ConvertLength(col.MinWidth, from, to),
            HorizontalAlignment = col.HorizontalAlignment,
            VerticalAlignment = col.VerticalAlignment,
            HeaderCellPadding = ConvertPadding(col.HeaderCellPadding, from, to)
            // Note: We leave CellContent as is. If it contains ImageCells, the Renderer must handle scaling images separately.
        };
    }
    /// <summary>
    /// Returns a copy with all user-facing strings normalized to UPPERCASE.
    /// Never mutates the original (robust for iterative previews).
    /// </summary>
    internal RhinoTableSpec WithUpperCaseStrings()
    {
        // Null columns stay null in the new list. Null header texts become empty strings before
        // upper-casing, so they come back as "" rather than null. Layout fields, including
        // CalculatedWidth and Offset, are copied unchanged.
        List<TableColumn>? uppedCols = TableColumns?
            .Select(c =>
            {
            if (c is null) return null;

            return new TableColumn
            {
                ColumnKey = c.ColumnKey, // keep identity stable (don't upper-case keys)
                DefaultHeaderText = (c.DefaultHeaderText ?? string.Empty).ToUpperInvariant(),
                HeaderTextOverride = (c.HeaderTextOverride ?? string.Empty).ToUpperInvariant(),

                IsVisible = c.IsVisible,
                IsVirtual = c.IsVirtual,
                ShowHeaderCell = c.ShowHeaderCell,

                WidthMode = c.WidthMode,
                DeclaredWidth = c.DeclaredWidth,
                MinWidth = c.MinWidth,
                CalculatedWidth = c.CalculatedWidth,
                Offset = c.Offset,

                HorizontalAlignment = c.HorizontalAlignment,
                VerticalAlignment = c.VerticalAlignment,
                HeaderCellPadding = c.HeaderCellPadding
            };
            })
            .ToList();

        // TableName and TableDescription keep null as null, and ToUpperInvariant keeps the result
        // independent of the current culture. RenderPlane is the same shared object as in the
        // original. ForceUpperCase is copied, so rendering this copy runs the upper-casing again,
        // which leaves text that is already upper case unchanged.
        return new RhinoTableSpec
        {
            TableIdentifier = this.TableIdentifier,
            Version = this.Version,
            Timestamp = this.Timestamp,
            LastUpdated = this.LastUpdated,

            Units = this.Units,
            BaseFontSizePaperUnits = this.BaseFontSizePaperUnits,
            ExplicitFontHeightModelUnits = this.ExplicitFontHeightModelUnits,
            ModelScale = this.ModelScale,

            Target = this.Target,
            MinTableWidth = this.MinTableWidth,

            TableColumns = uppedCols,
            IncludeHeaderRow = this.IncludeHeaderRow,

            DrawBorder = this.DrawBorder,
            UnderlineStyle = this.UnderlineStyle,
            CellPadding = this.CellPadding,
            RenderPlane = this.RenderPlane,

            IncludeTitle = this.IncludeTitle,
            TableName = this.TableName?.ToUpperInvariant(),

            IncludeDescription = this.IncludeDescription,
            TableDescription = this.TableDescription?.ToUpperInvariant(),

            ChromeGapAfterTitle = this.ChromeGapAfterTitle,
            ChromeGapBeforeTable = this.ChromeGapBeforeTable,
            ChromePadding = this.ChromePadding,
            ForceUpperCase = this.ForceUpperCase
        };
    }
    /// <summary>
    /// Each new spec gets a new GUID. ConvertUnits and WithUpperCaseStrings copy it, so derived
    /// specs keep the same identifier.
    /// </summary>
    public Guid TableIdentifier { get; set; } = Guid.NewGuid();
    public List<TableColumn> TableColumns { get; set; } = new();
    public bool IncludeHeaderRow { get; set; } = true;
    public UnitSystem Units { get; set; } = UnitSystem.Millimeters;
    public double MinTableWidth { get; set; } = 1000;
    public string Version { get; set; } = "1.0";
    /// <summary>
    /// 10 pt is 10 × 25.4 / 72 ≈ 3.52778 mm, so this default is in millimeters, the same unit as
    /// the default Units.
    /// </summary>
    public double BaseFontSizePaperUnits { get; set; } = 3.52778; // 10pt
    public bool DrawBorder { get; set; } = true;
    /// <summary>
    /// Timestamp and LastUpdated default to the UTC time the spec is created. Both copy methods
    /// carry the original times over.
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    public TableRowUnderline UnderlineStyle { get; set; } = TableRowUnderline.Every;
    public CellPadding CellPadding { get; set; } = new CellPadding(1.5);
    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Defaults to the world XY plane, with a separate SerializablePlane object made for each spec.
    /// </summary>
    public SerializablePlane RenderPlane { get; set; }
        = SerializablePlane.FromPlane(Plane.WorldXY);
    // ---------- Optional title block (rendered by RhinoTableRenderer) ----------

    /// <summary>
    /// When true, renderer adds title/descriptor geometry using TableName / TableDescription.
    /// This keeps “table + title + note(s)” reproducible across MCP/macros/scripts.
    /// </summary>
    public bool IncludeTitle { get; set; } = false;
    public string? TableName { get; set; }
    public bool IncludeDescription { get; set; } = false;
    public string? TableDescription { get; set; }

    // ---------- Chrome layout (deterministic defaults) ----------

    /// <summary>
    /// Vertical gap between the title baseline and the top border of the table body.
    /// </summary>
    public double ChromeGapAfterTitle { get; set; } = 2.0;
    /// <summary>
    /// Vertical gap between the descriptor baseline and the top border of the table body.
    /// </summary>
    public double ChromeGapBeforeTable { get; set; } = 2.0;

    /// <summary>
    /// Inner padding around title and descriptor blocks (x/y). Units: model units of spec.Units.
    /// </summary>
    public CellPadding ChromePadding { get; set; } = new CellPadding(1.0);
    /// <summary>
    /// RhinoTable.Render checks this flag and, when it is true, replaces the spec with
    /// WithUpperCaseStrings before rendering.
    /// </summary>
    public bool ForceUpperCase { get; set; } = false;
}
/// <summary>
/// Stores a plane as three settable values, an origin and two axis directions, with no Z axis of
/// its own. FromPlane copies these out of a Rhino Plane, and ToRhinoPlane builds a new Plane from
/// them on each call.
/// </summary>
public class SerializablePlane
{
    public Point3d Origin { get; set; }
    public Vector3d XAxis { get; set; }
    public Vector3d YAxis { get; set; }

    public Plane ToRhinoPlane()
    {
        return new Plane(Origin, XAxis, YAxis);
    }

    public static SerializablePlane FromPlane(Plane p)
    {
        return new SerializablePlane
        {
            Origin = p.Origin,
            XAxis = p.XAxis,
            YAxis = p.YAxis
        };
    }
}
/// <summary>
/// A bare height and width pair with no checks; its default value is 0 by 0.
/// </summary>
public struct Size2d
{
    public double Height { get; set; }
    public double Width { get; set; }
}
