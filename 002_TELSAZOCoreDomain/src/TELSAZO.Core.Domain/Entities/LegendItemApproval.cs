/*
 * Links a legend item to an approval type, saying whether it is required, with an optional note.
 */
namespace TELSAZO.Core.Domain.Entities;

public class LegendItemApproval
{
    public int LegendItemId { get; set; }
    public int ApprovalTypeId { get; set; }
    public bool IsRequired { get; set; }
    public string? Note { get; set; }
}
