// Renders tables with TELSAZO.Common.RhinoTables into a document of the Rhino stand-in and
// prints what was rendered. The host's part (document, text styles, runtime context) is done here.
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using TELSAZO.Common.RhinoTables;
using TELSAZO.Common.RhinoTables.Graphics;
using TELSAZO.Common.RhinoTables.Runtime;
using TextRole = TELSAZO.Common.RhinoTables.RhinoTableRuntimeContext.TableTextRole;

var doc = new RhinoDoc { ModelUnitSystem = UnitSystem.Millimeters };

// A template with a hatch pattern and a layer whose colour the table's layers copy.
var template = new File3dm();
template.AllHatchPatterns.Add(new HatchPattern { Name = "Grid", FillType = HatchPatternFillType.Lines });
template.AllLayers.Add(new Layer { Name = "TELSAZO" });
template.AllLayers.Add(new Layer { Name = "Tables", ParentLayerId = template.AllLayers.FindIndex(0).Id });
template.AllLayers.Add(new Layer { Name = "Border", ParentLayerId = template.AllLayers.FindIndex(1).Id, Color = System.Drawing.Color.DarkRed });

var dimStyles = new Dictionary<TextRole, DimensionStyle>();
foreach (var role in new[] { TextRole.Data, TextRole.Header, TextRole.TableTitle, TextRole.TableDescription })
{
    var style = doc.DimStyles[doc.DimStyles.Add(role.ToString())];
    style.TextHeight = role == TextRole.TableTitle ? 5 : 2.5;
    dimStyles[role] = style;
}
var context = new RhinoTableRuntimeContext(doc, template, dimStyles, doc.ModelUnitSystem, 1.0, 2.5,
    new DefaultGraphicStyleResolver(template), null!, null!, new RhinoTableDebugOptions());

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

var placer = new RhinoTableGridPlacer(Plane.WorldXY) { Columns = 2, ColumnGutter = 10 };
for (int i = 0; i < 2; i++)
{
    var result = RhinoTable.Render(Spec(placer.NextCardOrigin()), rows, context);
    Console.WriteLine($"Table {i + 1}: {result.Geometry.Count} items, bounds {Box(result.Bounds)}, warnings: {(result.Warnings.Count == 0 ? "none" : string.Join("; ", result.Warnings))}");
    for (int j = 0; j < result.Geometry.Count; j++)
    {
        var geometry = result.Geometry[j];
        string where = geometry is TextEntity text
            ? $"Text \"{text.PlainText}\" at ({text.Plane.Origin.X:0.##}, {text.Plane.Origin.Y:0.##})"
            : $"{geometry.ObjectType} {Box(geometry.GetBoundingBox(true))}";
        Console.WriteLine($"  {doc.Layers[result.Attributes[j].LayerIndex].FullPath,-34} {where}");
    }
    placer.Place(result);
}
placer.FlushRow();
Console.WriteLine($"Placed: {placer.Geometry.Count} items, total bounds {Box(placer.TotalBounds)}, next origin {placer.NextCardOrigin().Origin}");
var border = doc.Layers[doc.Layers.FindByFullPath("TELSAZO::Tables::Border", -1)];
Console.WriteLine($"Border layer colour copied from the template: {border.Color.Name}");

static string Box(BoundingBox b) => b.IsValid ? $"({b.Min.X:0.##}, {b.Min.Y:0.##}) to ({b.Max.X:0.##}, {b.Max.Y:0.##})" : "empty";
