using System;

namespace TELSAZO.Common.RhinoTables
{
    public static class UnitHelpers
    {
        /// <summary>
        /// Returns the number of units per inch for the given Rhino.UnitSystem:
        /// Millimeters = 25.4, Centimeters = 2.54, Meters = 0.0254, Inches = 1.0, Feet = 1/12, Yards = 1/36
        /// </summary>
        private static double UnitsPerInch(Rhino.UnitSystem u)
        {
            // Unlisted unit systems fall back to millimeters, so any other unit converts as if it
            // were millimeters.
            switch (u)
            {
                case Rhino.UnitSystem.Millimeters: return 25.4;
                case Rhino.UnitSystem.Centimeters: return 2.54;
                case Rhino.UnitSystem.Meters: return 0.0254;
                case Rhino.UnitSystem.Inches: return 1.0;
                case Rhino.UnitSystem.Feet: return 1.0 / 12.0;
                case Rhino.UnitSystem.Yards: return 1.0 / 36.0;
                default: return 25.4;
            }
        }

        /// <summary>
        /// For PDF export when the host gives paper-sized points.
        /// </summary>
        public static double PointsToUnits(double points, Rhino.UnitSystem targetUnits)
        {
            // Zero or negative input yields 0, never a negative length.
            if (points <= 0)
                return 0;
            // There are 72 points per inch: 144 pt is 2 in, which is 50.8 mm.
            double inches = points / 72.0;
            return inches * UnitsPerInch(targetUnits);
        }

        /// <summary>
        /// Converts a length value between Rhino unit systems. If units are the same, returns the input value.
        /// The conversion is based on the number of units per inch for each unit system.
        /// </summary>
        /// <param name="value">The length value to convert, expressed in the source unit</param>
        /// <param name="fromUnit">The source unit system</param>
        /// <param name="toUnit">The target unit system</param>
        /// <returns>The equivalent length value in the target unit system</returns>
        public static double ConvertLength(double value, Rhino.UnitSystem fromUnit, Rhino.UnitSystem toUnit)
        {
            if (fromUnit == toUnit)
                return value;
            // Converts through inches: 10 cm is 10 / 2.54 = 3.937 in, and 3.937 × 25.4 = 100 mm.
            return (value / UnitsPerInch(fromUnit)) * UnitsPerInch(toUnit);
        }

        /// <summary>
        /// Resolves the Rhino DimStyle text nominal height in <paramref name="docUnit"/>.
        /// Explicit model-unit height wins; otherwise <see cref="RhinoTableSpec.BaseFontSizePaperUnits"/> is authored in <see cref="RhinoTableSpec.Units"/>.
        /// </summary>
        public static double ResolveTextHeightForDocument(RhinoTableSpec spec, Rhino.UnitSystem docUnit)
        {
            if (spec == null)
                throw new ArgumentNullException(nameof(spec));
            // Only a positive explicit height wins, and it is returned unconverted as already in
            // model units. Zero or less falls through to converting the paper-unit base size.
            if (spec.ExplicitFontHeightModelUnits > 0)
                return spec.ExplicitFontHeightModelUnits;
            return ConvertLength(spec.BaseFontSizePaperUnits, spec.Units, docUnit);
        }
    }
}
