using System.Runtime.CompilerServices;

namespace TELSAZO.Common.RhinoTables.Internal.Rendering;

/// <summary>
/// Builds picture frames through the document: Rhino makes the planar Brep and its image material,
/// the factory takes the geometry and attributes and removes the document object again.
/// </summary>
internal sealed class PictureFrameFactory
{
    private readonly RhinoDoc _doc;

    public PictureFrameFactory(RhinoDoc doc) => _doc = doc ?? throw new ArgumentNullException(nameof(doc));

    /// <summary>A picture frame of <paramref name="width"/> by <paramref name="height"/> from the origin of <paramref name="plane"/>.</summary>
    public bool TryBuild(
        Plane plane,
        string imageFile,
        double width,
        double height,
        bool embedBitmaps,
        string? materialDescriptor,
        out Brep? brep,
        out ObjectAttributes? attributes,
        out string? warning)
    {
        brep = null;
        attributes = null;
        warning = null;

        // The frame is added to the document only so Rhino builds the Brep and its image material.
        var id = _doc.Objects.AddPictureFrame(plane, imageFile, false, width, height, true, embedBitmaps);
        var frame = id == Guid.Empty ? null : _doc.Objects.FindId(id);
        // An empty id or non-Brep geometry returns false with a warning, and the outputs stay
        // null.
        if (frame?.Geometry is not Brep frameBrep)
        {
            warning = $"could not build a picture frame for '{imageFile}'.";
            return false;
        }

        // Copies are taken before the object is deleted, so the results outlive it.
        brep = frameBrep.DuplicateBrep();
        attributes = frame.Attributes.Duplicate();
        _doc.Objects.Delete(id, true);
        return true;
    }
}

/// <summary>The base attributes of image cells: their material comes from the object, one per document.</summary>
internal static class PictureFrameAttributesCache
{
    /// <summary>
    /// The table keys on the document without keeping it alive, and each template is created once
    /// per document.
    /// </summary>
    private static readonly ConditionalWeakTable<RhinoDoc, ObjectAttributes> Templates = new();

    public static ObjectAttributes GetTemplate(RhinoDoc doc)
        => Templates.GetValue(doc, d =>
        {
            var attributes = d.CreateDefaultAttributes();
            attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;
            return attributes;
        }).Duplicate();
}
