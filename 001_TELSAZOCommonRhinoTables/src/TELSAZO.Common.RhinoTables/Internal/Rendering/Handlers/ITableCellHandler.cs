using TELSAZO.Common.RhinoTables.Graphics;

namespace TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers;

/// <summary>Measures and renders one kind of <see cref="TableCell"/>.</summary>
internal interface ITableCellHandler
{
    /// <summary>The content size the cell asks for, in table units, without padding.</summary>
    Size2d Measure(TableCell cell, RhinoTableLayout layout);

    /// <summary>The cell's geometry in world space, placed in its computed bounds.</summary>
    IEnumerable<RenderItem> Render(TableCell cell, RhinoTableLayout layout);
}

/// <summary>One piece of rendered geometry with its attributes and, optionally, the role it was drawn for.</summary>
internal sealed class RenderItem
{
    /// <summary>
    /// graphicRoleOverride may be null; GraphicRole then stays null. Geometry and attributes are
    /// stored as given, so the caller decides whether they are shared with other items.
    /// </summary>
    public RenderItem(GeometryBase geometry, ObjectAttributes attributes, RhinoTableGraphicRole? graphicRoleOverride = null)
    {
        Geometry = geometry;
        Attributes = attributes;
        GraphicRole = graphicRoleOverride;
    }

    public GeometryBase Geometry { get; }
    public ObjectAttributes Attributes { get; }
    /// <summary>
    /// Null when the item was built without a role override.
    /// </summary>
    public RhinoTableGraphicRole? GraphicRole { get; }
}
