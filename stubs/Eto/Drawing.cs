// Plain stand-in for Eto.Drawing (not served here): the members that TELSAZO calls.
// Bitmaps, PNG/JPEG decoding, PNG encoding, drawing and text measuring go through SkiaSharp.
using System.Reflection;
using SkiaSharp;

namespace Eto.Drawing;

public readonly record struct Color(float R, float G, float B, float A = 1f)
{
    public static Color FromArgb(int red, int green, int blue, int alpha = 255)
        => new(red / 255f, green / 255f, blue / 255f, alpha / 255f);

    internal SKColor ToSk() => new((byte)(R * 255), (byte)(G * 255), (byte)(B * 255), (byte)(A * 255));

    public override string ToString() => ToSk().ToString();
}

public static class Colors
{
    public static Color White => Color.FromArgb(255, 255, 255);
    public static Color Black => Color.FromArgb(0, 0, 0);
    public static Color Gray => Color.FromArgb(128, 128, 128);
    public static Color DarkGray => Color.FromArgb(169, 169, 169);
    public static Color LightGrey => Color.FromArgb(211, 211, 211);
    public static Color DeepSkyBlue => Color.FromArgb(0, 191, 255);
    public static Color Transparent => Color.FromArgb(255, 255, 255, 0);
}

public static class SystemColors
{
    public static Color ControlText => Colors.Black;
}

public readonly record struct Size(int Width, int Height)
{
    public static readonly Size Empty = new(0, 0);
    public static Size Round(SizeF size) => new((int)Math.Round(size.Width), (int)Math.Round(size.Height));
}

public readonly record struct SizeF(float Width, float Height);

public readonly record struct Point(int X, int Y)
{
    public static readonly Point Empty = new(0, 0);
}

public readonly record struct Rectangle(int X, int Y, int Width, int Height);

public readonly record struct RectangleF(float X, float Y, float Width, float Height);

public readonly record struct Padding(int Left, int Top, int Right, int Bottom)
{
    public static readonly Padding Empty = new(0);
    public Padding(int all) : this(all, all, all, all) { }
    public Padding(int horizontal, int vertical) : this(horizontal, vertical, horizontal, vertical) { }
}

public enum PixelFormat { Format32bppRgba }

public enum ImageFormat { Png }

public abstract class Image : IDisposable
{
    public abstract Size Size { get; }
    public int Width => Size.Width;
    public int Height => Size.Height;
    internal abstract SKBitmap Pixels { get; }
    public virtual void Dispose() { }
}

public class Bitmap : Image
{
    private readonly SKBitmap _bitmap;

    private Bitmap(SKBitmap? bitmap) => _bitmap = bitmap ?? throw new ArgumentException("The data is not an image that can be decoded.");
    public Bitmap(string fileName) : this(SKBitmap.Decode(fileName)) { }
    public Bitmap(byte[] bytes) : this(SKBitmap.Decode(bytes)) { }
    public Bitmap(Stream stream) : this(SKBitmap.Decode(stream)) { }
    public Bitmap(int width, int height, PixelFormat format)
        : this(new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul)) { }

    public override Size Size => new(_bitmap.Width, _bitmap.Height);
    internal override SKBitmap Pixels => _bitmap;

    public Bitmap Clone(Rectangle rectangle)
    {
        var copy = new Bitmap(rectangle.Width, rectangle.Height, PixelFormat.Format32bppRgba);
        using var canvas = new SKCanvas(copy._bitmap);
        canvas.DrawBitmap(_bitmap, SKRect.Create(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height),
            SKRect.Create(0, 0, rectangle.Width, rectangle.Height));
        return copy;
    }

    /// <summary>
    /// The format argument is ignored and PNG is always written, whereas Eto encodes in the
    /// requested format.
    /// </summary>
    public void Save(Stream stream, ImageFormat format)
    {
        using var image = SKImage.FromBitmap(_bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        data.SaveTo(stream);
    }

    public override void Dispose() => _bitmap.Dispose();
}

public sealed class IconFrame
{
    public IconFrame(float scale, Bitmap bitmap) { Scale = scale; Bitmap = bitmap; }
    public float Scale { get; }
    public Bitmap Bitmap { get; }
    public Size PixelSize => Bitmap.Size;
}

public class Icon : Image
{
    public Icon(params IconFrame[] frames) => Frames = frames;
    public IEnumerable<IconFrame> Frames { get; }
    private IconFrame Largest => Frames.OrderByDescending(f => f.PixelSize.Width).First();
    public override Size Size => Largest.PixelSize;
    internal override SKBitmap Pixels => Largest.Bitmap.Pixels;

    /// <summary>
    /// Loads the resource as a single frame at scale 1, whereas Eto reads every image size stored
    /// in an icon resource.
    /// </summary>
    public static Icon FromResource(string resourceName, Assembly assembly)
    {
        using var stream = assembly.GetManifestResourceStream(resourceName)
            ?? throw new ArgumentException($"Resource '{resourceName}' not found in {assembly.GetName().Name}.");
        return new Icon(new IconFrame(1f, new Bitmap(stream)));
    }
}

[Flags] public enum FontStyle { None = 0, Bold = 1, Italic = 2 }

[Flags] public enum FontDecoration { None = 0, Underline = 1, Strikethrough = 2 }

public enum SystemFont { Default, Bold, Label }

public sealed class FontFamily
{
    public FontFamily(string name) => Name = name;
    public string Name { get; }
}

public sealed class Font
{
    public Font(FontFamily family, float size, FontStyle style = FontStyle.None, FontDecoration decoration = FontDecoration.None)
    {
        FamilyName = family.Name;
        Size = size;
        FontStyle = style;
        FontDecoration = decoration;
    }

    /// <summary>
    /// Every system font here uses the sans-serif family and only Bold changes the style, whereas
    /// Eto takes the platform's own font for each SystemFont.
    /// </summary>
    public Font(SystemFont systemFont, float size, FontDecoration decoration = FontDecoration.None)
        : this(new FontFamily("sans-serif"), size, systemFont == SystemFont.Bold ? FontStyle.Bold : FontStyle.None, decoration) { }

    public string FamilyName { get; }
    public float Size { get; }
    public FontStyle FontStyle { get; }
    public FontDecoration FontDecoration { get; }

    internal SKFont ToSk() => new(SKTypeface.FromFamilyName(FamilyName,
        FontStyle.HasFlag(FontStyle.Bold) ? SKFontStyle.Bold : SKFontStyle.Normal), Size);

    internal SizeF Measure(string text)
    {
        using var font = ToSk();
        return new SizeF(font.MeasureText(text ?? string.Empty), font.Spacing);
    }
}

public static class SystemFonts
{
    public static Font Label(float size) => new(SystemFont.Label, size);
}

/// <summary>Draws on a bitmap through a SkiaSharp canvas.</summary>
public sealed class Graphics : IDisposable
{
    private readonly SKCanvas _canvas;

    public Graphics(Bitmap image) => _canvas = new SKCanvas(image.Pixels);

    public void DrawImage(Image image, float x, float y, float width, float height)
    {
        using var source = SKImage.FromBitmap(image.Pixels);
        _canvas.DrawImage(source, SKRect.Create(x, y, width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
    }

    public void DrawImage(Image image, RectangleF rectangle)
        => DrawImage(image, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

    public SizeF MeasureString(Font font, string text) => font.Measure(text);

    public void DrawText(Font font, Color color, float x, float y, string text)
    {
        using var skFont = font.ToSk();
        using var paint = new SKPaint { Color = color.ToSk(), IsAntialias = true };
        _canvas.DrawText(text, x, y - skFont.Metrics.Ascent, skFont, paint);
    }

    public void Dispose()
    {
        _canvas.Flush();
        _canvas.Dispose();
    }
}
