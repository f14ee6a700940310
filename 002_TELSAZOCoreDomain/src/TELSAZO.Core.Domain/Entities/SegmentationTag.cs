/*
 * Holds only an integer identifier that any caller can set.
 */
namespace TELSAZO.Core.Domain.Entities;

public class SegmentationTag
{
    public int Id { get; set; }
}
