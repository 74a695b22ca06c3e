#region Imports
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.LUTEditor;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Preferences;
using ValbeVio.MainGUI.ProcessorUI;
using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using ValbeVio.SVTracking.Recipes;
using MotilityTracking_m;
using AlgInterface_m;
using ObjectTracking_m;
using SVCell.CT.Recipes;
using SVCell.CT;
using CriticalCalculation_m;

using System.Windows.Forms.Integration;

using ValbeVio.SVMeasurement.MeasurementPGrid;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVTracking.VisualTracking;

using Syncfusion.Windows.Forms.Tools;
using DataManager = DravoNia.Imaging.DataManager;
using ValbeVio.MainGUI.Dialog;

using SMModuleCore.Frameworks.MeasurementFramework.ParameterCollections;

using ValbeVio.SVMeasurement.TrackingSCE;

using FENDEVOManagedInterface =DravoNia.Imaging.FENDEVOManagedInterface;
#endregion

namespace ValbeVio.SVTracking.MotilityTracking
{
    public partial class MotilityTracking : global::ValbeVio.MainGUI.Modules.SVModule
    {
        /// <summary>
        /// The method for updating measurements on tracks that were edited (e.g., mouse drag)
        /// </summary>
        /// <param name="field"></param>
        /// <param name="recipe"></param>
        /// <param name="updateAllTracks">If true, recreate all tracks that exist; if false, just recreate those that are edited.</param>
        /// <returns></returns>
        public static bool UpdateMeasurementsOnEditedTracks(Field field, MotilityTrackingSubRecipe recipe, bool updateAllTracks = false)
        {
            // Verification.
            if (field == null || recipe == null || recipe.MeasurementConfig == null)
            {
                return false;
            }
            
            bool ret = false;
            
            using (MainForm.Instance.StartCursor(System.Windows.Forms.Cursors.WaitCursor))
            {
                int minFirstFrame = Int32.MaxValue;
                int maxLastFrame = Int32.MinValue;
                var tracks = field.GetTrajectories();
                var edited = new List<Feature>();
                foreach (var track in tracks)
                {
                    // Only edited tracks, or all tracks when requested, set the frame window
                    // passed to the recalculation. The window spans the earliest head to the
                    // latest tail.
                    if (updateAllTracks || track.Tags.Contains("TrackEdited"))
                    {
                        edited.Add(track);
                        if (minFirstFrame > track.TrajectoryHead.Location.T)
                        {
                            minFirstFrame = (int)track.TrajectoryHead.Location.T;
                        }
                        if (maxLastFrame < track.TrajectoryTail.Location.T)
                        {
                            maxLastFrame = (int)track.TrajectoryTail.Location.T;
                        }
                    }

                    if (updateAllTracks)
                    {
                        // For a full update, each track is re-registered with a new sample ID so
                        // that its measurements are stored again.
                        DataManager.Instance.RemoveTrackByLabel(track.Field.ID, track.Label);
                        DataManager.Instance.Remove(track);
                        track.SampleID = DataManager.Instance.AcquireSampleID(track);
                        DataManager.Instance.AddTrackToLookup(track, false);
                    }
                }

                // Returning false here means no track was edited. The Int32.MaxValue/MinValue
                // sentinels are then never passed on.
                if (edited.Count == 0)
                {
                    return false;
                }

                Feature[] objects = new Feature[edited.Count];
                edited.CopyTo(objects);
                int channelIndex = recipe.ChannelIndex;
                int maskIndex = recipe.MaskIndex;
                bool recalcPerformed;

                ret = TrackingMeasurementCalculator.UpdateMeasurementsOnTracks(field, channelIndex, maskIndex,
                    minFirstFrame, maxLastFrame, objects, recipe.MeasurementConfig,
                    recipe.SampleWindowSize, recipe.ReferenceDirectionAngle, out recalcPerformed);
                // When the calculator has run a recalculation itself, the "TrackEdited" tags are
                // left in place and its result is returned as is.
                if (recalcPerformed)
                {
                    return ret;
                }
                foreach (var item in objects)
                {
                    // The edit tag is cleared only after a successful pass, so a later call does
                    // not recalculate the same tracks again.
                    item.Tags.Remove("TrackEdited");
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Filter the trajectories based on x, y, size, and track lengths, etc
        /// </summary>
        /// <param name="field"></param>
        /// <param name="originalTrajectories"></param>
        /// <param name="trajectories"></param>
        private static void FilterTrajectories(Field field, TrackingChannelSubRecipe recipe, MotilityTrajectory[] originalTrajectories, 
            out MotilityTrajectory[] trajectories)
        {
            Msg.Debug("Filtering trajectories...");
            // 1. Filtering trajectories
            // 1.1 Getting rid of trajectories that are less than the predefined min frames.
            List<MotilityTrajectory> filteredTrajectory = new List<MotilityTrajectory>();
            for (int i = 0; i < originalTrajectories.Length; i++)
            {
                // 1.1.1 This will be tracking on partial data.
                // In current cycle trajectory length should be =1
                if (ApplicationStateModel.IsBioCTIncrementalMode && field.BaseSpan < recipe.MinimumTrajLength)
                {
                    filteredTrajectory.Add(originalTrajectories[i]);
                }
                else if (originalTrajectories[i] != null && (recipe == null || originalTrajectories[i].FrameCount >= recipe.MinimumTrajLength))
                {
                    filteredTrajectory.Add(originalTrajectories[i]);
                }
            }
            trajectories = filteredTrajectory.ToArray();

            Msg.Info("Motility Tracking tracked {0} trajectories", trajectories.Length);
        }

        private static void FilterTrajectoriesOnConfidence(Field field, TrackingChannelSubRecipe recipe, MotilityTracking_TrajectoryWrapper[] originalTrajectories,
            out MotilityTracking_TrajectoryWrapper[] trajectories)
        {
            Msg.Debug("Filtering trajectories...");
            // 1. Filtering trajectories
            // 1.1 Getting rid of trajectories that are less than the predefined min frames.
            List<MotilityTracking_TrajectoryWrapper> filteredTrajectory = new List<MotilityTracking_TrajectoryWrapper>();
            for (int i = 0; i < originalTrajectories.Length; i++)
            {
                // 1.1.1 This will be tracking on partial data.
                // In current cycle trajectory length should be =1
                if (ApplicationStateModel.IsBioCTIncrementalMode && field.BaseSpan < recipe.MinimumTrajLength)
                {
                    filteredTrajectory.Add(originalTrajectories[i]);
                }
                else if (originalTrajectories[i] != null && (recipe == null || originalTrajectories[i].FrameCount >= recipe.MinimumTrajLength))
                {
                    filteredTrajectory.Add(originalTrajectories[i]);
                }
            }
            trajectories = filteredTrajectory.ToArray();

            Msg.Info("Motility Tracking tracked {0} trajectories", trajectories.Length);
        }
        /// <summary>
        /// Apply tracking to the selected fields.
        /// This function is the entry function for tracking.
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="recipe"></param>
        /// <param name="recipeTRange"></param>
        /// <param name="controller"></param>
        /// <returns></returns>
        [Spec(1581)]
        protected static bool ApplyPluginTrackingRecipe(Field[] fields, PluginTrackingSubRecipe recipe, ZTRange recipeTRange,
            IJobController controller)
        {
            // Validate the input arguments.
            if (fields == null || recipe == null)
            {
                throw new ArgumentNullException((fields == null) ? "fields" : "recipe");
            }

            // The tracking plug-in must be initialized before any field is processed and ended
            // afterward. Early returns on an error inside the loop skip EndTracking.
            int errorCode = TrackingPlugin_m.TrackingPluginWrapper.InitializeTracking_m();

            if (errorCode != 0)
            {
                MainForm.Error("InitializeTracking function returned ERROR.");
                return false;
            }

            // Get channel and mask index from the recipe
            int channelIndex = recipe.ChannelIndex;
            int maskIndex = recipe.MaskIndex;

            bool allFieldsTracked = true;
            using (IJob tempJob = controller.StartNestedJob(fields.Length))
            {
                // Go through all the fields.
                foreach (Field field in fields)
                {

                    Image image = ImagingUtility.GetChannel(field, channelIndex);
                    if (image == null)
                    {
                        MainForm.Error("Original image not available for field {0}.", field.Name);
                        return false;
                    }

                    // Get the input mask upon which the objects were segmented and their
                    // masks were created.
                    Image mask = ImagingUtility.GetMask(field, channelIndex, ref maskIndex, false);
                    if (mask == null)
                    {
                        MainForm.Error("Failed to get segmentation mask for field {0}.", field.Name);
                        return false;
                    }

                    // Remove existing trajectory data?
                    if (recipe.ParentRecipe is TrackingChannelSubRecipe &&
                        (recipe.ParentRecipe as TrackingChannelSubRecipe).RemoveExistingTrackData)
                    {
                        ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, "Trajectories", null, false);
                    }

                    int tStart = 0;
                    int tStop = field.BaseSpan - 1;
                    int tFreq = 1;

                    if (recipeTRange != null && recipeTRange.T.IsInfinite == false)
                    {
                        // The recipe range is clamped to the frames that exist in the field; the
                        // interval is taken as given.
                        tStart = Math.Max(tStart, recipeTRange.T.Min);
                        tStop = Math.Min(tStop, recipeTRange.T.Max);
                        tFreq = recipeTRange.T.Interval;
                    }

                    Range currentTrange = new Range(tStart, tStop, tFreq, true);
                    // Fields with too few frames in range stop processing of all later fields,
                    // because break leaves the loop, and the method then returns false.
                    if (currentTrange.Count < SVTracking.MIN_NUM_TRACK_FRAMES)
                    {
                        MainForm.Error(String.Format("This selected procedure requires at least {0} frames.",
                            SVTracking.MIN_NUM_TRACK_FRAMES));
                        allFieldsTracked = false;
                        break;
                    }

                    MainForm.Debug("Performing plug-in tracking");
                    // Track the frames from tStart to tStop with frequency of tFreq.
                    if (!TrackFramesPlugin(field, channelIndex, maskIndex, image, mask, recipe, tStart, tStop, tFreq, controller))
                    {
                        MainForm.Error("Failed to perform tracking on FOV {0} channel {1}.", field.Name, channelIndex);
                        allFieldsTracked = false;
                        break;
                    }
                    MainForm.Debug("Finished performing plug-in tracking");

                    tempJob.Advance();
                } // end of per-field processing
            } // end of job

            // Free the tracking before re-initializing.
            errorCode = TrackingPlugin_m.TrackingPluginWrapper.EndTracking_m();

            if (errorCode != 0)
            {
                MainForm.Error("EndTracking function returned ERROR.");
                return false;
            }

            foreach (var field in fields)
            {
                ViewManager.Instance.GetTopView(field);
            }

            return allFieldsTracked;
        }

        /// <summary>
        /// Track frames from tStart to tStop inclusively from the 
        /// specified maskIndex in channelIndex of field using properties specified in recipe
        /// </summary>
        /// <param name="field"></param>
        /// <param name="channelIndex"></param>
        /// <param name="maskIndex"></param>
        /// <param name="imageSequence"></param>
        /// <param name="maskSequence"></param>
        /// <param name="recipe"></param>
        /// <param name="tStart"></param>
        /// <param name="tStop"></param>
        /// <returns></returns>
        public static bool TrackFrames3D(Field field, int channelIndex, int maskIndex, Image imageSequence,
            Image maskSequence, MotilityTrackingSubRecipe recipe, int tStart, int tStop, int tFreq, IJobController controller)
        {
            // Validate the images to make sure there is at least two frames. Make
            // sure that there is at least two frames in the image.
            if (imageSequence == null || imageSequence.Span < 2)
            {
                return false;
            }

            if (recipe == null)
            {
                return false;
            }

            // Assume tracking is done in XY-plane
            int zIndex = 0;

            // Create the per framecount setting parameters
            MotilityTrackingParamsWrapper mtp = new MotilityTrackingParamsWrapper();
            mtp.minObjectSize = recipe.MinObjectSize;
            mtp.maxObjectSize = recipe.MaxObjectSize;
            mtp.cutUsingCentroids = recipe.CutUsingCentroids;
            mtp.ignoreSmallMatches = recipe.IgnoreSmallMatches;
            mtp.uniqueMutualMatchesOnly = recipe.UniqueMutualMatchesOnly;
            mtp.objToObjOverlap = recipe.ObjToObjOverlap;
            mtp.mergeOption = recipe.MergeOption;
            mtp.sizeConstraintPct = recipe.SizeConstraintPct;
            mtp.minTrajLengthForMerge = ((TrackingChannelSubRecipe)recipe.ParentRecipe).MinimumTrajLength;
            mtp.maxSearchRange = recipe.MaxSearchRange;
            mtp.detect3DContacts = recipe.Detect3DSingleChannelContacts;

            // New approach: Create the data wrapper for interop ability
            using (MotilityTrackingDataWrapper mdw = new MotilityTrackingDataWrapper())
            {
                // Set to true if any error is encountered.
                bool trackingCompleted = false;
                int frameCount = 0;
                // Number of sampled frames for the progress job. Example: tStart 0, tStop 9 and
                // tFreq 4 visit 0, 4 and 8, which is ceil(10 / 4) = 3.
                int frames = (int)Math.Ceiling((tStop - tStart + 1) / (double)tFreq);
                FENDEVO.SVImageStack prevMask = null;
                FENDEVO.SVImageStack prevImage = null;

                using (IJob job = controller.StartJob(frames, "Tracking..."))
                {
                    try
                    {
                        // Static binding in FENDEVO images to the stack images
                        prevMask = FENDEVOManagedInterface.ConvertToSVImageStack(maskSequence, 0);
                        prevImage = FENDEVOManagedInterface.ConvertToSVImageStack(imageSequence, 0);

                        for (int t = tStart; t <= tStop; t += tFreq)
                        {
                            // If there is no data, let them know. Data must be
                            // present for both image and mask.
                            if (maskSequence.IsEmptyBlock(zIndex, t) || imageSequence.IsEmptyBlock(zIndex, t))
                            {
                                MainForm.Error("The image or mask is empty at frame {0}/{1}.", t, zIndex);
                                return false;
                            }
                            // Instead of unmanaged memory usage, we will manage the memory.
                            using (FENDEVO.SVImageStack thisMask = prevMask)
                            using (FENDEVO.SVImageStack thisImage = prevImage)
                            {
                                MainForm.Debug("Processing frame {0} (t = {1})", frameCount, t);

                                // Cancellation is checked once per frame and comes out as an
                                // exception. The catch below reports it and returns false.
                                job.AbortThrow();

                                prevMask = FENDEVOManagedInterface.ConvertToSVImageStack(maskSequence, t);
                                prevImage = FENDEVOManagedInterface.ConvertToSVImageStack(imageSequence, t);

                                bool isFirstFrame = t == tStart;
                                // This is true when adding another step of tFreq would pass tStop,
                                // so the tracker is told which call is the last one even when
                                // tStop is not on the step grid.
                                bool isLastFrame = (tStop - t) < tFreq;

                                // If there was failure in tracking.
                                if (SVCellAlgInterfaceWrapper.MotilityTrack3DApply(t, thisImage, thisMask,
                                    prevImage, prevMask, mtp, mdw, isFirstFrame, isLastFrame) == false)
                                {
                                    // Despite its name, this flag marks a failure and makes the
                                    // method return false after the loop.
                                    trackingCompleted = true;
                                    MainForm.Error("Error encountered on frame {0}.", t);
                                    break;
                                }

                                for (int piece = 0; piece < maskSequence.Depth; piece++)
                                {
                                    // Convert Copy mask into term. This is needed
                                    // because no priority is used in this algorithm.
                                    FENDEVO.SVImage maskCopy = prevMask.GetImage(piece);
                                    // The tracker's labelled mask is written back into the mask
                                    // sequence as 8-bit; other precisions are converted first.
                                    if (maskCopy.Precision != SVCellAPI.BitDepth.Uint8)
                                    {
                                        maskCopy = new FENDEVO.SVImage(prevMask.Size, SVCellAPI.BitDepth.Uint8);
                                        FENDEVO.SVImageProcessor.Default.ConvertImageDepths(prevMask.GetImage(piece), FENDEVO.ImageMappingType.None, maskCopy);
                                    }

                                    // The tracker's output overwrites the original mask frame in
                                    // place, so the mask sequence holds tracked labels from here
                                    // on.
                                    FENDEVOManagedInterface.ConvertFromSVImage(maskCopy, maskSequence, piece, t);
                                }
                            }

                            job.Advance();

                            frameCount += tFreq;
                        }
                    }
                    catch (Exception ex)
                    {
                        MainForm.Error("Exception encountered during tracking: {0}", ex.Message);
                        return false;
                    }
                    finally
                    {
                        // Delete the image and mask wrappers

                        if (prevMask != null)
                            prevMask.Dispose();

                        if (prevImage != null)
                            prevImage.Dispose();
                    }
                }

                // If there was an error anywhere in the tracking process, then
                // terminate the process.
                if (trackingCompleted == true)
                {
                    return false;
                }

                // This tag is how DetectCrossChannelContacts recognises a finished tracked mask.
                maskSequence.Tags["MotilityTracked3D"] = true;

                using (IJob job = controller.StartNestedJob(1, "Processing data..."))
                {
                    try
                    {
                        // Process the returned points and Lines
                        if (!processTrackedObjects3D(field, channelIndex, maskIndex, mdw, recipe, tStart, tStop, tFreq))
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions while building objects are reported and the method
                        // returns false.
                        Msg.Debug(ex);
                        MainForm.Error("Exception encountered while processing tracked objects: {0}", ex.Message);
                        return false;
                    }
                }
            }

            ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, "ColorByLUT", bool.TrueString, false);

            return true;
        }

        /// <summary>
        /// Tracks the frames backward from tStart down to tStop.
        /// </summary>
        /// <param name="imageSequence"></param>
        /// <param name="maskSequence"></param>
        /// <param name="mtp"></param>
        /// <param name="mdw"></param>
        /// <param name="zIndex"></param>
        /// <param name="tStart"></param>
        /// <param name="tStop"></param>
        /// <param name="tFreq"></param>
        /// <returns></returns>
        protected static bool BackTrackFrames3D(Image imageSequence, Image maskSequence, 
            MotilityTrackingParamsWrapper mtp, MotilityTrackingDataWrapper mdw, int zIndex, int tStart, int tStop, int tFreq)
        {
            // With fewer than one step between tStart and tStop there is nothing to walk backward,
            // which counts as success.
            if (tStart - tFreq < tStop)
            {
                return true;
            }

            FENDEVO.SVImageStack prevMask = null;
            FENDEVO.SVImageStack prevImage = null;

            // Set to true if any error is encountered.
            bool trackingCompleted = false;

            try
            {
                // Backward tracking seeds with frame tStart and then steps down by tFreq, ending
                // on the last frame that is not below tStop.
                prevMask = FENDEVOManagedInterface.ConvertToSVImageStack(maskSequence, tStart);
                prevImage = FENDEVOManagedInterface.ConvertToSVImageStack(imageSequence, tStart);

                for (int t = tStart - tFreq; t >= tStop; t -= tFreq)
                {
                    // If there is no data, let them know. Data must be
                    // present for both image and mask.
                    if (maskSequence.IsEmptyBlock(zIndex, t) || imageSequence.IsEmptyBlock(zIndex, t))
                    {
                        MainForm.Error("The image or mask is empty at frame {0}/{1}.", t, zIndex);
                        return false;
                    }

                    // Instead of unmanaged memory usage, we will manage the memory.
                    using (FENDEVO.SVImageStack thisMask = prevMask)
                    using (FENDEVO.SVImageStack thisImage = prevImage)
                    {
                        prevMask = FENDEVOManagedInterface.ConvertToSVImageStack(maskSequence, t);
                        prevImage = FENDEVOManagedInterface.ConvertToSVImageStack(imageSequence, t);

                        bool isFirstFrame = t == tStart;
                        // Mirror of the forward test: this is the last frame when one more step
                        // down would pass tStop.
                        bool isLastFrame = (t - tStop) < tFreq;

                        // If there was failure in tracking.
                        if (SVCellAlgInterfaceWrapper.MotilityBackTrack3D(t, thisImage, thisMask,
                            prevImage, prevMask, mtp, mdw, isFirstFrame, isLastFrame) == false)
                        {
                            trackingCompleted = true;
                            MainForm.Error("Error encountered on frame {0}.", t);
                            break;
                        }

                        for (int piece = 0; piece < maskSequence.Depth; piece++)
                            FENDEVOManagedInterface.ConvertFromSVImage(prevMask.GetImage(piece), maskSequence, piece, t);
                    }
                }
            }
            catch (Exception ex)
            {
                MainForm.Error("Exception encountered during backward tracking: {0}", ex.Message);
                return false;
            }
            finally
            {
                // Delete the image and mask wrappers

                if (prevMask != null)
                    prevMask.Dispose();

                if (prevImage != null)
                    prevImage.Dispose();
            }

            // If there was an error anywhere in the tracking process, then
            // terminate the process.
            if (trackingCompleted == true)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Convert the trajectory into Visionary objects. Objects are made to contain
        /// a ModelGraph of the timeless node.
        /// </summary>
        protected static bool processTrackedObjects3D(Field field, int channelIndex, int maskIndex, MotilityTrackingDataWrapper tdw,
            MotilityTrackingSubRecipe recipe, int tStart, int tStop, int tFreq)
        {
            // Remove existing track data?
            if ((recipe.ParentRecipe as TrackingChannelSubRecipe).RemoveExistingTrackData)
            {
                // When existing track data is to be replaced, all objects on the field are removed
                // before the new trajectories are added.
                field.DeleteObjects();
            }

            string[] objMeasureKeys = new string[MotilityObjectMeasureNames_3D.Length];
            string[] objFeatureNames = new string[MotilityObjectMeasureNames_3D.Length];
            for (int i = 0; i < MotilityObjectMeasureNames_3D.Length; i++)
            {
                // Interned keys let the switch in calcObjectFeatures3D and lookups elsewhere share
                // one string instance per name. The display names get units appended below, so
                // they are kept as separate copies.
                objMeasureKeys[i] = string.Intern(MotilityObjectMeasureNames_3D[i]);
                objFeatureNames[i] = MotilityObjectMeasureNames_3D[i];
            }
            addUnitForTrackPtFeatures3D(objFeatureNames, field.BaseRes);

            string[] trajMeasureKeys = new string[MotilityTrajectoryMeasureNames_3D.Length];
            string[] trajFeatureNames = new string[MotilityTrajectoryMeasureNames_3D.Length];
            for (int i = 0; i < MotilityTrajectoryMeasureNames_3D.Length; i++)
            {
                trajMeasureKeys[i] = string.Intern(MotilityTrajectoryMeasureNames_3D[i]);
                trajFeatureNames[i] = MotilityTrajectoryMeasureNames_3D[i];
            }
            addUnitForTrajectoryFeatures3D(trajFeatureNames, field.BaseRes);

            // Convert trajectory objects into Visionary Features, Lines, etc
            List<Feature> returnTracks = new List<Feature>();

            Image mask = ImagingUtility.GetMask(field, channelIndex, maskIndex);

            MotilityTrajectory[] trajectories;
            // Short trajectories are dropped here, before any feature is created, so filtered
            // tracks leave no objects or measurements behind.
            FilterTrajectories(field, (TrackingChannelSubRecipe)recipe.ParentRecipe, tdw.Trajectories, out trajectories);
            // Cache trajectory ID -> feature ID for TraceEdge
            Dictionary<int, Feature> trajIDToFeatureCache = new Dictionary<int, Feature>();

            if (trajectories.Length > 0)
            {
                int[] trajectoryIDList = new int[trajectories.Length];

                for (int i = 0; i < trajectories.Length; i++)
                {
                    MotilityTrajectory trajectory = trajectories[i];
                    trajectoryIDList[i] = -1;

                    int currFrameNum = trajectory.StartFrame;
                    Feature trajectoryStartFeature = null;
                    int trajectoryFrameCount = trajectory.FrameCount;
                    double[,] trajectoryFeaturesList = new double[trajectoryFrameCount, objMeasureKeys.Length];

                    Feature prevFeature = null;
                    TrajectoryPoint prevTrajPt = null;
                    int startIndex = trajectory.StartIndex;
                    // Check for every Point in trajectory and relate them to
                    // each other.
                    for (int j = 0; j < trajectoryFrameCount; j++)
                    {
                        // 1. type IE Feature
                        prevTrajPt = trajectory[startIndex];
                        currFrameNum = prevTrajPt.FrameNum;
                        Feature f = SVTracking.createFeatureAt(field, prevTrajPt.XLoc, prevTrajPt.YLoc, prevTrajPt.ZLoc, currFrameNum);
                        f.Tags["PrimaryObject"] = true;
                        f.Tags["Mask"] = mask;
                        f.Tags["MaskID"] = mask.ID;
                        // State and modeled state are packed into one integer, e.g. State 3 with
                        // ModeledState 2 gives 2003. This only decodes cleanly while State stays
                        // below 1000.
                        f.Tags["MotilityState"] = prevTrajPt.State + prevTrajPt.ModeledState * 1000;

                        // Only the first point of each trajectory is added to field.Objects and
                        // registered with the DataManager. It carries the track label, name and
                        // ID, and later points are reached through the Predecessor/Successor
                        // chain.
                        if (trajectoryStartFeature == null)
                        {
                            trajectoryStartFeature = f;

                            field.Objects.Add(trajectoryStartFeature);

                            trajectoryStartFeature.AddToLinkToDataManager(true);

                            trajectoryStartFeature.Name = string.Format("Track {0}", trajectoryStartFeature.Label);

                            trajectoryStartFeature.Tags["TrackID"] = trajectoryStartFeature.Label;
                            // Update track ID cache - it's used later to create TraceEdges between tracks
                            trajIDToFeatureCache[trajectory.ID] = trajectoryStartFeature;
                        }

                        // Create the Node.
                        f.Predecessor = prevFeature;
                        if (prevFeature != null)
                        {
                            prevFeature.Successor = f;
                        }

                        prevFeature = f;

                        // 3. Calculate measurements
                        double[] featureVals = calcObjectFeatures3D(f, trajectory, startIndex, objMeasureKeys, field.BaseRes, channelIndex);
                        // 4. Populate the statistics tables - IntensityObjectData
                        for (int featureValIndex = 0; featureValIndex < featureVals.Length; featureValIndex++)
                        {
                            trajectoryFeaturesList[j, featureValIndex] = featureVals[featureValIndex];
                        }
                        
                        // startIndex walks the trajectory's internal point array, so
                        // trajectory[startIndex] and the row j of the feature table stay in step.
                        startIndex++;
                    }

                    if (trajectoryStartFeature != null)
                    {
                        returnTracks.Add(trajectoryStartFeature);

                        // Set the trajectory ID to the first node.
                        trajectoryIDList[i] = DataManager.Instance.AcquireSampleID(trajectoryStartFeature);

                        // Add the time range for the object.
                        ZTRange trajTRange = DataManager.GetFrameRange(trajectory.StartFrame,
                            trajectoryFeaturesList.GetLength(0), true);
                        {
                            // Yes, there should always be something the measure names...
                            if (objMeasureKeys.Length > 0)
                            {
                                DataManager.Instance.AddSeries(objFeatureNames, trajectoryIDList[i], trajTRange,
                                    trajectoryFeaturesList, true);
                            }
                        }

                        trajectoryStartFeature.Tags["StartFrame"] = trajectory.StartFrame;
                        trajectoryStartFeature.Tags["EndFrame"] = trajectory.EndFrame;

                        // 5. Run and populate the statistics measurements.
                        double[] trajectoryStatsValues = calcTrajectoryFeatures3D(trajectory, trajMeasureKeys, 
                            tStart, tStop, tFreq, field.BaseRes, channelIndex);

                        // Add the results to color code
                        DataManager.Instance.AddStats(trajFeatureNames, trajectoryIDList[i], trajectoryStatsValues);
                    }
                    
                }
            }

            //  Set Returned Mask Object
            ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, "Trajectories", returnTracks, false);

            // Put points into Track group
            if (recipe.Detect3DSingleChannelContacts)
            {
                // Single-channel contacts need trajIDToFeatureCache, which is only complete after
                // every trajectory above has been converted.
                processTrackedContacts(field, channelIndex, maskIndex, recipe, tdw, trajIDToFeatureCache, tStart, tStop, tFreq);
            }

            // Detect contacts between channels
            if (recipe.Detect3DCrossChannelContacts)
            {
                // Cross-channel detection works on masks already tagged "MotilityTracked3D", so
                // this channel's mask must be tagged before this call.
                DetectCrossChannelContacts(field, tStart, tStop);
            }

            // Collect polar visualization measurements for just MIP
            if (recipe.RunPolorMeasOnMIP && Settings.IsSupportLicensed)
            {
                createAndMeasureMip(field, channelIndex, maskIndex, tStart, tStop, tFreq, field.BaseRes, tdw);
            }

            return true;
        }

        /// <summary>
        /// This method is called after all successful tracking on all channels, i.e after tracking, so all results are already stored in datamanager
        /// </summary>
        /// <param name="field"></param>
        /// <param name="tStart"></param>
        /// <param name="tStop"></param>
        /// <returns></returns>
        protected static bool DetectCrossChannelContacts(Field field, int tStart, int tStop)
        {
            for (int x = 0; x < field.Channels.Count; x++)
            {
                // check if channel has "TRACKED" mask
                int maskCount = ImagingUtility.GetMaskCount(field, x);

                // Channel has to have at least one mask
                if (maskCount > 0)
                {
                    // Find whether it has tracked mask and find which index it has
                    int maskIndex1 = -1;
                    for (int y = 0; y < maskCount; y++)
                    {
                        Image mask = ImagingUtility.GetMask(field, x, y);
                        // break as soon as the mask is found
                        if (mask != null && mask.Tags.Contains("MotilityTracked3D"))
                        {
                            maskIndex1 = y;
                            break;
                        }
                    }
                    // if mask was not found, no need to do anything
                    if (maskIndex1 >= 0)
                    {
                        // Starting at x + 1 compares each pair of channels once and never compares
                        // a channel with itself.
                        for (int i = x + 1; i < field.Channels.Count; i++)
                        {
                            // no point tracking without a (finished) trajectory in each channel
                            // check if channel has "TRACKED" mask
                            int maskCount2 = ImagingUtility.GetMaskCount(field, i);

                            // Channel has to have at least one mask
                            if (maskCount2 > 0)
                            {
                                // Find whether it has tracked mask and find which index it has
                                int maskIndex2 = -1;
                                for (int j = 0; j < maskCount2; j++)
                                {
                                    Image mask2 = ImagingUtility.GetMask(field, i, j) as Image;
                                    // break as soon as the mask is found
                                    if (mask2 != null && mask2.Tags.Contains("MotilityTracked3D"))
                                    {
                                        maskIndex2 = j;
                                        break;
                                    }
                                }
                                // if mask was not found, no need to do anything
                                if (maskIndex2 >= 0)
                                {
                                    List<ContactFeature> contacts = ContactUtil.createContactChannelFeatures(field, x, i,
                                        maskIndex1, maskIndex2, tStart, tStop, 0, 0);
                                    if (contacts.Count > 0)
                                    {
                                        processCrossChannelContacts(field, x, i, contacts);
                                    }
                                }
                            }
                        }

                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns one value per requested feature name, in the same order, so the row lines up
        /// with the measurement-name arrays used for AddSeries.
        /// </summary>
        public static double[] calcObjectFeatures3D(Feature obj, MotilityTrajectory traj, int index, string[] featureNames, FourRes baseRes, int channelIndex)
        {
            double[] ret = new double[featureNames.Length];
            for (int i = 0; i < featureNames.Length; i++)
            {
                // Every slot starts as NaN, so names not handled by the switch, and an index
                // outside the trajectory, leave NaN rather than 0 in the output row.
                ret[i] = Double.NaN;
            }

            // An out-of-range index returns the all-NaN row instead of throwing, so one bad point
            // does not stop the whole series from being written.
            if (traj == null || index < 0 || index >= traj.StartIndex + traj.FrameCount)
            {
                return ret;
            }

            TrajectoryPoint thisPt = traj[index];

            for (int i = 0; i < featureNames.Length; i++)
            {
                string meas = featureNames[i];
                switch (meas)
                {
                    case "Channel":
                        ret[i] = channelIndex;
                        break;
                    case "Object ID":
                        ret[i] = obj.Label;
                        break;
                    case "X":
                        ret[i] = thisPt.XLoc * baseRes.XRes;
                        break;
                    case "Y":
                        ret[i] = thisPt.YLoc * baseRes.YRes;
                        break;
                    case "Z":
                        // Position measurements are converted from pixel coordinates to physical
                        // units using the field's base resolution per axis.
                        ret[i] = thisPt.ZLoc * baseRes.ZRes;
                        break;
                    case "Volume":
                        // Volume is the voxel count multiplied by the volume of one voxel, e.g.
                        // 100 voxels at 0.5 x 0.5 x 2 gives 50.
                        ret[i] = thisPt.ObjectSize * baseRes.XRes * baseRes.YRes * baseRes.ZRes;
                        break;
                    case "Velocity":
                        ret[i] = GetVelocity(traj, index, baseRes);
                        break;
                    case "Direction Change Angle":
                        ret[i] = GetDirectionChangeAngle(traj, index, baseRes);
                        break;
                    default:
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Despite the name, this returns the Euclidean distance between two points; GetVelocity
        /// turns it into a speed by dividing by the time resolution.
        /// </summary>
        public static double Velocity3D(double prevX, double prevY, double prevZ, double currX, double currY, double currZ)
        {
            return Math.Sqrt(Math.Pow(prevX - currX, 2.0) + Math.Pow(prevY - currY, 2.0) + Math.Pow(prevZ - currZ, 2.0));
        }

        public static double VectorAngle3D(double prevX, double prevY, double prevZ, double currX, double currY, double currZ, double nextX, double nextY, double nextZ)
        {
            double xCurr = currX - prevX;
            double yCurr = currY - prevY;
            double zCurr = currZ - prevZ;
            // The turning angle at point curr is the angle between the incoming vector (prev to
            // curr) and the outgoing vector (curr to next). Example: prev (0,0,0), curr (1,0,0),
            // next (1,1,0) gives vectors (1,0,0) and (0,1,0), a dot product of 0 and an angle of
            // 90 degrees; a straight path gives 0 and a full reversal gives 180.
            double xNext = nextX - currX;
            double yNext = nextY - currY;
            double zNext = nextZ - currZ;
            //(ax*bx + ay*by + az*bz)/(sqrt(ax^2 + ay^2 + az^2) * sqrt(bx^2 + by^2 + bz^2))
            double numer = (xCurr * xNext) + (yCurr * yNext) + (zCurr * zNext);
            double denom = (Math.Sqrt(Math.Pow(xCurr, 2.0) + Math.Pow(yCurr, 2.0) + Math.Pow(zCurr, 2.0)) * Math.Sqrt(Math.Pow(xNext, 2.0) + Math.Pow(yNext, 2.0) + Math.Pow(zNext, 2.0)));
            // If either step has zero length the denominator is 0, so div is NaN and Acos returns
            // NaN; if rounding pushes div slightly outside [-1, 1], Acos also returns NaN.
            double div = numer / denom;
            // Acos gives radians in [0, pi], so the result is an unsigned angle in degrees from 0
            // to 180 with no turning direction.
            double angle = Math.Acos(div) / Math.PI * 180;
            return angle;
        }

        private static double GetVelocity(MotilityTrajectory traj, int i, FourRes baseRes)
        {
            // The first point of a trajectory has no predecessor, so its velocity is defined as 0.
            // The check on 0 also keeps traj[i - 1] from being read at index -1.
            if (i == traj.StartIndex || i == 0)
            {
                return 0;
            }
            // Coordinates are scaled to physical units before the distance is taken, so
            // anisotropic voxel sizes are honoured. Example: a 1-pixel step in X at XRes 0.5 with
            // TRes 2 gives 0.5 / 2 = 0.25 per time unit.
            return Velocity3D((traj[i - 1].XLoc * baseRes.XRes), (traj[i - 1].YLoc * baseRes.YRes), (traj[i - 1].ZLoc * baseRes.ZRes),
                                (traj[i].XLoc * baseRes.XRes), (traj[i].YLoc * baseRes.YRes), (traj[i].ZLoc * baseRes.ZRes))
                                / baseRes.TRes;
        }

        private static double GetDirectionChangeAngle(MotilityTrajectory traj, int i, FourRes baseRes)
        {
            // The end point has no successor and the start point and index 0 have no predecessor,
            // so all are given an angle of 0 to keep traj[i + 1] and traj[i - 1] inside the trajectory.
            if (i == traj.EndIndex || i == traj.StartIndex || i == 0)
            {
                return 0;
            }
            return VectorAngle3D((traj[i - 1].XLoc * baseRes.XRes), (traj[i - 1].YLoc * baseRes.YRes), (traj[i - 1].ZLoc * baseRes.ZRes),
                                    (traj[i].XLoc * baseRes.XRes), (traj[i].YLoc * baseRes.YRes), (traj[i].ZLoc * baseRes.ZRes),
                                    (traj[i + 1].XLoc * baseRes.XRes), (traj[i + 1].YLoc * baseRes.YRes), (traj[i + 1].ZLoc * baseRes.ZRes));
        }
    }
}
