namespace TELSAZO.Core.Domain.Entities;

/// <summary>
/// Layer-membership mapping for a catalog LegendItem.
/// One LegendItem can appear in any number of layers, and one layer can
/// hold any number of LegendItems.
/// </summary>
public class LegendItemLayerMapping
{
    public int Id { get; set; }
    /// <summary>
    /// Many rows can carry the same LegendItemId, one per layer. LayerFullPath is not normalised or
    /// checked here.
    /// </summary>
    public int LegendItemId { get; set; }

    /// <summary>
    /// Full hierarchical layer path. Free text on this row.
    /// </summary>
    public string LayerFullPath { get; set; } = string.Empty;

    /// <summary>
    /// True for the single "preferred" layer of the LegendItem.
    /// </summary>
    public bool IsPrimary { get; set; }

    /// <summary>
    /// Optional free-text note used to tag mapping rows.
    /// </summary>
    public string? Tag { get; set; }

    /// <summary>Display order in the mapping list. 0 = first.</summary>
    public int SortOrder { get; set; }
}
