/*
 * Company contact record with both an integer Id and a Guid identity, an embedded Address, and
 * Preferred and Deleted flags.
 */
using System;

namespace TELSAZO.Core.Domain.Entities;

public class Company
{
    public int Id { get; set; }
    public Guid Guid { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Contact { get; set; }
    public string? Phone { get; set; }
    public string? Mobile { get; set; }
    public string? Email { get; set; }
    public string? Website { get; set; }
    /// <summary>
    /// Declared non-null but not initialised here, so it stays null until a caller assigns an
    /// Address.
    /// </summary>
    public Address Address { get; set; } = null!;
    public string? Note { get; set; }
    public bool Preferred { get; set; }
    public DateTime Created { get; set; }
    public bool Deleted { get; set; }
}
