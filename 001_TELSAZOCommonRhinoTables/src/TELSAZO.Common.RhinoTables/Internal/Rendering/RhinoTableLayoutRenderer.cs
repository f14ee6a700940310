/*
 * Turns an already computed table layout into Rhino geometry, each piece paired with object
 * attributes. Render first emits the title and description through AddChromeViaHandlers, then
 * every cell through the handler its resolver picks, then an optional outer border and per-row
 * underlines, and last a bounding box over everything emitted. Geometry and Attributes are always
 * appended together, so index i in one belongs to index i in the other. A failure in a single
 * cell, the border or an underline becomes a warning rather than an exception, so one bad piece
 * does not stop the rest of the table.
 */
namespace TELSAZO.Common.RhinoTables.Internal.Rendering;

using TELSAZO.Common.RhinoTables.Graphics;
using TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

internal static class RhinoTableLayoutRenderer
{
    internal static RhinoTableRenderResult Render(RhinoTableLayout layout, ObjectAttributes baseAttributes = null)
    {
        if (layout == null)
            throw new ArgumentNullException(nameof(layout));

        // HasBeenComputed is set at the end of ComputeLayout, so rendering a freshly built layout
        // without computing it first throws here.
        if (!layout.HasBeenComputed)
            throw new InvalidOperationException("The layout has not been computed. Please compute the layout before rendering.");

        var result = new RhinoTableRenderResult();
        var cell_resolver = new TableCellHandlerResolver();

        var rows = layout.GetComputedRows();
        var rowCount = rows.Count;

        AddChromeViaHandlers(layout, result);

        for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            var row = rows[rowIndex];

            // Cells are drawn at the insertion planes and bounds that compute assigned to them; a
            // handler may return several items for one cell, and each item keeps its own
            // attributes.
            for (var columnIndex = 0; columnIndex < row.Cells.Count; columnIndex++)
            {
                var cell = row.Cells[columnIndex];
                if (cell == null)
                    continue;

                // A throwing handler only loses its own cell: the warning records the row and cell
                // index, and the loop moves on to the next cell.
                try
                {
                    var handler = cell_resolver.Resolve(cell);
                    var rendered = handler.Render(cell, layout);
                    foreach (var item in rendered)
                    {
                        result.Geometry.Add(item.Geometry);
                        result.Attributes.Add(item.Attributes);
                    }
                }
                catch (Exception ex)
                {
                    result.Warnings.Add($"Cell render failed at row {rowIndex}, cell {columnIndex}: {ex.Message}");
                }
            }
        }

        // Attributes are created once per role and duplicated for each curve, so every added curve
        // owns a separate attributes object.
        var borderAttributes = layout.RuntimeContext.AttributesResolver.Create(RhinoTableGraphicRole.BorderLine);
        // Outer border
        if (layout.DrawBorder)
        {
            try
            {
                // The border starts below the title and description, because the origin moves
                // along RenderYAxis by ComputedChromeHeight. Width and height are clamped at zero
                // and multiplied by EffectiveScale, so a table 120 units wide at scale 2 gives a
                // rectangle 240 units wide.
                var outerOrigin = layout.RenderOrigin + (layout.RenderYAxis * layout.ComputedChromeHeight);
                var outerPlane = new Plane(outerOrigin, layout.RenderXAxis, layout.RenderYAxis);
                var width = Math.Max(layout.TotalModelWidth, 0.0) * layout.EffectiveScale;
                var height = Math.Max(layout.TotalHeight, 0.0) * layout.EffectiveScale;
                var outerRect = new Rectangle3d(outerPlane, new Interval(0, width), new Interval(0, height));
                result.Geometry.Add(outerRect.ToNurbsCurve());
                result.Attributes.Add(borderAttributes.Duplicate());
            }
            catch (Exception ex)
            {
                result.Warnings.Add($"Border render failed: {ex.Message}");
            }
        }

        var underlineAttributes = layout.RuntimeContext.AttributesResolver.Create(RhinoTableGraphicRole.Underline);
        // Per-row Underlines (optional)
        for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            if (!layout.ShouldUnderline(rowIndex))
                continue;

            try
            {
                var ul = layout.GetRowUnderline(rowIndex);
                result.Geometry.Add(new LineCurve(ul));
                result.Attributes.Add(underlineAttributes.Duplicate());
            }
            catch (Exception ex)
            {
                result.Warnings.Add($"Underline render failed at row {rowIndex}: {ex.Message}");
            }
        }

        try
        {
            // The result bounds are the union of every emitted part: chrome, cells, border and
            // underlines. Any exception here is swallowed without a warning, and SetBounds is then
            // not called.
            var bbox = BoundingBox.Empty;
            foreach (var part in result.Geometry)
            {
                bbox.Union(part.GetBoundingBox(true));
            }
            result.SetBounds(bbox);
        }
        catch { }

        return result;
    }

    /// <summary>
    /// Keeps only the geometry and drops the attributes, warnings and bounds; the layout must still
    /// be computed first.
    /// </summary>
    public static IEnumerable<GeometryBase> Generate(RhinoTableLayout layout)
    {
        return Render(layout).Geometry;
    }

    /// <summary>
    /// Redraws the title and description with the heights measured during compute, stacking them
    /// from y = 0 downward with the same gap. This keeps their placement consistent with the
    /// ComputedChromeHeight that the rows were shifted by.
    /// </summary>
    private static void AddChromeViaHandlers(RhinoTableLayout layout, RhinoTableRenderResult result)
    {
        var hasTitle = layout.HasTitle; 
        var hasDescription = layout.HasDescription;

        if (hasTitle == false && hasDescription == false)
            return;

        var planeOrigin = layout.Plane.Origin;
        var totalWidth_u = Math.Max(layout.TotalModelWidth, 0.0);
        var chromePad = layout.Spec.ChromePadding;
        // A full-width column built only for this call stands in for the chrome cells, so handlers
        // see the table's total width as the space available, as they did in the measuring pass.
        var spanColumn = new TableColumn{ IsVisible = true, WidthMode = ColumnWidthMode.Fixed, CalculatedWidth = totalWidth_u };
        var cell_resolver = new TableCellHandlerResolver();

        double chrome_cursor_y = 0;

        // Title first (if enabled)

        if(hasTitle == true)
        {
            // Use the SAME bounds as compute-phase measurement — this includes
            // role-based padding amplification and text wrapping.
            var titleBounds = layout.TitleBounds;
            var titleHeight = titleBounds.Y.Length;

            var titleBboxU = new Interval2d
            (
                new Interval(0, totalWidth_u),
                new Interval(chrome_cursor_y, chrome_cursor_y + titleHeight)
            );

            var titleContentBboxU = new Interval2d
            (
                new Interval(titleBboxU.X.Min + chromePad.Left, titleBboxU.X.Max - chromePad.Right),
                new Interval(titleBboxU.Y.Min + chromePad.Top, titleBboxU.Y.Max - chromePad.Bottom)
            );

            // The insertion plane sits chromePad.Left in from the origin and chrome_cursor_y down,
            // with its Y axis flipped so that layout y grows downward, the same way cell planes
            // are built.
            var titleCell = new TextCell
            {
                Text = layout.Spec.TableName,
                TextRole = RhinoTableRuntimeContext.TableTextRole.TableTitle,
                Column = spanColumn,
                Padding = chromePad,
                HorizontalAlignment = CellHorizontalAlignment.Left,
                VerticalAlignment = CellVerticalAlignment.Top,
                Bounds = titleBboxU,
                ContentBounds = titleContentBboxU,
                InsertionPlane = SerializablePlane.FromPlane(new Plane(planeOrigin + (layout.Plane.XAxis * chromePad.Left) - (layout.Plane.YAxis * chrome_cursor_y), layout.Plane.XAxis, -layout.Plane.YAxis)),
            };

            var titleHandler = cell_resolver.Resolve(titleCell);
            var titleRendered = titleHandler.Render(titleCell, layout);
            
            // Nudge the insertion point left so the visual ink left-margin
            // matches the chrome padding exactly.
            foreach (var item in titleRendered)
            {
                // Text ink can start left or right of its insertion point. Measuring in the
                // insertion plane and shifting by -Min.X puts the leftmost edge exactly on the
                // padded margin: a Min.X of 0.3 moves the text 0.3 units back along the plane's X
                // axis. Shifts smaller than 1e-9 are skipped.
                if (item.Geometry is TextEntity te)
                {
                    var plane = titleCell.InsertionPlane.ToRhinoPlane();
                    var bbox = te.GetBoundingBox(plane);
                    if (bbox.IsValid)
                    {
                        var correction = -bbox.Min.X;
                        if (Math.Abs(correction) > 1e-9)
                        {
                            te.Transform(Transform.Translation(plane.XAxis * correction));
                        }
                    }
                }
                result.Geometry.Add(item.Geometry);
                result.Attributes.Add(item.Attributes);
            }
            
            // The gap is added even when no description follows; it only affects placement when a
            // description is drawn, which matches compute adding it only in that case.
            chrome_cursor_y += titleHeight + layout.Spec.ChromeGapAfterTitle;
        }

        // Description next (if enabled)
        if (hasDescription == true)
        {
            // The description mirrors the title: its height comes from the compute-phase
            // DescriptionBounds, its top sits at the cursor past the title and gap, and it gets
            // the same padding and left-margin correction.
            var descBounds = layout.DescriptionBounds;
            var descriptionHeight =  descBounds.Y.Length;
            var descBboxU = new Interval2d(new Interval(0, totalWidth_u), new Interval(chrome_cursor_y, chrome_cursor_y + descriptionHeight));
            var descContentBboxU = new Interval2d(new Interval(descBboxU.X.Min + chromePad.Left, descBboxU.X.Max - chromePad.Right), new Interval(descBboxU.Y.Min + chromePad.Top, descBboxU.Y.Max - chromePad.Bottom));
            var descCell = new TextCell
            {
                Text = layout.Spec.TableDescription,
                TextRole = RhinoTableRuntimeContext.TableTextRole.TableDescription,
                Column = spanColumn,
                Padding = chromePad,
                HorizontalAlignment = CellHorizontalAlignment.Left,
                VerticalAlignment = CellVerticalAlignment.Top,
                Bounds = descBboxU,
                ContentBounds = descContentBboxU,
                InsertionPlane = SerializablePlane.FromPlane(new Plane(planeOrigin + (layout.Plane.XAxis * chromePad.Left) - (layout.Plane.YAxis * chrome_cursor_y), layout.Plane.XAxis, -layout.Plane.YAxis)),
            };

            var descHandler = cell_resolver.Resolve(descCell);
            var descRendered = descHandler.Render(descCell, layout);

            // Same left-margin correction as title.
            foreach (var item in descRendered)
            {
                if (item.Geometry is TextEntity te)
                {
                    var plane = descCell.InsertionPlane.ToRhinoPlane();
                    var bbox = te.GetBoundingBox(plane);
                    if (bbox.IsValid)
                    {
                        var correction = -bbox.Min.X;
                        if (Math.Abs(correction) > 1e-9)
                        {
                            te.Transform(Transform.Translation(plane.XAxis * correction));
                        }
                    }
                }
                result.Geometry.Add(item.Geometry);
                result.Attributes.Add(item.Attributes);
            }
        }
    }
}
