using Eto.Drawing;

namespace TELSAZO.Common.UI.Controls
{
    /// <summary>
    /// A single auth-status / error message displayed inside the banner area.
    /// </summary>
    public class BannerMessage
    {
        /// <summary>
        /// Starts empty rather than null, matching the non-nullable type, so a message can exist
        /// before any text is assigned.
        /// </summary>
        public string Text { get; set; } = string.Empty;
        public Color Background { get; set; } = Color.FromArgb(51, 102, 153, 255);
        public Color Foreground { get; set; } = Colors.White;
    }
}
