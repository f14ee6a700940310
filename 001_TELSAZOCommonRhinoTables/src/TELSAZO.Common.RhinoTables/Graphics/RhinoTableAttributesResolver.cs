/*
 * Supplies the role-to-layer mapping and attribute defaults used by the base resolver. The image
 * role gets its starting attributes from a factory in the options, or else from a picture-frame
 * template, and keeps its own material source; every other role takes both color and material from
 * its layer. Layer paths come from a per-role entry in the options when one is present, otherwise
 * from a fixed suffix under the root layer path.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using TELSAZO.Common.RhinoTables.Internal.Rendering;

namespace TELSAZO.Common.RhinoTables.Graphics
{
    public sealed class RhinoTableAttributesResolver : RhinoTableAttributesResolverBase
    {
        public RhinoTableAttributesResolver(RhinoDoc doc, RhinoTableLayerOptions? options = null)
                : base(doc, options)
        {
        }

        protected override void RegisterDefaultBaseFactories(
                Dictionary<RhinoTableGraphicRole, Func<ObjectAttributes>> factories)
        {
            // Only the image role gets a factory here; other roles start from new ObjectAttributes
            // in the base class. The base caches the result per role, so this lambda runs at most
            // once per role for each resolver.
            factories[RhinoTableGraphicRole.CellImage] = () =>
            {
                var f = Options.ImageAttributesFactory;
                // A factory that returns null falls back to empty attributes, not to the template.
                if (f is not null)
                    return f(Doc) ?? new ObjectAttributes();

                // Default template factory
                return PictureFrameAttributesCache.GetTemplate(Doc);
            };
        }

        protected override void ApplyDefaultSources(RhinoTableGraphicRole role, ObjectAttributes atts)
        {
            atts.ColorSource = ObjectColorSource.ColorFromLayer;

            // Preserve alpha for PNG thumbs
            if (role == RhinoTableGraphicRole.CellImage)
                return;
            
            // Reached for every role except CellImage, which keeps whatever material source its
            // base attributes carry.
            atts.MaterialSource = ObjectMaterialSource.MaterialFromLayer;
        }

        protected override string BuildLayerPath(RhinoTableGraphicRole role)
        {
            if (Options.RoleLayerPaths.TryGetValue(role, out var suffixOrPath) &&
                !string.IsNullOrWhiteSpace(suffixOrPath))
            {
                // An override entry is used as the complete path, not appended to RootLayerPath;
                // for example " A::B " becomes "A::B".
                return suffixOrPath.Trim();
            }

            // Default paths under RootLayerPath
            return role switch
            {
                RhinoTableGraphicRole.CellText => Options.RootLayerPath + "::Text",
                RhinoTableGraphicRole.CellTextMuted => Options.RootLayerPath + "::TextMuted",
                RhinoTableGraphicRole.CellHatch => Options.RootLayerPath + "::Hatch",
                RhinoTableGraphicRole.CellHatchBoundary => Options.RootLayerPath + "::HatchBoundary",
                RhinoTableGraphicRole.CellImage => Options.RootLayerPath + "::Image",
                RhinoTableGraphicRole.GridLine => Options.RootLayerPath + "::Grid",
                RhinoTableGraphicRole.BorderLine => Options.RootLayerPath + "::Border",
                RhinoTableGraphicRole.Underline => Options.RootLayerPath + "::Underline",
                RhinoTableGraphicRole.DividerLine => Options.RootLayerPath + "::Divider",

                RhinoTableGraphicRole.CardTextTitle => Options.RootLayerPath + "::Card::Title",
                RhinoTableGraphicRole.CardTextLabel => Options.RootLayerPath + "::Card::Label",
                RhinoTableGraphicRole.CardTextValue => Options.RootLayerPath + "::Card::Value",

                RhinoTableGraphicRole.Debug => Options.RootLayerPath + "::Debug",
                RhinoTableGraphicRole.DebugCellBounds => Options.RootLayerPath + "::Debug::CellBounds",
                RhinoTableGraphicRole.DebugContentBounds => Options.RootLayerPath + "::Debug::ContentBounds",

                // Catch-all for anything else you haven't mapped explicitly
                _ => Options.RootLayerPath + "::Misc"
            };
        }
    }
}
