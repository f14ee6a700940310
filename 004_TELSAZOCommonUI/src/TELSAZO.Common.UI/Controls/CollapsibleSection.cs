/*
 * Builds a section whose header link toggles a content panel's visibility, with an arrow suffix
 * showing the current state. A single click handler flips the visibility and rebuilds the header
 * text from it, starting from startExpanded.
 */
using Eto.Drawing;
using Eto.Forms;

namespace TELSAZO.Common.UI.Controls;

public class CollapsibleSection : Panel
{
    private readonly LinkButton _toggleButton;
    private readonly Panel _contentPanel;
    private readonly string _title;

    public CollapsibleSection(string title, Control content, bool startExpanded = true)
    {
        _title = title;
        _toggleButton = new LinkButton
        {
            Text = GetHeaderText(startExpanded),
            Font = SystemFonts.Label(9),
            TextColor = SystemColors.ControlText
        };

        _contentPanel = new Panel { Content = content, Visible = startExpanded };

        _toggleButton.Click += (s, e) =>
        {
            // The expanded state lives only in _contentPanel.Visible, and the header text is
            // derived from it after each flip.
            _contentPanel.Visible = !_contentPanel.Visible;
            _toggleButton.Text = GetHeaderText(_contentPanel.Visible);
        };

        var headerLayout = new DynamicLayout
        {
            Padding = new Padding(5),
            DefaultSpacing = new Size(5, 5)
        };
        headerLayout.AddRow(_toggleButton);

        var mainLayout = new DynamicLayout
        {
            DefaultSpacing = new Size(5, 5)
        };
        mainLayout.Add(headerLayout);
        // yscale false keeps the content at its natural height instead of stretching it.
        mainLayout.Add(_contentPanel, yscale: false);

        Content = mainLayout;
    }

    private string GetHeaderText(bool expanded)
    {
        // For example, a title of "Options" gives "Options ▲" when expanded and "Options ▼" when
        // collapsed.
        return expanded
            ? _title + " ▲"
            : _title + " ▼";
    }
}
