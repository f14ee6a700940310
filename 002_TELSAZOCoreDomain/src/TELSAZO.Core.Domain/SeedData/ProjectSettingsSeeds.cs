/*
 * Builds the default settings row. All wraps Default in a one-item list, so both routes give the
 * same values.
 */
using System.Collections.Generic;
using TELSAZO.Core.Domain.Entities;
using TELSAZO.Core.Domain.Enums;

namespace TELSAZO.Core.Domain.SeedData;

public static class ProjectSettingsSeeds
{
    public static IReadOnlyList<ProjectSettings> All() => new List<ProjectSettings> { Default() };

    /// <summary>
    /// Sets every value explicitly, matching the ProjectSettings initialisers;
    /// BaseRhinoTemplatePath is left at its null default.
    /// </summary>
    public static ProjectSettings Default() => new()
    {
        Id = ProjectSettings.SingletonId,
        ProjectId = Project.SingletonId,
        TemplatePath = null,
        AssetsRelativePath = "project_assets",
        CardTemplateBlockGuid = null,
        DefaultReportModelScale = 50,
        DefaultFontSizeMm = 2.5,
        DefaultSwatchWidthMm = 10,
        DefaultSwatchHeightMm = 10,
        BaseDocStyleName = "Default",
        DefaultReportUnits = ReportUnits.Millimeters,
    };
}
