/*
 * Turns Rhino block definitions into card templates and fills them with data. Each Parse overload
 * finds a block in the active document or in a File3dm and sorts its member objects into
 * placeholder slots and static geometry. Placeholders are objects that carry a telsazo:ph:type
 * user string; the rest is kept as static geometry. All overloads hand their lists and the block's
 * bounding box to BuildDefinition, which moves everything into card-local coordinates where Y
 * grows downward from the card's top-left corner. Bind then copies a parsed template and attaches
 * caller-supplied values to slots by Id; CreateDefault builds a two-slot card in code.
 */
using TELSAZO.Common.RhinoTables.Graphics;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace TELSAZO.Common.RhinoTables.Cards;

/// <summary>
///  Parse and bind operation for card templates.
/// </summary>
public static class CardTemplate
{
    // ------------------------------------------------------------------
    // Public parsing entry points
    // ------------------------------------------------------------------

    /// <summary>
    /// Parse an already-resolved InstanceDefinition (from the active document).
    /// Slot bounding boxes are normalised so the card origin is (0,0).
    /// </summary>
    public static CardDefinition Parse(
        InstanceDefinition idef,
        RhinoDoc doc,
        UnitSystem units)
    {
        // Both arguments are required. Whatever units value is passed, it is not read anywhere in
        // this overload.
        if (idef == null) throw new ArgumentNullException(nameof(idef));
        if (doc == null) throw new ArgumentNullException(nameof(doc));

        // Walks the block's member objects. BoundingBoxOfIdef walks them again later to size the
        // card.
        RhinoObject[] objects = idef.GetObjects();
        // One tuple per placeholder: the type and id strings, the user-text reader, world-space
        // bounds, and the resolved text intent. Max lines and both alignments sit in a nested
        // tuple.
        List<(string type, string id, ArchUserDict ud, BoundingBox bounds, double textHeight, bool allowWrap, double wrapWidth, (int maxLines, CellHorizontalAlignment hAlign, CellVerticalAlignment vAlign))> slots = new();
        // Static geometry is stored with names rather than table indices for its layer, linetype
        // and hatch pattern. Names can be looked up again in another document, whereas indices are
        // only meaningful in this one.
        var rawStaticGeometry =
            new List<(GeometryBase geo, ObjectAttributes attrs, string layerFullPath, string linetypeName, string hatchPatternName)>();

        foreach (RhinoObject obj in objects)
        {
            // Nested block instances are neither slots nor static geometry here. They still count
            // toward the card bounds in BoundingBoxOfIdef.
            if (obj == null || obj is InstanceObject) continue;
            ArchUserDict ud = new ArchUserDict(obj.Attributes);
            // ContainsKey treats an empty value as absent, so a placeholder needs a non-empty
            // telsazo:ph:type. Placeholders become slots even if they are hidden, invisible or on
            // a hidden or locked layer.
            if (ud.ContainsKey("telsazo:ph:type"))
            {
                // Bounds stay in world coordinates here. BuildDefinition shifts and flips them
                // against the card box.
                BoundingBox geoBounds = obj.Geometry?.GetBoundingBox(accurate: true) ?? BoundingBox.Empty;
                double extractedTextHeight = ExtractTextHeight(obj.Geometry, ud);
                bool extractedAllowWrap = ExtractAllowWrap(obj.Geometry, ud);
                // A missing or unparseable wrap width or max-lines value gives 0.
                double wrapWidth = ud.GetDouble("telsazo:ph:wrap-width", 0d);
                int maxLines = ud.GetInt("telsazo:ph:max-lines", 0);
                CellHorizontalAlignment halign = ExtractHorizontalAlignment(obj.Geometry, ud);
                CellVerticalAlignment valign = ExtractVerticalAlignment(obj.Geometry, ud);
                slots.Add((
                    ud.GetString("telsazo:ph:type", string.Empty),
                    ud.GetString("telsazo:ph:id", string.Empty),
                    ud, geoBounds, extractedTextHeight, extractedAllowWrap, wrapWidth,
                    (maxLines, halign, valign)));
            }
            else if (obj.Geometry != null &&
                     !new ArchUserDict(obj.Attributes).GetString("telsazo:ph:visibility", string.Empty)
                         .Equals("hidden", StringComparison.OrdinalIgnoreCase) &&
                     obj.Attributes.Visible)
            {
                // The object has already passed the user-text visibility check and its own Visible
                // flag. It is now dropped if its layer is hidden or locked. An index with no layer
                // gives null; that object is kept, with a null layer path.
                Layer objLayer = doc.Layers.FindIndex(obj.Attributes.LayerIndex);
                if (objLayer != null && (!objLayer.IsVisible || objLayer.IsLocked))
                {
                    continue;
                }

                string layerFullPath = objLayer?.FullPath;

                string linetypeName = null;
                // A linetype name is recorded only when the object sets its own linetype.
                // Linetypes taken from the layer or parent are left null.
                if (obj.Attributes.LinetypeSource == ObjectLinetypeSource.LinetypeFromObject)
                {
                    linetypeName = doc.Linetypes.FindIndex(obj.Attributes.LinetypeIndex)?.Name;
                }

                string hatchPatternName = null;
                // Hatches carry their pattern as an index into the document's table, so the
                // pattern name is resolved here while that table is at hand.
                if (obj.Geometry is Hatch hatch)
                {
                    hatchPatternName = doc.HatchPatterns.FindIndex(hatch.PatternIndex)?.Name;
                }

                // Geometry and attributes are duplicated, so the later transforms in
                // BuildDefinition act on copies and not on the document's block members.
                rawStaticGeometry.Add((obj.Geometry.Duplicate(), obj.Attributes.Duplicate(), layerFullPath, linetypeName, hatchPatternName));
            }
        }

        // The card size comes from every member with geometry, including placeholders and objects
        // skipped above. A hidden frame object can therefore still set the card extent.
        BoundingBox cardBox = BoundingBoxOfIdef(idef, doc);

        string templateName = idef.Name;
        Guid templateId = idef.Id;
        // The block's own name is passed on. BuildDefinition strips any __CARD__ prefix from it.
        return BuildDefinition(templateName, templateId, cardBox, slots, rawStaticGeometry);
    }

    /// <summary>
    /// Parse from an opened File3dm. Use when working with template files on disk
    /// that are not yet loaded into the active document.
    /// </summary>
    public static CardDefinition Parse(
        File3dm file,
        string blockName,
        UnitSystem units)
    {
        // Only file and blockName are checked. As in the other overloads, units is not used.
        if (file == null) throw new ArgumentNullException(nameof(file));
        if (blockName == null) throw new ArgumentNullException(nameof(blockName));

        // The exact name is tried first; the same name with the __CARD__ prefix is the fallback.
        // If both exist, the unprefixed block wins.
        InstanceDefinitionGeometry idefGeo =
            file.AllInstanceDefinitions.FindName(blockName)
            ?? file.AllInstanceDefinitions.FindName("__CARD__" + blockName);

        if (idefGeo == null)
            throw new ArgumentException(
                $"No instance definition named '{blockName}' found in the File3dm.",
                nameof(blockName));

        // File3dm keeps block members among its ordinary objects, so membership is tested by Id
        // against this set.
        HashSet<Guid> idefObjectIds = new HashSet<Guid>(idefGeo.GetObjectIds());

        List<(string type, string id, ArchUserDict ud, BoundingBox bounds, double textHeight, bool allowWrap, double wrapWidth, (int maxLines, CellHorizontalAlignment hAlign, CellVerticalAlignment vAlign))> slots = new();
        var rawStaticGeometry = new List<(GeometryBase geo, ObjectAttributes attrs, string layerFullPath, string linetypeName, string hatchPatternName)>();
        // The card box starts empty. It only grows from placeholders and from static objects that
        // pass the visibility filters below.
        BoundingBox cardBox = BoundingBox.Empty;

        foreach (File3dmObject fobj in file.Objects)
        {
            // The whole object table is scanned once, and only members of this block go on.
            if (!idefObjectIds.Contains(fobj.Id))
                continue; // skip non-template geometry

            ArchUserDict ud = new ArchUserDict(fobj);
            string slotType = ud.GetString("telsazo:ph:type", string.Empty);
            string slotId = ud.GetString("telsazo:ph:id", string.Empty);

            // The slot test here is a non-empty type string, which is the same as ContainsKey in
            // the document overload.
            if (!string.IsNullOrEmpty(slotType))
            {
                // Placeholder bounds count toward the card size in this overload. Placeholders
                // without geometry add an empty box.
                cardBox.Union(fobj.Geometry?.GetBoundingBox(true) ?? BoundingBox.Empty);
                double extractedTextHeight = ExtractTextHeight(fobj.Geometry, ud);
                bool extractedAllowWrap = ExtractAllowWrap(fobj.Geometry, ud);
                double wrapWidth = ud.GetDouble("telsazo:ph:wrap-width", 0d);
                int maxLines = ud.GetInt("telsazo:ph:max-lines", 0);
                CellHorizontalAlignment halign = ExtractHorizontalAlignment(fobj.Geometry, ud);
                CellVerticalAlignment valign = ExtractVerticalAlignment(fobj.Geometry, ud);
                slots.Add((
                    slotType, slotId, ud,
                    fobj.Geometry?.GetBoundingBox(true) ?? BoundingBox.Empty,
                    extractedTextHeight, extractedAllowWrap, wrapWidth,
                    (maxLines, halign, valign)));
            }
            else if (fobj.Geometry != null &&
                     !new ArchUserDict(fobj).GetString("telsazo:ph:visibility", string.Empty)
                         .Equals("hidden", StringComparison.OrdinalIgnoreCase) &&
                     fobj.Attributes.Visible)
            {
                // Hidden-layer and locked-layer objects are skipped before they can widen the card
                // box. A layer index with no match keeps the object.
                Layer fileLayer = file.AllLayers.FindIndex(fobj.Attributes.LayerIndex);
                if (fileLayer != null && !fileLayer.IsVisible) continue;
                if (fileLayer != null && fileLayer.IsLocked) continue;
                // Reaching this line means the object will be kept, so only kept static geometry
                // widens the card.
                cardBox.Union(fobj.Geometry.GetBoundingBox(true));
                string layerFullPath = fileLayer?.FullPath;
                string linetypeName = null;
                if (fobj.Attributes.LinetypeSource == ObjectLinetypeSource.LinetypeFromObject)
                {
                    linetypeName = file.AllLinetypes.FindIndex(fobj.Attributes.LinetypeIndex)?.Name;
                }
                string hatchPatternName = null;
                if (fobj.Geometry is Hatch fileHatch)
                {
                    // The pattern index is first turned into a name from the file's hatch table.
                    // That name then goes to RhinoHatchPatternHelper.TryFindArchiveHatchPattern,
                    // and the Name of whatever it returns is stored; a null result leaves no
                    // pattern name.
                    hatchPatternName = RhinoHatchPatternHelper.TryFindArchiveHatchPattern(
                        file, GetHatchPatternNameFromFile(file, fileHatch.PatternIndex))?.Name;
                }
                ObjectAttributes attrsCopy = fobj.Attributes.Duplicate();
                rawStaticGeometry.Add((
                    fobj.Geometry.Duplicate(),
                    attrsCopy,
                    layerFullPath,
                    linetypeName,
                    hatchPatternName));
            }
        }

        // The template name comes from the caller's blockName, not the definition found. A name
        // matched through the __CARD__ fallback therefore has no prefix to strip.
        return BuildDefinition(blockName, idefGeo.Id, cardBox, slots, rawStaticGeometry);
    }

    /// <summary>
    /// Convenience overload: open a .3dm file from disk and parse the named template block.
    /// </summary>
    public static CardDefinition ParseFromFile(string path, string blockName, UnitSystem units)
    {
        // A blank path is rejected before any file access.
        if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));
        using File3dm file = File3dm.Read(path);
        // A null result from File3dm.Read is turned into an IOException naming the path.
        if (file == null)
            throw new System.IO.IOException($"Could not read File3dm from '{path}'.");
        // The using declaration disposes the file after Parse returns. Parse has already
        // duplicated the static geometry and attributes it keeps.
        return Parse(file, blockName, units);
    }

    /// <summary>
    /// Parse an instance definition from a File3dm by its immutable <see cref="Guid"/>.
    /// </summary>
    /// <remarks>
    /// Use this overload when you hold the GUID of the template. Resolution by GUID is
    /// unambiguous even when multiple IDEFs share the same name in the archive.
    ///
    /// For the active document use the <see cref="Parse(RhinoDoc,Guid,UnitSystem)"/>
    /// overload with <see cref="RhinoDoc.InstanceDefinitions"/>.
    /// </remarks>
    public static CardDefinition Parse(File3dm file, Guid instanceDefinitionId, UnitSystem units)
    {
        if (file == null) throw new ArgumentNullException(nameof(file));
        // Guid.Empty is refused up front, so the search below never matches a blank Id.
        if (instanceDefinitionId == Guid.Empty)
            throw new ArgumentException("instanceDefinitionId must not be Guid.Empty.", nameof(instanceDefinitionId));

        // Find the IDEF by GUID in the archive
        InstanceDefinitionGeometry idef = null;
        // This is a linear search by Id, so blocks that share a name are still told apart. The
        // first definition with a matching Id is used.
        foreach (InstanceDefinitionGeometry def in file.AllInstanceDefinitions)
        {
            if (def != null && def.Id == instanceDefinitionId)
            { idef = def; break; }
        }

        if (idef == null)
            throw new ArgumentException(
                $"No instance definition with Id '{instanceDefinitionId}' found in the File3dm.",
                nameof(instanceDefinitionId));

        // As in the name overload, block members are found among the file's objects by Id.
        HashSet<Guid> objectIds = new HashSet<Guid>(idef.GetObjectIds());

        var slots = new List<
            (string type, string id, ArchUserDict ud,
             BoundingBox bounds, double textHeight, bool allowWrap, double wrapWidth,
             (int maxLines, CellHorizontalAlignment hAlign, CellVerticalAlignment vAlign))>();
        var rawStaticGeometry = new List<(GeometryBase geo, ObjectAttributes attrs,
            string layerFullPath, string linetypeName, string hatchPatternName)>();
        BoundingBox cardBox = BoundingBox.Empty;

        foreach (File3dmObject fobj in file.Objects)
        {
            if (!objectIds.Contains(fobj.Id)) continue;
            // Nested instance references are dropped before they can affect the bounds or become
            // slots.
            if (fobj.Geometry is InstanceReferenceGeometry) continue;

            // Unlike the name-based overload, every member widens the card box here, including
            // hidden, invisible or locked-layer objects that are skipped below.
            cardBox.Union(fobj.Geometry?.GetBoundingBox(true) ?? BoundingBox.Empty);

            ArchUserDict ud = new ArchUserDict(fobj);
            // Slot detection uses ContainsKey, which needs a non-empty type string.
            if (ud.ContainsKey("telsazo:ph:type"))
            {
                double extractedTextHeight = ExtractTextHeight(fobj.Geometry, ud);
                bool extractedAllowWrap = ExtractAllowWrap(fobj.Geometry, ud);
                double wrapWidth = ud.GetDouble("telsazo:ph:wrap-width", 0d);
                int maxLines = ud.GetInt("telsazo:ph:max-lines", 0);
                CellHorizontalAlignment halign = ExtractHorizontalAlignment(fobj.Geometry, ud);
                CellVerticalAlignment valign = ExtractVerticalAlignment(fobj.Geometry, ud);
                slots.Add((
                    ud.GetString("telsazo:ph:type", string.Empty),
                    ud.GetString("telsazo:ph:id", string.Empty),
                    ud,
                    fobj.Geometry?.GetBoundingBox(true) ?? BoundingBox.Empty,
                    extractedTextHeight, extractedAllowWrap, wrapWidth,
                    (maxLines, halign, valign)));
            }
            else if (fobj.Geometry != null &&
                     !new ArchUserDict(fobj).GetString("telsazo:ph:visibility", string.Empty)
                         .Equals("hidden", StringComparison.OrdinalIgnoreCase) &&
                     fobj.Attributes.Visible)
            {
                // Hidden and locked layers drop the object from static geometry, although it has
                // already counted toward the card box.
                Layer fileLayer = file.AllLayers.FindIndex(fobj.Attributes.LayerIndex);
                if (fileLayer != null && (!fileLayer.IsVisible || fileLayer.IsLocked))
                    continue;

                string layerFullPath = fileLayer?.FullPath;
                string linetypeName = null;
                if (fobj.Attributes.LinetypeSource == ObjectLinetypeSource.LinetypeFromObject)
                    linetypeName = file.AllLinetypes.FindIndex(fobj.Attributes.LinetypeIndex)?.Name;
                string hatchPatternName = null;
                // Here the stored hatch name is the plain name from the file's pattern table, with
                // no further lookup.
                if (fobj.Geometry is Hatch fileHatch)
                    hatchPatternName = GetHatchPatternNameFromFile(file, fileHatch.PatternIndex);

                ObjectAttributes attrsCopy = fobj.Attributes.Duplicate();
                rawStaticGeometry.Add((
                    fobj.Geometry.Duplicate(),
                    attrsCopy,
                    layerFullPath,
                    linetypeName,
                    hatchPatternName));
            }
        }

        // The definition's own name and Id are used. BuildDefinition strips a __CARD__ prefix if
        // there is one.
        return BuildDefinition(idef.Name, idef.Id, cardBox, slots, rawStaticGeometry);
    }

    /// <summary>Convenience overload: open a .3dm file from disk and parse by GUID.</summary>
    public static CardDefinition ParseFromFile(string path, Guid instanceDefinitionId, UnitSystem units)
    {
        if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));
        using File3dm file = File3dm.Read(path);
        if (file == null)
            throw new System.IO.IOException($"Could not read File3dm from '{path}'.");
        // The File3dm is disposed when this method returns; the parsed definition holds duplicated
        // geometry.
        return Parse(file, instanceDefinitionId, units);
    }

    /// <summary>
    /// Parse an instance definition from the active document by its immutable <see cref="Guid"/>.
    /// Delegates to the <see cref="Parse(InstanceDefinition,RhinoDoc,UnitSystem)"/> overload after
    /// resolving the IDEF. Prefer this overload for live-document card builds when the template
    /// was recorded by GUID and names may repeat.
    /// </summary>
    public static CardDefinition Parse(RhinoDoc doc, Guid instanceDefinitionId, UnitSystem units)
    {
        if (doc == null) throw new ArgumentNullException(nameof(doc));
        if (instanceDefinitionId == Guid.Empty)
            throw new ArgumentException("instanceDefinitionId must not be Guid.Empty.", nameof(instanceDefinitionId));

        // The second argument makes the lookup skip deleted instance definitions.
        InstanceDefinition idef = doc.InstanceDefinitions.Find(instanceDefinitionId, true);
        if (idef == null)
            throw new ArgumentException(
                $"No instance definition with Id '{instanceDefinitionId}' found in the document.",
                nameof(instanceDefinitionId));

        // After lookup, all parsing goes through the InstanceDefinition overload, so both document
        // paths behave the same.
        return Parse(idef, doc, units);
    }

    // ------------------------------------------------------------------
    // Bind
    // ------------------------------------------------------------------

    /// <summary>
    /// Produce a concrete instance by binding runtime data to the slots of a template.
    /// </summary>
    /// <remarks>
    /// Bind is a planning operation only. It resolves template slot Ids against caller-supplied
    /// runtime values; it does not query or dereference external data by itself. The result is a
    /// new <see cref="CardDefinition"/> whose matching slots carry runtime content while unmatched
    /// template slots keep their parsed defaults.
    /// </remarks>
    /// <param name="template">Template definition previously produced by one of the <c>Parse</c> overloads or <see cref="CreateDefault"/>.</param>
    /// <param name="data">Caller-supplied slot bindings keyed by <see cref="CardSlot.Id"/>. Supported value types are <see cref="string"/>, <see cref="ImageRef"/>, and <see cref="SubTableBinding"/>.</param>
    /// <returns>A new <see cref="CardDefinition"/> instance with runtime bindings applied.</returns>
    public static CardDefinition Bind(
        CardDefinition template,
        IReadOnlyDictionary<string, object> data)
    {
        // Both arguments are required; an empty dictionary is allowed and gives no runtime
        // content.
        if (template == null) throw new ArgumentNullException(nameof(template));
        if (data == null) throw new ArgumentNullException(nameof(data));

        // Size, name, Id and static geometry come from the template unchanged. Only the slots are
        // rebuilt.
        CardDefinition result = new CardDefinition
        {
            Size = template.Size,
            TemplateName = template.TemplateName,
            TemplateId = template.TemplateId,
            StaticGeometry = template.StaticGeometry
        };

        // The new slot list keeps the template's slot order.
        foreach (CardSlot tmplSlot in template.Slots)
        {
            // A missing Id leaves rawValue null, so that slot gets no content. This is not an
            // error.
            data.TryGetValue(tmplSlot.Id, out object rawValue);

            // Each slot becomes a new object of the same kind, with layout fields copied. The
            // template's slots are not changed. Slot kinds not listed here do not appear in the
            // result.
            switch (tmplSlot)
            {
                // A value that is not an ImageRef (for example a string) becomes a null Image
                // through the as cast.
                case ThumbnailSlot ts:
                    result.Slots.Add(new ThumbnailSlot
                    {
                        Id = ts.Id,
                        Bounds = ts.Bounds,
                        Width = ts.Width,
                        Height = ts.Height,
                        CornerRadius = ts.CornerRadius,
                        NotchedCorners = ts.NotchedCorners,
                        Image = rawValue as ImageRef
                    });
                    break;

                // Only a string value fills Text; any other type leaves it null.
                case TextSlot xs:
                    result.Slots.Add(new TextSlot
                    {
                        Id = xs.Id,
                        Bounds = xs.Bounds,
                        FontRole = xs.FontRole,
                        TextHeight = xs.TextHeight,
                        AllowWrap = xs.AllowWrap,
                        WrapWidth = xs.WrapWidth,
                        MaxLines = xs.MaxLines,
                        GraphicRole = xs.GraphicRole,
                        HorizontalAlignment = xs.HorizontalAlignment,
                        VerticalAlignment = xs.VerticalAlignment,
                        Text = rawValue as string
                    });
                    break;

                case SubTableSlot ss:
                    // Rows and Spec both come from one SubTableBinding. A missing or mistyped
                    // value leaves both null, while TableRef keeps the template's reference.
                    SubTableBinding binding = rawValue as SubTableBinding;
                    result.Slots.Add(new SubTableSlot
                    {
                        Id = ss.Id,
                        Bounds = ss.Bounds,
                        TableRef = ss.TableRef,
                        Rows = binding?.Rows,
                        Spec = binding?.Spec
                    });
                    break;
            }
        }

        // The result holds only slots of the three handled kinds, in template order.
        return result;
    }

    // ------------------------------------------------------------------
    // CreateDefault
    // ------------------------------------------------------------------

    /// <summary>
    /// Build a minimal built-in card definition without a backing Rhino block or template file.
    /// </summary>
    /// <remarks>
    /// The default card contains one thumbnail slot on top and one title-text slot on the bottom.
    /// Geometry bounds are expressed in normalized card coordinates where the card origin is <c>(0, 0)</c>.
    /// This overload is useful when callers need a predictable plugin-owned fallback card or a test fixture.
    /// </remarks>
    /// <param name="options">Optional default-card geometry and typography settings. When omitted, sensible defaults are used.</param>
    /// <returns>A template definition containing default <c>image</c> and <c>title</c> slots.</returns>
    public static CardDefinition CreateDefault(DefaultCardOptions options = null)
    {
        // A null options argument falls back to a fresh DefaultCardOptions with its own default
        // values.
        DefaultCardOptions opts = options ?? new DefaultCardOptions();
        double cardWidth = opts.CardWidth;
        double imageHeight = opts.ImageHeight;
        double titleHeight = opts.TitleHeight;
        double pad = opts.Padding;

        // There are three paddings: above the image, between image and title, and below the title.
        // With width 60, image 40, title 10 and pad 5, height is 40 + 10 + 15 = 65. The image
        // spans Y 5 to 45 and the title spans 50 to 60, in the downward-Y card frame.
        double cardHeight = imageHeight + titleHeight + pad * 3d;

        // Image slot: top area
        Interval2d imageBounds = new Interval2d(
            new Interval(pad, cardWidth - pad),
            new Interval(pad, pad + imageHeight));

        // Title slot: below image
        Interval2d titleBounds = new Interval2d(
            new Interval(pad, cardWidth - pad),
            new Interval(pad + imageHeight + pad, pad + imageHeight + pad + titleHeight));

        // Width is the card width minus padding on both sides: 60 − 10 = 50 in the example above.
        ThumbnailSlot imageSlot = new ThumbnailSlot
        {
            Id = "image",
            Bounds = imageBounds,
            Width = cardWidth - pad * 2d,
            Height = imageHeight
        };

        // The title slot uses the card title text role. Its other text settings keep their type
        // defaults.
        TextSlot titleSlot = new TextSlot
        {
            Id = "title",
            Bounds = titleBounds,
            FontRole = RhinoTableRuntimeContext.TableTextRole.CardTextTitle
        };

        // No TemplateId or static geometry is set, so the card has only these two slots.
        return new CardDefinition
        {
            TemplateName = "Default",
            Size = new Size2d { Width = cardWidth, Height = cardHeight },
            Slots =
            {
                imageSlot,
                titleSlot
            }
        };
    }

    // ------------------------------------------------------------------
    // Shared build helper
    // ------------------------------------------------------------------

    private static CardDefinition BuildDefinition(
        string idefName,
        Guid templateId,
        BoundingBox cardBox,
        List<(string type, string id, ArchUserDict ud,
               BoundingBox bounds, double textHeight, bool allowWrap, double wrapWidth,
               (int maxLines, CellHorizontalAlignment hAlign, CellVerticalAlignment vAlign))> slots,
        List<(GeometryBase geo, ObjectAttributes attrs,
               string layerFullPath, string linetypeName, string hatchPatternName)> rawStaticGeometry = null)
    {
        // Width and height come straight from the union box. Slot and static coordinates below are
        // measured from its Min X and Max Y corner.
        double cardWidth = cardBox.Max.X - cardBox.Min.X;
        double cardHeight = cardBox.Max.Y - cardBox.Min.Y;

        // Strip the __CARD__ prefix for the logical template name
        string templateName = idefName.StartsWith("__CARD__")
            ? idefName.Substring("__CARD__".Length)
            : idefName;

        CardDefinition definition = new CardDefinition
        {
            TemplateName = templateName,
            TemplateId = templateId,
            Size = new Size2d { Width = cardWidth, Height = cardHeight }
        };

        // Each tuple is taken apart so that its fields read as plain locals in the switch below.
        foreach (var (type, id, ud, b, textHeight, allowWrap, wrapWidth,
                      (maxLines, hAlign, vAlign)) in slots)
        {
            // The mapping is X offset from the left edge and Y measured down from the top. For
            // example, with a card box of (10,20)–(110,80), height is 60; a slot at
            // (20,60)–(50,70) becomes (10,10)–(40,20). Min and max Y swap because of the flip.
            BoundingBox normBox = new BoundingBox(
                new Point3d(b.Min.X - cardBox.Min.X, cardHeight - (b.Max.Y - cardBox.Min.Y), 0),
                new Point3d(b.Max.X - cardBox.Min.X, cardHeight - (b.Min.Y - cardBox.Min.Y), 0));

            Interval2d bounds = new Interval2d(
                new Interval(normBox.Min.X, normBox.Max.X),
                new Interval(normBox.Min.Y, normBox.Max.Y));

            // The type match is exact and case-sensitive. Types other than image, text and
            // subtable produce no slot, although the object was still kept out of static geometry.
            switch (type)
            {
                case "image":
                {
                    // Width and height come only from user text and default to 0. They are not
                    // taken from the placeholder's bounds.
                    double slotW = ud.GetDouble("telsazo:ph:width", 0d);
                    double slotH = ud.GetDouble("telsazo:ph:height", 0d);
                    // Decoration hints "rounded" and "notched" map to the CornerRadius and
                    // NotchedCorners model fields.
                    double cornerRadius = 0d;
                    bool notchedCorners = false;
                    string decoration = ud.GetString("telsazo:ph:decoration", string.Empty);
                    // Any other decoration value leaves radius 0 and no notch. Notched still reads
                    // corner-radius, so both styles use the same size key.
                    if (decoration.Equals("rounded", StringComparison.OrdinalIgnoreCase)
                        || decoration.Equals("notched", StringComparison.OrdinalIgnoreCase))
                    {
                        cornerRadius = ud.GetDouble("telsazo:ph:corner-radius", 0d);
                        notchedCorners = decoration.Equals("notched", StringComparison.OrdinalIgnoreCase);
                    }
                    definition.Slots.Add(new ThumbnailSlot
                    {
                        Id = id,
                        Bounds = bounds,
                        Width = slotW,
                        Height = slotH,
                        CornerRadius = cornerRadius,
                        NotchedCorners = notchedCorners
                    });
                    break;
                }

                case "text":
                {
                    string fontRoleName = ud.GetString("telsazo:ph:font-role", "Data");
                    // This parse is case-sensitive and its result is ignored. An unknown role name
                    // leaves fontRole at the enum's default value rather than Data.
                    Enum.TryParse<RhinoTableRuntimeContext.TableTextRole>(fontRoleName, out RhinoTableRuntimeContext.TableTextRole fontRole);

                    // Parse graphic role for color/weight resolution at bake time.
                    RhinoTableGraphicRole? graphicRole = null;
                    // The graphic role is parsed case-insensitively. An empty or unknown value
                    // leaves it null, unlike the font role.
                    string slotRole = ud.GetString("telsazo:ph:role", string.Empty);
                    if (!string.IsNullOrEmpty(slotRole) &&
                        Enum.TryParse<RhinoTableGraphicRole>(slotRole, ignoreCase: true, out RhinoTableGraphicRole parsedRole))
                    {
                        graphicRole = parsedRole;
                    }

                    definition.Slots.Add(new TextSlot
                    {
                        Id = id,
                        Bounds = bounds,
                        FontRole = fontRole,
                        TextHeight = textHeight,
                        GraphicRole = graphicRole,
                        AllowWrap = allowWrap,
                        WrapWidth = wrapWidth,
                        MaxLines = maxLines,
                        HorizontalAlignment = hAlign,
                        VerticalAlignment = vAlign
                    });
                    break;
                }

                // A sub-table slot keeps only its table reference. Rows and Spec arrive later
                // through Bind.
                case "subtable":
                    definition.Slots.Add(new SubTableSlot
                    {
                        Id = id,
                        Bounds = bounds,
                        TableRef = ud.GetString("telsazo:ph:table-ref", string.Empty)
                    });
                    break;
            }
        }

        // Static geometry is added only when there is at least one item and the card box is valid.
        // Otherwise StaticGeometry keeps whatever the new definition starts with.
        if (rawStaticGeometry != null && rawStaticGeometry.Count > 0 && cardBox.IsValid)
        {
            // Only the left and top edges are needed: static items map (x, y) to (x − minX, maxY −
            // y), which matches the slot mapping above.
            double minX = cardBox.Min.X;
            double maxY = cardBox.Max.Y;

            foreach (var tuple in rawStaticGeometry)
            {
                GeometryBase rawGeo = tuple.geo;
                ObjectAttributes attrs = tuple.attrs;
                string layerFullPath = tuple.layerFullPath;
                string linetypeName = tuple.linetypeName;
                string hatchPatternName = tuple.hatchPatternName;

                string roleStr = attrs.GetUserString("telsazo:ph:role");
                // TableTitle is only a placeholder for the out parameter. It is used only when
                // hasRole is true, which needs a case-insensitive match on a non-empty role
                // string.
                RhinoTableGraphicRole roleEnum = RhinoTableGraphicRole.TableTitle;
                bool hasRole = !string.IsNullOrEmpty(roleStr) &&
                               Enum.TryParse<RhinoTableGraphicRole>(roleStr, ignoreCase: true, out roleEnum);

                GeometryBase normalized;
                Guid dimStyleOverride = Guid.Empty;

                // Text is moved by rewriting its plane rather than by transforming it, which keeps
                // its origin and text height under direct control.
                if (rawGeo is TextEntity rawTextEntity)
                {
                    TextEntity textCopy = rawTextEntity.Duplicate() as TextEntity;
                    if (textCopy == null) continue;

                    Plane srcPlane = textCopy.Plane;
                    // The origin gets the same mapping as the other geometry. For example, with
                    // minX 10 and maxY 80, an origin at (60,20) becomes (50,60), and Z is kept.
                    Point3d newOrigin = new Point3d(srcPlane.Origin.X - minX, maxY - srcPlane.Origin.Y, srcPlane.Origin.Z);
                    // Negating the plane's Y axis mirrors the text frame the same way the mirror
                    // transform flips the other geometry.
                    textCopy.Plane = new Plane(newOrigin, srcPlane.XAxis, -srcPlane.YAxis);

                    double texth = textCopy.TextHeight;
                    // A zero or negative height is replaced with 3.0, so the stored entity always
                    // has a positive height.
                    if (texth <= 0.0) texth = 3.0;
                    textCopy.TextHeight = texth;

                    // Only text items carry a dimension style Id. Every other item keeps
                    // Guid.Empty here.
                    dimStyleOverride = textCopy.DimensionStyleId;
                    normalized = textCopy;
                }
                else
                {
                    // Matrix products apply right to left, so the translation runs first and then
                    // the mirror through the XZ plane. For example, with minX 10 and maxY 80, the
                    // point (60,80) goes to (50,0) and goes on to (50,−0), which is (50,0).
                    Transform t = Transform.Mirror(new Plane(Point3d.Origin, Vector3d.YAxis))
                                  * Transform.Translation(new Vector3d(-minX, -maxY, 0d));

                    // The geometry is duplicated again, so the copy made during parsing stays in
                    // its original position.
                    normalized = rawGeo.Duplicate();
                    if (normalized == null) continue;
                    normalized.Transform(t);
                }

                // Items with a parsed role drop their recorded layer, linetype and hatch names.
                // Those names reach the item only when no role was found.
                if (hasRole)
                {
                    definition.StaticGeometry.Add(new StaticGeometryItem(
                        normalized, attrs, dimStyleOverride, roleEnum));
                }
                else
                {
                    definition.StaticGeometry.Add(new StaticGeometryItem(
                        normalized, attrs, dimStyleOverride, defaultRole: null,
                        layerFullPath: layerFullPath,
                        linetypeName: linetypeName,
                        hatchPatternName: hatchPatternName));
                }
            }
        }

        return definition;
    }

    // ------------------------------------------------------------------
    // userdict helpers
    // ------------------------------------------------------------------

    /// <summary>
    /// Lightweight wrapper around Rhino object user text so parsing code can read user text without caring whether the source came from <see cref="RhinoObject"/> attributes or <see cref="File3dmObject"/>.
    /// </summary>
    private sealed class ArchUserDict
    {
        /// <summary>
        /// Keeps a closure over its source, so every lookup reads that source's user text at call
        /// time.
        /// </summary>
        private readonly Func<string, string> _get;

        public ArchUserDict(ObjectAttributes attrs)
        {
            // The document overloads wrap RhinoObject attributes through this constructor.
            _get = key => attrs.GetUserString(key);
        }

        public ArchUserDict(File3dmObject obj)
        {
            // obj.Attributes is read on each call rather than being captured once.
            _get = key => obj.Attributes.GetUserString(key);
        }

        /// <summary>
        /// An empty string counts as missing, the same as no entry at all.
        /// </summary>
        public bool ContainsKey(string key) => !string.IsNullOrEmpty(_get(key));

        /// <summary>
        /// Null or empty values return defaultValue, so callers never get an empty string unless
        /// they pass one as the default.
        /// </summary>
        public string GetString(string key, string defaultValue)
        {
            string v = _get(key);
            return string.IsNullOrEmpty(v) ? defaultValue : v;
        }

        public double GetDouble(string key, double defaultValue)
        {
            // With NumberStyles.Any and invariant culture, "2.5" parses whatever the machine
            // locale is. A null or unparseable value falls back to defaultValue.
            string v = _get(key);
            return double.TryParse(v, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out double result)
                ? result
                : defaultValue;
        }

        public int GetInt(string key, int defaultValue)
        {
            // Integer style only, so a value such as "2.0" fails and returns defaultValue.
            string v = _get(key);
            return int.TryParse(v, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out int result)
                ? result
                : defaultValue;
        }

        public bool? GetBool(string key)
        {
            // bool.TryParse accepts "true" or "false" in any case. Anything else, including null,
            // gives null, which lets callers tell an unset flag apart from false.
            string v = _get(key);
            return bool.TryParse(v, out bool result) ? result : null;
        }
    }

    // ------------------------------------------------------------------
    // Text slot intent extraction
    // ------------------------------------------------------------------

    /// <summary>
    /// Convert any <c>telsazo:ph:h-align</c> hint on the placeholder into a
    /// <see cref="CellHorizontalAlignment"/>. When the hint is missing or unparseable, fall back
    /// to the placeholder's <see cref="TextEntity.Justification"/>.
    /// </summary>
    private static CellHorizontalAlignment ExtractHorizontalAlignment(GeometryBase geo, ArchUserDict ud)
    {
        // The hint is trimmed and lower-cased, so " Center " and "CENTRE" both give Center. Any
        // other value goes on to the justification fallback.
        string hint = ud.GetString("telsazo:ph:h-align", string.Empty).Trim().ToLowerInvariant();
        switch (hint)
        {
            case "left":   return CellHorizontalAlignment.Left;
            case "center":
            case "centre": return CellHorizontalAlignment.Center;
            case "right":  return CellHorizontalAlignment.Right;
        }

        // Only justifications whose name includes a horizontal position are mapped. Other values,
        // and non-text geometry, give Inherit.
        if (geo is TextEntity te)
        {
            switch (te.Justification)
            {
                case TextJustification.BottomLeft:
                case TextJustification.MiddleLeft:
                case TextJustification.TopLeft:
                    return CellHorizontalAlignment.Left;

                case TextJustification.BottomCenter:
                case TextJustification.MiddleCenter:
                case TextJustification.TopCenter:
                    return CellHorizontalAlignment.Center;

                case TextJustification.BottomRight:
                case TextJustification.MiddleRight:
                case TextJustification.TopRight:
                    return CellHorizontalAlignment.Right;
            }
        }

        return CellHorizontalAlignment.Inherit;
    }

    /// <summary>
    /// Vertical counterpart of ExtractHorizontalAlignment. A hint wins; otherwise the row part of a
    /// text justification is used; otherwise the result is Inherit.
    /// </summary>
    private static CellVerticalAlignment ExtractVerticalAlignment(GeometryBase geo, ArchUserDict ud)
    {
        // "middle", "center" and "centre" all mean Middle, after the same trim and lower-casing as
        // the horizontal hint.
        string hint = ud.GetString("telsazo:ph:v-align", string.Empty).Trim().ToLowerInvariant();
        switch (hint)
        {
            case "top":    return CellVerticalAlignment.Top;
            case "middle":
            case "center":
            case "centre": return CellVerticalAlignment.Middle;
            case "bottom": return CellVerticalAlignment.Bottom;
        }

        // Top, middle and bottom are read from the row part of the nine grid justifications; the
        // column part is ignored here.
        if (geo is TextEntity te)
        {
            switch (te.Justification)
            {
                case TextJustification.TopLeft:
                case TextJustification.TopCenter:
                case TextJustification.TopRight:
                    return CellVerticalAlignment.Top;

                case TextJustification.MiddleLeft:
                case TextJustification.MiddleCenter:
                case TextJustification.MiddleRight:
                    return CellVerticalAlignment.Middle;

                case TextJustification.BottomLeft:
                case TextJustification.BottomCenter:
                case TextJustification.BottomRight:
                    return CellVerticalAlignment.Bottom;
            }
        }

        // Inherit is returned for non-text geometry and for justifications outside the nine grid
        // values.
        return CellVerticalAlignment.Inherit;
    }

    /// <summary>
    /// Read an explicit text-height override from <c>telsazo:ph:text-height</c> on the placeholder,
    /// falling back to the placeholder's own <see cref="TextEntity.TextHeight"/> (in model units).
    /// Returns <c>0</c> when neither source supplies a usable height; bind-time then
    /// keeps whatever the data table declared.
    /// </summary>
    private static double ExtractTextHeight(GeometryBase geo, ArchUserDict ud)
    {
        // Only a positive override counts. For example, "0" or "-1" falls through to the entity's
        // own height.
        double explicitHeight = ud.GetDouble("telsazo:ph:text-height", 0d);
        if (explicitHeight > 0d)
            return explicitHeight;

        if (geo is TextEntity te && te.TextHeight > 0d)
            return te.TextHeight;

        return 0d;
    }

    /// <summary>
    /// Resolve the wrap flag for a placeholder. Order of precedence:
    ///   1. Explicit <c>telsazo:ph:wrap</c> userdict (true / false).
    ///   2. Presence of <c>telsazo:ph:wrap-width</c> with positive value (implies wrap = true).
    ///   3. The placeholder TextEntity's own <see cref="TextEntity.TextIsWrapped"/> bit.
    /// Default is <c>false</c> when nothing else signals otherwise.
    /// </summary>
    private static bool ExtractAllowWrap(GeometryBase geo, ArchUserDict ud)
    {
        bool? explicitFlag = ud.GetBool("telsazo:ph:wrap");
        if (explicitFlag.HasValue)
            return explicitFlag.Value;

        // A positive wrap width implies wrapping unless an explicit wrap flag already decided it.
        // For example, wrap "false" with width 40 returns false.
        if (ud.GetDouble("telsazo:ph:wrap-width", 0d) > 0d)
            return true;

        // Non-text placeholders with no user-text signal do not wrap.
        if (geo is TextEntity te)
            return te.TextIsWrapped;

        return false;
    }

    // ------------------------------------------------------------------
    // Bounding-box helpers
    // ------------------------------------------------------------------

    private static BoundingBox BoundingBoxOfIdef(InstanceDefinition idef, RhinoDoc doc)
    {
        // The box starts empty and is the union of every member that has geometry. No object is
        // filtered out by visibility, layer or type.
        BoundingBox result = BoundingBox.Empty;
        RhinoObject[] objects = idef.GetObjects();
        foreach (RhinoObject obj in objects)
        {
            // Members without geometry are skipped so that no null reaches GetBoundingBox.
            if (obj?.Geometry != null)
                result.Union(obj.Geometry.GetBoundingBox(accurate: true));
        }
        return result;
    }

    /// <summary>Best-effort name for a hatch pattern index in an archived file document.</summary>
    private static string GetHatchPatternNameFromFile(File3dm file, int patternIndex)
    {
        // A null file or negative index returns null at once, so the caller gets no pattern name.
        if (file == null || patternIndex < 0)
            return null;
        // Patterns are matched by their stored Index property rather than by position in the
        // table; the first match wins.
        foreach (HatchPattern pattern in file.AllHatchPatterns)
        {
            if (pattern != null && pattern.Index == patternIndex)
                return pattern.Name;
        }
        return null;
    }
}
