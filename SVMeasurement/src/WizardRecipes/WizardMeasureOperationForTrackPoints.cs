/*
 * Computes per-object measurements for a field's trajectory points over a Z/T window and stores
 * them as time series under each trajectory's sample ID. Invoke walks every z,t block twice. The
 * first pass labels the primary mask, turns the labels into object features and matches each
 * trajectory point at that time to a label. It then runs morphology, intensity and confocal
 * measurements and caches per-block inputs for derived measurements. The second pass feeds those
 * caches to the derived calculations. Results travel by label: label L uses trackPts[L-1] and row
 * L of each finalData array, and SaveData writes row L to the trajectory owning trackPts[L-1].
 */
using System;
using System.Collections.Generic;
using System.Collections;

using SVDomain = DravoNia.Modeling;
using Tag = DravoNia.Utility.LogMessenger;
using AlgWrapper = AlgInterface_m;
using System.Drawing.Imaging;
using DravoNia.Imaging;
using System.Linq;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.WizarRecipes;
using ValbeVio.MainGUI;
using SVCell.Utility;
using ValbeVio.MainGUI.Commands;
using ValbeVio.MainGUI.Services;
using ValbeVio.MainGUI.Converters;


namespace ValbeVio.SVMeasurement.WizardRecipes
{
    /// <summary>
    /// Measurement operation bound to one recipe, one field and one Z/T range, all given at
    /// construction. The work runs in Invoke. The static helpers get everything through parameters,
    /// so the only state they share is the DataManager instance and the hashtables passed to them.
    /// </summary>
    public class WizardMeasureOperationForTrackPoints : WizardMeasureOperation
    {
        private WizardMeasurementRecipe measureRecipe;
        private Field fov;
        /// <summary>
        /// Bounds both Invoke loops, which step from Min to Max by Interval; Extent sizes and
        /// indexes the per-block arrays.
        /// </summary>
        private ZTRange range;

        /// <summary>
        /// Stores the arguments as given. A null recipe or field is only reported when Invoke runs,
        /// and the range is used without any check.
        /// </summary>
        public WizardMeasureOperationForTrackPoints(WizardMeasurementRecipe inputMeasureRecipe, Field inputFov, ZTRange inputRange)
        {
            measureRecipe = inputMeasureRecipe;
            fov = inputFov;
            range = inputRange;
        }

        /// <summary>
        /// Only processes fields with trajectory points.
        /// </summary>
        /// <param name="operands"></param>
        /// <param name="manager"></param>
        [Spec(SpecCode.S_2587)]
        public override void Invoke(System.Collections.IDictionary operands, DravoNia.Modeling.IModelManager manager)
        {
            // The checks run in this order. A field with no trajectories still fails on a missing
            // recipe, but it returns quietly before the selected feature count is examined.
            if (measureRecipe == null)
            {
                throw new Exception("No valid measurement recipe is provided.");
            }

            if (fov == null)
            {
                throw new Exception("No valid FOV is provided.");
            }

            // A field without trajectories has no points to store results against, so Invoke
            // returns with nothing written and operands left untouched.
            if (!fov.HasTrajectories)
                return;

            if (measureRecipe.Config.SelectedSupportedFeatureCount <= 0)
            {
                throw new Exception("No measurement to calculate.");
            }

            // --- Primary Mask related stuff ---
            // Primary Mask should not be null, as it has already been validated
            // in the measurement wizard recipe pane.
            Image primaryMaskImg = null;
            string primaryMaskChannelName = null;
            // Fills primaryMaskChannelName through the ref argument; GetPrimaryObjects1 later uses
            // that name to pick the ROI overlay settings.
            primaryMaskImg = GetPrimarMask(measureRecipe, fov, ref primaryMaskChannelName);
            if (primaryMaskImg == null)
            {
                throw new Exception("No primary mask available for measurement calculation.");
            }

            // One slot per z,t block. For example, T from 0 to 4 (Extent 5) and Z from 0 to 2
            // (Extent 3) give 15 slots.
            int totalBlockNum = range.T.Extent * range.Z.Extent;

            // Per-block stores that the first pass fills and the second pass reads, all indexed by
            // the same blockIndex. A skipped block keeps a zero count and null entries, and the
            // second pass uses the zero count to skip it.
            Feature[][] tempPrimObjSets = new Feature[totalBlockNum][];
            Feature[][] tempTrackPtsSets = new Feature[totalBlockNum][];
            int[] objcetCounts = new int[totalBlockNum];
            Hashtable[] forDerivedMeasurements = new Hashtable[totalBlockNum];
            for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
            {
                for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                {
                    int objectCount = 0;
                    // objectCount comes back through ref as the connected component count. An
                    // empty block also yields null, so an empty slice throws here instead of being
                    // skipped.
                    FENDEVO.SVRowWiseImage labeledPrimaryMask = CreateLabeledPrimaryMask(primaryMaskImg, z, t, ref objectCount, measureRecipe.Config.DoNotPartitionedSeg);
                    if (labeledPrimaryMask == null)
                    {
                        throw new Exception("Unable to create labeled primary mask.");
                    }

                    if (objectCount == 0) continue;

                    // The true argument asks for ROI outlines. The returned features get overlay
                    // settings only when the recipe holds settings for this channel name.
                    Feature[] primaryObjSet = GetPrimaryObjects1(fov, primaryMaskChannelName, primaryMaskImg, labeledPrimaryMask, objectCount, measureRecipe.RoiSettings, true, z, t);

                    if (primaryObjSet == null)
                    {
                        throw new Exception("Unable to obtain the primary object set.");
                    }

                    foreach (Feature feat in primaryObjSet)
                    {
                        // An object smaller than MinObjDimension in either direction only misses
                        // the PrimaryObject tag; it stays in primaryObjSet and is still measured.
                        // With MinObjDimension 5, a 6x4 object is left untagged and a 5x5 one is
                        // tagged.
                        if (feat.Width >= measureRecipe.Config.MinObjDimension && feat.Height >= measureRecipe.Config.MinObjDimension)
                        {
                            feat.Tags["PrimaryObject"] = true;
                        }
                    }

                    //Look for a trajectory only at this frame. Otherwise you can have "Loss of track"
                    Feature[] trackPts = associatePrimaryObjectsWithTrackPoints(fov, t, primaryObjSet, labeledPrimaryMask);
                    // Overwritten on every block that has objects, so after the loops operands
                    // holds the set from the last such block.
                    operands["Objects"] = primaryObjSet;
                    // Disposes the labeled mask whether the basic measurements finish or fail. The
                    // second pass works only from the cached arrays, so it never needs this mask.
                    using (labeledPrimaryMask)
                    {
                        try
                        {
                            // Collects, for each derived measurement, the per-label input arrays
                            // that the morphology and intensity helpers produce for this block;
                            // CalculateDerivedMeasurements reads it back in the second pass.
                            Hashtable intensityImageForDerivedCalculations = new Hashtable();
                            CalculateBasicMeasurements(measureRecipe, fov, objectCount, labeledPrimaryMask, primaryMaskImg, primaryObjSet, trackPts, z, t, intensityImageForDerivedCalculations);
                            // Block index puts time fastest and slice slowest, e.g. T.Min=0,
                            // T.Extent=5, z-Z.Min=2, t=3 gives 3+5*2=13. It subtracts the minimum
                            // but does not divide by the interval; Extent spans Min to Max whatever
                            // the interval, so it stays inside totalBlockNum.
                            int blockIndex = t - range.T.Min + range.T.Extent * (z - range.Z.Min);
                            objcetCounts[blockIndex] = objectCount;
                            tempPrimObjSets[blockIndex] = primaryObjSet;
                            forDerivedMeasurements[blockIndex] = intensityImageForDerivedCalculations;
                            tempTrackPtsSets[blockIndex] = trackPts;
                        }
                        catch (ApplicationException)
                        {
                            // Helpers report expected failures as ApplicationException, and those
                            // become one generic message here. Any other exception propagates.
                            throw new Exception("Failed to calculate measurements.");
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }

                }
            }
            // The derived pass starts only after the first loop has saved the basic results of
            // every block through SaveData.
            for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
            {
                for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                {
                    try
                    {
                        // Uses the same index formula as the first pass, so each block reads back
                        // exactly what it stored.
                        int blockIndex = t - range.T.Min + range.T.Extent * (z - range.Z.Min);
                        if (objcetCounts[blockIndex] == 0)
                        {
                            continue;
                        }
                        // The field's base span, depth and resolution are handed on for the
                        // two-input derived calculations.
                        CalculateDerivedMeasurements(objcetCounts[blockIndex], tempPrimObjSets[blockIndex], tempTrackPtsSets[blockIndex], z, t, measureRecipe.Config.DerivedMeasurements, forDerivedMeasurements[blockIndex], fov.BaseSpan, fov.BaseDepth, fov.BaseRes);

                    }
                    catch (ApplicationException)
                    {
                        throw new Exception("Failed to calculate measurements.");
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

        }



        /// <summary>
        /// To associate the input primary objects with the given Track Points.
        /// </summary>
        protected static Feature[] associatePrimaryObjectsWithTrackPoints(Field fov, int t, Feature[] primaryObjSet, FENDEVO.SVRowWiseImage labledPrimaryMask)
        {
            // Gathers the point each trajectory has at time t; a trajectory with no point at t
            // adds nothing.
            ISet<Feature> trajList = fov.GetTrajectories();
            Feature track = null;
            List<Feature> trackPtsList = new List<Feature>();
            foreach (Feature tr in trajList)
            {
                track = tr.GetTrajectoryPointAt(t);
                if (track != null)
                {
                    trackPtsList.Add(track);
                }
            }

            int i = 0;
            int trackPtX;
            int trackPtY;

            // Default intialized to null
            Feature[] assocTrackPtsSet = new Feature[primaryObjSet.Length];
            // Slot L-1 belongs to label L, giving one entry per primary object. A label that gets
            // no track point stays null, and SaveData skips it.
            for (int j = 0; j < assocTrackPtsSet.Length; j++) { assocTrackPtsSet[j] = null; }

            foreach (Feature trackPt in trackPtsList)
            {
                // Rounds half up for non-negative coordinates: 10.6 becomes 11 and 4.2 becomes 4.
                trackPtX = (int)(trackPt.Location.X + 0.5);
                trackPtY = (int)(trackPt.Location.Y + 0.5);
                // Reads the label under the rounded point: 0 is background and a positive value is
                // an object label.
                i = labledPrimaryMask.GetPixel(trackPtX, trackPtY);
                // If two track points land on the same label, the one processed later overwrites
                // the earlier.
                if (i > 0)
                {
                    // Map to previous index
                    assocTrackPtsSet[i - 1] = trackPt;
                }
                else
                {
                    // The point lies on background. The search looks at square windows centred on
                    // it, each one pixel wider per side, until a window holds labeled pixels or k
                    // reaches the larger of the point's width and height.
                    int bitMapWidth = labledPrimaryMask.Width;
                    int bitMapHeight = labledPrimaryMask.Height;
                    int maxOfWidthAndHeight = Math.Max(trackPt.Width, trackPt.Height);
                    int k = 1;
                    int current = 0;
                    // Loop flag that stays true while searching and is cleared once a label is
                    // chosen or the size limit is reached.
                    bool searchComplete = true;

                    while (searchComplete)
                    {
                        // Counts pixels per label inside the (2k+1)x(2k+1) window, clipped to the
                        // image. Each round rescans the whole window, but the inner pixels were
                        // all background in the earlier rounds, so only the new ring adds counts.
                        Dictionary<int, int> currentSearch = new Dictionary<int, int>();

                        for (int yIndex = trackPtY - k; yIndex <= trackPtY + k; yIndex++)
                        {
                            if (yIndex >= 0 && yIndex < bitMapHeight)
                            {
                                for (int xIndex = trackPtX - k; xIndex <= trackPtX + k; xIndex++)
                                {
                                    if (xIndex >= 0 && xIndex < bitMapWidth)
                                    {
                                        current = labledPrimaryMask.GetPixel(xIndex, yIndex);

                                        if (current > 0)
                                        {
                                            if (currentSearch.ContainsKey(current))
                                            {
                                                currentSearch[current] = currentSearch[current] + 1;
                                            }
                                            else
                                            {
                                                currentSearch[current] = 1;
                                            }
                                        }

                                    }
                                }
                            }
                        }

                        if (currentSearch.Count > 0)
                        {
                            // Determine the maximum being pointed in centre positions of mask. Centre positions being those pixels better in the border of the two given masks. Imagine a diagram like:
                            // CCCCCCC
                            // CCBBBCC
                            // CCBAACC
                            // CCBAACC
                            // CCBBBCC
                            // CCCCCCC
                            // The X, Y are the center of the marked mask. The A pattern displays the area to search for the center position of 
                            // the pattern. So conceptually what you have is a bunch of pixels from the marked mask and the objective is to find the 
                            // pixel that has the majority value of pixels. So if pixels where found in the B area, first we should search in the 
                            // whole B area before moving to the C area. If instead the value is not fount then we would like to search the whole area
                            // of the X mask plus one pixel (not forgetting the conditions of not stepping out of the labeled mask limits). If before
                            // this happens a value is found in the B area then immediately return this value as the winner and do not search into the C area
                            // this to comply with a search that most of them whould be close to the border pixels.
                            int maxValue = -1;
                            // Majority vote over the current window: the label with the most
                            // pixels wins, and because the comparison is strict a tie keeps the
                            // label enumerated first. For example, with k=1 around (11,4), label 3
                            // on four pixels and label 5 on two give i=3.
                            int maxKey = -1;
                            foreach (KeyValuePair<int, int> searchItems in currentSearch)
                            {
                                if (searchItems.Value > maxValue)
                                {
                                    maxValue = searchItems.Value;
                                    maxKey = searchItems.Key;
                                }
                            }

                            i = maxKey;
                            searchComplete = false;
                        }
                        else if (k == maxOfWidthAndHeight)
                        {
                            // I have already validated the whole track range, so this is useless and therefore break.
                            searchComplete = false;
                        }
                        else
                        {
                            // Keep searching while zoom in i.e., smaller objects require a higher number of k to
                            // be reached. On the contrary "big" objects would require a lower number of k to be reached
                            k++;
                        }
                    }
                    // Since label is incremented by 1
                    if (k < maxOfWidthAndHeight)
                    {
                        // A label is stored only if it was found while k was still below the
                        // limit. If the loop stopped at the limit, with no label or with one found
                        // in that last window, the point stays unassigned. A 3x3 point can
                        // therefore store matches found at k=1 or k=2.
                        assocTrackPtsSet[i - 1] = trackPt;
                    }
                }
            }

            return assocTrackPtsSet;
        }


        /// <summary>
        /// Runs the morphology, intensity and confocal measurements of every selected category for
        /// one z,t block, each against the labeled mask the category needs. Results are saved per
        /// track point, and derived-measurement inputs are added to forDerivedMeas. Converted
        /// intensity channels are cached in the tables below for all categories in this call, so a
        /// channel is converted at most once per block and disposed in the finally block.
        /// </summary>
        protected static void CalculateBasicMeasurements(WizardMeasurementRecipe measureRecipe, Field fov, int objectCount, FENDEVO.SVRowWiseImage labledPrimaryMask, Image primaryMask,
                                                Feature[] primaryObjSet, Feature[] trackPts, int z, int t, Hashtable forDerivedMeas)
        {
            WizardMeasurementConfig configuration = measureRecipe.Config;

            // The three tables share ChannelIndex keys. CalculateBasicIntensityMeasurements fills
            // them together, and only when a conversion succeeds.
            Hashtable intensityImageNames = new Hashtable(); /* -> String*/

            Hashtable intensityImages = new Hashtable(); /* -> Image*/
            Hashtable rowWiseIntensityImages = new Hashtable(); /* -> FENDEVO.SVRowWiseImage*/

            try
            {
                // Categories are processed in config order, and a null category is skipped.
                for (int i = 0; i < configuration.Categories.Count; i++)
                {
                    WizardMeasurementCategory category = measureRecipe.Config.Categories[i];
                    if (category != null)
                    {
                        ArrayList tmpSelectdFeatures = new ArrayList();
                        WizardMeasureOperation.GetAllSelectedFeaturesOfACategory(configuration.Categories[i], ref tmpSelectdFeatures);
                        // A category with no selected features is skipped entirely, so no mask is
                        // loaded for it.
                        if (configuration.Categories[i].SelectedFeatureCount != 0)
                        {
                            // If the measurement channel is that of the primary mask
                            // we can spare the whole mask and its channel conversion
                            bool primMaskMeasChnl = false;

                            // When the category measures on the primary mask and its channel, the
                            // caller's labeled primary mask is reused and no second conversion or
                            // partition is done. Invoke owns that mask, so it is not disposed
                            // here.
                            if (category.MaskIndex == configuration.PrimaryMaskIndex
                                && category.MaskChannelIndex == configuration.PrimaryMaskChannelIndex)
                            {
                                primMaskMeasChnl = true;
                            }

                            FENDEVO.SVRowWiseImage labeledMask = null;
                            Image mask = null;
                            string maskName = string.Empty;

                            if (primMaskMeasChnl) //same as primMaskMeasChnl == true
                            {
                                labeledMask = labledPrimaryMask;
                                maskName = primaryMask.Name;
                                //using primary mask to replace maskcahnnel
                                mask = primaryMask;                                
                            }
                            else
                            {
                                // Otherwise apply mask to other channels
                                Image theMask = ImagingUtility.GetMask(fov, category.MaskChannelIndex, category.MaskIndex);
                                if (theMask == null)
                                {
                                    // Although mask was not found for the selected slice, no error because it is possible to calculate derived measurement for the time point.
                                    continue;
                                }
                                maskName = theMask.Name;
                                mask = theMask;
                                // Builds a labeled version of the category mask for this z,t,
                                // partitioned by the labeled primary mask; it is disposed after
                                // the category's measurements.
                                labeledMask = CreateLabeledMask(labledPrimaryMask, theMask, z, t, measureRecipe.Config.DoNotPartitionedSeg);
                            }

                            if (labeledMask == null)
                            {
                                // A null here means an empty block, a failed conversion or a
                                // failed partition; Invoke turns it into its generic failure
                                // message.
                                throw new ApplicationException("Failed to get labeled mask.");
                            }


                            // get the mask channel for the morpholgy operation
                            Image maskChannel = ImagingUtility.GetMaskChannel(fov, mask);
                            if (maskChannel == null)
                            {
                                throw new ApplicationException("Failed to get mask channel.");
                            }
                            string maskChannelName = string.Empty;
                            maskChannelName = maskChannel.Name;
                            // The morphology, intensity and confocal steps share this labeled mask
                            // and object count, so label L indexes the same row in each result
                            // table.
                            CalculateBasicMorphologyMeasurements(category.MorphologyGroup, fov, labeledMask,
                                                maskName, maskChannelName,
                                                objectCount, primaryObjSet, trackPts, z, t, measureRecipe.Config.DerivedMeasurements, forDerivedMeas);

                            // Each intensity group may name a different channel; a channel already
                            // converted for this block comes from the cache.
                            for (int j = 0; j < category.IntensityGroups.Count; j++)
                            {
                                CalculateBasicIntensityMeasurements(fov, category.IntensityGroups[j], labeledMask,
                                                    maskName, intensityImages, rowWiseIntensityImages, intensityImageNames,
                                                    objectCount, primaryObjSet, trackPts, z, t, measureRecipe.Config.DerivedMeasurements, forDerivedMeas);
                            }

                            CalculateBasicConfocalMeasurements(category.MeasurementOpGroup, labeledMask, maskChannel,
                                                maskName, maskChannelName,
                                                objectCount, primaryObjSet, trackPts, z, t, measureRecipe.Config.DerivedMeasurements, forDerivedMeas);
                            // Only masks built in this method are disposed; the primary labeled
                            // mask stays alive for the remaining categories and for Invoke.
                            if (!primMaskMeasChnl)
                            {
                                labeledMask.Dispose();
                            }

                        }
                    }
                }
            }
            catch (ApplicationException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Releases every cached row-wise channel image on success or failure. The Image
                // objects in intensityImages are only referenced, not disposed.
                foreach (FENDEVO.SVRowWiseImage rowWiseIntensityImage in rowWiseIntensityImages.Values)
                {
                    if (rowWiseIntensityImage != null)
                    {
                        rowWiseIntensityImage.Dispose();
                    }
                }
            }
        }



        /// <summary>
        /// Computes the selected morphology features of one group per label and saves them for each
        /// labeled object that has a track point. Some derived measurements take a morphology input
        /// (ChannelIndex -1) on this category's mask and mask channel; for those, the per-label
        /// column is also stored in forDerivedMeas as input slot 0 or 1.
        /// </summary>
        protected static void CalculateBasicMorphologyMeasurements(WizardMeasurementGroup morphologyGroup, Field fov, FENDEVO.SVRowWiseImage labeledMask,
                        string maskName, string maskChannelName,
                    int objectCount, Feature[] primaryObjSet, Feature[] trackPts, int z, int t, List<WizardDerivedMeasurement> derivedMeas, Hashtable forDerivedMeas)
        {

            ArrayList allinfos = new ArrayList();
            WizardMeasureOperation.GetAllSelectedFeaturesOfAGroup(morphologyGroup, ref allinfos);
            // A group with nothing selected returns before any feature manager or image is
            // created.
            if (allinfos.Count <= 0)
            {
                return;
            }

            SVMeasurement.UpdateMeasurementNameMapping(fov, allinfos);

            // Builds the result ID prefix. A channel named "Ch1" with mask "MaskA" gives
            // "Ch1-MaskA"; an empty channel name leaves just the mask name.
            string fileIDPre = string.Empty;
            if (maskChannelName.Equals(string.Empty))
            {
                fileIDPre = maskName;
            }
            else
            {
                fileIDPre = maskChannelName + "-" + maskName;
            }
            DravoNia.Measurement.FeatureCalculation.SVCellFeatureMgr ftrMgr = new DravoNia.Measurement.FeatureCalculation.SVCellFeatureMgr(fileIDPre.Trim(), objectCount);
            DravoNia.Measurement.FeatureCalculation.OfcMeasure[] selected = new DravoNia.Measurement.FeatureCalculation.OfcMeasure[allinfos.Count];
            string[] givenNames = new string[allinfos.Count];
            // selected and givenNames stay aligned with allinfos, so index i refers to the same
            // feature in every array.
            for (int i = 0; i < allinfos.Count; i++)
            {
                WizardMeasureInfo info = (WizardMeasureInfo)allinfos[i];
                selected[i] = info.OfcMeasure;
                givenNames[i] = info.GivenName;
            }
            ftrMgr.SelectBasicFeatures(selected);
            string[] names = ftrMgr.GetSelectedFeatureNames();
            if (names == null)
            {
                return;
            }
            //GivenName is not "Name" any more. Here replace the "Name" used by SVCell for the calculated measurements with "GivenName" will it in the real results shown on the exported panes or the not exported panes, etc.
            for (int j = 0; j < names.Length; j++)
            {
                // Any given name other than the literal "None" replaces the feature manager's
                // name, and the renamed list becomes the series names in SaveData.
                if (!givenNames[j].Equals("None"))
                {
                    names[j] = givenNames[j];
                }
            }
            // A blank 8-bit image the size of the labeled mask is passed as the image set; it is
            // disposed once the results are copied.
            FENDEVO.SVRowWiseImage[] allWholeMask = { new FENDEVO.SVRowWiseImage(labeledMask.Width, labeledMask.Height, 8) };
               double[, ,] results =  ftrMgr.CalculateFeaturesForAllObjectsForTimeLapse(objectCount, labeledMask, allWholeMask,false);
               // The row index is the label, so there are objectCount+1 rows and row 0 is not
               // filled from results. Only rows for labels carried by primaryObjSet are copied,
               // and the rest stay 0. For example, objectCount 3 gives rows 0 to 3.
               double[, ,] finalData = new double[objectCount + 1, 1, names.Length];

               for (int j = 0; j < primaryObjSet.Length; j++)
               {
                   int label1 = primaryObjSet[j].Label;
                   for (int k = 0; k < allinfos.Count; k++)
                   {
                       finalData[label1, 0, k] = results[label1, 0, k];                
                   }            
               }
            allWholeMask[0].Dispose();
            // Writes row L for the track point in trackPts[L-1]; SaveData skips labels that have
            // no track point.
            SaveData(objectCount, trackPts, names, finalData, t);

            //if derived measurements are required, also save data for later use
            if (derivedMeas.Count > 0)
            {

                WizardMeasurementCategory category = morphologyGroup.Parent;
                foreach (WizardDerivedMeasurement dm in derivedMeas)
                {
                    if (dm.Measurement1 != null)
                    {
                        // ChannelIndex -1 marks a morphology input. The input is filled from these
                        // results only if it also uses this category's mask and mask channel.
                        if (dm.Measurement1.ChannelIndex == -1 && dm.Measurement1.MaskIndex == category.MaskIndex && dm.Measurement1.MaskChannelIndex == category.MaskChannelIndex)
                        {
                            bool notFound = true;
                            // Stops at the first info whose Name equals the input's
                            // MeasurementName; GivenName plays no part in this match.
                            for (int i = 0; i < allinfos.Count && notFound != false; i++)
                            {
                                WizardMeasureInfo info = (WizardMeasureInfo)allinfos[i];
                                if (dm.Measurement1.MeasurementName.Equals(info.Name))
                                {
                                    notFound = false;
                                    double[][] allValues = null;
                                    // Both inputs of a derived measurement share one two-element
                                    // array, created by whichever input is seen first. Slot 0
                                    // holds Measurement1 and slot 1 holds Measurement2.
                                    if (forDerivedMeas.Contains(dm))
                                    {
                                        allValues = forDerivedMeas[dm] as double[][];
                                    }
                                    else
                                    {
                                        allValues = new double[2][];
                                        forDerivedMeas[dm] = allValues;
                                    }
                                    if (allValues != null)
                                    {
                                        // Copies column i for every label, row 0 included, giving
                                        // objectCount+1 values. CalculateDerivedMeasurements needs
                                        // both slots to have equal, non-zero lengths.
                                        double[] cellWiseValue = new double[objectCount + 1];
                                        for (int k = 0; k < cellWiseValue.Length; k++)
                                        {
                                            cellWiseValue[k] = finalData[k, 0, i];
                                        }
                                        allValues[0] = cellWiseValue;
                                    }
                                }
                            }
                        }
                    }
                    if (dm.Measurement2 != null)
                    {
                        // Same lookup for the second input, writing slot 1. If one morphology
                        // result matches both inputs, both slots receive the same column.
                        if (dm.Measurement2.ChannelIndex == -1 && dm.Measurement2.MaskIndex == category.MaskIndex && dm.Measurement2.MaskChannelIndex == category.MaskChannelIndex)
                        {
                            bool notFound = true;
                            for (int i = 0; i < allinfos.Count && notFound != false; i++)
                            {
                                WizardMeasureInfo info = (WizardMeasureInfo)allinfos[i];
                                if (dm.Measurement2.MeasurementName.Equals(info.Name))
                                {
                                    notFound = false;
                                    double[][] allValues = null;
                                    if (forDerivedMeas.Contains(dm))
                                    {
                                        allValues = forDerivedMeas[dm] as double[][];
                                    }
                                    else
                                    {
                                        allValues = new double[2][];
                                        forDerivedMeas[dm] = allValues;
                                    }
                                    if (allValues != null)
                                    {
                                        double[] cellWiseValue = new double[objectCount + 1];
                                        for (int k = 0; k < cellWiseValue.Length; k++)
                                        {
                                            cellWiseValue[k] = finalData[k, 0, i];
                                        }
                                        allValues[1] = cellWiseValue;
                                    }

                                }
                            }
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Computes the selected intensity features of one group on the group's channel inside the
        /// labeled mask and saves them per track point. It also feeds derived inputs whose
        /// ChannelIndex equals this group's channel and whose mask and mask channel match the
        /// category. The channel's native image for this z,t comes from the shared caches, or is
        /// created and added to them.
        /// </summary>
        protected static void CalculateBasicIntensityMeasurements(Field fov, WizardMeasurementGroup intensityGroup,
                        FENDEVO.SVRowWiseImage labeledMask,
                        string maskName,
                        Hashtable intensityImages /* ChannelIndex -> Image*/, Hashtable rowWiseIntensityImages /*ChannelIndex -> FENDEVO.SVRowWiseImage*/,
                        Hashtable intensityImageNames /* ChannelIndex -> string*/,
                        int objectCount, Feature[] primaryObjSet, Feature[] trackPts, int z, int t, 
                        List<WizardDerivedMeasurement> derivedMeas, Hashtable forDerivedMeas)
        {
            ArrayList allinfos = new ArrayList();
            WizardMeasureOperation.GetAllSelectedFeaturesOfAGroup(intensityGroup, ref allinfos);
            if (allinfos.Count <= 0)
            {
                return;
            }
            SVMeasurement.UpdateMeasurementNameMapping(fov, allinfos);
            Image intensityImage = null;
            FENDEVO.SVRowWiseImage rowWiseIntensityImage = null;
            string intensityImageName = string.Empty;
            // Cache lookup by channel index. The three tables are only written together below, so
            // a hit here means all three hold the channel.
            if (rowWiseIntensityImages.Contains(intensityGroup.ChannelIndex))
            {
                intensityImage = intensityImages[intensityGroup.ChannelIndex] as Image;
                rowWiseIntensityImage = rowWiseIntensityImages[intensityGroup.ChannelIndex] as FENDEVO.SVRowWiseImage;
                intensityImageName = (string)intensityImageNames[intensityGroup.ChannelIndex];
            }
            else
            {
                intensityImage = ImagingUtility.GetChannel(fov, intensityGroup.ChannelIndex);
                if (intensityImage != null)
                {
                    intensityImageName = intensityImage.Name;
                    // Native image for this z,t. It is cached only if the conversion succeeds, and
                    // the finally block of CalculateBasicMeasurements disposes it.
                    rowWiseIntensityImage = ValbeVio.SVMeasurement.Recipes.MeasureOperation.GetNative(intensityImage, z, t, true);
                    if (rowWiseIntensityImage != null)
                    {
                        // This branch runs only when the channel is not yet cached, so these Add
                        // calls never meet a duplicate key.
                        intensityImageNames.Add(intensityGroup.ChannelIndex, intensityImageName);
                        intensityImages.Add(intensityGroup.ChannelIndex, intensityImage);
                        rowWiseIntensityImages.Add(intensityGroup.ChannelIndex, rowWiseIntensityImage);

                    }
                }
            }
            // A missing channel or a failed conversion skips the group silently, and nothing is
            // saved for it.
            if (intensityImage == null || rowWiseIntensityImage == null)
            {
                return;
            }
            // For example, channel image "Ch2" with mask "MaskA" gives the prefix "Ch2-MaskA".
            string fileIDPre = intensityImageName + "-" + maskName;
            DravoNia.Measurement.FeatureCalculation.SVCellFeatureMgr ftrMgr = new DravoNia.Measurement.FeatureCalculation.SVCellFeatureMgr(fileIDPre.Trim(), objectCount);
            DravoNia.Measurement.FeatureCalculation.OfcMeasure[] selected = new DravoNia.Measurement.FeatureCalculation.OfcMeasure[allinfos.Count];
            string[] givenNames = new string[allinfos.Count];
            for (int i = 0; i < allinfos.Count; i++)
            {
                WizardMeasureInfo info = (WizardMeasureInfo)allinfos[i];
                selected[i] = info.OfcMeasure;
                givenNames[i] = info.GivenName;
            }
            ftrMgr.SelectBasicFeatures(selected);
            string[] names = ftrMgr.GetSelectedFeatureNames();
            if (names == null)
            {
                return;
            }
            //GivenName is not "Name" any more. Here replace the "Name" used by SVCell for the calculated measurements with "GivenName" will it in the real results shown on the exported panes or the not exported panes, etc.
            for (int j = 0; j < names.Length; j++)
            {
                if (!givenNames[j].Equals("None"))
                {
                    names[j] = givenNames[j];
                }
            }
            // The channel image is the single intensity input, and results are indexed as [label,
            // 0, feature].
            double[, ,] results = ftrMgr.CalculateFeaturesForAllObjectsForTimeLapse(objectCount, labeledMask, new FENDEVO.SVRowWiseImage[] { rowWiseIntensityImage }, false);
            //this objectCount is reported from the measurement algorithm and may not correspond to the trample or object or cell count. 
            double[, ,] finalData = new double[objectCount + 1, 1, names.Length];
            // Copies only labels present in primaryObjSet; rows for other labels, and row 0, stay
            // 0.
            for (int j = 0; j < primaryObjSet.Length; j++)
            {
                int label1 = primaryObjSet[j].Label;
                for (int k = 0; k < allinfos.Count; k++)
                {
                    finalData[label1, 0, k] = results[label1, 0, k];
                }
            }

            SaveData(objectCount, trackPts, names, finalData, t);




            //if derived measurements are required, also save data for later use
            if (derivedMeas.Count > 0)
            {
                WizardMeasurementCategory category = intensityGroup.Parent;
                foreach (WizardDerivedMeasurement dm in derivedMeas)
                {
                    if (dm.Measurement1 != null)
                    {
                        // ChannelIndex >= 0 marks an intensity input. It must name this group's
                        // channel as well as this category's mask and mask channel.
                        if (dm.Measurement1.ChannelIndex >= 0 && dm.Measurement1.ChannelIndex == intensityGroup.ChannelIndex && dm.Measurement1.MaskIndex == category.MaskIndex && dm.Measurement1.MaskChannelIndex == category.MaskChannelIndex)
                        {
                            bool notFound = true;
                            for (int i = 0; i < allinfos.Count && notFound != false; i++)
                            {
                                WizardMeasureInfo info = (WizardMeasureInfo)allinfos[i];
                                if (dm.Measurement1.MeasurementName.Equals(info.Name))
                                {
                                    notFound = false;
                                    double[][] allValues = null;
                                    // Uses the same two-slot array as the morphology helper, so
                                    // one input of a derived measurement can come from morphology
                                    // and the other from intensity.
                                    if (forDerivedMeas.Contains(dm))
                                    {
                                        allValues = forDerivedMeas[dm] as double[][];
                                    }
                                    else
                                    {
                                        allValues = new double[2][];
                                        forDerivedMeas[dm] = allValues;
                                    }
                                    if (allValues != null)
                                    {
                                        double[] cellWiseValue = new double[objectCount + 1];
                                        for (int k = 0; k < cellWiseValue.Length; k++)
                                        {
                                            cellWiseValue[k] = finalData[k, 0, i];
                                        }
                                        allValues[0] = cellWiseValue;
                                    }
                                }
                            }
                        }
                    }
                    if (dm.Measurement2 != null)
                    {
                        if (dm.Measurement2.ChannelIndex >= 0 && dm.Measurement2.ChannelIndex == intensityGroup.ChannelIndex && dm.Measurement2.MaskIndex == category.MaskIndex && dm.Measurement2.MaskChannelIndex == category.MaskChannelIndex)
                        {
                            bool notFound = true;
                            for (int i = 0; i < allinfos.Count && notFound != false; i++)
                            {
                                WizardMeasureInfo info = (WizardMeasureInfo)allinfos[i];
                                if (dm.Measurement2.MeasurementName.Equals(info.Name))
                                {
                                    notFound = false;
                                    double[][] allValues = null;
                                    if (forDerivedMeas.Contains(dm))
                                    {
                                        allValues = forDerivedMeas[dm] as double[][];
                                    }
                                    else
                                    {
                                        allValues = new double[2][];
                                        forDerivedMeas[dm] = allValues;
                                    }
                                    if (allValues != null)
                                    {
                                        double[] cellWiseValue = new double[objectCount + 1];
                                        for (int k = 0; k < cellWiseValue.Length; k++)
                                        {
                                            cellWiseValue[k] = finalData[k, 0, i];
                                        }
                                        allValues[1] = cellWiseValue;
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the confocal group straight to MeasureOpManager, along with the same labeled
        /// mask, objects, track points and derived-input table the other helpers use.
        /// </summary>
        protected static void CalculateBasicConfocalMeasurements(ValbeVio.SVMeasurement.MeasurementOperations.MeasureOpGroup confocalGroup,
                    FENDEVO.SVRowWiseImage labeledMask, Image channelImage, string maskName, string maskChannelName,
                    int objectCount, Feature[] primaryObjSet, Feature[] trackPts, int z, int t,
                    List<WizardDerivedMeasurement> derivedMeas, Hashtable forDerviedMeasurements)
        {
            ValbeVio.SVMeasurement.MeasurementOperations.MeasureOpManager.ApplyMeasureOpsForTrackPts(labeledMask, channelImage, maskName, maskChannelName,
                                            objectCount, primaryObjSet, trackPts, z, t,
                                            confocalGroup, derivedMeas, forDerviedMeasurements);
        }


        /// <summary>
        /// Computes the derived measurements for one block from the inputs cached in forDerivedMeas
        /// and saves them through SaveData. A single-input measurement uses the cached slot 0 array
        /// directly. A two-input measurement uses the cached arrays only as a gate and fetches each
        /// sample's values through ResolveToProperMeasure. Nothing happens when derivedMeas is null
        /// or empty.
        /// </summary>
        protected static void CalculateDerivedMeasurements(int objectCount, Feature[] primaryObjSet, Feature[] trackPts, int z, int t,
                        List<WizardDerivedMeasurement> derivedMeas, Hashtable forDerivedMeas, int baseSpan, int baseDepth, FourRes res)
        {
            if (derivedMeas != null && derivedMeas.Count > 0)
            {

                // Built in trackPts order. Each null point adds -1, so -1 can appear several
                // times, while a real sample ID is added only once even if several points share a
                // trajectory.
                List<int> sampleID = new List<int>();
                //Loop in case there are multiple primary objects but sample ids dont repeat
                for (int j = 0; j < trackPts.Length; j++)
                {
                    if (trackPts[j] == null)
                    {
                        sampleID.Add(-1);
                        continue;
                    }
                    Feature traj = (trackPts[j]).TrajectoryHead;

                    int sid = DataManager.Instance.AcquireSampleID(traj);
                    if (!sampleID.Contains(sid))
                    {
                        sampleID.Add(sid);
                    }

                }


                // One column per derived measurement, with primary object j on row j+1. A column
                // that is never set stays 0 and is still saved.
                double[, ,] finalData = new double[primaryObjSet.Length + 1, 1, derivedMeas.Count];
                string[] names = new string[derivedMeas.Count];
                for (int i = 0; i < derivedMeas.Count; i++)
                {
                    names[i] = derivedMeas[i].Name;
                    // Null when no basic measurement supplied inputs for this derived measurement,
                    // which leaves its column at 0.
                    double[][] values = forDerivedMeas[derivedMeas[i]] as double[][];
                    if (values != null)
                    {
                        double[] resultValues = null;
                        if (derivedMeas[i].NumOfRequiredInputMeasurements == 1)
                        {
                            if (values[0] != null && values[0].Length > 0)
                            {
                                // Uses the cached per-label array from slot 0; the loop below
                                // reads the result from index 1 onward.
                                resultValues = CalculateDerivedWithOneInput(derivedMeas[i], values[0], res);
                            }
                        }
                        else
                        {
                            // Both slots must be filled with equal, non-zero lengths, or the
                            // column stays 0.
                            if (values[0] != null && values[1] != null && values[0].Length > 0 && values[0].Length == values[1].Length)
                            {

                                //to calculate the resultValues, we need calculate it sample by sample.
                                int index = 1;
                                // Holds one result per sampleID entry, starting at index 1 to
                                // match the row offset used below. For example, sampleID {-1, 12}
                                // puts the result for -1 at index 1 and the result for 12 at index
                                // 2.
                                resultValues = new double[sampleID.Count + 1];
                                foreach (int id in sampleID)
                                {
                                    int[] newSampleID = new int[1];
                                    newSampleID[0] = id;
                                    double[] singleValue1 = WizardMeasurementUtil.ResolveToProperMeasure(derivedMeas[i].Measurement1.ToInternalString(),
                                        derivedMeas[i].Measurement1.MeasurementName, derivedMeas[i].Measurement1.CategoryName, id, baseSpan, true);
                                    double[] singleValue2 = WizardMeasurementUtil.ResolveToProperMeasure(derivedMeas[i].Measurement2.ToInternalString(),
                                        derivedMeas[i].Measurement2.MeasurementName, derivedMeas[i].Measurement2.CategoryName, id, baseSpan, true);
                                    if (singleValue1 != null && singleValue2 != null)
                                    {
                                        // Each call gets a one-element sample array, and only its
                                        // first result is kept. If either resolved input is null,
                                        // the entry stays 0.
                                        resultValues[index] = CalculateDerivedWithTwoInputs(derivedMeas[i], singleValue1, singleValue2, t, z, newSampleID, true, baseSpan, baseDepth, res)[0];
                                    }
                                    index++;
                                }
                            }
                        }
                        //Assing it to finalData
                        if (resultValues != null)
                        {
                            // Copies resultValues[j+1] into row j+1 for each primary object, so
                            // resultValues needs at least primaryObjSet.Length+1 entries.
                            for (int j = 0; j < primaryObjSet.Length; j++)
                            {
                                finalData[j + 1, 0, i] = resultValues[j + 1];
                            }                            
                        }

                        

                    }
                }
                // Saved at time t with the same label-row convention as the basic measurements.
                SaveData(objectCount, trackPts, names, finalData, t);


            }
        }


        /// <summary>
        /// Writes row L of finalData for each label L from 1 to objectCount to the sample of the
        /// trajectory owning trackPts[L-1]. objectCount must not exceed trackPts.Length, and labels
        /// without a track point are skipped.
        /// </summary>
        private static void SaveData(int objectCount, Feature[] trackPts, string[] measNames, double[, ,] finalData, int t)
        {
            for (int j = 1; j <= objectCount; j++)
            {
                if (trackPts[j - 1] == null)
                {
                    continue;
                }
                // A trajectory head stands for its own trajectory; any other point is resolved to
                // its head to find the sample ID.
                bool tranPtIsPriObj = trackPts[j - 1].IsTrajectoryHead;
                Feature traj = (tranPtIsPriObj ? trackPts[j - 1] : trackPts[j - 1].TrajectoryHead);
                int sampleID = DataManager.Instance.GetSampleID(traj);
                //Create entries for all T values if this is the first add
                if (tranPtIsPriObj)
                {
                    // When the point is the trajectory head, every measurement first gets a series
                    // of zeros over the trajectory's T range, and the loop below then writes the
                    // real value at t. For example, a track whose range covers five time points
                    // gets five zeros first.
                    ZTRange trackRange = new ZTRange(traj.GetTrackRange().T);
                    double[] blankData = new double[trackRange.Count];
                    for (int i = 0; i < measNames.Length; i++)
                    {
                        DataManager.Instance.AddSeries(measNames[i], sampleID, trackRange, blankData, false);
                    }
                }

                //now we just need to add the data at the current t
                for (int i = 0; i < measNames.Length; i++)
                {
                    DataManager.Instance.AddSeries(measNames[i], sampleID, t, finalData[j, 0, i], false);
                }


            }
        }



        /// <summary>
        /// Labels the connected components of the primary mask at z,t and reports their count
        /// through objectCount. Returns null for a null mask or an empty block.
        /// </summary>
        protected static FENDEVO.SVRowWiseImage CreateLabeledPrimaryMask(Image primaryMsk, int z, int t, ref int objectCount, bool prePartitionedSeg)
        {
            
            if (primaryMsk == null)
            {
                return null;
            }
            
            // A mask tagged with DerivedMask is checked for emptiness at block (0,0) instead of
            // (z,t); the labeling calls below still use z and t.
            int derivedT = 0;
            int derivedZ = 0;
            if (primaryMsk.Tags["DerivedMask"] == null)
            {
                derivedT = t;
                derivedZ = z;
            }
            if (primaryMsk.IsEmptyBlock(derivedZ, derivedT))
            {
                return null;
            }

            FENDEVO.SVConnComponentsResult connObjs = null;
            FENDEVO.SVRowWiseImage rowWiseImage = null;

            // The XL setting selects which labeling routine fills connObjs and rowWiseImage.
            if (MainGUI.Settings.IsXLVersion)
            {
                MaskConversion.LabelObjectMaskXL(primaryMsk, z, t, ref connObjs, ref rowWiseImage);
            }
            else
            {
                MaskConversion.LabelObjectMask(primaryMsk, z, t, ref connObjs, ref rowWiseImage);
            }
            objectCount = connObjs.NumCC;
            // With prePartitionedSeg, the mask's own values at z,t are returned as the label
            // image, while objectCount still comes from the connected component count.
            if (prePartitionedSeg)
            {
                return FENDEVOManagedInterface.ConvertToSVRowWiseImage(primaryMsk, z, t);
            }
            return rowWiseImage;
        }


        /// <summary>
        /// Converts a secondary mask at z,t into a label image partitioned by the labeled primary
        /// mask. Returns null for a null mask, an empty block or a failed partition, and the caller
        /// owns and disposes any non-null result.
        /// </summary>
        protected static FENDEVO.SVRowWiseImage CreateLabeledMask(FENDEVO.SVRowWiseImage labeledPrimaryMask, Image mask, int z, int t, bool prePartitionedSeg)
        {
            if (mask == null)
            {
                return null;
            }

            // Here we do not partition, just convert the native mask to a row wise image
            FENDEVO.SVRowWiseImage rws = null;

            if (!mask.IsEmptyBlock(z, t))
            {
                rws = FENDEVOManagedInterface.ConvertToSVRowWiseImage(mask, z, t);
            }
            if (rws == null)
            {
                return null;
            }

            // With prePartitionedSeg, the converted mask is returned unpartitioned, so its own
            // pixel values act as labels.
            if (prePartitionedSeg)
            {
                return rws;
            }

            int DONTCARE = 8;
            // Both outputs are 16-bit images the size of the mask; only the labeled one is
            // returned.
            FENDEVO.SVRowWiseImage labeledOutputMask = new FENDEVO.SVRowWiseImage(mask.Width, mask.Height, 16);

            FENDEVO.SVRowWiseImage rowWiseOutputMask = new FENDEVO.SVRowWiseImage(mask.Width, mask.Height, 16);

            bool success = AlgWrapper.SVCellAlgInterfaceWrapper.AZOIPartition(labeledPrimaryMask, rws, DONTCARE, rowWiseOutputMask, labeledOutputMask);
            rws.Dispose();
            if (!success)
            {
                rowWiseOutputMask.Dispose();
                labeledOutputMask.Dispose();
                return null;
            }
            // The converted and partitioned masks are released here. The labeled output goes
            // back to the caller.
            rowWiseOutputMask.Dispose();


            return labeledOutputMask;
        }


        /// <summary>
        /// To get the ROIs based on the input primary mask.
        /// </summary>
        /// <param name="fov"></param>
        /// <param name="mask"></param>
        /// <param name="labelPrimaryMask"></param>
        /// <param name="objectCount"></param>
        /// <param name="createOutline"></param>
        /// <returns></returns>
        static public Feature[] GetPrimaryObjects1(Field fov, string maskName, Image mask, FENDEVO.SVRowWiseImage labelPrimaryMask, int objectCount,
                                                Hashtable roiSettings, bool createOutline, int z, int t)
        {
            // Get Primary ROIs
            if (fov == null)
            {
                throw new ArgumentNullException("fov");
            }

            if (mask == null)
            {
                throw new ArgumentNullException("mask");
            }

            if (labelPrimaryMask == null)
            {
                throw new ArgumentNullException("labelPrimaryMask");
            }

            // A count of zero passes this check; only a negative count throws.
            if (objectCount < 0)
            {
                throw new ArgumentException("Expected object count greater than zero.");
            }
            // get the derived mask
            if (mask.Tags["DerivedMask"] != null)
            {
                // When the mask carries a DerivedMask tag, the ROIs are built from the tagged
                // image and its channel instead.
                mask = (Image)mask.Tags["DerivedMask"];
            }

            Image maskChannel = ImagingUtility.GetMaskChannel(fov, mask);

            // Converts the labeled mask at z,t into ROI features, adding outlines when
            // createOutline is true.
            Feature[] roiArrayTemp = MaskConversion.ConvertMaskToROIs(mask, maskChannel, labelPrimaryMask, objectCount, false, true, createOutline, z, t);


            // Copies the features into a new array of the same length; the Feature objects
            // themselves are shared, not cloned.
            Feature[] roiArray = new Feature[roiArrayTemp.Length];
            for (int i = 0; i < roiArray.Length; i++)
            {
                roiArray[i] = roiArrayTemp[i];
            }

            //Add the ROI settings
            FeatureOverlaySettings fis = null;
            // Overlay settings are looked up by the name passed in, which Invoke supplies as the
            // primary mask channel name. Each ROI is tagged only if that entry is a
            // FeatureOverlaySettings.
            if (roiSettings != null && roiSettings.ContainsKey(maskName))
            {
                fis = roiSettings[maskName] as FeatureOverlaySettings;
            }
            if (fis != null)
            {
                foreach (Feature feat in roiArray)
                {
                    feat.Tags["ROI Type"] = maskName;
                    feat.Tags["ROI Settings"] = fis;
                }
            }

            return roiArray;
        }

  
        /// <summary>
        /// Logger for this class, created once when the type is initialised.
        /// </summary>
        internal static Tag Msg = new Tag("WizardMeasureOperationForTrackPoints");
    }


}
