/*
 * A table row holding its cells and layout results. Assigning Cells links each cell back to this
 * row through ParentRow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELSAZO.Common.RhinoTables
{
    public class TableRow
    {
        public RowType Type { get; set; }
        public RhinoTableRuntimeContext.TableTextRole TextRole { get; set; }
        public bool SpanAllColumns { get; set; }
        
        public List<TableCell> Cells 
        { 
            get => _cells;
            set 
            {
                // A null assignment becomes an empty list. Cells added to the list later do not
                // get ParentRow set.
                _cells = value ?? new List<TableCell>();
                foreach (var cell in _cells)
                {
                    cell.ParentRow = this;
                }
            }
        }

        // Geometric results
        public double CalculatedHeight { get; set; }
        
        public double TopY { get; set; }
        public double BottomY { get; set; }

        /// <summary>
        /// Height of the tallest cell including its top and bottom padding. The row needs at least
        /// one cell, because Max throws on an empty list.
        /// </summary>
        public double TotalHeight => Cells.Max(c => c.CalculatedSize.Height + c.Padding.Top + c.Padding.Bottom);

        private List<TableCell> _cells = new List<TableCell>();
    }
}
