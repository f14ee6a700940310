using TELSAZO.Core.Domain.Enums;

namespace TELSAZO.Core.Domain.Metadata;

/// <summary>
/// Display labels and behaviour per <see cref="QuantificationMethod"/>.
///
/// <para>
/// <see cref="UnitLabel"/> is the abbreviated unit suffix appended to
/// quantity columns (e.g. "ea", "m²", "m³", "lm") and shown next to
/// quantity inputs in the editor.
/// </para>
/// </summary>
public static class QuantificationMethodMeta
{
    /// <summary>Abbreviated unit suffix for quantity columns and editor labels. Empty for unknown values.</summary>
    public static string UnitLabel(QuantificationMethod method) => method switch
    {
        QuantificationMethod.Item => "ea",
        QuantificationMethod.Area => "m²",
        QuantificationMethod.Volume => "m³",
        QuantificationMethod.Length => "lm",
        QuantificationMethod.Service => "allow",
        _ => string.Empty,
    };

    /// <summary>Full human-readable label, used in dropdowns and table headers.</summary>
    public static string DisplayName(QuantificationMethod method) => method switch
    {
        QuantificationMethod.Item => "Item (each)",
        QuantificationMethod.Area => "Area (m²)",
        QuantificationMethod.Volume => "Volume (m³)",
        QuantificationMethod.Length => "Length (lm)",
        QuantificationMethod.Service => "Service (allowance)",
        _ => string.Empty,
    };

    /// <summary>False for <see cref="QuantificationMethod.Service"/>; true for every other method.</summary>
    public static bool IsGeometryDriven(QuantificationMethod method) =>
        method != QuantificationMethod.Service;

    /// <summary>
    /// Unit label for the quantity-bearing column of a schedule row, given the
    /// row's stored cost basis and the catalog item's fallback method.
    /// </summary>
    public static string CostBasisUnitLabel(
        QuantificationMethod? costBasis,
        QuantificationMethod fallbackMethod)
        => UnitLabel(costBasis ?? fallbackMethod);
}
