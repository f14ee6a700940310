/*
 * Builds a millimetre document with one dimension style per text role except Unset, and passes
 * those styles, a template (empty unless one is supplied) and the fixture itself to a
 * RhinoTableRuntimeContext. The fixture serves as the image resolver and the asset workspace.
 * Images registered with AddImage are returned by GetImage when a render asks for them by role.
 * GetPath resolves files under a private temp folder, which Dispose deletes. Static helpers build
 * specs, fixed columns and rows, and pair rendered geometry with its attributes for assertions.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using SkiaSharp;
using TELSAZO.Common.RhinoTables.Graphics;
using TextRole = TELSAZO.Common.RhinoTables.RhinoTableRuntimeContext.TableTextRole;

// Rhino drives its documents and native geometry from one thread; so do these tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELSAZO.Common.RhinoTables.Tests;

/// <summary>A document of the Rhino stand-in with a text style per role, the caller's image store and asset folder.</summary>
public sealed class TableFixture : IImageAssetResolver, IRhinoTableAssetWorkspace, IDisposable
{
    /// <summary>
    /// Keyed by image role alone, so a second AddImage with the same role replaces the first
    /// payload.
    /// </summary>
    private readonly Dictionary<string, ImageAssetPayload> _images = new();

    /// <summary>
    /// When withImages is false, both the image resolver and the workspace are passed as null. The
    /// workspace is this fixture only when both flags are true.
    /// </summary>
    public TableFixture(File3dm? template = null, IRhinoTableAttributesOverrideProvider? overrides = null, bool withImages = true, bool withWorkspace = true)
    {
        Template = template ?? new File3dm();
        var styles = new Dictionary<TextRole, DimensionStyle>();
        // Each style is named after its role and fetched back through the index that Add returns.
        foreach (var role in Enum.GetValues<TextRole>().Where(r => r != TextRole.Unset))
            styles[role] = Doc.DimStyles[Doc.DimStyles.Add(role.ToString())];
        Context = new RhinoTableRuntimeContext(Doc, Template, styles, UnitSystem.Millimeters, 1.0, 2.5,
            new DefaultGraphicStyleResolver(Template), withImages ? this : null!, withImages && withWorkspace ? this : null!,
            new RhinoTableDebugOptions(), overrides);
    }

    public RhinoDoc Doc { get; } = new() { ModelUnitSystem = UnitSystem.Millimeters };
    public File3dm Template { get; }
    public RhinoTableRuntimeContext Context { get; }
    /// <summary>
    /// Every fixture gets its own prefixed temp folder, so files written by one test never meet
    /// another's.
    /// </summary>
    public string RootFolder { get; } = Directory.CreateTempSubdirectory("telsazo-tables-").FullName;

    public string GetPath(string relativePath)
    {
        string path = Path.Combine(RootFolder, relativePath);
        // Missing parent folders are created first, so a relative path such as "a/b/c.png" can be
        // written to straight away.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        return path;
    }

    /// <summary>
    /// Owner type and id play no part; matching is by role only, and a role that was never added
    /// gives null.
    /// </summary>
    public ImageAssetPayload? GetImage(ImageRef imageRef) => _images.GetValueOrDefault(imageRef.Role ?? "");

    /// <summary>Stores a PNG of the given pixel size under an image ref of that role.</summary>
    public ImageRef AddImage(string role, int width, int height, byte[]? bytes = null)
    {
        // Without caller bytes, a PNG is made whose red and green channels are the width and
        // height cast to byte, so different sizes give different pixels.
        if (bytes is null)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(new SKColor((byte)width, (byte)height, 90));
            bytes = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }
        // The content hash is built from size and role only, so two calls with the same size and
        // role give equal hashes even when their bytes differ.
        _images[role] = new ImageAssetPayload(Guid.NewGuid(), bytes, "image/png", contentHash: $"hash{width}x{height}{role}");
        // All refs share one owner type and id; only the role tells them apart.
        return new ImageRef { OwnerType = "Plant", OwnerId = 1, Role = role };
    }

    public RhinoTableRenderResult Render(RhinoTableSpec spec, params TableRow[] rows) => RhinoTable.Render(spec, rows, Context);

    public string LayerOf(ObjectAttributes attributes) => Doc.Layers[attributes.LayerIndex].FullPath;

    public static RhinoTableSpec Spec(params TableColumn[] columns)
    {
        // MinTableWidth 0 lets columns keep their own widths, and a padding of 1 on every side
        // gives the known offsets the render tests check, such as a header height of 2.
        var spec = new RhinoTableSpec { MinTableWidth = 0, CellPadding = new CellPadding(1) };
        spec.TableColumns.AddRange(columns);
        return spec;
    }

    /// <summary>
    /// The key also becomes the default header text, so a header row shows "c" unless a key is
    /// given.
    /// </summary>
    public static TableColumn Fixed(double width, string key = "c") => new() { ColumnKey = key, DefaultHeaderText = key, WidthMode = ColumnWidthMode.Fixed, DeclaredWidth = width };

    public static TableRow Row(params TableCell[] cells) => new() { Cells = cells.ToList() };

    /// <summary>
    /// Pairs geometry and attributes by index; the list is as long as the shorter of the two.
    /// </summary>
    public static List<(GeometryBase Geometry, ObjectAttributes Attributes)> Items(RhinoTableRenderResult result)
        => result.Geometry.Zip(result.Attributes).ToList();

    public static BoundingBox Box(GeometryBase geometry) => geometry.GetBoundingBox(true);

    /// <summary>
    /// The cast throws for anything that is not a Brep, and the null-forgiving operator assumes the
    /// area computation succeeds.
    /// </summary>
    public static double Area(GeometryBase geometry) => AreaMassProperties.Compute((Brep)geometry)!.Area;

    /// <summary>
    /// Deletes the folder recursively, including everything written through GetPath.
    /// </summary>
    public void Dispose() => Directory.Delete(RootFolder, true);
}
