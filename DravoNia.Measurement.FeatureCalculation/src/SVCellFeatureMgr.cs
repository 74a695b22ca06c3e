/*
 * Calculates per-object image features for one or more mask types, assembles them into named,
 * ordered feature vectors, and also provides static helpers for time-series statistics, tau
 * fitting and feature naming. A caller constructs SVCellFeatureMgr with object and mask-type
 * counts, then selects features; this appends setups to featList and flags the basic features they
 * need in basicFeatSelected. Each Calculate method fills the basicFeatures cache for the flagged
 * features through SVCellFeatureCalculation, then walks featList in order, reading basic values
 * from the cache or combining two cached values for derived ones. Output columns therefore follow
 * selection order, the same order GetSelectedFeatureNames reports. The cache persists between
 * calls, so a value changes only when its mask and object are recalculated.
 */
using System;
using System.Collections;

namespace DravoNia.Measurement.FeatureCalculation
{
    public sealed class SVCellFeatureMgr
    {
        /// <summary>
        /// Number of OfcMeasure names. The per-feature arrays get one more slot than this so a
        /// feature's integer value indexes them directly, and feature indices 1 through this count
        /// are scanned during calculation.
        /// </summary>
        int OFCFeatureCount = Enum.GetNames(typeof(OfcMeasure)).Length;

        /// <summary>
        /// Combination applied to two cached basic values for a derived feature. OPERATION_COUNT
        /// evaluates to 8 (LOG is 7) and has no case in GetCalculatedDerivedFeature, so a setup
        /// carrying it yields 0.
        /// </summary>
        public enum OperationType_e
        {
            ADD = 0,
            SUBTRACT,
            MULTIPY,
            DIVIDE,
            MAXIMUM,
            MINIMUM,
            AVERAGE,
            LOG,
            OPERATION_COUNT = LOG+1,
        }

        /// <summary>
        /// Base names indexed by the integer value of a feature, shared by setup naming and
        /// GetFeatureBasename; slot 0 holds the placeholder for no feature. Several entries differ
        /// from the strings GetFeatureType accepts, e.g. "RoiWidth" here versus "Width" there, so
        /// the two are not inverses.
        /// </summary>
        private static string[] featBaseNames=new string[]
        {
            "Unknown",
            "X0",
            "Y0",
            "RoiWidth",
            "RoiHeight",
            "CentroidX",
            "CentroidY",
            "Perimeter",
            "Area",
            "AreaRatio",
            "Component Count",
            "Compactness",
            "I2Ratio",
            "I2Ratio1",
            "XUnitDirection",
            "YUnitDirection",
            "XUnitDirection1",
            "YUnitDirection1",
            "Direction",
            "Length",
            "Width",
            "Orientation",
            "LengthWidthRatio",
            "TotalIntensity",
            "MedianIntensity",
            "MeanIntensity",
            "TrimIntensity",
            "TrimMeanIntensity",
            "MaxIntensity",
            "MinIntensity",
            "LowIntensity",
            "HighIntensity",
            "StdDevIntensity",
            "CV",
            "SignalUniformity",
            "SignalCompactness",
            "MaxBdXProjection",
            "StdDevBdXProjection",
            "MaxBdYProjection",
            "StdDevBdYProjection"
        };

        /// <summary>
        /// BASIC reads one cached value; DERIVED combines two cached values through an
        /// OperationType_e.
        /// </summary>
        public enum FeatCalType_e
        {
            BASIC,
            DERIVED
        }

        /// <summary>
        /// One selected output column. A BASIC setup uses only maskType1Idx and maskType1FeatIdx;
        /// the second mask, second feature and operationType are read only for DERIVED setups.
        /// featName is what GetSelectedFeatureNames returns for the column.
        /// </summary>
        public struct SVCellFeatSetup
        {
            public FeatCalType_e featCalType;
            public int maskType1Idx;
            public int maskType1FeatIdx;
            public int maskType2Idx;
            public int maskType2FeatIdx;
            public OperationType_e operationType;
            public string featName;
        }
        /// <summary>
        /// Number of objects per labeled mask; valid object indices run from 1 to this value.
        /// </summary>
        private int objectCount;

        private int maskTypeCount;
        private String[] maskTypeNames;
        /// <summary>
        /// Only SelectBasicFeatures sets this true; until then both basic calculation methods
        /// throw, even when derived setups exist.
        /// </summary>
        private bool readyForFeatCal;
        /// <summary>
        /// Counts setups appended by the two Setup methods, growing with every call, duplicates
        /// included.
        /// </summary>
        private int totalFeatuerCount;
        /// <summary>
        /// Flags [mask type, feature index] pairs that the calculation step must fetch; set by
        /// either Setup method and cleared only by Initialization.
        /// </summary>
        private bool[,] basicFeatSelected;
        /// <summary>
        /// Cache of computed values laid out as [object, mask type, feature]. Object slot 0 is not
        /// written by the calculation methods, and entries stay Double.MaxValue until calculated.
        /// </summary>
        private double[, ,] basicFeatures;

        /// <summary>
        /// Ordered SVCellFeatSetup entries; their order fixes the column order of every result
        /// array and of GetSelectedFeatureNames.
        /// </summary>
        private ArrayList featList;

        /// <summary>
        /// Sets up one object and one mask type called theMaskTypeName.
        /// </summary>
        public SVCellFeatureMgr(String theMaskTypeName)
        {
            // These locals shadow the fields of the same name; the fields themselves are assigned
            // inside Initialization.
            int objectCount = 1;
            int maskTypeCount = 1;
            string[] maskTypeNames = new string[] { theMaskTypeName };

            Initialization(maskTypeCount, objectCount, maskTypeNames);
        }
        /// <summary>
        /// One object, with theMaskTypeCount mask types named from the first entries of
        /// maskTypeNames.
        /// </summary>
        public SVCellFeatureMgr(int theMaskTypeCount, String[] maskTypeNames)
        {
            int objectCount = 1; 
            Initialization (objectCount, theMaskTypeCount, maskTypeNames);
        }
        /// <summary>
        /// theObjectCount objects under a single mask type, the shape
        /// CalculateFeaturesForAllObjectsForTimeLapse needs.
        /// </summary>
        public SVCellFeatureMgr(string theMaskTypeName, int theObjectCount)
        {
            int maskTypeCount = 1;
            string[] maskTypeNames = new string[] { theMaskTypeName };

            Initialization(theObjectCount, maskTypeCount, maskTypeNames);
        }
        public SVCellFeatureMgr(int theObjectCount,int theMaskTypeCount, String[] theMaskTypeNames)
        {
            Initialization(theObjectCount, theMaskTypeCount, theMaskTypeNames);
        }

        /// <summary>
        /// Validates the counts, copies the first theMaskTypeCount names, clears all feature flags,
        /// fills the cache with Double.MaxValue and starts an empty feature list. Names beyond the
        /// count are ignored, while fewer names than the count throw. It returns true whenever it
        /// does not throw.
        /// </summary>
        protected bool Initialization(int theObjectCount, int theMaskTypeCount, String[] theMaskTypeNames)
        {
            int i, j, s;
            if (theMaskTypeCount < 1)
            {
                throw (new ApplicationException("Invalid mask count: " + theMaskTypeCount + "."));
            }
            if (theMaskTypeNames.Length < theMaskTypeCount)
            {
                throw (new ApplicationException("Not enough mask names: " + theMaskTypeNames.Length + "."));
            }
            if (theObjectCount < 1)
            {
                throw (new ApplicationException("No object for feature calculation."));
            }

            objectCount = theObjectCount;

            maskTypeCount = theMaskTypeCount;
            // The names are copied so later changes to the caller's array do not alter feature
            // names.
            maskTypeNames = new string[theMaskTypeCount];
            for (i = 0; i < theMaskTypeCount; ++i)
            {
                maskTypeNames[i] = theMaskTypeNames[i];
            }
            readyForFeatCal = false;
            totalFeatuerCount = 0;

            basicFeatSelected = new bool[theMaskTypeCount, OFCFeatureCount + 1];

            for (i = 0; i < theMaskTypeCount; ++i)
            {
                for (j = 0; j < OFCFeatureCount + 1; ++j)
                {
                    basicFeatSelected[i, j] = false;
                }
            }

            // The object dimension is theObjectCount + 1 so object indices 1..theObjectCount map
            // directly; e.g. 3 objects give slots 0 to 3.
            basicFeatures = new double[theObjectCount + 1, theMaskTypeCount, OFCFeatureCount + 1];

            for (s = 0; s <= theObjectCount; ++s)
            {
                for (i = 0; i < theMaskTypeCount; ++i)
                {
                    for (j = 0; j < OFCFeatureCount + 1; ++j)
                    {
                        // Double.MaxValue marks a value never calculated; a BASIC feature read
                        // before calculation returns it unchanged.
                        basicFeatures[s, i, j] = Double.MaxValue;
                    }
                }
            }

            featList = new ArrayList();

            return (true);
        }

        /// <summary>
        /// Appends one BASIC setup and flags its feature for calculation. Only the upper bound of
        /// the mask index is checked, and theFeatIdx is used directly as an index into
        /// featBaseNames and basicFeatSelected. Selecting the same feature twice adds two identical
        /// columns.
        /// </summary>
        protected bool SetupOneBasicFeature(int theMaskTypeIdx, int theFeatIdx)
        {
            SVCellFeatSetup newFeatSetup;

            if (theMaskTypeIdx >= maskTypeCount)
            {
                throw (new ApplicationException("Invalid mask index: " + theMaskTypeIdx + "(<" + maskTypeCount + ")."));
            }

            newFeatSetup = new SVCellFeatSetup();

            newFeatSetup.featCalType = FeatCalType_e.BASIC;
            newFeatSetup.maskType1Idx = theMaskTypeIdx;
            newFeatSetup.maskType1FeatIdx = theFeatIdx;
            // Name example: mask "Nuc" with feature index 8 gives "Nuc_Area".
            newFeatSetup.featName = maskTypeNames[theMaskTypeIdx] + "_" + featBaseNames[theFeatIdx];
            featList.Add(newFeatSetup);
            ++totalFeatuerCount;

            // The flag is what makes the calculation methods request this feature; without it the
            // column would read Double.MaxValue.
            basicFeatSelected[theMaskTypeIdx, theFeatIdx] = true;
            return (true);
        }

        /// <summary>
        /// Appends one DERIVED setup combining a feature of mask 1 with a feature of mask 2, and
        /// flags both operands because GetCalculatedDerivedFeature reads both from the cache. It
        /// does not set readyForFeatCal.
        /// </summary>
        protected bool SetupOneDeriveFeature(int theMaskType1Idx,int theFeat1Idx,int theMaskType2Idx,int theFeat2Idx,OperationType_e opType)
        {
            SVCellFeatSetup newFeatSetup;

            if (theMaskType1Idx >= maskTypeCount)
            {
                throw( new ApplicationException ("Invalid mask 1 index: "+theMaskType1Idx+"(<"+maskTypeCount+")."));
            }
            if (theMaskType2Idx >= maskTypeCount)
            {
                throw (new ApplicationException("Invalid mask 2 index: " + theMaskType2Idx + "(<" + maskTypeCount + ")."));
            }

            newFeatSetup = new SVCellFeatSetup();

            newFeatSetup.featCalType = FeatCalType_e.DERIVED;
            newFeatSetup.maskType1Idx = theMaskType1Idx;
            newFeatSetup.maskType1FeatIdx = theFeat1Idx;
            newFeatSetup.maskType2Idx = theMaskType2Idx;
            newFeatSetup.maskType2FeatIdx = theFeat2Idx;
            newFeatSetup.operationType = opType;
            // Name example: masks "Nuc" and "Cyto" with features 8 and 7 give
            // "Nuc_Area_Cyto_Perimeter"; the operation is not part of the name.
            newFeatSetup.featName = maskTypeNames[theMaskType1Idx] + "_" + featBaseNames[theFeat1Idx] + "_" + maskTypeNames[theMaskType2Idx] + "_" + featBaseNames[theFeat2Idx];
            featList.Add(newFeatSetup);
            ++totalFeatuerCount;

            basicFeatSelected[theMaskType1Idx, theFeat1Idx] = true;
            basicFeatSelected[theMaskType2Idx, theFeat2Idx] = true;

            return (true);
        }

        /// <summary>
        /// Single-object form that stores results under object 1, which is the object index the
        /// single-object Calculate methods read back.
        /// </summary>
        protected bool CalculateBasicFeaturesForOneObject(int grayLevelOfMask, FENDEVO.SVRowWiseImage mask, FENDEVO.SVRowWiseImage intensityImg, int maskTypeIdx)
        {
            int objIndex = 1; // default
            return (CalculateBasicFeaturesForOneObject(objIndex, grayLevelOfMask, mask, intensityImg, maskTypeIdx));
        }
        /// <summary>
        /// Fills the cache for one object and one mask type with every feature flagged for that
        /// mask. It throws on a bad object index, before any selection, or when the feature routine
        /// fails, so a returned value is always true.
        /// </summary>
        protected bool CalculateBasicFeaturesForOneObject(int objIndex,int grayLevelOfMask, FENDEVO.SVRowWiseImage mask, FENDEVO.SVRowWiseImage intensityImg, int maskTypeIdx)
        {
            int i;

            if (objIndex<1||objIndex>objectCount)
            {
                throw ( new ApplicationException ("Incorrect object index: "+objIndex+"."));
            }
            if (readyForFeatCal == false)
            {
                throw ( new ApplicationException ("Not ready for feature calculation."));
            }

            int selectedFeatCount;
            int[] featIDXs = new int[OFCFeatureCount];

            selectedFeatCount=0;
            // The scan starts at 1 because slot 0 is not a feature, and indices are gathered in
            // ascending order; with flags on 8 and 25, featIDXs begins [8, 25].
            for (i=1;i<=OFCFeatureCount;++i)
            {
                if (basicFeatSelected[maskTypeIdx,i]==true)
                {
                    featIDXs[selectedFeatCount] = i;
                    ++selectedFeatCount;
                }
            }

            // With no feature flagged for this mask nothing is calculated and the cache is left as
            // it was.
            if (selectedFeatCount == 0)
            {
                return (true);
            }

            // The callee receives an array exactly as long as the selection, and feats is sized to
            // match.
            int[] calFeatIDXs = new int[selectedFeatCount];
            for (i = 0; i < selectedFeatCount; ++i)
            {
                calFeatIDXs[i] = featIDXs[i];
            }

            double[] feats = new double[selectedFeatCount];
            // GetFeaturesOfFirstObject fills feats in the order of calFeatIDXs, so feats[i]
            // belongs to feature calFeatIDXs[i].
            if (SVCellFeatureCalculation.GetFeaturesOfFirstObject(grayLevelOfMask, mask, intensityImg, calFeatIDXs, ref feats) == false)
            {
                throw (new ApplicationException("Failed to calculate basic features for mask " + maskTypeIdx + "."));
            }

            for (i = 0; i < selectedFeatCount; ++i)
            {
                // Only flagged entries are overwritten; other features of this object keep earlier
                // values or Double.MaxValue.
                basicFeatures[objIndex, maskTypeIdx, calFeatIDXs[i]] = feats[i];
            }

            return (true);
        }

        /// <summary>
        /// All-object counterpart: numObjects must equal the constructor's object count, and the
        /// labeled mask is processed in one call that yields a row per object. asBoundaryFeatures
        /// picks the boundary-feature routine instead of the region one; both fill the same
        /// [object, feature] layout.
        /// </summary>
        protected bool CalculateBasicFeaturesForAllObjects(int numObjects, FENDEVO.SVRowWiseImage labeledMask, FENDEVO.SVRowWiseImage intensityImg, int maskTypeIdx, bool asBoundaryFeatures)
        {
            int i, j;

            if (numObjects != objectCount)
            {
                throw(new ApplicationException ("Incorrect object count: "+numObjects+"."));
            }
            if (readyForFeatCal == false)
            {
                throw (new ApplicationException("Not ready for feature calculation."));
            }

            int selectedFeatCount;
            int[] featIDXs = new int[OFCFeatureCount];
            selectedFeatCount = 0;
            for (i = 1; i <= OFCFeatureCount; ++i)
            {
                if (basicFeatSelected[maskTypeIdx, i] == true)
                {
                    featIDXs[selectedFeatCount] = i;
                    ++selectedFeatCount;
                }
            }

            if (selectedFeatCount == 0)
            {
                return(true);
            }

            int[] calFeatIDXs =new int[selectedFeatCount];
            for (i = 0; i < selectedFeatCount; ++i)
            {
                calFeatIDXs[i] = featIDXs[i];
            }

            // Row 0 is allocated but not copied, matching the 1-based object indices of the cache.
            double[,] feats = new double[numObjects+1,selectedFeatCount];
            if (asBoundaryFeatures == true)
            {
                if (SVCellFeatureCalculation.getBoundaryFeaturesOfAllObjects(numObjects, labeledMask, intensityImg, calFeatIDXs, ref feats) == false)
                {
                    throw (new ApplicationException("Failed to calculate basic boundary features for mask " + maskTypeIdx + "."));
                }
            }
            else
            {
                if (SVCellFeatureCalculation.getFeaturesOfAllObjects(numObjects, labeledMask, intensityImg, calFeatIDXs, ref feats) == false)
                {
                    throw (new ApplicationException("Failed to calculate basic features for mask " + maskTypeIdx + "."));
                }
            }

            // Example: 2 objects with features [8, 25] write cache entries [1,m,8], [1,m,25],
            // [2,m,8] and [2,m,25].
            for (j = 1; j <= numObjects; ++j)
            {
                for (i = 0; i < selectedFeatCount; ++i)
                {
                    basicFeatures[j, maskTypeIdx, calFeatIDXs[i]] = feats[j, i];
                }
            }
            

            return (true);

        }

        /// <summary>
        /// Returns the cached value as is; nothing is calculated here, so the matching Calculate
        /// step must run first.
        /// </summary>
        protected double GetCalculatedBasicFeature(int objIdx,SVCellFeatSetup setup)
        {
            return (basicFeatures[objIdx,setup.maskType1Idx,setup.maskType1FeatIdx]);
        }


        /// <summary>
        /// Reads both operands from the cache for the given object and combines them by
        /// operationType. Operands never calculated are Double.MaxValue, so for instance ADD of two
        /// of them gives positive infinity.
        /// </summary>
        protected double GetCalculatedDerivedFeature(int objIdx,SVCellFeatSetup setup)
        {
            double v;
            double tmpValue1, tmpValue2;

            v = 0;
            tmpValue1 = basicFeatures[objIdx, setup.maskType1Idx, setup.maskType1FeatIdx];
            tmpValue2 = basicFeatures[objIdx, setup.maskType2Idx, setup.maskType2FeatIdx];
            switch (setup.operationType)
            {
                case OperationType_e.ADD:
                    v = tmpValue1 + tmpValue2;
                    break;
                case OperationType_e.SUBTRACT:
                    v = tmpValue1 - tmpValue2;
                    break;
                case OperationType_e.MULTIPY:
                    v = tmpValue1 * tmpValue2;
                    break;
                case OperationType_e.DIVIDE:
                    // Division by zero yields NaN instead of an infinity.
                    if (tmpValue2 != 0)
                    {
                        v = tmpValue1 / tmpValue2;
                    }
                    else
                    {
                        v = Double.NaN;
                    }
                    break;
                case OperationType_e.MAXIMUM:
                    // Ties and NaN comparisons fall to the else branch, so MAXIMUM returns the
                    // second operand when the values are equal or either is NaN.
                    if (tmpValue1 > tmpValue2)
                    {
                        v = tmpValue1;
                    }
                    else
                    {
                        v = tmpValue2;
                    }
                    break;
                case OperationType_e.MINIMUM:
                    // By the same comparison MINIMUM returns the first operand when the values are
                    // equal and the second when either is NaN.
                    if (tmpValue1 > tmpValue2)
                    {
                        v = tmpValue2;
                    }
                    else
                    {
                        v = tmpValue1;
                    }
                    break;
                case OperationType_e.AVERAGE:
                    v = (tmpValue1 + tmpValue2) * 0.5;
                    break;
                // LOG uses only the first operand; Math.Log gives negative infinity for 0 and NaN
                // for negative input.
                case OperationType_e.LOG:
                    v = Math.Log(tmpValue1);
                    break;
            }

            return (v);
        }

        /// <summary>
        /// Dispatches on featCalType; a value outside the two enum members yields 0.0.
        /// </summary>
        protected double GetCalculatedFeature(int objIdx, SVCellFeatSetup setup)
        {
            if (setup.featCalType == FeatCalType_e.BASIC)
            {
                return (GetCalculatedBasicFeature(objIdx, setup));
            }
            else if (setup.featCalType == FeatCalType_e.DERIVED)
            {
                return (GetCalculatedDerivedFeature(objIdx, setup));
            }
            else
            {
                return (0.0);
            }
        }

        /// <summary>
        /// Selects the features for mask type 0.
        /// </summary>
        public bool SelectBasicFeatures(OfcMeasure [] featureList)
        {
            return (SelectBasicFeatures(0, featureList));
        }
        /// <summary>
        /// Appends one BASIC setup per entry, in array order, then enables calculation. Entries
        /// accumulate across calls, so calling twice with the same list doubles the columns. An
        /// empty list still sets readyForFeatCal.
        /// </summary>
        public bool SelectBasicFeatures(int theMaskTypeIdx,OfcMeasure [] featureList)
        {
            int i;

            if (theMaskTypeIdx >= maskTypeCount)
            {
                throw (new ApplicationException("Invalid mask index: " + theMaskTypeIdx + "(<" + maskTypeCount + ")"));
            }

            for (i = 0; i < featureList.Length; ++i)
            {
                SetupOneBasicFeature(theMaskTypeIdx, (int)featureList[i]);
            }

            readyForFeatCal = true;

            return (true);
        }

        /// <summary>
        /// Returns the column names in featList order, or null rather than an empty array when
        /// nothing is selected.
        /// </summary>
        public String[] GetSelectedFeatureNames()
        {
            String[] names;
            if (featList.Count == 0) return null;

            names = new string[featList.Count];
            for (int i = 0; i < featList.Count; ++i)
            {
                SVCellFeatSetup setup = (SVCellFeatSetup)featList[i];
                names[i] = setup.featName;
            }

            return (names);
        }
        /// <summary>
        /// Single-object path: calculates mask type 0 for object 1 from the given images, then
        /// evaluates every setup. Setups that read other mask types get whatever the cache already
        /// holds for them. grayLevelOfMask must be positive and is passed to the feature routine
        /// unchanged.
        /// </summary>
        public double[] CalculateSelectedFeatures(int grayLevelOfMask,FENDEVO.SVRowWiseImage mask,FENDEVO.SVRowWiseImage intensityImg)
        {
            int maskTypeIdx = 0 ;
            double[] selFeats;

            if (mask == null || intensityImg == null)
            {
                throw (new ApplicationException("Invalid null input image."));
            }
            if (grayLevelOfMask <= 0)
            {
                throw (new ApplicationException("Invalid gray level specified: " + grayLevelOfMask + "."));
            }

            if (CalculateBasicFeaturesForOneObject(grayLevelOfMask, mask, intensityImg, maskTypeIdx) == false)
            {
                throw (new ApplicationException("Failed to calcuate basic features for mask 0."));
            }

            // One entry per setup, in featList order.
            selFeats = new double[featList.Count];

            int objIdx=1;
            for (int i=0;i<featList.Count;++i)
            {
                SVCellFeatSetup setup = (SVCellFeatSetup)featList[i];
                selFeats[i] = GetCalculatedFeature(objIdx, setup);
            }

            return (selFeats);
        }

        /// <summary>
        /// Evaluates the selected features for every z,t plane in range, one row per plane in
        /// t-major order: with T 0..1 and Z 0..2 at interval 1, row 2 is (t0,z2) and row 3 is
        /// (t1,z0). range.Count must be at least the number of planes the loops visit. label is
        /// passed as the mask gray level, and results are read from object 1 of mask type 0.
        /// </summary>
        public double[,] CalculateSelectedFeaturesForTimeLapse(int label, DravoNia.Imaging.Image mask, DravoNia.Imaging.Image intensityImg, DravoNia.Imaging.ZTRange range)
        {
            if (mask == null || intensityImg == null)
            {
                throw (new ArgumentNullException());
            }

            double[,] selFeats = new double[range.Count, featList.Count];

            int tmpCount = 0;
            for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
            {
                for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                {
                    FENDEVO.SVRowWiseImage svriMask = DravoNia.Imaging.FENDEVOManagedInterface.ConvertToSVRowWiseImage(mask, z, t);
                    FENDEVO.SVRowWiseImage svriInt = DravoNia.Imaging.FENDEVOManagedInterface.ConvertToSVRowWiseImage(intensityImg, z, t);

                    // A plane that fails to convert gives a NaN row rather than an exception,
                    // keeping later rows aligned with their planes.
                    if (svriMask == null || svriInt == null)
                    {
                        for (int i = 0; i < featList.Count; ++i)
                        {
                            selFeats[tmpCount, i] = Double.NaN;
                        }
                    }
                    else
                    {
                        if (CalculateBasicFeaturesForOneObject(label, svriMask, svriInt, 0) == false)
                        {
                            throw (new ApplicationException("Failed to calcuate basic features for mask."));
                        }

                        for (int i = 0; i < featList.Count; ++i)
                        {
                            SVCellFeatSetup setup = (SVCellFeatSetup)featList[i];
                            selFeats[tmpCount, i] = GetCalculatedFeature(1, setup);

                        }

                        // The converted planes are released once their values have been copied
                        // into selFeats.
                        svriMask.Dispose();
                        svriInt.Dispose();
                    }
                    // Advances for NaN rows too, so the row index tracks the plane position.
                    ++tmpCount;

                }
            }                        

            return (selFeats);
        }


        /// <summary>
        /// Same plane layout as the intensity version, but only the mask image is read. Two
        /// row-wise images sized to the mask are allocated once and reused for every plane, and the
        /// using blocks dispose them at the end.
        /// </summary>
        public double[,] CalculateMorphologyFeaturesForTimeLapse(int label, DravoNia.Imaging.Image mask, DravoNia.Imaging.ZTRange range)
        {
            if (mask == null)
            {
                throw (new ArgumentNullException());
            }

            double[,] selFeats = new double[range.Count, featList.Count];
            
            using (FENDEVO.SVRowWiseImage svriMask = new FENDEVO.SVRowWiseImage(mask.Width, mask.Height, mask.Precision))
            {
                // svriInt is created with the mask's width, height and precision and receives no
                // pixel data in this method; it is still passed as the intensity image.
                using (FENDEVO.SVRowWiseImage svriInt = new FENDEVO.SVRowWiseImage(mask.Width, mask.Height, mask.Precision))
                {
                    int tmpCount = 0;
                    for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
                    {
                        for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                        {
                            bool hasException = false;
                            // A null pixel array yields a NaN row; otherwise the pixels replace
                            // the previous plane's data in the reused mask image.
                            byte[] pixelData = mask.GetPixels(z, t, false);
                            if (pixelData == null)
                                hasException = true;
                            else
                                svriMask.SetData(pixelData);

                            if (hasException)
                            {
                                for (int i = 0; i < featList.Count; ++i)
                                {
                                    selFeats[tmpCount, i] = Double.NaN;
                                }
                            }
                            else
                            {
                                if (CalculateBasicFeaturesForOneObject(label, svriMask, svriInt, 0) == false)
                                {
                                    throw (new ApplicationException("Failed to calcuate basic features for mask."));
                                }

                                for (int i = 0; i < featList.Count; ++i)
                                {
                                    SVCellFeatSetup setup = (SVCellFeatSetup)featList[i];
                                    selFeats[tmpCount, i] = GetCalculatedFeature(1, setup);

                                }
                                
                            }
                            ++tmpCount;
                        }
                    }
                }
            }

            return (selFeats);
        }


        /// <summary>
        /// Processes paired arrays, masks[i] with intensityImgs[i] becoming row i. Both arrays must
        /// be non-null, non-empty and of equal length, and each pair is calculated as object 1 of
        /// mask type 0 before the setups are evaluated.
        /// </summary>
        public double[,] CalculateSelectedFeaturesForTimeLapse(int grayLevelOfMasks,FENDEVO.SVRowWiseImage[] masks,FENDEVO.SVRowWiseImage[] intensityImgs)
        {
            if (masks == null || intensityImgs == null)
            {
                throw (new ApplicationException("Null input imag pointer."));
            }
            if (masks.Length!=intensityImgs.Length)
            {
                throw(new ApplicationException("Number of masks("+masks.Length+") doesn't match number of intensity images "+intensityImgs.Length+")."));            
            }
            if (masks.Length==0)
            {
                throw (new ApplicationException("Zero length input array."));            
            }
            
            int masksNum=masks.Length;
            double[,] selFeats = new double[masksNum, featList.Count];
            int i,maskTypeIdx = 0;
            int objIdx=1;

            for (i=0;i<masksNum;++i)
            {
                if (CalculateBasicFeaturesForOneObject(grayLevelOfMasks, masks[i], intensityImgs[i], maskTypeIdx) == false)
                {
                    throw (new ApplicationException("Failed to calcuate basic features for mask "+i+"."));
                }

                for (int j=0;j<featList.Count;++j)
                {
                    SVCellFeatSetup setup = (SVCellFeatSetup)featList[j];
                    selFeats[i, j] = GetCalculatedFeature(objIdx, setup);
                }
            }


            return (selFeats);
        }
        /// <summary>
        /// Like the paired form, but the one mask is reused with every intensity image, so the
        /// region stays fixed while intensity varies; row i corresponds to intensityImgs[i].
        /// </summary>
        public double[,] CalculateSelectedFeaturesForTimeLapse(int grayLevelOfMasks, FENDEVO.SVRowWiseImage theMask, FENDEVO.SVRowWiseImage[] intensityImgs)
        {
            if (theMask == null || intensityImgs == null)
            {
                throw (new ApplicationException("Null input imag pointer."));
            }
            if (intensityImgs.Length == 0)
            {
                throw (new ApplicationException("Zero length input array."));
            }

            int maskNum = intensityImgs.Length;
            double[,] selFeats = new double[maskNum, featList.Count];
            int i, maskTypeIdx = 0;
            int objIdx = 1;

            for (i = 0; i < maskNum; ++i)
            {
                if (CalculateBasicFeaturesForOneObject(grayLevelOfMasks, theMask, intensityImgs[i], maskTypeIdx) == false) // PASS theMask
                {
                    throw (new ApplicationException("Failed to calcuate basic features for mask " + i + "."));
                }

                for (int j = 0; j < featList.Count; ++j)
                {
                    SVCellFeatSetup setup = (SVCellFeatSetup)featList[j];
                    selFeats[i, j] = GetCalculatedFeature(objIdx, setup);
                }
            }

            return (selFeats);
        }

        /// <summary>
        /// Per-frame calculation for every object of one labeled mask: each intensity image is a
        /// frame, and the result is indexed [object, frame, feature]. numObjects must equal the
        /// manager's object count or the inner call throws. Each frame overwrites the cache before
        /// its values are copied out, so earlier frames survive only in selFeats.
        /// </summary>
        public double[,,] CalculateFeaturesForAllObjectsForTimeLapse(int numObjects,FENDEVO.SVRowWiseImage theLabeledMask,FENDEVO.SVRowWiseImage[] intensityImgs,bool asBoundaryFeatures)
        {
            if (theLabeledMask == null || intensityImgs == null)
            {
                throw (new ApplicationException("Null input imag pointer."));
            }
            if (intensityImgs.Length == 0)
            {
                throw (new ApplicationException("Zero length input array."));
            }

            int frameCount = intensityImgs.Length;
            // Example: 3 objects, 4 frames and 2 setups give a 4 x 4 x 2 array whose object row 0
            // stays 0.
            double[,,] selFeats = new double[numObjects + 1, frameCount, featList.Count];
            int maskTypeIdx = 0;

            for (int t=0;t<intensityImgs.Length;++t)
            {
                if (CalculateBasicFeaturesForAllObjects(numObjects, theLabeledMask, intensityImgs[t], maskTypeIdx, asBoundaryFeatures) == false)
                {
                    throw (new ApplicationException("Failed to calcuate basic features at frame "+t.ToString()+"."));
                }

                for (int index = 1; index <= numObjects; ++index)
                {
                    for (int f = 0; f < featList.Count; ++f)
                    {
                        SVCellFeatSetup setup = (SVCellFeatSetup)featList[f];
                        selFeats[index, t, f] = GetCalculatedFeature(index, setup); 
                    }
                }
            }

            return (selFeats);
        }

        //-------------------------------------------------------------------------
        //--- Tau calculation
        //-------------------------------------------------------------------------
        public static bool CalculateTau(double[] values, double[] time, int startTime, int endTime, out double tau, out double A, out double B)
        {
            tau = A = B = Double.NaN;
            if (values == null || time == null)
            {
                throw (new ApplicationException("Detected a null input pointer."));
            }
            if (values.Length != time.Length)
            {
                throw (new ApplicationException("Value array size (" + values.Length + ") does not match time array size (" + time.Length + ")."));
            }
            if (values.Length < 2)
            {
                throw (new ApplicationException("Not enough data points for TAU calculation: "+values.Length+" (>=2)."));            
            }
            // startTime and endTime are indices into both arrays, not time values; with 10 points,
            // 2..9 passes while 5..5 or 0..10 throws.
            if (startTime < 0 || endTime > values.Length-1 || startTime >= endTime)
            {
                throw (new ApplicationException("Invalid time interval: "+startTime+" ~ "+endTime+"."));
            }

            // The tau routine writes three results here: tau, A and B in that order, as unpacked
            // below.
            double[] tmpResult = new double[3];
            try
            {
                SVOfc_m.TauCalculation_m tauCalc = new SVOfc_m.TauCalculation_m();

                tauCalc.calculateTau(values, time, startTime, endTime, tmpResult);
            }
            catch
            {
                // Any exception from the routine is replaced by one ApplicationException, so the
                // original exception's details are not passed on.
                throw (new ApplicationException("Failed TAU calculation."));
            }

            tau = tmpResult[0];
            A = tmpResult[1];
            B = tmpResult[2];

            // Returns true whenever it does not throw.
            return (true);
        }

        /// <summary>
        /// Computes maximum, minimum, mean and max-minus-min contrast over series indices startTime
        /// through endTime inclusive. Both indices must lie inside the series and startTime may not
        /// exceed endTime. A one-point range returns that value for maximum, minimum and mean with
        /// contrast 0; longer ranges go through Utility.Statistics.
        /// </summary>
        public static void CalculateTimeSeriesBasicFeautures(double[] seriesValues, int startTime, int endTime, out double maximum, out double minimum, out double mean, out double contrast)
        {
            maximum = minimum = mean = contrast = Double.NaN;
            if (seriesValues == null || seriesValues.Length < 1)
            {
                throw (new ApplicationException("Invalid input series."));
            }
            int validCount = 0;
            if (startTime < 0 || startTime >= seriesValues.Length || endTime < 0 || endTime >= seriesValues.Length
                || startTime > endTime)
            {
                throw (new ApplicationException("Invalid given range: from "+startTime+" to "+endTime+"."));
            }

            // After the range check, startTime >= endTime can only mean equality; e.g. start = end
            // = 4 reports seriesValues[4] three times with contrast 0.
            if (seriesValues.Length == 1 || startTime >= endTime)
            {
                maximum = seriesValues[startTime];
                minimum = seriesValues[startTime];
                mean = seriesValues[startTime];
                contrast = 0;

                return;
            }

            // Filter receives the index range and a symmetric pair of bounds, and CalcStats fills
            // validCount, mean, minimum and maximum from its result.
            Utility.Statistics.CalcStats(Utility.Statistics.Filter(seriesValues, startTime, endTime, -3.961408125713217e+28, 3.961408125713217e+28, true, false), ref validCount, ref mean, ref minimum, ref maximum);
            // The mean output is divided by validCount here, so the value CalcStats leaves in it
            // is treated as a sum; a validCount of 0 would give NaN or infinity.
            mean /= validCount;
            contrast = maximum - minimum;
        }

        /// <summary>
        /// Shared log messenger created with this class's name.
        /// </summary>
        internal static Utility.LogMessenger Msg = new Utility.LogMessenger("SVCellFeatureMgr");
        
        //=============================================================================================
        public static string GetFeatureBasename(OfcMeasure feat)
        {
            // The enum's integer value indexes featBaseNames directly; a value outside the array
            // throws IndexOutOfRangeException.
            return (featBaseNames[(int)feat]);
        }
        /// <summary>
        /// Maps a short, case-sensitive feature name to its OfcMeasure; any unmatched string, null
        /// included, gives None. The accepted names are not those from GetFeatureBasename: "Area"
        /// maps back, but "RoiWidth" or "MeanIntensity" give None, and "LWR" maps to
        /// LengthWidthRatio.
        /// </summary>
        public static OfcMeasure GetFeatureType(String featName)
        {
            OfcMeasure feat = OfcMeasure.None;

            switch (featName)
            {
                case "None":
                    feat = OfcMeasure.None;
                    break;

                case "X0":
                    feat = OfcMeasure.X0;
                    break;
                case "Y0":
                    feat = OfcMeasure.Y0;
                    break;
                case "Width":
                    feat = OfcMeasure.Width;
                    break;
                case "Height":
                    feat = OfcMeasure.Height;
                    break;

                case "CentroidX":
                    feat = OfcMeasure.CentroidX;
                    break;
                case "CentroidY":
                    feat = OfcMeasure.CentroidY;
                    break;

                case "Perimeter":
                    feat = OfcMeasure.Perimeter;
                    break;
                case "Area":
                    feat = OfcMeasure.Area;
                    break;

                case "Components":
                    feat = OfcMeasure.Components;
                    break;

                case "Compactness":
                    feat = OfcMeasure.Compactness;
                    break;

                case "I2Ratio":
                    feat = OfcMeasure.I2Ratio;
                    break;
                case "I2Ratio1":
                    feat = OfcMeasure.I2Ratio1;
                    break;

                case "XDir":
                    feat = OfcMeasure.XDir;
                    break;
                case "YDir":
                    feat = OfcMeasure.YDir;
                    break;
                case "XDir1":
                    feat = OfcMeasure.XDir1;
                    break;
                case "YDir1":
                    feat = OfcMeasure.YDir1;
                    break;
                case "DirCorr":
                    feat = OfcMeasure.DirCorr;
                    break;

                case "MajorAxis":
                    feat = OfcMeasure.MajorAxis;
                    break;
                case "MinorAxis":
                    feat = OfcMeasure.MinorAxis;
                    break;
                case "AxisAngle":
                    feat = OfcMeasure.AxisAngle;
                    break;
                case "LWR":
                    feat = OfcMeasure.LengthWidthRatio;
                    break;

                case "Total":
                    feat = OfcMeasure.Total;
                    break;
                case "Median":
                    feat = OfcMeasure.Median;
                    break;
                case "Mean":
                    feat = OfcMeasure.Mean;
                    break;
                case "TrimTotal":
                    feat = OfcMeasure.TrimTotal;
                    break;
                case "TrimMean":
                    feat = OfcMeasure.TrimMean;
                    break;

                case "Max":
                    feat = OfcMeasure.Max;
                    break;
                case "Min":
                    feat = OfcMeasure.Min;
                    break;
                case "Low":
                    feat = OfcMeasure.Low;
                    break;
                case "High":
                    feat = OfcMeasure.High;
                    break;
                case "StdDev":
                    feat = OfcMeasure.StdDev;
                    break;
                case "CV":
                    feat = OfcMeasure.CV;
                    break;
                case "SP":
                    feat = OfcMeasure.SP;
                    break;
                case "SC":
                    feat = OfcMeasure.SC;
                    break;
                case "BxMax":
                    feat = OfcMeasure.BxMax;
                    break;
                case "BxStdDev":
                    feat = OfcMeasure.BxStdDev;
                    break;
                case "ByMax":
                    feat = OfcMeasure.ByMax;
                    break;
                case "ByStdDev":
                    feat = OfcMeasure.ByStdDev;
                    break;

                case "AreaRatio":
                    feat = OfcMeasure.AreaRatio;
                    break;
            }

            return (feat);
        }

        /// <summary>
        /// Combines two already-calculated feature values by operation name. "None" and
        /// unrecognized names leave the result at Double.MaxValue, and the ratio forms return NaN
        /// instead of dividing by zero. AbsDifference and Contrast compute the same absolute
        /// difference, and Log uses only feat1. Example: 6 and 2 give 3 for Ratio, -4 for
        /// ReverseDifference and 4 for Contrast.
        /// </summary>
        public static double CalculateInterMaskFeature(double feat1, double feat2, string operation)
        {
            double v = Double.MaxValue;
            switch (operation)
            {
                case "None":
                    break;
                case "Ratio":
                    {
                        v = (feat2 != 0) ? (feat1 / feat2) : Double.NaN;
                    }
                    break;
                case "ReverseRatio":
                    {
                        v = (feat1 != 0) ? (feat2 / feat1) : Double.NaN;
                    }
                    break;
                case "Difference":
                    {
                        v = feat1 - feat2;
                    }
                    break;
                case "ReverseDifference":
                    {
                        v = feat2 - feat1;
                    }
                    break;
                case "AbsDifference":
                    {
                        v = (feat1 > feat2) ? (feat1 - feat2) : (feat2 - feat1);
                    }
                    break;
                case "Max":
                    {
                        v = (feat1 > feat2) ? feat1 : feat2;
                    }
                    break;
                case "Min":
                    {
                        v = (feat1 > feat2) ? feat2 : feat1;
                    }
                    break;
                case "Mean":
                    {
                        v = (feat1 + feat2) * 0.5;
                    }
                    break;
                case "Contrast":
                    {
                        v = (feat1 > feat2) ? feat1 - feat2 : feat2 - feat1;
                    }
                    break;
                case "Log":
                    {
                        v = Math.Log(feat1);
                    }
                    break;
                default:
                    break;
            }

            return(v);
        }

        /// <summary>
        /// Builds "channel-mask_base"; e.g. "Ch1", "Nuc" and Area give "Ch1-Nuc_Area".
        /// </summary>
        public static string GetBasicFeatureName(string channelImgName, string maskName, OfcMeasure feat)
        {
            string fname;

            string t = GetFeatureBasename(feat);

            fname = channelImgName + "-" + maskName + "_" + t;

            fname.Trim();

            return (fname);
           
        }
        

        /// <summary>
        /// Builds "channel-mask_operationOfbase"; e.g. "Ch1", "Nuc", "Max" and Area give
        /// "Ch1-Nuc_MaxOfArea", with the operation string inserted verbatim.
        /// </summary>
        public static string GetDerivedFeatureName(string channelImgName, string maskName, string operation, OfcMeasure feat)
        {
            string fname;

            string t = GetFeatureBasename(feat);

            fname = channelImgName + "-" + maskName + "_" + operation + "Of" + t;

            fname.Trim();

            return (fname);
            
        }

        /// <summary>
        /// Builds "c1-m1.c2-m2_feature-op", adding the second feature only when its base name
        /// differs. Example: channels "Ch1", "Ch2", masks "Nuc", "Cyto", Area twice and "Ratio"
        /// give "Ch1-Nuc.Ch2-Cyto_Area-Ratio"; Area with Perimeter and "ReverseRatio" give
        /// "Ch1-Nuc.Ch2-Cyto_Area.Perimeter-RvsRatio".
        /// </summary>
        public static string GetInterMaskFeatureName(string channel1ImgName, string channel2ImgName, string mask1Name, string mask2Name, OfcMeasure feat1, OfcMeasure feat2, string operation)
        {
            string fname;

            string t1 = GetFeatureBasename(feat1);
            string t2 = GetFeatureBasename(feat2);
            fname = channel1ImgName + "-" + mask1Name;
            fname += "." + channel2ImgName + "-" + mask2Name;
            fname += "_" + t1;
            if (t1 != t2)
            {
                fname += "." + t2;
            }
            // An operation without a short name adds an empty string, so the name ends in "-".
            fname += "-" + GetOperationShortName(operation);

            return (fname.Trim());

        }

        /// <summary>
        /// Maps the operation names accepted by CalculateInterMaskFeature to shorter labels; "None"
        /// and unknown names map to an empty string.
        /// </summary>
        public static string GetOperationShortName(string operation)
        {
            string t = string.Empty;
            switch(operation)
            {
                case "None":
                    break;
                case "Ratio":
                    t = "Ratio";
                    break;
                case "ReverseRatio":
                    t = "RvsRatio";
                    break;
                case "Difference":
                    t = "Diff";
                    break;
                case "ReverseDifference":
                    t = "RvsDiff";
                    break;
                case "AbsDifference":
                    t = "AbsDiff";
                    break;
                case "Max":
                    t = "Max";
                    break;
                case "Min":
                    t = "Min";
                    break;
                case "Mean":
                    t = "Mean";
                    break;
                case "Contrast":
                    t = "Contrast";
                    break;
                case "Log":
                    t = "Log";
                    break;
                default:
                    break;
            }

            return (t);

        }

    }
}
