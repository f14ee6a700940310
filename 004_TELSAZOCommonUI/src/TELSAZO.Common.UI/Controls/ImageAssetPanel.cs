/*
 * Lets the user supply an image through a browse dialog or by dropping a single file. Both paths
 * end in LoadFromFile, which centre-crops the image to a square, scales it to an OutputSize
 * square, shows it in the preview and raises ImageChanged with the bitmap and its PNG bytes.
 * LoadFromFile returns silently for a missing file or an unsupported extension. Clear empties the
 * preview and raises ImageCleared. The same resized bitmap is held by both the preview and the
 * event arguments.
 */
using System;
using System.IO;
using Eto.Drawing;
using Eto.Forms;

namespace TELSAZO.Common.UI.Controls;

/// <summary>
/// A compact image asset editor panel: displays a preview thumbnail,
/// accepts drag-and-drop or file browse, and raises an event with
/// cropped, resized PNG bytes ready for storage or upload.
/// </summary>
/// <remarks>
/// Usage:
/// <code>
/// var panel = new ImageAssetPanel();
/// panel.ImageChanged += (s, e) => SaveLogoBytes(e.Image, e.PngBytes);
/// panel.ImageCleared += (s, e) => DeleteLogo();
/// </code>
/// </remarks>
public class ImageAssetPanel : Panel
{
    // ── Presets ───────────────────────────────────────────────────────────────

    private const int DefaultDisplaySize = 200;
    private const int DefaultOutputSize = 400;

    // ── Fields ────────────────────────────────────────────────────────────────

    private readonly ImageView _imageView;
    private readonly Panel _dropSurface;
    private readonly LinkButton _btnAdd;
    private readonly LinkButton _btnClear;

    // ── Events ────────────────────────────────────────────────────────────────

    public event EventHandler<ImageAssetChangedEventArgs>? ImageChanged;
    public event EventHandler? ImageCleared;

    // ── Public API ────────────────────────────────────────────────────────────

    public Image? Image
    {
        get => _imageView.Image;
        set => _imageView.Image = value;
    }

    /// <summary>
    /// Side length of the square produced on load; zero or a negative value falls back to 400 at
    /// load time.
    /// </summary>
    public int OutputSize { get; set; } = DefaultOutputSize;

    // ── Construction ──────────────────────────────────────────────────────────

    public ImageAssetPanel()
    {
        _imageView = new ImageView
        {
            Width = DefaultDisplaySize,
            Height = DefaultDisplaySize,
            BackgroundColor = Colors.LightGrey
        };

        // Drops are handled on this wrapper panel, which has AllowDrop set, rather than on the
        // ImageView itself.
        _dropSurface = new Panel
        {
            Content = _imageView,
            Size = new Size(DefaultDisplaySize, DefaultDisplaySize),
            AllowDrop = true
        };

        _btnAdd = new LinkButton
        {
            Text = "add"
        };

        _btnClear = new LinkButton
        {
            Text = "clear"
        };

        _dropSurface.DragEnter += OnDragEnter;
        _dropSurface.DragDrop += OnDragDrop;
        _btnAdd.Click += OnAddClicked;
        _btnClear.Click += OnClearClicked;

        var layout = new DynamicLayout
        {
            Padding = Padding.Empty,
            DefaultSpacing = new Size(4, 4)
        };
        layout.Add(_dropSurface);           // box
        // A separate row puts the two links side by side under the preview box.
        layout.AddSeparateRow(_btnAdd, _btnClear);

        Content = layout;
    }

    // ── File loading ──────────────────────────────────────────────────────────

    public void LoadFromFile(string filePath)
    {
        // A missing path or a non-image extension returns without any event being raised.
        if (!File.Exists(filePath))
            return;
        if (!IsImageFile(filePath))
            return;

        // Declared outside the try so the finally block can dispose whatever was created, even if
        // a later step throws.
        Bitmap? source = null;
        Bitmap? cropped = null;
        Bitmap? resized = null;

        try
        {
            source = new Bitmap(filePath);

            // Smart crop to square (centre crop)
            int squareSize = Math.Min(source.Width, source.Height);
            int xOffset = (source.Width - squareSize) / 2;
            int yOffset = (source.Height - squareSize) / 2;

            cropped = source.Clone(
                new Rectangle(xOffset, yOffset, squareSize, squareSize));

            // Resize to output size
            int outputSize = OutputSize > 0 ? OutputSize : DefaultOutputSize;
            // The 32bpp RGBA format has an alpha channel.
            resized = new Bitmap(outputSize, outputSize, PixelFormat.Format32bppRgba);

            using (var graphics = new Graphics(resized))
            {
                // A single draw scales the cropped square up or down to the output size.
                graphics.DrawImage(cropped, 0, 0, outputSize, outputSize);
            }

            // The preview is set before the event fires, so handlers reading Image already see the
            // new bitmap.
            _imageView.Image = resized;

            // Serialise to PNG bytes
            byte[] pngBytes;
            using (var ms = new MemoryStream())
            {
                // The PNG bytes come from the resized bitmap, so they match what the preview
                // shows.
                resized.Save(ms, ImageFormat.Png);
                pngBytes = ms.ToArray();
            }

            ImageChanged?.Invoke(this, new ImageAssetChangedEventArgs(resized, pngBytes));
        }
        finally
        {
            // Any exception from loading reaches the caller after this cleanup. resized is not
            // disposed because the preview and the event arguments keep it.
            source?.Dispose();
            cropped?.Dispose();
            // resized is handed to the ImageView — do not dispose here.
        }
    }

    public void Clear()
    {
        _imageView.Image = null;
        ImageCleared?.Invoke(this, EventArgs.Empty);
    }

    // ── Private ───────────────────────────────────────────────────────────────

    private void OnAddClicked(object sender, EventArgs e)
    {
        var dlg = new OpenFileDialog();
        // The dialog offers .png, .jpg and .jpeg, while IsImageFile also accepts .bmp, which a
        // drag-drop can supply.
        dlg.Filters.Add(new FileFilter("Image Files", ".png", ".jpg", ".jpeg"));
        if (dlg.ShowDialog(this) == DialogResult.Ok)
            LoadFromFile(dlg.FileName);
    }

    private void OnClearClicked(object sender, EventArgs e) => Clear();

    private void OnDragEnter(object? sender, DragEventArgs e)
    {
        // The copy effect is shown only for exactly one URI with an image extension; several files
        // are refused.
        e.Effects = (e.Data.Uris is { Length: 1 } && IsImageFile(e.Data.Uris[0].LocalPath))
            ? DragEffects.Copy
            : DragEffects.None;
    }

    private void OnDragDrop(object? sender, DragEventArgs e)
    {
        // Loads only when exactly one URI is dropped; LoadFromFile checks the extension again.
        if (e.Data.Uris is { Length: 1 })
            LoadFromFile(e.Data.Uris[0].LocalPath);
    }

    private static bool IsImageFile(string path)
    {
        // Lowercasing makes ".PNG" match; a path with no extension yields an empty string, which
        // matches nothing.
        var ext = Path.GetExtension(path)?.ToLowerInvariant();
        return ext is ".png" or ".jpg" or ".jpeg" or ".bmp";
    }
}

/// <summary>
/// Carries the processed image and serialised PNG bytes after a load operation.
/// </summary>
public class ImageAssetChangedEventArgs : EventArgs
{
    public Image Image { get; }
    public byte[] PngBytes { get; }

    public ImageAssetChangedEventArgs(Image image, byte[] pngBytes)
    {
        // Both values are required, and a null throws at construction.
        Image = image ?? throw new ArgumentNullException(nameof(image));
        PngBytes = pngBytes ?? throw new ArgumentNullException(nameof(pngBytes));
    }
}
