/*
 * Tests that card and symbol templates are read from Rhino block definitions, bound to data and
 * drawn into table cells. Blocks builds the same two blocks, a 60 x 40 card whose placeholders
 * carry tagged user strings and a 10 x 10 tree, both in a RhinoDoc and in a File3dm. Every parse
 * route can therefore be checked against the one expectation in AssertPlantCard: a block, a
 * document by id, a file by name or id, and a disk file. The render tests go through
 * TableFixture's Spec, Row, Items, Box and Area helpers. They check the positions, layers,
 * linetypes and hatch patterns of what a card or symbol cell emits.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using TELSAZO.Common.RhinoTables.Cards;
using TELSAZO.Common.RhinoTables.Graphics;
using TELSAZO.Common.RhinoTables.Symbols;
using static TELSAZO.Common.RhinoTables.Tests.TableFixture;

namespace TELSAZO.Common.RhinoTables.Tests;

/// <summary>Card and symbol blocks, built with Rhino3dm in a document of the stand-in or in a File3dm.</summary>
internal static class Blocks
{
    /// <summary>
    /// Builds a closed axis-aligned rectangle on z = 0; the first corner is repeated so the
    /// polyline closes before it becomes a NURBS curve, which lets it serve as a hatch boundary.
    /// </summary>
    private static Curve Rect(double x0, double y0, double x1, double y1)
        => new Polyline(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0), new Point3d(x0, y0, 0) }).ToNurbsCurve();

    /// <summary>
    /// Pairs alternate key and value, and each key gets the "telsazo:ph:" prefix, so Tagged("type",
    /// "text", "id", "note") writes telsazo:ph:type = text and telsazo:ph:id = note.
    /// </summary>
    private static ObjectAttributes Tagged(params string[] pairs)
    {
        var attributes = new ObjectAttributes();
        for (int i = 0; i < pairs.Length; i += 2)
            attributes.SetUserString("telsazo:ph:" + pairs[i], pairs[i + 1]);
        return attributes;
    }

    /// <summary>A 60 x 40 card: a dashed outline on "Cards::Frame", a hatch, a divider, a hidden line and four slots.</summary>
    public static (GeometryBase[] Geometry, ObjectAttributes[] Attributes) Card(int frameLayer, int dashed, int grass, File3dm textHost)
    {
        // The linetype is taken from the object, not the layer, so the parser sees the Dashed
        // index here rather than the Frame layer's linetype.
        var outline = new ObjectAttributes { LayerIndex = frameLayer, LinetypeSource = ObjectLinetypeSource.LinetypeFromObject, LinetypeIndex = dashed };
        // The band is drawn at the origin and placed by the hatch plane at (40, 30), so the hatch
        // covers x 40..58 and y 30..38 of the card; rendered under a card top at y 0, that becomes
        // -10..-2, as the cell test expects.
        var band = Rect(0, 0, 18, 8);
        // A text placeholder as Rhino writes it, with its style in the host file (a justification set
        // on a bare TextEntity does not hold in Rhino3dm).
        var noteId = textHost.Objects.AddText("Note", new Plane(new Point3d(40, 22, 0), Vector3d.ZAxis), 2, "Arial", false, false, TextJustification.BottomCenter);
        // The geometry is duplicated before the delete so the placeholder outlives its removal
        // from the host's object table.
        var note = textHost.Objects.Single(o => o.Id == noteId).Geometry.Duplicate();
        textHost.Objects.Delete(noteId);
        // Geometry and attributes are parallel arrays, matched by index. Slot rectangles are in
        // block coordinates with y up, while parsed slot bounds are measured down from the card
        // top: the photo rectangle y 10..38 becomes 40 - 38 = 2 to 40 - 10 = 30. The line tagged
        // hidden is the one item that is neither a slot nor kept as static geometry.
        return (new GeometryBase[]
        {
            Rect(0, 0, 60, 40),
            Hatch.Create(new Plane(new Point3d(40, 30, 0), Vector3d.ZAxis), band, Array.Empty<Curve>(), grass, 0, 1),
            new LineCurve(new Point3d(30, 21, 0), new Point3d(60, 21, 0)),
            new LineCurve(new Point3d(1, 1, 0), new Point3d(5, 5, 0)),
            Rect(2, 10, 28, 38),
            Rect(32, 24, 58, 38),
            Rect(32, 2, 58, 20),
            note,
        }, new[]
        {
            outline,
            new ObjectAttributes { LayerIndex = frameLayer },
            Tagged("role", "DividerLine"),
            Tagged("visibility", "hidden"),
            Tagged("type", "image", "id", "photo", "width", "26", "height", "28", "decoration", "notched", "corner-radius", "3"),
            Tagged("type", "text", "id", "name", "font-role", "CardTextTitle", "role", "CardTextTitle", "h-align", "right", "wrap-width", "20", "max-lines", "2", "text-height", "4"),
            Tagged("type", "subtable", "id", "sizes", "table-ref", "pot-sizes"),
            Tagged("type", "text", "id", "note"),
        });
    }

    /// <summary>A 10 x 10 tree: canopy, trunk, a solid-filled centre and a line on a hidden layer.</summary>
    public static (GeometryBase[] Geometry, ObjectAttributes[] Attributes) Tree(int hiddenLayer)
        => (new GeometryBase[]
        {
            new Circle(new Point3d(15, 25, 0), 5).ToNurbsCurve(),
            new LineCurve(new Point3d(15, 20, 0), new Point3d(15, 30, 0)),
            Hatch.Create(new Plane(new Point3d(14, 24, 0), Vector3d.ZAxis), Rect(0, 0, 2, 2), Array.Empty<Curve>(), 0, 0, 1),
            new LineCurve(new Point3d(0, 0, 0), new Point3d(50, 50, 0)),
        }, new[] { new ObjectAttributes(), new ObjectAttributes(), new ObjectAttributes(), new ObjectAttributes { LayerIndex = hiddenLayer } });

    /// <summary>
    /// Builds a document holding both blocks. The card's text host is a File3dm that is dropped on
    /// return, which is why parses from this document pass justificationKept: false.
    /// </summary>
    public static RhinoDoc DocumentWithBlocks(out InstanceDefinition card, out InstanceDefinition tree)
    {
        var doc = new RhinoDoc();
        // Frame is made through the helper so it sits under a Cards parent and its full path is
        // "Cards::Frame", the path AssertPlantCard checks.
        int frame = RhinoLayerHelper.FindOrCreateLayer(doc.Layers, "Cards::Frame");
        int dashed = doc.Linetypes.Add(new Linetype { Name = "Dashed" });
        int grass = doc.HatchPatterns.Add(new HatchPattern { Name = "Grass" });
        int hidden = doc.Layers.Add(new Layer { Name = "Hidden", IsVisible = false });
        var (g, a) = Card(frame, dashed, grass, new File3dm());
        // Add returns the definition's index, and the indexer turns that index into the definition
        // handed out.
        card = doc.InstanceDefinitions[doc.InstanceDefinitions.Add("__CARD__Plant", "", Point3d.Origin, g, a)];
        (g, a) = Tree(hidden);
        tree = doc.InstanceDefinitions[doc.InstanceDefinitions.Add("Tree", "", Point3d.Origin, g, a)];
        return doc;
    }

    /// <summary>
    /// Builds the same blocks straight into a File3dm. The indexes passed to Card and Tree follow
    /// from the order of the Add calls: layers are Cards 0, Frame 1 and Hidden 2; Dashed is
    /// linetype 0; patterns are Solid 0 and Grass 1.
    /// </summary>
    public static File3dm FileWithBlocks()
    {
        var file = new File3dm();
        file.AllLayers.Add(new Layer { Name = "Cards" });
        // Frame is parented by the id of layer 0 (Cards), giving the full path "Cards::Frame".
        file.AllLayers.Add(new Layer { Name = "Frame", ParentLayerId = file.AllLayers.FindIndex(0).Id });
        file.AllLayers.Add(new Layer { Name = "Hidden", IsVisible = false });
        file.AllLinetypes.Add(new Linetype { Name = "Dashed" });
        file.AllHatchPatterns.Add(new HatchPattern { Name = "Solid", FillType = HatchPatternFillType.Solid });
        file.AllHatchPatterns.Add(new HatchPattern { Name = "Grass" });
        // This file is its own text host, so the note's dimension style stays alive with the
        // definition and its justification survives an in-memory parse.
        var (g, a) = Card(1, 0, 1, file);
        file.AllInstanceDefinitions.Add("__CARD__Plant", "", Point3d.Origin, g, a);
        (g, a) = Tree(2);
        file.AllInstanceDefinitions.Add("Tree", "", Point3d.Origin, g, a);
        return file;
    }
}

public class CardTemplateTests
{
    /// <param name="justificationKept">
    /// Rhino3dm keeps a text's justification while the file whose dimension style it names is alive: not
    /// always through a write and a read, nor once the scratch file that made the text is gone.
    /// </param>
    private static void AssertPlantCard(CardDefinition card, bool justificationKept = true)
    {
        // The block is named "__CARD__Plant", and the template name drops that prefix.
        Assert.Equal("Plant", card.TemplateName);
        Assert.Equal((60.0, 40.0), (card.Size.Width, card.Size.Height));
        var photo = Assert.IsType<ThumbnailSlot>(card.Slots.Single(s => s.Id == "photo"));
        // The photo slot spans x 2..28 and, measured from the top, y 40 - 38 = 2 to 40 - 10 = 30.
        Assert.Equal((2.0, 28.0, 2.0, 30.0), (photo.Bounds.X.T0, photo.Bounds.X.T1, photo.Bounds.Y.T0, photo.Bounds.Y.T1));
        // Width, height and corner radius come from the tags, and decoration "notched" turns into
        // NotchedCorners.
        Assert.Equal((26.0, 28.0, 3.0, true), (photo.Width, photo.Height, photo.CornerRadius, photo.NotchedCorners));
        var name = Assert.IsType<TextSlot>(card.Slots.Single(s => s.Id == "name"));
        Assert.Equal((2.0, 16.0), (name.Bounds.Y.T0, name.Bounds.Y.T1));
        // h-align "right" maps to Right; no vertical alignment is tagged, so it stays Unset.
        Assert.Equal((RhinoTableRuntimeContext.TableTextRole.CardTextTitle, RhinoTableGraphicRole.CardTextTitle, CellHorizontalAlignment.Right, CellVerticalAlignment.Unset),
            (name.FontRole, name.GraphicRole, name.HorizontalAlignment, name.VerticalAlignment));
        Assert.Equal((4.0, true, 20.0, 2), (name.TextHeight, name.AllowWrap, name.WrapWidth, name.MaxLines));
        var note = Assert.IsType<TextSlot>(card.Slots.Single(s => s.Id == "note"));
        // The note has no alignment or height tags, so these values come from the text itself:
        // BottomCenter justification gives Center/Bottom, and the height 2 comes from AddText.
        if (justificationKept)
            Assert.Equal((CellHorizontalAlignment.Center, CellVerticalAlignment.Bottom, false, 2.0), (note.HorizontalAlignment, note.VerticalAlignment, note.AllowWrap, note.TextHeight));
        Assert.Equal("pot-sizes", Assert.IsType<SubTableSlot>(card.Slots.Single(s => s.Id == "sizes")).TableRef);
        // Only the outline, the hatch and the divider count as static geometry; the slot
        // rectangles become slots and the line tagged hidden is dropped.
        Assert.Equal(3, card.StaticGeometry.Count);
        var outline = card.StaticGeometry[0];
        // The layer and linetype are kept as names, not indexes, so they can be found again in
        // another document.
        Assert.Equal(("Cards::Frame", "Dashed", null), (outline.TemplateLayerPath, outline.TemplateLinetypeName, outline.GraphicRole));
        Assert.Equal("Grass", card.StaticGeometry[1].TemplateHatchPatternName);
        Assert.Equal(RhinoTableGraphicRole.DividerLine, card.StaticGeometry[2].GraphicRole);
        // The divider at y 21 in the block lands at 40 - 21 = 19, measured from the card top.
        Assert.Equal(new BoundingBox(30, 19, 0, 60, 19, 0), card.StaticGeometry[2].Geometry.GetBoundingBox(true));
    }

    /// <summary>
    /// Parses the same card through every route: block and document, document by id, file by name,
    /// file by id, and a disk file by name and by id.
    /// </summary>
    [Fact]
    public void ParsesTheSameCardFromABlockAFileByNameAndByIdAndADiskFile()
    {
        var doc = Blocks.DocumentWithBlocks(out var block, out _);
        // The text host made in DocumentWithBlocks is gone by now, so the note's justification
        // cannot be checked.
        AssertPlantCard(CardTemplate.Parse(block, doc, UnitSystem.Millimeters), justificationKept: false);
        AssertPlantCard(CardTemplate.Parse(doc, block.Id, UnitSystem.Millimeters), justificationKept: false);

        var file = Blocks.FileWithBlocks();
        AssertPlantCard(CardTemplate.Parse(file, "Plant", UnitSystem.Millimeters));
        var id = file.AllInstanceDefinitions.FindName("__CARD__Plant").Id;
        var byId = CardTemplate.Parse(file, id, UnitSystem.Millimeters);
        AssertPlantCard(byId);
        Assert.Equal(id, byId.TemplateId);

        // A fresh Guid in the file name keeps parallel runs apart, and the finally block removes
        // the file even when an assertion fails.
        string path = Path.Combine(Path.GetTempPath(), $"telsazo-card-{Guid.NewGuid():N}.3dm");
        try
        {
            Assert.True(file.Write(path, 8));
            // After a write and a read the justification is not kept, so the note's alignment is
            // not checked here.
            AssertPlantCard(CardTemplate.ParseFromFile(path, "Plant", UnitSystem.Millimeters), justificationKept: false);
            AssertPlantCard(CardTemplate.ParseFromFile(path, id, UnitSystem.Millimeters), justificationKept: false);
        }
        finally { File.Delete(path); }

        // An unknown name, an unknown id and Guid.Empty each end in ArgumentException.
        Assert.Throws<ArgumentException>(() => CardTemplate.Parse(file, "Missing", UnitSystem.Millimeters));
        Assert.Throws<ArgumentException>(() => CardTemplate.Parse(doc, Guid.NewGuid(), UnitSystem.Millimeters));
        Assert.Throws<ArgumentException>(() => CardTemplate.Parse(file, Guid.Empty, UnitSystem.Millimeters));
    }

    [Fact]
    public void BindFillsTheSlotsItNamesAndCreateDefaultHasAnImageOverATitle()
    {
        var template = CardTemplate.Parse(Blocks.FileWithBlocks(), "Plant", UnitSystem.Millimeters);
        var photo = new ImageRef { Role = "photo" };
        var rows = new[] { new TableRow() };

        // The note is bound to an int, and the assertion below shows its Text stays null.
        var bound = CardTemplate.Bind(template, new Dictionary<string, object> { ["photo"] = photo, ["name"] = "Acacia", ["sizes"] = new SubTableBinding { Rows = rows, Spec = new RhinoTableSpec() }, ["note"] = 3 });

        // Binding shares the template's static geometry list and keeps each slot's id and bounds.
        Assert.Same(template.StaticGeometry, bound.StaticGeometry);
        Assert.Equal(template.Slots.Select(s => (s.Id, s.Bounds)), bound.Slots.Select(s => (s.Id, s.Bounds)));
        Assert.Same(photo, bound.Slots.OfType<ThumbnailSlot>().Single().Image);
        Assert.True(bound.Slots.OfType<ThumbnailSlot>().Single().NotchedCorners);
        Assert.Equal(new[] { "Acacia", null }, bound.Slots.OfType<TextSlot>().Select(s => s.Text));
        Assert.Same(rows, bound.Slots.OfType<SubTableSlot>().Single().Rows);
        // The template's own slots stay unfilled after Bind.
        Assert.Null(template.Slots.OfType<TextSlot>().First().Text);

        // The height is padding + image + padding + title + padding = 2 + 30 + 2 + 6 + 2 = 42.
        var card = CardTemplate.CreateDefault(new DefaultCardOptions { CardWidth = 50, ImageHeight = 30, TitleHeight = 6, Padding = 2 });
        Assert.Equal((50.0, 42.0), (card.Size.Width, card.Size.Height));
        Assert.Equal(new[] { "image", "title" }, card.Slots.Select(s => s.Id));
        // The title starts below the image and its padding (2 + 30 + 2 = 34) and ends at 34 + 6 =
        // 40.
        Assert.Equal((34.0, 40.0), (card.Slots[1].Bounds.Y.T0, card.Slots[1].Bounds.Y.T1));
        Assert.Equal(RhinoTableRuntimeContext.TableTextRole.CardTextTitle, ((TextSlot)card.Slots[1]).FontRole);
    }

    [Fact]
    public void CardCellRendersItsSlotsAndStaticGeometryIntoTheCell()
    {
        var file = Blocks.FileWithBlocks();
        using var f = new TableFixture(file);
        var template = CardTemplate.Parse(file, "Plant", UnitSystem.Millimeters);
        var sizes = Spec(Fixed(26));
        sizes.IncludeHeaderRow = false;
        var card = CardTemplate.Bind(template, new Dictionary<string, object>
        {
            ["photo"] = f.AddImage("photo", 100, 100),
            ["name"] = "Acacia",
            ["sizes"] = new SubTableBinding { Spec = sizes, Rows = new[] { Row(new TextCell { Text = "200 mm" }) } },
        });
        // A 62 wide column fits the 60 wide card. Header, table border and underline are turned
        // off, so every item comes from the card cell.
        var spec = Spec(Fixed(62));
        spec.IncludeHeaderRow = false;
        spec.DrawBorder = false;
        spec.UnderlineStyle = TableRowUnderline.None;

        var items = Items(f.Render(spec, Row(new CardCell { Card = card, DrawBorder = true })));
        string Layer(GeometryBase g) => f.LayerOf(items.Single(i => i.Geometry == g).Attributes);

        var curves = items.Select(i => i.Geometry).OfType<Curve>().ToList();
        // A card cell keeps its own (zero) padding: the card starts at the cell's corner.
        Assert.Equal(new BoundingBox(0, -40, 0, 60, 0, 0), Box(curves[0]));
        // The card border drawn by DrawBorder is the first curve, on the Border role layer.
        Assert.Equal("TELSAZO::Tables::Border", Layer(curves[0]));
        var brep = items.Select(i => i.Geometry).OfType<Brep>().Single();
        // A square 100 x 100 image is contained in the 26 x 28 photo slot as 26 x 26, centred in y
        // -2..-30, which gives -29..-3.
        Assert.Equal(new[] { 2.0, -29, 28, -3 }, new[] { Box(brep).Min.X, Box(brep).Min.Y, Box(brep).Max.X, Box(brep).Max.Y }.Select(v => Math.Round(v, 1)));
        // The notched corners cut four quarter circles of radius about 3, one full circle in all;
        // the sizes are shrunk by the 0.005 trim on each side.
        Assert.Equal(25.99 * 25.99 - Math.PI * 2.995 * 2.995, Area(brep), 1);
        var name = items.Select(i => i.Geometry).OfType<TextEntity>().First();
        // The name is right aligned, so its origin sits on the slot's right edge at x 58.
        Assert.Equal(("Acacia", 58.0), (name.PlainText, Math.Round(name.Plane.Origin.X, 6)));
        Assert.Equal("TELSAZO::Tables::Card::Title", Layer(name));
        var subTable = items.Select(i => i.Geometry).OfType<TextEntity>().Last();
        // The sub-table's one text starts one unit inside the sizes slot's top-left corner (32,
        // -20).
        Assert.Equal(("200 mm", 33.0, -21.0), (subTable.PlainText, Math.Round(subTable.Plane.Origin.X, 6), Math.Round(subTable.Plane.Origin.Y, 6)));

        // The outline keeps its template layer path and linetype name, resolved into the fixture's
        // document.
        var outline = curves.Single(c => Layer(c) == "Cards::Frame");
        Assert.Equal(new BoundingBox(0, -40, 0, 60, 0, 0), Box(outline));
        Assert.Equal("Dashed", f.Doc.Linetypes.FindIndex(items.Single(i => i.Geometry == outline).Attributes.LinetypeIndex)!.Name);
        var hatch = items.Select(i => i.Geometry).OfType<Hatch>().Single();
        Assert.Equal("Grass", f.Doc.HatchPatterns[hatch.PatternIndex].Name);
        // The Grass band at y 30..38 in the block sits at -10..-2 under the card top.
        Assert.Equal(new[] { 40.0, -10, 58, -2 }, new[] { Box(hatch).Min.X, Box(hatch).Min.Y, Box(hatch).Max.X, Box(hatch).Max.Y }.Select(v => Math.Round(v, 6)));
        Assert.Single(curves, c => Layer(c) == "TELSAZO::Tables::Divider");
    }
}

/// <summary>
/// Symbol templates keep only the visible geometry of a block and are moved so their box starts at
/// the origin.
/// </summary>
public class SymbolTemplateTests
{
    [Fact]
    public void ParsesTheBlockFromTheDocumentAFileAndADiskFileWithoutHiddenGeometry()
    {
        var doc = Blocks.DocumentWithBlocks(out _, out var tree);
        var fromDoc = SymbolTemplate.Parse(tree, doc, UnitSystem.Millimeters);
        // The box holds only what is shown: the line on the hidden layer is left out.
        Assert.Equal(("Tree", 10.0, 3), (fromDoc.Name, fromDoc.Size.Width, fromDoc.Geometry.Count));
        // The canopy circle at (15, 25) with radius 5 spans 10..20 by 20..30 and is moved to 0..10
        // by 0..10.
        Assert.Equal(new BoundingBox(0, 0, 0, 10, 10, 0), fromDoc.Geometry[0].Geometry.GetBoundingBox(true));

        var file = Blocks.FileWithBlocks();
        var fromFile = SymbolTemplate.Parse(file, "Tree", UnitSystem.Millimeters);
        Assert.Equal((10.0, 10.0, 3), (fromFile.Size.Width, fromFile.Size.Height, fromFile.Geometry.Count));
        Assert.Equal(new BoundingBox(0, 0, 0, 10, 10, 0), fromFile.Geometry[0].Geometry.GetBoundingBox(true));
        Assert.All(fromFile.Geometry, g => Assert.Equal(0, g.Attributes.LayerIndex));

        string path = Path.Combine(Path.GetTempPath(), $"telsazo-symbol-{Guid.NewGuid():N}.3dm");
        try
        {
            Assert.True(file.Write(path, 8));
            Assert.Equal(10.0, SymbolTemplate.ParseFromFile(path, "Tree", UnitSystem.Millimeters).Size.Width);
        }
        finally { File.Delete(path); }
        // A name with no block behind it throws ArgumentException.
        Assert.Throws<ArgumentException>(() => SymbolTemplate.Parse(file, "Shrub", UnitSystem.Millimeters));
    }

    [Fact]
    public void SymbolCellPlacesTheBlockByItsAlignmentWithItsBorder()
    {
        using var f = new TableFixture();
        var tree = SymbolTemplate.Parse(Blocks.FileWithBlocks(), "Tree", UnitSystem.Millimeters);
        // A 22 wide column with bottom alignment. With the right alignment and the 10 x 14 size
        // below, the 10 x 10 tree lands in the lower right of the cell.
        var column = Fixed(22);
        column.VerticalAlignment = CellVerticalAlignment.Bottom;
        var spec = Spec(column);
        spec.IncludeHeaderRow = false;
        spec.DrawBorder = false;
        spec.UnderlineStyle = TableRowUnderline.None;

        var items = Items(f.Render(spec,
            Row(new SymbolCell { Symbol = tree, DrawBorder = true, HorizontalAlignment = CellHorizontalAlignment.Right, Size = new Size2d { Width = 10, Height = 14 } })));

        // Four items: the border plus the three visible parts of the tree.
        Assert.Equal(4, items.Count);
        // The content runs from x 1 to 21, so right alignment puts the 10 wide tree at 11..21;
        // bottom alignment in the 14 high box puts it at -15..-5.
        Assert.Equal(new BoundingBox(11, -15, 0, 21, -5, 0), Box(items[0].Geometry));
        Assert.Equal("TELSAZO::Tables::Border", f.LayerOf(items[0].Attributes));
        Assert.Equal(new BoundingBox(11, -15, 0, 21, -5, 0), Box(items[1].Geometry));
        // The centre fill uses pattern index 0 in the block file, Solid, and resolves to the
        // document's Solid pattern by name.
        Assert.Equal("Solid", f.Doc.HatchPatterns[((Hatch)items[3].Geometry).PatternIndex].Name);
        // A symbol cell with no symbol draws nothing.
        Assert.Empty(f.Render(spec, Row(new SymbolCell())).Geometry);
    }
}
