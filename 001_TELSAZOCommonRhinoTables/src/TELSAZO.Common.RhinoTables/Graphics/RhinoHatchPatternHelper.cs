/*
 * Maps a hatch pattern name to an index in a document's hatch pattern table. It first looks in the
 * document by name. Next it looks for a case-insensitive match in the optional template archive
 * and adds a copy to the document. Blank names, misses and failed adds all fall back to the
 * document's "Solid" pattern, or index 0 when "Solid" is absent.
 */
using Rhino.DocObjects;
using Rhino.FileIO;

namespace TELSAZO.Common.RhinoTables.Graphics;

public static class RhinoHatchPatternHelper
{
    private const string SolidPatternName = "Solid";

    public static int FindOrCreate(Rhino.RhinoDoc doc, string patternName, File3dm? template = null)
    {
        if (doc == null) throw new ArgumentNullException(nameof(doc));
        if (string.IsNullOrWhiteSpace(patternName)) return SolidIndex(doc);

        var existing = doc.HatchPatterns.FindName(patternName);
        if (existing != null)
        {
            return existing.Index;
        }

        if (template != null)
        {
            var fromTemplate = TryFindArchiveHatchPattern(template, patternName);
            if (fromTemplate != null)
            {
                // Add returns a negative index on failure; that case falls through to the Solid
                // fallback.
                var index = doc.HatchPatterns.Add(fromTemplate);
                if (index >= 0)
                {
                    return index;
                }
            }
        }

        return SolidIndex(doc);
    }

    public static HatchPattern? TryFindArchiveHatchPattern(File3dm archive, string name)
    {
        if (archive == null || string.IsNullOrWhiteSpace(name)) return null;

        foreach (var pattern in archive.HatchPatterns)
        {
            if (pattern is null) continue;
            // A case-insensitive comparison, so a lowercased key such as "cross" still matches a
            // template pattern named "Cross".
            if (string.Equals(pattern.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return pattern;
            }
        }

        return null;
    }

    private static int SolidIndex(Rhino.RhinoDoc doc)
    {
        var solid = doc.HatchPatterns.FindName(SolidPatternName);
        return solid?.Index ?? 0;
    }
}
