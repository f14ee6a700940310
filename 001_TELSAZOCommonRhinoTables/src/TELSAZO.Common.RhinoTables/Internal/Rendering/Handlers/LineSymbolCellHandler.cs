/*
 * Draws a line-symbol cell as Rhino curves (circle, cross, X, single or diagonal line, square or
 * triangle) centred in the cell's content area. Measure reports only the cell's explicit Size.
 * Render needs the layout's runtime context to supply both a Rhino document and an attributes
 * resolver. It builds one attributes object, adjusts its layer and plot weight, and hands a copy
 * of it to each curve from the local Curves iterator.
 */
using TELSAZO.Common.RhinoTables.Graphics;

namespace TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers;

internal sealed class LineSymbolCellHandler : ITableCellHandler
{
    public Size2d Measure(TableCell cell, RhinoTableLayout layout)
    {
        if (cell is LineSymbolCell c && c.Size is { } s)
            return s;
        return default;
    }

    public IEnumerable<RenderItem> Render(TableCell cell, RhinoTableLayout layout)
    {
        if (cell is not LineSymbolCell lsc) yield break;
        var doc = layout.RuntimeContext?.RhinoDoc;
        if (doc is null) yield break;
        var r = layout.RuntimeContext?.AttributesResolver;
        if (r is null) yield break;

        var atts = r.Create(RhinoTableGraphicRole.CellLineSymbol, lsc.LayerId, lsc, layout.RuntimeContext!);

        // The path override applies only when no layer id is given. A path the document does not
        // know (negative index) leaves the resolver's layer in place.
        if (!lsc.LayerId.HasValue && !string.IsNullOrWhiteSpace(lsc.TargetLayerPathOverride))
        {
            var li = doc.Layers.FindByFullPath(lsc.TargetLayerPathOverride, RhinoMath.UnsetIntIndex);
            if (li >= 0) atts.LayerIndex = li;
        }

        // A weight in millimetres replaces the plot weight and marks it as coming from the object
        // rather than from the layer.
        if (lsc.LineWeightMm.HasValue) { atts.PlotWeight = lsc.LineWeightMm.Value; atts.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject; }

        var bounds = lsc.ContentBounds;
        var w = bounds.X.Length;
        var h = bounds.Y.Length;
        // Size replaces only the extents, because the centre still comes from ContentBounds. For
        // example, bounds 0..10 by 0..6 with Size 4x2 gives centre (5, 3) and half sizes 2 and 1.
        if (lsc.Size.HasValue) { w = lsc.Size.Value.Width; h = lsc.Size.Value.Height; }
        if (w <= 0 || h <= 0) yield break;

        var cx = (bounds.X.Min + bounds.X.Max) * 0.5;
        var cy = (bounds.Y.Min + bounds.Y.Max) * 0.5;
        var hw = w * 0.5;
        var hh = h * 0.5;
        // The circle takes the smaller half-extent so it fits a non-square box: half sizes 5 and 3
        // give radius 3.
        var r0 = Math.Min(hw, hh);

        static Point3d P(RhinoTableLayout layout, double x, double y) => layout.ToWorld(x, y);

        foreach (var crv in Curves())
            if (crv is not null) yield return new RenderItem(crv, atts.Duplicate(), RhinoTableGraphicRole.CellLineSymbol);

        IEnumerable<Curve> Curves()
        {
            // Larger local Y is lower (SymbolCellHandler puts Bottom at the larger Y), so cy - hh
            // is the top edge. A symbol value not listed here yields no curves.
            switch (lsc.Symbol)
            {
                case LineSymbolType.Circle:
                {
                    var plane = layout.Plane;
                    // The circle is built directly in world space, so its radius is multiplied by
                    // EffectiveScale here, while the line end points go through ToWorld.
                    var circle = new Circle(new Plane(P(layout, cx, cy), plane.XAxis, -plane.YAxis), r0 * layout.EffectiveScale);
                    yield return circle.ToNurbsCurve();
                    break;
                }
                case LineSymbolType.Cross:
                    yield return new LineCurve(P(layout, cx - hw, cy), P(layout, cx + hw, cy));
                    yield return new LineCurve(P(layout, cx, cy - hh), P(layout, cx, cy + hh));
                    break;
                case LineSymbolType.XCross:
                    yield return new LineCurve(P(layout, cx - hw, cy - hh), P(layout, cx + hw, cy + hh));
                    yield return new LineCurve(P(layout, cx + hw, cy - hh), P(layout, cx - hw, cy + hh));
                    break;
                case LineSymbolType.HorizontalLine:
                    yield return new LineCurve(P(layout, cx - hw, cy), P(layout, cx + hw, cy));
                    break;
                case LineSymbolType.VerticalLine:
                    yield return new LineCurve(P(layout, cx, cy - hh), P(layout, cx, cy + hh));
                    break;
                case LineSymbolType.DiagonalLine:
                    yield return new LineCurve(P(layout, cx - hw, cy + hh), P(layout, cx + hw, cy - hh));
                    break;
                case LineSymbolType.DiagonalLineReverse:
                    yield return new LineCurve(P(layout, cx - hw, cy - hh), P(layout, cx + hw, cy + hh));
                    break;
                case LineSymbolType.Square:
                {
                    var pts = new[]
                    {
                        P(layout, cx - hw, cy - hh), P(layout, cx + hw, cy - hh),
                        P(layout, cx + hw, cy + hh), P(layout, cx - hw, cy + hh), P(layout, cx - hw, cy - hh),
                    };
                    yield return new Polyline(pts).ToNurbsCurve();
                    break;
                }
                case LineSymbolType.Triangle:
                {
                    // The apex is at the top centre and the base runs along the bottom edge; the
                    // first point is repeated to close the outline.
                    var pts = new[]
                    {
                        P(layout, cx, cy - hh), P(layout, cx + hw, cy + hh), P(layout, cx - hw, cy + hh), P(layout, cx, cy - hh),
                    };
                    yield return new Polyline(pts).ToNurbsCurve();
                    break;
                }
            }
        }
    }
}
