/*
 * Pairs an X and a Y interval as a 2D rectangle and derives its width, height and midpoint.
 * ToRhinoPoint places that midpoint at Z = 0.
 */
using Rhino.Geometry;

namespace TELSAZO.Common.RhinoTables;

public struct Interval2d
{
    public Interval X { get; set; }
    public Interval Y { get; set; }

    public Interval2d(Interval x, Interval y) { X = x; Y = y; }

    public double Width => X.Length;
    public double Height => Y.Length;
    public Point2d Center => new Point2d(X.Mid, Y.Mid);
    public Point3d ToRhinoPoint() => new Point3d(X.Mid, Y.Mid, 0);

    public override string ToString()
    {
        return $"X: {X}, Y: {Y}";
    }
}
