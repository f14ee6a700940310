/*
 * Registers a default style at module load that left-aligns the text of every Eto Label, with no
 * explicit call needed.
 */
using System.Runtime.CompilerServices;
using Eto;
using Eto.Drawing;
using Eto.Forms;

namespace TELSAZO.Common.UI.Internal;

internal static class EtoStyleDefaults
{
    [ModuleInitializer]
    internal static void Initialize()
    {
        Style.Add<Label>(null, label => label.TextAlignment = TextAlignment.Left);
    }
}
