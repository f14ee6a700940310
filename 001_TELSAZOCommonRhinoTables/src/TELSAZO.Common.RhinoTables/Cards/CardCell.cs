/*
 * A table cell whose content is a card, optionally drawn with a border.
 */
#nullable enable
namespace TELSAZO.Common.RhinoTables.Cards
{
    public sealed class CardCell : TableCell
    {
        public override CellContentType Type => CellContentType.CARD;

        public CardDefinition? Card { get; set; }
        public bool DrawBorder { get; set; }
    }
}
