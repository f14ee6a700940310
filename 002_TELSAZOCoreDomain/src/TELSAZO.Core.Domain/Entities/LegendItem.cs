/*
 * Catalogue entry that belongs to one project and one schedule category and is identified by both
 * Id and Guid. It carries a code, a title and settings for how its quantity is measured.
 */
using System;

namespace TELSAZO.Core.Domain.Entities;

using TELSAZO.Core.Domain.Enums;

public class LegendItem
{
    public int Id { get; set; }

    public Guid Guid { get; set; }

    public int ProjectId { get; set; }

    public int ScheduleCategoryId { get; set; }

    public string Code { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string? Description { get; set; }

    /// <summary>
    /// New items produce a card unless a caller clears this flag.
    /// </summary>
    public bool GenerateCard { get; set; } = true;

    /// <summary>
    /// Hides the numeric Project Code suffix from Full Code display.
    /// </summary>
    public bool HideCode { get; set; }

    /// <summary>
    /// Defaults to Item, which QuantificationMethodMeta labels "ea".
    /// </summary>
    public QuantificationMethod QuantificationMethod { get; set; } = QuantificationMethod.Item;

    public int? PlantingDensity { get; set; }

    public DateTime Created { get; set; }

    public bool Deleted { get; set; }
}
