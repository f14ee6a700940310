/*
 * Defines the kinds of slot a card can hold, each with an id and 2D bounds: an image thumbnail
 * with size and optional corner rounding or notches, a text block with font role, height, wrapping
 * limits, alignment and an optional graphic role, and a nested table given by rows, a spec or a
 * reference string.
 */
#nullable enable

namespace TELSAZO.Common.RhinoTables.Cards
{
    /// <summary>
    /// Base class for describing the possible slots of a card
    /// </summary>
    public abstract class CardSlot
    {
        public string Id { get; set; } = string.Empty;
        public Interval2d Bounds { get; set; } 
    }

    public sealed class ThumbnailSlot : CardSlot
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public ImageRef? Image { get; set; }

        // Optional rounding/clip shape
        public double CornerRadius { get; set; }
        public bool NotchedCorners { get; set; }
    }

    public sealed class TextSlot : CardSlot
    {
        public RhinoTableRuntimeContext.TableTextRole FontRole { get; set; }
        public double TextHeight { get; set; }
        public string Text { get; set; }
        public bool AllowWrap { get; set; }
        public double WrapWidth { get; set; }
        public int MaxLines { get; set; }
        public CellHorizontalAlignment HorizontalAlignment { get; set; }
        public CellVerticalAlignment VerticalAlignment { get; set; }
        public Graphics.RhinoTableGraphicRole? GraphicRole { get; set; } 
    }

    public sealed class SubTableSlot : CardSlot
    {
        /// <summary>
        /// Rows, Spec and TableRef are separate properties; nothing in this class requires any one
        /// of them to be set.
        /// </summary>
        public TableRow[]? Rows { get; set; }
        public RhinoTableSpec? Spec { get; set; }
        public string TableRef { get; set; } = string.Empty;
    }
}
