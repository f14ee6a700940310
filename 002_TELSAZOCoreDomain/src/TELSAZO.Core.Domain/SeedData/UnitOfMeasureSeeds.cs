/*
 * Supplies seven units of measure with ids 1 to 7, sort orders equal to their ids, and all marked
 * active. Every call builds new objects.
 */
using System.Collections.Generic;
using TELSAZO.Core.Domain.Entities;

namespace TELSAZO.Core.Domain.SeedData;

public static class UnitOfMeasureSeeds
{
    /// <summary>
    /// Linear Metre uses the symbol "m", whereas QuantificationMethodMeta labels length "lm". The
    /// symbols for each, square metre and cubic metre match that class's labels.
    /// </summary>
    public static IReadOnlyList<UnitOfMeasure> All() => new List<UnitOfMeasure>
    {
        new() { Id = 1, Name = "Each", Symbol = "ea", SortOrder = 1, IsActive = true },
        new() { Id = 2, Name = "Linear Metre", Symbol = "m", SortOrder = 2, IsActive = true },
        new() { Id = 3, Name = "Square Metre", Symbol = "m²", SortOrder = 3, IsActive = true },
        new() { Id = 4, Name = "Cubic Metre", Symbol = "m³", SortOrder = 4, IsActive = true },
        new() { Id = 5, Name = "Kilogram", Symbol = "kg", SortOrder = 5, IsActive = true },
        new() { Id = 6, Name = "Litre", Symbol = "L", SortOrder = 6, IsActive = true },
        new() { Id = 7, Name = "Hour", Symbol = "hr", SortOrder = 7, IsActive = true },
    };
}
