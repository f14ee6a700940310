/*
 * Seeds the schedule category tree. A top-level entry has ParentId null. A child points at its
 * parent by ParentId and takes the id parent + 1, parent + 2 and so on. Codes follow the same
 * shape: "N.0" for a top level and "N.k" for its k-th child, so id 1002 under 1000 has code
 * "10.2". One extra root, id -1 with code "SYM", sits outside this numbering.
 */
using System.Collections.Generic;
using TELSAZO.Core.Domain.Entities;

namespace TELSAZO.Core.Domain.SeedData;

/// <summary>
/// Static source of the fixed category rows; it holds no state, and every call to All builds new
/// objects.
/// </summary>
public static class ScheduleCategorySeeds
{
    /// <summary>
    /// Each parent appears before its children, so inserting rows in list order never meets a
    /// ParentId that has not been added yet. From id 100 upward, a child's parent is its id rounded
    /// down to the hundred: 903 falls under 900, and 1302 falls under 1300. This does not hold for
    /// Preliminaries, which has id 1 and code "0.0", or for its child, which has id 2 and code
    /// "0.1". Only the -1 root sets IsAnnotation. Water Features &amp; Pools (700) has no children.
    /// The title "Paving" is used by both 400 and its child 401, so titles are not unique.
    /// </summary>
    public static IReadOnlyList<ScheduleCategory> All() => new List<ScheduleCategory>
    {
        new() { Id = -1, Title = "Drawing Symbols", ParentId = null, Code = "SYM", IsAnnotation = true },

        new() { Id = 1, Title = "Preliminaries", ParentId = null, Code = "0.0" },
        new() { Id = 2, Title = "Insurance & establishment costs", ParentId = 1, Code = "0.1" },

        new() { Id = 100, Title = "Site Preparation & Earthworks", ParentId = null, Code = "1.0" },
        new() { Id = 101, Title = "Waterproofing", ParentId = 100, Code = "1.1" },
        new() { Id = 102, Title = "Setout by licensed Surveyor", ParentId = 100, Code = "1.2" },

        new() { Id = 200, Title = "Drainage & Services", ParentId = null, Code = "2.0" },
        new() { Id = 201, Title = "Agi Drains", ParentId = 200, Code = "2.1" },
        new() { Id = 202, Title = "Trench Grates", ParentId = 200, Code = "2.2" },
        new() { Id = 203, Title = "Drainage Cells", ParentId = 200, Code = "2.3" },

        new() { Id = 300, Title = "Landscape Walls", ParentId = null, Code = "3.0" },
        new() { Id = 301, Title = "Walls", ParentId = 300, Code = "3.1" },
        new() { Id = 302, Title = "Retaining Walls", ParentId = 300, Code = "3.2" },
        new() { Id = 303, Title = "Gabion Baskets", ParentId = 300, Code = "3.3" },

        new() { Id = 400, Title = "Paving", ParentId = null, Code = "4.0" },
        new() { Id = 401, Title = "Paving", ParentId = 400, Code = "4.1" },
        new() { Id = 402, Title = "Edges", ParentId = 400, Code = "4.2" },

        new() { Id = 500, Title = "Balustrades, Handrails & Fences", ParentId = null, Code = "5.0" },
        new() { Id = 501, Title = "Balustrades", ParentId = 500, Code = "5.1" },
        new() { Id = 502, Title = "Handrails", ParentId = 500, Code = "5.2" },
        new() { Id = 503, Title = "Fences", ParentId = 500, Code = "5.3" },

        new() { Id = 600, Title = "Irrigation", ParentId = null, Code = "6.0" },
        new() { Id = 601, Title = "Spray", ParentId = 600, Code = "6.1" },
        new() { Id = 602, Title = "Drip", ParentId = 600, Code = "6.2" },

        new() { Id = 700, Title = "Water Features & Pools", ParentId = null, Code = "7.0" },

        new() { Id = 800, Title = "Playground & Equipment", ParentId = null, Code = "8.0" },
        new() { Id = 801, Title = "Equipment", ParentId = 800, Code = "8.1" },

        new() { Id = 900, Title = "Cultivation & Soil", ParentId = null, Code = "9.0" },
        new() { Id = 901, Title = "Testing", ParentId = 900, Code = "9.1" },
        new() { Id = 902, Title = "Amelioration", ParentId = 900, Code = "9.2" },
        new() { Id = 903, Title = "Soils", ParentId = 900, Code = "9.3" },

        new() { Id = 1000, Title = "Planting & Mulch", ParentId = null, Code = "10.0" },
        new() { Id = 1001, Title = "Plants", ParentId = 1000, Code = "10.1" },
        new() { Id = 1002, Title = "Trees", ParentId = 1000, Code = "10.2" },
        new() { Id = 1003, Title = "Mulch", ParentId = 1000, Code = "10.3" },

        new() { Id = 1100, Title = "Grass", ParentId = null, Code = "11.0" },
        new() { Id = 1101, Title = "Turf", ParentId = 1100, Code = "11.1" },
        new() { Id = 1102, Title = "Lawn", ParentId = 1100, Code = "11.2" },
        new() { Id = 1103, Title = "Synthetic Turf", ParentId = 1100, Code = "11.3" },

        new() { Id = 1200, Title = "Landscape Structures, Fixtures & Furniture", ParentId = null, Code = "12.0" },
        new() { Id = 1201, Title = "Landscape Structures", ParentId = 1200, Code = "12.1" },
        new() { Id = 1202, Title = "Fixtures", ParentId = 1200, Code = "12.2" },
        new() { Id = 1203, Title = "Furniture", ParentId = 1200, Code = "12.3" },

        new() { Id = 1300, Title = "Maintenance", ParentId = null, Code = "13.0" },
        new() { Id = 1301, Title = "Watering", ParentId = 1300, Code = "13.1" },
        new() { Id = 1302, Title = "Weeding", ParentId = 1300, Code = "13.2" },
        new() { Id = 1303, Title = "Fertilising", ParentId = 1300, Code = "13.3" },
    };
}
