/*
 * Supplies a default padding of 1 unit per side, built new on each read.
 */
namespace TELSAZO.Common.RhinoTables;

public static class DefaultSettings
{
    public static CellPadding CellPadding => new CellPadding(1d);
}
