using System;
using TELSAZO.Core.Domain.Enums;

namespace TELSAZO.Core.Domain.Mapping;

/// <summary>
/// Lossless mapper between the storage-side <see cref="Entities.BinaryAsset.Key"/>
/// string and the typed <see cref="BinaryAssetKey"/>. Pure (no I/O, no logging).
/// </summary>
public static class BinaryAssetKeyMapper
{
    /// <summary>Converts a typed key to its storage-side neutral string form.</summary>
    public static string ToKeyString(BinaryAssetKey key) => key switch
    {
        BinaryAssetKey.Default      => "default",
        BinaryAssetKey.Thumbnail    => "thumbnail",
        BinaryAssetKey.PrimaryImage => "primary-image",
        _ => throw new ArgumentOutOfRangeException(nameof(key), key, null)
    };

    /// <summary>Converts a storage-side key string back to its typed enum value.</summary>
    /// <exception cref="ArgumentException">The key string is not one TELSAZO recognises.</exception>
    public static BinaryAssetKey FromKeyString(string key) => key switch
    {
        "default"       => BinaryAssetKey.Default,
        "thumbnail"     => BinaryAssetKey.Thumbnail,
        "primary-image" => BinaryAssetKey.PrimaryImage,
        _ => throw new ArgumentException($"Unknown BinaryAssetKey '{key}'", nameof(key))
    };

    /// <summary>
    /// Tries to parse a key string; returns false if it isn't one TELSAZO recognises.
    /// </summary>
    public static bool TryFromKeyString(string key, out BinaryAssetKey result)
    {
        // Any exception becomes false. A null key falls through to the discard arm and throws
        // ArgumentException. Matching is exact, with no trimming or case folding, so "Default"
        // fails. On failure result is Default, a real value, so check the return value first.
        try { result = FromKeyString(key); return true; }
        catch { result = BinaryAssetKey.Default; return false; }
    }
}
