using System;

namespace TELSAZO.Core.Domain.Entities;

/// <summary>
/// Singleton entity (one row per project file).
/// </summary>
public class Project
{
    /// <summary>Value of <see cref="Id"/> for the project this database represents.</summary>
    public const int SingletonId = 1;

    /// <summary>
    /// Primary key. A project is a singleton, so the synthetic key defaults to
    /// <see cref="SingletonId"/>.
    /// </summary>
    public int Id { get; set; } = SingletonId;

    /// <summary>Stable identity.</summary>
    public Guid Guid { get; set; }

    /// <summary>Short project code. Distinct from the row PK.</summary>
    public string Identifier { get; set; } = string.Empty;

    /// <summary>
    /// Both default to an empty string rather than null.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? Client { get; set; }

    // ----- Areas -----
    public int ProjectAreaSqMm { get; set; }
    /// <summary>
    /// Areas are int square millimetres, so each is capped at 2,147,483,647 mm², about 2,147 m² (1
    /// m² = 1,000,000 mm²).
    /// </summary>
    public int LandscapeAreaSqMm { get; set; }
    public int BuildingAreaSqMm { get; set; }
    /// <summary>
    /// Int cents, so 100 cents make one currency unit and the cap is about 21.47 million units.
    /// </summary>
    public int LandscapeBudgetCents { get; set; }

    // ----- Addresses -----
    public Address ClientAddress { get; set; } = null!;
    /// <summary>
    /// Both addresses are declared non-null but not initialised, so assign them before use.
    /// </summary>
    public Address ProjectAddress { get; set; } = null!;

    // ----- Project base point -----
    public double ProjectBasePointX { get; set; }
    public double ProjectBasePointY { get; set; }
    public double ProjectBasePointZ { get; set; }

    // ----- Earth anchor -----
    public double EarthBasePointLatitude { get; set; }
    public double EarthBasePointLongitude { get; set; }
    public double EarthBasePointElevation { get; set; }

    // ----- Reference / Survey base point -----
    public double ReferenceLatitude { get; set; }
    public double ReferenceLongitude { get; set; }
    public double ReferenceElevation { get; set; }

    // ----- Orientation & scale -----
    public double NorthDirection { get; set; }
    public double ModelRotation { get; set; }
    /// <summary>
    /// No initialiser, so Scale is 0 until set.
    /// </summary>
    public double Scale { get; set; }

    /// <summary>
    /// Declared unit system for the project's model, as a plain string.
    /// </summary>
    public string ModelUnitSystem { get; set; } = null!;

    // ----- Paths -----
    public string? ProjectTemplatePath { get; set; }
    public string? ProjectBasePath { get; set; }
}
