/*
 * A category record: its nullable ParentId refers to another category's Id, and its text fields
 * start empty.
 */
namespace TELSAZO.Core.Domain.Entities;

public class ScheduleCategory
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public int? ParentId { get; set; }
    public string Code { get; set; } = string.Empty;
    public bool IsAnnotation { get; set; }
}
