/*
 * Holds only an integer identifier that any caller can set.
 */
namespace TELSAZO.Core.Domain.Entities;

public class RhinoObjectRecord
{
    public int Id { get; set; }
}
