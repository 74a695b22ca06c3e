/*
 * Turns motility-tracking results into per-object feature arrays, and runs 2D motility tracking
 * over a time range of a field's image and mask sequences. Feature lookups go from the most
 * specific overload outward: polar names are answered first, standard kinematic names next, and
 * any other name is passed to TrackingMeasurementCalculator, with NaN marking values that could
 * not be read. Tracking enters through ApplyRecipe, which dispatches by recipe type.
 * ApplyMotilityTrackingRecipe checks each field and picks 3D, confidence-based or plain 2D
 * tracking. TrackFrames passes one MotilityTrackingDataWrapper through frame tracking, optional
 * overlap labelling, short-trajectory removal and object processing, copying changed masks back
 * into the mask sequence as it goes.
 */
using System;
using System.Collections.Generic;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using FENDEVO;
using ValbeVio.MainGUI;
using ValbeVio.SVTracking;
using ValbeVio.SVTracking.Recipes;
using ValbeVio.MainGUI.Modules;
using MotilityTracking_m;
using AlgInterface_m;
using ObjectTracking_m;

namespace ValbeVio.SVTracking.MotilityTracking
{
    [ValbeVio.MainGUI.Modules.Module("Motility Tracking")]
    public partial class MotilityTracking : ValbeVio.MainGUI.Modules.SVModule
    {
        /// <summary>
        /// Icon set name shown for this module in the tree view; it is a fixed value that depends
        /// on no state.
        /// </summary>
        public override string TreeViewIconsName
        {
            get
            {
                return "Brown";
            }
        }

        /// <summary>
        /// Asks for every name in TrackingMeasurementCalculator.AllObjectFeatureNames, so slot i of
        /// the result holds the feature named at slot i of that array; frameNum is passed on as the
        /// point index argument.
        /// </summary>
        public static double[] calcObjectFeatures(MotilityTracking_m.MotilityTrajectory traj, int frameNum, int refDirectionAngle)
        {
            return MotilityTracking.calcObjectFeatures(traj, frameNum, refDirectionAngle, ValbeVio.SVMeasurement.Recipes.TrackingMeasurementCalculator.AllObjectFeatureNames);
        }

        /// <summary>
        /// Reads the named features of one point of an ObjectTracking_m trajectory into an array
        /// aligned with featureNames. Names with a case below are read straight from the point. Any
        /// other name is computed by TrackingMeasurementCalculator one name at a time, so each
        /// unrecognised name costs one extra call and one array allocation.
        /// </summary>
        public static double[] CalcStandardObjectFeatures(ObjectTracking_m.Trajectory traj, int index, string[] featureNames)
        {
            // Every slot starts as NaN, so a null trajectory or an out-of-range index yields a NaN
            // array of the requested length rather than an exception; featureNames itself must not
            // be null.
            double[] values = new double[featureNames.Length];
            for (int i = 0; i < featureNames.Length; i++)
            {
                values[i] = double.NaN;
            }

            // Valid indexes run from 0 to FrameCount - 1; with FrameCount 0 every index is
            // rejected.
            if (traj == null || index < 0 || index >= traj.FrameCount)
            {
                return values;
            }

            // The point is fetched once and shared by every requested name.
            ObjectTracking_m.TrajectoryPoint trajectoryPoint = traj[index];
            // String switch matching is exact and case-sensitive, so "velocity magnitude" falls
            // through to the default branch.
            for (int j = 0; j < featureNames.Length; j++)
            {
                switch (featureNames[j])
                {
                    case "Match Score":
                        values[j] = trajectoryPoint.MatchScore;
                        break;
                    case "Mean Intensity":
                        values[j] = trajectoryPoint.MeanIntensity;
                        break;
                    case "Mean Intensity Center":
                        values[j] = trajectoryPoint.TrackPointMeanIntensity;
                        break;
                    case "Mean Intensity Boundary":
                        values[j] = trajectoryPoint.OutsideRingMeanIntensity;
                        break;
                    case "Maximum Confidence":
                        values[j] = trajectoryPoint.MaxConfidence;
                        break;
                    case "Average Confidence":
                        values[j] = trajectoryPoint.AvgConfidence;
                        break;
                    case "Velocity Magnitude":
                        values[j] = trajectoryPoint.VelocityMag;
                        break;
                    case "Velocity Angle":
                        values[j] = trajectoryPoint.VelocityAngle;
                        break;
                    case "Acceleration":
                    {
                        // Acceleration is the change in velocity magnitude per frame between this
                        // point and the previous one. For example, VelocityMag 6 at frame 10 and 2
                        // at frame 8 gives (6 - 2) / 2 = 2. The first point, or two points with
                        // the same frame number, gives 0, not NaN.
                        double acceleration = 0.0;
                        if (index > 0)
                        {
                            ObjectTracking_m.TrajectoryPoint previousPoint = traj[index - 1];
                            // Points can skip frames, so the gap comes from the FrameNum values
                            // rather than being taken as 1.
                            double frameGap = (double)(trajectoryPoint.FrameNum - previousPoint.FrameNum);
                            if (frameGap != 0.0)
                            {
                                acceleration = (trajectoryPoint.VelocityMag - previousPoint.VelocityMag) / frameGap;
                            }
                        }

                        values[j] = acceleration;
                        break;
                    }

                    case "Straight Line Length":
                        values[j] = trajectoryPoint.LinearDistance;
                        break;
                    case "Straight Line Velocity":
                        values[j] = trajectoryPoint.AvgLinearDistance;
                        break;
                    case "Total Length":
                        values[j] = trajectoryPoint.CurvatureDistance;
                        break;
                    case "Curvilinear Velocity":
                        values[j] = trajectoryPoint.AvgCurvatureDistance;
                        break;
                    case "Curvature Rate":
                        values[j] = trajectoryPoint.CurvatureRate;
                        break;
                    case "Track Linearity Pct":
                        values[j] = trajectoryPoint.LCDistanceRatio;
                        break;
                    case "Tracking State":
                        values[j] = trajectoryPoint.State;
                        break;
                    case "Model-based Tracking State":
                        values[j] = (double)trajectoryPoint.ModeledState;
                        break;
                    default:
                        // Unmatched names go out one at a time in a one-element array and only
                        // element 0 is kept, so the result order still follows featureNames.
                        values[j] = SVMeasurement.Recipes.TrackingMeasurementCalculator.CalcStandardObjectFeatures(traj, index, new string[]
                        {
                            featureNames[j]
                        })[0];
                        break;
                    }
                }

            return values;
        }

        /// <summary>
        /// Same lookup for a motility track-point wrapper, which has fewer cases. "Mean Intensity
        /// Center", "Mean Intensity Boundary", both confidence names and "Model-based Tracking
        /// State" have no case here and are passed on to TrackingMeasurementCalculator.
        /// </summary>
        public static double[] CalcStandardObjectFeatures(MotilityTracking_m.MotilityTracking_TrajectoryWrapper traj, int index, string[] featureNames)
        {
            double[] values = new double[featureNames.Length];
            for (int i = 0; i < featureNames.Length; i++)
            {
                values[i] = double.NaN;
            }

            if (traj == null || index < 0 || index >= traj.FrameCount)
            {
                return values;
            }

            MotilityTracking_m.MotilityTracking_TrackPointWrapper motilityTracking_TrackPointWrapper = traj[index];
            for (int j = 0; j < featureNames.Length; j++)
            {
                switch (featureNames[j])
                {
                    case "Match Score":
                        // Match Score is fixed at 0 for wrapper points, instead of being read from
                        // the point or left as NaN.
                        values[j] = 0.0;
                        break;
                    case "Mean Intensity":
                        values[j] = motilityTracking_TrackPointWrapper.MeanIntensity;
                        break;
                    case "Velocity Magnitude":
                        values[j] = motilityTracking_TrackPointWrapper.VelocityMag;
                        break;
                    case "Velocity Angle":
                        values[j] = motilityTracking_TrackPointWrapper.VelocityAngle;
                        break;
                    case "Acceleration":
                    {
                        // Computed as in the ObjectTracking_m overload: the velocity change is
                        // divided by the FrameNum gap to the previous point, with 0 at index 0 or
                        // when the gap is zero.
                        double acceleration = 0.0;
                        if (index > 0)
                        {
                            MotilityTracking_m.MotilityTracking_TrackPointWrapper previousPoint = traj[index - 1];
                            double frameGap = (double)(motilityTracking_TrackPointWrapper.FrameNum - previousPoint.FrameNum);
                            if (frameGap != 0.0)
                            {
                                acceleration = (motilityTracking_TrackPointWrapper.VelocityMag - previousPoint.VelocityMag) / frameGap;
                            }
                        }

                        values[j] = acceleration;
                        break;
                    }

                    case "Straight Line Length":
                        values[j] = motilityTracking_TrackPointWrapper.LinearDistance;
                        break;
                    case "Straight Line Velocity":
                        values[j] = motilityTracking_TrackPointWrapper.AvgLinearDistance;
                        break;
                    case "Total Length":
                        values[j] = motilityTracking_TrackPointWrapper.CurvatureDistance;
                        break;
                    case "Curvilinear Velocity":
                        values[j] = motilityTracking_TrackPointWrapper.AvgCurvatureDistance;
                        break;
                    case "Curvature Rate":
                        values[j] = motilityTracking_TrackPointWrapper.CurvatureRate;
                        break;
                    case "Track Linearity Pct":
                        values[j] = motilityTracking_TrackPointWrapper.LCDistanceRatio;
                        break;
                    case "Tracking State":
                        values[j] = motilityTracking_TrackPointWrapper.State;
                        break;
                    default:
                        // Names unknown here go to TrackingMeasurementCalculator's wrapper
                        // overload; only element 0 of its one-element result is used.
                        values[j] = SVMeasurement.Recipes.TrackingMeasurementCalculator.CalcStandardObjectFeatures(traj, index, new string[]
                        {
                            featureNames[j]
                        })[0];
                        break;
                    }
                }

            return values;
        }

        /// <summary>
        /// Reads polar shape and intensity features for one point of a MotilityTrajectory from its
        /// PolarFeaturesList, aligned with featureNames. refDirectionAngle is used only by
        /// "Directedness". Names not handled here fall back to the CalcStandardObjectFeatures
        /// overload that accepts this trajectory type, so one request can mix polar and standard
        /// features.
        /// </summary>
        public static double[] calcObjectFeatures(MotilityTracking_m.MotilityTrajectory traj, int index, int refDirectionAngle, string[] featureNames)
        {
            double[] values = new double[featureNames.Length];
            for (int i = 0; i < featureNames.Length; i++)
            {
                values[i] = double.NaN;
            }

            // A null trajectory or an out-of-range index returns all NaN before the polar list is
            // read.
            if (traj == null || index < 0 || index >= traj.FrameCount)
            {
                return values;
            }

            // The polar list is held apart from the frames and may be null or shorter than
            // FrameCount. Either case leaves every requested value as NaN, standard names
            // included, because the return comes before the loop.
            MotilityTracking_m.PolarFeaturesWrapper[] polarFeaturesList = traj.PolarFeaturesList;
            if (polarFeaturesList == null)
            {
                return values;
            }

            // The index is checked against the list length as well; for example, FrameCount 10
            // with 8 polar entries rejects index 8 and index 9.
            if (index < 0 || index >= polarFeaturesList.Length)
            {
                return values;
            }

            // One polar entry serves every requested name for this point.
            MotilityTracking_m.PolarFeaturesWrapper polarFeaturesWrapper = polarFeaturesList[index];
            for (int j = 0; j < featureNames.Length; j++)
            {
                switch (featureNames[j])
                {
                    case "Compactness":
                        values[j] = polarFeaturesWrapper.compactness;
                        break;
                    case "Major-to-minor Ratio":
                        values[j] = polarFeaturesWrapper.major2minorRatio;
                        break;
                    case "Ellipse Fitting Angle":
                        values[j] = polarFeaturesWrapper.ellipseFittingAngle;
                        break;
                    case "Norm Mean Radius":
                        values[j] = polarFeaturesWrapper.norMeanRadius;
                        break;
                    case "Process Count":
                        values[j] = polarFeaturesWrapper.processCount;
                        break;
                    case "Norm Process Mean Radius":
                        values[j] = polarFeaturesWrapper.norProcessMeanRadius;
                        break;
                    case "Relative Process Angle Mean":
                        values[j] = polarFeaturesWrapper.relativeProcessAngleMean;
                        break;
                    case "Relative Process Angle Std":
                        values[j] = polarFeaturesWrapper.relativeProcessAngleStd;
                        break;
                    case "Max Polar Radius":
                        values[j] = polarFeaturesWrapper.maxPolarRadius;
                        break;
                    case "Min Polar Radius":
                        values[j] = polarFeaturesWrapper.minPolarRadius;
                        break;
                    case "Polar Local Max Radii":
                        values[j] = polarFeaturesWrapper.localMaxRadiusCnt;
                        break;
                    case "Polar Local Min Radii":
                        values[j] = polarFeaturesWrapper.localMinRadiusCnt;
                        break;
                    case "Polar Average Intensity":
                        values[j] = polarFeaturesWrapper.avgIntensity;
                        break;
                    case "Polar Maximum Intensity":
                        values[j] = polarFeaturesWrapper.maxIntensity;
                        break;
                    case "Polar Minimum Intensity":
                        values[j] = polarFeaturesWrapper.minIntensity;
                        break;
                    case "Polar Maximum Intensity Angle":
                        values[j] = polarFeaturesWrapper.maxIntensityAngle;
                        break;
                    case "Polar Minimum Intensity Angle":
                        values[j] = polarFeaturesWrapper.minIntensityAngle;
                        break;
                    case "Polar Intensity StdDev":
                        values[j] = polarFeaturesWrapper.intensityStdDev;
                        break;
                    case "Directedness":
                        // Directedness is computed by the trajectory from the point index and the
                        // reference angle, not read from the polar entry.
                        values[j] = traj.Directedness(index, refDirectionAngle);
                        break;
                    default:
                        // Fallback for non-polar names; each goes through the standard lookup as a
                        // one-element request.
                        values[j] = MotilityTracking.CalcStandardObjectFeatures(traj, index, new string[]
                        {
                            featureNames[j]
                        })[0];
                        break;
                    }
                }

            return values;
        }

        /// <summary>
        /// Wrapper version of the polar lookup. Polar fields, position, size and state are read
        /// from the track point itself, with no separate list, so the only checks are FrameCount
        /// and a non-null point. It also answers "X", "Y", "Z", "Object Size" and "State", which
        /// the MotilityTrajectory overload passes on to the standard lookup.
        /// </summary>
        public static double[] calcObjectFeatures(MotilityTracking_m.MotilityTracking_TrajectoryWrapper traj, int index, int refDirectionAngle, string[] featureNames)
        {
            double[] values = new double[featureNames.Length];
            for (int i = 0; i < featureNames.Length; i++)
            {
                values[i] = double.NaN;
            }

            if (traj == null || index < 0 || index >= traj.FrameCount)
            {
                return values;
            }

            MotilityTracking_m.MotilityTracking_TrackPointWrapper motilityTracking_TrackPointWrapper = traj[index];
            // A null point at a valid index leaves all values as NaN, including names the fallback
            // could have computed.
            if (motilityTracking_TrackPointWrapper == null)
            {
                return values;
            }

            for (int j = 0; j < featureNames.Length; j++)
            {
                switch (featureNames[j])
                {
                    case "X":
                        values[j] = motilityTracking_TrackPointWrapper.XLoc;
                        break;
                    case "Y":
                        values[j] = motilityTracking_TrackPointWrapper.YLoc;
                        break;
                    case "Z":
                        values[j] = motilityTracking_TrackPointWrapper.ZLoc;
                        break;
                    case "Object Size":
                        values[j] = motilityTracking_TrackPointWrapper.ObjectSize;
                        break;
                    // "State" here and "Tracking State" in the standard wrapper overload both read
                    // the point's State field.
                    case "State":
                        values[j] = motilityTracking_TrackPointWrapper.State;
                        break;
                    case "Compactness":
                        values[j] = motilityTracking_TrackPointWrapper.compactness;
                        break;
                    case "Major-to-minor Ratio":
                        values[j] = motilityTracking_TrackPointWrapper.major2minorRatio;
                        break;
                    case "Ellipse Fitting Angle":
                        values[j] = motilityTracking_TrackPointWrapper.ellipseFittingAngle;
                        break;
                    case "Norm Mean Radius":
                        values[j] = motilityTracking_TrackPointWrapper.norMeanRadius;
                        break;
                    case "Process Count":
                        values[j] = (double)motilityTracking_TrackPointWrapper.processCount;
                        break;
                    case "Norm Process Mean Radius":
                        values[j] = motilityTracking_TrackPointWrapper.norProcessMeanRadius;
                        break;
                    case "Relative Process Angle Mean":
                        values[j] = motilityTracking_TrackPointWrapper.relativeProcessAngleMean;
                        break;
                    case "Relative Process Angle Std":
                        values[j] = motilityTracking_TrackPointWrapper.relativeProcessAngleStd;
                        break;
                    case "Max Polar Radius":
                        values[j] = motilityTracking_TrackPointWrapper.maxPolarRadius;
                        break;
                    case "Min Polar Radius":
                        values[j] = motilityTracking_TrackPointWrapper.minPolarRadius;
                        break;
                    case "Polar Local Max Radii":
                        values[j] = (double)motilityTracking_TrackPointWrapper.localMaxRadiusCnt;
                        break;
                    case "Polar Local Min Radii":
                        values[j] = (double)motilityTracking_TrackPointWrapper.localMinRadiusCnt;
                        break;
                    case "Polar Average Intensity":
                        values[j] = motilityTracking_TrackPointWrapper.avgIntensity;
                        break;
                    case "Polar Maximum Intensity":
                        values[j] = motilityTracking_TrackPointWrapper.maxIntensity;
                        break;
                    case "Polar Minimum Intensity":
                        values[j] = motilityTracking_TrackPointWrapper.minIntensity;
                        break;
                    case "Polar Maximum Intensity Angle":
                        values[j] = motilityTracking_TrackPointWrapper.maxIntensityAngle;
                        break;
                    case "Polar Minimum Intensity Angle":
                        values[j] = motilityTracking_TrackPointWrapper.minIntensityAngle;
                        break;
                    case "Polar Intensity StdDev":
                        values[j] = motilityTracking_TrackPointWrapper.intensityStdDev;
                        break;
                    case "Directedness":
                        values[j] = traj.Directedness(index, refDirectionAngle);
                        break;
                    default:
                        // Fallback chain: names unknown here go to the standard wrapper overload,
                        // and names unknown there go on to TrackingMeasurementCalculator, so one
                        // unmatched name may allocate two one-element arrays.
                        values[j] = MotilityTracking.CalcStandardObjectFeatures(traj, index, new string[]
                        {
                            featureNames[j]
                        })[0];
                        break;
                    }
                }

            return values;
        }

        /// <summary>
        /// Entry point for a tracking sub-recipe. A PluginTrackingSubRecipe goes to plugin tracking
        /// and a MotilityTrackingSubRecipe to motility tracking; any other type is logged as
        /// unsupported and returns false. channelIndex and maskIndex are not forwarded, so both
        /// paths get only fields, recipe, time range and controller.
        /// </summary>
        public static bool ApplyRecipe(DravoNia.Imaging.Field[] fields, int channelIndex, int maskIndex, ITrackingSubRecipe recipe, ZTRange recipeTRange, DravoNia.Utility.IJobController controller)
        {
            // recipe.ToString() runs before any type check, so recipe must not be null here.
            MainForm.Debug("ApplyRecipe called with {0}", new object[]
            {
                recipe.ToString()
            });
            if (recipe is PluginTrackingSubRecipe)
            {
                MainForm.Debug("Calling MotilityTrackingSubRecipe {0}", new object[]
                {
                    recipe.ToString()
                });
                return MotilityTracking.ApplyPluginTrackingRecipe(fields, (PluginTrackingSubRecipe)recipe, recipeTRange, controller);
            }
            if (!(recipe is MotilityTrackingSubRecipe))
            {
                MainForm.Error("Empty or unsupported tracking sub recipe.", new object[0]);
                return false;
            }
            MainForm.Debug("Calling MotilityTrackingSubRecipe {0}", new object[]
            {
                recipe.ToString()
            });
            return MotilityTracking.ApplyMotilityTrackingRecipe(fields, (MotilityTrackingSubRecipe)recipe, recipeTRange, controller);
        }

        /// <summary>
        /// Runs 2D motility tracking on frames tStart to tStop, stepping by tFreq at z index 0, and
        /// writes labelled masks back into maskSequence. Stages run in order: frame tracking,
        /// optional overlap labelling, short-trajectory removal, then object processing. A stage
        /// that reports failure makes the method return false; an exception during short-trajectory
        /// removal is only logged. With reTracking set and tStart above 0, it resumes from stored
        /// results and the frame before tStart.
        /// </summary>
        public static bool TrackFrames(Field field, int channelIndex, int maskIndex, Image imageSequence, Image maskSequence, MotilityTrackingSubRecipe recipe, int tStart, int tStop, int tFreq, IJobController controller, bool reTracking = false)
        {
            bool result;
            // A null image sequence or recipe returns false without logging anything.
            if (imageSequence == null)
            {
                result = false;
            }
            else if (recipe == null)
            {
                result = false;
            }
            else
            {
                int zIndex = 0;
                // Tracking parameters are copied from the recipe into one parameter wrapper, which
                // is reused for every frame.
                MotilityTracking_m.MotilityTrackingParamsWrapper motilityTrackingParamsWrapper = new MotilityTracking_m.MotilityTrackingParamsWrapper();
                MotilityTracking.SetMotilityTrackingParams(recipe, motilityTrackingParamsWrapper);
                bool failed = false;
                int frameCount = 0;
                // Number of frames the stride visits, used to size the progress jobs. For example,
                // tStart 0, tStop 9 and tFreq 3 give ceil(10 / 3) = 4 frames (0, 3, 6, 9). tFreq
                // must be positive, since every loop below steps by it.
                int sampledFrameCount = (int)Math.Ceiling((double)(tStop - tStart + 1) / (double)tFreq);
                // These two references always point at the newest frame pair. They are declared
                // outside the try so the finally block can dispose whichever pair is live when
                // tracking stops.
                FENDEVO.SVImage currentMask = null;
                FENDEVO.SVImage currentImage = null;
                // The outer job has three units, advanced after frame tracking, after overlap
                // labelling and after short-trajectory removal; a stage that does not run leaves
                // its unit unadvanced.
                using (DravoNia.Utility.IJob job = controller.StartNestedJob(3.0))
                {
                    // One data wrapper builds up trajectory state across all frames, and every
                    // later stage reads it, so it has to last until object processing ends; the
                    // using block disposes it on every return path.
                    using (MotilityTracking_m.MotilityTrackingDataWrapper motilityTrackingDataWrapper = new MotilityTracking_m.MotilityTrackingDataWrapper())
                    {
                        // Passed to SetupPreviousMotilityData when retracking, and later to
                        // processTrackedObjectsIncremental; it goes nowhere else.
                        Dictionary<int, Feature> tracksToFeatures = new Dictionary<int, Feature>();
                        // Retracking from frame 0 has no earlier frames, so previous data is
                        // loaded only when tStart is above 0.
                        if (reTracking && tStart != 0)
                        {
                            MainForm.Debug("Setting up previous motility data", new object[0]);
                            MotilityTracking.SetupPreviousMotilityData(recipe.ChannelIndex, recipe.MaskIndex, motilityTrackingDataWrapper, tracksToFeatures, field, tStart, tStop);
                            MainForm.Debug("Finished setting up previous motility data", new object[0]);
                        }

                        try
                        {
                            bool doPolar = false;
                            bool doPolarLocal = false;
                            // SetMotilityPolarState sets the two polar flags from the recipe; the
                            // same values are passed to every frame.
                            MotilityTracking.SetMotilityPolarState(recipe, ref doPolar, ref doPolarLocal);
                            // The first "previous" pair is created at the mask's width, height and
                            // precision with no pixel data set, so the first frame has a pair to
                            // pass. Only retracking from tStart above 0 fills it with stored
                            // frames below.
                            currentMask = new FENDEVO.SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                            currentImage = new FENDEVO.SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                            using (DravoNia.Utility.IJob job2 = controller.StartNestedJob((double)sampledFrameCount, string.Format("Tracking frames...", new object[0])))
                            {
                                // Uses the same stride as sampledFrameCount, so job2 advances once
                                // per visited frame.
                                for (int i = tStart; i <= tStop; i += tFreq)
                                {
                                    // An empty image or mask block stops tracking with false; the
                                    // finally block and the using blocks still dispose the buffers
                                    // and the data wrapper.
                                    if (maskSequence.IsEmptyBlock(zIndex, i) || imageSequence.IsEmptyBlock(zIndex, i))
                                    {
                                        MainForm.Error("The image or mask is empty at frame {0}/{1}.", new object[]
                                        {
                                            i,
                                            zIndex
                                        });
                                        return false;
                                    }

                                    // The using blocks dispose the previous-frame buffers at the
                                    // end of each pass. Before that, currentMask and currentImage are
                                    // pointed at new current-frame images, so the finally block
                                    // only disposes the newest pair.
                                    using (FENDEVO.SVImage previousMask = currentMask)
                                    {
                                        using (FENDEVO.SVImage previousImage = currentImage)
                                        {
                                            // When resuming, the previous pair is loaded from
                                            // frame tStart - 1 of the field's stored mask and
                                            // channel at z 0, so the first tracked frame is paired
                                            // with the frame just before it.
                                            if (reTracking && i == tStart && tStart != 0)
                                            {
                                                Image mask = ImagingUtility.GetMask(field, recipe.ChannelIndex, recipe.MaskIndex);
                                                previousMask.SetData(mask.GetPixels(0, tStart - 1, true));
                                                Image image = field.Channels[recipe.ChannelIndex] as Image;
                                                previousImage.SetData(image.GetPixels(0, tStart - 1, true));
                                            }

                                            MainForm.Debug("Processing frame {0} (t = {1})", new object[]
                                            {
                                                frameCount,
                                                i
                                            });
                                            // New buffers for frame i replace the current pair;
                                            // the old pair stays reachable as previousMask and
                                            // previousImage until their using blocks end.
                                            currentMask = new FENDEVO.SVImage(maskSequence.GetPixels(zIndex, i, true), maskSequence.Width, maskSequence.Height);
                                            currentImage = new FENDEVO.SVImage(imageSequence.GetPixels(zIndex, i, true), imageSequence.Width, imageSequence.Height);
                                            // Only a fresh run flags its first frame; in
                                            // retracking mode no frame is flagged as first, even
                                            // when tStart is 0.
                                            bool isFirstFrame = !reTracking && i == tStart;
                                            // The last visited frame is the one with fewer than
                                            // tFreq frames left before tStop. With tStart 0, tStop
                                            // 9 and tFreq 3, only i = 9 passes (9 - 9 < 3); i = 6
                                            // gives 3 < 3, which is false.
                                            bool isLastFrame = tStop - i < tFreq;
                                            // currentMask fills two argument positions, and after
                                            // a successful call it is copied back into
                                            // maskSequence for frame i. The incremental-mode flag
                                            // is read from application state on every frame.
                                            if (!SVCellAlgInterfaceWrapper.MotilityTrackApply(i, previousImage, previousMask, currentImage, currentMask, currentMask, motilityTrackingParamsWrapper, motilityTrackingDataWrapper, isFirstFrame, isLastFrame, doPolar, doPolarLocal, recipe.ConsiderOpticalFlow, ApplicationStateModel.IsBioCTIncrementalMode))
                                            {
                                                failed = true;
                                                MainForm.Error("Error encountered on frame {0}.", new object[]
                                                {
                                                    i
                                                });
                                                // break leaves only the frame loop, so the outer job
                                                // still advances and overlap labelling still runs
                                                // before failed is checked.
                                                break;
                                            }

                                            MainForm.Debug("Finished processing frame {0} (t = {1})", new object[]
                                            {
                                                frameCount,
                                                i
                                            });
                                            FENDEVOManagedInterface.ConvertFromSVImage(currentMask, maskSequence, zIndex, i);
                                        }
                                    }

                                    frameCount++;
                                    job2.Advance();
                                }
                            }

                            job.Advance();
                            // When enabled, a second pass runs after all frames are tracked: each
                            // visited frame's mask is relabelled by overlap state from the
                            // trajectory data and written back.
                            if (recipe.EnableRobustMeasurement)
                            {
                                using (DravoNia.Utility.IJob job3 = controller.StartNestedJob((double)sampledFrameCount, "Calculating Measurements"))
                                {
                                    for (int j = tStart; j <= tStop; j += tFreq)
                                    {
                                        using (FENDEVO.SVImage frameMask = new FENDEVO.SVImage(maskSequence.GetPixels(zIndex, j, true), maskSequence.Width, maskSequence.Height))
                                        {
                                            if (!SVCellAlgInterfaceWrapper.labelMaskWithOverlapState(j, frameMask, motilityTrackingDataWrapper))
                                            {
                                                failed = true;
                                                MainForm.Error("Error encountered on frame {0}.", new object[]
                                                {
                                                    j
                                                });
                                                break;
                                            }

                                            FENDEVOManagedInterface.ConvertFromSVImage(frameMask, maskSequence, zIndex, j);
                                        }

                                        // frameCount keeps counting across stages; its only use is
                                        // in the debug messages of the tracking loop.
                                        frameCount++;
                                        job3.Advance();
                                    }
                                }

                                job.Advance();
                            }
                        }
                        catch (Exception ex)
                        {
                            MainForm.Error("Exception encountered during tracking: {0}", new object[]
                            {
                                ex.Message
                            });
                            result = false;
                            return result;
                        }
                        finally
                        {
                            if (currentMask != null)
                            {
                                currentMask.Dispose();
                            }

                            if (currentImage != null)
                            {
                                currentImage.Dispose();
                            }
                        }

                        // A failure in either earlier stage ends here with false, after the
                        // finally block has disposed the buffers.
                        if (failed)
                        {
                            result = false;
                            return result;
                        }
                        else
                        {
                            try
                            {
                                // Short-trajectory removal needs the parent recipe to be a
                                // TrackingChannelSubRecipe. If the cast or the removal throws, the
                                // catch below only logs, and object processing continues with the
                                // masks as they stand.
                                int minimumTrajLength = ((TrackingChannelSubRecipe)recipe.ParentRecipe).MinimumTrajLength;
                                // Runs only when the minimum is above 1 and the field has more
                                // frames than the minimum. For example, a minimum of 5 on a
                                // 100-frame field runs it, while a minimum of 1 or a 4-frame field
                                // skips it.
                                if (minimumTrajLength > 1 && field.BaseSpan > minimumTrajLength)
                                {
                                    using (DravoNia.Utility.IJob job4 = controller.StartNestedJob((double)sampledFrameCount, "Post-processing..."))
                                    {
                                        for (int k = tStart; k <= tStop; k += tFreq)
                                        {
                                            // currentMask is reused here; the earlier finally
                                            // block has already disposed the tracking buffers, and
                                            // this using block disposes each post-processing mask.
                                            using (currentMask = new FENDEVO.SVImage(maskSequence.GetPixels(zIndex, k, true), maskSequence.Width, maskSequence.Height))
                                            {
                                                MotilityTracking.Msg.Debug("Removing short trajectory masks...", new object[0]);
                                                if (!SVCellAlgInterfaceWrapper.RemoveShortTrajectoryMasks(k, currentMask, motilityTrackingDataWrapper, minimumTrajLength))
                                                {
                                                    failed = true;
                                                    MainForm.Error("Error encountered on frame {0}.", new object[]
                                                    {
                                                        k
                                                    });
                                                    break;
                                                }

                                                FENDEVOManagedInterface.ConvertFromSVImage(currentMask, maskSequence, zIndex, k);
                                            }

                                            frameCount++;
                                            job4.Advance();
                                        }
                                    }

                                    job.Advance();
                                }
                            }
                            catch (Exception ex2)
                            {
                                MotilityTracking.Msg.Debug(ex2, new object[0]);
                            }

                            // A removal step that returned false, as opposed to throwing, stops
                            // the method here.
                            if (failed)
                            {
                                result = false;
                                return result;
                            }

                            try
                            {
                                MotilityTracking.Msg.Debug("Processing tracked objects...", new object[0]);
                                bool processed = true;
                                // Retracking uses incremental processing with the prior-feature
                                // map; a fresh run processes the wrapper's full trajectory list.
                                if (reTracking)
                                {
                                    processed = MotilityTracking.processTrackedObjectsIncremental(field, channelIndex, maskIndex, motilityTrackingDataWrapper, tracksToFeatures, recipe, tStart, tStop, tFreq, controller);
                                }
                                else
                                {
                                    processed = MotilityTracking.processTrackedObjects(field, channelIndex, maskIndex, motilityTrackingDataWrapper.Trajectories, recipe, tStart, tStop, tFreq, controller);
                                }

                                // A false result from object processing, or an exception thrown
                                // there, is reported to the caller.
                                if (!processed)
                                {
                                    result = false;
                                    return result;
                                }
                            }
                            catch (Exception ex3)
                            {
                                MotilityTracking.Msg.Debug(ex3, new object[0]);
                                result = false;
                                return result;
                            }
                        }
                    }
                }

                // Reached only when no stage returned early. The mask's overlay display is
                // switched on by reading DisplaySettings, changing it and assigning it back, and
                // labels are shown in separate colours.
                DravoNia.Imaging.OverlayImageDrawingSettings displaySettings = maskSequence.DisplaySettings;
                displaySettings.IsOverlayShowing = true;
                maskSequence.DisplaySettings = displaySettings;
                maskSequence.IsColorByLabel = true;
                // failed is always false here, since every path that sets it returns earlier, so a
                // completed run returns true.
                result = !failed;
            }

            return result;
        }

        /// <summary>
        /// Runs motility tracking on every field with the recipe's channel and mask, and stops at
        /// the first field that fails a check or a tracking step. Each field is checked for an
        /// image, an 8-bit mask, confidence inputs when enabled, and enough frames. It is then
        /// routed: images with more than one slice go to 3D tracking; otherwise confidence tracking
        /// is used if enabled, and TrackFrames if not.
        /// </summary>
        [SpecAttribute(1581)]
        protected static bool ApplyMotilityTrackingRecipe(Field[] fields, MotilityTrackingSubRecipe recipe, ZTRange recipeTRange, IJobController controller)
        {
            // A null fields array or recipe throws instead of returning false.
            if (fields == null || recipe == null)
            {
                throw new ArgumentNullException((fields == null) ? "fields" : "thresholdParams");
            }

            int channelIndex = recipe.ChannelIndex;
            int maskIndex = recipe.MaskIndex;
            // One progress unit per field, advanced after that field's tracking finishes.
            using (IJob job = controller.StartNestedJob((double)fields.Length))
            {
                foreach (Field field in fields)
                {
                    Image channel = DravoNia.Imaging.ImagingUtility.GetChannel(field, channelIndex);
                    if (channel == null)
                    {
                        MainForm.Error("Original image not available for field {0}.", new object[]
                        {
                            field.Name
                        });
                        return false;
                    }

                    // maskIndex is passed by ref, so any value GetMask writes back carries over to
                    // every following field.
                    Image mask = DravoNia.Imaging.ImagingUtility.GetMask(field, channelIndex, ref maskIndex, false);
                    if (mask == null)
                    {
                        MainForm.Error("Failed to get segmentation mask for field {0}.", new object[]
                        {
                            field.Name
                        });
                        return false;
                    }

                    // Only 8-bit masks pass; any other precision stops the whole run with false.
                    if (mask.Precision != 8)
                    {
                        MainForm.Error("Only 8-bit segmentation mask is currently supported.", new object[]
                        {
                            field.Name
                        });
                        return false;
                    }

                    Image confidenceImage = null;
                    Image seedMask = null;
                    // seedCandidateMask is never assigned, so the confidence tracker always receives null for
                    // it.
                    Image seedCandidateMask = null;
                    // Confidence tracking needs both the confidence channel image and a seed mask;
                    // if either is missing, the run stops with false.
                    if (recipe.TrackWtihConfidenceImageEnabled)
                    {
                        confidenceImage = DravoNia.Imaging.ImagingUtility.GetChannel(field, recipe.ConfidenceChannelIndex);
                        if (confidenceImage == null)
                        {
                            MainForm.Error("Confidence image not available for field {0}.", new object[]
                            {
                                field.Name
                            });
                            return false;
                        }

                        // AddMask is called on every field that has confidence tracking enabled,
                        // before the depth check picks the tracking path, so a 3D field still gets
                        // this call.
                        seedMask = DravoNia.Imaging.ImagingUtility.AddMask(field, recipe.ConfidenceChannelIndex);
                        if (seedMask == null)
                        {
                            MainForm.Error("Failed to create seed mask for field {0}.", new object[]
                            {
                                field.Name
                            });
                            return false;
                        }
                    }

                    // When the parent recipe asks for it, the "Trajectories" tag on this channel
                    // and mask is set to null before tracking starts.
                    if (recipe.ParentRecipe is TrackingChannelSubRecipe && ((TrackingChannelSubRecipe)recipe.ParentRecipe).RemoveExistingTrackData)
                    {
                        DravoNia.Imaging.ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, "Trajectories", null, false);
                    }

                    // The default range is the whole field at step 1. A finite recipe range is
                    // clamped to it and supplies its own step; for example, BaseSpan 50 with a
                    // range of 10 to 80, step 2, gives tStart 10, tStop 49, tFreq 2.
                    int tStart = 0;
                    int tStop = field.BaseSpan - 1;
                    int tFreq = 1;
                    if (recipeTRange != null && !recipeTRange.T.IsInfinite)
                    {
                        tStart = Math.Max(tStart, recipeTRange.T.Min);
                        tStop = Math.Min(tStop, recipeTRange.T.Max);
                        tFreq = recipeTRange.T.Interval;
                    }

                    // Too few frames stops the run with "return false". Later fields are
                    // skipped.
                    if (new Range(tStart, tStop, tFreq, true).Count < SVTracking.MIN_NUM_TRACK_FRAMES)
                    {
                        MainForm.Error("This selected procedure requires at least {0} frames.", new object[]
                        {
                            SVTracking.MIN_NUM_TRACK_FRAMES
                        });
                        return false;
                    }

                    // Depth decides first: a field with more than one z slice goes to 3D tracking
                    // even when confidence tracking is enabled.
                    if (channel.Depth > 1)
                    {
                        MainForm.Debug("Performing 3D motility tracking", new object[0]);
                        if (!MotilityTracking.TrackFrames3D(field, channelIndex, maskIndex, channel, mask, recipe, tStart, tStop, tFreq, controller))
                        {
                            MainForm.Error("Failed to perform 3D tracking on FOV {0} channel {1}.", new object[]
                            {
                                field.Name,
                                channelIndex
                            });
                            return false;
                        }
                    }
                    else if (recipe.TrackWtihConfidenceImageEnabled)
                    {
                        MainForm.Debug("Performing 2D motility tracking with confidence image", new object[0]);
                        if (!MotilityTracking.TrackFramesOnConfidence(field, channelIndex, maskIndex, channel, mask, confidenceImage, seedMask, seedCandidateMask, recipe, tStart, tStop, tFreq, controller))
                        {
                            MainForm.Error("Failed to perform tracking on FOV {0} channel {1}.", new object[]
                            {
                                field.Name,
                                channelIndex
                            });
                            return false;
                        }

                        MainForm.Debug("Finished performing 2D motility tracking", new object[0]);
                    }
                    else
                    {
                        MainForm.Debug("Performing 2D motility tracking", new object[0]);
                        // Plain 2D tracking retracks whenever the application is in BioCT
                        // incremental mode; TrackFrames still loads previous data only when tStart
                        // is above 0.
                        bool isBioCTIncrementalMode = ApplicationStateModel.IsBioCTIncrementalMode;
                        if (!MotilityTracking.TrackFrames(field, channelIndex, maskIndex, channel, mask, recipe, tStart, tStop, tFreq, controller, isBioCTIncrementalMode))
                        {
                            MainForm.Error("Failed to perform tracking on FOV {0} channel {1}.", new object[]
                            {
                                field.Name,
                                channelIndex
                            });
                            return false;
                        }

                        MainForm.Debug("Finished performing 2D motility tracking", new object[0]);
                    }

                    job.Advance();
                }
            }

            // Returns true once the loop has tracked every field.
            return true;
        }

        /// <summary>
        /// Returns true when the set holds any of eight names: the local max and min radius counts,
        /// and the polar intensity features with their angles and standard deviation. Matching uses
        /// the set's own comparer. "Directedness" is in neither this list nor the next.
        /// </summary>
        private static bool checkPolarFlag(ISet<string> config)
        {
            if (config.Contains("Polar Local Max Radii") || config.Contains("Polar Local Min Radii") || config.Contains("Polar Average Intensity") || config.Contains("Polar Intensity StdDev") || config.Contains("Polar Maximum Intensity") || config.Contains("Polar Maximum Intensity Angle") || config.Contains("Polar Minimum Intensity") || config.Contains("Polar Minimum Intensity Angle"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the set holds any of ten shape names: the ellipse and radius measures,
        /// process count, the process radius and angle statistics, and compactness.
        /// </summary>
        private static bool checkPolarLocalFlag(ISet<string> config)
        {
            if (config.Contains("Major-to-minor Ratio") || config.Contains("Ellipse Fitting Angle") || config.Contains("Max Polar Radius") || config.Contains("Min Polar Radius") || config.Contains("Norm Mean Radius") || config.Contains("Process Count") || config.Contains("Compactness") || config.Contains("Norm Process Mean Radius") || config.Contains("Relative Process Angle Mean") || config.Contains("Relative Process Angle Std"))
            {
                return true;
            }

            return false;
        }
    }
}
