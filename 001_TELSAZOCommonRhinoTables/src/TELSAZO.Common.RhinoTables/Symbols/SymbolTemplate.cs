/*
 * Captures a block's member geometry from a live document, a File3dm or a .3dm path into a
 * SymbolDefinition. In the result, the geometry's top-left corner sits at the origin and Y grows
 * downward. The two Parse overloads collect duplicated geometry and attributes from visible
 * objects on visible, unlocked layers while growing one bounding box. Both hand that list to
 * BuildDefinition, which derives the size and moves each item into the local frame. ParseFromFile
 * only opens the file and delegates to the File3dm overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TELSAZO.Common.RhinoTables.Cards;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace TELSAZO.Common.RhinoTables.Symbols
{
    /// <summary>
    /// Factory methods to parse a block (instance definition) from a live Rhino document,
    /// in-memory <see cref="File3dm"/>, or a file path into a portable <see cref="SymbolDefinition"/>.
    /// </summary>
    public static class SymbolTemplate
    {
        /// <summary>
        /// Parse from a live document - locates the instance definition directly via public API.
        /// </summary>
        public static SymbolDefinition Parse(InstanceDefinition idef, RhinoDoc doc, UnitSystem units)
        {
            if (idef == null) throw new ArgumentNullException(nameof(idef));
            if (doc == null)  throw new ArgumentNullException(nameof(doc));

            var symbolBox = BoundingBox.Empty;
            var rawGeometry = new List<(GeometryBase geom, ObjectAttributes attrs)>();

            foreach (var instObj in idef.GetObjects())
            {
                if (instObj == null || instObj.Geometry == null) continue;
                // Nested block references are skipped, so their geometry adds nothing to the size
                // or to the output.
                if (instObj is InstanceObject) continue; // nested instances not supported in symbols
                if (!instObj.Attributes.Visible) continue;

                // An object whose layer index is not found is kept. Only layers that are found and
                // are hidden or locked exclude it.
                var idefLayer = doc.Layers.FindIndex(instObj.Attributes.LayerIndex);
                if (idefLayer != null && (!idefLayer.IsVisible || idefLayer.IsLocked)) continue;

                symbolBox.Union(instObj.Geometry.GetBoundingBox(accurate: true));
                // Duplicates are stored so the transforms in BuildDefinition do not act on the
                // document's block definition objects.
                rawGeometry.Add((instObj.Geometry.Duplicate(), instObj.Attributes.Duplicate()));
            }

            return BuildDefinition(idef.Name, symbolBox, rawGeometry);
        }

        /// <summary>
        /// Parse from an in-memory <see cref="File3dm"/> - locates the instance definition via GUID enumeration.
        /// </summary>
        public static SymbolDefinition Parse(File3dm file, string blockName, UnitSystem units)
        {
            if (file == null)     throw new ArgumentNullException(nameof(file));
            if (blockName == null) throw new ArgumentNullException(nameof(blockName));

            var idefRecord = file.AllInstanceDefinitions.FindName(blockName);
            if (idefRecord == null)
                throw new ArgumentException($"No instance definition named '{blockName}' found in the File3dm.", nameof(blockName));

            // Member ids go into a set, and the file's whole object table is filtered against that
            // set.
            var memberIds  = new HashSet<Guid>(idefRecord.GetObjectIds());
            var symbolBox  = BoundingBox.Empty;
            var rawGeometry = new List<(GeometryBase geom, ObjectAttributes attrs)>();

            foreach (var file3dmObj in file.Objects)
            {
                if (!memberIds.Contains(file3dmObj.Id)) continue;
                if (file3dmObj.Geometry == null) continue;
                if (!file3dmObj.Attributes.Visible) continue;

                var f3dLayer = file.AllLayers.FindIndex(file3dmObj.Attributes.LayerIndex);
                if (f3dLayer != null && !f3dLayer.IsVisible) continue;
                if (f3dLayer != null && f3dLayer.IsLocked) continue;

                symbolBox.Union(file3dmObj.Geometry.GetBoundingBox(accurate: true));

                var attrs = file3dmObj.Attributes.Duplicate();
                // The copied attributes are pointed at layer 0, so no layer index from the source
                // file is carried over.
                attrs.LayerIndex = 0;
                rawGeometry.Add((file3dmObj.Geometry.Duplicate(), attrs));
            }

            return BuildDefinition(idefRecord.Name, symbolBox, rawGeometry);
        }

        /// <summary>
        /// Parse from a .3dm file on disk - reads the file, then delegates to <see cref="Parse(File3dm, string, UnitSystem)"/>.
        /// </summary>
        public static SymbolDefinition ParseFromFile(string path, string blockName, UnitSystem units)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));
            // The File3dm is disposed when this method returns. By then Parse has already
            // duplicated the geometry and attributes it keeps.
            using var file3dm = File3dm.Read(path);
            if (file3dm == null) throw new IOException($"Could not read File3dm from '{path}'.");
            return Parse(file3dm, blockName, units);
        }

        // --- Shared post-geometry-collection logic ---

        private static SymbolDefinition BuildDefinition(
            string name,
            BoundingBox symbolBox,
            List<(GeometryBase geom, ObjectAttributes attrs)> rawGeometry)
        {
            // Width and height are measured in the source XY plane. An empty box, when no objects
            // qualified, gives a size of 0 by 0.
            double width  = symbolBox.IsValid ? symbolBox.Max.X - symbolBox.Min.X : 0.0;
            double height = symbolBox.IsValid ? symbolBox.Max.Y - symbolBox.Min.Y : 0.0;

            var result = new SymbolDefinition
            {
                Name = name,
                Size = new Size2d { Width = width, Height = height }
            };

            // With nothing to place, the definition is returned with its name and size only and an
            // empty Geometry list.
            if (!symbolBox.IsValid || rawGeometry.Count == 0)
                return result;

            double originX = symbolBox.Min.X;
            double originY = symbolBox.Max.Y;

            var toLocal = Transform.Translation(new Vector3d(-originX, -originY, 0));
            // The translation moves the box's top-left corner (Min.X, Max.Y) to the origin, and
            // the mirror then flips Y. Example: with Min.X 2 and Max.Y 10, a point at (5, 4) goes
            // to (3, -6) and then to (3, 6), which is 6 units below the top edge.
            var toVisual = Transform.Mirror(new Plane(Point3d.Origin, Vector3d.YAxis)) * toLocal;

            foreach (var (srcGeom, attrs) in rawGeometry)
            {
                if (srcGeom is TextEntity srcText)
                {
                    // Text is moved by recomputing its plane origin with the same arithmetic. It
                    // keeps its X axis and negates its Y axis instead of having the mirror
                    // transform applied to the entity.
                    var tgt = srcText.Duplicate() as TextEntity;
                    if (tgt == null) continue;

                    var localPlane = tgt.Plane;
                    var localOrigin = new Point3d(
                        localPlane.Origin.X - originX,
                        originY - localPlane.Origin.Y,
                        localPlane.Origin.Z);
                    tgt.Plane = new Plane(localOrigin, localPlane.XAxis, -localPlane.YAxis);
                    // A non-positive text height is replaced with 3.0.
                    if (tgt.TextHeight <= 0) tgt.TextHeight = 3.0;

                    result.Geometry.Add(new StaticGeometryItem(tgt, attrs));
                }
                else
                {
                    var geo = srcGeom.Duplicate();
                    if (geo == null) continue;
                    geo.Transform(toVisual);
                    result.Geometry.Add(new StaticGeometryItem(geo, attrs));
                }
            }

            return result;
        }
    }
}
