// Plain stand-in for Rhino.UI.Controls.Divider (part of Rhino itself): an Eto Drawable with a Color.
namespace Rhino.UI.Controls;

public class Divider : Eto.Forms.Drawable
{
    public Eto.Drawing.Color Color { get; set; } = Eto.Drawing.Colors.LightGrey;
}
