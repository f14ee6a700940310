/*
 * Drives RhinoTable.Render through TableFixture and checks several things: text layout, column
 * widths, header rows, alignment, underlines, layer properties, line-symbol cells and hatch cells.
 * Further tests cover a grid placer that flows several rendered tables, unit conversion and model
 * scale on specs, and merging schema columns into existing ones. Most expected numbers follow from
 * the fixture's padding of 1 and the fixed column widths. The table's top-left sits at the origin
 * and rows grow downward into negative Y. The Tolerance comparer at the end lets coordinate pairs
 * match within 1e-4.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using TELSAZO.Common.RhinoTables.Graphics;
using static TELSAZO.Common.RhinoTables.Tests.TableFixture;

namespace TELSAZO.Common.RhinoTables.Tests;

public class TextTableTests
{
    [Fact]
    public void RendersHeaderTitleTextBorderAndUnderlinesOnTheirLayers()
    {
        using var f = new TableFixture();
        var spec = Spec(Fixed(40, "name"), Fixed(20, "qty"));
        spec.IncludeTitle = true;
        spec.TableName = "Schedule";
        spec.IncludeDescription = true;
        spec.TableDescription = "Stage 1";

        // The second row has one cell only, so its qty cell draws no text.
        var result = f.Render(spec, Row(new TextCell { Text = "Acacia" }, new TextCell { Text = "3" }), Row(new TextCell { Text = "Banksia" }));

        var items = Items(result);
        Assert.Empty(result.Warnings);
        // Texts come out in this order: title, description, header cells, then body cells left to
        // right and row by row.
        Assert.Equal(new[] { "Schedule", "Stage 1", "name", "qty", "Acacia", "3", "Banksia" },
            items.Select(i => i.Geometry).OfType<TextEntity>().Select(t => t.PlainText));
        Assert.All(items.Where(i => i.Geometry is TextEntity), i => Assert.Equal("TELSAZO::Tables::Text", f.LayerOf(i.Attributes)));

        // Chrome: title (text + padding 2) + gap 2 + description (2) + gap before table 2 + 2.
        var border = Assert.Single(items, i => f.LayerOf(i.Attributes) == "TELSAZO::Tables::Border");
        var box = Box(border.Geometry);
        // The border's top is at -10, below the title and description chrome, and it starts at x
        // 0.
        Assert.Equal((0, -10), (box.Min.X, box.Max.Y), new Tolerance());
        // 40 + 20 = 60, the sum of the two fixed columns.
        Assert.Equal(60, box.Max.X, 6);
        double headerHeight = 2, rowHeight = 2;
        // -10 - 2 - 2 × 2 = -16: the header plus two body rows, each 2 high.
        Assert.Equal(-10 - headerHeight - 2 * rowHeight, box.Min.Y, 3);

        var underlines = items.Where(i => f.LayerOf(i.Attributes) == "TELSAZO::Tables::Underline").Select(i => Box(i.Geometry)).ToList();
        // Lines sit at -12 under the header and -14 between the rows; none is drawn at -16,
        // because the border closes the table there.
        Assert.Equal(new[] { -12.0, -14.0 }, underlines.Select(u => Math.Round(u.Min.Y, 3)));
        Assert.All(underlines, u => Assert.Equal((0, 60), (u.Min.X, u.Max.X), new Tolerance()));
        // The result's Bounds equal the border's box, so they start at -10 and leave out the title
        // and description text above it.
        Assert.Equal(box, result.Bounds);
    }

    [Fact]
    public void ColumnWidthsFollowTheirModesAndMinTableWidth()
    {
        using var f = new TableFixture();
        var auto = new TableColumn { ColumnKey = "a" };
        var wideAuto = new TableColumn { ColumnKey = "w", MinWidth = 25 };
        var fill = new TableColumn { ColumnKey = "f", WidthMode = ColumnWidthMode.Fill };
        var spec = Spec(Fixed(30), auto, wideAuto, fill);
        f.Render(spec, Row(new TextCell { Text = "x" }));
        // Auto: text (zero wide here) + padding, floored at 10 mm or MinWidth; Fill: at least 50 mm.
        Assert.Equal(new[] { 30.0, 10, 25, 50 }, spec.TableColumns.Select(c => c.CalculatedWidth));
        // Each offset is the sum of the visible widths before it: 30, 30 + 10 = 40, 40 + 25 = 65.
        Assert.Equal(new[] { 0.0, 30, 40, 65 }, spec.TableColumns.Select(c => c.Offset));

        spec.MinTableWidth = 200;
        f.Render(spec, Row());
        // The Fill column absorbs whatever MinTableWidth leaves after the other columns: 200 - 65
        // = 135.
        Assert.Equal(200 - 30 - 10 - 25, fill.CalculatedWidth, 6);

        var noFill = Spec(Fixed(30), new TableColumn { ColumnKey = "a" }, new TableColumn { ColumnKey = "b" }, new TableColumn { ColumnKey = "hidden", IsVisible = false });
        noFill.MinTableWidth = 100;
        // With no Fill column, the 70 left after the fixed 30 is shared equally by the two auto
        // columns, giving 35 each. The hidden column gets 0 and takes no share.
        f.Render(noFill, Row());
        Assert.Equal(new[] { 30.0, 35, 35, 0 }, noFill.TableColumns.Select(c => c.CalculatedWidth));
    }

    [Fact]
    public void HeaderRowIsAddedOnceAndUpperCasedOnRequest()
    {
        using var f = new TableFixture();
        var spec = Spec(Fixed(20, "name"));
        spec.TableColumns[0].HeaderTextOverride = "Plant";
        spec.ForceUpperCase = true;
        spec.IncludeTitle = true;
        spec.TableName = "Trees";

        // ForceUpperCase reaches the title, the header override and the cell text alike.
        var texts = f.Render(spec, Row(new TextCell { Text = "acacia" })).Geometry.OfType<TextEntity>().Select(t => t.PlainText);
        Assert.Equal(new[] { "TREES", "PLANT", "ACACIA" }, texts);
        // Upper-casing happens only in the drawn text; the column's override keeps its case.
        Assert.Equal("Plant", spec.TableColumns[0].HeaderTextOverride);

        // A row typed HEADER replaces the generated header, so the key "c" is never drawn.
        var ownHeader = new TableRow { Type = RowType.HEADER, Cells = { new TextCell { Text = "Own" } } };
        Assert.Equal(new[] { "Own", "acacia" }, f.Render(Spec(Fixed(20)), ownHeader, Row(new TextCell { Text = "acacia" })).Geometry.OfType<TextEntity>().Select(t => t.PlainText));
        var noHeader = Spec(Fixed(20));
        noHeader.IncludeHeaderRow = false;
        // With the header row off, only the single body cell's text is drawn.
        Assert.Single(f.Render(noHeader, Row(new TextCell { Text = "acacia" })).Geometry.OfType<TextEntity>());
    }

    [Fact]
    public void TextSitsByItsAlignmentAndPaddingInTheCell()
    {
        using var f = new TableFixture();
        var right = Fixed(40, "r");
        right.HorizontalAlignment = CellHorizontalAlignment.Right;
        var spec = Spec(Fixed(30, "l"), right);
        spec.IncludeHeaderRow = false;
        spec.CellPadding = new CellPadding(2);

        var texts = f.Render(spec, Row(
            new TextCell { Text = "left" },
            new TextCell { Text = "right" }), Row(
            new TextCell { Text = "centre", HorizontalAlignment = CellHorizontalAlignment.Center, Padding = new CellPadding(1, 1, 5, 5) },
            new TextCell { Text = "bottom", VerticalAlignment = CellVerticalAlignment.Bottom })).Geometry.OfType<TextEntity>().ToList();

        // Row one spans 0 to -4 with padding 2 above and below. The left text sits at (2, -2). The
        // right-aligned text sits at the column's right edge 70 less padding 2, giving 68. In row
        // two, the centred text sits at the middle of the 0–30 column, 15, and 1 below the row's
        // top, -4. The bottom-aligned text sits 2 above the row's bottom at -8, giving -6.
        Assert.Equal(new[] { (2.0, -2.0), (68, -2), (15, -5), (68, -6) },
            texts.Select(t => (Math.Round(t.Plane.Origin.X, 3), Math.Round(t.Plane.Origin.Y, 3))));
    }

    [Fact]
    public void UnderlinesFollowTheStyleAndTheBorder()
    {
        using var f = new TableFixture();
        int Underlines(RhinoTableSpec s) => Items(f.Render(s, Row(new TextCell { Text = "a" }), Row(new TextCell { Text = "b" })))
            .Count(i => f.LayerOf(i.Attributes).EndsWith("Underline"));
        var spec = Spec(Fixed(20));
        // With a border, there is one line under the header and one between the rows; the last
        // row's line is left to the border.
        Assert.Equal(2, Underlines(spec));
        spec.DrawBorder = false;
        // Without a border, the last row gets its own line too: 3 in all.
        Assert.Equal(3, Underlines(spec));
        spec.UnderlineStyle = TableRowUnderline.None;
        // The None style draws no lines, even with the border off.
        Assert.Equal(0, Underlines(spec));
    }

    [Fact]
    public void LayersOfTheRolesTakeTheTemplatesPropertiesAndTheOverrideProviderHasTheLastWordOnCells()
    {
        var template = new File3dm();
        // The template builds the nested path TELSAZO::Tables::Border so that the border layer
        // created in the document can copy its red colour and 0.5 plot weight.
        template.AllLayers.Add(new Layer { Name = "TELSAZO" });
        template.AllLayers.Add(new Layer { Name = "Tables", ParentLayerId = template.AllLayers.FindIndex(0).Id });
        template.AllLayers.Add(new Layer { Name = "Border", ParentLayerId = template.AllLayers.FindIndex(1).Id, Color = System.Drawing.Color.Red, PlotWeight = 0.5 });
        using var f = new TableFixture(template, new RedSymbols());

        // The cross's curves go through RedSymbols, which acts only on line-symbol roles of
        // LineSymbolCells.
        var items = Items(f.Render(Spec(Fixed(20)), Row(new LineSymbolCell { Symbol = LineSymbolType.Cross, Size = new Size2d { Width = 4, Height = 4 } })));

        var border = f.Doc.Layers[f.Doc.Layers.FindByFullPath("TELSAZO::Tables::Border", -1)];
        Assert.Equal((System.Drawing.Color.Red.ToArgb(), 0.5), (border.Color.ToArgb(), border.PlotWeight));
        Assert.Equal(items.IndexOf(items.Single(i => f.LayerOf(i.Attributes).EndsWith("Border"))), items.Count - 2);
        Assert.All(items.Where(i => f.LayerOf(i.Attributes).EndsWith("Misc")), i => Assert.Equal(System.Drawing.Color.Red.ToArgb(), i.Attributes.ObjectColor.ToArgb()));
        // Exactly the two curves of the cross take their colour from the object; every other item
        // keeps its layer's colour.
        Assert.Equal(2, items.Count(i => i.Attributes.ColorSource == ObjectColorSource.ColorFromObject));
    }

    private sealed class RedSymbols : IRhinoTableAttributesOverrideProvider
    {
        /// <summary>
        /// Returns true only after setting red as the object colour; every other role or cell type
        /// returns false and leaves the attributes as they were.
        /// </summary>
        public bool TryOverride(RhinoTableGraphicRole role, TableCell? cell, RhinoTableRuntimeContext? context, ObjectAttributes attributes)
        {
            if (role != RhinoTableGraphicRole.CellLineSymbol || cell is not LineSymbolCell) return false;
            attributes.ColorSource = ObjectColorSource.ColorFromObject;
            attributes.ObjectColor = System.Drawing.Color.Red;
            return true;
        }
    }
}

public class LineSymbolCellTests
{
    /// <summary>
    /// Each row gives the curve count and the box offsets from the cell centre for an 8 × 4 symbol.
    /// The circle spans only ±2 both ways, the smaller of the two sizes. Cross and XCross each give
    /// two curves.
    /// </summary>
    [Theory]
    [InlineData(LineSymbolType.Circle, 1, -2, -2, 2, 2)]
    [InlineData(LineSymbolType.Cross, 2, -4, -2, 4, 2)]
    [InlineData(LineSymbolType.XCross, 2, -4, -2, 4, 2)]
    [InlineData(LineSymbolType.HorizontalLine, 1, -4, 0, 4, 0)]
    [InlineData(LineSymbolType.VerticalLine, 1, 0, -2, 0, 2)]
    [InlineData(LineSymbolType.DiagonalLine, 1, -4, -2, 4, 2)]
    [InlineData(LineSymbolType.DiagonalLineReverse, 1, -4, -2, 4, 2)]
    [InlineData(LineSymbolType.Square, 1, -4, -2, 4, 2)]
    [InlineData(LineSymbolType.Triangle, 1, -4, -2, 4, 2)]
    public void EachSymbolIsDrawnAboutTheCellCentre(LineSymbolType symbol, int curves, double x0, double y0, double x1, double y1)
    {
        using var f = new TableFixture();
        var spec = Spec(Fixed(20));
        spec.IncludeHeaderRow = false;
        // With header, border and underlines off, every item is one of the symbol's curves, which
        // makes the count exact.
        spec.DrawBorder = false;
        spec.UnderlineStyle = TableRowUnderline.None;

        var items = Items(f.Render(spec, Row(new LineSymbolCell { Symbol = symbol, Size = new Size2d { Width = 8, Height = 4 }, LineWeightMm = 0.35 })));

        Assert.Equal(curves, items.Count);
        var box = BoundingBox.Empty;
        items.ForEach(i => box.Union(Box(i.Geometry)));
        // The cell's centre: 10 across, 1 + 2 down.
        Assert.Equal(new[] { 10 + x0, -3 + y0, 10 + x1, -3 + y1 }, new[] { box.Min.X, box.Min.Y, box.Max.X, box.Max.Y }.Select(v => Math.Round(v, 6)));
        // The cell's line weight becomes the object's plot weight, with its source set to the
        // object.
        Assert.All(items, i => Assert.Equal((0.35, ObjectPlotWeightSource.PlotWeightFromObject), (i.Attributes.PlotWeight, i.Attributes.PlotWeightSource)));
    }

    [Fact]
    public void TargetLayerPathPutsTheSymbolOnAnExistingLayer()
    {
        using var f = new TableFixture();
        // The first path exists before rendering; the second names a layer that does not.
        int layer = RhinoLayerHelper.FindOrCreateLayer(f.Doc.Layers, "Legend::Symbols");
        var spec = Spec(Fixed(20));
        spec.IncludeHeaderRow = false;
        var items = Items(f.Render(spec, Row(
            new LineSymbolCell { Symbol = LineSymbolType.Square, Size = new Size2d { Width = 4, Height = 4 }, TargetLayerPathOverride = "Legend::Symbols" },
            new LineSymbolCell { Symbol = LineSymbolType.Square, Size = new Size2d { Width = 4, Height = 4 }, TargetLayerPathOverride = "Legend::Missing" })));
        // The first symbol lands on the layer made beforehand, not on a new one.
        Assert.Equal(layer, items[0].Attributes.LayerIndex);
    }
}

public class HatchCellTests
{
    private static RhinoTableSpec HatchSpec()
    {
        // Header, border and underlines are off so that only the hatch and its boundary come out.
        var spec = Spec(Fixed(20));
        spec.IncludeHeaderRow = false;
        spec.DrawBorder = false;
        spec.UnderlineStyle = TableRowUnderline.None;
        return spec;
    }

    [Fact]
    public void HatchFillsTheCellWithThePatternFromTheTemplateAndDrawsItsBoundaryOnItsLayer()
    {
        var template = new File3dm();
        // The pattern exists only in the template, so rendering must bring it into the document
        // under the same name.
        template.AllHatchPatterns.Add(new HatchPattern { Name = "Grid", FillType = HatchPatternFillType.Lines });
        using var f = new TableFixture(template);

        var items = Items(f.Render(HatchSpec(), Row(new HatchCell { StyleKey = "Grid", BoundaryLayerPath = "Swatches::Outline", Size = new Size2d { Width = 12, Height = 6 } })));

        Assert.Equal(2, items.Count);
        var hatch = Assert.IsType<Hatch>(items[0].Geometry);
        Assert.Equal("Grid", f.Doc.HatchPatterns[hatch.PatternIndex].Name);
        var box = Box(hatch);
        // A 12 × 6 swatch centred in a 20-wide cell spans x 4 to 16. The row is 6 + 2 padding = 8
        // high with its centre at -4, so the swatch spans y -7 to -1.
        Assert.Equal(new[] { 4.0, -7, 16, -1 }, new[] { box.Min.X, box.Min.Y, box.Max.X, box.Max.Y }.Select(v => Math.Round(v, 6)));
        Assert.Equal("Swatches::Outline", f.LayerOf(items[1].Attributes));
        // The boundary curve matches the hatch's box and goes on the layer the cell names.
        Assert.Equal(box, Box(items[1].Geometry));
    }

    [Fact]
    public void OverridesAndMissingStylesOrPatterns()
    {
        using var f = new TableFixture();
        var items = Items(f.Render(HatchSpec(), Row(
            new HatchCell { StyleKey = "Unknown", BoundaryLayerPath = "Outline", SuppressBoundary = true, ScaleOverride = 2, RotationOverrideRadians = 0.5, Size = new Size2d { Width = 5, Height = 5 } }),
            Row(new HatchCell { StyleKey = "", Size = new Size2d { Width = 5, Height = 5 } }),
            Row(new HatchCell { StyleKey = "Solid", PatternNameOverride = "Missing", Size = new Size2d { Width = 5, Height = 5 } })));

        // Three cells give only two items, both hatches, so no boundary curve is drawn.
        Assert.Equal(2, items.Count);
        var hatch = (Hatch)items[0].Geometry;
        // The first hatch, whose style key is unknown, still takes the scale and rotation
        // overrides.
        Assert.Equal((2.0, 0.5), (hatch.PatternScale, hatch.PatternRotation));
        // Both the unknown style key and the missing pattern name end up with the Solid pattern.
        Assert.All(items, i => Assert.Equal("Solid", f.Doc.HatchPatterns[((Hatch)i.Geometry).PatternIndex].Name));
        // SuppressBoundary means the Outline layer is never created.
        Assert.Equal(-1, f.Doc.Layers.FindByFullPath("Outline", -1));
    }
}

public class GridPlacerTests
{
    [Fact]
    public void BlocksFlowLeftToRightAndWrapBelowTheTallestOfTheRow()
    {
        using var f = new TableFixture();
        // Two tables per row, 5 apart across and 3 apart down.
        var placer = new Runtime.RhinoTableGridPlacer(Plane.WorldXY) { Columns = 2, ColumnGutter = 5, RowGutter = 3 };
        var origins = new List<Point3d>();
        // Tables of 1, 2 and 3 body rows are rendered at the placer's next origin and then placed.
        // NextCardOrigin is read twice per pass with the same result, so only Place advances it.
        for (int rows = 1; rows <= 3; rows++)
        {
            origins.Add(placer.NextCardOrigin().Origin);
            var spec = Spec(Fixed(20));
            spec.RenderPlane = SerializablePlane.FromPlane(placer.NextCardOrigin());
            placer.Place(f.Render(spec, Enumerable.Range(0, rows).Select(_ => Row(new TextCell { Text = "x" })).ToArray()));
        }
        // FlushRow closes the half-filled second row, so the next origin drops below the third
        // table.
        placer.FlushRow();

        // Table heights: header 2 + 2 per row.
        Assert.Equal(new[] { (0.0, 0.0), (25, 0), (0, -9) }, origins.Select(o => (o.X, Math.Round(o.Y, 3))));
        // The third table ends at -9 - 8 = -17, and the row gutter of 3 puts the next origin at
        // -20.
        Assert.Equal(-20, placer.NextCardOrigin().Origin.Y, 3);
        // The total bounds run from the third table's bottom at -17 to the second table's right
        // edge at 25 + 20 = 45.
        Assert.Equal((0, -17, 45), (placer.TotalBounds.Min.X, Math.Round(placer.TotalBounds.Min.Y, 3), placer.TotalBounds.Max.X));
        // Geometry and attributes stay parallel lists as tables are added.
        Assert.Equal(placer.Geometry.Count, placer.Attributes.Count);
    }
}

public class SpecAndUnitTests
{
    [Fact]
    public void ConvertUnitsConvertsLengthsAndKeepsTheRest()
    {
        var spec = Spec(new TableColumn { ColumnKey = "a", DeclaredWidth = 100, MinWidth = 20, HeaderTextOverride = "A", ShowHeaderCell = false, IsVirtual = true });
        spec.MinTableWidth = 1000;
        spec.ModelScale = 50;
        spec.ForceUpperCase = true;
        spec.Timestamp = spec.LastUpdated = new DateTime(2020, 1, 2);
        // Converting to the spec's own units gives back the same instance rather than a copy.
        Assert.Same(spec, spec.ConvertUnits(UnitSystem.Millimeters));

        var metres = spec.ConvertUnits(UnitSystem.Meters);
        // Millimetres to metres divides lengths by 1000: 1000 becomes 1 and padding 1 becomes
        // 0.001. ModelScale has no unit and stays 50.
        Assert.Equal((UnitSystem.Meters, 1.0, 0.001, 50.0), (metres.Units, metres.MinTableWidth, metres.CellPadding.Left, metres.ModelScale));
        Assert.Equal((0.1, 0.02), (metres.TableColumns[0].DeclaredWidth, metres.TableColumns[0].MinWidth));
        // Non-length column settings carry over unchanged.
        Assert.Equal(("A", false, true), (metres.TableColumns[0].HeaderTextOverride, metres.TableColumns[0].ShowHeaderCell, metres.TableColumns[0].IsVirtual));
        Assert.Equal((true, spec.Timestamp, spec.LastUpdated), (metres.ForceUpperCase, metres.Timestamp, metres.LastUpdated));
        Assert.Equal(2.54, UnitHelpers.ConvertLength(1, UnitSystem.Inches, UnitSystem.Centimeters), 9);
        // 72 points make one inch, or 25.4 mm, and negative point sizes give 0.
        Assert.Equal(25.4, UnitHelpers.PointsToUnits(72, UnitSystem.Millimeters), 9);
        Assert.Equal(0, UnitHelpers.PointsToUnits(-1, UnitSystem.Millimeters));
        Assert.Equal(0.352778, UnitHelpers.ResolveTextHeightForDocument(spec, UnitSystem.Centimeters), 6);
        spec.ExplicitFontHeightModelUnits = 7;
        // An explicit height in model units takes precedence and is returned as given, without
        // conversion to centimetres.
        Assert.Equal(7, UnitHelpers.ResolveTextHeightForDocument(spec, UnitSystem.Centimeters));
    }

    [Fact]
    public void PaperSpaceForcesModelScaleToOne()
    {
        var spec = new RhinoTableSpec { ModelScale = 50 };
        spec.Target = RenderTarget.PaperSpace;
        // Paper space pins the scale at 1 and ignores later writes.
        Assert.Equal(1, spec.ModelScale);
        spec.ModelScale = 20;
        Assert.Equal(1, spec.ModelScale);
        spec.Target = RenderTarget.ModelSpace;
        spec.ModelScale = -3;
        // Back in model space, a negative scale becomes 1, while a positive one is kept.
        Assert.Equal(1, spec.ModelScale);
        spec.ModelScale = 20;
        Assert.Equal(20, spec.ModelScale);
        Assert.Contains("ModelScale: 20", spec.ToDebugString());
        // ToString reports the column count, which is 0 for a spec with no columns.
        Assert.Contains("Columns: 0", spec.ToString());
    }

    [Fact]
    public void AnnotationScaleFollowsTheRenderedSpec()
    {
        using var f = new TableFixture();
        // Before any render, the context's scale is 1.
        Assert.Equal(1.0, f.Context.AnnotationScale);
        var spec = Spec(Fixed(1));
        spec.Units = UnitSystem.Centimeters;
        spec.ModelScale = 50;
        var border = Box(f.Render(spec, Row()).Geometry.Last(g => g is Curve));
        // Centimetres in a millimetre document at model scale 50 give 10 × 50 = 500, so the 1-unit
        // column draws a border 500 wide.
        Assert.Equal(500, f.Context.AnnotationScale, 9);
        Assert.Equal(500, border.Max.X - border.Min.X, 6);
        spec.Target = RenderTarget.PaperSpace;
        f.Render(spec, Row());
        // A paper-space render sets the context's scale back to 1.
        Assert.Equal(1, f.Context.AnnotationScale);
    }

    [Fact]
    public void ColumnUpsertMergesSchemaDefaultsIntoExistingColumns()
    {
        var existing = new List<TableColumn>
        {
            new() { ColumnKey = "custom", DeclaredWidth = 5 },
            new() { ColumnKey = "NAME", DefaultHeaderText = "old", DeclaredWidth = -1, IsVisible = false, HeaderTextOverride = "Mine" },
        };
        var defaults = new List<TableColumn>
        {
            new() { ColumnKey = "name", DefaultHeaderText = "Name", DeclaredWidth = 40 },
            new() { ColumnKey = "qty", DefaultHeaderText = "Qty", DeclaredWidth = 15, IsVisible = false },
        };

        // Keys match without regard to case, and the existing key "NAME" is kept. The schema
        // supplies the default header text. Since the existing width of -1 is not usable, it takes
        // 40. The existing hidden state and header override remain.
        RhinoTableColumnUpsert.UpsertColumns(existing, defaults, schemaOwnsDeclaredWidth: false, schemaOwnsVisibility: false);

        // Schema columns come first in schema order, followed by existing columns the schema does
        // not know.
        Assert.Equal(new[] { "NAME", "qty", "custom" }, existing.Select(c => c.ColumnKey));
        Assert.Equal(("Name", "Mine", 40.0, false), (existing[0].DefaultHeaderText, existing[0].HeaderTextOverride, existing[0].DeclaredWidth, existing[0].IsVisible));
        // The newly added qty column is visible even though its schema entry is hidden.
        Assert.True(existing[1].IsVisible);

        // Unknown columns are dropped, and with the other flags left at their defaults, the
        // schema's width 9 replaces 15.
        RhinoTableColumnUpsert.UpsertColumns(existing, new List<TableColumn> { new() { ColumnKey = "qty", DeclaredWidth = 9 } }, preserveUnknownExistingColumns: false);
        Assert.Equal((9.0, true), (Assert.Single(existing).DeclaredWidth, existing[0].IsVisible));
        // A blank column key is refused.
        Assert.Throws<InvalidOperationException>(() => RhinoTableColumnUpsert.UpsertColumns(existing, new List<TableColumn> { new() { ColumnKey = " " } }));
    }
}

/// <summary>
/// Treats two coordinate pairs as equal when both parts differ by less than 1e-4. The hash is
/// constant, so comparisons always fall through to Equals.
/// </summary>
public class Tolerance : IEqualityComparer<(double, double)>
{
    public bool Equals((double, double) a, (double, double) b) => Math.Abs(a.Item1 - b.Item1) < 1e-4 && Math.Abs(a.Item2 - b.Item2) < 1e-4;
    public int GetHashCode((double, double) obj) => 0;
}
