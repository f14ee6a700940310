using System;
using TELSAZO.Core.Domain.Enums;

namespace TELSAZO.Core.Domain.Mapping;

/// <summary>
/// Lossless mapper between the storage-side
/// <see cref="Entities.BinaryAsset.OwnerType"/> string and the typed
/// <see cref="BinaryAssetOwnerType"/>. Pure (no I/O, no logging).
/// </summary>
/// <remarks>
/// <b>Storage canonical form: PascalCase, singular.</b>
/// </remarks>
public static class BinaryAssetOwnerTypeMapper
{
    /// <summary>Converts a typed owner type to its storage-side neutral string form.</summary>
    public static string ToKeyString(BinaryAssetOwnerType type) => type switch
    {
        BinaryAssetOwnerType.SurveyedVegetation => "SurveyedVegetation",
        BinaryAssetOwnerType.Plant              => "Plant",
        BinaryAssetOwnerType.Project            => "Project",
        BinaryAssetOwnerType.LegendItem         => "LegendItem",
        _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
    };

    /// <summary>Converts a storage-side key string back to its typed enum value.</summary>
    /// <exception cref="ArgumentException">The key string is not one TELSAZO recognises.</exception>
    public static BinaryAssetOwnerType FromKeyString(string key)
    {
        // Rejects null up front so the caller gets ArgumentNullException rather than a
        // NullReferenceException from Trim. After trimming, matching is case-sensitive, so " Plant
        // " succeeds but "plant" throws.
        if (key is null) throw new ArgumentNullException(nameof(key));
        // Trim before matching: tolerate surrounding whitespace at the read boundary.
        return key.Trim() switch
        {
            "SurveyedVegetation" => BinaryAssetOwnerType.SurveyedVegetation,
            "Plant"              => BinaryAssetOwnerType.Plant,
            "Project"            => BinaryAssetOwnerType.Project,
            "LegendItem"         => BinaryAssetOwnerType.LegendItem,
            _ => throw new ArgumentException($"Unknown BinaryAssetOwnerType '{key}'", nameof(key))
        };
    }

    /// <summary>
    /// Tries to parse a key string; returns false if it isn't one TELSAZO recognises.
    /// </summary>
    public static bool TryFromKeyString(string key, out BinaryAssetOwnerType result)
    {
        // Catches every exception, including ArgumentNullException for a null key. On failure
        // result is SurveyedVegetation, which is also a valid value, so only the return value
        // tells success apart.
        try { result = FromKeyString(key); return true; }
        catch { result = BinaryAssetOwnerType.SurveyedVegetation; return false; }
    }
}
