/*
 * Places content inside a padded cell. It works out how far the content's corner sits from the
 * cell plane's origin for the chosen alignments, then returns a plane moved by that offset along
 * the base plane's own axes.
 */
using Rhino.Geometry;

namespace TELSAZO.Common.RhinoTables;

internal static class PlaneHelper
{
    /// <summary>
    /// Computes the aligned plane origin for a cell based on alignment and empty space.
    /// </summary>
    public static Plane ComputeAlignedPlane(
        Plane basePlane,
        Size2d contentSize,
        Size2d containerSize,
        CellHorizontalAlignment hAlign,
        CellVerticalAlignment vAlign,
        CellPadding padding)
    {
        double xOffset = 0, yOffset = 0;

        // Example: a container 20 wide with padding 1 on each side gives availW 18. Content 10
        // wide then gives an xOffset of 1 for Left, 1 + 8 = 9 for Right and 1 + 4 = 5 for Center.
        double availW = containerSize.Width - padding.Left - padding.Right;
        double availH = containerSize.Height - padding.Top - padding.Bottom;

        // Padding + horizontal alignment
        switch (hAlign)
        {
            case CellHorizontalAlignment.Left:
                xOffset = padding.Left;
                break;
            case CellHorizontalAlignment.Right:
                xOffset = padding.Left + (availW - contentSize.Width);
                break;
            case CellHorizontalAlignment.Center:
            // Any horizontal value not matched above falls through to centering; the vertical
            // switch does the same.
            default:
                xOffset = padding.Left + (availW - contentSize.Width) * 0.5;
                break;
        }

        // Padding + vertical alignment
        switch (vAlign)
        {
            // Vertical offsets count from the top padding and are added along the base plane's +Y
            // axis. Top stops at padding.Top, and Bottom goes further along +Y by the leftover
            // height.
            case CellVerticalAlignment.Top:
                yOffset = padding.Top;
                break;
            case CellVerticalAlignment.Bottom:
                yOffset = padding.Top + (availH - contentSize.Height);
                break;
            case CellVerticalAlignment.Middle:
            default:
                yOffset = padding.Top + (availH - contentSize.Height) * 0.5;
                break;
        }

        // RHINO 8: Simple .Origin, no ToPoint3d()
        Point3d basePoint = basePlane.Origin;
        Vector3d xAxis = basePlane.XAxis;
        Vector3d yAxis = basePlane.YAxis;

        Point3d offsetPoint = basePoint
            + (xAxis * xOffset)
            + (yAxis * yOffset);

        // The new plane keeps the base plane's axes, so only the origin moves.
        return new Plane(offsetPoint, xAxis, yAxis);
    }
}
