/*
 * Turns a style key into hatch settings for a Rhino document. The default resolver trims and
 * lowercases the key and returns null when it is blank. Otherwise it asks RhinoHatchPatternHelper
 * for a pattern index, which is either found in the document, copied from the optional template
 * archive, or the Solid fallback. It then pairs that index with the document's current layer, a
 * scale of 1, no rotation and the document's default attributes.
 */
using Rhino.DocObjects;

namespace TELSAZO.Common.RhinoTables.Graphics;

/// <summary>Resolves a hatch style key to a pattern, layer and transform in a document.</summary>
public interface IGraphicStyleResolver
{
    ResolvedHatchStyle? ResolveHatchStyle(string? styleKey, Rhino.RhinoDoc doc);
}

/// <summary>
/// Describes a hatch style. Unless assigned, the pattern is "Solid", the scale is 1, the table
/// origin alignment is on, and the inset and boundary layer are null.
/// </summary>
public sealed class HatchStyleSpec
{
    public string StyleKey { get; set; } = "";
    public string LayerPath { get; set; } = "";
    public string HatchPatternName { get; set; } = "Solid";
    public double Scale { get; set; } = 1.0;
    public double RotationRadians { get; set; }
    public double? BoundaryInset { get; set; }
    public bool AlignToTableOrigin { get; set; } = true;
    public string? BoundaryLayerPath { get; set; }
}

/// <summary>
/// Holds indexes into one document's layer and hatch pattern tables, so an instance only has
/// meaning for the document it was resolved against; the setters are internal, so only this
/// assembly can change it after construction.
/// </summary>
public sealed class ResolvedHatchStyle
{
    /// <summary>Effective key that was resolved.</summary>
    public string StyleKey { get; internal set; } = "";

    public ResolvedHatchStyle(
        string styleKey,
        int layerIndex,
        int hatchPatternIndex,
        double scale,
        double rotationRadians,
        ObjectAttributes baseAttributes,
        string? boundaryLayerPath = null)
    {
        StyleKey = styleKey;
        LayerIndex = layerIndex;
        HatchPatternIndex = hatchPatternIndex;
        Scale = scale;
        RotationRadians = rotationRadians;
        BaseAttributes = baseAttributes;
        BoundaryLayerPath = boundaryLayerPath;
    }

    public int LayerIndex { get; internal set; }
    public int HatchPatternIndex { get; internal set; }
    public double Scale { get; internal set; }
    public double RotationRadians { get; internal set; }
    public ObjectAttributes BaseAttributes { get; internal set; } = new();
    public string? BoundaryLayerPath { get; internal set; }
}

public class DefaultGraphicStyleResolver : IGraphicStyleResolver
{
    /// <summary>
    /// Optional archive from which patterns missing in the document are copied.
    /// </summary>
    private readonly Rhino.FileIO.File3dm? _template;

    public DefaultGraphicStyleResolver(Rhino.FileIO.File3dm? template = null)
    {
        _template = template;
    }

    public ResolvedHatchStyle? ResolveHatchStyle(string? styleKey, Rhino.RhinoDoc doc)
    {
        // For example, "  Cross " becomes "cross"; a null or all-space key ends as null or empty,
        // and the method returns null.
        var key = styleKey?.Trim().ToLower();
        if (string.IsNullOrWhiteSpace(key)) return null;

        var index = RhinoHatchPatternHelper.FindOrCreate(doc, key, _template);
        // Only the pattern depends on the key; layer, scale, rotation and attributes are the same
        // for every key, and no boundary layer is set.
        return new ResolvedHatchStyle(
            key,
            doc.Layers.CurrentLayerIndex,
            index,
            1.0,
            0.0,
            doc.CreateDefaultAttributes());
    }
}
