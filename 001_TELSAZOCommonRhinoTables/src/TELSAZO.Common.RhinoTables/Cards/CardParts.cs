using TELSAZO.Common.RhinoTables.Graphics;

namespace TELSAZO.Common.RhinoTables.Cards;

/// <summary>
/// A piece of template geometry captured once in template-local coordinates, with the
/// attributes, dimension style, role and template names needed to place it in a document.
/// </summary>
public sealed class StaticGeometryItem
{
    public StaticGeometryItem(
        GeometryBase geometry,
        ObjectAttributes attributes,
        Guid sourceDimStyleId = default,
        RhinoTableGraphicRole? defaultRole = null,
        string? layerFullPath = null,
        string? linetypeName = null,
        string? hatchPatternName = null)
    {
        Geometry = geometry ?? throw new ArgumentNullException(nameof(geometry));
        Attributes = attributes ?? throw new ArgumentNullException(nameof(attributes));
        SourceDimStyleId = sourceDimStyleId;
        GraphicRole = defaultRole;
        TemplateLayerPath = layerFullPath;
        TemplateLinetypeName = linetypeName;
        TemplateHatchPatternName = hatchPatternName;
    }

    public GeometryBase Geometry { get; }
    public ObjectAttributes Attributes { get; }
    public Guid SourceDimStyleId { get; }

    /// <summary>When set, the attributes come from the resolver for this role instead of <see cref="Attributes"/>.</summary>
    public RhinoTableGraphicRole? GraphicRole { get; }

    public string? TemplateLayerPath { get; }
    public string? TemplateLinetypeName { get; }
    public string? TemplateHatchPatternName { get; }
}

/// <summary>The rows and spec that <see cref="CardTemplate.Bind"/> puts into a sub-table slot.</summary>
public sealed class SubTableBinding
{
    public TableRow[]? Rows { get; set; }
    public RhinoTableSpec? Spec { get; set; }
}

/// <summary>Geometry of the built-in card of <see cref="CardTemplate.CreateDefault"/> (model units).</summary>
public sealed class DefaultCardOptions
{
    public double CardWidth { get; set; } = 60.0;
    public double ImageHeight { get; set; } = 40.0;
    public double TitleHeight { get; set; } = 8.0;
    public double Padding { get; set; } = 2.0;
}
