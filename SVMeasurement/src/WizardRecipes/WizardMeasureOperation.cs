/*
 * Static helpers for wizard-configured measurements on a Field. A run can first confirm that every
 * mask and channel a selected category needs is present, then obtain the primary objects of a mask
 * as a label-ordered Feature array. The selected features of categories, groups and lists are
 * flattened into WizardMeasureInfo entries, and the two obsolete ScaleMeasurements overloads use
 * those entries, by position, to rescale result columns. Derived measurements are built from one
 * or two input arrays, either by parsing the measurement's equation string or by applying a fixed
 * operation from GetOperation.
 */
using System;
using System.Collections;
using DravoNia.Modeling;
using DravoNia.Imaging;
using FENDEVO;
using DravoNia.Measurement.FeatureCalculation;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Utility;
using DravoNia.Measurement.Utility;
using ValbeVio.SVMeasurement.WizarRecipes;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.SVMeasurement.WizardRecipes
{
    /// <summary>
    /// Abstract operator base that holds only static helpers; its derived operators share the
    /// validation, object retrieval, feature flattening and derived-value code below.
    /// </summary>
    public abstract class WizardMeasureOperation : OperatorBase
    {
        /// <summary>
        /// This function check the mask indecies and channel indecies from the wizard measurement (configuration UI)
        /// to make sure everything is available bofore measurement.
        /// </summary>
        /// <param name="fov"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        protected static bool CheckMasksAndChannels(Field fov, WizardMeasurementConfig config)
        {
            // Categories are checked in list order, so the exception names the first missing mask
            // or channel. The method either returns true or throws; it never returns false.
            for (int i = 0; i < config.Categories.Count; i++)
            {
                WizardMeasurementCategory category = config.Categories[i];
                // Null categories and categories with no selected features are skipped, so their
                // masks and channels may be absent without error.
                if (category != null && category.SelectedFeatureCount > 0)
                {
                    //Get mask to be measured:
                    Image mask = ImagingUtility.GetMask(fov, category.MaskChannelIndex, category.MaskIndex);
                    if (null == mask)
                    {
                        // A mask channel index of -1 is shown as "RGB" in the message rather than
                        // as a number.
                        string channelIndex = category.MaskChannelIndex == -1 ? "RGB" : category.MaskChannelIndex.ToString();
                        throw new ApplicationException("Failed to find mask " + category.MaskIndex + " of channel " + channelIndex + " for measurement calculation.");
                    }

                    //verify that required channels has been loaded:
                    for (int j = 0; j < category.IntensityGroups.Count; j++)
                    {
                        // Only intensity groups with selected features need their channel loaded.
                        // The morphology group is not checked here, because it only needs the
                        // mask.
                        if (category.IntensityGroups[j].SelectedFeatureCount > 0)
                        {
                            Image channel = ImagingUtility.GetChannel(fov, category.IntensityGroups[j].ChannelIndex);
                            if (null == channel)
                            {
                                throw new ApplicationException("Failed to find channel " + category.IntensityGroups[j].ChannelIndex + " for measurement calculation.");
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null if the recipe or the field is null, and primaryMaskName is then left
        /// unchanged. Otherwise the name is taken from the config even when the mask lookup itself
        /// yields null, so callers must test the returned image as well as the name.
        /// </summary>
        protected static Image GetPrimarMask(WizardMeasurementRecipe measureRecipe, Field fov, ref string primaryMaskName)
        {
            if (null == measureRecipe || null == fov)
            {
                return null;
            }
            Image primaryMask = ImagingUtility.GetMask(fov, measureRecipe.Config.PrimaryMaskChannelIndex, measureRecipe.Config.PrimaryMaskIndex);
            primaryMaskName = measureRecipe.Config.PrimaryMaskName;
            return primaryMask;
        }

        /// <summary>
        /// Returns the objects of a mask so that index k holds the feature labelled k+1. When the
        /// field already holds exactly objectCount objects for the mask, they are reordered by
        /// label. Otherwise the mask is converted to ROIs, and those ROIs are tagged with any
        /// overlay settings stored under maskName. Null fov, mask or label image and a negative
        /// count throw.
        /// </summary>
        [Spec(2592)]
        public static Feature[] GetPrimaryObjects(Field fov, string maskName, Image mask, SVRowWiseImage labelPrimaryMask, int objectCount,
            System.Collections.Hashtable roiSettings, bool createOutline, int z, int t)
        {
            if (null == fov)
            {
                throw new ArgumentNullException("fov");
            }
            if (null == mask)
            {
                throw new ArgumentNullException("mask");
            }
            if (null == labelPrimaryMask)
            {
                throw new ArgumentNullException("labelPrimaryMask");
            }
            if (objectCount < 0)
            {
                throw new ArgumentException("Expected object count greater than zero.");
            }
            //this is to incoporate the derived mask in a field measurement (not field-group)
            if (null != mask.Tags["DerivedMask"])
            {
                mask = (Image)mask.Tags["DerivedMask"];
            }

            Feature[] primaryObjects = fov.GetObjectsArray(mask, z, t, true);
            // An empty result always takes the conversion path, even when objectCount is 0. The
            // flag passed in the call records whether the count differed, which is false only when
            // both counts are zero.
            if (primaryObjects.Length == 0 || primaryObjects.Length != objectCount)
            {
                Image maskChannel = ImagingUtility.GetMaskChannel(fov, mask);
                primaryObjects = MaskConversion.ConvertMaskToROIs(mask, maskChannel, labelPrimaryMask, objectCount,
                    primaryObjects.Length != objectCount, true, createOutline, z, t);
                //mange the roi settings
                FeatureOverlaySettings settings = null;
                // Settings are looked up by maskName. A missing key or a value that is not a
                // FeatureOverlaySettings leaves the features untagged.
                if (null != roiSettings && roiSettings.ContainsKey(maskName))
                {
                    settings = roiSettings[maskName] as FeatureOverlaySettings;
                }
                if (null != settings)
                {
                    foreach (Feature feature in primaryObjects)
                    {
                        // Each converted feature gets both tags, so that later code can find its
                        // ROI type and overlay settings from the feature alone.
                        feature.Tags["ROI Type"] = maskName;
                        feature.Tags["ROI Settings"] = settings;
                    }
                }
            }
            else
            {
                // Slots are filled by label, not by position. For example, with objectCount 3 and
                // features labelled 2, 1, 3, the result holds them as labels 1, 2, 3. A label that
                // never appears leaves its slot null.
                Feature[] orderedObjects = new Feature[objectCount];
                for (int i = 0; i < primaryObjects.Length; i++)
                {
                    int label = primaryObjects[i].Label;
                    // Labels outside 1..objectCount are dropped. Label 0 is background, and a
                    // label above the count has no slot.
                    if (label > 0 && label <= objectCount)    //0 is the background
                    {
                        orderedObjects[label - 1] = primaryObjects[i];
                    }
                }
                primaryObjects = orderedObjects;
            }
            return primaryObjects;
        }

        /// <summary>
        /// Appends the morphology group's features first, then each intensity group's in order, so
        /// the list order follows that layout. ScaleMeasurements reads info[i] as column i, so the
        /// same ordering must be kept if such a list is passed there. The method always returns
        /// true, whatever the groups returned.
        /// </summary>
        protected static bool GetAllSelectedFeaturesOfACategory(WizardMeasurementCategory category,
            ref System.Collections.ArrayList featList)
        {
            GetAllSelectedFeaturesOfAGroup(category.MorphologyGroup, ref featList);
            for (int i = 0; i < category.IntensityGroups.Count; i++)
            {
                GetAllSelectedFeaturesOfAGroup(category.IntensityGroups[i], ref featList);
            }
            return true;

        }


        /// <summary>
        /// Returns false without touching featList when the group is null, has no selected
        /// supported features, or has no measurement lists. The results from the individual lists
        /// are ignored.
        /// </summary>
        protected static bool GetAllSelectedFeaturesOfAGroup(WizardMeasurementGroup group, ref System.Collections.ArrayList featList)
        {

            if (group == null || group.SelectedSupportedFeatureCount == 0 || group.MeasurementLists == null || group.MeasurementLists.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < group.MeasurementLists.Count; i++)
            {
                GetAllSelectedFeaturesOfAList(group.MeasurementLists[i], ref featList);
            }
            return true;
        }

        /// <summary>
        /// Adds one WizardMeasureInfo for each non-null selected feature of the list, copying its
        /// unit type, degree and names, with its OfcMeasure found by feature type. Returns false
        /// without adding anything when the list or its features are null, or when the selected
        /// supported count is 0.
        /// </summary>
        public static bool GetAllSelectedFeaturesOfAList(WizardMeasurementList list, ref System.Collections.ArrayList feat1List)
        {
            bool morphology = false;

            morphology = true;
            if (list == null || list.Features == null || list.SelectedSupportedFeatureCount == 0)
            {
                return false;
            }

            foreach (WizardSingleMeasurement s_mea in list.Features)
            {
                if (s_mea != null && s_mea.IsSelected)
                {
                    OfcMeasure ofcMeasure = SVCellFeatureMgr.GetFeatureType(s_mea.Feature);
                    // Since morphology is true at this point, every selected feature is added,
                    // including those whose type resolves to OfcMeasure.None.
                    if (morphology || ofcMeasure != OfcMeasure.None)
                    {
                        WizardMeasureInfo wMea = new WizardMeasureInfo();
                        wMea.OfcMeasure = ofcMeasure;
                        wMea.UnitType = s_mea.UnitType;
                        wMea.UnitDegree = s_mea.UnitDegree;
                        wMea.GivenName = s_mea.GivenName;
                        wMea.Name = s_mea.Name;
                        feat1List.Add(wMea);
                    }
                }
            }
            return true;
        }

        #region Retire scaling methods to measurement manager for efficiency.

        /// <summary>
        /// scale the measurement utility to the unit of untis since it was measured in the manner RawUnits.
        /// </summary>
        [System.Obsolete]
        protected static double[,] ScaleMeasurements(double[,] data, ArrayList info, FourRes units, FourRes rawUnits)
        {
            // Rescales, in place, each column i of a row-per-object matrix using info[i], and
            // returns the same array. info must hold WizardMeasureInfo entries and have no more
            // entries than the matrix has columns.
            int xi;
            for (int i = 0; i < info.Count; i++)
            {
                WizardMeasureInfo minfo = (WizardMeasureInfo)info[i];
                // When the raw and target resolutions differ, mean intensity columns are
                // multiplied by the square of the raw X resolution. For example, a raw XRes of 0.5
                // multiplies each value by 0.25.
                if (minfo.UnitType == WizardMeasurementUnitType.Intensity && minfo.OfcMeasure == OfcMeasure.Mean && rawUnits != units)
                    for (xi = 0; xi < data.GetLength(0); xi++)
                        data[xi, i] *= System.Math.Pow(rawUnits.XRes, 2);


                // A scale of 1 means no unit change, and the multiply loop at the end is then
                // skipped.
                double scale = 1.0F;

                // Distance values are converted in two steps. For example, with degree 2, raw XRes
                // 0.5, target XRes 2 and a non-pixel unit, a value of 100 becomes 100 × 0.25 = 25
                // and then 25 × 4 = 100.
                if (minfo.UnitType == WizardMeasurementUnitType.Distance)
                {
                    //Check if scaling is needed
                    if (rawUnits != units)
                    {
                        for (xi = 0; xi < data.GetLength(0); xi++)
                            data[xi, i] *= System.Math.Pow(rawUnits.XRes, minfo.UnitDegree);
                    }
                    if (units.XYUnit != DistanceUnit.Pixel)
                    {
                        scale = System.Math.Pow(units.XRes, minfo.UnitDegree);
                    }
                }
                else if (minfo.UnitType == WizardMeasurementUnitType.Depth)
                {
                    // Depth columns scale by the Z resolution raised to the unit degree, unless
                    // the Z unit is pixels.
                    if (units.ZUnit != DistanceUnit.Pixel)
                    {
                        scale = System.Math.Pow(units.ZRes, minfo.UnitDegree);
                    }

                }
                else if (minfo.UnitType == WizardMeasurementUnitType.Time)
                {
                    // Time columns scale by the T resolution raised to the unit degree, unless the
                    // time unit is None.
                    if (units.TUnit != TimeUnit.None)
                    {
                        scale = System.Math.Pow(units.TRes, minfo.UnitDegree);
                    }
                }

                // This scale is applied after any raw-resolution step above, so both factors
                // multiply into the same column.
                if (scale != 1.0f)
                {
                    for (xi = 0; xi < data.GetLength(0); xi++)
                        data[xi, i] *= scale;
                }
            }
            return data;
        }

        [System.Obsolete]
        protected static double[,,] ScaleMeasurements(double[,,] data, ArrayList info, FourRes units, FourRes rawUnits)
        {
            // The same rules as the two-dimensional overload, applied to every element of the
            // first two dimensions for feature index i in the last dimension. The data are changed
            // in place and the same array is returned.
            int xi, yi;
            for (int i = 0; i < info.Count; i++)
            {
                WizardMeasureInfo minfo = (WizardMeasureInfo)info[i];
                // Mean intensity is multiplied by the square of the raw X resolution across the
                // whole plane of values for feature i, but only when raw and target resolutions
                // differ.
                if (minfo.UnitType == WizardMeasurementUnitType.Intensity && minfo.OfcMeasure == OfcMeasure.Mean && rawUnits != units)
                    for (xi = 0; xi < data.GetLength(0); xi++)
                        for (yi = 0; yi < data.GetLength(1); yi++)
                            data[xi, yi, i] *= System.Math.Pow(rawUnits.XRes, 2);


                // A scale of 1 means no unit change, and the final loop over both dimensions is
                // then skipped.
                double scale = 1.0F;

                // Distance follows the same two steps as the two-dimensional overload: first the
                // raw XRes raised to the degree, then the target XRes raised to the degree when
                // the XY unit is not pixels.
                if (minfo.UnitType == WizardMeasurementUnitType.Distance)
                {
                    //Check if scaling is needed
                    if (rawUnits != units)
                    {
                        for (xi = 0; xi < data.GetLength(0); xi++)
                            for (yi = 0; yi < data.GetLength(1); yi++)
                                data[xi, yi, i] *= System.Math.Pow(rawUnits.XRes, minfo.UnitDegree);
                    }
                    if (units.XYUnit != DistanceUnit.Pixel)
                    {
                        scale = System.Math.Pow(units.XRes, minfo.UnitDegree);
                    }
                }
                else if (minfo.UnitType == WizardMeasurementUnitType.Depth)
                {
                    // Depth scales by the Z resolution raised to the degree unless the Z unit is
                    // pixels.
                    if (units.ZUnit != DistanceUnit.Pixel)
                    {
                        scale = System.Math.Pow(units.ZRes, minfo.UnitDegree);
                    }

                }
                else if (minfo.UnitType == WizardMeasurementUnitType.Time)
                {
                    // Time scales by the T resolution raised to the degree unless the time unit is
                    // None.
                    if (units.TUnit != TimeUnit.None)
                    {
                        scale = System.Math.Pow(units.TRes, minfo.UnitDegree);
                    }
                }

                // The final factor is applied to all elements for feature i.
                if (scale != 1.0f)
                {
                    for (xi = 0; xi < data.GetLength(0); xi++)
                        for (yi = 0; yi < data.GetLength(1); yi++)
                            data[xi, yi, i] *= scale;
                }
            }
            return data;
        }
        #endregion
        #region  "Change serveral Derived Measurements When Calculating"

        /// <summary>
        /// Returns null for an empty input. A non-empty equation string takes precedence over the
        /// operation type. The Value input type maps each element on its own; any other type
        /// collapses the input to one statistic that is repeated in every slot.
        /// </summary>
        protected static double[] CalculateDerivedWithOneInput(WizardDerivedMeasurement wdm, double[] input1, FourRes res)
        {

            DerivedMeasurementOperationType opType = wdm.OperationType;
            DerivedInputMeasurementType measType = wdm.Measurement1.Type;

            // This check comes before the equation branch, so an empty input never reaches the
            // parser.
            if (input1.Length == 0)
                return null;

            if (!string.IsNullOrEmpty(wdm.EquationString))
                return CalcWizardDerivedEquation(wdm, input1, null, res);

            if (measType == DerivedInputMeasurementType.Value)
            {
                return CalculateDerivedWithOneInputValueMode(opType, input1);
            }
            else
            {
                // For example, with the Mean type and input [1, 2, 6], every element of the result
                // is 3.
                double[] values = new double[input1.Length];
                double statisticsValue = GetValue(measType, input1);
                for (int i = 0; i < input1.Length; i++)
                    values[i] = statisticsValue;
                return values;
            }
        }

        /// <summary>
        /// Mean, Sum and Median go to the Statistics helpers. Any other type, Value included,
        /// yields NaN, and callers then spread that NaN through the result.
        /// </summary>
        public static double GetValue(DerivedInputMeasurementType measType, double[] input1)
        {
            switch (measType)
            {
                case DerivedInputMeasurementType.Mean:
                    return Statistics.CalcMean(input1);
                case DerivedInputMeasurementType.Sum:
                    return Statistics.CalcSum(input1);
                case DerivedInputMeasurementType.Median:
                    return Statistics.CalcMedian(input1);
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Log and Log10 keep NaN as NaN and map zero or negative inputs to 0 instead of minus
        /// infinity or NaN. For example, Log10 of [100, 0, -5] gives [2, 0, 0]. Abs maps element by
        /// element. Any other operation type returns null.
        /// </summary>
        private static double[] CalculateDerivedWithOneInputValueMode(DerivedMeasurementOperationType opType, double[] input1)
        {
            double[] values = new double[input1.Length];
            switch (opType)
            {
                case DerivedMeasurementOperationType.Log:
                    for (int i = 0; i < input1.Length; i++)
                    {
                        if (double.IsNaN(input1[i]))
                            values[i] = double.NaN;
                        else
                            values[i] = input1[i] <= 0 ? 0 : System.Math.Log(input1[i]);
                    }
                    break;
                case DerivedMeasurementOperationType.Log10:
                    for (int i = 0; i < input1.Length; i++)
                    {

                        if (double.IsNaN(input1[i])) 
                            values[i] = double.NaN;
                        else
                            values[i] = input1[i] <= 0 ? 0 : System.Math.Log10(input1[i]);
                    }
                    break;
                case DerivedMeasurementOperationType.Abs:
                    for (int i = 0; i < input1.Length; i++)
                        values[i] = System.Math.Abs(input1[i]);
                    break;
                default:
                    return null;
            }
            return values;
        }

        /// <summary>
        /// This function calculate derived measurement values. 
        /// </summary>
        /// <param name="wdm">Derived measurement configuration object.</param>
        /// <param name="input1"></param>
        /// <param name="input2"></param>
        /// <param name="t">Time slice in the current Z stack (in a z-volume).</param>
        /// <param name="z">Z-Depth of the current z slice in a given t-timepoint (in a z-volume).</param>
        /// <param name="ids">Optional, if not provided null is passed.
        /// If provided the measured values for the given ids are calculated. If not the all are calculated.</param>
        /// <returns></returns>
        public static double[] CalculateDerivedWithTwoInputs(WizardDerivedMeasurement wdm, double[] input1, double[] input2,
            int t, int z, int[] ids, bool executeOnlyT, int baseSpan, int baseDepth, FourRes res)
        {
            // Both inputs must be non-empty and of equal length, or null is returned. The equation
            // string, if set, overrides the fixed operation. Otherwise each side is used element
            // by element (Value) or reduced to one statistic, and the two are combined for every
            // index.
            DerivedMeasurementOperationType opType = wdm.OperationType;
            DerivedInputMeasurementType meas1Type = wdm.Measurement1.Type;
            DerivedInputMeasurementType meas2Type = wdm.Measurement2.Type;
            // Equal lengths are required even when a side is reduced to a statistic, because the
            // result has one slot for each element of input1.
            if (input1.Length == 0 || input2.Length == 0 || input1.Length != input2.Length)
                return null;

            if (!string.IsNullOrEmpty(wdm.EquationString))
                return CalcWizardDerivedEquation(wdm, input1, input2, res, t, ids);

            double[] values = new double[input1.Length];
            if (null == values)
                return null;

            // An operation type that GetOperation does not know about gives null, so the caller
            // receives no values at all rather than an array of zeros.
            Func<double, double, double> operation = GetOperation(opType);
            if (null == operation)
                return null;

            if (meas1Type == DerivedInputMeasurementType.Value)
            {
                if (meas2Type == DerivedInputMeasurementType.Value)
                {
                    for (int i = 0; i < input1.Length; i++)
                    {
                        values[i] = operation(input1[i], input2[i]);
                    }
                }
                else
                {
                    // For example, with a Value input of [2, 4], a Mean input of [1, 3] and
                    // Difference, val2 is 2 and the result is [0, 2].
                    double val2 = GetValue(meas2Type, input2);
                    for (int i = 0; i < input1.Length; i++)
                        values[i] = operation(input1[i], val2);
                }
            }
            else
            {
                // When neither side is a Value, both collapse to statistics and every slot holds
                // the same number.
                double val1 = GetValue(meas1Type, input1);
                if (meas2Type == DerivedInputMeasurementType.Value)
                {
                    for (int i = 0; i < input1.Length; i++)
                        values[i] = operation(val1, input2[i]);
                }
                else
                {
                    double val2 = GetValue(meas2Type, input2);
                    for (int i = 0; i < input1.Length; i++)
                    {
                        values[i] = operation(val1, val2);
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// This funtion will calculate the measurement value from the equation in the given wdm, for two arrays given in the function called input1 input2.
        /// </summary>
        /// <param name="wdm">Wizard derived measurement which holds the value equation.</param>
        /// <param name="data1"></param>
        /// <param name="data2"></param>
        /// <param name="res"></param>
        /// <param name="t"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static double[] CalcWizardDerivedEquation(WizardDerivedMeasurement wdm, double[] data1, double[] data2, FourRes res, int t = -1, int[] ids = null)
        {
            // Each input is copied and scaled before parsing, so the caller's arrays are not
            // changed. The scaling uses the X and T resolutions and the degree that DataManager
            // holds under each input's measurement name.
            double[] adjustData1 = new double[data1.Length];
            double[] adjustData2 = new double[data2.Length];

            // scale data values before parsing
            DegreeCombo mea1Degree = DataManager.Instance.GetDegree(wdm.Measurement1.MeasurementName);
            DegreeCombo mea2Degree = DataManager.Instance.GetDegree(wdm.Measurement2.MeasurementName);
            // The two inputs are scaled separately because each measurement can have its own
            // degree.
            for (int i = 0; i < data1.Length; i++)
            {
                adjustData1[i] = ScaleConverter.Scale(data1[i], res.XRes, res.TRes, mea1Degree, false);
            }
            for (int i = 0; i < data2.Length; i++)
            {
                adjustData2[i] = ScaleConverter.Scale(data2[i], res.XRes, res.TRes, mea2Degree, false);
            }

            // set temp base name
            DataManager.SetDegreeHint(wdm.Name, DegreeCombo.Empty);
            return WizardMeasurementUtil.ParseMeasurementEquation(wdm, adjustData1, adjustData2, t, ids);
        }

        /// <summary>
        /// Returns a combiner for the two-input operations, or null for any other type. Every
        /// combiner returns NaN if either argument is NaN, so a missing value on one side never
        /// produces a number.
        /// </summary>
        public static Func<double, double, double> GetOperation(DerivedMeasurementOperationType opType)
        {
            switch (opType)
            {
                case DerivedMeasurementOperationType.Sum:
                    return delegate(double d1, double d2)
                    {
                        if (double.IsNaN(d1) || double.IsNaN(d2))
                        {
                            return double.NaN;
                        }
                        else
                        {
                            return d1 + d2;
                        }

                    };
                case DerivedMeasurementOperationType.Product:
                    return delegate(double d1, double d2)
                    {
                        if (double.IsNaN(d1) || double.IsNaN(d2))
                        {
                            return double.NaN;
                        }
                        else
                        {
                            return d1 * d2;
                        }
                    };
                // Ratio checks d1 before d2. For example, 6 and 3 give 2, 0 and 0 give 0, and 5
                // and 0 give double.MaxValue instead of infinity.
                case DerivedMeasurementOperationType.Ratio:
                    return delegate(double d1, double d2)
                    {
                        if (double.IsNaN(d1) || double.IsNaN(d2))
                        {
                            return double.NaN;
                        }
                        else if (d1 == 0)
                        {
                            return 0;
                        }
                        else if (d2 == 0)
                        {
                            return double.MaxValue;
                        }
                        else
                        {
                            return d1 / d2;
                        }
                    };
                // ReverseRatio computes d2 / d1 and mirrors those checks. d2 of 0 gives 0 first,
                // and d1 of 0 gives float.MaxValue widened to double.
                case DerivedMeasurementOperationType.ReverseRatio:
                    return delegate(double d1, double d2)
                    {
                        if (double.IsNaN(d1) || double.IsNaN(d2))
                        {
                            return double.NaN;
                        }
                        else if (d2 == 0)
                        {
                            return 0;
                        }
                        else if (d1 == 0)
                        {
                            return float.MaxValue;
                        }
                        else
                        {
                            return d2 / d1;
                        }
                    };
                // Difference is d1 - d2. ReverseDifference below swaps the order, and
                // AbsDifference drops the sign.
                case DerivedMeasurementOperationType.Difference:
                    return delegate(double d1, double d2)
                    {
                        if (double.IsNaN(d1) || double.IsNaN(d2))
                        {
                            return double.NaN;
                        }
                        else
                        {
                            return d1 - d2;
                        }
                    };
                case DerivedMeasurementOperationType.ReverseDifference:
                    return delegate(double d1, double d2)
                    {
                        if (double.IsNaN(d1) || double.IsNaN(d2))
                        {
                            return double.NaN;
                        }
                        else
                        {
                            return d2 - d1;
                        }
                    };
                case DerivedMeasurementOperationType.AbsDifference:
                    return delegate(double d1, double d2)
                    {
                        if (double.IsNaN(d1) || double.IsNaN(d2))
                        {
                            return double.NaN;
                        }
                        else
                        {
                            return System.Math.Abs(d1 - d2);
                        }
                    };
                case DerivedMeasurementOperationType.Max:
                    return delegate(double d1, double d2)
                    {
                        if (double.IsNaN(d1) || double.IsNaN(d2))
                        {
                            return double.NaN;
                        }
                        else
                        {
                            return System.Math.Max(d1, d2);
                        }
                    };
                case DerivedMeasurementOperationType.Min:
                    return delegate(double d1, double d2)
                    {
                        if (double.IsNaN(d1) || double.IsNaN(d2))
                        {
                            return double.NaN;
                        }
                        else
                        {
                            return System.Math.Min(d1, d2);
                        }
                    };
                // Mean averages the two arguments. For example, 3 and 5 give 4.
                case DerivedMeasurementOperationType.Mean:
                    return delegate(double d1, double d2)
                    {
                        if (double.IsNaN(d1) || double.IsNaN(d2))
                        {
                            return double.NaN;
                        }
                        else
                        {
                            return (d1 + d2) / 2;
                        }
                    };
                default:
                    return null;
            }
        }
        #endregion
    }
}
