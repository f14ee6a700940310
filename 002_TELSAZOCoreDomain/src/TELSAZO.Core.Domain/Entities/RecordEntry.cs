using System;
using TELSAZO.Core.Domain.Enums;

namespace TELSAZO.Core.Domain.Entities;

/// <summary>
/// A polymorphic note/record attached to an owning entity, referenced by
/// <see cref="OwnerType"/>, <see cref="OwnerId"/> and <see cref="OwnerGuid"/>.
/// </summary>
public class RecordEntry
{
    /// <summary>
    /// Unlike BinaryAsset, OwnerGuid is non-nullable and OwnerType has no default, so both must be
    /// set. CreatedUtc is taken when the object is constructed, so an entry built early and saved
    /// later keeps the earlier time. EntryType starts as Note, and both flags start false.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Discriminator string naming the owner type.
    /// </summary>
    public string OwnerType { get; set; } = null!;

    /// <summary>
    /// Local-DB integer id of the owner row.
    /// </summary>
    public int OwnerId { get; set; }

    /// <summary>
    /// Guid of the owner row.
    /// </summary>
    public Guid OwnerGuid { get; set; }

    /// <summary>
    /// Optional short headline.
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// Free-text body.
    /// </summary>
    public string? Text { get; set; }

    /// <summary>
    /// Optional effective date; null means the entry is timeless.
    /// </summary>
    public DateTime? EffectiveUtc { get; set; }

    /// <summary>
    /// Display name of the author, if known.
    /// </summary>
    public string? AuthorName { get; set; }

    /// <summary>
    /// User id of the author, if known.
    /// </summary>
    public string? AuthorUserId { get; set; }

    /// <summary>
    /// UTC creation timestamp; defaults to the time of construction.
    /// </summary>
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Flag for pinning records.
    /// </summary>
    public bool IsPinned { get; set; }

    /// <summary>
    /// Distinguishes system-generated entries from user-authored notes.
    /// </summary>
    public bool IsSystemGenerated { get; set; }

    /// <summary>
    /// Entry type. Defaults to <see cref="RecordEntryType.Note"/>.
    /// </summary>
    public RecordEntryType EntryType { get; set; } = RecordEntryType.Note;

    /// <summary>
    /// Where the record came from. Free-text.
    /// </summary>
    public string? Source { get; set; }

    /// <summary>
    /// Free-text grouping label.
    /// </summary>
    public string? Tag { get; set; }
}
