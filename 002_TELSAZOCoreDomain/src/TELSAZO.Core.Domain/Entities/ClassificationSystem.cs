/*
 * Named classification system row that codes point at by Id; new instances start active.
 */
namespace TELSAZO.Core.Domain.Entities;

public class ClassificationSystem
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
}
