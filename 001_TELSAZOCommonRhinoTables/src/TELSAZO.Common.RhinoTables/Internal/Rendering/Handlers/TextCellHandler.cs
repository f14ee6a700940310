#region Using Directives

using Rhino.Geometry;
using TELSAZO.Common.RhinoTables.Graphics;

#endregion

namespace TELSAZO.Common.RhinoTables.Internal.Rendering.Handlers;

/// <summary>
/// Measures and renders a text cell as a Rhino TextEntity. Measure and Render resolve the role,
/// style, alignment, wrap width and max-lines truncation in the same order.
/// </summary>
internal class TextCellHandler : ITableCellHandler
{
    private static readonly string SampleText = "Ag";
    private static readonly Dictionary<(RhinoTableLayout, RhinoTableRuntimeContext.TableTextRole), Rhino.DocObjects.DimensionStyle> _styleCache = new();

    /// <summary>
    /// Iteratively truncates text until it fits within the specified number of lines.
    /// </summary>
    private static string ApplyMaxLines(string text, int maxLines, Plane plane, Rhino.DocObjects.DimensionStyle style, double formatWidth, RhinoTableLayout layout, RhinoTableRuntimeContext.TableTextRole role, double authoredTextHeight, double lineHeight)
    {
        // Counts lines by building the text exactly as the final entity is built, then dividing
        // its wrapped height by one line height. A height of 2.6 line heights counts as 3, and the
        // result is never below 1.
        int CountLines(string t)
        {
            var te = CreateRhinoTableText(string.IsNullOrEmpty(t) ? " " : t, plane, style, formatWidth);
            ApplyModelScaleOverride(te, style, layout.ModelScale, layout, role, authoredTextHeight);
            if (te.TextIsWrapped) te.WrapText();
            var bbox = te.GetBoundingBox(plane);
            var h = bbox.Max.Y - bbox.Min.Y;
            return Math.Max(1, (int)Math.Round(h / lineHeight));
        }

        // A non-positive limit, empty text or a non-positive line height turns truncation off.
        // Null text comes back as an empty string.
        if (maxLines <= 0 || string.IsNullOrEmpty(text) || lineHeight <= 0) return text ?? string.Empty;
        if (CountLines(text) <= maxLines) return text;

        // Binary search over the kept prefix length finds the longest prefix whose ellipsised form
        // still fits. It relies on the line count not shrinking as the prefix grows.
        int low = 0, high = text.Length;
        // If no prefix fits, a bare "..." is the result.
        string best = TruncateWithEllipsis(text, 0);

        while (low <= high)
        {
            int mid = (low + high) / 2;
            var candidate = TruncateWithEllipsis(text, mid);
            if (CountLines(candidate) <= maxLines) { best = candidate; low = mid + 1; }
            else high = mid - 1;
        }
        return best;
    }

    /// <summary>
    /// Cuts the text to length characters and replaces the last three with "...", so "Hello" at 4
    /// gives "H...". Any prefix shorter than three characters becomes "...".
    /// </summary>
    private static string TruncateWithEllipsis(string text, int length)
    {
        length = Math.Max(0, Math.Min(length, text.Length));
        var t = text.Substring(0, length);
        if (t.Length < 3) return "...";
        return t.Substring(0, t.Length - 3) + "...";
    }

    /// <summary>
    /// Precedence is the cell's own alignment, then centred for Header and Section roles, then the
    /// column's alignment, then Left. Header and Section rows therefore ignore the column
    /// alignment.
    /// </summary>
    private static CellHorizontalAlignment ResolveHorizontalAlignment(TextCell cell)
    {
        if (cell.HorizontalAlignment != CellHorizontalAlignment.Unset) return cell.HorizontalAlignment;

        var role = ResolveTextRole(cell);
        if (role == RhinoTableRuntimeContext.TableTextRole.Header || role == RhinoTableRuntimeContext.TableTextRole.Section)
            return CellHorizontalAlignment.Center;
        if (cell.Column != null && cell.Column.HorizontalAlignment != CellHorizontalAlignment.Unset)
            return cell.Column.HorizontalAlignment;

        return CellHorizontalAlignment.Left;
    }

    /// <summary>
    /// Uses the same precedence as the horizontal case: the cell, then Middle for Header and
    /// Section, then the column, then Top.
    /// </summary>
    private static CellVerticalAlignment ResolveVerticalAlignment(TextCell cell)
    {
        if (cell.VerticalAlignment != CellVerticalAlignment.Unset) return cell.VerticalAlignment;

        var role = ResolveTextRole(cell);
        if (role == RhinoTableRuntimeContext.TableTextRole.Header || role == RhinoTableRuntimeContext.TableTextRole.Section)
            return CellVerticalAlignment.Middle;
        if (cell.Column != null && cell.Column.VerticalAlignment != CellVerticalAlignment.Unset)
            return cell.Column.VerticalAlignment;

        return CellVerticalAlignment.Top;
    }

    // Width used when text must not wrap.
    private const double no_wrap_width = 1e9;

    public static Rhino.Geometry.TextEntity CreateRhinoTableText(string text, Plane plane, Rhino.DocObjects.DimensionStyle style, double modelWrapWidth)
    {
        // Blank or whitespace-only text becomes one space, so the entity is never empty and still
        // takes up a line.
        var content = string.IsNullOrWhiteSpace(text) ? " " : text;
        var geometricWidth = modelWrapWidth > 0 ? modelWrapWidth : no_wrap_width;

        // Without a wrap width the text is given an oversized annotation width so it stays on one line.
        var te = TextEntity.CreateWithRichText(content, plane, style, false, geometricWidth, 0.0);

        // With a real wrap width the entity is marked as wrapped so that WrapText breaks it at that width.
        if (geometricWidth < no_wrap_width)
        {
            te.TextIsWrapped = true;
        }

        return te;
    }

    public Size2d Measure(TableCell cell, RhinoTableLayout layout)
    {
        if (cell is not TextCell tc) throw new ArgumentException("Cell must be of type TextCell.", nameof(cell));
        if (layout == null) throw new ArgumentNullException(nameof(layout));

        var role = ResolveTextRole(tc);
        var style = layout.RuntimeContext.DocDimStyles[role];

        // Wrap width precedence is an explicit WrapWidth first. Next comes no wrapping while auto
        // widths are measured for an auto column. Otherwise it is the column's calculated width
        // (100 while it is not yet computed) minus horizontal padding, at least 1. A 50-wide
        // column with padding 4 and 4 wraps at 42.
        double wrapW;
        if (tc.WrapWidth > 0) wrapW = tc.WrapWidth;
        else if (layout.IsMeasuringAutoWidths && tc.Column?.WidthMode == ColumnWidthMode.Auto) wrapW = no_wrap_width;
        else wrapW = Math.Max((tc.Column?.CalculatedWidth > 0 ? tc.Column.CalculatedWidth : 100.0) - (tc.Padding.Left + tc.Padding.Right), 1.0);

        // Measuring happens at the world origin on the layout's axes, because only the extents are
        // used.
        var mkPlane = new Plane(Point3d.Origin, layout.Plane.XAxis, layout.Plane.YAxis);
        // Auto-width columns are measured without wrapping while the auto widths are being computed.
        double mkWidth = tc.WrapWidth <= 0 && layout.IsMeasuringAutoWidths && tc.Column?.WidthMode == ColumnWidthMode.Auto
            ? no_wrap_width
            : Math.Max(1.0, wrapW);

        double formatWidth = mkWidth;

        // A positive WrapWidth forces wrapping even when AllowWrap is off.
        bool allowWrap = tc.AllowWrap || tc.WrapWidth > 0;
        if (!allowWrap) formatWidth = no_wrap_width;

        var hAlign = ResolveHorizontalAlignment(tc);
        var vAlign = ResolveVerticalAlignment(tc);
        TextJustification justification = ToRhinoJustification(hAlign, vAlign);

        var textContent = tc.Text ?? string.Empty;
        if (string.IsNullOrEmpty(textContent)) textContent = " ";

        // Truncation runs before the final entity is built, so the measured size is that of the
        // truncated text.
        if (allowWrap && tc.MaxLines > 0)
        {
            // This line height includes the authored height, so lines are counted at the cell's
            // actual text size.
            double lineH = GetLineHeight(layout, style, role, tc.AuthoredTextHeight);
            textContent = ApplyMaxLines(textContent, tc.MaxLines, mkPlane, style, formatWidth, layout, role, tc.AuthoredTextHeight, lineH);
        }

        var te = CreateRhinoTableText(textContent, mkPlane, style, formatWidth);
        ApplyModelScaleOverride(te, style, layout.ModelScale, layout, role, tc.AuthoredTextHeight);
        if (te.TextIsWrapped) te.WrapText();
        te.Justification = justification;
        var bbox = te.GetBoundingBox(mkPlane);

        var width = bbox.Max.X - bbox.Min.X;
        // The role's plain line height is the floor of the cell height, so empty or very short
        // text still takes one full line.
        double lh = GetLineHeight(layout, style, role);
        var geomH = Math.Max(lh, bbox.Max.Y - bbox.Min.Y);

        // The measured height is also stored on the cell as a side effect.
        tc.VisualHeight = geomH;

        return new Size2d
        {
            Width = width,
            Height = geomH
        };
    }

    public IEnumerable<RenderItem> Render(TableCell cell, RhinoTableLayout layout)
    {
        if (cell is not TextCell tc) throw new ArgumentException("Cell must be of type TextCell.", nameof(cell));
        if (layout == null) throw new ArgumentNullException(nameof(layout));

        var role = ResolveTextRole(tc);
        var style = layout.RuntimeContext.DocDimStyles[role];

        // Object attributes come from the runtime attributes resolver.
        var attrsResolver = layout.RuntimeContext.AttributesResolver;
        var graphicRole = MapTextRole(role);
        var baseAttrs = attrsResolver.Create(graphicRole);

        // The 0.01 minimum keeps the format width positive. A zero width would otherwise turn
        // wrapping off in CreateRhinoTableText.
        var contentW = Math.Max(tc.ContentBounds.X.Length, 0.01);

        var relOriginOffset = tc.ContentBounds.X.Min - tc.Bounds.X.Min;
        var relOriginYDist = tc.ContentBounds.Y.Min - tc.Bounds.Y.Min;

        var hAlign = ResolveHorizontalAlignment(tc);
        var vAlign = ResolveVerticalAlignment(tc);
        var justifyX = tc.ContentBounds.X.Min;
        var justification = ToRhinoJustification(hAlign, vAlign);

        switch (hAlign)
        {
            case CellHorizontalAlignment.Left:
                justifyX = tc.ContentBounds.X.Min;
                break;
            case CellHorizontalAlignment.Center:
                // Midpoint of the content bounds.
                justifyX = (tc.ContentBounds.X.Min + tc.ContentBounds.X.Max) / 2.0;
                break;
            case CellHorizontalAlignment.Right:
                justifyX = tc.ContentBounds.X.Max;
                break;
        }

        var justifyY = vAlign switch
        {
            CellVerticalAlignment.Top => tc.ContentBounds.Y.Min,
            CellVerticalAlignment.Middle => (tc.ContentBounds.Y.Min + tc.ContentBounds.Y.Max) / 2.0,
            CellVerticalAlignment.Bottom => tc.ContentBounds.Y.Max,
            _ => tc.ContentBounds.Y.Min
        };

        // ContentBounds are in layout units; scale them by the layout scale and place them on the layout plane,
        // with Y running downwards.
        double localX = justifyX;
        double localY = justifyY;

        double docScale = layout.EffectiveScale;

        // Y is negated because layout coordinates grow downwards. With justifyY 10 and scale 2,
        // the origin lies 20 units along -YAxis.
        var origin = layout.Plane.Origin + (layout.Plane.XAxis * (localX * docScale)) + (layout.Plane.YAxis * (-localY * docScale));
        var p = new Plane(origin, layout.Plane.XAxis, layout.Plane.YAxis);

        // Unless WrapWidth is set, Render wraps at the content bounds width rather than the column
        // width that Measure uses.
        double formatWidth = tc.WrapWidth > 0 ? tc.WrapWidth : contentW;
        bool allowWrap = tc.AllowWrap || tc.WrapWidth > 0;
        if (!allowWrap) formatWidth = no_wrap_width;

        string renderString = tc.Text ?? string.Empty;
        if (string.IsNullOrEmpty(renderString)) renderString = " ";

        if (allowWrap && tc.MaxLines > 0)
        {
            double lineH = GetLineHeight(layout, style, role, tc.AuthoredTextHeight);
            renderString = ApplyMaxLines(renderString, tc.MaxLines, p, style, formatWidth, layout, role, tc.AuthoredTextHeight, lineH);
        }

        var te = CreateRhinoTableText(renderString, p, style, formatWidth);
        ApplyModelScaleOverride(te, style, layout.ModelScale, layout, role, tc.AuthoredTextHeight);

        if (te.TextIsWrapped) te.WrapText();
        te.Justification = justification;

        // Horizontal correction: translate so that on-screen text matches aligned cell slot.
        var postBbox = te.GetBoundingBox(p);
        // After wrapping and justification, the text is shifted so that its left edge, centre or
        // right edge sits on the plane origin. Vertical placement is left to the justification.
        if (postBbox.IsValid)
        {
            var corrX = Vector3d.Zero;
            switch (hAlign)
            {
                case CellHorizontalAlignment.Left:
                    corrX += p.XAxis * -postBbox.Min.X;
                    break;
                case CellHorizontalAlignment.Center:
                    corrX += p.XAxis * -(0.5 * (postBbox.Min.X + postBbox.Max.X));
                    break;
                case CellHorizontalAlignment.Right:
                    corrX += p.XAxis * -postBbox.Max.X;
                    break;
            }

            // Corrections below 1e-9 are skipped.
            if (!corrX.IsTiny(1e-9))
            {
                te.Transform(Transform.Translation(corrX));
            }
        }

        yield return new RenderItem(te, baseAttrs, graphicRole);
    }

    private static TextJustification ToRhinoJustification(CellHorizontalAlignment h, CellVerticalAlignment v) => (h, v) switch
    {
        (CellHorizontalAlignment.Left, CellVerticalAlignment.Top) => TextJustification.TopLeft,
        (CellHorizontalAlignment.Center, CellVerticalAlignment.Top) => TextJustification.TopCenter,
        (CellHorizontalAlignment.Right, CellVerticalAlignment.Top) => TextJustification.TopRight,

        (CellHorizontalAlignment.Left, CellVerticalAlignment.Middle) => TextJustification.MiddleLeft,
        (CellHorizontalAlignment.Center, CellVerticalAlignment.Middle) => TextJustification.MiddleCenter,
        (CellHorizontalAlignment.Right, CellVerticalAlignment.Middle) => TextJustification.MiddleRight,

        (CellHorizontalAlignment.Left, CellVerticalAlignment.Bottom) => TextJustification.BottomLeft,
        (CellHorizontalAlignment.Center, CellVerticalAlignment.Bottom) => TextJustification.BottomCenter,
        (CellHorizontalAlignment.Right, CellVerticalAlignment.Bottom) => TextJustification.BottomRight,
        _ => TextJustification.TopLeft
    };

    /// <summary>
    /// The line height is the height of the sample text in the role's style and scale. It is cached
    /// per role on the layout only when there is no authored height, because authored heights vary
    /// from cell to cell.
    /// </summary>
    private static double GetLineHeight(RhinoTableLayout layout, Rhino.DocObjects.DimensionStyle style, RhinoTableRuntimeContext.TableTextRole role, double authoredTextHeight = 0)
    {
        // The cache holds each role's own line height; an authored text height is measured apart.
        if (authoredTextHeight <= 0 && layout.RoleLineHeightCache.TryGetValue(role, out var cachedV)) return cachedV;

        // Always use a tall single-line sample ("Ag") to establish a baseline line height.
        // This prevents empty cells or short text from collapsing the row height.
        var te = TextEntity.CreateWithRichText(
            SampleText,
            Plane.WorldXY,
            style,
            true,
            no_wrap_width,
            0);
        ApplyModelScaleOverride(te, style, layout.ModelScale, layout, role, authoredTextHeight);
        te.WrapText();
        var bbox = te.GetBoundingBox(true);
        // The 1e-6 floor keeps the division in ApplyMaxLines finite.
        var height = Math.Max(1e-6, bbox.Max.Y - bbox.Min.Y);

        if (authoredTextHeight <= 0) layout.RoleLineHeightCache[role] = height;
        return height;
    }

    /// <summary>
    /// Gives the text entity its own copy of <paramref name="baseStyle"/> carrying the annotation scale of
    /// <see cref="RhinoTableRuntimeContext.AnnotationScale"/> and the text height and font of the role's
    /// <see cref="TextStyleSpec"/> from <see cref="RhinoTableRuntimeContext.RoleStyleSpecs"/>.
    /// <para>
    /// An authored cell height takes precedence, then <see cref="TextStyleSpec.TextHeight"/>, then
    /// <see cref="TextStyleSpec.HeightMultiplier"/> applied to <see cref="RhinoTableRuntimeContext.BaseTextHeight"/>.
    /// Nothing is changed when there is no scale, height or font to apply.
    /// </para>
    /// </summary>
    /// <param name="te">Text entity currently being processed.</param>
    /// <param name="baseStyle">Dimension style used by <paramref name="te"/>.</param>
    /// <param name="modelScale">Model scale of the layout.</param>
    /// <param name="layout">The <see cref="RhinoTableLayout"/> for the current table.</param>
    /// <param name="role">The <see cref="RhinoTableRuntimeContext.TableTextRole"/> of the text.</param>
    /// <param name="authoredTextHeight">Any authored overrides for the text height. Defaults to 0.</param>
    internal static void ApplyModelScaleOverride(Rhino.Geometry.TextEntity te, Rhino.DocObjects.DimensionStyle baseStyle, double modelScale, RhinoTableLayout layout, RhinoTableRuntimeContext.TableTextRole role, double authoredTextHeight = 0)
    {
        if (te == null) return;

        var coreScale = layout.RuntimeContext.AnnotationScale;
        double? authoredHeight = null;

        // Look up the text style spec of the role in the runtime context.
        var ctx = layout.RuntimeContext;
        TextStyleSpec? ss = null;
        ctx.RoleStyleSpecs?.TryGetValue(role, out ss);

        // The authored cell height wins over the spec's absolute height, which wins over its multiplier.
        if (authoredTextHeight > 0) authoredHeight = authoredTextHeight;
        else if (ss != null)
        {
            if (ss.TextHeight.HasValue && ss.TextHeight.Value > 0) authoredHeight = ss.TextHeight.Value;
            else if (ss.HeightMultiplier.HasValue && ss.HeightMultiplier.Value > 0) authoredHeight = ctx.BaseTextHeight * ss.HeightMultiplier.Value;
        }

        // Short-circuit if there is no scale, height or font to apply; the base dimension style is used as is.
        var needsFontOverride = ss != null && (!string.IsNullOrWhiteSpace(ss.FontName) || ss.Bold == true || ss.Italic == true);
        // An annotation scale within 1e-9 of 1 counts as no scale.
        if (Math.Abs(coreScale - 1.0) < 1e-9 && !authoredHeight.HasValue && !needsFontOverride) return;

        // Clone an isolated dimension style for the TextEntity so scaling or explicit custom height changes
        // do not alter the document's dimension styles.
        var clonedStyle = baseStyle.Duplicate();
        clonedStyle.Id = Guid.Empty; // Detach from the document's style table.

        // Apply the annotation scale.
        if (Math.Abs(coreScale - 1.0) >= 1e-9)
        {
            clonedStyle.DimensionScale = coreScale;
            clonedStyle.SetFieldOverride(Rhino.DocObjects.DimensionStyle.Field.DimensionScale);
        }

        if (authoredHeight.HasValue)
        {
            try
            {
                // The height property is looked up by reflection under three names. If none is
                // writable, or setting it throws, the style's own height is kept.
                var prop = typeof(Rhino.DocObjects.DimensionStyle).GetProperty("TextHeight")
                           ?? typeof(Rhino.DocObjects.DimensionStyle).GetProperty("Height")
                           ?? typeof(Rhino.DocObjects.DimensionStyle).GetProperty("AnnotationHeight");

                if (prop != null && prop.CanWrite)
                {
                    prop.SetValue(clonedStyle, authoredHeight.Value);
                    clonedStyle.SetFieldOverride(Rhino.DocObjects.DimensionStyle.Field.TextHeight);
                }
            }
            catch
            {
                // Leave the height unchanged if the property cannot be set.
            }
        }

        // Apply font family, bold and italic from the style spec.
        if (needsFontOverride)
        {
            try
            {
                // Without a font name, the style's own family is kept so that bold and italic
                // still apply. Any failure while building the font leaves the font unchanged.
                var fName = string.IsNullOrWhiteSpace(ss!.FontName) ? (clonedStyle.Font?.FamilyName ?? string.Empty) : ss.FontName!;
                var weight = ss.Bold == true ? Rhino.DocObjects.Font.FontWeight.Bold : Rhino.DocObjects.Font.FontWeight.Normal;
                var fStyle = ss.Italic == true ? Rhino.DocObjects.Font.FontStyle.Italic : Rhino.DocObjects.Font.FontStyle.Upright;

                clonedStyle.Font = new Rhino.DocObjects.Font(fName, weight, fStyle, false, false);
                clonedStyle.SetFieldOverride(Rhino.DocObjects.DimensionStyle.Field.Font);
            }
            catch { }
        }

        // The entity gets the override style only when there is a scale, height or font to apply.
        te.SetOverrideDimStyle(clonedStyle);
    }

    private static RhinoTableGraphicRole MapTextRole(RhinoTableRuntimeContext.TableTextRole role) => role switch
    {
        _ => RhinoTableGraphicRole.CellText
    };

    private static RhinoTableRuntimeContext.TableTextRole ResolveTextRole(TextCell cell)
    {
        // Role precedence is the cell's own role, then the parent row's role, then Data.
        if (cell.TextRole != RhinoTableRuntimeContext.TableTextRole.Unset) return cell.TextRole;
        if (cell.ParentRow != null) return cell.ParentRow.TextRole;
        return RhinoTableRuntimeContext.TableTextRole.Data;
    }

}
