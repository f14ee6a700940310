// Runs the Common UI controls on the Eto stand-in, whose screen is the console.
// Usage: CommonUI [IMAGE_FILE]; TELSAZO_AUTH_NAME / TELSAZO_AUTH_EMAIL name the account to sign in.
using Eto.Drawing;
using Eto.Forms;
using SkiaSharp;
using TELSAZO.Auth.Client;
using TELSAZO.Common.UI;
using TELSAZO.Common.UI.Controls;
using TELSAZO.Common.UI.Dialogs;

var branding = new TelsazoMessageBoxOptions { Yes = "Yes", No = "No" };
Console.WriteLine("-- Message box (type Yes or No, or an empty line for the default) --");
var answer = TelsazoMessageBox.Show(branding, "Save the planting schedule?", "Planting", MessageBoxButtons.YesNo, MessageBoxType.Question);
Console.WriteLine($"Result: {answer}");

// A banner image drawn here: a green band with a lighter stripe.
string bannerFile = Path.Combine(Path.GetTempPath(), "telsazo-banner.png");
// Draws a 600 by 80 pixel banner: the whole bitmap is filled with dark green, then the full-width
// rectangle from y 60 to 80 gets the lighter green, so the stripe covers the bottom quarter.
using (var sk = new SKBitmap(600, 80))
using (var canvas = new SKCanvas(sk))
{
    canvas.Clear(new SKColor(46, 125, 50));
    canvas.DrawRect(0, 60, 600, 20, new SKPaint { Color = new SKColor(129, 199, 132) });
    // Declared last in the block, the file stream is disposed first, so the PNG is flushed and
    // closed before the Bitmap below opens the same path; the same file is also the image panel's
    // default input.
    using var file = File.Create(bannerFile);
    SKImage.FromBitmap(sk).Encode(SKEncodedImageFormat.Png, 100).SaveTo(file);
}

Console.WriteLine("-- Banner --");
var banner = new BannerWithOverlay(new BannerOptions
{
    BannerImage = new Bitmap(bannerFile),
    LibraryUrl = "https://library.vendor.example",
    LicenseUrl = "https://licence.vendor.example",
});
// Subscribed before any message or licence text changes, so every raise of the event during the
// steps below is printed.
banner.LicenseTextChanged += (_, _) => Console.WriteLine("LicenseTextChanged raised");
banner.Size = new Size(600, 80);
// Children also walks nested containers, so the strip is found however deep it sits; Single throws
// unless exactly one such Panel holds a TableLayout.
var strip = banner.Children.OfType<Panel>().Single(p => p.Content is TableLayout);
// The two messages need different backgrounds: PrintStrip tells which one is shown by matching the
// strip's BackgroundColor against each Background, and its Single throws if neither or both match.
var syncing = new BannerMessage { Text = "Library is syncing" };
var expiring = new BannerMessage { Text = "Licence expires soon", Background = Colors.DarkGray };
void PrintBanner()
{
    // Lists each LinkButton found anywhere under the banner with its position and width, so the
    // links can be compared before and after the later steps.
    foreach (var link in banner.Children.OfType<LinkButton>())
        Console.WriteLine($"  link \"{link.Text}\" at ({link.Location.X}, {link.Location.Y}), {link.Width} px wide, visible {link.Visible}");
}
// The strip takes the colours of the message it shows.
void PrintStrip(string after) => Console.WriteLine($"  after {after}: message strip "
    + (strip.Visible ? $"shows '{new[] { syncing, expiring }.Single(m => m.Background == strip.BackgroundColor).Text}'" : "hidden"));
PrintBanner();
// Two messages are added, one is removed by its text and then all are cleared, with the strip's
// state printed after each step.
banner.AddMessage(syncing);
PrintStrip("adding 'Library is syncing'");
banner.AddMessage(expiring);
PrintStrip("adding 'Licence expires soon'");
banner.RemoveMessage("Library is syncing");
PrintStrip("removing 'Library is syncing'");
banner.ClearMessages();
PrintStrip("clearing");
banner.SetLicenseLinkText("Licence: trial");
PrintBanner();

Console.WriteLine("-- Account menu, signed out: signs in with the account the settings name --");
// Completes once the user is authenticated; TrySetResult keeps later PropertyChanged raises from
// throwing after completion.
var signedIn = new TaskCompletionSource();
// Subscribed before Build, so a sign-in that happens during Build itself is still seen.
AuthContext.CurrentUser.PropertyChanged += (_, _) => { if (AuthContext.CurrentUser.IsAuthenticated) signedIn.TrySetResult(); };
var menuOptions = new AuthMenuOptions { AccountUrl = "https://account.vendor.example", OnAbout = () => Console.WriteLine("About TELSAZO") };
Console.WriteLine($"Menu built: {AuthContextMenu.Build(menuOptions, banner) is not null}");
// Waits at most 2000 ms; WhenAny returns whichever task finished first, so comparing it with
// signedIn.Task tells a sign-in from a timeout.
if (await Task.WhenAny(signedIn.Task, Task.Delay(2000)) == signedIn.Task)
{
    Console.WriteLine($"Signed in as {AuthContext.CurrentUser.Name} <{AuthContext.CurrentUser.Email}>");
    PrintBanner();
    Console.WriteLine("-- Account menu, signed in (type an item) --");
    AuthContextMenu.Build(menuOptions, banner);
    Console.WriteLine($"Signed in: {AuthContext.CurrentUser.IsAuthenticated}");
    PrintBanner();
}
else
{
    Console.WriteLine("Not signed in: set TELSAZO_AUTH_NAME or TELSAZO_AUTH_EMAIL to sign in.");
    await Task.Delay(500);
}

Console.WriteLine("-- Collapsible section --");
var section = new CollapsibleSection("Planting notes", new Label { Text = "Water weekly." });
// The section's only LinkButton is its toggle, and the Panel holding the Label is its body; either
// lookup throws if the section holds other matches.
var toggle = section.Children.OfType<LinkButton>().Single();
var body = section.Children.OfType<Panel>().Single(p => p.Content is Label);
Console.WriteLine($"  {toggle.Text}: content visible {body.Visible}");
toggle.PerformClick();
Console.WriteLine($"  {toggle.Text}: content visible {body.Visible}");

Console.WriteLine("-- Image asset panel --");
var panel = new ImageAssetPanel { OutputSize = 128 };
panel.ImageChanged += (_, e) => Console.WriteLine($"  ImageChanged: {e.Image.Width} x {e.Image.Height}, PNG of {e.PngBytes.Length} bytes");
// The first command-line argument, when given, replaces the banner drawn above as the image to
// load.
string imageFile = args.Length > 0 ? args[0] : bannerFile;
Console.WriteLine($"  loading {imageFile}");
panel.LoadFromFile(imageFile);
string notAnImage = Path.Combine(Path.GetTempPath(), "telsazo-notes.png");
File.WriteAllText(notAnImage, "not an image");
Console.WriteLine($"  loading {notAnImage}");
try
{
    panel.LoadFromFile(notAnImage);
}
catch (ArgumentException ex)
{
    Console.WriteLine($"  not loaded: {ex.Message}");
}
