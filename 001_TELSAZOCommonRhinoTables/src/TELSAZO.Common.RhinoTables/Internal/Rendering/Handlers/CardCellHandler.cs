using TELSAZO.Common.RhinoTables.Cards;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers;

/// <summary>
/// Renders a <see cref="CardCell"/> into table geometry by delegating each slot
/// to the appropriate existing cell handler (<see cref="TextCellHandler"/>,
/// a shared <see cref="ImageCellHandler"/>, or a recursive call to
/// <see cref="RhinoTableRenderer"/> for a sub-table).
/// </summary>
internal sealed class CardCellHandler : ITableCellHandler
{
    // Shared instances avoid re-allocating handler objects on every call.
    private static readonly ImageCellHandler _imageHandler = new();
    /// <summary>
    /// These instances are shared by every render, so the handlers must keep no per-call state.
    /// </summary>
    private static readonly TextCellHandler _textHandler = new();

    public Size2d Measure(TableCell cell, RhinoTableLayout layout)
    {
        // Cells that are not cards, or have no card, measure as a zero size.
        if (cell is not CardCell cardCell || cardCell.Card == null)
            return default;

        // The size is the card's fixed size and does not depend on the cell's contents.
        return cardCell.Card.Size;
    }

    public IEnumerable<RenderItem> Render(TableCell cell, RhinoTableLayout layout)
    {
        // This is an iterator: nothing runs until it is enumerated, and each enumeration renders
        // again, including sub-tables and document lookups.
        if (cell is not CardCell cardCell || cardCell.Card == null)
            yield break;

        CardDefinition card = cardCell.Card;
        // Slot and template positions are offset from the lower corner of ContentBounds, so the
        // padding lies outside the card.
        Interval2d cardBounds = cell.ContentBounds;

        // Border rectangle around the card area.
        if (cardCell.DrawBorder)
        {
            Rhino.DocObjects.ObjectAttributes borderAttrs = layout.RuntimeContext.AttributesResolver
                .Create(Graphics.RhinoTableGraphicRole.BorderLine);

            // A non-positive scale falls back to 1, so the border never collapses to zero size or
            // flips.
            double scale = layout.EffectiveScale > 0.0 ? layout.EffectiveScale : 1.0;
            Point3d origin = layout.ToWorld(cardBounds.X.T0, cardBounds.Y.T0);
            // The plane's Y axis points down the table. A 40 × 20 card at scale 2 spans 80 along X
            // and 40 downward.
            Plane plane = new(origin, layout.Plane.XAxis, -layout.Plane.YAxis);

            Rectangle3d cardRect = new(
                plane,
                new Interval(0.0, card.Size.Width * scale),
                new Interval(0.0, card.Size.Height * scale));

            yield return new RenderItem(cardRect.ToNurbsCurve(), borderAttrs);
        }

        // Dynamic slots — re-evaluated at render time.
        foreach (CardSlot slot in card.Slots)
        {
            // Slots render in list order, before the static geometry. Slot types not matched here
            // produce nothing.
            if (slot is ThumbnailSlot thumbSlot)
            {
                foreach (RenderItem item in RenderThumbnail(thumbSlot, cardBounds, layout))
                    yield return item;
            }
            else if (slot is TextSlot textSlot)
            {
                foreach (RenderItem item in RenderText(textSlot, cardBounds, layout))
                    yield return item;
            }
            else if (slot is SubTableSlot subTableSlot)
            {
                foreach (RenderItem item in RenderSubTable(subTableSlot, cardBounds, layout))
                    yield return item;
            }
        }

        // Static template geometry — captured once at card-build time and
        // rigid-transformed here.  Nothing is recomputed from cell size.
        if (card.StaticGeometry.Count > 0)
        {
            // Transform template geometry from its local space into the final
            // world position of this cell, applying the table's Y-axis inversion.
            Transform xform = BuildCardToWorldTransform(cardBounds, layout);

            // Extract runtime state once, outside the per-item loop.
            RhinoTableRuntimeContext ctx = layout.RuntimeContext;
            // With no document, dim-style, hatch-pattern and layer lookups are skipped, and items
            // keep the indices they were captured with.
            RhinoDoc? doc = ctx.RhinoDoc;
            File3dm? tmpl = ctx.Template3dm;

            foreach (StaticGeometryItem rawItem in card.StaticGeometry)
            {
                if (rawItem.Geometry is TextEntity staticText)
                {
                    // Duplicate so the card library copy remains pristine for the next render.
                    if (staticText.Duplicate() is not TextEntity textCopy)
                        continue;

                    // Capture height and justification before any dim-style change
                    // can recompute them.
                    double pinnedTextHeight = textCopy.TextHeight;
                    TextJustification pinnedJust = textCopy.Justification;

                    // TextEntity has no writable Location; the insertion point is
                    // moved by assigning a transformed Plane.
                    textCopy.Plane = new Plane(
                        xform * textCopy.Plane.Origin,
                        layout.Plane.XAxis,
                        layout.Plane.YAxis);

                    // Preferred path: resolve an appearance role from the attributes resolver.
                    if (rawItem.GraphicRole.HasValue)
                    {
                        // Only the origin went through xform. The plane keeps the layout's own Y
                        // axis so the text is not mirrored, and its size comes from
                        // ApplyModelScaleOverride, so without a document the text keeps its
                        // captured height.
                        if (doc != null)
                        {
                            // Use the template's dim style when available, otherwise the
                            // document's default data-text style.
                            textCopy.DimensionStyleId = tmpl != null && rawItem.SourceDimStyleId != Guid.Empty
                                ? Graphics.RhinoDimStyleHelper.EnsureFromTemplate(doc, tmpl, rawItem.SourceDimStyleId)
                                : ctx.DocDimStyles[RhinoTableRuntimeContext.TableTextRole.Data].Id;

                            // When the style id does not resolve, no model-scale override is
                            // applied.
                            DimensionStyle? docStyle = doc.DimStyles.FindId(textCopy.DimensionStyleId);

                            if (docStyle != null)
                                TextCellHandler.ApplyModelScaleOverride(
                                    textCopy,
                                    docStyle,
                                    layout.ModelScale,
                                    layout,
                                    RhinoTableRuntimeContext.TableTextRole.Data,
                                    pinnedTextHeight);
                        }

                        // Restore justification after the dim-style swap, which can
                        // reset it to its default.
                        textCopy.Justification = pinnedJust;

                        // With a role, the attributes come entirely from the resolver, and the
                        // item's captured attributes are not used.
                        ObjectAttributes attrs = layout.RuntimeContext.AttributesResolver
                            .Create(rawItem.GraphicRole.Value);
                        yield return new RenderItem(
                            textCopy,
                            attrs,
                            graphicRoleOverride: null);
                        continue;
                    }

                    // Fallback for items captured without a role: copy the template's
                    // dim style into the document and use verbatim attributes.
                    if (doc != null)
                    {
                        // Without a template or a source style id, the captured dim-style id is
                        // kept as is.
                        if (tmpl != null && rawItem.SourceDimStyleId != Guid.Empty)
                            textCopy.DimensionStyleId = Graphics.RhinoDimStyleHelper
                                .EnsureFromTemplate(doc, tmpl, rawItem.SourceDimStyleId);

                        DimensionStyle? ovStyle = doc.DimStyles.FindId(textCopy.DimensionStyleId);
                        if (ovStyle != null)
                            TextCellHandler.ApplyModelScaleOverride(
                                textCopy,
                                ovStyle,
                                layout.ModelScale,
                                layout,
                                RhinoTableRuntimeContext.TableTextRole.Data,
                                pinnedTextHeight);
                    }
                    textCopy.Justification = pinnedJust;

                    // Layer and linetype are remapped by name into the document. Everything else
                    // stays as captured.
                    ObjectAttributes fallbackAttrs = ResolveVerbatimAttributes(rawItem, doc, tmpl);

                    yield return new RenderItem(
                        textCopy,
                        fallbackAttrs,
                        graphicRoleOverride: null);
                }
                else
                {
                    // Non-text geometry: rigid-transform and apply attributes.
                    GeometryBase? geo = rawItem.Geometry.Duplicate();
                    if (geo == null)
                        continue;

                    // Preferred path: role-based attributes from the resolver.
                    if (rawItem.GraphicRole.HasValue)
                    {
                        // Role-based hatches always get the Solid pattern, looked up without the
                        // template. The template's pattern name is used only on the verbatim path
                        // below.
                        if (geo.ObjectType == ObjectType.Hatch && doc != null)
                        {
                            ((Hatch)geo).PatternIndex = Graphics.RhinoHatchPatternHelper
                                .FindOrCreate(doc, "Solid", null);
                        }

                        // xform includes the EffectiveScale factor, so non-text geometry grows
                        // with the table, whereas text only has its origin moved.
                        geo.Transform(xform);

                        ObjectAttributes attrs = layout.RuntimeContext.AttributesResolver
                            .Create(rawItem.GraphicRole.Value);
                        yield return new RenderItem(
                            geo,
                            attrs,
                            graphicRoleOverride: null);
                        continue;
                    }

                    // Hatch pattern indices copied from the template are resolved by
                    // name against the target document.
                    if (geo.ObjectType == ObjectType.Hatch && doc != null)
                    {
                        // Items with no captured pattern name fall back to Solid.
                        string patternName = rawItem.TemplateHatchPatternName ?? "Solid";
                        ((Hatch)geo).PatternIndex = Graphics.RhinoHatchPatternHelper
                            .FindOrCreate(doc, patternName, tmpl);
                    }

                    geo.Transform(xform);

                    // Fallback: verbatim attributes from the library item.
                    ObjectAttributes fallbackAttrs = ResolveVerbatimAttributes(rawItem, doc, tmpl);

                    yield return new RenderItem(
                        geo,
                        fallbackAttrs,
                        graphicRoleOverride: null);
                }
            }
        }
    }

    // ---- slot renderers ------------------------------------------------

    private IEnumerable<RenderItem> RenderThumbnail(
        ThumbnailSlot slot,
        Interval2d cardOrigin,
        RhinoTableLayout layout)
    {
        // A slot without an image renders nothing, not even a frame.
        if (slot.Image == null)
            yield break;

        // Translate slot bounds from card-local to table space so ImageCellHandler
        // can anchor the image correctly within the table.
        Interval2d tableBounds = ToTableSpace(slot.Bounds, cardOrigin);

        // Bounds and ContentBounds are the same box with zero padding, so the image is fitted into
        // the slot box exactly as authored.
        ImageCell imageCell = new()
        {
            ImageRef           = slot.Image,
            Fit                = ImageCell.ImageFit.Contain,
            EmbedBitmaps       = true,
            ContentBounds      = tableBounds,
            Bounds             = tableBounds,
            Padding            = CellPadding.Zero,
            CornerRadius       = slot.CornerRadius,
            NotchedCorners     = slot.NotchedCorners
        };

        // When authored dimensions are available, pass them through so the
        // Contain-fit math uses the authored aspect ratio.
        if (slot.Width > 0.0 && slot.Height > 0.0)
            imageCell.Size = new Size2d { Width = slot.Width, Height = slot.Height };

        foreach (RenderItem item in _imageHandler.Render(imageCell, layout))
            yield return item;
    }

    private IEnumerable<RenderItem> RenderText(
        TextSlot slot,
        Interval2d cardOrigin,
        RhinoTableLayout layout)
    {
        // Null or empty text renders nothing. Whitespace-only text is still passed on.
        if (string.IsNullOrEmpty(slot.Text))
            yield break;

        // Apply table-level uppercase preference before rendering.
        string displayText = layout.Spec?.ForceUpperCase == true
            ? slot.Text.ToUpperInvariant()
            : slot.Text;

        // Both bounds are the slot box with zero padding, so the authored wrap width, height and
        // alignment apply to the slot itself.
        TextCell textCell = new()
        {
            Text = displayText,
            TextRole           = slot.FontRole,
            AllowWrap          = slot.AllowWrap,
            ContentBounds      = ToTableSpace(slot.Bounds, cardOrigin),
            Bounds             = ToTableSpace(slot.Bounds, cardOrigin),
            Padding            = CellPadding.Zero,
            // Forward authored geometry overrides.
            AuthoredTextHeight  = slot.TextHeight,
            WrapWidth           = slot.WrapWidth,
            MaxLines            = slot.MaxLines,
            HorizontalAlignment = slot.HorizontalAlignment,
            VerticalAlignment   = slot.VerticalAlignment
        };

        foreach (RenderItem item in _textHandler.Render(textCell, layout))
        {
            // Re-emit with the slot's own GraphicRole so the card author
            // controls layer/colour independently from the TextCell handler's defaults.
            if (slot.GraphicRole.HasValue)
            {
                // The geometry is reused as is. Only the attributes and the role override come
                // from the slot.
                yield return new RenderItem(
                    item.Geometry,
                    layout.RuntimeContext.AttributesResolver.Create(slot.GraphicRole.Value),
                    slot.GraphicRole);
            }
            else
            {
                yield return item;
            }
        }
    }

    private IEnumerable<RenderItem> RenderSubTable(
        SubTableSlot slot,
        Interval2d cardOrigin,
        RhinoTableLayout layout)
    {
        // A missing spec or rows, or an empty row array, renders nothing.
        if (slot.Spec == null || slot.Rows == null || slot.Rows.Length == 0)
            yield break;

        // Clone the spec anchored at the slot's position in table space.
        Interval2d tableBounds = ToTableSpace(slot.Bounds, cardOrigin);

        double mmOriginX = tableBounds.X.T0;
        double mmOriginY = tableBounds.Y.T0;

        // The sub-table is anchored at the world point of the slot's top-left corner in table
        // space.
        Point3d renderOrigin = layout.ToWorld(mmOriginX, mmOriginY);

        // Only the properties listed in CloneSpec carry over. Anything else keeps the
        // RhinoTableSpec defaults.
        RhinoTableSpec subSpec = CloneSpec(slot.Spec, renderOrigin, layout.Plane);
        IEnumerable<TableRow> subRows = slot.Rows;

        // Honour the table-wide uppercase preference so cells embedded inside a
        // card sub-table match the parent table's casing; rows are sanitised in
        // step with the spec.
        subSpec.ForceUpperCase |= layout.Spec?.ForceUpperCase == true;
        if (subSpec.ForceUpperCase)
        {
            // WithUpperCaseStrings returns a new spec, so the result must be reassigned. Rows are
            // sanitised only when upper case is on.
            subSpec = subSpec.WithUpperCaseStrings();
            subRows = TableHelpers.SanitizeRowsForImages(
                subRows,
                layout.RuntimeContext.ImageAssetResolver,
                subSpec.ForceUpperCase);
        }

        // Delegate to the existing table renderer — it handles all row / cell layout.
        RhinoTableRenderResult subResult = RhinoTableRenderer.Render(subSpec, subRows, layout.RuntimeContext);

        // Geometry and Attributes are read as parallel lists by index. A null geometry entry is
        // skipped together with its attributes.
        for (int i = 0; i < subResult.Geometry.Count; i++)
        {
            GeometryBase? geo   = subResult.Geometry[i];
            ObjectAttributes attrs = subResult.Attributes[i];

            if (geo != null)
                yield return new RenderItem(geo, attrs);
        }
    }

    // ---- helpers -------------------------------------------------------

    /// <summary>
    /// Translates a slot's card-local bounds to table-space by adding the card's
    /// own origin so all slot math can use absolute table coordinates.
    /// </summary>
    private static Interval2d ToTableSpace(Interval2d slotBounds, Interval2d cardOrigin)
    {
        // A card at (10, 5) with a slot spanning X 2..12 maps the slot to X 12..22.
        double offsetX = cardOrigin.X.T0;
        double offsetY = cardOrigin.Y.T0;

        return new Interval2d(
            new Interval(offsetX + slotBounds.X.T0, offsetX + slotBounds.X.T1),
            new Interval(offsetY + slotBounds.Y.T0, offsetY + slotBounds.Y.T1));
    }

    /// <summary>
    /// Builds the rigid-body transform that maps template geometry from its local
    /// WorldXY coordinate space to the final world position of the cell.
    ///
    /// The table Y-axis points down, so the card coordinate-frame plane uses
    /// <c>-layout.Plane.YAxis</c>.
    /// </summary>
    private static Transform BuildCardToWorldTransform(Interval2d cardOrigin, RhinoTableLayout layout)
    {
        // Scale is applied first, then the plane mapping. With s = 2, template point (3, 4) lands
        // 6 along the plane's X axis and 8 down the table from the card corner, so template +Y
        // points down the table.
        Point3d origin = layout.ToWorld(cardOrigin.X.T0, cardOrigin.Y.T0);
        Plane cardCoordPlane = new Plane(origin, layout.Plane.XAxis, -layout.Plane.YAxis);

        // A non-positive scale falls back to 1, so template geometry is never collapsed or
        // mirrored by the scale.
        double s = layout.EffectiveScale > 0.0 ? layout.EffectiveScale : 1.0;

        // Map from the template's WorldXY frame into the cell's Y-down card frame,
        // then uniformly scale by the layout's effective scale.
        return Transform.PlaneToPlane(Plane.WorldXY, cardCoordPlane)
             * Transform.Scale(Point3d.Origin, s);
    }

    /// <summary>
    /// Creates a copy of <paramref name="source"/> spec anchored at <paramref name="origin"/>
    /// with the same plane orientation as the parent.
    /// </summary>
    private static RhinoTableSpec CloneSpec(RhinoTableSpec source, Point3d origin, Plane parentPlane)
    {
        // The clone keeps the parent's upright X and Y axes. Only the origin moves to the slot.
        Plane clonePlane = new Plane(origin, parentPlane.XAxis, parentPlane.YAxis);

        return new RhinoTableSpec
        {
            Units                 = source.Units,
            BaseFontSizePaperUnits = source.BaseFontSizePaperUnits,
            TableColumns          = source.TableColumns,
            IncludeHeaderRow      = source.IncludeHeaderRow,
            MinTableWidth         = source.MinTableWidth,
            DrawBorder            = source.DrawBorder,
            UnderlineStyle        = source.UnderlineStyle,
            CellPadding           = source.CellPadding,
            Target                = source.Target,
            ModelScale            = source.ModelScale,
            RenderPlane           = SerializablePlane.FromPlane(clonePlane),
            IncludeTitle          = source.IncludeTitle,
            TableName             = source.TableName,
            IncludeDescription    = source.IncludeDescription,
            TableDescription      = source.TableDescription,
            ChromeGapAfterTitle   = source.ChromeGapAfterTitle,
            ChromeGapBeforeTable  = source.ChromeGapBeforeTable,
            ChromePadding         = source.ChromePadding,
            ForceUpperCase        = source.ForceUpperCase
        };
    }

    /// <summary>
    /// Builds <see cref="ObjectAttributes"/> for a verbatim static geometry item,
    /// resolving the layer by path and the linetype by name against the target document.
    /// </summary>
    private static ObjectAttributes ResolveVerbatimAttributes(
        StaticGeometryItem item,
        RhinoDoc? doc,
        File3dm? tmpl)
    {
        // Duplicating leaves the library item's attributes unchanged for later renders.
        ObjectAttributes attrs = item.Attributes.Duplicate();

        // Without a document, the captured attributes are returned as they are, including their
        // indices.
        if (doc is null)
            return attrs;

        // Layer — resolve by path (create if absent).
        if (!string.IsNullOrEmpty(item.TemplateLayerPath))
        {
            // FindOrCreateLayer copies template properties only when it has to create the deepest
            // layer.
            int layerIndex = Graphics.RhinoLayerHelper.FindOrCreateLayer(
                doc.Layers,
                item.TemplateLayerPath,
                tmpl);

            // A negative index leaves the captured layer index in place.
            if (layerIndex >= 0)
                attrs.LayerIndex = layerIndex;
        }

        // Linetype — only relevant when the source attributes used an object linetype.
        if (!string.IsNullOrEmpty(item.TemplateLinetypeName)
            && attrs.LinetypeSource == ObjectLinetypeSource.LinetypeFromObject)
        {
            // Only object-sourced linetypes are remapped. With any other linetype source, the name
            // is ignored.
            attrs.LinetypeIndex = Graphics.RhinoLinetypeHelper.FindOrCreate(
                doc,
                item.TemplateLinetypeName,
                tmpl);
        }

        return attrs;
    }
}
