using System.Collections.Generic;
using TELSAZO.Common.RhinoTables;
using TELSAZO.Common.RhinoTables.Cards;

namespace TELSAZO.Common.RhinoTables.Symbols
{
    /// <summary>
    /// A lightweight snapshot of a Rhino block (instance definition) sampled once and
    /// canonicalised to a portable form. Contains the block's bounding box size and world geometry
    /// (already placed in local coordinates; the renderer applies the insertion plane transform).
    ///
    /// Designed to be consumed by the shared table layout/render pipeline without requiring any
    /// live Rhino document reference - callers capture geometry while the document is open and
    /// then the cell can be serialised / held across calls safely.
    /// </summary>
    public sealed class SymbolDefinition
    {
        /// <summary>Name of the source block (for debugging / cache keys).</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The bounding-box extents of the block in its own local coordinate space
        /// (x = width, y = height). Excludes any hanging geometry outside the block definition.
        /// </summary>
        public Size2d Size { get; set; }

        /// <summary>
        /// Deep-copied world geometry items for this block, each with its own
        /// <see cref="Rhino.DocObjects.ObjectAttributes"/>. The renderer transforms these into
        /// the cell's world space before drawing - callers should not pre-transform them.
        /// </summary>
        public List<StaticGeometryItem> Geometry { get; set; } = new List<StaticGeometryItem>();
    }
}
