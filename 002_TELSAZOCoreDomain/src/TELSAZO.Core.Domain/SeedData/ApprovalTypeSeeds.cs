/*
 * Supplies four fixed approval types with ids 1 to 4, sort orders equal to their ids, and all
 * marked active. Every call builds new objects.
 */
using System.Collections.Generic;
using TELSAZO.Core.Domain.Entities;

namespace TELSAZO.Core.Domain.SeedData;

public static class ApprovalTypeSeeds
{
    public static IReadOnlyList<ApprovalType> All() => new List<ApprovalType>
    {
        new() { Id = 1, Name = "Requires Sample", SortOrder = 1, IsActive = true },
        new() { Id = 2, Name = "Requires Setout", SortOrder = 2, IsActive = true },
        new() { Id = 3, Name = "Requires Shop Drawing", SortOrder = 3, IsActive = true },
        new() { Id = 4, Name = "Requires Datasheet", SortOrder = 4, IsActive = true },
    };
}
