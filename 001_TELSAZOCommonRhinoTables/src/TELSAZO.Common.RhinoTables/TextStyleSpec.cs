using System;

namespace TELSAZO.Common.RhinoTables
{
    /// <summary>
    /// Optional per-role overrides to align with a custom Revit-like type catalog.
    /// Unset numeric fields fall back to <see cref="RhinoTableSpec"/> defaults.
    /// </summary>
    public sealed class TextStyleSpec
    {
        /// <summary>
        /// Deprecated. Previously allowed pointing the cell overlay at a document text style.
        /// </summary>
        [Obsolete("Named per-role document styles are no longer created. All typography is " +
                  "applied via per-object DimensionStyle overrides against a single shared " +
                  "base style. This property is ignored.")]
        public string StyleName { get; set; }

        /// <summary>Nominal cap height / text height in model units.</summary>
        public double? TextHeight { get; set; }

        /// <summary>Revit-style line spacing multiplier; must be &gt;= 1.0 when set.</summary>
        public double? HeightMultiplier { get; set; }

        /// <summary>Font family name for MText. Null/empty falls back to the family setting or document default.</summary>
        public string FontName { get; set; }

        /// <summary>True = bold, false = regular weight. Null = use DefaultSettings.TextHeaderBold.</summary>
        public bool? Bold { get; set; }

        /// <summary>True = italic, false = upright. Null = use DefaultSettings.TextHeaderItalic.</summary>
        public bool? Italic { get; set; }
    }
}
