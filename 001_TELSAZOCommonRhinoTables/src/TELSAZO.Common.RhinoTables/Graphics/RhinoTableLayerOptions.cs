#nullable enable
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;

namespace TELSAZO.Common.RhinoTables.Graphics
{
    /// <summary>
    /// Read by RhinoTableAttributesResolver. A RoleLayerPaths entry replaces the root-based path
    /// entirely rather than extending it.
    /// </summary>
    public sealed class RhinoTableLayerOptions
    {
        /// <summary>Root path in the current document, e.g. "TELSAZO::Tables".</summary>
        public string RootLayerPath { get; set; } = "TELSAZO::Tables";

        /// <summary>
        /// Optional map from role -> full layer path if you want layer-per-role,
        /// e.g. "CellText" -> "TELSAZO::Tables::Text".
        /// Roles not in the map use default paths under RootLayerPath.
        /// </summary>
        public Dictionary<RhinoTableGraphicRole, string> RoleLayerPaths { get; set; } = new();

        /// <summary>
        /// Optional template layer archive. If set, we will try to find a matching layer
        /// there and copy its leaf props onto the created layer.
        /// </summary>
        public File3dm? Archive { get; set; }

        /// <summary>
        /// When looking up template layers in the archive, if true, match using full path
        /// (e.g. "TELSAZO::Tables::Text"); if false, match leaf name only (e.g. "Text").
        /// </summary>
        public bool ArchiveMatchByFullPath { get; set; } = true;
        
        /// <summary>
        /// Used only for CellImage. A null result is replaced with new ObjectAttributes, and when
        /// this is unset the picture frame template is used.
        /// </summary>
        public Func<RhinoDoc, ObjectAttributes>? ImageAttributesFactory { get; set; }
    }
}
