/*
 * Holds a card's size, its placed slots and static geometry, plus the template name and id it is
 * linked to.
 */
#nullable enable
using System;
using System.Collections.Generic;

namespace TELSAZO.Common.RhinoTables.Cards
{
    public sealed class CardDefinition
    {
        public Size2d Size { get; set; }

        public List<CardSlot> Slots { get; set; } = new();

        public List<StaticGeometryItem> StaticGeometry { get; set; } = new();

        public string TemplateName { get; set; } = string.Empty;
        public Guid TemplateId { get; set; } = Guid.Empty;
    }
}
