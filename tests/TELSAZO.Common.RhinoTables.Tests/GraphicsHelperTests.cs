/*
 * Tests for the helpers that find or create layers, hatch patterns, linetypes and dimension styles
 * in a RhinoDoc. A name is looked up first in the document, then copied from a template File3dm,
 * and otherwise answered with a default or -1. The file also covers DefaultGraphicStyleResolver,
 * RhinoTableAttributesResolver, which places each graphic role on a layer under a root path, and
 * the way RhinoTableRuntimeContext looks up styles and ids. Template builds Plans with a green,
 * locked Trees child, a Grass pattern, a Dashed linetype and a Notes style 3.5 high.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using TELSAZO.Common.RhinoTables.Graphics;
using TextRole = TELSAZO.Common.RhinoTables.RhinoTableRuntimeContext.TableTextRole;

namespace TELSAZO.Common.RhinoTables.Tests;

public class GraphicsHelperTests
{
    private static File3dm Template()
    {
        var template = new File3dm();
        template.AllLayers.Add(new Layer { Name = "Plans" });
        template.AllLayers.Add(new Layer { Name = "Trees", ParentLayerId = template.AllLayers.FindIndex(0).Id, Color = System.Drawing.Color.Green, IsLocked = true });
        template.AllHatchPatterns.Add(new HatchPattern { Name = "Grass", FillType = HatchPatternFillType.Lines });
        template.AllLinetypes.Add(new Linetype { Name = "Dashed" });
        template.AllDimStyles.Add(new DimensionStyle { Name = "Notes", TextHeight = 3.5 });
        return template;
    }

    [Fact]
    public void LayersAreFoundByFullPathOrCreatedLevelByLevelWithTheTemplatesProperties()
    {
        var doc = new RhinoDoc();
        // Plans and then Trees are created one level at a time, and Trees takes its colour and
        // lock state from the template layer with the same path.
        int trees = RhinoLayerHelper.FindOrCreateLayer(doc.Layers, "Plans::Trees", Template());
        Assert.Equal("Plans::Trees", doc.Layers[trees].FullPath);
        Assert.Equal((System.Drawing.Color.Green.ToArgb(), true), (doc.Layers[trees].Color.ToArgb(), doc.Layers[trees].IsLocked));
        // Lookup ignores case and returns the existing index without creating a layer.
        Assert.Equal(trees, RhinoLayerHelper.FindOrCreateLayer(doc.Layers, "plans::trees"));
        // Surrounding spaces are trimmed; Shrubs is created under the existing Plans, so it shares
        // Trees' parent.
        int shrubs = RhinoLayerHelper.FindOrCreateLayer(doc.Layers, " Plans::Shrubs ");
        Assert.Equal(doc.Layers[trees].ParentLayerId, doc.Layers[shrubs].ParentLayerId);
        // Default, Plans, Trees and Shrubs: four layers.
        Assert.Equal(4, doc.Layers.Count);
        Assert.Throws<ArgumentException>(() => RhinoLayerHelper.FindOrCreateLayer(doc.Layers, " "));
        // Matching by name finds "Trees" whatever its case; matching by full path needs
        // "Plans::Trees".
        Assert.True(RhinoLayerHelper.TryFindArchiveLayer(Template(), "trees", matchByFullPath: false, out var byName));
        Assert.Equal("Plans::Trees", byName!.FullPath);
        Assert.False(RhinoLayerHelper.TryFindArchiveLayer(Template(), "Trees", matchByFullPath: true, out _));
    }

    [Fact]
    public void PatternsLinetypesAndDimStylesComeFromTheDocumentThenTheTemplateElseTheDefault()
    {
        var doc = new RhinoDoc();
        var template = Template();

        // The lookup ignores case and copies Grass from the template under its template name; the
        // second call finds the copy in the document.
        int grass = RhinoHatchPatternHelper.FindOrCreate(doc, "grass", template);
        Assert.Equal(("Grass", grass), (doc.HatchPatterns[grass].Name, RhinoHatchPatternHelper.FindOrCreate(doc, "Grass")));
        // A pattern in neither the document nor the template falls back to Solid.
        Assert.Equal("Solid", doc.HatchPatterns[RhinoHatchPatternHelper.FindOrCreate(doc, "Gravel", template)].Name);
        Assert.Equal(grass, RhinoTableRuntimeContext.TryResolveHatchPatternIndex(doc, doc.HatchPatterns[grass].Id));
        Assert.Null(RhinoTableRuntimeContext.TryResolveHatchPatternIndex(doc, Guid.NewGuid()));

        int dashed = RhinoLinetypeHelper.FindOrCreate(doc, "Dashed", template);
        // The document starts with no linetypes, so the copied Dashed becomes index 0.
        Assert.Equal((0, 0), (dashed, RhinoLinetypeHelper.FindOrCreate(doc, "dashed")));
        // Unlike patterns, a linetype that cannot be found gives -1, as does an empty name.
        Assert.Equal(-1, RhinoLinetypeHelper.FindOrCreate(doc, "Dotted", template));
        Assert.Equal(-1, RhinoLinetypeHelper.FindOrCreate(doc, ""));

        var notesId = template.AllDimStyles.First().Id;
        var copied = RhinoDimStyleHelper.EnsureFromTemplate(doc, template, notesId);
        Assert.Equal(("Notes", 3.5), (doc.DimStyles.FindId(copied)!.Name, doc.DimStyles.FindId(copied)!.TextHeight));
        // A second call returns the id of the style already copied instead of copying it again.
        Assert.Equal(copied, RhinoDimStyleHelper.EnsureFromTemplate(doc, template, notesId));
        // An unknown id and Guid.Empty both give the current style's id.
        Assert.Equal(doc.DimStyles.Current!.Id, RhinoDimStyleHelper.EnsureFromTemplate(doc, template, Guid.NewGuid()));
        Assert.Equal(doc.DimStyles.Current.Id, RhinoDimStyleHelper.EnsureFromTemplate(doc, template, Guid.Empty));
    }

    [Fact]
    public void StyleResolverTrimsTheKeyAndAttributesResolverPutsEachRoleOnItsLayer()
    {
        var doc = new RhinoDoc();
        var template = Template();
        // The key is trimmed and lowercased into StyleKey, and the hatch goes on the current
        // layer.
        var resolved = new DefaultGraphicStyleResolver(template).ResolveHatchStyle("  GRASS ", doc)!;
        Assert.Equal(("grass", "Grass", doc.Layers.CurrentLayerIndex), (resolved.StyleKey, doc.HatchPatterns[resolved.HatchPatternIndex].Name, resolved.LayerIndex));
        Assert.Null(new DefaultGraphicStyleResolver().ResolveHatchStyle(" ", doc));

        // Roles get layers under "Legend"; CellHatch is sent to Plans::Trees, which is created
        // with the template's green colour.
        var options = new RhinoTableLayerOptions { RootLayerPath = "Legend", RoleLayerPaths = { [RhinoTableGraphicRole.CellHatch] = "Plans::Trees" }, Archive = template };
        var resolver = new RhinoTableAttributesResolver(doc, options);
        Assert.Equal("Legend::Text", doc.Layers[resolver.Create(RhinoTableGraphicRole.CellText).LayerIndex].FullPath);
        Assert.Equal("Legend::Card::Title", doc.Layers[resolver.Create(RhinoTableGraphicRole.CardTextTitle).LayerIndex].FullPath);
        var hatch = doc.Layers[resolver.Create(RhinoTableGraphicRole.CellHatch).LayerIndex];
        Assert.Equal(("Plans::Trees", System.Drawing.Color.Green.ToArgb()), (hatch.FullPath, hatch.Color.ToArgb()));
        var image = resolver.Create(RhinoTableGraphicRole.CellImage);
        Assert.Equal(ObjectMaterialSource.MaterialFromObject, image.MaterialSource);
        int own = RhinoLayerHelper.FindOrCreateLayer(doc.Layers, "Own");
        // A layer id passed to Create takes precedence over the role's layer.
        Assert.Equal(own, resolver.Create(RhinoTableGraphicRole.BorderLine, doc.Layers[own].Id).LayerIndex);
        Assert.Equal(own, RhinoTableRuntimeContext.TryResolveLayerIndex(doc, doc.Layers[own].Id));
        Assert.Null(RhinoTableRuntimeContext.TryResolveLayerIndex(doc, null));
    }

    [Fact]
    public void GetStyleFallsBackToTheDataStyle()
    {
        using var f = new TableFixture();
        // A context with only a Data style answers other roles with that style.
        var partial = new RhinoTableRuntimeContext(f.Doc, null!, new Dictionary<TextRole, DimensionStyle> { [TextRole.Data] = f.Doc.DimStyles[0] },
            UnitSystem.Millimeters, 1, 2.5, new DefaultGraphicStyleResolver(), null!, null!, new RhinoTableDebugOptions());
        Assert.Equal(f.Doc.DimStyles[0].Id, partial.GetStyle(TextRole.Header).Id);
        Assert.Equal("Header", f.Context.GetStyle(TextRole.Header).Name);
        // A null style dictionary throws ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => new RhinoTableRuntimeContext(f.Doc, null!, null!, UnitSystem.Millimeters, 1, 2.5,
            new DefaultGraphicStyleResolver(), null!, null!, new RhinoTableDebugOptions()));
    }
}
