/*
 * Makes fonts whose point size is multiplied by 1.2 on macOS and left unchanged elsewhere, so a 10
 * pt request gives 12 pt on a Mac. Both Create overloads route their size through Scale.
 */
using Eto;
using Eto.Drawing;

namespace TELSAZO.Common.UI.Utilities;

public static class PlatformFonts
{
    public const float MacScaleFactor = 1.2f;

    public static float Scale(float size) => Platform.Instance.IsMac
        ? size * MacScaleFactor
        : size;

    public static Font Create(FontFamily family, float size, FontStyle style = FontStyle.None,
        FontDecoration decoration = FontDecoration.None)
        => new Font(family, Scale(size), style, decoration);

    public static Font Create(SystemFont systemFont, float size, FontDecoration decoration = FontDecoration.None)
        => new Font(systemFont, Scale(size), decoration);
}
