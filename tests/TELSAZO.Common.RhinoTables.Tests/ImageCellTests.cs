/*
 * Tests that an image cell draws its picture as a trimmed Brep on the Image layer, with one
 * material per distinct image, a bitmap file under the workspace's images folder or the temp
 * folder, and an optional frame border on the Border layer. RenderImage puts one cell in a bare 32
 * wide table so box coordinates can be checked directly. Failures, such as a missing payload or
 * bytes that cannot be decoded, draw nothing and add a warning. A fixture without images gives a
 * single blank text instead.
 */
using Rhino.DocObjects;
using Rhino.Geometry;
using static TELSAZO.Common.RhinoTables.Tests.TableFixture;

namespace TELSAZO.Common.RhinoTables.Tests;

public class ImageCellTests
{
    private const double Tol = 0.005; // the picture frame trims sit 5 x the document tolerance inside

    /// <summary>One image cell in a 32 wide column with padding 1: its box is 30 x 20 from (1, -1) down.</summary>
    private static List<(GeometryBase Geometry, ObjectAttributes Attributes)> RenderImage(TableFixture f, ImageCell cell, double height = 20)
    {
        var spec = Spec(Fixed(32));
        spec.IncludeHeaderRow = false;
        spec.DrawBorder = false;
        spec.UnderlineStyle = TableRowUnderline.None;
        // ??= keeps a size the caller set; otherwise the box is 30 x height.
        cell.Size ??= new Size2d { Width = 30, Height = height };
        return Items(f.Render(spec, Row(cell)));
    }

    /// <summary>
    /// Rounding to two places absorbs the small trim at the edges.
    /// </summary>
    private static double[] Corners(GeometryBase g) => new[] { Box(g).Min.X, Box(g).Min.Y, Box(g).Max.X, Box(g).Max.Y }.Select(v => Math.Round(v, 2)).ToArray();

    /// <summary>
    /// Contain fits 300 x 100 into 30 x 20 at a scale of 0.1, giving 30 x 10 centred on y -11, so
    /// -16..-6. A tall 100 x 300 image gives 20 high by 20 / 3 wide, centred on x 16, so
    /// 12.67..19.33. Stretch and Cover fill the whole box.
    /// </summary>
    [Theory]
    [InlineData(ImageCell.ImageFit.Contain, 300, 100, 30 * 10, new[] { 1.0, -16, 31, -6 })]
    [InlineData(ImageCell.ImageFit.Stretch, 300, 100, 30 * 20, new[] { 1.0, -21, 31, -1 })]
    [InlineData(ImageCell.ImageFit.Cover, 300, 100, 30 * 20, new[] { 1.0, -21, 31, -1 })]
    [InlineData(ImageCell.ImageFit.Cover, 100, 300, 30 * 20, new[] { 1.0, -21, 31, -1 })]
    [InlineData(ImageCell.ImageFit.Contain, 100, 300, 20.0 / 3 * 20, new[] { 12.67, -21, 19.33, -1 })]
    public void ImageIsFittedInItsBoxAsAPictureFrame(ImageCell.ImageFit fit, int width, int height, double area, double[] corners)
    {
        using var f = new TableFixture();
        var image = f.AddImage("photo", width, height);

        var (brep, attributes) = Assert.Single(RenderImage(f, new ImageCell { ImageRef = image, Fit = fit }));

        Assert.Equal(area, Area(brep), 1);
        Assert.Equal(corners, Corners(brep));
        Assert.Equal("TELSAZO::Tables::Image", f.LayerOf(attributes));
        var material = f.Doc.Materials[attributes.MaterialIndex];
        // The material and the texture file are named from the image as the fixture registers it,
        // and the file lands in the workspace's images folder.
        Assert.Equal($"TELSAZO_PFIMG_hash{width}x{height}p", material.Name);
        Assert.Equal(Path.Combine(f.RootFolder, "images", $"hash{width}x{height}photo.png"), material.GetBitmapTexture().FileName);
        Assert.Equal(ObjectMaterialSource.MaterialFromObject, attributes.MaterialSource);
    }

    [Fact]
    public void FrameShapesTrimTheImageAndTheFrameBorderFollowsThem()
    {
        using var f = new TableFixture();
        var square = f.AddImage("square", 100, 100);
        // The square is contained as 20 x 20; each trim moves edges in by Tol, so the side shrinks
        // by 2 Tol and the corner radius by Tol.
        double r = 4 - Tol, side = 20 - 2 * Tol;

        var circle = RenderImage(f, new ImageCell { ImageRef = square, Frame = ImageCell.FrameShape.Circle, FrameThickness = 0.3 });
        var rounded = RenderImage(f, new ImageCell { ImageRef = square, CornerRadius = 4 });
        var notched = RenderImage(f, new ImageCell { ImageRef = square, CornerRadius = 4, NotchedCorners = true });
        var rect = RenderImage(f, new ImageCell { ImageRef = square, Frame = ImageCell.FrameShape.Rect, FrameThickness = 0.3, FrameInset = 1 });

        Assert.Equal(Math.PI * (10 - Tol) * (10 - Tol), Area(circle[0].Geometry), 1);
        // Rounded corners remove (4 - π) r² in all, the square corners outside the quarter
        // circles; notched corners remove the quarter circles themselves, π r² in all.
        Assert.Equal(side * side - (4 - Math.PI) * r * r, Area(rounded[0].Geometry), 1);
        Assert.Equal(side * side - Math.PI * r * r, Area(notched[0].Geometry), 1);
        // FrameInset 1 pulls the 20 x 20 image in by 1 on each side, to 18 x 18.
        Assert.Equal(18 * 18, Area(rect[0].Geometry), 1);

        // The border follows the image box (20 x 20 centred at x 16), not the 30 x 20 cell box;
        // the rect border is inset by 1 as well.
        Assert.Equal(new[] { 6.0, -21, 26, -1 }, Corners(circle[1].Geometry));
        Assert.Equal(new[] { 7.0, -20, 25, -2 }, Corners(rect[1].Geometry));
        Assert.All(new[] { circle[1], rect[1] }, b => Assert.Equal(("TELSAZO::Tables::Border", System.Drawing.Color.Black.ToArgb()), (f.LayerOf(b.Attributes), b.Attributes.ObjectColor.ToArgb())));
        // Rounding without a Frame draws no border, only the image.
        Assert.Single(rounded);

        // Cover crops a wide image to its 30 x 20 box: the corners and the frame border follow the box.
        var wide = f.AddImage("wide", 300, 100);
        var coverRounded = RenderImage(f, new ImageCell { ImageRef = wide, Fit = ImageCell.ImageFit.Cover, CornerRadius = 4 });
        var coverRect = RenderImage(f, new ImageCell { ImageRef = wide, Fit = ImageCell.ImageFit.Cover, Frame = ImageCell.FrameShape.Rect, FrameThickness = 0.3 });
        Assert.Equal((30 - 2 * Tol) * side - (4 - Math.PI) * r * r, Area(coverRounded[0].Geometry), 1);
        Assert.Equal(new[] { 1.0, -21, 31, -1 }, Corners(coverRect[1].Geometry));
    }

    [Fact]
    public void OneMaterialAndOneFileServeEveryCellOfTheSameImage()
    {
        using var f = new TableFixture();
        var first = f.AddImage("a", 40, 40);
        var other = f.AddImage("b", 50, 40);
        var spec = Spec(Fixed(20), Fixed(20), Fixed(20));
        spec.IncludeHeaderRow = false;

        var images = Items(f.Render(spec, Row(new ImageCell { ImageRef = first, Size = new Size2d { Width = 10, Height = 10 } },
            new ImageCell { ImageRef = first, Size = new Size2d { Width = 10, Height = 10 } },
            new ImageCell { ImageRef = other, Size = new Size2d { Width = 10, Height = 10 } }))).Where(i => i.Geometry is Brep).ToList();

        Assert.Equal(images[0].Attributes.MaterialIndex, images[1].Attributes.MaterialIndex);
        Assert.NotEqual(images[0].Attributes.MaterialIndex, images[2].Attributes.MaterialIndex);
        Assert.Equal(2, Directory.GetFiles(Path.Combine(f.RootFolder, "images")).Length);
        Assert.Equal(2, f.Context.ImageMaterialIndexByHash.Count);

        using var noWorkspace = new TableFixture(withWorkspace: false);
        var image = RenderImage(noWorkspace, new ImageCell { ImageRef = noWorkspace.AddImage("t", 30, 31) })[0];
        // Without a workspace the bitmap goes under the temp folder in TELSAZO_RhinoTables/Images.
        Assert.Equal(Path.Combine(Path.GetTempPath(), "TELSAZO_RhinoTables", "Images", "hash30x31t.png"),
            noWorkspace.Doc.Materials[image.Attributes.MaterialIndex].GetBitmapTexture().FileName);
    }

    [Fact]
    public void MissingOrUndecodableImagesEndInWarningsAndNoResolverInEmptyText()
    {
        using var f = new TableFixture();
        var broken = f.AddImage("broken", 0, 0, bytes: new byte[] { 1, 2, 3 });

        // A missing payload and an undecodable one each add one warning; an ImageCell with no
        // ImageRef draws nothing and adds none, so the count is 2.
        Assert.Empty(RenderImage(f, new ImageCell { ImageRef = new ImageRef { OwnerType = "Plant", OwnerId = 9, Role = "none" } }));
        Assert.Empty(RenderImage(f, new ImageCell { ImageRef = broken }));
        Assert.Empty(RenderImage(f, new ImageCell()));
        Assert.Equal(2, f.Context.Warnings.Count);
        Assert.Equal("ImageCell: missing image payload for Plant:9 (none)", f.Context.Warnings[0]);
        Assert.StartsWith("ImageCell: failed to decode image for Plant:1 (broken)", f.Context.Warnings[1]);

        using var noImages = new TableFixture(withImages: false);
        // With no image resolver the cell draws a single blank text.
        var item = Assert.Single(RenderImage(noImages, new ImageCell { ImageRef = broken }));
        Assert.Equal(" ", Assert.IsType<TextEntity>(item.Geometry).PlainText);
    }
}
