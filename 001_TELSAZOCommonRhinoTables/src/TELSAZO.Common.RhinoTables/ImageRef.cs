using System;

namespace TELSAZO.Common.RhinoTables;

/// <summary>
/// Every owner field is optional, so an instance may carry any subset of them, or none.
/// </summary>
public sealed class ImageRef
{
    public string? OwnerType { get; set; }    // e.g. "QcReportTableImage"
    public int? OwnerId { get; set; }       // e.g. ImageID
    public Guid? OwnerGuid { get; set; }    // future-proof
    public string? Role { get; set; }         // e.g. "10x10" etc.
}
