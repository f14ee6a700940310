using System;

namespace TELSAZO.Common.RhinoTables;

/// <summary>
/// Carries embedded bitmap bytes for a table image asset.
/// Rendering still resolves geometry only via AssetId.
/// </summary>
public sealed class ImageAssetPayload
{
    public Guid AssetId { get; }

    /// <summary>
    /// Full original file bytes (PNG/JPEG/etc.) for PNG-backed bitmaps and picture frames.
    /// </summary>
    public byte[] Bytes { get; }

    public string? MimeType { get; }
    public string? FileExtensionHint { get; }

    /// <summary>
    /// Optional precomputed hash for dedupe; if null, producer should set it.
    /// </summary>
    public string? ContentHash { get; }

    public ImageAssetPayload(
        Guid assetId,
        byte[] bytes,
        string? mimeType = null,
        string? fileExtensionHint = null,
        string? contentHash = null)
    {
        AssetId = assetId;
        // Bytes is required and a null array throws here. An empty array is still accepted.
        Bytes = bytes ?? throw new ArgumentNullException(nameof(bytes));
        MimeType = mimeType;
        FileExtensionHint = fileExtensionHint;
        // The hash is stored as given. Nothing is computed here, even when it is null.
        ContentHash = contentHash;
    }
}
