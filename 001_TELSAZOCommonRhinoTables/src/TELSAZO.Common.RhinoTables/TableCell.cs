/*
 * Base for every kind of table cell, holding style keys, padding, alignment and the layout results
 * stored on it, plus helpers that turn the cell's bounds into Rhino rectangles. GetBoundsRectangle
 * and GetContentRectangle read Bounds and ContentBounds directly as coordinates on the given
 * plane. The Local helpers shift them so the cell's own Bounds origin sits at the plane origin.
 */
using System;
using System.Xml.Serialization;


#nullable enable
namespace TELSAZO.Common.RhinoTables
{
    public abstract class TableCell
    {
        public enum CellContentType
        {
            TEXT,
            RICHTEXT,
            IMAGE,
            HATCH,
            LINESYMBOL,
            EMPTY,
            CARD,
            SYMBOL
        }

        /// <summary>
        /// Each subclass reports one fixed content kind; for example, TextCell returns TEXT.
        /// </summary>
        public abstract CellContentType Type { get; }
        public string? StyleKey { get; set; }

        public string? OverrideKey { get; set; }
        public Guid? OverrideId { get; set; }
        public CellPadding Padding { get; set; } = CellPadding.Zero;
        public double VisualHeight { get; set; }

        public SerializablePlane? InsertionPlane { get; set; }
        public Rhino.Geometry.Vector2d ContentOffset { get; set; }

        public TableRow? ParentRow { get; set; }
        public TableColumn? Column { get; set; }
        public CellHorizontalAlignment HorizontalAlignment { get; set; }
        public CellVerticalAlignment VerticalAlignment { get; set; }
        /// <summary>
        /// Only code in this assembly can set the computed size.
        /// </summary>
        public Size2d CalculatedSize { get; internal set; }

        public Interval2d Bounds { get; set; }
        public Interval2d ContentBounds { get; set; }

        public Rhino.Geometry.Rectangle3d GetBoundsRectangle(Rhino.Geometry.Plane plane)
        {
            // The interval ends T0 and T1 are used as plane coordinates exactly as stored, so the
            // rectangle shares the frame the Bounds values are expressed in.
            var p0 = plane.PointAt(Bounds.X.T0, Bounds.Y.T0);
            var p1 = plane.PointAt(Bounds.X.T1, Bounds.Y.T1);
            return new Rhino.Geometry.Rectangle3d(plane, p0, p1);
        }

        public Rhino.Geometry.Rectangle3d GetContentRectangle(Rhino.Geometry.Plane plane)
        {
            var p0 = plane.PointAt(ContentBounds.X.T0, ContentBounds.Y.T0);
            var p1 = plane.PointAt(ContentBounds.X.T1, ContentBounds.Y.T1);
            return new Rhino.Geometry.Rectangle3d(plane, p0, p1);
        }

        public Rhino.Geometry.Rectangle3d GetContentRectangleLocal(Rhino.Geometry.Plane cellPlane)
        {
            // cellPlane is the visual plane: origin = Cell bounds origin, axes aligned to document
            double x0 = ContentBounds.X.T0 - Bounds.X.T0;
            // Example: Bounds X [10, 50] with ContentBounds X [12, 48] gives local x running from
            // 2 to 38.
            double x1 = ContentBounds.X.T1 - Bounds.X.T0;
            double y0 = ContentBounds.Y.T0 - Bounds.Y.T0;
            double y1 = ContentBounds.Y.T1 - Bounds.Y.T0;
            var p0 = cellPlane.PointAt(x0, y0);
            var p1 = cellPlane.PointAt(x1, y1);
            return new Rhino.Geometry.Rectangle3d(cellPlane, p0, p1);
        }

        public Rhino.Geometry.Rectangle3d GetBoundsRectangleLocal(Rhino.Geometry.Plane cellPlane)
        {
            // Spans from the plane origin by the interval lengths, which matches the origin used
            // by GetContentRectangleLocal.
            double x0 = 0;
            double x1 = Bounds.X.Length;
            double y0 = 0;
            double y1 = Bounds.Y.Length;

            var p0 = cellPlane.PointAt(x0, y0);
            var p1 = cellPlane.PointAt(x1, y1);
            return new Rhino.Geometry.Rectangle3d(cellPlane, p0, p1);
        }
    }
}
