/*
 * Checks UI helpers without a visible window. A ConsoleScreen is given input lines, and its Output
 * is read to see what a dialog or menu printed and which answer it took. The tests cover message
 * box results, captions and branding. They also cover the auth context menu for each sign-in
 * state, using SignedOut to reset the login and its environment variables around each test.
 * Further tests check the banner's link layout and message strip, the collapsible section toggle,
 * image loading, cropping, clearing and drag-drop in the image panel, and icon frame choice and
 * theme colours.
 */
using Eto.Drawing;
using Eto.Forms;
using SkiaSharp;
using TELSAZO.Auth.Client;
using TELSAZO.Common.UI.Controls;
using TELSAZO.Common.UI.Dialogs;
using TELSAZO.Common.UI.Resources;
using TELSAZO.Common.UI.Utilities;

namespace TELSAZO.Common.UI.Tests;

public class TelsazoMessageBoxTests
{
    /// <summary>
    /// Holds the most recent dialog, captured by the style hook, so tests can inspect its buttons
    /// after Show returns.
    /// </summary>
    private static Dialog<DialogResult>? _lastDialog;

    /// <summary>
    /// A style with a null name applies to every Dialog&lt;DialogResult&gt;, so each new message
    /// box passes through this handler.
    /// </summary>
    static TelsazoMessageBoxTests() => Eto.Style.Add<Dialog<DialogResult>>(null, d => _lastDialog = d);

    /// <summary>
    /// A named button picks that result, and an empty line picks the default button. With no input
    /// at all, the window is closed: YesNo gives No, and the other sets give Cancel. With OK as the
    /// only button, any default gives Ok.
    /// </summary>
    [Theory]
    [InlineData(MessageBoxButtons.YesNo, MessageBoxDefaultButton.Default, "No\n", DialogResult.No)]
    [InlineData(MessageBoxButtons.YesNo, MessageBoxDefaultButton.Default, "\n", DialogResult.Yes)]
    [InlineData(MessageBoxButtons.YesNo, MessageBoxDefaultButton.No, "\n", DialogResult.No)]
    [InlineData(MessageBoxButtons.YesNo, MessageBoxDefaultButton.Default, "", DialogResult.No)]
    [InlineData(MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Default, "\n", DialogResult.Ok)]
    [InlineData(MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Cancel, "\n", DialogResult.Cancel)]
    [InlineData(MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Default, "", DialogResult.Cancel)]
    [InlineData(MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Yes, "\n", DialogResult.Yes)]
    [InlineData(MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Default, "Cancel\n", DialogResult.Cancel)]
    [InlineData(MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Default, "", DialogResult.Cancel)]
    [InlineData(MessageBoxButtons.OK, MessageBoxDefaultButton.No, "\n", DialogResult.Ok)]
    public void ResultIsTheButtonClickedOrTheClosedWindowsDefault(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, string input, DialogResult expected)
    {
        using var screen = new ConsoleScreen(input);
        Assert.Equal(expected, TelsazoMessageBox.Show(new TelsazoMessageBoxOptions(), "Proceed?", buttons, defaultButton));
    }

    [Fact]
    public void BrandingNamesTheButtonsAndTheCaptionByType()
    {
        var branding = new TelsazoMessageBoxOptions { Yes = "Ja", No = "Nein", Cancel = "Abbrechen", Warning = "Achtung" };
        using var screen = new ConsoleScreen("Nein\n");

        var result = TelsazoMessageBox.Show(branding, "Weiter?", MessageBoxButtons.YesNoCancel, MessageBoxType.Warning);

        Assert.Equal(DialogResult.No, result);
        // The caption appears in brackets, then the text, then the buttons. The default button is
        // in angle brackets and the others in square ones, and each label comes from the branding.
        Assert.Equal("[Achtung]\nWeiter?\n<Ja>  [Nein]  [Abbrechen]\n", screen.Output.ReplaceLineEndings("\n"));
        // Cancel closes the dialog and Yes is the default, each found by its branded text.
        Assert.Equal("Abbrechen", _lastDialog!.AbortButton!.Text);
        Assert.Equal("Ja", _lastDialog.DefaultButton!.Text);
    }

    [Theory]
    [InlineData(MessageBoxType.Error, "[Error]")]
    [InlineData(MessageBoxType.Question, "[Question]")]
    [InlineData(MessageBoxType.Information, "[Information]")]
    public void CaptionFollowsTheTypeUnlessGiven(MessageBoxType type, string caption)
    {
        using (var screen = new ConsoleScreen())
        {
            TelsazoMessageBox.Show(new TelsazoMessageBoxOptions(), "Text", type);
            Assert.StartsWith(caption, screen.Output);
        }
        using (var screen = new ConsoleScreen())
        {
            TelsazoMessageBox.Show(new TelsazoMessageBoxOptions(), "Text", "Mine", type);
            Assert.StartsWith("[Mine]", screen.Output);
            // When OK is the only button, it is also the abort button.
            Assert.Equal("Ok", _lastDialog!.AbortButton!.Text);
        }
    }
}

/// <summary>Signed out with no account configured, from construction until disposal.</summary>
public sealed class SignedOut : IDisposable
{
    public SignedOut() => Reset();

    /// <summary>
    /// Waits for the logout to finish and clears both account variables, so the next test starts
    /// with no user and nothing configured.
    /// </summary>
    private static void Reset()
    {
        AuthContext.LogoutAsync().Wait();
        Environment.SetEnvironmentVariable("TELSAZO_AUTH_NAME", null);
        Environment.SetEnvironmentVariable("TELSAZO_AUTH_EMAIL", null);
    }

    public static void SignIn()
    {
        // The variables are set before LoginAsync, so the login sees a configured account.
        Environment.SetEnvironmentVariable("TELSAZO_AUTH_NAME", "Jo Citizen");
        Environment.SetEnvironmentVariable("TELSAZO_AUTH_EMAIL", "jo@example.com");
        AuthContext.LoginAsync().Wait();
    }

    public void Dispose() => Reset();
}

public class AuthContextMenuTests
{
    [Fact]
    public void SignedOutItStartsSignInAndReportsAFailure()
    {
        using var state = new SignedOut();
        using var screen = new ConsoleScreen();
        // Signed out, Build returns no menu and begins sign-in. With no account configured, that
        // fails, and the failure is reported as an error message.
        Assert.Null(AuthContextMenu.Build(new AuthMenuOptions(), new Panel()));
        Assert.True(screen.WaitFor("Sign in failed: no account is configured"));
        Assert.StartsWith("[Error]", screen.Output);
    }

    [Fact]
    public void SignedOutWithAnAccountConfiguredItSignsIn()
    {
        using var state = new SignedOut();
        // Only the email variable is set, which is enough for the background sign-in to succeed.
        Environment.SetEnvironmentVariable("TELSAZO_AUTH_EMAIL", "jo@example.com");
        Assert.Null(AuthContextMenu.Build(new AuthMenuOptions(), new Panel()));
        // Polls for up to 100 × 20 ms, about two seconds, for the login to finish.
        for (int i = 0; i < 100 && !AuthContext.CurrentUser.IsAuthenticated; i++)
            Thread.Sleep(20);
        Assert.True(AuthContext.CurrentUser.IsAuthenticated);
    }

    [Fact]
    public void SignedInItListsTheAccountItemsAndClicksTheOneNamed()
    {
        using var state = new SignedOut();
        SignedOut.SignIn();
        int about = 0, heartbeat = 0;
        var options = new AuthMenuOptions { AccountUrl = "https://account.vendor.example", OnAbout = () => about++, OnTestHeartbeat = () => heartbeat++ };
        using var screen = new ConsoleScreen("about\n");

        var menu = AuthContextMenu.Build(options, new Panel())!;

        // The user's name heads the list, followed by a separator. The account item appears only
        // with an AccountUrl, and About and Test Heartbeat appear only with their callbacks.
        Assert.Equal(new[] { "Jo Citizen", "", "My Account", "Refresh Token", "Sign Out", "", "About", "Test Heartbeat" }, menu.Items.Select(i => i.Text));
        // The name is shown disabled and cannot be chosen.
        Assert.False(menu.Items[0].Enabled);
        Assert.IsType<SeparatorMenuItem>(menu.Items[1]);
        // The listing shows only the clickable items. The "about" input then triggers OnAbout
        // once.
        Assert.StartsWith("Menu: My Account | Refresh Token | Sign Out | About | Test Heartbeat", screen.Output);
        Assert.Equal((1, 0), (about, heartbeat));

        menu = AuthContextMenu.Build(new AuthMenuOptions(), new Panel())!;
        // Without a URL or callbacks, only the refresh and sign-out items follow the name.
        Assert.Equal(new[] { "Jo Citizen", "", "Refresh Token", "Sign Out" }, menu.Items.Select(i => i.Text));
    }

    [Fact]
    public void RefreshReportsTheSignedInUser()
    {
        using var state = new SignedOut();
        SignedOut.SignIn();
        using var screen = new ConsoleScreen();
        var menu = AuthContextMenu.Build(new AuthMenuOptions(), new Panel())!;
        menu.Items.Single(i => i.Text == "Refresh Token").PerformClick();
        Assert.True(screen.WaitFor("Token refreshed.\nSigned in as: Jo Citizen"));
    }

    [Fact]
    public void SignOutOnlyAfterYes()
    {
        using var state = new SignedOut();
        SignedOut.SignIn();
        // Build takes the first, empty line and picks no item. The two clicks then answer No and
        // Yes to the confirmation.
        using var screen = new ConsoleScreen("\nNo\nYes\n");
        var signOut = AuthContextMenu.Build(new AuthMenuOptions(), new Panel())!.Items.Single(i => i.Text == "Sign Out");

        signOut.PerformClick();
        Assert.True(AuthContext.CurrentUser.IsAuthenticated);
        signOut.PerformClick();
        Assert.False(AuthContext.CurrentUser.IsAuthenticated);
        Assert.Contains("[Sign Out]\nAre you sure you want to sign out?", screen.Output.ReplaceLineEndings("\n"));
    }
}

public class BannerWithOverlayTests
{
    private static BannerWithOverlay NewBanner(string? libraryUrl = null)
    {
        // The banner is sized to its 300 × 60 image, so link positions are measured against a
        // width of 300.
        var banner = new BannerWithOverlay(new BannerOptions { BannerImage = new Bitmap(300, 60, PixelFormat.Format32bppRgba), LibraryUrl = libraryUrl, LogoIcon = AssemblyIcons.CrossLight16x16 });
        banner.Size = new Size(300, 60);
        return banner;
    }

    private static LinkButton Link(BannerWithOverlay banner, int index) => banner.Children.OfType<LinkButton>().ElementAt(index);

    [Fact]
    public void LinksSitAtTheRightEdgeAndTheLibraryLinkOnlyWithAUrl()
    {
        var banner = NewBanner("https://library.vendor.example");
        var (library, help, licence) = (Link(banner, 0), Link(banner, 1), Link(banner, 2));
        // Help sits 10 from the right edge and 10 from the top. The library link sits 10 to its
        // left. The licence link sits on the same right margin at y 55.
        Assert.Equal(new Point(300 - help.Width - 10, 10), help.Location);
        Assert.Equal(new Point(help.Location.X - library.Width - 10, 10), library.Location);
        Assert.Equal(new Point(300 - licence.Width - 10, 55), licence.Location);
        Assert.True(library.Visible);
        // Without a URL, the library link is still the first child but is hidden.
        Assert.False(Link(NewBanner(), 0).Visible);

        // Only forces a repaint of the drawing surface; the test passes as long as nothing throws.
        banner.Children.OfType<Drawable>().First().Invalidate();
    }

    [Fact]
    public void LicenceLinkTextFollowsSignInAndSetTextRaisesTheEventOnChange()
    {
        using var state = new SignedOut();
        var banner = NewBanner();
        int changed = 0;
        banner.LicenseTextChanged += (_, _) => changed++;
        // The licence link shows "Sign in" while no one is signed in.
        Assert.Equal("Sign in", Link(banner, 2).Text);

        SignedOut.SignIn();
        Assert.Equal("Signed in as jo@example.com", Link(banner, 2).Text);
        // After the text changes, the link is moved so its right edge stays 10 from the banner's
        // edge.
        Assert.Equal(300 - Link(banner, 2).Width - 10, Link(banner, 2).Location.X);

        banner.SetLicenseLinkText("Licence: trial");
        // Setting the same text twice raises the event once.
        banner.SetLicenseLinkText("Licence: trial");
        Assert.Equal(("Licence: trial", 1), (Link(banner, 2).Text, changed));
    }

    [Fact]
    public void MessageStripShowsTheFirstMessageUntilCleared()
    {
        var banner = NewBanner();
        var strip = banner.Children.OfType<Panel>().Single(p => p.Content is TableLayout);
        Assert.False(strip.Visible);

        banner.AddMessage("Syncing");
        banner.AddMessage(new BannerMessage { Text = "Expiring", Background = Colors.DarkGray });
        // The strip shows the first message in the default BannerMessage background.
        Assert.Equal((true, new BannerMessage().Background), (strip.Visible, strip.BackgroundColor));
        banner.RemoveMessage("Syncing");
        // Removing the first message brings the next one forward, with its own background.
        Assert.Equal((true, Colors.DarkGray), (strip.Visible, strip.BackgroundColor));
        banner.ClearMessages();
        // Clearing all messages hides the strip, and the next AddMessage shows it again.
        Assert.False(strip.Visible);
        banner.AddMessage("Again");
        Assert.True(strip.Visible);
    }
}

public class CollapsibleSectionTests
{
    [Fact]
    public void ToggleHidesAndShowsTheContent()
    {
        var section = new CollapsibleSection("Notes", new Label { Text = "Body" }, startExpanded: false);
        var toggle = section.Children.OfType<LinkButton>().Single();
        var body = section.Children.OfType<Panel>().Single(p => p.Content is Label);
        // Collapsed shows ▼ and hides the body; each click flips both.
        Assert.Equal(("Notes ▼", false), (toggle.Text, body.Visible));
        toggle.PerformClick();
        Assert.Equal(("Notes ▲", true), (toggle.Text, body.Visible));
        toggle.PerformClick();
        Assert.Equal(("Notes ▼", false), (toggle.Text, body.Visible));
    }
}

public class ImageAssetPanelTests : IDisposable
{
    /// <summary>
    /// Every test instance writes into its own temp folder, which Dispose deletes.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("telsazo-ui-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>A 300 x 100 PNG: blue at both ends, red in its centre square.</summary>
    private string WideImage(string name = "wide.png")
    {
        using var bitmap = new SKBitmap(300, 100);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Blue);
            // Red fills x 100 to 200, the middle 100 × 100 square, leaving blue at both ends.
            canvas.DrawRect(100, 0, 100, 100, new SKPaint { Color = SKColors.Red });
        }
        string path = Path.Combine(_folder, name);
        using var file = File.Create(path);
        SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).SaveTo(file);
        return path;
    }

    [Fact]
    public void LoadCropsTheCentreSquareAndRaisesItAsPngOfTheOutputSize()
    {
        var panel = new ImageAssetPanel { OutputSize = 50 };
        ImageAssetChangedEventArgs? raised = null;
        panel.ImageChanged += (_, e) => raised = e;

        // The wide image is cropped to its centre square and scaled to 50, so even pixels near the
        // corners are red, with no blue from the sides.
        panel.LoadFromFile(WideImage());

        using var png = SKBitmap.Decode(raised!.PngBytes);
        Assert.Equal((50, 50), (png.Width, png.Height));
        Assert.Equal(SKColors.Red, png.GetPixel(1, 1));
        Assert.Equal(SKColors.Red, png.GetPixel(48, 48));
        Assert.Same(raised.Image, panel.Image);
    }

    [Fact]
    public void MissingAndNonImageFilesRaiseNothingAndClearEmptiesThePanel()
    {
        var panel = new ImageAssetPanel();
        int changed = 0, cleared = 0;
        panel.ImageChanged += (_, _) => changed++;
        panel.ImageCleared += (_, _) => cleared++;
        string text = Path.Combine(_folder, "notes.txt");
        File.WriteAllText(text, "not an image");
        string fake = Path.Combine(_folder, "fake.png");
        File.WriteAllText(fake, "not an image");

        panel.LoadFromFile(Path.Combine(_folder, "missing.png"));
        panel.LoadFromFile(text);
        // A missing file and a .txt file are passed over silently, but a .png file with text
        // inside throws.
        Assert.Throws<ArgumentException>(() => panel.LoadFromFile(fake));
        panel.LoadFromFile(WideImage());
        // Without an OutputSize set, the loaded image is 400 wide.
        Assert.Equal(400, panel.Image!.Width);
        panel.Children.OfType<LinkButton>().Single(b => b.Text == "clear").PerformClick();

        // Only the one valid load raised ImageChanged, and the clear link raised ImageCleared
        // once.
        Assert.Equal((1, 1), (changed, cleared));
        Assert.Null(panel.Image);
    }

    [Fact]
    public void AddAsksForAFileAndADropLoadsOneImage()
    {
        var panel = new ImageAssetPanel();
        int changed = 0;
        panel.ImageChanged += (_, _) => changed++;
        string image = WideImage();
        var add = panel.Children.OfType<LinkButton>().Single(b => b.Text == "add");
        // The input holds one path: the first click loads it, and the second finds no further
        // input and loads nothing. The file dialog prints its filter extensions.
        using (var screen = new ConsoleScreen(image + "\n"))
        {
            add.PerformClick();
            add.PerformClick();
            Assert.Contains("Image Files: .png .jpg .jpeg", screen.Output);
        }
        Assert.Equal(1, changed);

        var surface = panel.Children.OfType<Panel>().Single(p => p.AllowDrop);
        var one = new DragEventArgs(new DataObject { Uris = new[] { new Uri(image) } });
        var text = new DragEventArgs(new DataObject { Uris = new[] { new Uri(Path.Combine(_folder, "a.txt")) } });
        var two = new DragEventArgs(new DataObject { Uris = new[] { new Uri(image), new Uri(image) } });
        surface.OnDragEnter(one);
        surface.OnDragEnter(text);
        surface.OnDragEnter(two);
        // Only a single URI pointing to an image file is accepted as a copy; a text file or two
        // URIs get no drop effect.
        Assert.Equal((DragEffects.Copy, DragEffects.None, DragEffects.None), (one.Effects, text.Effects, two.Effects));
        surface.OnDragDrop(two);
        surface.OnDragDrop(one);
        // Dropping two URIs loads nothing, and dropping one loads it, bringing the count to 2.
        Assert.Equal(2, changed);
    }
}

public class IconAndThemeTests
{
    private static IconFrame Frame(int size) => new(1f, new Bitmap(size, size, PixelFormat.Format32bppRgba));

    [Fact]
    public void BestFrameIsTheSmallestAtLeastTheTargetElseTheLargest()
    {
        // Frames are deliberately out of order. For 20, the smallest frame at least that wide is
        // 32. For 16 the match is exact. For 64 no frame is large enough, so the largest, 48, is
        // taken. An icon with no frames gives null.
        var icon = new Icon(Frame(48), Frame(16), Frame(32));
        Assert.Equal(32, IconUtilities.SelectBestFrame(icon, 20)!.Width);
        Assert.Equal(16, IconUtilities.SelectBestFrame(icon, 16)!.Width);
        Assert.Equal(48, IconUtilities.SelectBestFrame(icon, 64)!.Width);
        Assert.Null(IconUtilities.SelectBestFrame(new Icon(), 16));
    }

    [Fact]
    public void EmbeddedIconsAreSixteenPixelPlaceholders()
    {
        Assert.Equal(new Size(16, 16), AssemblyIcons.CrossLight16x16.Size);
        Assert.Equal(new Size(16, 16), AssemblyIcons.SearchLight16x16.Size);
        Assert.Equal(10f, PlatformFonts.Create(SystemFont.Default, 10).Size);
        Assert.Equal(Colors.DeepSkyBlue, ThemeManager.Border(true));
        Assert.Equal(Colors.LightGrey, ThemeManager.Border(false));
    }
}
