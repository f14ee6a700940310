/*
 * Holds four per-side inset distances for a cell, with constructors and factories that set every
 * side alike or pair the sides as horizontal and vertical. The Horizontal and Vertical sums let
 * layout code take padding off a cell size in one step.
 */
using Rhino.Geometry;

namespace TELSAZO.Common.RhinoTables;

#region CellPadding

/// <summary>
/// Defines inner padding for a cell (all values in model units).
/// </summary>
public struct CellPadding
{
    public static readonly CellPadding Zero = new CellPadding(0);

    public double Top { get; set; }
    public double Bottom { get; set; }
    public double Left { get; set; }
    public double Right { get; set; }

    public double Horizontal => Left + Right;
    public double Vertical => Top + Bottom;

    public CellPadding(double padding)
    {
        Top = padding;
        Bottom = padding;
        Left = padding;
        Right = padding;
    }

    public CellPadding(double top, double bottom, double left, double right)
    {
        Top = top;
        Bottom = bottom;
        Left = left;
        Right = right;
    }

    public static CellPadding All(double value)
        => new() { Top = value, Bottom = value, Left = value, Right = value };

    /// <summary>
    /// Symmetric(2, 1) gives Left = Right = 2 and Top = Bottom = 1, so Horizontal is 4 and Vertical
    /// is 2.
    /// </summary>
    public static CellPadding Symmetric(double horizontal, double vertical)
        => new() { Top = vertical, Bottom = vertical, Left = horizontal, Right = horizontal };
}

#endregion
