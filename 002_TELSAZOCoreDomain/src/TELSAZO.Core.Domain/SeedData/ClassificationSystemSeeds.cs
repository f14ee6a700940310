/*
 * Supplies the single built-in classification system, id 1, as a new one-item list on each call.
 */
using System.Collections.Generic;
using TELSAZO.Core.Domain.Entities;

namespace TELSAZO.Core.Domain.SeedData;

public static class ClassificationSystemSeeds
{
    public static IReadOnlyList<ClassificationSystem> All() => new List<ClassificationSystem>
    {
        new()
        {
            // Classification codes reach this system by setting ClassificationSystemId to this Id.
            Id = 1,
            Name = "TELSAZO.Internal",
            Description = "Internal TELSAZO classification taxonomy — placeholder until an external standard is adopted.",
            SortOrder = 1,
            IsActive = true
        },
    };
}
