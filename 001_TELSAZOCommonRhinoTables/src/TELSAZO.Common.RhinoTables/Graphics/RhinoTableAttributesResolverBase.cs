/*
 * Produces ObjectAttributes for each table drawing role, placing the object on a per-role layer
 * that is found or created in the document. Create copies cached per-role base attributes, sets
 * the layer from an explicit layer id or from the role's path, applies the subclass's color and
 * material sources, and lets a context-supplied provider change the result last. Layer paths are
 * walked level by level on "::" with case-insensitive names under each parent; missing levels are
 * created, and template properties from an archive layer are copied onto the leaf.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TELSAZO.Common.RhinoTables.Graphics
{
    public abstract class RhinoTableAttributesResolverBase : IRhinoTableAttributesResolver
    {
        // ---- caches ----
        private readonly Dictionary<RhinoTableGraphicRole, int> _layerIndexByRole =
            new Dictionary<RhinoTableGraphicRole, int>();

        /// <summary>
        /// These cached attributes act as templates; Create duplicates them before any edit.
        /// </summary>
        private readonly Dictionary<RhinoTableGraphicRole, ObjectAttributes> _baseAttrsByRole =
            new Dictionary<RhinoTableGraphicRole, ObjectAttributes>();

        // Optional: Subclasses seed ObjectAttributes per role. 
        private readonly Dictionary<RhinoTableGraphicRole, Func<ObjectAttributes>> _baseFactoryByRole =
            new Dictionary<RhinoTableGraphicRole, Func<ObjectAttributes>>();

        protected Rhino.RhinoDoc Doc { get; }
        protected RhinoTableLayerOptions Options { get; }

        protected RhinoTableAttributesResolverBase(
                RhinoDoc doc,
                RhinoTableLayerOptions? options = null)
        {
            Doc = doc ?? throw new ArgumentNullException(nameof(doc));
            // Options is kept by reference, so a blank root path is written back into the caller's
            // own options object.
            Options = options ?? new RhinoTableLayerOptions();

            if (string.IsNullOrWhiteSpace(Options.RootLayerPath))
                Options.RootLayerPath = "TELSAZO::Tables";

            // This virtual call runs inside the base constructor, before any subclass constructor
            // body, so overrides can rely only on Doc and Options being set.
            RegisterDefaultBaseFactories(_baseFactoryByRole);
        }

        /// <summary>
        /// Subclasses register template-specific base factories.
        /// </summary>
        protected virtual void RegisterDefaultBaseFactories(
                Dictionary<RhinoTableGraphicRole, Func<ObjectAttributes>> factories)
        {
            // base: nothing
        }

        // ---- public API ----

        public ObjectAttributes Create(RhinoTableGraphicRole role)
            => Create(role, overrideLayerId: null);

        public ObjectAttributes Create(RhinoTableGraphicRole role, Guid? overrideLayerId)
            => Create(role, overrideLayerId, cell: null, ctx: null);

        public ObjectAttributes Create(
                    RhinoTableGraphicRole role,
                    Guid? overrideLayerId,
                    TableCell? cell,
                    RhinoTableRuntimeContext? ctx)
        {
            var baseAttrs = GetOrBuildBaseAttributes(role, _baseFactoryByRole);
            // Work on a copy so the layer, sources and provider edits below don't leak into the
            // cached base for this role.
            var atts = baseAttrs.Duplicate();

            // Resolve layerIndex ONLY when needed
            int? layerIndex = null;
            // An explicit layer id bypasses both the role path and the layer cache; when it
            // resolves to no index, the layer index already in the base attributes is kept.
            if (overrideLayerId.HasValue)
                layerIndex = RhinoTableRuntimeContext.TryResolveLayerIndex(Doc, overrideLayerId);
            else
                layerIndex = GetOrResolveLayerIndex(role);

            if (layerIndex.HasValue)
                atts.LayerIndex = layerIndex.Value;

            ApplyDefaultSources(role, atts);

            // Called after internal defaults
            var provider = ctx?.AttributesOverrideProvider;
            // The provider runs after all defaults and may change any field, including layer and
            // sources; with no context or no provider nothing more is done.
            provider?.TryOverride(role, cell, ctx, atts);
            
            return atts;
        }

        /// <summary>
        /// Default for most roles: use layer material/color.
        /// Subclasses override for special roles/templates.
        /// </summary>
        protected virtual void ApplyDefaultSources(RhinoTableGraphicRole role, ObjectAttributes atts)
        {
            atts.ColorSource = ObjectColorSource.ColorFromLayer;
            atts.MaterialSource = ObjectMaterialSource.MaterialFromLayer; 
        }

        /// <summary>
        /// Default: copy template leaf properties via RhinoLayerHelper. Subclasses may override.
        /// </summary>
        protected virtual void ApplyTemplateLayerProps(Layer targetLeaf, Layer templateLeaf)
        {
            RhinoLayerHelper.ApplyTemplateLayerProps(targetLeaf, templateLeaf);
        }

        private ObjectAttributes GetOrBuildBaseAttributes(
                RhinoTableGraphicRole role,
                Dictionary<RhinoTableGraphicRole, Func<ObjectAttributes>> factories)
        {
            // The first result built for a role is reused for the resolver's lifetime, so later
            // changes to Options.ImageAttributesFactory don't affect a role already built.
            if (_baseAttrsByRole.TryGetValue(role, out var atts))
                return atts;

            ObjectAttributes? built = null;

            // A missing factory, or one that returns null, yields plain new ObjectAttributes.
            if (factories != null && factories.TryGetValue(role, out var f) && f != null)
                built = f();

            // Fall back to default
            if (built is null)
                built = new ObjectAttributes();

            _baseAttrsByRole[role] = built;
            return built;
        }

        private int GetOrResolveLayerIndex(RhinoTableGraphicRole role)
        {
            // A cached index is reused only while a layer is found at that index and is not
            // deleted; otherwise the path is looked up again and the cache refreshed.
            if (_layerIndexByRole.TryGetValue(role, out var cached) && Doc.Layers[cached] is { IsDeleted: false })
                return cached;

            var desiredPath = BuildLayerPath(role);

            // 1) Current document exact leaf path
            if (TryGetLayerIndexByPath(Doc, desiredPath, out var existing))
            {
                _layerIndexByRole[role] = existing;
                return existing;
            }

            // 2) Archive — copy full path if leaf exists there
            if (Options.Archive is not null &&
                    TryFindArchiveLayer(Options.Archive, desiredPath, Options.ArchiveMatchByFullPath,
                        out var tpl))
            {
                // Existing levels of the path are reused and only missing ones are created; the
                // archive layer's props are applied to the leaf alone.
                var created = EnsureLayerPath(Doc, desiredPath, tpl, ApplyTemplateLayerProps);
                _layerIndexByRole[role] = created;
                return created;
            }
            
            // With no archive match, any missing levels are created with default layer settings.
            var fallback = EnsureLayerPath(
                Doc,
                desiredPath,
                null,
                null);

            _layerIndexByRole[role] = fallback;
            return fallback;
        }

        /// <summary>
        /// Walks the path one segment at a time, looking for a non-deleted child whose name matches
        /// case-insensitively under the previous match, with root layers having an empty parent id;
        /// it returns false at the first missing segment. For "A::B" it finds root layer A, then B
        /// whose parent is A, and returns B's index.
        /// </summary>
        protected static bool TryGetLayerIndexByPath(RhinoDoc doc, string path, out int layerIndex)
        {
            layerIndex = -1;
            if (doc is null || string.IsNullOrWhiteSpace(path)) return false;

            // RemoveEmptyEntries drops the empty parts left by doubled separators, so "A::::B"
            // gives two segments.
            var segments = path.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            var parentIndex = -1;

            foreach (var seg in segments)
            {
                var name = seg.Trim();
                if (name.Length == 0) continue;

                var parentId = parentIndex >= 0 ? doc.Layers[parentIndex].Id : Guid.Empty;
                int foundIndex = -1;

                for (var i = 0; i < doc.Layers.Count; i++)
                {
                    var layer = doc.Layers[i];
                    if (layer is null || layer.IsDeleted) continue;
                    if (layer.ParentLayerId != parentId) continue;

                    if (string.Equals(layer.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        foundIndex = layer.Index;
                        break;
                    }
                }

                if (foundIndex < 0)
                    return false;

                parentIndex = foundIndex;
            }

            // Still -1 when every segment trimmed to empty, for example "::  ::", so nothing was
            // matched.
            if (parentIndex < 0)
                return false;

            layerIndex = parentIndex;
            return true;
        }

        protected static bool TryFindArchiveLayer(Rhino.FileIO.File3dm archive, string desiredPath,
            bool matchByFullPath, out Layer? layer)
        {
            return RhinoLayerHelper.TryFindArchiveLayer(archive, desiredPath, matchByFullPath, out layer);
        }

        /// <summary>
        /// Same level-by-level walk as TryGetLayerIndexByPath, but a missing segment gets a new
        /// layer parented to the previous level. For "A::B" with only root layer A present, A is
        /// reused and B is added under it.
        /// </summary>
        protected static int EnsureLayerPath(
            RhinoDoc doc,
            string path,
            Layer? templateLeaf,
            Action<Layer, Layer>? applyTemplateLeafProps)
        {
            if (doc is null) throw new ArgumentNullException(nameof(doc));
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));

            var segments = path.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);

            int parentIndex = -1;
            Layer? leaf = null;

            for (int i = 0; i < segments.Length; i++)
            {
                var name = segments[i].Trim();
                if (name.Length == 0) continue;

                // Look for child with this name under parentIndex
                int foundIndex = -1;
                var parentId = parentIndex >= 0 ? doc.Layers[parentIndex].Id : Guid.Empty;

                for (int j = 0; j < doc.Layers.Count; j++)
                {
                    var layer = doc.Layers[j];
                    if (layer == null || layer.IsDeleted)
                        continue;

                    if (layer.ParentLayerId != parentId)
                        continue;

                    if (string.Equals(layer.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        foundIndex = layer.Index;
                        break;
                    }
                }

                if (foundIndex >= 0)
                {
                    parentIndex = foundIndex;
                    leaf = doc.Layers[parentIndex];
                    // Existing levels are reused unchanged; template props never touch
                    // intermediate layers.
                    continue;
                }

                // Create missing layer
                var newLayer = new Layer
                {
                    Name = name
                };

                // Parent under previous segment if not root
                if (parentIndex >= 0)
                    newLayer.ParentLayerId = doc.Layers[parentIndex].Id;

                parentIndex = doc.Layers.Add(newLayer);
                leaf = doc.Layers[parentIndex];
            }

            // Null here when, for example, every segment trimmed to empty.
            if (leaf == null)
                throw new InvalidOperationException("Failed to ensure layer path: " + path);

            if (templateLeaf != null && applyTemplateLeafProps != null)
            {
                applyTemplateLeafProps(leaf, templateLeaf);
                // Copying props onto the Layer object is followed by Modify to write it back to
                // the document's layer table; this happens even when the leaf already existed.
                doc.Layers.Modify(leaf, leaf.Index, true);
            }

            return leaf.Index;
        }


        /// <summary>
        /// Build the leaf layer path for a role. Subclasses should implement
        /// this to map roles to the desired layer paths when no override exists.
        /// </summary>
        protected abstract string BuildLayerPath(RhinoTableGraphicRole role);
    }
}
