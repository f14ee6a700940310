using System.Diagnostics;

namespace TELSAZO.Common.UI.Utilities;

public static class LinkUtilities
{
    /// <summary>Opens <paramref name="url"/> with the system's handler; a null or blank URL opens nothing.</summary>
    public static void OpenUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return;
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
