/*
 * Tracked external file with optional zone, level and stage tags. Each tag is held twice: as a
 * nullable id and as a navigation to a SegmentationTag. The file also keeps path parts, a hash,
 * the last scan time and a deleted flag.
 */
using System;
using System.Collections.Generic;
using TELSAZO.Core.Domain.Enums;

namespace TELSAZO.Core.Domain.Entities;

public class ReferenceFile
{
    public int Id { get; set; }
    public Guid Guid { get; set; }
    public int? ZoneId { get; set; }
    public int? LevelId { get; set; }
    public int? StageId { get; set; }

    public string? Option { get; set; }
    public ReferenceFilePurpose Purpose { get; set; }
    public string? Description { get; set; }

    public string? FullPath { get; set; }
    public string? BasePath { get; set; }
    public string? RelativePath { get; set; }
    public string? FileName { get; set; }
    public string? FileHash { get; set; }

    public DateTime LastScanned { get; set; }
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Nullable, so callers must check for null before enumerating it.
    /// </summary>
    public ICollection<RhinoObjectRecord>? RhinoObjectRecords { get; set; }
    public SegmentationTag? Zone { get; set; }
    public SegmentationTag? Level { get; set; }
    public SegmentationTag? Stage { get; set; }
}
