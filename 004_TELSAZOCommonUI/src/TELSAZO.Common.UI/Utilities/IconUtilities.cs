using Eto.Drawing;

namespace TELSAZO.Common.UI.Utilities;

public static class IconUtilities
{
    /// <summary>
    /// Selects the best bitmap frame from an .ico for the desired pixel size.
    /// Returns the smallest frame that is >= targetSize, or the largest available.
    /// </summary>
    public static Bitmap? SelectBestFrame(Icon icon, int targetSize)
    {
        Bitmap? best = null;
        // Ascending by width, so with frames 16, 32 and 48 a target of 24 gives 32 and a target of
        // 64 gives 48. An icon with no frames gives null.
        foreach (var frame in icon.Frames.OrderBy(f => f.PixelSize.Width))
        {
            best = frame.Bitmap;
            if (frame.PixelSize.Width >= targetSize)
                break;
        }
        return best;
    }
}
