/*
 * Units a distance can be shown in: pixels, metric, astronomical, inches or calibration.
 */
namespace ValbeVio.Presentation.Support {
    public enum DistanceDisplayUnit {
        Undefined, Pixels,
        Nanometers, Micrometers, Millimeters, Centimeters, Meters, Kilometers,
        AstronomicalUnits, LightYears, Parsecs,
        Inches,
        Calibration
    }
}
