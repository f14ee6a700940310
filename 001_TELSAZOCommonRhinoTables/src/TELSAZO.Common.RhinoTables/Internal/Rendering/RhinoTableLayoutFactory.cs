using System;
using System.Collections.Generic;
using System.Linq;

namespace TELSAZO.Common.RhinoTables.Internal.Rendering;

internal static class RhinoTableLayoutFactory
{
    internal static RhinoTableLayout Build(RhinoTableSpec spec, IEnumerable<TableRow> rows, RhinoTableRuntimeContext context)
    {
        // A null column list becomes empty. Null and hidden columns are dropped, so cell index i
        // always maps to visible column i.
        var visible_columns = (spec.TableColumns ?? new List<TableColumn>()).Where(c => c is { IsVisible: true }).ToList();
        var ordered_rows = rows.ToList();
        var column_count = visible_columns.Count;

        Rhino.Geometry.Plane render_plane;

        // Keep the contiguity of visible columns, adding empty cells for columns not spanned
        // This way the generator/compute paths do not become more complicated
        foreach (var row in ordered_rows)
        {
            // Rows are changed in place. The caller's TableRow objects get new Cells lists,
            // padding and alignment.
            row.Cells ??= new List<TableCell>();

            if (row.SpanAllColumns)
            {
                // A spanning row always ends with exactly one cell; any cells after the first are
                // discarded.
                if (row.Cells.Count == 0)
                {
                    row.Cells.Add(new EmptyCell());
                }
                else if (row.Cells.Count > 1)
                {
                    // Ensure it has only one cell.
                    row.Cells = new List<TableCell> { row.Cells[0] };
                }

                // Two different contexts to spanning a table
                // 1) spanning documentation/staging that sits above the entire table
                // 2) spanning contextual information in a card
                // For 1, we need to set the positioning of the table rows manually
                // For 2, is automated and we simply need to ensure padding and inner cells are setup
                var cell = row.Cells[0];
                cell.ParentRow = row;
                // Cleared here; ComputeLayout assigns the shared virtual span column.
                cell.Column = null;

                // Explicit padding and card cells are kept. Only zero-padding non-card cells get
                // the spec padding.
                if(cell.Padding.Equals(CellPadding.Zero) == false || cell is TELSAZO.Common.RhinoTables.Cards.CardCell == true)
                    continue;

                cell.Padding = spec.CellPadding;

                continue;
            }

            // Rows are padded with empty cells up to the column count. Any extra cells are dropped
            // silently just below.
            while (row.Cells.Count < column_count)
            {
                row.Cells.Add(new EmptyCell());
            }

            if (row.Cells.Count > column_count)
            {
                row.Cells = row.Cells.Take(column_count).ToList();
            }

            for (var column_index = 0; column_index < column_count; column_index++)
            {
                var cell = row.Cells[column_index];
                cell.ParentRow = row;
                cell.Column = visible_columns[column_index];
                
                // prevent default padding overwrite on defined values 
                // Cell constructors should handle defaults where required.
                if (cell.Padding.Equals(CellPadding.Zero) && (cell is TELSAZO.Common.RhinoTables.Cards.CardCell) == false)
                    cell.Padding = spec.CellPadding;

                // Align real table cells to their column's alignment,
                // don't override spanning cells.
                if (cell.HorizontalAlignment == default)
                {
                    // A column's alignment is inherited only when the cell still has the enum's
                    // default value.
                    cell.HorizontalAlignment = visible_columns[column_index].HorizontalAlignment;
                }

                // Align real table cells to their column's alignment,
                // don't override spanning cells.
                if (cell.VerticalAlignment == default)
                {
                    cell.VerticalAlignment = visible_columns[column_index].VerticalAlignment;
                }
            }
        }

        render_plane = spec.RenderPlane.ToRhinoPlane();

        var layout = new RhinoTableLayout
        {
            RuntimeContext = context,
            Spec = spec,
            Rows = ordered_rows,
            Columns = visible_columns,
            Plane = render_plane,
            TableOrigin = render_plane.Origin,
            RenderColumnHeaders = spec.IncludeHeaderRow,
            Units = spec.Units,
        };

        // A model scale of zero or less becomes 1.
        layout.ModelScale = spec.ModelScale <= 0 ? 1 : spec.ModelScale;
        layout.DrawBorder = spec.DrawBorder;

        layout.CellPadding = spec.CellPadding;
        // Zero means ComputeLayout treats the table as having no maximum width, so FILL columns
        // take their minimum widths.
        layout.MaxTableWidth = 0;
        layout.MinTableWidth = spec.MinTableWidth;

        // This is the length of one spec unit in document units. Example: spec in millimeters and
        // document in meters gives 0.001.
        layout.UnitConversionFactor = UnitHelpers.ConvertLength(1, spec.Units, context.DocUnits);
        layout.TextHeight = context.BaseTextHeight;

        context.SetSpec(spec);

        return layout;
    }
}
