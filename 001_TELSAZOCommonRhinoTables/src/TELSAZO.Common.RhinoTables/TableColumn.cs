/*
 * Describes one table column: its key and header texts, width settings, visibility, and the
 * solver's calculated width and offset. EffectiveHeaderText picks the header to display.
 * CreateSpanColumn builds a virtual fixed-width column that covers several real ones.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELSAZO.Common.RhinoTables
{
    public class TableColumn
    {
        public string DefaultHeaderText { get; set; } = string.Empty;
        public string HeaderTextOverride { get; set; } = string.Empty;
        public string ColumnKey { get; set; } = string.Empty;

        public bool IsVisible { get; set; } = true;
        public bool ShowHeaderCell { get; set; } = true;

        public ColumnWidthMode WidthMode { get; set; } = ColumnWidthMode.Auto;
        public double DeclaredWidth { get; set; } = 100.0;
        public bool IsVirtual { get; set; }
        public double MinWidth { get; set; }

        // Geometric results of solver
        public double CalculatedWidth { get; set; }
        public double Offset { get; set; }

        // Cell styling defaults for this column
        public CellHorizontalAlignment HorizontalAlignment { get; set; }
        public CellVerticalAlignment VerticalAlignment { get; set; }
        /// <summary>
        /// Falls back in order: empty when the header cell is hidden, then a non-blank override,
        /// then a non-blank default, then the key. For example, a blank override with default
        /// "Area" yields "Area".
        /// </summary>
        public string EffectiveHeaderText
        {
            get
            {
                if (!ShowHeaderCell)
                    return string.Empty;
                if (!string.IsNullOrWhiteSpace(HeaderTextOverride))
                    return HeaderTextOverride;
                if (!string.IsNullOrWhiteSpace(DefaultHeaderText))
                    return DefaultHeaderText;
                return ColumnKey ?? string.Empty;
            }
        }

        public CellPadding HeaderCellPadding { get; set; } = DefaultSettings.CellPadding;

        /// <summary>
        /// The width is the sum of the given columns' CalculatedWidth, so it is only meaningful
        /// once those are set. An empty sequence gives width 0 and the default padding. The
        /// sequence is enumerated twice, once for padding and once for the sum.
        /// </summary>
        public static TableColumn CreateSpanColumn(IEnumerable<TableColumn> columns)
        {
            var headerPadding = columns.FirstOrDefault()?.HeaderCellPadding ?? DefaultSettings.CellPadding;
            return new TableColumn
            {
                WidthMode = ColumnWidthMode.Fixed,
                CalculatedWidth = columns.Sum(c => c.CalculatedWidth),
                IsVirtual = true,
                HeaderCellPadding = headerPadding
            };
        }
    }
}
