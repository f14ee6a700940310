using Rhino;
using Rhino.Geometry;
using RhinoTableLayout = TELSAZO.Common.RhinoTables.Internal.Layout.RhinoTableLayout;

namespace TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers;

/// <summary>
/// Renders a <see cref="HatchCell"/> as a rectangular <see cref="Hatch"/>
/// (with an optional visible boundary) sized to fill the cell's content area.
/// </summary>
/// <remarks>
/// A <c>Polyline → NurbsCurve</c> rectangle is passed to
/// <see cref="Hatch.Create(IEnumerable{Curve}, int, double, double, double)"/>
/// using the resolved style's pattern index, rotation, and scale.  If the
/// resolved style provides a boundary layer path, the hatch's visible
/// boundary is placed on that layer.
/// </remarks>
internal sealed class HatchCellHandler : ITableCellHandler
{
    public Size2d Measure(TableCell cell, RhinoTableLayout layout)
    {
        // Explicit size wins; otherwise no preferred size is reported.
        if (cell is HatchCell hc && hc.Size is { } size)
            return size;
        return default;
    }

    public IEnumerable<RenderItem> Render(TableCell cell, RhinoTableLayout layout)
    {
        if (cell is not HatchCell hatchCell)
            yield break;

        // Runtime / style resolution guards — bail with no geometry when the
        // hatch cannot be resolved, rather than emitting a placeholder fill.
        RhinoDoc? doc = layout.RuntimeContext?.RhinoDoc;
        if (doc is null)
            yield break;

        Graphics.IGraphicStyleResolver? graphicResolver = layout.RuntimeContext?.GraphicStyleResolver;
        if (graphicResolver is null)
            yield break;

        IRhinoTableAttributesResolver? attributesResolver = layout.RuntimeContext?.AttributesResolver;
        if (attributesResolver is null)
            yield break;

        // StyleKey is required — there is nothing to fall back on.
        if (string.IsNullOrWhiteSpace(hatchCell.StyleKey))
            yield break;

        var hatchAttrs = attributesResolver.Create(Graphics.RhinoTableGraphicRole.CellHatch,
            sourceDimensionStyleId: null, tableCell: hatchCell, runtimeContext: layout.RuntimeContext);

        Graphics.ResolvedHatchStyle resolved;
        // C# allows no yield inside a try that has a catch, so the style is resolved into a local
        // first. Any exception ends rendering with no geometry.
        try
        {
            resolved = graphicResolver.ResolveHatchStyle(hatchCell.StyleKey, doc);
        }
        catch
        {
            yield break;
        }

        // A negative index keeps the layer chosen by the attributes resolver.
        if (resolved.LayerIndex >= 0)
            hatchAttrs.LayerIndex = resolved.LayerIndex;

        double hatchScale = hatchCell.ScaleOverride ?? resolved.Scale;
        double hatchRot = hatchCell.RotationOverrideRadians ?? resolved.RotationRadians;

        // Explicit pattern name on the cell overrides the style's index.
        int patternIndex;
        if (!string.IsNullOrWhiteSpace(hatchCell.PatternNameOverride))
        {
            var template = layout.RuntimeContext?.Template3dm;
            patternIndex = Graphics.RhinoHatchPatternHelper.FindOrCreate(
                doc, hatchCell.PatternNameOverride, template);
        }
        else
        {
            // A pattern name wins over PatternIndexOverride, which wins over the style's index.
            patternIndex = hatchCell.PatternIndexOverride ?? resolved.HatchPatternIndex;
        }

        // Centred rectangle inside the cell's content bounds — the cell's
        // ContentBounds is in table coordinates and its corners are converted
        // to world space through the layout.
        Interval2d contentBounds = hatchCell.ContentBounds;
        double w = contentBounds.X.Length;
        double h = contentBounds.Y.Length;

        // A cell-level explicit size, if present, can shrink the content bounds.
        if (hatchCell.Size is { } explicitSize)
        {
            w = Math.Min(w, explicitSize.Width);
            h = Math.Min(h, explicitSize.Height);
        }

        // Worked example: X 0..10, Y 0..4 and Size 6×8 give w=6, h=4, a centre of (5,2), u 2..8
        // and v 0..4.
        double centreX = (contentBounds.X.Min + contentBounds.X.Max) * 0.5;
        double centreY = (contentBounds.Y.Min + contentBounds.Y.Max) * 0.5;

        double u0 = centreX - (w * 0.5);
        double u1 = centreX + (w * 0.5);
        double v0 = centreY - (h * 0.5);
        double v1 = centreY + (h * 0.5);

        Point3d WorldPoint(double x, double y)
            => layout.ToWorld(x, y);

        // The first point is repeated so the polyline is closed.
        var boundaryPts = new[]
        {
            WorldPoint(u0, v0),
            WorldPoint(u1, v0),
            WorldPoint(u1, v1),
            WorldPoint(u0, v1),
            WorldPoint(u0, v0),
        };

        NurbsCurve? nurbs = new Polyline(boundaryPts).ToNurbsCurve();
        if (nurbs is null)
            yield break;

        // A zero or negative scale falls back to 1.0; for example, an override of -2 hatches at
        // scale 1.
        double scale = hatchScale <= 0.0 ? 1.0 : hatchScale;

        var hatches = Hatch.Create(
            new Curve[] { nurbs },
            patternIndex,
            hatchRot,
            scale,
            doc.ModelAbsoluteTolerance);

        // A null or empty result emits nothing. Only the first hatch is used.
        if (hatches is not { Length: > 0 })
            yield break;

        yield return new RenderItem(hatches[0], hatchAttrs, Graphics.RhinoTableGraphicRole.CellHatch);

        // Optional boundary curve on the resolved boundary layer.
        if (!hatchCell.SuppressBoundary)
        {
            // The cell's path takes precedence over the style's.
            string? boundaryLayer = hatchCell.BoundaryLayerPath ?? resolved.BoundaryLayerPath;
            if (!string.IsNullOrWhiteSpace(boundaryLayer))
            {
                var template = layout.RuntimeContext?.Template3dm;
                int boundaryLayerIndex = Graphics.RhinoLayerHelper.FindOrCreateLayer(
                    doc.Layers, boundaryLayer, template);

                // A negative index skips the boundary only; the hatch has already been yielded.
                if (boundaryLayerIndex >= 0)
                {
                    var boundaryAttrs = attributesResolver.Create(
                        Graphics.RhinoTableGraphicRole.CellHatchBoundary,
                        sourceDimensionStyleId: null, tableCell: hatchCell,
                        runtimeContext: layout.RuntimeContext);
                    boundaryAttrs.LayerIndex = boundaryLayerIndex;
                    yield return new RenderItem(nurbs, boundaryAttrs, Graphics.RhinoTableGraphicRole.CellHatchBoundary);
                }
            }
        }
    }
}
