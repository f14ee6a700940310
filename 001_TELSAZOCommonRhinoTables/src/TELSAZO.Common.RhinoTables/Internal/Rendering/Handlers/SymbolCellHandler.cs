/*
 * Places a reusable symbol's stored geometry inside a symbol cell. The symbol keeps its own size
 * and is positioned in the content area by the cell's or the column's alignment. One
 * scale-and-plane transform then maps it from its own coordinates into world space. Render can
 * emit a border rectangle first, then a copy of each geometry item. Text keeps the layout's
 * orientation and gets a dimension style, hatches get a solid pattern, and attributes come from
 * the item's graphic role or, failing that, from the item itself.
 */
using TELSAZO.Common.RhinoTables.Cards;
using TELSAZO.Common.RhinoTables.Graphics;
using TELSAZO.Common.RhinoTables.Symbols;

namespace TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers;

internal sealed class SymbolCellHandler : ITableCellHandler
{
    /// <summary>
    /// An explicit cell Size wins over the symbol's own size; a cell without a symbol still reports
    /// its Size if it has one.
    /// </summary>
    public Size2d Measure(TableCell cell, RhinoTableLayout layout)
    {
        if (cell is not SymbolCell c)
            return default;
        if (c.Symbol is null)
            return c.Size ?? default;
        return c.Size ?? c.Symbol.Size;
    }

    public IEnumerable<RenderItem> Render(TableCell cell, RhinoTableLayout layout)
    {
        if (cell is not SymbolCell symbolCell || symbolCell.Symbol is null)
            yield break;

        var symbol = symbolCell.Symbol;
        Interval2d cb = cell.ContentBounds;
        var ha = ResolveHorizontalAlignment(symbolCell);
        var va = ResolveVerticalAlignment(symbolCell);

        // Placement uses the symbol's own size, not the cell's Size, so Size affects only
        // measuring.
        double localW = symbol.Size.Width;
        double localH = symbol.Size.Height;
        double contentW = cb.X.Length;
        double contentH = cb.Y.Length;

        // With content X 0..20 and a symbol 8 wide, the symbol starts at 6 when centred and at 12
        // when right-aligned. A symbol wider than the content overflows on both sides when
        // centred.
        double localOffsetX = ha switch
        {
            CellHorizontalAlignment.Center => cb.X.T0 + ((contentW - localW) * 0.5),
            CellHorizontalAlignment.Right => cb.X.T1 - localW,
            _ => cb.X.T0,
        };

        double localOffsetY = va switch
        {
            CellVerticalAlignment.Middle => cb.Y.T0 + ((contentH - localH) * 0.5),
            CellVerticalAlignment.Bottom => cb.Y.T1 - localH,
            _ => cb.Y.T0,
        };

        var symbolOrigin = new Interval2d(new Interval(localOffsetX, localOffsetX + localW), new Interval(localOffsetY, localOffsetY + localH));

        if (symbolCell.DrawBorder)
        {
            // Drawing a border requires RuntimeContext to be set. The border is emitted before,
            // and regardless of, the symbol geometry, and a non-positive EffectiveScale falls back
            // to 1 here and below.
            var borderAttrs = layout.RuntimeContext!.AttributesResolver.Create(RhinoTableGraphicRole.BorderLine);
            var borderScale = layout.EffectiveScale > 0.0 ? layout.EffectiveScale : 1.0;
            var borderPlane = new Plane(
                layout.ToWorld(symbolOrigin.X.T0, symbolOrigin.Y.T0),
                layout.Plane.XAxis,
                -layout.Plane.YAxis);
            var borderRect = new Rectangle3d(
                borderPlane,
                new Interval(0.0, symbol.Size.Width * borderScale),
                new Interval(0.0, symbol.Size.Height * borderScale));
            yield return new RenderItem(borderRect.ToNurbsCurve(), borderAttrs);
        }

        if (symbol.Geometry.Count == 0)
            yield break;

        Transform xform = BuildSymbolToWorldTransform(symbolOrigin, layout);
        double scale = layout.EffectiveScale > 0.0 ? layout.EffectiveScale : 1.0;
        var context = layout.RuntimeContext;

        foreach (StaticGeometryItem item in symbol.Geometry)
        {
            if (item.Geometry is TextEntity srcText)
            {
                if (srcText.Duplicate() is not TextEntity te) continue;
                // Only the text origin goes through the transform. The plane axes are reset to the
                // layout's unflipped axes, so the flipped Y of the symbol plane does not mirror
                // the text.
                te.Plane = new Plane(xform * te.Plane.Origin, layout.Plane.XAxis, layout.Plane.YAxis);
                te.TextHeight *= scale;
                // With a template and a source style, the style is brought in from the template.
                // Otherwise the document's Data text style is used, so DocDimStyles must be set in
                // that case.
                if (context!.RhinoDoc is not null)
                    te.DimensionStyleId = context.Template3dm is not null && item.SourceDimStyleId != Guid.Empty
                        ? Graphics.RhinoDimStyleHelper.EnsureFromTemplate(context.RhinoDoc, context.Template3dm, item.SourceDimStyleId)
                        : context.DocDimStyles![RhinoTableRuntimeContext.TableTextRole.Data].Id;
                var textAttrs = item.GraphicRole.HasValue
                    ? context.AttributesResolver.Create(item.GraphicRole.Value)
                    : item.Attributes;
                yield return new RenderItem(te, textAttrs);
            }
            else
            {
                GeometryBase? dupe = item.Geometry.Duplicate();
                if (dupe is null) continue;
                if (dupe.ObjectType == ObjectType.Hatch)
                {
                    var doc = context?.RhinoDoc;
                    if (doc is not null)
                        ((Hatch)dupe).PatternIndex = RhinoHatchPatternHelper.FindOrCreate(doc, "Solid", null);
                }
                dupe.Transform(xform);
                var attrs = item.GraphicRole.HasValue
                    ? context!.AttributesResolver.Create(item.GraphicRole.Value)
                    : item.Attributes;
                yield return new RenderItem(dupe, attrs);
            }
        }
    }

    private static CellHorizontalAlignment ResolveHorizontalAlignment(SymbolCell cell)
    {
        // Left counts as unset, so a cell cannot force Left against a column that chose another
        // alignment; Top works the same way below.
        if (cell.HorizontalAlignment != CellHorizontalAlignment.Left)
            return cell.HorizontalAlignment;
        if (cell.Column is not null && cell.Column.HorizontalAlignment != CellHorizontalAlignment.Left)
            return cell.Column.HorizontalAlignment;
        return CellHorizontalAlignment.Left;
    }

    private static CellVerticalAlignment ResolveVerticalAlignment(SymbolCell cell)
    {
        if (cell.VerticalAlignment != CellVerticalAlignment.Top)
            return cell.VerticalAlignment;
        if (cell.Column is not null && cell.Column.VerticalAlignment != CellVerticalAlignment.Top)
            return cell.Column.VerticalAlignment;
        return CellVerticalAlignment.Top;
    }

    private static Transform BuildSymbolToWorldTransform(Interval2d symbolOrigin, RhinoTableLayout layout)
    {
        Point3d originWorld = layout.ToWorld(symbolOrigin.X.T0, symbolOrigin.Y.T0);
        var localPlane = new Plane(originWorld, layout.Plane.XAxis, -layout.Plane.YAxis);
        var scale = layout.EffectiveScale > 0.0 ? layout.EffectiveScale : 1.0;
        // The rightmost factor runs first: geometry is scaled about the world origin, then WorldXY
        // is mapped onto a plane at the symbol's corner whose Y runs along the layout's negative Y
        // axis.
        return Transform.PlaneToPlane(Plane.WorldXY, localPlane) * Transform.Scale(Point3d.Origin, scale);
    }
}
