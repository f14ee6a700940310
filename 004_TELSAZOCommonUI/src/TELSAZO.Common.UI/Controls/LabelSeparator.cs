/*
 * Shows a text label followed by a divider line that expands to fill the rest of the row. Text and
 * Color pass straight through to the label and the divider.
 */
using Eto.Forms;
using Rhino;
using Rhino.UI.Controls;

namespace TELSAZO.Common.UI.Controls
{

    class LabelSeparator : Panel
    {
        readonly Label m_label;
        readonly Divider m_divider;

        public string Text
        {
            get { return m_label.Text; }
            set { m_label.Text = value; }
        }

        public Eto.Drawing.Color Color
        {
            get { return m_divider.Color; }
            set { m_divider.Color = value; }
        }

        public LabelSeparator()
        {
            m_label = new Label();
            m_divider = new Divider();

            // On macOS the divider colour is set to dark grey; other platforms keep the Divider's
            // default.
            if (Rhino.Runtime.HostUtils.RunningOnOSX)
                m_divider.Color = Eto.Drawing.Colors.DarkGray;

            Content = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                VerticalContentAlignment = VerticalAlignment.Center,
                Spacing = 2,
                Items =
                {
                    m_label,
                    new StackLayoutItem(m_divider, expand:true)
                }
            };
        }
    }

}
