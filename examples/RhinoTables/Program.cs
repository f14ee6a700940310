// Renders tables with TELSAZO.Common.RhinoTables into a document of the Rhino stand-in and
// prints what was rendered. The host's part (document, text styles, runtime context) is done here.
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using TELSAZO.Common.RhinoTables;
using SkiaSharp;
using TELSAZO.Common.RhinoTables.Cards;
using TELSAZO.Common.RhinoTables.Graphics;
using TELSAZO.Common.RhinoTables.Runtime;
using TELSAZO.Common.RhinoTables.Symbols;
using TextRole = TELSAZO.Common.RhinoTables.RhinoTableRuntimeContext.TableTextRole;

// All sizes below, such as widths, text heights and cell sizes, are in millimetres.
var doc = new RhinoDoc { ModelUnitSystem = UnitSystem.Millimeters };

// A template with a hatch pattern and a layer whose colour the table's layers copy.
var template = new File3dm();
template.AllHatchPatterns.Add(new HatchPattern { Name = "Grid", FillType = HatchPatternFillType.Lines });
template.AllLayers.Add(new Layer { Name = "TELSAZO" });
// FindIndex(0) and FindIndex(1) are the layers just added, so the tree is TELSAZO > Tables >
// Border. Reordering these Add calls breaks the parent links.
template.AllLayers.Add(new Layer { Name = "Tables", ParentLayerId = template.AllLayers.FindIndex(0).Id });
template.AllLayers.Add(new Layer { Name = "Border", ParentLayerId = template.AllLayers.FindIndex(1).Id, Color = System.Drawing.Color.DarkRed });

var dimStyles = new Dictionary<TextRole, DimensionStyle>();
// Every role except Unset gets its own dimension style. Titles get a text height of 5 and
// everything else 2.5.
foreach (var role in Enum.GetValues<TextRole>().Where(r => r != TextRole.Unset))
{
    var style = doc.DimStyles[doc.DimStyles.Add(role.ToString())];
    style.TextHeight = role == TextRole.TableTitle ? 5 : 2.5;
    dimStyles[role] = style;
}
// The caller hands in where images come from and where rendered assets go.
string assets = Directory.CreateTempSubdirectory("telsazo-assets-").FullName;
var images = new ImageStore();
var context = new RhinoTableRuntimeContext(doc, template, dimStyles, doc.ModelUnitSystem, 1.0, 2.5,
    new DefaultGraphicStyleResolver(template), images, new AssetFolder(assets), new RhinoTableDebugOptions());

RhinoTableSpec Spec(Plane plane) => new()
{
    IncludeTitle = true,
    TableName = "Planting schedule",
    IncludeDescription = true,
    TableDescription = "Stage 1, front garden",
    MinTableWidth = 120,
    RenderPlane = SerializablePlane.FromPlane(plane),
    TableColumns =
    {
        new TableColumn { ColumnKey = "code", DefaultHeaderText = "Code", WidthMode = ColumnWidthMode.Auto },
        new TableColumn { ColumnKey = "name", DefaultHeaderText = "Plant", WidthMode = ColumnWidthMode.Fill },
        new TableColumn { ColumnKey = "symbol", DefaultHeaderText = "Symbol", WidthMode = ColumnWidthMode.Fixed, DeclaredWidth = 15, HorizontalAlignment = CellHorizontalAlignment.Center },
        new TableColumn { ColumnKey = "swatch", DefaultHeaderText = "Swatch", WidthMode = ColumnWidthMode.Fixed, DeclaredWidth = 20 },
    },
};

// The cell order must follow the Spec column order: code, name, symbol, swatch.
TableRow Row(string code, string name, LineSymbolType symbol, string hatch) => new()
{
    Cells =
    {
        new TextCell { Text = code },
        new TextCell { Text = name },
        new LineSymbolCell { Symbol = symbol, Size = new Size2d { Width = 6, Height = 6 } },
        new HatchCell { StyleKey = hatch, BoundaryLayerPath = "TELSAZO::Tables::Swatch Outline", Size = new Size2d { Width = 16, Height = 6 } },
    },
};

var rows = new List<TableRow>
{
    Row("AC", "Acacia cognata", LineSymbolType.Circle, "Grid"),
    Row("BA", "Banksia integrifolia", LineSymbolType.Triangle, "Solid"),
    Row("LO", "Lomandra longifolia", LineSymbolType.XCross, "Grid"),
};

// With 2 columns and a gutter of 10, the two tables share one row.
var placer = new RhinoTableGridPlacer(Plane.WorldXY) { Columns = 2, ColumnGutter = 10 };
for (int i = 0; i < 2; i++)
{
    // Each table is rendered at the placer's next origin and only then placed, so the next origin
    // accounts for it.
    var result = RhinoTable.Render(Spec(placer.NextCardOrigin()), rows, context);
    Print($"Table {i + 1}", result);
    placer.Place(result);
}
placer.FlushRow();
Console.WriteLine($"Placed: {placer.Geometry.Count} items, total bounds {Box(placer.TotalBounds)}, next origin {placer.NextCardOrigin().Origin}");
// FindByFullPath returns -1 when the path is absent. This line expects the render to have created
// the Border layer.
var border = doc.Layers[doc.Layers.FindByFullPath("TELSAZO::Tables::Border", -1)];
Console.WriteLine($"Border layer colour copied from the template: {border.Color.Name}");

// An image, a card and a symbol in one table.
var photo = new ImageRef { OwnerType = "Plant", OwnerId = 1, Role = "photo" };
// A 300x200 single-colour PNG, stored under the photo's owner type, owner id and role.
images.Add(photo, 300, 200, SKColors.ForestGreen);
var card = CardTemplate.Bind(CardTemplate.CreateDefault(), new Dictionary<string, object> { ["image"] = photo, ["title"] = "Acacia cognata" });

string blockFile = Path.Combine(assets, "symbols.3dm");
var symbols = new File3dm();
symbols.AllInstanceDefinitions.Add("Tree", "canopy and trunk", Point3d.Origin,
    new GeometryBase[] { new Circle(new Point3d(5, 5, 0), 5).ToNurbsCurve(), new LineCurve(new Point3d(5, 0, 0), new Point3d(5, 10, 0)) },
    new[] { new ObjectAttributes(), new ObjectAttributes() });
symbols.Write(blockFile, 8);
// Reads the "Tree" block back from the file just written, in millimetres.
var tree = SymbolTemplate.ParseFromFile(blockFile, "Tree", UnitSystem.Millimeters);

var mixed = new RhinoTableSpec
{
    MinTableWidth = 0,
    RenderPlane = SerializablePlane.FromPlane(new Plane(new Point3d(0, -60, 0), Vector3d.XAxis, Vector3d.YAxis)),
    TableColumns =
    {
        new TableColumn { ColumnKey = "photo", DefaultHeaderText = "Photo", WidthMode = ColumnWidthMode.Fixed, DeclaredWidth = 30 },
        new TableColumn { ColumnKey = "card", DefaultHeaderText = "Card", WidthMode = ColumnWidthMode.Fixed, DeclaredWidth = 64 },
        new TableColumn { ColumnKey = "symbol", DefaultHeaderText = "Symbol", WidthMode = ColumnWidthMode.Fixed, DeclaredWidth = 20 },
    },
};
// The second row has only one cell. Its image ref (owner id 2) was never added to the store, so
// GetImage returns null for it.
var mixedRows = new List<TableRow>
{
    new() { Cells = {
        new ImageCell { ImageRef = photo, Size = new Size2d { Width = 27, Height = 27 }, Fit = ImageCell.ImageFit.Cover, Frame = ImageCell.FrameShape.Circle, FrameThickness = 0.5 },
        new CardCell { Card = card, DrawBorder = true },
        new SymbolCell { Symbol = tree, DrawBorder = true, HorizontalAlignment = CellHorizontalAlignment.Center } } },
    new() { Cells = { new ImageCell { ImageRef = new ImageRef { OwnerType = "Plant", OwnerId = 2, Role = "photo" } } } },
};
Print("Image, card and symbol table", RhinoTable.Render(mixed, mixedRows, context));
Console.WriteLine("Context warnings: " + string.Join("; ", context.Warnings));

void Print(string title, RhinoTableRenderResult result)
{
    Console.WriteLine($"{title}: {result.Geometry.Count} items, bounds {Box(result.Bounds)}, warnings: {(result.Warnings.Count == 0 ? "none" : string.Join("; ", result.Warnings))}");
    for (int j = 0; j < result.Geometry.Count; j++)
    {
        // Geometry and Attributes are parallel lists read at the same index.
        var (geometry, attributes) = (result.Geometry[j], result.Attributes[j]);
        string what = geometry switch
        {
            TextEntity text => $"Text \"{text.PlainText}\" at ({text.Plane.Origin.X:0.##}, {text.Plane.Origin.Y:0.##})",
            Brep brep => $"Brep {Box(brep.GetBoundingBox(true))}, area {AreaMassProperties.Compute(brep)?.Area:0.##}, material \"{doc.Materials[attributes.MaterialIndex].Name}\""
                         + $" textured with {Path.GetFileName(doc.Materials[attributes.MaterialIndex].GetBitmapTexture()?.FileName)}",
            _ => $"{geometry.ObjectType} {Box(geometry.GetBoundingBox(true))}",
        };
        Console.WriteLine($"  {doc.Layers[attributes.LayerIndex].FullPath,-34} {what}");
    }
}

// An invalid box, such as the bounds of nothing, prints as "empty".
static string Box(BoundingBox b) => b.IsValid ? $"({b.Min.X:0.##}, {b.Min.Y:0.##}) to ({b.Max.X:0.##}, {b.Max.Y:0.##})" : "empty";

/// <summary>Images kept in memory as PNG bytes, as the product's image store would hand them over.</summary>
sealed class ImageStore : IImageAssetResolver
{
    /// <summary>
    /// Keyed by owner type, owner id and role. Adding the same key again replaces the earlier
    /// image.
    /// </summary>
    private readonly Dictionary<(string?, int?, string?), ImageAssetPayload> _images = new();

    public void Add(ImageRef imageRef, int width, int height, SKColor colour)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(colour);
        using var image = SKImage.FromBitmap(bitmap);
        using var encoded = image.Encode(SKEncodedImageFormat.Png, 100);
        var bytes = encoded.ToArray();
        // Each Add gets a new Guid. The content hash is the SHA-256 of the PNG bytes in hex.
        _images[(imageRef.OwnerType, imageRef.OwnerId, imageRef.Role)] = new ImageAssetPayload(Guid.NewGuid(), bytes, "image/png",
            contentHash: Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes)));
    }

    public ImageAssetPayload? GetImage(ImageRef imageRef) => _images.GetValueOrDefault((imageRef.OwnerType, imageRef.OwnerId, imageRef.Role));
}

/// <summary>A folder for the rendered assets.</summary>
sealed class AssetFolder(string root) : IRhinoTableAssetWorkspace
{
    public string RootFolder => root;

    public string GetPath(string relativePath)
    {
        string path = Path.Combine(root, relativePath);
        // Parent folders are created on every call, so nested relative paths can be written
        // straight away.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        return path;
    }
}
