/*
 * One spec item inside a legend item, with an optional proportion and pot size, ordered by
 * SortOrder.
 */
namespace TELSAZO.Core.Domain.Entities;

public class LegendItemComponent
{
    public int Id { get; set; }
    public int LegendItemId { get; set; }
    public int SpecItemId { get; set; }
    public decimal? Proportion { get; set; }
    public System.Guid? PotSizeGuid { get; set; }
    public int SortOrder { get; set; }
    public string? Notes { get; set; }
}
