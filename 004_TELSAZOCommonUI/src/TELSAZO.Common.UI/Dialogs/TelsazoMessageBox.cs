/*
 * Shows a branded, modal message box built from Eto controls and returns the DialogResult of the
 * button the user pressed. Every public Show overload fills in defaults for caption, buttons, type
 * and default button, then passes everything to ShowCore. ShowCore sets the title and a preset
 * result, places an optional picture beside a word-wrapped label, and adds a button row from
 * BuildButtonRow. It then sizes the client area to the measured content and shows the dialog
 * modally, over the parent when one is given. Each button's click handler writes its own result
 * into the dialog before closing it, so that value is what ShowModal returns.
 */
using System;
using Eto.Drawing;
using Eto.Forms;

namespace TELSAZO.Common.UI.Dialogs
{
    /// <summary>
    /// Branded message box. The overloads without a parent show the dialog
    /// unparented; the Control parent overloads show it modal over their parent.
    ///
    /// Layout (horizontal): icon on the left + label on the right; the label
    /// wraps at a fixed width. Button row at the bottom, right-aligned.
    /// </summary>
    public static class TelsazoMessageBox
    {
        /// <summary>
        /// Prefix icon edge length in pixels, used only when no branding object is available to
        /// supply IconSize.
        /// </summary>
        private const int DEFAULT_ICON_SIZE = 32;

        // ---- no parent ----

        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text)
            => ShowCore(null, branding, text, null, MessageBoxButtons.OK, MessageBoxType.Information);

        /// <summary>
        /// A null caption, as passed by the overloads without a caption parameter, makes ShowCore
        /// use the caption that matches the message type.
        /// </summary>
        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, string caption)
            => ShowCore(null, branding, text, caption, MessageBoxButtons.OK, MessageBoxType.Information);

        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, MessageBoxType type)
            => ShowCore(null, branding, text, null, MessageBoxButtons.OK, type);

        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, string caption, MessageBoxType type)
            => ShowCore(null, branding, text, caption, MessageBoxButtons.OK, type);

        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, MessageBoxButtons buttons)
            => ShowCore(null, branding, text, null, buttons, MessageBoxType.Information);

        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, string caption, MessageBoxButtons buttons)
            => ShowCore(null, branding, text, caption, buttons, MessageBoxType.Information);

        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, MessageBoxButtons buttons, MessageBoxType type)
            => ShowCore(null, branding, text, null, buttons, type);

        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, string caption, MessageBoxButtons buttons, MessageBoxType type)
            => ShowCore(null, branding, text, caption, buttons, type);

        /// <summary>
        /// The overloads that take a default button choose which button Enter activates; the others
        /// pass MessageBoxDefaultButton.Default, so the first button in the row becomes the
        /// default.
        /// </summary>
        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
            => ShowCore(null, branding, text, null, buttons, MessageBoxType.Information, defaultButton);

        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, MessageBoxButtons buttons, MessageBoxType type, MessageBoxDefaultButton defaultButton)
            => ShowCore(null, branding, text, null, buttons, type, defaultButton);

        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, string caption, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
            => ShowCore(null, branding, text, caption, buttons, MessageBoxType.Information, defaultButton);

        public static DialogResult Show(TelsazoMessageBoxOptions branding, string text, string caption, MessageBoxButtons buttons, MessageBoxType type, MessageBoxDefaultButton defaultButton)
            => ShowCore(null, branding, text, caption, buttons, type, defaultButton);

        // ---- explicit Control parent ----

        public static DialogResult Show(Control parent, TelsazoMessageBoxOptions branding, string text)
            => ShowCore(parent, branding, text, null, MessageBoxButtons.OK, MessageBoxType.Information);

        /// <summary>
        /// These overloads mirror the unparented ones, but ShowCore passes the parent to ShowModal
        /// so the dialog is modal over that control.
        /// </summary>
        public static DialogResult Show(Control parent, TelsazoMessageBoxOptions branding, string text, string caption)
            => ShowCore(parent, branding, text, caption, MessageBoxButtons.OK, MessageBoxType.Information);

        public static DialogResult Show(Control parent, TelsazoMessageBoxOptions branding, string text, MessageBoxType type)
            => ShowCore(parent, branding, text, null, MessageBoxButtons.OK, type);

        public static DialogResult Show(Control parent, TelsazoMessageBoxOptions branding, string text, string caption, MessageBoxButtons buttons, MessageBoxType type)
            => ShowCore(parent, branding, text, caption, buttons, type);

        public static DialogResult Show(Control parent, TelsazoMessageBoxOptions branding, string text, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
            => ShowCore(parent, branding, text, null, buttons, MessageBoxType.Information, defaultButton);

        public static DialogResult Show(Control parent, TelsazoMessageBoxOptions branding, string text, MessageBoxButtons buttons, MessageBoxType type, MessageBoxDefaultButton defaultButton)
            => ShowCore(parent, branding, text, null, buttons, type, defaultButton);

        public static DialogResult Show(Control parent, TelsazoMessageBoxOptions branding, string text, string caption, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
            => ShowCore(parent, branding, text, caption, buttons, MessageBoxType.Information, defaultButton);

        public static DialogResult Show(Control parent, TelsazoMessageBoxOptions branding, string text, string caption, MessageBoxButtons buttons, MessageBoxType type, MessageBoxDefaultButton defaultButton)
            => ShowCore(parent, branding, text, caption, buttons, type, defaultButton);

        // ---- core ----

        private static DialogResult ShowCore(
            Control parent,
            TelsazoMessageBoxOptions branding,
            string text,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxType type,
            MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Default)
        {
            // The dialog is disposed when ShowCore returns, after ShowModal has handed back the
            // result. Result is preset so that closing the window without pressing a button
            // returns the cautious choice for the button set.
            using var dialog = new Dialog<DialogResult>
            {
                Title = caption ?? DefaultCaptionFor(type, branding),
                Icon = branding.BrandIcon,
                Resizable = false,
                AutoSize = false,
                Padding = new Padding(16),
                Result = DefaultResultFor(buttons),
            };

            // The icon frame nearest IconSize is preferred over BrandImage; if neither is set,
            // picture stays null and the first column holds an empty panel instead.
            var picture = branding?.BrandIcon != null
                ? TELSAZO.Common.UI.Utilities.IconUtilities.SelectBestFrame(branding.BrandIcon, branding.IconSize)
                : branding?.BrandImage;

            int iconSize = branding?.IconSize ?? DEFAULT_ICON_SIZE;
            // A fixed label width makes word wrap break long text into more lines rather than
            // widen the dialog.
            int dialogWidth = 280;

            // HORIZONTAL layout: icon (column 1, auto-width) + label (column 2,
            // stretch). Without an image an empty panel holds the first column.
            var contentRow = new TableLayout
            {
                Spacing = new Size(12, 0),
                Rows =
                {
                    new TableRow(
                        picture != null
                            ? new TableCell(new ImageView { Image = picture, Size = new Size(iconSize, iconSize) }, false)
                            : new TableCell(new Panel { Size = Size.Empty }, false),
                        new TableCell(new Label { Text = text, Wrap = WrapMode.Word, Width = dialogWidth }, true)
                        ),
                }
            };

            var buttonsBar = BuildButtonRow(dialog, buttons, defaultButton, branding);

            dialog.Content = new TableLayout
            {
                Spacing = new Size(0, 16),
                Rows =
                {
                    new TableRow(contentRow),
                    new TableRow(new TableCell(buttonsBar, true)),
                },
            };

            // Measures the whole layout at its preferred size and adds the dialog padding on both
            // sides. For example, content of 320×90 with 16 padding gives a client size of
            // 352×122.
            Size EnsureDialogBigEnoughForContent()
            {
                var preferred = Size.Round(dialog.Content.GetPreferredSize());
                return new Size(
                    preferred.Width + dialog.Padding.Left + dialog.Padding.Right,
                    preferred.Height + dialog.Padding.Top + dialog.Padding.Bottom);
            }

            // Sets the size before showing so the first frame already fits the text and buttons.
            dialog.ClientSize = EnsureDialogBigEnoughForContent();
            // Measures again once the dialog is on screen, because the preferred size can differ
            // after the native controls exist. Math.Max only ever grows each dimension, so a
            // larger current size is kept.
            dialog.Shown += (_, _) =>
            {
                var min = EnsureDialogBigEnoughForContent();
                var current = dialog.ClientSize;
                dialog.ClientSize = new Size(
                    Math.Max(current.Width, min.Width),
                    Math.Max(current.Height, min.Height));
            };

            // A null parent shows the dialog without an owner; otherwise it is modal over the
            // given control.
            return parent == null ? dialog.ShowModal() : dialog.ShowModal(parent);
        }

        /// <summary>
        /// Builds the right-aligned row of buttons for the requested set, wiring each button to set
        /// the dialog result and close it. It marks one button as the dialog's default and the last
        /// button as its abort button.
        /// </summary>
        private static Control BuildButtonRow(
            Dialog<DialogResult> dialog,
            MessageBoxButtons buttons,
            MessageBoxDefaultButton defaultButton,
            TelsazoMessageBoxOptions branding)
        {
            var layout = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Center,
            };

            // Maps the requested default button to the result that the default button must carry.
            // Default keeps the set's own first choice; any value other than Default, No or Cancel
            // resolves to Yes when the fallback is Yes, otherwise to Ok. For example, YesNoCancel
            // with No gives No, so the No button becomes the default.
            DialogResult DefaultResult(DialogResult fallback)
            {
                return defaultButton switch
                {
                    MessageBoxDefaultButton.Default => fallback,
                    MessageBoxDefaultButton.No => DialogResult.No,
                    MessageBoxDefaultButton.Cancel => DialogResult.Cancel,
                    _ => fallback == DialogResult.Yes ? DialogResult.Yes : DialogResult.Ok,
                };
            }

            // A button becomes DefaultButton only when its result equals defaultResult. isAbort
            // marks the button Eto activates on Escape.
            void AddButton(string text, DialogResult result, DialogResult defaultResult, bool isAbort = false)
            {
                var button = new Button { Text = text };
                // The result must be stored before Close so that ShowModal returns this button's
                // value and not the preset one.
                button.Click += (_, _) =>
                {
                    dialog.Result = result;
                    dialog.Close();
                };
                if (defaultResult == result)
                {
                    dialog.DefaultButton = button;
                }
                if (isAbort)
                {
                    dialog.AbortButton = button;
                }
                layout.Items.Add(button);
            }

            // Buttons are added in reading order, with the affirmative button first and the
            // cancelling one last. In each multi-button set, the last button is the abort button.
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                {
                    var defaultResult = DefaultResult(DialogResult.Ok);
                    AddButton(branding.Ok, DialogResult.Ok, defaultResult);
                    AddButton(branding.Cancel, DialogResult.Cancel, defaultResult, isAbort: true);
                    break;
                }
                case MessageBoxButtons.YesNo:
                {
                    var defaultResult = DefaultResult(DialogResult.Yes);
                    AddButton(branding.Yes, DialogResult.Yes, defaultResult);
                    AddButton(branding.No, DialogResult.No, defaultResult, isAbort: true);
                    break;
                }
                case MessageBoxButtons.YesNoCancel:
                {
                    var defaultResult = DefaultResult(DialogResult.Yes);
                    AddButton(branding.Yes, DialogResult.Yes, defaultResult);
                    AddButton(branding.No, DialogResult.No, defaultResult);
                    AddButton(branding.Cancel, DialogResult.Cancel, defaultResult, isAbort: true);
                    break;
                }
                // Handles OK and any other unlisted value: a single Ok button that is both the
                // default and the abort button.
                default:
                    AddButton(branding.Ok, DialogResult.Ok, DialogResult.Ok, isAbort: true);
                    break;
            }

            return layout;
        }

        /// <summary>
        /// Gives the result returned when the dialog closes without a button press. Cancel is used
        /// wherever a Cancel button exists, No for YesNo, and Ok otherwise.
        /// </summary>
        private static DialogResult DefaultResultFor(MessageBoxButtons buttons) => buttons switch
        {
            MessageBoxButtons.OKCancel => DialogResult.Cancel,
            MessageBoxButtons.YesNo => DialogResult.No,
            MessageBoxButtons.YesNoCancel => DialogResult.Cancel,
            _ => DialogResult.Ok,
        };

        /// <summary>
        /// Picks the branding caption for the type, used only when no explicit caption was passed.
        /// Information and any type not listed fall back to the Information caption.
        /// </summary>
        private static string DefaultCaptionFor(MessageBoxType type, TelsazoMessageBoxOptions branding) => type switch
        {
            MessageBoxType.Error => branding.Error,
            MessageBoxType.Warning => branding.Warning,
            MessageBoxType.Question => branding.Question,
            _ => branding.Information,
        };
    }
}
