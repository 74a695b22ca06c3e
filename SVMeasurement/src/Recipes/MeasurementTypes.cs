/*
 * Declares enums that classify cell masks, measurement categories, configuration kinds, combining
 * operations and unit kinds, plus an internal record that pairs a measure with its unit type and
 * degree.
 */
using DravoNia.Measurement.FeatureCalculation;

namespace ValbeVio.SVMeasurement.Recipes
{
    public enum CellMaskType
    {
        Unknown,
        CellBoundary,
        Cytoplasm,
        Nucleus,
        WholeCell,
        SpotAndFiber
    }

    /// <summary>
    /// Member order differs from CellMaskType after Cytoplasm: Nucleus is 3 there and 4 here, so
    /// converting between the two by integer value mismatches the names.
    /// </summary>
    public enum CellMeasurementCategory
    {
        Unknown,
        CellBoundary,
        Cytoplasm,
        WholeCell,
        Nucleus,
        SpotAndFiber,
        CellBoundaryToSpotAndFiber,
        CytoplasmToSpotAndFiber,
        WholeCellToSpotAndFiber,
        NucleusToSpotAndFiber,
        CellBoundaryToNucleus,
        CytoplasmToNucleus,
        WholeCellToNucleus,
        WholeCellToCellBoundary,
        CytoplasmToCellBoundary,
        InterCell
    }

    /// <summary>
    /// Internal, so only this assembly can build these records.
    /// </summary>
    internal struct MeasureInfo
    {
        public OfcMeasure OfcMeasure;
        public MeasurementUnitType UnitType;
        public int UnitDegree;
    }

    public enum MeasurementConfigType
    {
        Unknown,
        Cell,
        Neuron,
        Spine,
        Tissue,
        Custom
    }

    public enum MeasurementOperationType
    {
        None,
        Sum,
        Product,
        Ratio,
        ReverseRatio,
        Difference,
        ReverseDifference,
        AbsDifference,
        Max,
        Min,
        Mean,
        Contrast,
        Log
    }

    public enum MeasurementUnitType
    {
        None,
        Intensity,
        Distance,
        Depth,
        Rotation,
        Time,
        Other
    }
}
