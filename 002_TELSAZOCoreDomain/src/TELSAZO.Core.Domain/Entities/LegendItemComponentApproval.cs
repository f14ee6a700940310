/*
 * Approval-type requirement and note for one legend item component, shaped like
 * LegendItemApproval.
 */
namespace TELSAZO.Core.Domain.Entities;

public class LegendItemComponentApproval
{
    public int LegendItemComponentId { get; set; }
    public int ApprovalTypeId { get; set; }
    public bool IsRequired { get; set; }
    public string? Note { get; set; }
}
