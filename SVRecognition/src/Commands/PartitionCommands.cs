/*
 * Static helpers for the soft-fitting partition workflow. LinkSamples and ExtractTeachingSample
 * turn annotated fields into teaching samples, while GetPartitionConfidence, CreateSeeds and
 * ApplyLearning work on fixed channel and mask slots of a field. GetPartitionConfidence builds a
 * confidence image from channel 0 and its mask, with channel 1 as the target. CreateSeeds reads
 * channel 1 and requests its masks 0, 1 and 2 for large, medium and adaptive seeds. ApplyLearning
 * reads those same three masks and returns without work if any is missing or empty, so it needs
 * CreateSeeds to have filled them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Controls;
using ValbeVio.SVRecognition.SoftFitting;

using ValbeVio.SVRecognition.Partition;
using ValbeVio.SVRecognition.SoftMatching;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Utility;


namespace ValbeVio.SVRecognition.Commands
{
    public class PartitionCommands
    {
        /// <summary>
        /// Each sample's teaching image is cloned, and the clone's regions are cleared. The clone
        /// goes into itIsTime and is also the key back to its sample, so a caller holding a field
        /// from that list can find the sample it came from. The order of itIsTime follows
        /// OriginalSamples, and an empty input gives an empty map and list.
        /// </summary>
        public static Dictionary<Field, SoftFittingTeachingSample> LinkSamples(List<SoftFittingTeachingSample> OriginalSamples, out FieldList itIsTime)
        {
            Dictionary<Field, SoftFittingTeachingSample> SoftFittingTeachingSampleHolder = new Dictionary<Field, SoftFittingTeachingSample>();
            itIsTime = new FieldList();

            foreach (var item in OriginalSamples)
            {
                Field tmpField = item.TeachingImage.Clone() as Field;
                SoftFittingTeachingSampleHolder.Add(tmpField, item);
                // Regions are cleared on the clone only; item.TeachingImage itself is not passed
                // here.
                ImagingUtility.ClearRegions(tmpField, 0, 0);
                itIsTime.Add(tmpField);
            }

            return SoftFittingTeachingSampleHolder;
        }


        

        /// <summary>
        /// Builds a sample from a drawn-on field: a single-channel copy with mask becomes the
        /// teaching image, and the drawn regions are sorted into keep and cut polygons.
        /// </summary>
        public static SoftFittingTeachingSample ExtractTeachingSample(Field drawingImage)
        {
            //Get the image
            Field sfTeachingImage = ImagingUtility.CopySingleChannelAndMask(drawingImage, 0, 0, 0, 0, false);

            //Get and classify regions
            var drawingRegions = ImagingUtility.GetAllRegions(drawingImage).ToArray();
            // Only regions that are RegionDrawing instances pass; other region kinds returned by
            // GetAllRegions are dropped here.
            var drawings = ArrayUtil.GetElementsOfType<RegionDrawing>(drawingRegions);
            SoftFittingTeachingSample learnSample = new SoftFittingTeachingSample(sfTeachingImage);
            ClassifyTeachingRegions(drawings,learnSample);
            return learnSample;
        }

        /// <summary>
        /// Want regions become keep polygons and DontWant regions become cut polygons; every other
        /// tag is skipped. Shapes are passed as clones, not as the drawings' own Shape objects.
        /// </summary>
        public static void ClassifyTeachingRegions(RegionDrawing[] regions, SoftFittingTeachingSample learnSample)
        {
            List<float> droppingRegionsWeight = new List<float>();
            List<float> keepingRegionsWeight = new List<float>();
            foreach (var thisRegion in regions)
            {
                SoftMatchingRegionType thisTag = (SoftMatchingRegionType)thisRegion.Tag;
                switch (thisTag)
                {
                    case SoftMatchingRegionType.NumTypes :
                    case SoftMatchingRegionType.Unassigned:
                        continue;
                    case SoftMatchingRegionType.Want:
                        {
                            learnSample.AddKeepRegion(thisRegion.Shape.Clone() as Polygon);
                            keepingRegionsWeight.Add(thisRegion.RegionWeight);
                        }
                        continue;
                    case SoftMatchingRegionType.DontWant:
                        {
                            learnSample.AddCutRegion(thisRegion.Shape.Clone() as Polygon);
                            droppingRegionsWeight.Add(thisRegion.RegionWeight);
                        }
                        break;
                    default:
                        continue;
                }
            }
            // Weight arrays follow the order regions were added in this call. For tags [Want 0.5,
            // DontWant 2, Unassigned, Want 1], SavedKeepWeights is [0.5, 1] and SavedCutWeights is
            // [2]. They replace any earlier arrays, and with no classified regions both become
            // empty.
            learnSample.SavedCutWeights = droppingRegionsWeight.ToArray();
            learnSample.SavedKeepWeights = keepingRegionsWeight.ToArray();

        }

        /// <summary>
        /// Get confidence of the input field
        /// </summary>
        /// <param name="targetField">Input field</param>
        /// <param name="sfRecipe">It is where output masks will go</param>
        /// <returns></returns>
        public static Image GetPartitionConfidence(Field targetField, SoftFittingRecipe sfRecipe)
        {

            // Channel 0 and its mask are the inputs. Channel 1 is requested with true as the last
            // argument, unlike the inputs, and passed by ref, so GenerateConfImage may fill or
            // replace it; the contour image is not used afterwards.
            int originMask = 0;
            Image origMask = ImagingUtility.GetMask(targetField, 0, ref originMask, false);
            Image orginImage = ImagingUtility.GetChannel(targetField, 0, false);
            Image resultImage = ImagingUtility.GetChannel(targetField, 1, true);
            Image contourImage = null;
            SVPartition.GenerateConfImage(orginImage, origMask, sfRecipe, ref resultImage, ref contourImage);
            resultImage.Name = "Confidence";
            return resultImage;
        }

        public static void CreateSeeds(NewPartitionRecipe recipe, Field field, out int confidenceChanIdx, out int largeSeedMaskIndex)
        {
            //Named parameters
            double seedMaskThreshold = recipe.SeedMaskThreshold;
            int minCellSize = recipe.MinCellSize;
            int maxCellSize = recipe.MaxCellSize;

            // These out values are set before any early return, so callers get the indexes even
            // when no seeds were made.
            confidenceChanIdx = 1;
            largeSeedMaskIndex = 0;
            int mediumSeedMaskIndex = 1;
            int adaptiveSeedMaskIndex = 2;

            //Inputs
            Image confidenceImage = field.GetChannel(confidenceChanIdx);
            //Make sure it is not null or empty, or don't process!
            if (confidenceImage == null || confidenceImage.IsEmptyBlock(0, 0))
            {
                // An absent or empty confidence channel ends the call with no masks requested and
                // no error raised.
                return;
            }

            Image largeSeedMask = ImagingUtility.GetMask(field, confidenceChanIdx, ref largeSeedMaskIndex, true);
            Image mediumSeedMask = ImagingUtility.GetMask(field, confidenceChanIdx, ref mediumSeedMaskIndex, true);
            Image adaptiveSeedMask = ImagingUtility.GetMask(field, confidenceChanIdx, ref adaptiveSeedMaskIndex, true);

            //Do the seeds and return the new masks
            bool success = SVPartition.CreateSeedMasks(confidenceImage,
                seedMaskThreshold, minCellSize, maxCellSize,
                null, null,
                ref largeSeedMask, ref mediumSeedMask, ref adaptiveSeedMask);

            if (!success)
            {
                return;
            }

            // Names are applied only when CreateSeedMasks reports success.
            largeSeedMask.Name = "Large seed";
            mediumSeedMask.Name = "Medium seed";
            adaptiveSeedMask.Name = "Adaptive seed";
        }

        public static void ApplyLearning(NewPartitionRecipe recipe, Field field, out int outputMaskIndex)
        {
            //Inputs masks
            int originalSrcMaskIndex = 0;
            // outputMaskIndex is set first so callers receive it even on an early return.
            outputMaskIndex = 1;

            int regionSeedMaskIndex = 0;
            int mediumSeedMaskIndex = 1;
            int adaptiveSeedMaskIndex = 2;

            int minCellSize = recipe.MinCellSize;
            int maxCellSize = recipe.MaxCellSize;
            // The partition is limited to the recipe's cell sizes; for example, MinCellSize 50 and
            // MaxCellSize 5000 give Range(50, 5000).
            Range<int> sizeRange = new Range<int>(minCellSize, maxCellSize);

            //Try and get the source data
            Image originalSrcMask = field.GetMask(originalSrcMaskIndex);
            //Make sure it is not null or empty, or don't process!
            if (originalSrcMask == null || originalSrcMask.IsEmptyBlock(0, 0))
            {
                return;
            }

            Image originalSrcImage = field.GetChannel(1);
            //Make sure it is not null or empty, or don't process!
            if (originalSrcImage == null || originalSrcImage.IsEmptyBlock(0, 0))
            {
                return;
            }

            //Try and get the masks
            Image regionSeedMask = ImagingUtility.GetMask(field, 1, ref regionSeedMaskIndex, false);
            Image mediumSeedMask = ImagingUtility.GetMask(field, 1, ref mediumSeedMaskIndex, false);
            Image adaptiveSeedMask = ImagingUtility.GetMask(field, 1, ref adaptiveSeedMaskIndex, false);

            //Make sure all masks are not null or empty, or don't process!
            if (regionSeedMask == null || mediumSeedMask == null || adaptiveSeedMask == null
                || regionSeedMask.IsEmptyBlock(0, 0) || mediumSeedMask.IsEmptyBlock(0, 0) || adaptiveSeedMask.IsEmptyBlock(0, 0))
            {
                return;
            }

            Image dstFillMask = ImagingUtility.GetMask(field, 0, ref outputMaskIndex, true);

            if (dstFillMask == null)//ensure there is a region allocated to use for output
            {
                return;
            }

            DravoNia.Imaging.Processors.FendevoRowWiseProcessor.Default.MultiGuidedPartitionUsingGZOI(originalSrcMask,
                originalSrcImage, regionSeedMask, mediumSeedMask, adaptiveSeedMask, sizeRange, false, ref dstFillMask);

            // The cached copies of the output and of every input image are cleared once the
            // partition has written dstFillMask.
            FENDEVOManagedInterface.ClearCachedSVImage(dstFillMask, 0, 0);
            FENDEVOManagedInterface.ClearCachedSVImages(0, 0, false, originalSrcMask,
                originalSrcImage, regionSeedMask, mediumSeedMask, adaptiveSeedMask);

            dstFillMask.Name = "Output";
            // The field itself is renamed as well as the output mask.
            field.Name = "New Field";
        }

    }
}
