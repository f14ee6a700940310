#nullable enable
using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;


namespace TELSAZO.Common.RhinoTables.Graphics
{
    /// <summary>
    /// Resolve a Linetype index to draw with.
    /// </summary>
    public static class RhinoLinetypeHelper
    {
        private const string ContinuousName = "Continuous";

        /// <summary>
        /// Resolve a linetype by name in the destination document.
        /// - If it exists: return existing index
        /// - Else: try template archive; if found, Add to destination doc; return new index
        /// - Else: return Continuous index
        /// </summary>
        public static int FindOrCreate(
            RhinoDoc doc,
            string linetypeName,
            File3dm? template = null)
        {
            if (doc is null) throw new ArgumentNullException(nameof(doc));

            // Blank or whitespace names skip every lookup and fall back to Continuous.
            if (string.IsNullOrWhiteSpace(linetypeName))
                return ContinuousIndex(doc);

            var existing = doc.Linetypes.FindName(linetypeName);
            if (existing is not null)
                return existing.LinetypeIndex;

            // The template is only consulted when the destination has no linetype of that name, so
            // an existing definition is never replaced.
            if (template is not null)
            {
                var tlt = TryFindArchiveLinetype(template, linetypeName);
                if (tlt is not null)
                {
                    var idx = doc.Linetypes.Add(tlt);
                    // A negative index from Add means the copy failed, so this falls through to
                    // Continuous instead of returning it.
                    if (idx >= 0)
                        return idx;
                }
            }
        
            return ContinuousIndex(doc);
        }

        public static Linetype? TryFindArchiveLinetype(File3dm archive, string name)
        {
            if (archive is null || string.IsNullOrWhiteSpace(name))
                return null;

            foreach (var lt in archive.AllLinetypes)
            {
                // Archive matching ignores case, so "dashed" finds "Dashed".
                if (lt is null) continue;

                // ModelComponent.Name is the object name
                if (string.Equals(lt.Name, name, StringComparison.OrdinalIgnoreCase))
                    return lt;
            }

            return null;
        }

        private static int ContinuousIndex(RhinoDoc doc)
        {
            // Rhino always has "Continuous"
            var ltc = doc.Linetypes.FindName(ContinuousName);
            // If Continuous cannot be found, index 0 is the last fallback.
            return ltc?.LinetypeIndex ?? 0;
        }
    }
}
