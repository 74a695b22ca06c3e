/*
 * Trains and runs a pixel classifier that assigns image pixels to classes. TrainPixelClassifier
 * turns a recipe's teaching samples into classes, regions and features in the recipe's learned
 * data, trains it, writes a label mask back into each teaching image and sets the recipe's channel
 * indices. ApplyPixelClassifierRecipe then uses those indices and the trained data to classify
 * every selected Z/T plane of other fields, either into one mask or into one probability channel
 * per class. Probability channels are recognised across calls by a text tag that the two tag
 * helpers write and compare.
 */
using DRAREMEX;
using PixelClassifierWrapper = DRAREMEX.PixelClassifierWrapper;
using MachineLearningWrapper = DRAREMEX.MachineLearningWrapper;
using ValbeVio.MainGUI;
using DravoNia.Imaging;
using DravoNia.Imaging.Objects;
using DravoNia.Imaging.Processors;
using DravoNia.Modeling;
using DravoNia.Utility;
using ValbeVio.SVRecognition.Wizards;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FENDEVO;

namespace ValbeVio.SVRecognition.PixelClassifier
{
    public class PixelClassifier
    {
        /// <summary>
        /// Shared log channel for the warnings and errors reported by both training and
        /// application.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("PixelClassifier");
        /// <summary>
        /// Tag key under which a channel's class marker text is stored. Color training skips any
        /// channel that carries this key.
        /// </summary>
        internal static string ProbImageTag = "PixelClassifier_ProbabilityImage";
        
        /// <summary>
        /// Returns true if "image" has been explicitly marked via the "tag" as a probability channel
        /// for the specified "classID" class.
        /// </summary>
        internal static bool isProbabilityImage(Image image, int classID)
        {
            // A null image or a missing tag gives false. The stored text is compared
            // case-insensitively against the one-based class number, so classID 0 matches
            // "probclass 1" and classID 2 matches "probclass 3".
            return image != null
                && image.Tags[ProbImageTag] != null 
                && image.Tags[ProbImageTag].ToString().ToLower().Equals(
                    "probclass " + (classID + 1));
        }

        /// <summary>
        /// Marks the given "image" to be one that represents the probability for the given class.
        /// </summary>
        internal static void setAsProbabilityImage(Image image, int classID)
        {
            // Writes the same one-based text that isProbabilityImage compares, so classID 1 stores
            // "probclass 2". Any existing tag value is replaced.
            image.Tags[ProbImageTag] = "probclass " + (classID + 1);
        }

        /// <summary>
        /// Apply a PixelClassifierRecipe, according to the specified applyRange.
        /// </summary>
        public static bool ApplyPixelClassifierRecipe(Field[] fields, 
            PixelClassifierRecipe recipe, 
            ZTRange applyRange, 
            IJobController controller)
        {
            // Fails early with an exception rather than returning false when there is nothing
            // trained to apply.
            if (recipe.LearnedData == null || !recipe.LearnedData.IsClassifierTrained())
                throw new Exception("Recipe is not ready.");

            Range TRange = applyRange.T;
            Range ZRange = applyRange.Z;
            using (var job = controller.StartJob("PixelClassifier"))
            {
                foreach (var field in fields)
                {
                    var zTRange = new ZTRange(ZRange, TRange);
                    // A negative InputChannelIndex passes this check. Only an index at or past the
                    // channel count throws, which ends the whole call; fields already processed
                    // keep their outputs.
                    if( field.Channels.Count <= recipe.InputChannelIndex)
                        throw new Exception("Input channel does not exist.");
                    // With an input channel, the planes visited are those of that channel that
                    // fall inside applyRange. With a negative index, as color training sets it,
                    // the whole field's range is intersected instead.
                    var range = recipe.InputChannelIndex >= 0 ?
                        ((Image)field.Channels[recipe.InputChannelIndex]).GetIntersection(applyRange)
                        : ZTRange.GetRange(field).GetIntersection(applyRange);
                    // Intervals are clamped to at least 1 so a zero or negative interval still
                    // steps the loops forward. For example, Z from 0 to 4 with interval 2 visits z
                    // = 0, 2 and 4.
                    var tInterval = Math.Max(1, applyRange.T.Interval);
                    var zInterval = Math.Max(1, applyRange.Z.Interval);
                    for (int z =  range.Z.Min; z <= range.Z.Max; z+=zInterval)
                    {
                        for (int t = range.T.Min; t <= range.T.Max; t+=tInterval)
                        {
                            var fil = new List<FENDEVO.SVImage>();
                            int totalChannels = 0;
                            // Feeds the classifier the first TotalChannels channels in collection
                            // order, taking one plane at (z, t) from each. A field with fewer
                            // channels yields a shorter input list.
                            foreach (Image c in field.Channels)
                            {
                                if (totalChannels < recipe.LearnedData.TotalChannels)
                                {
                                    fil.Add(FENDEVOManagedInterface.ConvertToSVImage(c, z, t));
                                    totalChannels += 1;
                                }
                            }

                            if (recipe.OutputProbabilityImages)
                            {
                                // Creates one empty output image per trained class, which
                                // ApplyForProbability fills with that class's probability for this
                                // plane.
                                var im = new FENDEVO.SVImage[recipe.LearnedData.TotalClasses];
                                for (int i = 0; i < recipe.LearnedData.TotalClasses; i++)
                                    im[i] = new SVImage();
                                recipe.LearnedData.ApplyForProbability(fil.ToArray(), im.ToArray());

                                for (int i = 0; i < im.Length; i++)
                                {
                                    // The lookup below searches for a channel already tagged for
                                    // class i. This makes the channel created on the first plane
                                    // get reused for every later plane and on later calls instead
                                    // of being duplicated.
                                    Image outputImage = null;

                                    //
                                    // Search for existing probability outputs.
                                    //
                                    foreach (Image channel in field.Channels)
                                    {
                                        if (isProbabilityImage(channel, i))
                                        {
                                            outputImage = channel;
                                            break;
                                        }
                                    }

                                    //
                                    // If not found, we should create a new channel !
                                    //
                                    if (outputImage == null)
                                    {
                                        outputImage = null;
                                        // The new channel is prepared from the input channel, or
                                        // from channel 0 when the index is negative or out of
                                        // range. It then gets the probability image's precision, a
                                        // one-based name such as "Class 1" for i = 0, and the tag
                                        // that later lookups match.
                                        int inputChannel =
                                            recipe.InputChannelIndex >= 0 && recipe.InputChannelIndex < field.Channels.Count ?
                                            recipe.InputChannelIndex : 0;

                                        FENDEVOManagedInterface.PrepOutput((Image)field.Channels[inputChannel], ref outputImage);
                                        outputImage.Precision = im[i].Precision;
                                        outputImage.Name = string.Format("Class {0}", i + 1);
                                        setAsProbabilityImage(outputImage, i);
                                        ImagingUtility.AddChannel(field, outputImage);
                                        // Probability channels are kept out of the RGB composite.
                                        outputImage.IncludeInRGB = false;
                                    }
                                    FENDEVOManagedInterface.ConvertFromSVImage(im[i], outputImage, z, t);
                                }
                            }
                            else
                            {
                                // fetching an image to be stored in an output channel.
                                //
                                int outputChannelIndex = recipe.OutputMaskindex;
                                // The label result goes into the mask that GetMask returns for
                                // OutputMaskindex, which is passed by reference. The same mask
                                // receives plane (z, t) on each iteration.
                                var owner = ImagingUtility.GetMask(field, 0, ref outputChannelIndex,
                                    true);

                                // Storing the output value on the image
                                //
                                var sviresult = new SVImage();
                                // Apply writes one class label per pixel into a single image
                                // instead of per-class probabilities.
                                recipe.LearnedData.Apply(fil.ToArray(), sviresult);
                                FENDEVOManagedInterface.ConvertFromSVImage(sviresult, owner, z, t);
                            }
                            // Progress moves one step per plane. AbortThrow lets a cancel end the
                            // run with an exception between planes, leaving planes already written
                            // in place.
                            job.Advance();
                            job.AbortThrow();
                        }
                    }
                }
            }

            // This method has no false return: its own failures throw instead.
            return true;
        }

        public static bool TrainPixelClassifier(PixelClassifierRecipe recipe, IJobController controller, PixelClassifierTeachingPanelViewModel viewModel)
        {
            // Learned data is created on first training and reused otherwise. ClearClasses then
            // drops classes from any earlier training, so every return below, including a false
            // one, leaves the recipe without its previous classes.
            if (recipe.LearnedData == null)
                recipe.LearnedData = new PixelClassifierLearnedData();

            PixelClassifierLearnedData learnedData = recipe.LearnedData;
            learnedData.ClearClasses();

            // Fixed training parameters: feature scales from sigma 1 to 16, up to 40 trees, a
            // target error rate of 0.001, and color handling taken from the recipe.
            PixelClassifierWrapper.Parameters param = new PixelClassifierWrapper.Parameters();
            param.MinimumSigma = 1.0f;
            param.MaximumSigma = 16.0f;
            param.MaximumTrees = 40;
            param.DesiredErrorRate = 0.001f;
            param.IsColor = recipe.IsColor;
            learnedData.SetParameters(param);

            learnedData.ClearFeatures();
            // Only features ticked in the teaching panel's list are used. The feature list is
            // cleared first so earlier selections do not accumulate.
            foreach (var feature in viewModel.AvailableFeaturesList ) 
            {
                if (feature.IsSelected) 
                    learnedData.AddFeatureType(feature.FeatureType);
            }

            PixelClassifierWrapper.FeatureTypes[] featuresUsed = learnedData.FeatureTypesUsed();
            // With no feature selected, training stops with an error before any job starts.
            if (ArrayUtil.IsNullOrEmpty(featuresUsed))
            {
                Msg.Error(String.Format("Please select at least {0} feature.", 1));
                return false;
            }
            else
            {
                // It is switched back off only after Train, so the false returns for a feature
                // error or too few classes leave it on.
                learnedData.LowMemoryMode = true; //To conserve memory, 
                // LowMemoryMode has to be set to true before trainin the Classifier.
                using (IJob job = controller.StartNestedJob(2))
                {
                    using (IJob cjob = controller.StartNestedJob(
                            recipe.Samples.Length, "Computing features"))
                    {
                        // Maps a set index j to the class created for it, so regions from every
                        // sample's set j go into one class.
                        Hashtable classes = new Hashtable();

                        // Create the classes in set order first, so class IDs follow the set index.
                        int maxSets = 0;
                        // Finds the largest number of sets in any non-null sample, so the next
                        // loop visits every set index that any sample uses.
                        foreach (var sample in recipe.Samples)
                            if (sample != null)
                                maxSets = Math.Max(maxSets, sample.Sets.Length);
                        // Class j is added the first time any sample has regions in set j. For
                        // example, if sample 0 has regions only in set 1 and sample 1 has regions
                        // in set 0, classes are still added as Class 1 then Class 2. A set index
                        // with no regions in any sample gets no class, so sets 0 and 2 alone give
                        // two classes named Class 1 and Class 3.
                        for (int j = 0; j < maxSets; j++)
                        {
                            foreach (var sample in recipe.Samples)
                            {
                                if (sample != null && j < sample.Sets.Length && sample.Sets[j].Regions.Length > 0)
                                {
                                    var orderedClass = new PixelClassifierWrapper.Class(string.Format("Class {0}", j + 1));
                                    classes.Add(j, orderedClass);
                                    learnedData.AddClass(orderedClass);
                                    break;
                                }
                            }
                        }

                        // Compute features for each sample.
                        for (int i = 0; i < recipe.Samples.Length; i++)
                        {
                            // Null samples and samples without sets add neither regions nor
                            // features, and do not advance the job.
                            if (recipe.Samples[i] == null || recipe.Samples[i].Sets.Length == 0)
                                continue;

                            // Build the list of classes for the recipe.
                            for (int j = 0; j < recipe.Samples[i].Sets.Length; j++)
                            {
                                // Empty sets are skipped with a warning and add no regions for
                                // this sample.
                                if (recipe.Samples[i].Sets[j].Regions.Length == 0)
                                {
                                    Msg.Warning(
                                        string.Format("Pixel Classifier: Class {0} does not have any regions defined. Ignored.",
                                            j));
                                    continue;
                                }

                                PixelClassifierWrapper.Class dClass;
                                if (!classes.Contains(j))
                                {
                                    dClass = new PixelClassifierWrapper.Class(string.Format("Class {0}", j + 1));
                                    classes.Add(j, dClass);
                                    learnedData.AddClass(dClass);
                                }
                                else
                                    dClass = classes[j] as PixelClassifierWrapper.Class;

                                foreach (var region in recipe.Samples[i].Sets[j].Regions)
                                {
                                    // Each region becomes a polygon tied to sample index i, the
                                    // same index its features are computed under below.
                                    dClass.AddRegion(convertRegionToPolygon(region), i);
                                }
                            }

                            try
                            {
                                // Color mode builds one input image per kept teaching channel from
                                // plane z = 0, t = 0 and computes features from them together
                                // under sample index i.
                                if (recipe.IsColor)
                                {
                                    List<SVImage> im = new List<SVImage>();
                                    for (int l = 0; l < recipe.Samples[i].TeachingImage.Channels.Count; l++)
                                    {
                                        Image c = recipe.Samples[i].TeachingImage.Channels[l] as Image;
                                        // Leaves out any channel tagged as a probability channel,
                                        // whatever its position.
                                        if (c == null || c.Tags[ProbImageTag] == null)
                                        {
                                            im.Add(FENDEVOManagedInterface.ConvertToSVImage(
                                                c, 0, 0));
                                        }
                                    }
                                    learnedData.ComputeFeatures(
                                        im.ToArray(),
                                        i);
                                }
                                else
                                {
                                    // Without color mode only channel 0 is used. Extra channels
                                    // just trigger a dialog warning and are otherwise ignored.
                                    if( recipe.Samples[i].TeachingImage.Channels.Count > 1 ) {
                                        Msg.WarningWithDialog(
                                         @"Teaching image contains multiple channels, but Color Softmatching option is not selected. Only the first channel will be used for teaching.");
                                    }
                                    Image image = (Image)recipe.Samples[i].TeachingImage.Channels[0];
                                    // Teaching reads only the plane at z = 0, t = 0 of the sample
                                    // image.
                                    SVImage im =  FENDEVOManagedInterface.ConvertToSVImage(
                                        image, 0, 0);
                                    learnedData.ComputeFeatures(
                                        im,
                                        i);
                                }
                                cjob.Advance();
                                cjob.AbortThrow();
                            }
                            catch (Exception ex)
                            {
                                // Any failure while building features for one sample ends training
                                // with false. Classes and features gathered so far stay in the
                                // learned data.
                                Msg.Error("Error encountered during Teach: " + ex.Message);
                                return false;
                            }
                        }
                    }
                    // Checked after the set loop has created classes. Fewer than two classes stops
                    // training before Train is called.
                    int minClasses = 2;
                    if (learnedData.TotalClasses < minClasses)
                    {
                        Msg.Error(String.Format("Please define at least {0} classes.",
                            minClasses));
                        return false;
                    }


                    // Train the pixel classifier.
                    using (IJob cjob = controller.StartNestedJob(1, "Training"))
                    {
                        // The classifier type is set just before Train, replacing whatever the
                        // learned data held.
                        learnedData.ClassifierType = MachineLearningWrapper.ClassifierTypes.SoftMaxMinimalOrthantBoosting;
                        learnedData.Train();
                        learnedData.LowMemoryMode = false;
                    }

                    // Apply the results to the sample images.
                    using (IJob cjob = controller.StartNestedJob(
                        recipe.Samples.Length, "Applying classifier"))
                    {
                        // Runs the freshly trained classifier on each teaching sample, selecting
                        // channels the same way as during feature computation, so the label result
                        // appears on the teaching images.
                        for (int i = 0; i < recipe.Samples.Length; i++)
                        {
                            if (recipe.Samples[i] == null || recipe.Samples[i].Sets.Length == 0)
                                continue;
                            List<SVImage> im = new List<SVImage>();
                            if (recipe.IsColor)
                            {
                                for (int l = 0; l < recipe.Samples[i].TeachingImage.Channels.Count; l++)
                                {
                                    Image c = recipe.Samples[i].TeachingImage.Channels[l] as Image;
                                    if (c == null || c.Tags[ProbImageTag] == null)
                                    {
                                        im.Add(FENDEVOManagedInterface.ConvertToSVImage(
                                            c, 0, 0));
                                    }
                                }
                            }
                            else
                            {
                                Image image = (Image)recipe.Samples[i].TeachingImage.Channels[0];
                                im.Add(FENDEVOManagedInterface.ConvertToSVImage(
                                    image, 0, 0));
                            }

                            SVImage sviresult = new SVImage();
                            learnedData.Apply(im.ToArray(), sviresult);

                            Field field = (Field)recipe.Samples[i].TeachingImage;

                            // Color mode asks GetMask with -1 and grayscale mode with 0. The label
                            // image is written to plane z = 0, t = 0 of the returned mask.
                            int outputChannelIndex =
                                recipe.IsColor ? -1 : 0;
                            int channelsUsed = 0;
                            int z = 0;
                            int t = 0;
                            Image owner = ImagingUtility.GetMask(field, outputChannelIndex, ref channelsUsed,
                                true);
                            FENDEVOManagedInterface.ConvertFromSVImage(sviresult, owner, z, t);
                            cjob.Advance();
                            cjob.AbortThrow();
                        }
                    }

                    // ApplyPixelClassifierRecipe reads these indices later. With -1 it uses the
                    // whole field's range and channel 0 as the template for new probability
                    // channels; with 0 it ties the range to the first channel.
                    recipe.InputChannelIndex = (recipe.IsColor ? -1 : 0);
                    recipe.OutputChannelIndex = (recipe.IsColor ? -1 : 0);
                }
            }
            return true;
        }

        private static void disposePolygons(params List<List<SVPolygon>>[] lists)
        {
            // Disposes every polygon in every region list of every argument.
            foreach (var list in lists)
                foreach (var region in list)
                    foreach (var poly in region)
                        poly.Dispose();
        }

        private static SVPolygon convertRegionToPolygon(TeachingRegion region)
        {
            // Every polygon starts with label 1 and weight 1. Callers that need a class number
            // overwrite Label afterwards.
            return new SVPolygon()
            {
                Points = region.Points,
                IsClosed =  region.IsClosed,
                Label = 1,
                Weight = 1f
            };
        }

        /// <summary>
        /// Converts a TeachingImage into a list of Polygons for the PixelClassifier operator.
        /// </summary>
        internal static void getRegionsFromTeachingSample(PixelClassifierTeachingSample sample,
            out List<SVPolygon> regions)
        {
            // Always replaces the out list with a new one. Polygons are labelled by one-based set
            // index, so set 0 gets label 1 and set 2 gets label 3. A sample with no sets yields an
            // empty list.
            regions = new List<SVPolygon>();
            // For each set (class) of regions, add it to the list.
            for (int j = 0; j < sample.Sets.Length; j++)
            {
                foreach (var teachRegion in sample.Sets[j].Regions)
                {
                    var region = convertRegionToPolygon(teachRegion);
                    region.Label = j + 1;
                    regions.Add(region);
                }
            }
        }
    }
}
