namespace TELSAZO.Core.Domain.Entities;

public class PlantDetail
{
    /// <summary>
    /// Plant attributes for one spec item. It is keyed by SpecItemId, with no separate Id.
    /// </summary>
    public int SpecItemId { get; set; }
    public string? Genus { get; set; }
    public string? Species { get; set; }
    public string? Cultivar { get; set; }
    public string? CommonName { get; set; }
    public decimal? MatureHeight { get; set; }
    public decimal? MatureWidth { get; set; }
    public bool Deciduous { get; set; }
    public int? ConservationStatusId { get; set; }
    /// <summary>
    /// Multipliers are nullable, so a missing value stays distinct from 0.
    /// </summary>
    public decimal? CarbonMultiplier { get; set; }
    public decimal? ShadeMultiplier { get; set; }

    /// <summary>
    /// Default symbol scale for placements of this plant species. Null when
    /// not specified.
    /// </summary>
    public decimal? DefaultSymbolScale { get; set; }

    /// <summary>
    /// Default symbol colour for this plant species; null means no
    /// per-species override.
    /// </summary>
    public string? DefaultSymbolColour { get; set; }

    /// <summary>
    /// Flowering window — first / last month of typical bloom.
    /// Null means "not specified".
    /// </summary>
    public int? FlowerBeginMonth { get; set; }
    /// <summary>
    /// Plain ints with no range check here. Nothing requires FlowerEndMonth to follow
    /// FlowerBeginMonth.
    /// </summary>
    public int? FlowerEndMonth { get; set; }

    /// <summary>
    /// Primary flower colour.
    /// </summary>
    public string? FlowerColour { get; set; }
}
