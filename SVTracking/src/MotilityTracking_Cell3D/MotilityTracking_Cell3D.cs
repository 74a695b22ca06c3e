/*
 * Runs 3-D fluorescent cell tracking over a set of fields. ApplyRecipe copies the 3-D recipe's
 * settings into a new motility-tracking recipe with 3-D tracking switched on. It then walks the
 * fields in order: for each one it fetches the original-image channel and the partition mask,
 * clips the frame range, and passes them to the module's 3-D frame tracker. The first field with a
 * missing image or mask, or whose tracking fails, reports an error and ends the run with false.
 */
using System;

using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using ValbeVio.SVTracking.MotilityTracking;
using ValbeVio.SVTracking.Recipes;

namespace ValbeVio.SVTracking.MotilityTracking_Cell3D
{
    /// <summary>
    /// Tracking of 3-D fluorescent cells: the labelled cells of the recipe's partition mask are tracked frame to
    /// frame by the module's 3-D motility tracker (MotilityTracking.TrackFrames3D), with the recipe's cell size
    /// limits, search range, reference direction and contact settings.
    /// </summary>
    public static class MotilityTracking_Cell3D
    {
        public static bool ApplyRecipe(Field[] fields, int channelIndex, int maskIndex, ITrackingSubRecipe trackingRecipe,
            ZTRange recipeTRange, IJobController controller)
        {
            MotilityTracking_Cell3D_SubRecipe recipe = trackingRecipe as MotilityTracking_Cell3D_SubRecipe;
            // A tracking recipe of any other type casts to null and is reported as a null
            // trackingRecipe.
            if (fields == null || recipe == null)
                throw new ArgumentNullException(fields == null ? "fields" : "trackingRecipe");

            MotilityTrackingSubRecipe motility = new MotilityTrackingSubRecipe();
            motility.ChannelIndex = recipe.partitionMask_channelIndex;
            motility.MaskIndex = recipe.partitionMask_maskIndex;
            motility.MinObjectSize = recipe.minimumObjectSize;
            // With the maximum-size filter off, int.MaxValue leaves the upper bound open. A
            // maximumObjectSize of 500 applies only when filterByMaximumCellSize is set.
            motility.MaxObjectSize = recipe.filterByMaximumCellSize ? recipe.maximumObjectSize : int.MaxValue;
            motility.MaxSearchRange = recipe.maxSearchRange;
            motility.ReferenceDirectionAngle = recipe.referenceDirection;
            motility.Track3D = true;
            motility.Detect3DSingleChannelContacts = recipe.singleChannel;
            motility.Detect3DCrossChannelContacts = recipe.crossChannel;
            motility.ParentRecipe = recipe.ParentRecipe;

            // The nested job has one step per field, and job.Advance moves it on after each
            // tracked field. The using block disposes the job on early returns too.
            using (IJob job = controller.StartNestedJob(fields.Length))
            {
                foreach (Field field in fields)
                {
                    Image image = ImagingUtility.GetChannel(field, recipe.originalImage_channelIndex);
                    Image mask = ImagingUtility.GetMask(field, motility.ChannelIndex, motility.MaskIndex);
                    // A missing image or mask stops the whole run at this field, and the later
                    // fields are not tracked.
                    if (image == null || mask == null)
                    {
                        MainForm.Error("Image or cell mask not available for field {0}.", field.Name);
                        return false;
                    }

                    // By default every frame of the field is covered: a BaseSpan of 10 gives
                    // frames 0..9 at step 1.
                    int tStart = 0, tStop = field.BaseSpan - 1, tFreq = 1;
                    // A finite recipe range is intersected with the field's frames, and the
                    // recipe's interval becomes the step. For example, T 3..20 on a 10-frame field
                    // gives 3..9.
                    if (recipeTRange != null && !recipeTRange.T.IsInfinite)
                    {
                        tStart = Math.Max(tStart, recipeTRange.T.Min);
                        tStop = Math.Min(tStop, recipeTRange.T.Max);
                        tFreq = recipeTRange.T.Interval;
                    }

                    if (!ValbeVio.SVTracking.MotilityTracking.MotilityTracking.TrackFrames3D(field, motility.ChannelIndex, motility.MaskIndex,
                        image, mask, motility, tStart, tStop, tFreq, controller))
                    {
                        // A tracking failure ends the run the same way, before job.Advance for
                        // this field.
                        MainForm.Error("Failed to perform 3D tracking on FOV {0}.", field.Name);
                        return false;
                    }
                    job.Advance();
                }
            }
            return true;
        }
    }
}
