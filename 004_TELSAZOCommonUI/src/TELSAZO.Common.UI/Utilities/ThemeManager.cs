/*
 * Holds fixed light-theme colors, fonts, corner radius, padding and sizes for shared controls.
 * Only the border color depends on input: deep sky blue when focused, light grey otherwise. Font,
 * padding and size properties build a new value on every read, and their fonts do not go through
 * PlatformFonts.Scale.
 */
using Eto.Drawing;

namespace TELSAZO.Common.UI.Utilities;

public static class ThemeManager
{
    // Colors
    public static Color Background => Colors.White;
    public static Color Text => Colors.Black;
    public static Color SubtleText => Colors.DarkGray;
    public static Color Border(bool focused) => focused ? Colors.DeepSkyBlue : Colors.LightGrey;
    public static Color Icon => Colors.Gray;
    public static Color Placeholder => Colors.Gray;

    // Fonts
    public static Font DefaultFont => new Font(SystemFont.Default, 10);
    public static Font SmallFont => new Font(SystemFont.Default, 8);
    public static Font HeaderFont => new Font(SystemFont.Bold, 12);

    // Shapes
    public static float CornerRadius => 8f;

    // Spacing
    public static Padding ControlPadding => new Padding(10, 5);
    public static Padding TightPadding => new Padding(4, 2);
    public static int ControlHeight => 32;

    // Icons
    public static Size ClearButtonSize => new Size(20, 20);
    public static Size IconSize => new Size(20, 20);
}
