/*
 * A unit record with a name, symbol and sort order; a new instance starts active with empty text.
 */
namespace TELSAZO.Core.Domain.Entities;

public class UnitOfMeasure
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
}
