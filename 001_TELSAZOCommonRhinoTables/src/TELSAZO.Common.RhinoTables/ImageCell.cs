using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Render;
using System;

namespace TELSAZO.Common.RhinoTables;

public sealed class ImageCell : TableCell
{
    public override CellContentType Type => CellContentType.IMAGE;

    public Guid AssetId { get; set; }
    public ImageRef? ImageRef { get; set; }  // store-backed owner of the image (bridge for IContentCell image resolution)
    public Size2d? Size { get; set; }
    public ImageFit Fit { get; set; } = ImageFit.Contain;

    /// <summary>
    /// With these defaults the image is unframed: no shape, no corner radius, no stroke.
    /// </summary>
    public FrameShape Frame { get; set; } = FrameShape.None;
    public double CornerRadius { get; set; } = 0; // for rect frames
    public bool NotchedCorners { get; set; } = false;

    public double FrameThickness { get; set; } = 0; // 0 = no stroke
    public double FrameInset { get; set; } = 0;     // reserved for future “inset” look
    /// <summary>
    /// Embedding is on by default, while picture-frame rendering stays off unless requested.
    /// </summary>
    public bool EmbedBitmaps { get; set; } = true;
    /// <summary>
    /// When true, PNG-backed cells are rendered using Rhino's picture-frame materials.
    /// Norm is handled separately and still uses plain meshes with our own material.
    /// </summary>
    public bool RenderAsPictureFrame { get; set; } = false;

    public enum FrameShape { None, Rect, Circle }

    public enum ImageFit
    {
        Contain,   // preserve aspect, inside cell, margins allowed
        Cover,     // preserve aspect, fill cell, crop allowed
        Stretch    // ignore aspect, fill cell
    }
}
