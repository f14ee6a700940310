/*
 * Workspace and report defaults for a project, kept as one row with id 1 that points at the single
 * Project row. The property initialisers give the same values that ProjectSettingsSeeds.Default
 * sets, so a bare new instance and the seeded row agree.
 */
using System;
using TELSAZO.Core.Domain.Enums;

namespace TELSAZO.Core.Domain.Entities;

/// <summary>
/// Singleton entity — one row per project file.
/// </summary>
public class ProjectSettings
{
    public const int SingletonId = 1;

    public int Id { get; set; } = SingletonId;
    /// <summary>
    /// Defaults to Project.SingletonId, so new settings refer to the one project row.
    /// </summary>
    public int ProjectId { get; set; } = Project.SingletonId;

    // ----- Workspace paths -----
    public string? TemplatePath         { get; set; }

    public string? BaseRhinoTemplatePath { get; set; }

    public string AssetsRelativePath { get; set; } = "project_assets";

    /// <summary>
    /// Report model scale of 50, with 2.5 mm text and 10 × 10 mm swatches below.
    /// </summary>
    public double DefaultReportModelScale { get; set; } = 50.0;
    public double DefaultFontSizeMm { get; set; } = 2.5;
    public double DefaultSwatchWidthMm { get; set; } = 10.0;
    public double DefaultSwatchHeightMm { get; set; } = 10.0;

    public string BaseDocStyleName { get; set; } = "Default";

    public ReportUnits DefaultReportUnits { get; set; } = ReportUnits.Millimeters;

    public Guid? CardTemplateBlockGuid { get; set; }

    /// <summary>
    /// Not initialised here, so it stays null until a Project is assigned.
    /// </summary>
    public Project Project { get; set; } = null!;
}
