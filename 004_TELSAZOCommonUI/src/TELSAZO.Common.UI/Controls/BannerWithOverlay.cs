/*
 * Draws a banner image with an optional logo, places three link buttons over it aligned from the
 * right edge, and stacks a hidden message strip below it. The constructor builds every piece. The
 * panel's SizeChanged and each link's SizeChanged all lead to RepositionOverlayElements, which
 * sets absolute x positions on the PixelLayout from the current width. The license link's text
 * follows AuthContext.CurrentUser through a PropertyChanged handler that Dispose detaches.
 * Messages are kept in a list, but RenderMessages shows only the first one, in its own colours.
 */
using System;
using System.Collections.Generic;
using TELSAZO.Auth.Client;
using TELSAZO.Common.UI.Utilities;
using Eto.Drawing;
using Eto.Forms;

namespace TELSAZO.Common.UI.Controls;

public class BannerWithOverlay : Panel
{
    private readonly BannerOptions _options;
    private readonly Image _bannerImage;
    private readonly Image? _logoImage;
    private readonly Icon? _logoIcon;
    private readonly Drawable _drawable;
    private readonly LinkButton _helpLink;
    private readonly LinkButton _libraryLink;
    private readonly LinkButton _licenseLink;
    private readonly PixelLayout _layout;
    private readonly int _logoSize;
    private readonly int _logoMargin;
    private const int LINK_MARGIN = 10;
    private const int LINK_SPACING = 10;
    private string? _libraryUrl;

    /// <summary>
    /// Re-entrancy guard: resizing _drawable inside the SizeChanged handler can raise SizeChanged
    /// again, and the flag makes that nested call return at once.
    /// </summary>
    private bool _inSizeChanged;

    private readonly Drawable _msgDrawable;
    private readonly Font _msgFont;
    private readonly Panel _msgStrip;
    private readonly DynamicLayout _outerLayout;
    /// <summary>
    /// Last seen sizes and widths. The handlers compare against these so repositioning runs only on
    /// a real change; starting at -1 makes the first reported width count as a change.
    /// </summary>
    private Size _lastSize = Size.Empty;
    private int _lastLicenseLinkWidth = -1;
    private int _lastHelpLinkWidth = -1;
    private int _lastLibraryLinkWidth = -1;
    /// <summary>
    /// Kept in insertion order; only index 0 is ever drawn.
    /// </summary>
    private readonly List<BannerMessage> _messages = new List<BannerMessage>();
    private string _msgText = string.Empty;
    private Color _msgForeground = Colors.White;

    private EventHandler<EventArgs>? _licenseTextChanged;
    /// <summary>
    /// Held in a field so Dispose can remove the same delegate instance from the shared user
    /// object.
    /// </summary>
    private readonly System.ComponentModel.PropertyChangedEventHandler _userChanged;

    public BannerWithOverlay(BannerOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        // BannerImage is required because its size sets the starting size of both the drawable and
        // the PixelLayout.
        _bannerImage = options.BannerImage
            ?? throw new ArgumentException("BannerOptions.BannerImage must not be null.", nameof(options));
        _logoImage = options.LogoImage;
        _logoIcon  = options.LogoIcon;
        _logoSize = options.LogoSize;
        _logoMargin = options.LogoMargin;

        _drawable = new()
        {
            Size = _bannerImage.Size,
            BackgroundColor = Colors.Transparent
        };

        _drawable.Paint += (_, e) =>
        {
            // The image is stretched to the drawable's current size, so after a resize it spans
            // the panel width at the image's own height.
            e.Graphics.DrawImage(_bannerImage,
                new RectangleF(0, 0, _drawable.Width, _drawable.Height));

            // An icon wins over a plain image; SelectBestFrame picks a frame suited to _logoSize.
            var logo = _logoIcon is not null
                ? IconUtilities.SelectBestFrame(_logoIcon, _logoSize)
                : _logoImage;

            if (logo is not null)
            {
                // Centres the logo vertically: a drawable height of 100 and a logo size of 64 give
                // y = 18.
                float logoY = (_drawable.Height - _logoSize) / 2f;
                e.Graphics.DrawImage(logo,
                    new RectangleF(_logoMargin, logoY, _logoSize, _logoSize));
            }
        };

        _helpLink = new()
        {
            Text = options.HelpLinkText,
            ToolTip = options.HelpTooltip,
            TextColor = Colors.Black,
            Font = PlatformFonts.Create(SystemFont.Default, 8, FontDecoration.Underline),
            Command = new Command((_, __) => LinkUtilities.OpenUrl(options.HelpUrl))
        };


        _libraryUrl = options.LibraryUrl;
        _libraryLink = new LinkButton
        {
            Text = options.LibraryLinkText,
            ToolTip = options.LibraryTooltip,
            TextColor = Colors.Black,
            Visible = _libraryUrl is not null,
            Font = PlatformFonts.Create(SystemFont.Default, 8, FontDecoration.Underline),
            Command = new Command((_, __) => LinkUtilities.OpenUrl(_libraryUrl))
        };

        _licenseLink = new LinkButton()
        {
            TextColor = Colors.Black,
            Font = PlatformFonts.Create(SystemFont.Default, 8, FontDecoration.Underline)
        };
        // Without a LicenseUrl the link has no command, and callers react through
        // LicenseLinkClicked instead.
        if (!string.IsNullOrWhiteSpace(options.LicenseUrl))
        {
            _licenseLink.Command = new Command((_, __) => LinkUtilities.OpenUrl(options.LicenseUrl));
        }
        _userChanged = (_, e) =>
        {
            if (e.PropertyName == "Name"
                || e.PropertyName == "IsAuthenticated")
            {
                // AsyncInvoke queues the text update on the UI thread, whichever thread raised the
                // change.
                Application.Instance.AsyncInvoke(UpdateLicenseLinkText);
            }
        };
        AuthContext.CurrentUser.PropertyChanged += _userChanged;
        // Sets the starting text before any change notification arrives.
        UpdateLicenseLinkText();

        // ── overlay layout ────────────────────────────────────────────────────
        // The drawable is placed first at (0,0). The links are positioned
        // directly on the PixelLayout — PixelLayout supports absolute positioning
        // regardless of size, so we place help first then library to its left with a 10px gap.
        _layout = new PixelLayout
        {
            Size = _bannerImage.Size
        };

        // The links start at x = 0, and RepositionOverlayElements sets their real x once widths
        // are known; it also moves the license link from y 20 to y 55.
        _layout.Add(_drawable, Point.Empty);
        _layout.Add(_libraryLink, new Point(0, LINK_MARGIN));
        _layout.Add(_helpLink, new Point(0, LINK_MARGIN));
        _layout.Add(_licenseLink, new Point(0, 20));

        SizeChanged += (_, __) =>
        {
            if (_inSizeChanged)
                return;
            var newSize = new Size(Width, Height);
            // Repeated events with an unchanged size are skipped.
            if (newSize == _lastSize)
                return;
            _inSizeChanged = true;
            try
            {
                _lastSize = newSize;
                // Width follows the panel while height stays at the banner image height, so the
                // image stretches horizontally only.
                _drawable.Size = new Size(Width, _bannerImage.Height);
                _layout.Move(_drawable, Point.Empty);
                RepositionOverlayElements();
            }
            finally
            {
                _inSizeChanged = false;
            }
        };

        // A link's width changes with its text, for example the license text after sign-in, and
        // that shifts its right-aligned x.
        _helpLink.SizeChanged += (_, __) =>
        {
            if (_helpLink.Width == _lastHelpLinkWidth)
                return;
            _lastHelpLinkWidth = _helpLink.Width;
            RepositionOverlayElements();
        };
        _libraryLink.SizeChanged += (_, __) =>
        {
            if (_libraryLink.Width == _lastLibraryLinkWidth)
                return;
            _lastLibraryLinkWidth = _libraryLink.Width;
            RepositionOverlayElements();
        };
        _licenseLink.SizeChanged += (_, __) =>
        {
            if (_licenseLink.Width == _lastLicenseLinkWidth)
                return;
            _lastLicenseLinkWidth = _licenseLink.Width;
            RepositionOverlayElements();
        };
        // ── message strip ─────────────────────────────────────────────────────
        _msgFont = PlatformFonts.Create(SystemFont.Default, 8.5f);

        // Width -1 leaves the width to the layout, where the table cell scales it; the height is
        // fixed at 18.
        _msgDrawable = new Drawable
        {
            Size = new Size(-1, 18),
            BackgroundColor = Colors.Transparent
        };
        _msgDrawable.Paint += (_, e) =>
        {
            if (string.IsNullOrEmpty(_msgText)) return;
            var measured = e.Graphics.MeasureString(_msgFont, _msgText);
            // Centres the text vertically: a strip 18 high and text 13 high give y = 2.5.
            float y = (_msgDrawable.Height - measured.Height) / 2f;
            e.Graphics.DrawText(_msgFont, _msgForeground, 0, y, _msgText);
        };

        // Stays hidden until RenderMessages finds at least one message.
        _msgStrip = new Panel
        {
            Padding = new Padding(8, 4),
            Visible = false,
            Content = new TableLayout(
                new TableRow(new TableCell(_msgDrawable, scaleWidth: true))
            )
        };

        // ── assemble ──────────────────────────────────────────────────────────
        // _outerLayout stacks the banner above the message strip, which is
        // shown and hidden as messages are added and removed.
        _outerLayout = new DynamicLayout
        {
            Spacing = Size.Empty,
            Padding = Padding.Empty
        };
        _outerLayout.BeginVertical();
        // Neither row scales vertically, so the banner and the strip keep their own heights.
        _outerLayout.Add(_layout, yscale: false);
        _outerLayout.Add(_msgStrip, yscale: false);
        _outerLayout.EndVertical();

        Content = _outerLayout;
    }

    private void RepositionOverlayElements()
    {
        // Returns early for calls made before the layout exists or before the panel has a positive
        // width.
        if (_layout is null || Width <= 0)
            return;

        // help link sits at the far right
        int helpX = Width - _helpLink.Width - LINK_MARGIN;
        // library link sits immediately to the left of help with a fixed 10px gap
        int libraryX = helpX - _libraryLink.Width - LINK_SPACING;
        // license link sits at the far right, below the other links
        int licenseX = Width - _licenseLink.Width - LINK_MARGIN;

        _layout.Move(_helpLink, new Point(helpX, LINK_MARGIN));
        _layout.Move(_libraryLink, new Point(libraryX, LINK_MARGIN));
        // The license link sits at y 55, below the help and library row at y 10.
        _layout.Move(_licenseLink, new Point(licenseX, 55));
    }
    
    private void UpdateLicenseLinkText()
    {
        // When signed in, the text is the label followed by the email; otherwise it is only the
        // sign-in label.
        _licenseLink.Text = AuthContext.CurrentUser.IsAuthenticated
            ? $"{_options.SignedInLabel} {AuthContext.CurrentUser.Email}"
            : _options.SignInLabel;
    }
    
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        // The result is not awaited here; it arrives through the CurrentUser PropertyChanged
        // handler.
        _ = AuthContext.RefreshAsync(); // fire-and-forget

        // SizeChanged may not fire on the initial layout pass, so schedule a
        // reposition after the first paint when actual sizes are known.
        Application.Instance.AsyncInvoke(RepositionOverlayElements);
    }

    protected override void Dispose(bool disposing)
    {
        // The shared CurrentUser object holds the handler, and the handler references this
        // control, so it is detached on dispose.
        if (disposing)
            AuthContext.CurrentUser.PropertyChanged -= _userChanged;
        base.Dispose(disposing);
    }

    /// <summary>
    /// Subscriptions go straight to the link's Click, so these handlers run alongside any command
    /// set from LicenseUrl.
    /// </summary>
    public event EventHandler<EventArgs> LicenseLinkClicked
    {
        add => _licenseLink.Click += value;
        remove => _licenseLink.Click -= value;
    }

    public event EventHandler<EventArgs> LicenseTextChanged
    {
        add => _licenseTextChanged += value;
        remove => _licenseTextChanged -= value;
    }

    public void SetLicenseLinkText(string text)
    {
        // Raises LicenseTextChanged only when the text actually differs; UpdateLicenseLinkText
        // writes the text directly and does not raise it.
        if (_licenseLink.Text != text)
        {
            _licenseLink.Text = text;
            _licenseTextChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void SetLicenseLinkTextColour(Color colour)
    {
        _licenseLink.TextColor = colour;
    }

    public void SetLicenseLinkTooltip(string tooltip)
    {
        _licenseLink.ToolTip = tooltip;
    }

    public void SetLibraryLinkUrl(string url)
    {
        _libraryUrl = url;
        // A null, empty or whitespace URL hides the link; the others keep their positions because
        // the library x depends only on the help link.
        _libraryLink.Visible = !string.IsNullOrWhiteSpace(url);
        RepositionOverlayElements();
    }

    public void SetLibraryLinkTooltip(string tooltip)
    {
        _libraryLink.ToolTip = tooltip;
        RepositionOverlayElements();
    }

    public void AddMessage(BannerMessage message)
    {
        // A null message is ignored.
        if (message is null)
            return;
        _messages.Add(message);
        RenderMessages();
    }

    public void AddMessage(string text)
    {
        // Colours come from BannerMessage's defaults.
        AddMessage(new BannerMessage { Text = text });
    }

    public void ClearMessages()
    {
        _messages.Clear();
        // Hides the strip directly; the stored text and colours are replaced on the next
        // RenderMessages.
        _msgStrip.Visible = false;
    }

    public void RemoveMessage(string text)
    {
        // Removes every message with equal text, not just the first; the strip then shows the new
        // first message or hides.
        _messages.RemoveAll(m => m.Text == text);
        RenderMessages();
    }

    private void RenderMessages()
    {
        if (_messages.Count == 0)
        {
            _msgStrip.Visible = false;
            return;
        }

        // Only the oldest remaining message is shown; later ones appear as earlier ones are
        // removed.
        var message = _messages[0];
        _msgText = message.Text;
        _msgForeground = message.Foreground;
        _msgStrip.BackgroundColor = message.Background;
        _msgStrip.Visible = true;
        // Invalidate makes the Paint handler redraw with the new text and colour.
        _msgDrawable.Invalidate();
    }
}
