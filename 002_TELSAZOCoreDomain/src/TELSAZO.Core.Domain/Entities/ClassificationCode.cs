/*
 * One code inside a classification system, linked through ClassificationSystemId; new instances
 * start active with an empty Code.
 */
namespace TELSAZO.Core.Domain.Entities;

public class ClassificationCode
{
    public int Id { get; set; }
    public int ClassificationSystemId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
}
