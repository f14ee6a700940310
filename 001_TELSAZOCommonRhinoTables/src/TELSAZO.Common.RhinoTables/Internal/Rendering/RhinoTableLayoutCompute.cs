namespace TELSAZO.Common.RhinoTables.Internal.Rendering;
using TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;

internal static class RhinoTableLayoutCompute
{
    // =========================================================================
    // COMPUTE LAYOUT
    // =========================================================================
    public static void ComputeLayout(RhinoTableLayout layout)
    {
        // A null Rows list returns before ComputedRows or HasBeenComputed are set, so the layout
        // is left as it was.
        if (layout == null) throw new ArgumentNullException(nameof(layout));
        if (layout.Rows == null) return;

        // -----------------------------------------------------------
        // 1) Determine “ComputedRows” by prepending optional header.
        // -----------------------------------------------------------
        var newRows = new List<TableRow>();

        // Check if the first row is already a header row.
        var firstRowIsHeader = (layout.Rows.Count > 0 && layout.Rows[0].Type == RowType.HEADER);

        // The header is prepended only when the first row is not already a header, so a
        // caller-supplied header is never duplicated.
        if (layout.RenderColumnHeaders && !firstRowIsHeader)
        {
            // ComputedHeaderRow is assigned only on this path; otherwise it keeps whatever value
            // it already had.
            layout.ComputedHeaderRow = RhinoTableLayout.BuildHeaderRow(layout);
            newRows.Add(layout.ComputedHeaderRow);
        }

        // layout.Rows is left untouched; every later pass works on ComputedRows (newRows), which
        // may carry the extra header.
        newRows.AddRange(layout.Rows);
        layout.ComputedRows = newRows;

        // Handler resolver for cell measurement/draw:
        var cell_resolver = new TableCellHandlerResolver();

        // -----------------------------------------------------------
        // 2) Collect visible columns
        // -----------------------------------------------------------
        var visibleColumns = new List<TableColumn>();
        foreach (var col in layout.Columns)
        {
            if (col != null && col.IsVisible)
            {
                visibleColumns.Add(col);
            }
        }

        // Reset column measured widths
        layout.Columns.ForEach(c => c.CalculatedWidth = 0);

        // -----------------------------------------------------------
        // 3) First pass width measurement (for AUTO + FILL logic)
        // -----------------------------------------------------------

        var hasMaxTableWidth = (layout.MaxTableWidth > 0);
        double fillTableWidth_u = hasMaxTableWidth
            ? layout.MaxTableWidth
            : layout.GetEstimatedMaxWidth();

        // If MinTableWidth was supplied, use it as the lower bound
        // for fillTableWidth_u so all FILL/AUTO columns know they should
        // be as wide as also can be.
        if (layout.MinTableWidth > 0)
            fillTableWidth_u = Math.Max(fillTableWidth_u, layout.MinTableWidth);

        // Sum Fixed columns, Count Fill columns
        double fixedSum_u = 0; int fillCount = 0;



        foreach (var col in layout.Columns)
        {
            // Hidden columns get zero width, so they add nothing to sums and do not advance
            // offsets.
            if (!col.IsVisible) { col.CalculatedWidth = 0; continue; }

            switch (col.WidthMode)
            {
                case ColumnWidthMode.Fixed:
                    // Fixed columns are floored at 1 unit, so a declared width of 0 or less still
                    // takes space.
                    col.CalculatedWidth = Math.Max(col.DeclaredWidth, 1.0);
                    fixedSum_u += col.CalculatedWidth;
                    break;

                case ColumnWidthMode.Fill:
                    fillCount++;
                    break;
            }
        }


        // Clamped at zero, so fixed columns wider than the table never give FILL columns a
        // negative share.
        var fillRemain_u = Math.Max(0, fillTableWidth_u - fixedSum_u);

        // reference minimum FILL column width of 50 mm
        var hardMinFillWidth_u = UnitHelpers.ConvertLength(50, UnitSystem.Millimeters, layout.Units);

        // Assign to all FILL columns - but not zero if no max table width is present
        var fillEach_u = (fillCount > 0 && hasMaxTableWidth)
            ? fillRemain_u / fillCount
            : 0;

        foreach (var col in layout.Columns)
        {
            if (col.IsVisible && col.WidthMode == ColumnWidthMode.Fill)
            {
                // Fall back to hardMinFillWidth if there is no MinWidth defined
                var minimumWidth_u = hardMinFillWidth_u;

                // if there is a MinWidth defined use the maximum of that and hardMinFillWidth_u
                if(col.MinWidth > 0)
                    minimumWidth_u = Math.Max(minimumWidth_u, col.MinWidth);

                // A FILL column is never narrower than 50 mm (in layout units) or its own
                // MinWidth, whichever is larger.
                col.CalculatedWidth = Math.Max(fillEach_u, minimumWidth_u);

            }
        }

        // Create a synthetic column to represent "span column" width so spanned rows can be measured separately.
        var spanVirtualColumn = new TableColumn
        {
            IsVisible = true,
            WidthMode = ColumnWidthMode.Fixed,
            DeclaredWidth = 0,
            CalculatedWidth = 0,
            Offset = 0,
        };

        // Measure each cell (first measurement for AUTO).
        layout.IsMeasuringAutoWidths = true;
        foreach (var row in newRows)
        {
            if (row.SpanAllColumns && row.Cells is { Count: > 0 })
            {
                // In this pass AUTO columns are still 0 wide, so a spanning cell is measured
                // against the FIXED and FILL widths only.
                spanVirtualColumn.CalculatedWidth = GetVisibleTableWidth(visibleColumns);
                // The factory leaves a spanning cell's Column null. The shared virtual column
                // gives the handler a width to measure against.
                row.Cells[0].Column = spanVirtualColumn;
            }

            foreach (var cell in row.Cells)
            {
                var handler = cell_resolver.Resolve(cell);
                cell.CalculatedSize = handler.Measure(cell, layout);
            }
        }
        

        // -----------------------------------------------------------
        // 4) Second pass: If any AUTO columns exist, finalize their width
        // -----------------------------------------------------------

        for (int c_index = 0; c_index < layout.Columns.Count; c_index++)
        {
            var col = layout.Columns[c_index];
            if (col.IsVisible && col.WidthMode == ColumnWidthMode.Auto)
            {
                double autoWidth_u = 0.0;

                foreach (var row in newRows)
                {
                    // For an AUTO column, measure rows only if the row is NOT an SPAN-ALL row
                    // and the row actually has enough cells to line up with this column.
                    if (!row.SpanAllColumns && row.Cells.Count > c_index)
                    {
                        var cell = row.Cells[c_index];

                        var cell_width_u
                            = cell.CalculatedSize.Width
                            + cell.Padding.Left
                            + cell.Padding.Right;

                        autoWidth_u = Math.Max(autoWidth_u, cell_width_u);
                    }
                }

                // Pad the AUTO width a little left/right
                autoWidth_u += Math.Max(autoWidth_u * 0.01, UnitHelpers.ConvertLength(0.5, UnitSystem.Millimeters, layout.Units));

                // floor at 10mm
                {
                    var hardMinAutoWidth_u = UnitHelpers.ConvertLength(10, UnitSystem.Millimeters, layout.Units);

                    // respect user-specified MinWidth
                    if (col.MinWidth > 0)
                        hardMinAutoWidth_u = Math.Max(hardMinAutoWidth_u, col.MinWidth);

                    // Example in mm: a widest cell of 40 gives 40.4, and 20 gives 20.5 (0.5 mm
                    // beats 1%). A widest cell of 5 gives 5.5, which the floor raises to 10. An
                    // AUTO column with no measured cells ends at 10 mm or its MinWidth.
                    col.CalculatedWidth = Math.Max(autoWidth_u, hardMinAutoWidth_u);
                }
            }
        }

        // 4a) Recompute FILL columns based on final AUTO widths
        fixedSum_u = 0;
        // On this recount every visible non-FILL column counts as taken, including the AUTO widths
        // just finalized. FIXED widths carry over from the first pass.
        fillCount = 0;

        foreach (var col in layout.Columns)
        {
            if (col.IsVisible)
            {
                if (col.WidthMode == ColumnWidthMode.Fill)
                {
                    fillCount++;
                }
                else
                {
                    fixedSum_u += col.CalculatedWidth;
                }
            }
        }

        double fillRemain2_u = Math.Max(0, fillTableWidth_u - fixedSum_u);
        double fillEachFinal_u = (fillCount > 0 && hasMaxTableWidth)
            ? fillRemain2_u / fillCount
            : 0;

        foreach (var col in layout.Columns)
        {
            if (col.IsVisible && col.WidthMode == ColumnWidthMode.Fill)
            {
                var minimumWidth_u = hardMinFillWidth_u;

                // if there is a MinWidth defined use the maximum of that and hardMinFillWidth_u
                if (col.MinWidth > 0)
                    minimumWidth_u = Math.Max(minimumWidth_u, col.MinWidth);

                col.CalculatedWidth = Math.Max(fillEachFinal_u, minimumWidth_u);
            }
        }

        // 4b) Ensure that total table width is at least MinTableWidth (if set).
        //     If our final width is below that, we distribute the shortfall.
        double finalTableWidth_u = GetVisibleTableWidth(visibleColumns);

        // The shortfall is split evenly. Example: MinTableWidth 500, current 420, two FILL columns
        // gives +40 each. With no FILL or AUTO columns the table stays narrower than
        // MinTableWidth.
        if (layout.MinTableWidth > 0 && finalTableWidth_u < layout.MinTableWidth)
        {
            var shortfall_u = layout.MinTableWidth - finalTableWidth_u;

            // Prefer FILL columns; fallback to AUTO columns if no FILL columns exist
            var fillCols = layout.Columns
                .Where(c => c.IsVisible && c.WidthMode == ColumnWidthMode.Fill)
                .ToList();

            var candidateCols = fillCols.Count > 0
                ? fillCols
                : layout.Columns
                    .Where(c => c.IsVisible && c.WidthMode == ColumnWidthMode.Auto)
                    .ToList();

            if (candidateCols.Count > 0)
            {
                var extraEach = shortfall_u / candidateCols.Count;
                foreach (var c in candidateCols)
                {
                    c.CalculatedWidth += extraEach;
                }
            }
        }

        // RE-MEASURE CELLS NOW THAT ALL COLUMN WIDTHS ARE FINALIZED:
        // This ensures cells use the correct CalculatedWidth for their column,
        // not the intermediate widths from the first measurement pass.
        layout.IsMeasuringAutoWidths = false;
        // Cells are measured again because wrapping and heights depend on the final widths, not
        // the first-pass ones.
        foreach (var row in newRows)
        {
            if (row.SpanAllColumns && row.Cells is { Count: > 0 })
            {
                // Recomputed because AUTO and shortfall widths changed after the first pass.
                spanVirtualColumn.CalculatedWidth = GetVisibleTableWidth(visibleColumns);
                row.Cells[0].Column = spanVirtualColumn;
            }

            foreach (var cell in row.Cells)
            {
                var handler = cell_resolver.Resolve(cell);
                cell.CalculatedSize = handler.Measure(cell, layout);
            }
        }

        // -----------------------------------------------------------
        // 5) Finalize column offsets (X positions)
        // -----------------------------------------------------------
        double running_x = 0;

        foreach (var col in layout.Columns)
        {
            // Offsets are relative to the table's left edge and accumulate in column order.
            col.Offset = running_x;
            running_x += col.CalculatedWidth;
        }

        // -----------------------------------------------------------
        // 6) Build chrome first so we can offset/center table content correctly.
        // -----------------------------------------------------------
        layout.ComputedChromeHeight = 0;
        var totalTableWidth_u = GetVisibleTableWidth(visibleColumns);
        // Title and description are measured across the full final table width.
        spanVirtualColumn.CalculatedWidth = totalTableWidth_u;
        var chromePad = layout.Spec.ChromePadding;
        var gapTitle = layout.Spec.ChromeGapAfterTitle;
        var gapTable = layout.Spec.ChromeGapBeforeTable;
        var hasComputedTitle = layout.HasTitle;
        var hasComputedDescription = layout.HasDescription;

        if (hasComputedTitle)
        {
            // The returned height already includes the chrome padding top and bottom.
            var titleH = MeasureChromeTextHeight(layout.Spec.TableName, RhinoTableRuntimeContext.TableTextRole.TableTitle, totalTableWidth_u, chromePad, spanVirtualColumn, cell_resolver, layout);
            layout.TitleBounds = new Interval2d(new Rhino.Geometry.Interval(0, totalTableWidth_u), new Rhino.Geometry.Interval(0, titleH));
            layout.ComputedChromeHeight += titleH;

            if (hasComputedDescription) 
            {
                // space between title and description
                layout.ComputedChromeHeight += gapTitle; 
            }
        }
        
        if (hasComputedDescription)
        {
            // The description starts below the title and the title gap, or at 0 when there is no
            // title.
            var descTop = layout.ComputedChromeHeight;
            var descH = MeasureChromeTextHeight(layout.Spec.TableDescription, RhinoTableRuntimeContext.TableTextRole.TableDescription, totalTableWidth_u, chromePad, spanVirtualColumn, cell_resolver, layout);
            layout.DescriptionBounds = new Interval2d(new Rhino.Geometry.Interval(0, totalTableWidth_u), new Rhino.Geometry.Interval(descTop, descTop + descH));
            layout.ComputedChromeHeight += descH;
            
            // space between description and table
            layout.ComputedChromeHeight += gapTable;
            
            // another space between title and table
            layout.ComputedChromeHeight += gapTable;
        }
        else if (hasComputedTitle)
        {
            // just add space between title and table
            layout.ComputedChromeHeight += gapTable;
        }
        
        // -----------------------------------------------------------
        // 7) Compute row heights (not strictly needed for single-line text,
        //    but left in for completeness). Then place each row below chrome.
        // -----------------------------------------------------------
        foreach (var row in newRows)
        {
            // Row height is the tallest cell including its vertical padding. A row without cells
            // gets height 0.
            double maxH = 0.0;
            foreach (var cell in row.Cells)
            {
                double cellH = cell.CalculatedSize.Height
                                + cell.Padding.Top
                                + cell.Padding.Bottom;
                maxH = Math.Max(maxH, cellH);
            }
            row.CalculatedHeight = maxH;
        }

        // -----------------------------------------------------------
        // 8) Assign each row Y-range, then each cell’s InsertionPlane, Bounds, ContentBounds.
        // -----------------------------------------------------------
        double current_y = layout.ComputedChromeHeight;

        foreach (var row in newRows)
        {
            double rh = row.CalculatedHeight;

            row.TopY = current_y;
            row.BottomY = current_y + rh;

            double x = 0.0;

            // If row is SpanAllColumns => single cell sized to total width
            if (row.SpanAllColumns && row.Cells is { Count: > 0 })
            {
                var cell = row.Cells[0];
                spanVirtualColumn.CalculatedWidth = GetVisibleTableWidth(visibleColumns);
                cell.Column = spanVirtualColumn; // virtual spanning column

                // Moving along -YAxis makes increasing y go down in model space. Each cell plane
                // uses -YAxis as its Y so its local y grows the same way.
                var originPt = layout.Plane.Origin
                               + (layout.Plane.XAxis * 0.0)
                               + (-layout.Plane.YAxis * current_y);

                var planeRhino = new Rhino.Geometry.Plane(originPt, layout.Plane.XAxis, -layout.Plane.YAxis);
                cell.InsertionPlane = SerializablePlane.FromPlane(planeRhino);

                double width = spanVirtualColumn.CalculatedWidth;

                double xMin = 0.0;
                double xMax = xMin + width;
                double yMin = current_y;
                double yMax = current_y + rh;

                cell.Bounds = new Interval2d(
                    new Rhino.Geometry.Interval(xMin, xMax),
                    new Rhino.Geometry.Interval(yMin, yMax)
                );

                double padL = cell.Padding.Left;
                double padR = cell.Padding.Right;
                double padT = cell.Padding.Top;
                double padB = cell.Padding.Bottom;

                cell.ContentBounds = new Interval2d(
                    new Rhino.Geometry.Interval(xMin + padL, xMax - padR),
                    new Rhino.Geometry.Interval(yMin + padT, yMax - padB)
                );

                current_y += rh;
            }
            else
            {
                // Normal row, each cell to a different column
                foreach (var cell in row.Cells)
                {
                    // Column comes from the factory, or from the header row builder for a
                    // prepended header. Cells are placed in list order, so they must already be in
                    // column order to match the offsets.
                    var col = cell.Column;

                    var originPt = layout.Plane.Origin
                                   + (layout.Plane.XAxis * x)
                                   + (-layout.Plane.YAxis * current_y);

                    var planeRhino = new Rhino.Geometry.Plane(originPt, layout.Plane.XAxis, -layout.Plane.YAxis);
                    cell.InsertionPlane = SerializablePlane.FromPlane(planeRhino);

                    double width = col.CalculatedWidth;

                    double xMin = x;
                    double xMax = x + width;
                    double yMin = current_y;
                    double yMax = current_y + rh;

                    cell.Bounds = new Interval2d(
                        new Rhino.Geometry.Interval(xMin, xMax),
                        new Rhino.Geometry.Interval(yMin, yMax)
                    );

                    double padL = cell.Padding.Left;
                    double padR = cell.Padding.Right;
                    double padT = cell.Padding.Top;
                    double padB = cell.Padding.Bottom;

                    cell.ContentBounds = new Interval2d(
                        new Rhino.Geometry.Interval(xMin + padL, xMax - padR),
                        new Rhino.Geometry.Interval(yMin + padT, yMax - padB)
                    );

                    x += width;
                }

                current_y += rh;
            }
        }

        // Set only once every row and cell has planes and bounds.
        layout.HasBeenComputed = true;
    }

    // Helper: sum of visible columns
    private static double GetVisibleTableWidth(List<TableColumn> visibleColumns)
    {
        // Reads the current CalculatedWidth values, so the result depends on which pass has run.
        double tableWidth = 0;
        foreach (var c in visibleColumns)
        {
            tableWidth += c.CalculatedWidth;
        }
        return tableWidth;
    }

    private static double MeasureChromeTextHeight(string text, RhinoTableRuntimeContext.TableTextRole role, double chromeWidth, CellPadding chromePad, TableColumn spanVirtualColumn, TableCellHandlerResolver cell_resolver, RhinoTableLayout layout)
    {
        // This TextCell is used only for measuring. With wrapping allowed, long chrome text grows
        // taller rather than wider than the table.
        var cell = new TextCell
        {
            Text = text,
            TextRole = role,
            Padding = chromePad,
            Column = spanVirtualColumn,
            HorizontalAlignment = CellHorizontalAlignment.Left,
            VerticalAlignment = CellVerticalAlignment.Top,
            AllowWrap = true,
        };

        var handler = cell_resolver.Resolve(cell);
        var size = handler.Measure(cell, layout);
        return size.Height + cell.Padding.Top + cell.Padding.Bottom;
    }
}
