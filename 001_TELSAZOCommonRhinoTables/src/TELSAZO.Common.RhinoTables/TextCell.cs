using System;

namespace TELSAZO.Common.RhinoTables
{
    public class TextCell : TableCell
    {
        public override CellContentType Type => CellContentType.TEXT;
        
        /// <summary>
        /// No initializer, so Text is null until assigned.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// This is separate from the owning row's TextRole; the two can hold different values.
        /// </summary>
        public RhinoTableRuntimeContext.TableTextRole TextRole { get; set; }

        /// <summary>
        /// Authored MText height in model units (Revit-style definition: nominal cap height).
        /// </summary>
        public double AuthoredTextHeight { get; set; }

        /// <summary>
        /// Reserved for richer rendering: max wrapped line width in local cell X (model units).
        /// </summary>
        public double WrapWidth { get; set; }

        /// <summary>
        /// Reserved for richer rendering: optional cap on wrapped lines when <see cref="AllowWrap"/> is true.
        /// </summary>
        public int MaxLines { get; set; }

        /// <summary>
        /// Reserved for richer rendering: when false, prefer single-line metrics.
        /// </summary>
        public bool AllowWrap { get; set; } = true;
    }
}
