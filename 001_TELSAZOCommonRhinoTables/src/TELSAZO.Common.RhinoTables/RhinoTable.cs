using TELSAZO.Common.RhinoTables.Internal.Rendering;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static TELSAZO.Common.RhinoTables.Internal.Rendering.TableHelpers;

namespace TELSAZO.Common.RhinoTables;

public static class RhinoTable
{
    /// <summary>
    /// Wraps the inputs exactly as given. Unlike Render, it does no upper-casing or image
    /// sanitizing.
    /// </summary>
    internal static RhinoTableBuild Build(
        RhinoTableSpec spec,
        IReadOnlyList<TableRow> rows,
        RhinoTableRuntimeContext context)
    {
        return new RhinoTableBuild(spec, rows, context);
    }
    /// <summary>
    /// Public renderer entry point: normalizes content (materializes image assets),
    /// applies spec overrides, and renders geometry/attributes relative to spec.Plane.
    /// </summary>
    public static RhinoTableRenderResult Render(RhinoTableSpec spec, IReadOnlyList<TableRow> rows, RhinoTableRuntimeContext context)
    {
        // 0) Normalize spec casing
        if (spec.ForceUpperCase) spec = spec.WithUpperCaseStrings();

        // 1) Materialize image placeholders -> ImageCell (NO geometry bbox invariant here)
        var sanitizedRows = TableHelpers.SanitizeRowsForImages(
            rows,
            context.ImageAssetResolver,
            spec.ForceUpperCase
        ).ToList();

        // 2) Normalize to origin-relative geometry + collect attrs, then apply your Spec-driven plane placement.
        return RhinoTableRenderer.Render(spec, sanitizedRows, context);
    }
}
internal sealed class RhinoTableBuild
{
    public RhinoTableSpec Spec { get; }                     // normalized spec (ConvertUnits/WithUpperCaseStrings, etc.)
    public IReadOnlyList<TableRow> Rows { get; }           // normalized rows (image assets materialized)
    public RhinoTableRuntimeContext Context { get; }       // runtime-only context (not serialized)

    /// <summary>
    /// References are stored as passed, with no null checks.
    /// </summary>
    public RhinoTableBuild(RhinoTableSpec spec, IReadOnlyList<TableRow> rows, RhinoTableRuntimeContext context)
    {
        Spec = spec;
        Rows = rows;
        Context = context;
    }
}
public sealed class RhinoTableRenderResult
{
    public List<GeometryBase> Geometry { get; } = new();
    public List<ObjectAttributes> Attributes { get; } = new();
    public List<string> Warnings { get; } = new();
    /// <summary>
    /// When true, the caller should ensure the document is on CurrentThread/Realtime
    /// before adding geometry (used for InstanceDefinition-based rendering).
    /// </summary>
    public bool RequiresDocObjectInstanceDefinitionBuild { get; set; }

    /// <summary>
    /// Overall bounding box of all rendered geometry in this result.
    /// </summary>
    public BoundingBox Bounds { get; private set; }

    /// <summary>
    /// Only this assembly can assign Bounds. External callers can only read it.
    /// </summary>
    internal void SetBounds(BoundingBox bounds) => Bounds = bounds;
}
public sealed class RhinoTableRuntimeContext
{
    public RhinoDoc RhinoDoc { get; }
    public File3dm? Template3dm { get; }
    public IReadOnlyDictionary<TableTextRole, DimensionStyle> DocDimStyles { get; }
    public IReadOnlyDictionary<TableTextRole, TextStyleSpec> RoleStyleSpecs { get; }
    private PictureFrameFactory? _pictureFrames;
    /// <summary>
    /// Created on first access and then reused for the lifetime of this context.
    /// </summary>
    internal PictureFrameFactory PictureFrames
        => _pictureFrames ??= new PictureFrameFactory(RhinoDoc);
    public IRhinoTableAssetWorkspace AssetWorkspace { get; set; }
    public UnitSystem DocUnits { get; }
    public double UnitScale { get; }
    public double BaseTextHeight { get; }
    private RhinoTableSpec? _spec;
    public Graphics.IGraphicStyleResolver GraphicStyleResolver { get; internal set; }
    public IImageAssetResolver ImageAssetResolver { get; internal set; }
    internal IRhinoTableAttributesResolver AttributesResolver { get; }
    public IRhinoTableAttributesOverrideProvider AttributesOverrideProvider { get; set; }
    public RhinoTableDebugOptions DebugOptions { get; set; }
    // Annotation scale = spec.ModelScale + global unit conversion
    public double AnnotationScale
    {
        get
        {
            // Returns 1 until SetSpec is called. In model space, e.g. spec units millimeters,
            // document meters and ModelScale 50 give 0.001 * 50 = 0.05.
            if (_spec == null)
                return 1.0;

            // In model space, apply the unit conversion from spec units to document units.
            if (_spec.Target == RenderTarget.ModelSpace)
                return RhinoMath.UnitScale(_spec.Units, RhinoDoc.ModelUnitSystem)
                       * _spec.ModelScale;

            // Otherwise text is drawn directly in paper units.
            return _spec.ModelScale;
        }
    }

    // Image motif dedupe
    public Dictionary<string, int> ImageMaterialIndexByHash { get; } = new();

    // Per-build warnings helper (renderer can push these into the build if you want)
    public List<string> Warnings { get; } = new();
    public enum TableTextRole
    {
        Data,            // body text
        Header,          // column header text
        Section,         // future section rows
        TableTitle,      // table title
        TableDescription, // table description
        CardTextTitle,
        CardTextLabel,
        CardTextValue,
        Unset
    }
    public RhinoTableRuntimeContext(
        RhinoDoc rhinoDoc,
        File3dm template3dm,
        IReadOnlyDictionary<TableTextRole, DimensionStyle> docDimStyles,
        UnitSystem docUnits,
        double unitScale,
        double baseTextHeight,
        Graphics.IGraphicStyleResolver graphicStyleResolver,
        IImageAssetResolver imageAssetResolver,
        IRhinoTableAssetWorkspace assetWorkspace,
        RhinoTableDebugOptions debugOptions,
        IRhinoTableAttributesOverrideProvider? attributesOverrideProvider = null,
        IRhinoTableAttributesResolver? attributesResolver = null,
        IReadOnlyDictionary<TableTextRole, TextStyleSpec>? roleStyleSpecs = null)
    {
        RhinoDoc = rhinoDoc ?? throw new ArgumentNullException(nameof(rhinoDoc));
        Template3dm = template3dm; // may be null
        DocDimStyles = docDimStyles ?? throw new ArgumentNullException(nameof(docDimStyles));
        DocUnits = docUnits;
        UnitScale = unitScale;
        BaseTextHeight = baseTextHeight;
        GraphicStyleResolver = graphicStyleResolver ?? throw new ArgumentNullException(nameof(graphicStyleResolver));
        ImageAssetResolver = imageAssetResolver; // may be null
        AssetWorkspace = assetWorkspace;
        DebugOptions = debugOptions;
        AttributesOverrideProvider = attributesOverrideProvider;
        // Stays null when roleStyleSpecs is omitted, so reads must allow for null.
        RoleStyleSpecs = roleStyleSpecs;

        // The default resolver is built from this document and the template archive, which may be
        // null.
        AttributesResolver = attributesResolver ?? new Graphics.RhinoTableAttributesResolver(
            rhinoDoc,
            new Graphics.RhinoTableLayerOptions { Archive = template3dm });
    }

    /// <summary>
    /// Missing roles fall back to the Data style. If Data is also absent, the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public DimensionStyle GetStyle(TableTextRole role)
        => DocDimStyles.TryGetValue(role, out var ds) ? ds : DocDimStyles[TableTextRole.Data];
    /// <summary>
    /// AnnotationScale reflects the spec only after this call. Calling it again replaces the
    /// previous spec.
    /// </summary>
    internal void SetSpec(RhinoTableSpec spec) => _spec = spec;
    /// <summary>
    /// Returns null when doc or layerId is null, or when no layer has that id.
    /// </summary>
    public static int? TryResolveLayerIndex(Rhino.RhinoDoc doc, Guid? layerId)
    {
        if (doc == null || layerId == null) return null;
        var layer = doc.Layers.FindId(layerId.Value);
        return layer != null ? layer.Index : null;
    }

    /// <summary>
    /// Returns null for a null doc or id, or when neither lookup finds the pattern.
    /// </summary>
    public static int? TryResolveHatchPatternIndex(Rhino.RhinoDoc doc, Guid? patternId)
    {
        if (doc == null || patternId == null) return null;

        // Fast path – canonical index for this doc
        var pattern = doc.HatchPatterns.FindId(patternId.Value);
        if (pattern != null) return pattern.Index;

        // Fallback: manual search (covers edge cases where table is weird)
        for (int i = 0; i < doc.HatchPatterns.Count; i++)
        {
            // Reached only after FindId misses. Walks every slot by position and skips null
            // entries.
            var hp = doc.HatchPatterns[i];
            if (hp != null && hp.Id == patternId.Value)
                return hp.Index;
        }

        return null;
    }

}
