/*
 * Plain types shared by the wizard recipes: channel and mask descriptors, where each mask carries
 * its channel, and enums for derived inputs, operations, recipe kinds and units.
 */
using System;

using DravoNia.Measurement.FeatureCalculation;

namespace ValbeVio.SVMeasurement.WizardRecipes
{
    public struct ChannelInfo
    {
        public string Name;
        public int Index;
    }

    public enum DerivedInputMeasurementType
    {
        Value,
        Sum,
        Mean,
        Median
    }

    /// <summary>
    /// Unlike MeasurementOperationType, this has no Contrast and adds Log10 and Abs, so Log is 11
    /// here but 12 there; map between the two by name, not by value.
    /// </summary>
    public enum DerivedMeasurementOperationType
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
        Log,
        Log10,
        Abs
    }

    public struct MaskInfo
    {
        public string Name;
        public int Index;
        public ChannelInfo ChannelInfo;
    }

    public enum MeasurementRecipeType
    {
        ObjectMeasurement,
        MotilityTrajectoryMeasurement,
        SoftTrackingTrajectory
    }

    internal struct WizardMeasureInfo
    {
        public OfcMeasure OfcMeasure;
        public WizardMeasurementUnitType UnitType;
        public int UnitDegree;
        public string GivenName;
        public string Name;
    }

    /// <summary>
    /// Has the same members in the same order as MeasurementUnitType, so their integer values line
    /// up one to one.
    /// </summary>
    public enum WizardMeasurementUnitType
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
