/*
 * Tracks objects through a phase-contrast image sequence in two passes over the frames tStart to
 * tStop at step tFreq, then hands the accumulated tracking data to a confidence step. The first
 * pass keeps a sliding window of seed masks, seed candidate masks and confidence images for the
 * current frame and three earlier ones, and calls the native phase-contrast tracking routine once
 * per frame. Each seed mask is written back to seedMaskSequence when it leaves that window, and a
 * finally block writes back the frames still inside it. The second pass reloads image, seed mask
 * and mask for each frame, runs native post-processing and writes both masks back. One tracking
 * data wrapper carries state through tracking, post-processing and
 * processTrackedObjectsOnConfidence, so these steps run in that order, and the channel mask is
 * tagged only after all of them succeed.
 */
using System;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.JalvoNix.Recipes;
using ValbeVio.SVMetricUtility;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Modules;
using DravoNia.Utility;
using ValbeVio.JalvoNix;
using ValbeVio.JalvoNix.FPSTracking;
using FENDEVO;
using ValbeVio.MathUtility;
using ValbeVio.CyriRex;
using ValbeVio.JalvoNix.MitosisTracking;
using ValbeVio.JalvoNix.CellCycleTracking;

namespace ValbeVio.SVTracking.MotilityTracking
{
    public partial class MotilityTracking : ValbeVio.MainGUI.Modules.SVModule
    {
        /// <summary>
        /// Unified and generic motility tracking function for all phase contrast images
        /// </summary>
        public static bool TrackFramesOnPhaseContrast(
            Field field, 
            int channelIndex, 
            int maskIndex, 
            Image imageSequence,
            Image maskSequence,
            Image confidenceImageSequence,
            Image seedMaskSequence,
			Image seedCandidateMaskSequence,
            MotilityTrackingSubRecipe recipe,
            int tStart,
			int tStop,
			int tFreq,
            IJobController controller)
        {
            // Only imageSequence and recipe are tested for null here; maskSequence is read just
            // below for the image size, and the seed mask and confidence sequences are read inside
            // the frame loop.
            if (imageSequence == null)
                return false;

            if (recipe == null)
                return false;

            // Every read and write of the sequences in this method uses block index 0 of each
            // frame.
            int contour = 0;

            //	Get motility tracking parameters
            MotilityTracking_m.MotilityTrackingParamsWrapper trackingParamsW = new MotilityTracking_m.MotilityTrackingParamsWrapper();
            // The wrapper filled from the recipe here is passed to both the tracking and the
            // post-processing calls.
            SetMotilityTrackingParams(recipe, trackingParamsW);

            //	Get parameters for post-processing
            bool hasError = false;
            bool trackWithConfidenceImage = recipe.TrackWtihConfidenceImageEnabled;


            //	Perform tracking frame-by-frame
            int maskFrameCnt = 0;
            // Number of frames the loops visit, used as a progress weight. Example: tStart 0,
            // tStop 9, tFreq 2 gives ceil(10 / 2) = 5 frames, namely 0, 2, 4, 6 and 8.
            int numFrames = (int)Math.Ceiling((double)(tStop - tStart + 1) / (double)tFreq);
            //  Frame held by nextSeedMask; prevSeedMask and prevSeedMask2 hold the frames one and two steps earlier
            int tLast = tStart - tFreq;

            //  Current images and their history of up to two previous frames
            SVImage nextSeedMask = null;
            SVImage currSeedCandidateMask = null;
            SVImage nextMask = null;
            SVImage nextConfidenceImage = null;
            SVImage prevSeedMask = null;
            SVImage prevSeedCandidateMask = null;
            SVImage prevConfidenceImage = null;
            SVImage prevSeedMask2 = null;
            SVImage prevSeedCandidateMask2 = null;
            SVImage prevConfidenceImage2 = null;

			// The data wrapper outlives both frame loops and the confidence step, and is released
			// only after all three.
			using (MotilityTracking_m.MotilityTracking_DataWrapper trackingDataW = new MotilityTracking_m.MotilityTracking_DataWrapper())
			{
                // Outer progress job of weight 3, advanced once after tracking, once after
                // post-processing and once after the confidence step.
                using (IJob job = controller.StartNestedJob(3.0, "Tracking..."))
                {
                    try
                    {
                        // Blank placeholders at the mask size give the first frames history
                        // objects to pass and dispose. They leave the window during the first
                        // three iterations without being written to any sequence, since the
                        // write-back tests require a frame at or after tStart.
                        nextSeedMask = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                        currSeedCandidateMask = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                        nextMask = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                        nextConfidenceImage = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                        prevSeedMask = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                        prevSeedCandidateMask = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                        prevConfidenceImage = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                        prevSeedMask2 = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                        prevSeedCandidateMask2 = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
                        prevConfidenceImage2 = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);

                        //	Start tracking
                        using (IJob trackKernelJob = controller.StartNestedJob((double)numFrames, "Tracking frames..."))
                        {
                            for (int tF = tStart; tF <= tStop; tF += tFreq)
                            {
                                // Returning here still runs the finally block, which writes back
                                // the seed masks of the frames already loaded; the window has not
                                // been shifted yet, so tLast and the history still match.
                                if (maskSequence.IsEmptyBlock(contour, tF) || imageSequence.IsEmptyBlock(contour, tF))
                                {
                                    MainForm.Error("The image or mask is empty at frame {0}/{1}.", tF, contour);

                                    return false;
                                }

                                //  Shift the history by one frame; the oldest images are released after this frame
                                using (SVImage prevSeedMask3 = prevSeedMask2)
                                using (SVImage prevSeedCandidateMask3 = prevSeedCandidateMask2)
                                using (SVImage prevConfidenceImage3 = prevConfidenceImage2)
                                using (SVImage prevMask = nextMask)
                                {
                                    // The oldest images and the previous full mask, captured by
                                    // the using statements above, are disposed when this block
                                    // ends; every other history image moves back one slot here.
                                    prevSeedMask2 = prevSeedMask;
                                    prevSeedCandidateMask2 = prevSeedCandidateMask;
                                    prevConfidenceImage2 = prevConfidenceImage;
                                    prevSeedMask = nextSeedMask;
                                    prevSeedCandidateMask = currSeedCandidateMask;
                                    prevConfidenceImage = nextConfidenceImage;

                                    MainForm.Debug("Processing frame {0} (t = {1})", maskFrameCnt, tF);

                                    bool isFirstFrame = (tF == tStart);
                                    // isLastFrame holds when the next step would pass tStop. With
                                    // tStop 9 and tFreq 2 it is true at tF 8 (9 - 8 = 1 < 2) but
                                    // false at tF 6 (3 < 2 fails).
                                    bool isLastFrame = (tStop - tF < tFreq);


                                    //	Set corrected mask tile and its corresponding image tile
                                    nextSeedMask = new SVImage(seedMaskSequence.GetPixels(contour, tF, true), seedMaskSequence.Width, seedMaskSequence.Height);
                                    // tLast is set right after nextSeedMask is loaded, so the
                                    // finally block writes that mask to the frame it came from.
                                    tLast = tF;
                                    nextConfidenceImage = new SVImage(confidenceImageSequence.GetPixels(contour, tF, true), confidenceImageSequence.Width, confidenceImageSequence.Height);
                                    nextMask = new SVImage(maskSequence.GetPixels(contour, tF, true), seedMaskSequence.Width, seedMaskSequence.Height);

                                    //	Prepare current mask
                                    currSeedCandidateMask = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);    // Current seed candidate mask


                                    // The native call gets the current frame's images plus three
                                    // history frames and the previous full mask; on the first
                                    // iterations those history slots are still the blank
                                    // placeholders.
                                    if (!AlgInterface_m.ValbeVioAlgInterfaceWrapper.Mt2d_MotilityTrackApplyOnPhaseContrast(
                                        tF,
                                        prevConfidenceImage3, prevSeedMask3, prevSeedCandidateMask3,
                                        prevConfidenceImage2, prevSeedMask2, prevSeedCandidateMask2,
                                        prevConfidenceImage, prevSeedMask, prevSeedCandidateMask,
                                        prevMask,
                                        nextConfidenceImage,
                                        nextSeedMask,
                                        currSeedCandidateMask,
                                        nextMask,
                                        trackingParamsW, trackingDataW,
                                        isFirstFrame, isLastFrame))
                                    {
                                        // break leaves the frame loop, but the finally block still
                                        // writes back the window and the post-processing pass
                                        // below still runs; hasError is only checked after that
                                        // pass.
                                        hasError = true;
                                        MainForm.Error("Error encountered on frame {0}.", tF);
                                        break;
                                    }

                                    //
                                    //      Update seed candidate mask
                                    //
                                    if (seedCandidateMaskSequence != null)
                                        FENDEVOManagedInterface.ConvertFromSVImage(currSeedCandidateMask, seedCandidateMaskSequence, contour, tF);


                                    //      Put finished seed mask back into the sequence
                                    if (tF >= tStart + 3 * tFreq)
                                    {
                                        // The seed mask three steps back leaves the window when
                                        // this block ends, so it is written back now, keeping
                                        // whatever the tracking calls did to it while it was in
                                        // the window. With tStart 0 and tFreq 2 the first
                                        // write-back happens at tF 6, for frame 0.
                                        int prevPrevPrevTF = tF - 3 * tFreq;

                                        FENDEVOManagedInterface.ConvertFromSVImage(prevSeedMask3, seedMaskSequence, contour, prevPrevPrevTF);
                                    }
                                }

                                maskFrameCnt++;

                                trackKernelJob.Advance();
                            }
                        }
                        job.Advance();
                    }
                    catch (Exception e)
                    {
                        // The finally block runs before this false result reaches the caller.
                        MainForm.Error("Exception encountered during tracking: {0}", e.Message);

                        return false;
                    }
                    finally
                    {
                        //
                        //  Put final seed mask back into the sequence
                        //
                        if (tLast - 2 * tFreq >= tStart)
                        {
                            // Frames still in the window were never written by the loop: first the
                            // frame two steps before tLast, then one step before, then tLast
                            // itself. Each is written only if it lies at or after tStart, so runs
                            // of fewer than three frames skip the placeholder slots.
                            int prevPrevTF = tLast - 2 * tFreq;

                            FENDEVOManagedInterface.ConvertFromSVImage(prevSeedMask2, seedMaskSequence, contour, prevPrevTF);
                        }
                        // Each history slot is disposed right after its seed mask has been written
                        // back.
                        if (prevSeedMask2 != null)
                            prevSeedMask2.Dispose();
                        if (prevSeedCandidateMask2 != null)
                            prevSeedCandidateMask2.Dispose();
                        if (prevConfidenceImage2 != null)
                            prevConfidenceImage2.Dispose();


                        if (tLast - tFreq >= tStart)
                        {
                            int prevTF = tLast - tFreq;

                            FENDEVOManagedInterface.ConvertFromSVImage(prevSeedMask, seedMaskSequence, contour, prevTF);
                        }
                        if (prevSeedMask != null)
                            prevSeedMask.Dispose();
                        if (prevSeedCandidateMask != null)
                            prevSeedCandidateMask.Dispose();
                        if (prevConfidenceImage != null)
                            prevConfidenceImage.Dispose();

                        //  Put last seed mask into the sequence
                        if (tLast >= tStart)
                            FENDEVOManagedInterface.ConvertFromSVImage(nextSeedMask, seedMaskSequence, contour, tLast);
                        // The current-frame images are released last, after nextSeedMask has been
                        // written to frame tLast.
                        if (nextSeedMask != null)
                            nextSeedMask.Dispose();
                        if (currSeedCandidateMask != null)
                            currSeedCandidateMask.Dispose();
                        if (nextConfidenceImage != null)
                            nextConfidenceImage.Dispose();
                        if (nextMask != null)
                            nextMask.Dispose();
                    }



                    //  Start post-processing
                    SVImage nextImage = null;
                    try
                    {
                        // Both flags start false and are passed unchanged to every post-processing
                        // call.
                        bool useA0insteadOfB0 = false, darkBackground = false;
                        SetMotilityPolarState(recipe, ref useA0insteadOfB0, ref darkBackground);

                        using (IJob kernelJob = controller.StartNestedJob((double)numFrames, "Post-processing frames..."))
                        {
                            // The second pass reads each frame back from the sequences, which now
                            // hold the seed masks written by the tracking pass.
                            for (int tF = tStart; tF <= tStop; tF += tFreq)
                            {
                                //	Set corrected mask tile and its corresponding image tile
                                using (nextImage = new SVImage(imageSequence.GetPixels(contour, tF, true), imageSequence.Width, imageSequence.Height))
                                using (nextSeedMask = new SVImage(seedMaskSequence.GetPixels(contour, tF, true), seedMaskSequence.Width, seedMaskSequence.Height))
                                using (nextMask = new SVImage(maskSequence.GetPixels(contour, tF, true), seedMaskSequence.Width, seedMaskSequence.Height))
                                {
                                    // The minimum trajectory length is read from the parent recipe
                                    // after a cast to TrackingChannelSubRecipe; if the parent is
                                    // some other type the cast throws, and the catch below turns
                                    // that into a false result.
                                    if (!AlgInterface_m.ValbeVioAlgInterfaceWrapper.Mt2d_MotilityTrackingPostProcessing(
                                        tF,
                                        nextImage,
                                        nextSeedMask,
                                        nextMask,
                                        trackingParamsW, trackingDataW,
                                        ((ValbeVio.SVTracking.Recipes.TrackingChannelSubRecipe)recipe.ParentRecipe).MinimumTrajLength,
                                        tStop,
                                        useA0insteadOfB0,
                                        darkBackground))
                                    {
                                        hasError = true;
                                        MainForm.Error("Error encountered on frame {0}.", tF);
                                        break;
                                    }

                                    //	Put seed mask and mask back into the sequence
                                    FENDEVOManagedInterface.ConvertFromSVImage(nextSeedMask, seedMaskSequence, contour, tF);
                                    // Both the seed mask and the mask of each frame are replaced
                                    // by the post-processed results.
                                    FENDEVOManagedInterface.ConvertFromSVImage(nextMask, maskSequence, contour, tF);
                                }

                                // maskFrameCnt keeps counting across both passes and only feeds
                                // the debug message in the tracking loop.
                                maskFrameCnt++;

                                kernelJob.Advance();
                            }
                        }
                        job.Advance();
                    }
                    catch (Exception e)
                    {
                        MainForm.Error("Exception encountered during tracking: {0}", e.Message);

                        return false;
                    }
                    // hasError covers failures from either pass, so the confidence step runs only
                    // when both passes finished every frame.
                    if (hasError)
                        return false;

                    //	Process tracked objects with confidence measurement
                    using (IJob confJob = controller.StartNestedJob(1.0, "Processing data..."))
                    {
                        try
                        {
                            // The confidence step receives the tracking data accumulated by both
                            // passes, together with the field, channel and mask the results belong
                            // to.
                            if (!processTrackedObjectsOnConfidence(field, 
                                channelIndex,
                                maskIndex,
                                trackingDataW,
                                recipe,
                                tStart, tStop, tFreq, controller))
                            {
                                return false;
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception here fails the run like a false result.
                            Msg.Debug(e);

                            return false;
                        }
                    }
                    // Third and last advance of the outer job.
                    job.Advance();
                }
            }


            // Reached only when tracking, post-processing and the confidence step all succeeded;
            // the mask's ColorByLUT tag is then set to the true string.
            ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, 
                "ColorByLUT", Boolean.TrueString, false);

            return true;
        }
    }
}
