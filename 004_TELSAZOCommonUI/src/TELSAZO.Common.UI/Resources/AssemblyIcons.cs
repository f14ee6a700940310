/*
 * Loads icons embedded in this assembly. Each resource name is built by prefixing the file name
 * with the base path, and every property read calls the loader again.
 */
using System.Reflection;
using Eto.Drawing;

namespace TELSAZO.Common.UI.Resources;

public static class AssemblyIcons
{
    private static readonly string EMBEDDED_RESOURCE_BASE_PATH = "TELSAZO.Common.UI.Resources";

    private static Icon LoadAssemblyResourceImageIcon(string resourceName, Size size)
    {
        return Icon.FromResource($"{EMBEDDED_RESOURCE_BASE_PATH}.{resourceName}", Assembly.GetExecutingAssembly());
    }

    public static Icon CrossLight16x16 => LoadAssemblyResourceImageIcon("cross-light-16.png", new Size(16, 16));
    public static Icon SearchLight16x16 => LoadAssemblyResourceImageIcon("search-light-16.png", new Size(16, 16));
}
