/*
 * Extension methods that map a display unit to the imaging library's distance unit and give it a
 * short label, treating pixels apart from physical units.
 */
using System;
using DravoNia.Imaging;

namespace ValbeVio.Presentation.Support
{
    public static class DistanceDisplayUnitFunctions
    {
        public static DistanceUnit ToDistanceUnit(this DistanceDisplayUnit unit)
        {
            switch (unit)
            {
                case DistanceDisplayUnit.Nanometers:
                    return DistanceUnit.Nanometers;

                case DistanceDisplayUnit.Micrometers:
                    return DistanceUnit.Micrometers;

                case DistanceDisplayUnit.Millimeters:
                    return DistanceUnit.Millimeters;

                case DistanceDisplayUnit.Centimeters:
                    return DistanceUnit.Centimeters;

                case DistanceDisplayUnit.Meters:
                    return DistanceUnit.Meters;

                case DistanceDisplayUnit.Kilometers:
                    return DistanceUnit.Kilometers;

                case DistanceDisplayUnit.Inches:
                    return DistanceUnit.Inches;
            }

            // Any unit without a case above, such as Pixels, maps to Unknown.
            return DistanceUnit.Unknown;
        }

        public static bool IsPhysicalUnit(this DistanceDisplayUnit unit)
        {
            // Relies on declaration order: a physical unit is any value after Pixels, up to and
            // including Inches.
            return unit > DistanceDisplayUnit.Pixels && unit <= DistanceDisplayUnit.Inches;
        }

        public static string Abbreviate(this DistanceDisplayUnit unit)
        {
            // Physical units take their label from FourRes through the mapped distance unit;
            // Pixels gets px, and every other unit an empty string.
            if (unit.IsPhysicalUnit())
            {
                return FourRes.Abbreviate(unit.ToDistanceUnit());
            }
            else if (unit == DistanceDisplayUnit.Pixels)
            {
                return "px";
            }

            return String.Empty;
        }
    }
}
