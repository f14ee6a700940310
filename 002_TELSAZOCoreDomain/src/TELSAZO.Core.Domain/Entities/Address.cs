namespace TELSAZO.Core.Domain.Entities;

/// <summary>
/// Postal address as a plain data object.
/// </summary>
public class Address
{
    /// <summary>
    /// Every part is optional, so a partly known address is valid.
    /// </summary>
    public string? StreetAddress { get; set; }
    public string? Suburb { get; set; }
    public string? State { get; set; }
    public string? Postcode { get; set; }
    public string? Country { get; set; }
}
