/*
 * Static methods that measure features of masked objects in FENDEVO.SVRowWiseImage images and
 * score or generate contrast-boosting features, all handed to one
 * SVOfc_m.SVCellFeatureCalculation_m instance per thread. Each method checks its array arguments
 * first and returns false without calling that instance when they are too short; otherwise it
 * forwards everything and returns the instance's bool. The measurement methods fill arrays the
 * caller supplies, while the contrast-boosting methods allocate their output arrays before the
 * call.
 */
using System;
using System.Collections.Generic;

namespace DravoNia.Measurement.FeatureCalculation
{
    public static class SVCellFeatureCalculation
    {
        /// <summary>
        /// Marked thread-static, so each thread sees its own field, which starts out null on that
        /// thread.
        /// </summary>
        [ThreadStatic]
        static SVOfc_m.SVCellFeatureCalculation_m _ofc;
        static SVOfc_m.SVCellFeatureCalculation_m ofc
        {
            get
            {
                // Builds the instance the first time a given thread uses it, so threads never
                // share one instance and no locking is needed.
                if ((object)_ofc == null) _ofc = new SVOfc_m.SVCellFeatureCalculation_m();
                return _ofc;
            }
        }

        public static bool GetFeaturesOfFirstObject(int grayLevelOfMask, FENDEVO.SVRowWiseImage mask, FENDEVO.SVRowWiseImage intensityImg, OfcMeasure[] featureList, ref double[] featureValues)
        {
            // Copies the OfcMeasure values into an int array so this overload can reuse the int[]
            // overload below.
            int[] featureIndexList = new int[featureList.Length];
            featureList.CopyTo(featureIndexList, 0);
            return GetFeaturesOfFirstObject(grayLevelOfMask, mask, intensityImg, featureIndexList, ref featureValues);
        }

        public static bool GetFeaturesOfFirstObject(int grayLevelOfMask, FENDEVO.SVRowWiseImage mask, FENDEVO.SVRowWiseImage intensityImg, int[] featureIndexList, ref double[] features)
        {
            // The caller must pass a features array at least as long as the index list, because
            // results are written into that array rather than a new one. For example, 3 requested
            // features with a 2-element array return false at once.
            if (features.Length == 0 
                || features.Length < featureIndexList.Length)
                return false;

            bool result = true;
            result = ofc.getFeaturesOfFirstObject(grayLevelOfMask, mask, intensityImg, featureIndexList.Length, featureIndexList, features);
            return result;
        }

        public static bool getFeaturesOfAllObjects(int numObjects, FENDEVO.SVRowWiseImage labeledMask, FENDEVO.SVRowWiseImage intensityImg, int[] featureList, ref double[,] features)
        {
            // For a two-dimensional array, Length counts every element. A 5-by-4 array has 20, so
            // it passes whenever featureList holds 20 entries or fewer. numObjects plays no part
            // in this check.
            if (features.Length == 0
                || features.Length < featureList.Length)
                return false;

            bool result = true;
            result = ofc.getFeaturesOfAllObjects(numObjects, labeledMask, intensityImg, featureList.Length, featureList, features);
            return result;
        }

        public static bool getBoundaryFeaturesOfAllObjects(int numObjects, FENDEVO.SVRowWiseImage labeledMask, FENDEVO.SVRowWiseImage intensityImg, int[] featureList, ref double[,] features)
        {
            // Uses the same total-element check as getFeaturesOfAllObjects before handing the call
            // on.
            if (features.Length == 0
                || features.Length < featureList.Length)
                return false;

            bool result = true;
            result = ofc.getBoundaryFeaturesOfAllObjects(numObjects, labeledMask, intensityImg, featureList.Length, featureList, features);
            return result;
        }


        public static bool CalculateContrastBoostingFeatureScores( // features must be [numObjects * numFeatures]
            int numObjects, int numFeatures, double[] features, int numHighObjects, int numLowObjects, float weightParam, int normPop, float weightCenter,
            ref float[] featureScores)
        {
            // sanity check
            if (features == null 
                || features.Length == 0 
                || features.Length < numObjects * numFeatures)
                return false;

            // Replaces whatever array the caller passed, so featureScores always comes back sized
            // to numFeatures once the check passes.
            featureScores = new float[numFeatures];

            bool result = true;
            result = ofc.CalculateContrastBoostingFeatureScores(numObjects, numFeatures, features, numHighObjects, numLowObjects, weightParam, normPop, weightCenter, featureScores);

            return result;
        }
        // featureScores must be [numFeatures] 
        // newFeatureScores, newFeatureTypes, refFeature1Indices, refFeature1Weights, refFeature2Indices, refFeature2Weights must be [numNewFeatures]
        // refFeature1Indices and refFeature2Indices : type of int
        // refFeature1Weights and refFeature2Weights : type of float
        public static bool GenerateContrastBoostingFeatures( // features must be [numObjects * numFeatures]
            int numObjects, int numFeatures, double[] features, int numHighObjects, int numLowObjects, float weightParam, int normPop, float weightCenter,
            ref float[] featureScores, int numNewFeatures, ref float[] newFeatureScores, ref int[] newFeatureTypes, ref int[] refFeature1Indices, ref float[] refFeature1Weights, ref int[] refFeature2Indices, ref float[] refFeature2Weights)
        {
            // sanity check
            if (features == null
                || features.Length == 0
                || features.Length < numObjects * numFeatures)
                return false;

            // Each output array is replaced by a new one, sized numFeatures for the scores and
            // numNewFeatures for the rest, before the call fills them.
            featureScores = new float[numFeatures];
            newFeatureScores = new float[numNewFeatures];
            newFeatureTypes = new int[numNewFeatures];
            refFeature1Indices = new int[numNewFeatures];
            refFeature1Weights = new float[numNewFeatures];
            refFeature2Indices = new int[numNewFeatures];
            refFeature2Weights = new float[numNewFeatures];
            
            bool result = true;
            result = ofc.GenerateContrastBoostingFeatures(numObjects, numFeatures, features, numHighObjects, numLowObjects, weightParam, normPop, weightCenter,
                                                          featureScores, numNewFeatures, newFeatureScores, newFeatureTypes, refFeature1Indices, refFeature1Weights, refFeature2Indices, refFeature2Weights);

            return result;
        }
    }
}
