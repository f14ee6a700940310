using Eto.Drawing;

namespace TELSAZO.Common.UI.Controls
{
    /// <summary>
    /// Configuration for the plugin banner: images, links, labels and product key.
    /// </summary>
    public class BannerOptions
    {
        /// <summary>Wide banner image.</summary>
        public Image? BannerImage { get; set; }

        /// <summary>Logo image, used when LogoIcon is null.</summary>
        public Image? LogoImage { get; set; }

        /// <summary>Preferred logo source; takes the place of <see cref="LogoImage"/> when set.</summary>
        public Icon? LogoIcon { get; set; }

        public int LogoSize { get; set; } = 56;
        public int LogoMargin { get; set; } = 8;

        public string HelpLinkText { get; set; } = "Docs";
        /// <summary>
        /// Display text only, kept separate from HelpUrl. Changing HelpUrl does not update this
        /// tooltip, so the two must be kept in step by hand.
        /// </summary>
        public string HelpTooltip { get; set; } = "docs.vendor.example";
        public string HelpUrl { get; set; } = "https://docs.vendor.example";

        public string LibraryLinkText { get; set; } = "Library";
        public string LibraryTooltip { get; set; } = "library.vendor.example";
        /// <summary>URL of the plugin's blocks/library page.</summary>
        public string? LibraryUrl { get; set; }

        /// <summary>
        /// No default here, unlike HelpUrl, so this stays null unless set.
        /// </summary>
        public string? LicenseUrl { get; set; }

        public string SignedInLabel { get; set; } = "Signed in as";
        public string SignInLabel { get; set; } = "Sign in";

        /// <summary>Plugin product key.</summary>
        public string PluginKey { get; set; } = string.Empty;
    }
}
