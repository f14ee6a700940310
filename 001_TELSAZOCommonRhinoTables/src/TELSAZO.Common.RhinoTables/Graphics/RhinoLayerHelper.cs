using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;

namespace TELSAZO.Common.RhinoTables.Graphics;

/// <summary>
/// Helpers for resolving or creating Rhino layers on a <see cref="LayerTable"/> from a delimited path
/// (e.g. <c>Text::Paper Space::Table Template::Text::Header Text</c>).
/// </summary>
public static class RhinoLayerHelper
{
    /// <summary>
    /// Finds an existing layer whose <see cref="Layer.FullPath"/> equals <paramref name="fullPath"/>,
    /// otherwise creates missing levels using <c>::</c> as the level separator. When <paramref name="template"/> is provided
    /// and the deepest segment is new, its layer properties are copied from the matching layer in the template archive.
    /// </summary>
    /// <returns>Layer index, or <c>-1</c> if creation failed.</returns>
    public static int FindOrCreateLayer(LayerTable table, string fullPath, File3dm? template = null)
    {
        if (table == null) throw new ArgumentNullException(nameof(table));
        if (string.IsNullOrWhiteSpace(fullPath)) throw new ArgumentException("Layer path must not be empty.", nameof(fullPath));

        const int notFoundIndex = -1; // Value FindByFullPath returns when no layer matches

        // An exact full-path match returns at once without walking the segments or touching the
        // template.
        var existing = table.FindByFullPath(fullPath, notFoundIndex);
        if (existing != notFoundIndex)
        {
            return existing;
        }

        // Empty segments are dropped, so "::A::::B" walks A and then B.
        var parts = fullPath.Trim().Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
        var parent = -1;
        Layer? leaf = null;

        for (var i = 0; i < parts.Length; i++)
        {
            var segment = parts[i].Trim();
            var isLast = i == parts.Length - 1;

            // Root layers have Guid.Empty as parent id. Each segment is searched only among
            // children of the previous one, so equal names under different parents stay distinct.
            var parentId = parent >= 0 ? table[parent].Id : Guid.Empty;
            int found = -1;
            for (var j = 0; j < table.Count; j++)
            {
                var layer = table[j];
                if (layer == null || layer.IsDeleted) continue;
                if (layer.ParentLayerId != parentId) continue;
                // The name match ignores case, so an existing "header text" is reused for "Header
                // Text" instead of getting a new sibling.
                if (!string.Equals(layer.Name, segment, StringComparison.OrdinalIgnoreCase)) continue;
                found = layer.Index;
                break;
            }

            if (found >= 0)
            {
                parent = found;
                leaf = table[found];
                continue;
            }

            var layerNew = new Layer { Name = segment };
            if (parent >= 0)
            {
                layerNew.ParentLayerId = table[parent].Id;
            }

            // Template properties go only to a newly created deepest layer. The template is
            // searched with the whole path, and intermediate levels and layers that already exist
            // keep their own properties.
            if (isLast && template is not null)
            {
                ApplyTemplateLayerProps(layerNew, fullPath, template);
            }

            // The new index becomes the parent for the next segment.
            var added = table.Add(layerNew);
            parent = added;
            leaf = table[added];
        }

        // A path made only of separators, such as "::", has no segments and returns -1.
        return leaf is null ? -1 : leaf.Index;
    }

    /// <summary>
    /// Resolves a user-supplied layer designation against an archive's layer table by matching
    /// either <see cref="Layer.FullPath"/> or <see cref="Layer.Name"/> (not case-sensitive).
    /// </summary>
    public static bool TryFindArchiveLayer(File3dm archive, string desiredPath, bool matchByFullPath, out Layer? layer)
    {
        layer = null;
        // A null archive or a blank path returns false with layer left null.
        if (archive == null || string.IsNullOrWhiteSpace(desiredPath)) return false;

        var trimmed = desiredPath.Trim();

        // The first match in table order wins. When matching by name, that can be any of several
        // same-named layers under different parents.
        for (var i = 0; i < archive.Layers.Count; i++)
        {
            var candidate = archive.Layers[i];
            if (candidate is null) continue;
            if (matchByFullPath
                    ? string.Equals(candidate.FullPath, trimmed, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(candidate.Name, trimmed, StringComparison.OrdinalIgnoreCase))
            {
                layer = candidate;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Does nothing when the path is blank or not found in the template. Only colour, plot colour,
    /// plot weight, visibility and lock are copied.
    /// </summary>
    public static void ApplyTemplateLayerProps(Layer target, string fullPath, File3dm? template)
    {
        if (target == null) throw new ArgumentNullException(nameof(target));
        if (template == null) throw new ArgumentNullException(nameof(template));
        if (string.IsNullOrWhiteSpace(fullPath)) return;

        if (!TryFindArchiveLayer(
                template,
                fullPath,
                matchByFullPath: true,
                out var templateLayer) ||
            templateLayer == null)
        {
            return;
        }

        target.Color = templateLayer.Color;
        target.PlotColor = templateLayer.PlotColor;
        target.PlotWeight = templateLayer.PlotWeight;
        target.IsVisible = templateLayer.IsVisible;
        target.IsLocked = templateLayer.IsLocked;
    }

    /// <summary>
    /// Changes only this Layer object. EnsureLayerPath follows it with LayerTable.Modify to write
    /// the change into the document.
    /// </summary>
    public static void ApplyTemplateLayerProps(Layer target, Layer templateLeaf)
    {
        if (target == null) throw new ArgumentNullException(nameof(target));
        if (templateLeaf == null) throw new ArgumentNullException(nameof(templateLeaf));

        target.Color = templateLeaf.Color;
        target.PlotColor = templateLeaf.PlotColor;
        target.PlotWeight = templateLeaf.PlotWeight;
        target.IsVisible = templateLeaf.IsVisible;
        target.IsLocked = templateLeaf.IsLocked;
    }
}
