using Eto.Drawing;

namespace TELSAZO.Common.UI.Dialogs
{
    /// <summary>
    /// Brand configuration for <see cref="TelsazoMessageBox"/>. Passed to every Show
    /// call so messages match the plugin's identity.
    /// </summary>
    public class TelsazoMessageBoxOptions
    {
        /// <summary>Plugin brand icon used as the dialog's own window icon.</summary>
        public Icon? BrandIcon { get; set; }

        /// <summary>Optional rasterised fallback image for the prefix icon shown in the dialog body.</summary>
        public Image? BrandImage { get; set; }

        /// <summary>Edge length (in pixels) of the prefix icon shown inside the dialog body.</summary>
        public int IconSize { get; set; } = 32;

        /// <summary>Button label for the Ok button. Defaults to "Ok".</summary>
        public string Ok { get; set; } = "Ok";

        /// <summary>Button label for the Yes button. Defaults to "Yes".</summary>
        public string Yes { get; set; } = "Yes";

        /// <summary>Button label for the No button. Defaults to "No".</summary>
        public string No { get; set; } = "No";

        /// <summary>Button label for the Cancel button. Defaults to "Cancel".</summary>
        public string Cancel { get; set; } = "Cancel";

        /// <summary>Default caption applied when <see cref="MessageBoxType.Error"/> is used and no explicit caption given.</summary>
        public string Error { get; set; } = "Error";

        /// <summary>Default caption applied when <see cref="MessageBoxType.Warning"/> is used and no explicit caption given.</summary>
        public string Warning { get; set; } = "Warning";

        /// <summary>Default caption applied when <see cref="MessageBoxType.Question"/> is used and no explicit caption given.</summary>
        public string Question { get; set; } = "Question";

        /// <summary>Default caption applied to all other types when no explicit caption given.</summary>
        public string Information { get; set; } = "Information";
    }
}
