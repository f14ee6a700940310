using System;

namespace TELSAZO.Core.Domain.Entities;

/// <summary>
/// Typed binary object referenced from the relational domain, keyed to a
/// logical owner via <see cref="OwnerId"/> and <see cref="OwnerType"/>.
/// </summary>
public sealed class BinaryAsset
{
    public int Id { get; set; }

    /// <summary>
    /// Stable identity, separate from the integer <see cref="Id"/>.
    /// </summary>
    public Guid Guid { get; set; }

    /// <summary>FK to the owning row (typed by <see cref="OwnerType"/>).</summary>
    public int OwnerId { get; set; }

    /// <summary>
    /// Logical owner type, e.g. "SurveyedVegetation", "Plant", "Project".
    /// </summary>
    public string OwnerType { get; set; } = string.Empty;

    /// <summary>
    /// Optional stable owner identity, populated alongside <see cref="OwnerId"/>.
    /// </summary>
    public Guid? OwnerGuid { get; set; }

    /// <summary>
    /// Discriminator within owner, e.g. "default", "thumbnail", "primary-image".
    /// </summary>
    public string Key { get; set; } = null!;

    /// <summary>
    /// Declared non-null but not initialised, so it must be assigned before the row is saved.
    /// </summary>
    public string ContentType { get; set; } = null!;

    /// <summary>Coarse format classification.</summary>
    public string? Format { get; set; }

    /// <summary>
    /// Pixel dimensions. Each is nullable and set independently of the other.
    /// </summary>
    public int? Width { get; set; }
    public int? Height { get; set; }
    /// <summary>
    /// Kept apart from Bytes. Nothing in this type recomputes it, so update it whenever Bytes
    /// changes.
    /// </summary>
    public long SizeBytes { get; set; }

    public string? Compression { get; set; }

    /// <summary>
    /// Payload. Defaults to an empty array.
    /// </summary>
    public byte[] Bytes { get; set; } = Array.Empty<byte>();

    /// <summary>
    /// Hash of <see cref="Bytes"/>. Defaults to an empty string.
    /// </summary>
    public string Hash { get; set; } = string.Empty;

    /// <summary>
    /// Neither timestamp has an initialiser. Until assigned they read as DateTimeOffset.MinValue,
    /// so callers must set both.
    /// </summary>
    public DateTimeOffset CreatedUtc { get; set; }

    public DateTimeOffset UpdatedUtc { get; set; }

    // ── Provenance / attribution ──────────────────────────
    // Optional descriptive fields.

    /// <summary>
    /// Where the asset originally came from, e.g. "stock" or "screenshot".
    /// Free-form vocabulary.
    /// </summary>
    public string? Source { get; set; }

    /// <summary>URL of the original source page, if any.</summary>
    public string? SourceUrl { get; set; }

    /// <summary>Photographer / author credit. Free-form short string.</summary>
    public string? Attribution { get; set; }

    /// <summary>Licence short-code, e.g. "CC BY 4.0" or "Royalty-free".</summary>
    public string? Licence { get; set; }

    /// <summary>Canonical licence URL where applicable.</summary>
    public string? LicenceUrl { get; set; }

    /// <summary>Named entity who holds the copyright, if distinct from the attribution holder.</summary>
    public string? CopyrightOwner { get; set; }

    /// <summary>Year the image was made or the work was originally published.</summary>
    public int? CopyrightYear { get; set; }

    /// <summary>Free-form usage notes.</summary>
    public string? UsageNotes { get; set; }
}
