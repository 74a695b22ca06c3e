/*
 * Computes per-object measurements for one Z/T frame of a field of view and publishes them to the
 * shared DataManager. Invoke checks the recipe, field and frame indices, labels the primary mask
 * into objects, tags the large enough ones, and stores the object array as the Objects output. It
 * then runs basic measurements per recipe category: morphology on a labeled mask, intensity on
 * cached native channel images, and external measurement operations. The morphology and intensity
 * steps put per-object input columns into a shared hashtable, which the external operations also
 * receive. Derived measurements are computed last from that table, so they must follow all basic
 * measurements. The labeled primary mask and the cached channel images are released in finally
 * blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Recipe;
using DravoNia.Utility;

using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI;


using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.MeasurementOperations;
using ValbeVio.SVMeasurement.WizarRecipes;
using DravoNia.Measurement;
using DravoNia.Measurement.FeatureCalculation;
using FENDEVO;

//The main function of this operation is to measurement data for objects.  
namespace ValbeVio.SVMeasurement.WizardRecipes
{
    /// <summary>
    /// To Calculate basic and derived measurements at an object level, i.e., Each object
    /// will get a bunch measurement data.
    /// </summary>
    /// 
    public class WizardMeasureOperationForObjects : WizardMeasureOperation
    {

        /// <summary>
        /// Static logger created once for the class and shared by every instance.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("WizardMeasureOperationForObjects");

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardMeasureOperationForObjects"/> class.
        /// 
        /// </summary>
        /// Input: MeasurementRecipe, FOV, Z,  T.
        /// Output: Objects.
        /// 
        public WizardMeasureOperationForObjects()
        {
            // Port names here are the keys Invoke reads from and writes to the operand dictionary,
            // so renaming one means changing the matching lookup as well; the trailing numbers
            // give port positions 0 to 4, inputs first and the single output last.
            AddInput("MeasurementRecipe", typeof(WizardMeasurementRecipe), 0);
            AddInput("FOV", typeof(DravoNia.Imaging.Field), 1);
            AddInput("Z", typeof(int), 2);
            AddInput("T", typeof(int), 3);
            AddOutput("Objects", typeof(DravoNia.Imaging.Feature[]), 4);
        }

        /// <summary>
        /// Execute the operation.
        /// Given the inputs: FOV, Recipe, SampleId, Z, T...,
        /// return the output Nuclei Features, which inlcudes all the measurement results for the given feature.
        /// </summary>
        /// <param name="operands"></param>
        /// <param name="manager">Ignored</param>
        /// 
        [Spec(2587), Spec(2592)]
        public override void Invoke(IDictionary operands, IModelManager manager)
        {
            // A null or empty operand dictionary is rejected before any entry is read.
            if (operands == null || operands.Count == 0)
            {
                throw new Exception("Missing inputs.");
            }

            // The as cast turns a null or wrongly typed recipe entry into null, so both cases give
            // the same error.
            WizardMeasurementRecipe measureRecipe = operands["MeasurementRecipe"] as WizardMeasurementRecipe;
            if (measureRecipe == null)
            {
                throw new Exception("No valid measurement recipe is provided.");
            }

            DravoNia.Imaging.Field fov = operands["FOV"] as DravoNia.Imaging.Field;
            if (fov == null)
            {
                throw new Exception("No valid FOV is provided.");
            }

            #region obtain the Z index and T index.
            // T and Z default to frame 0 when their operand is null. A supplied value must lie in
            // [0, BaseSpan) for T and [0, BaseDepth) for Z, so with BaseSpan 5 the accepted T
            // values are 0 through 4, and T = 5 throws.
            int t = 0;
            if (operands["T"] != null)
            {
                // The unboxing cast needs the operand to be a boxed int; a boxed value of any
                // other numeric type throws InvalidCastException here.
                int tArg = (int)operands["T"];
                if (tArg < 0 || tArg >= fov.BaseSpan)
                {
                    throw new Exception("Invalid T: " + tArg + ".");
                }

                t = tArg;
            }

            int z = 0;
            if (operands["Z"] != null)
            {
                int zArg = (int)operands["Z"];
                if (zArg < 0 || zArg >= fov.BaseDepth)
                {
                    throw new Exception("Invalid Z: " + zArg + ".");
                }

                z = zArg;
            }
            #endregion 


            #region Obtain Primary Mask and corresponding Primary Objects.

            //Obtain the primary mask, i.e., the output of the primary segmentation.
            Image primaryMsk = null;
            string primaryMaskChannelName = null;
            // The helper also reports the mask channel name through the ref argument, and that
            // name is later passed to GetPrimaryObjects.
            primaryMsk = GetPrimarMask(measureRecipe, fov, ref primaryMaskChannelName);
            if (primaryMsk == null)
            {
                throw new Exception("No primary mask available for measurement calculation.") ;
            }

            //Prepare primary object information (i.e., label, parent label, etc).
            int objectCount = 0;
            // The labeling step sets objectCount through the ref argument. An empty primary block
            // yields null and so ends in the exception below, not in the zero-count return.
            SVRowWiseImage labledPrimaryMask = CreateLabeledPrimaryMask(primaryMsk, z, t, ref objectCount,measureRecipe.Config.DoNotPartitionedSeg);
            if (labledPrimaryMask == null)
            {
                throw new Exception("Unable to create labeled primary mask.");
            }

            // Zero components end the operation without writing the Objects output and without
            // computing any measurement.
            if (objectCount == 0)
            {
                return;
            }

            // The primary objects are built from both the raw and the labeled mask. The set must
            // contain at least one non-null feature, otherwise the operation throws.
            Feature[] primaryObjSet = GetPrimaryObjects(fov, primaryMaskChannelName, primaryMsk, labledPrimaryMask, objectCount, measureRecipe.RoiSettings,true,
                z,t);
            if (primaryObjSet == null || primaryObjSet.FirstOrDefault(o => o != null) == null)
            {
                throw new Exception("Unable to obtain the primary object set.");
            }
         
            // Only features whose width and height both reach MinObjDimension get the
            // PrimaryObject tag. With MinObjDimension 5, a 4 by 10 object stays in the array but
            // is left untagged. This loop only ever sets the tag to true.
            foreach (Feature obj in primaryObjSet)
            {
                Feature o = obj as Feature;
                if (o != null && o.Width >= measureRecipe.Config.MinObjDimension
                    && o.Height >= measureRecipe.Config.MinObjDimension)
                {
                    o.Tags["PrimaryObject"] = true;
                }
            }
            // The output is stored before any measurement runs, so the operand dictionary already
            // holds the object array if a later step throws.
            operands["Objects"] = primaryObjSet;

			#endregion

            // Keyed by derived measurement object. The basic morphology and intensity steps fill
            // entries with per-object input columns, and CalculateDerivedMeasurements later reads
            // them by the same key, so the two calls must stay in this order.
            Hashtable forDerivedMeas = null;
			try
			{
                #region Calculate basic and derived measurements.
                forDerivedMeas = new Hashtable();
				CalculateBasicMeasurements(measureRecipe, fov, objectCount, labledPrimaryMask, primaryMsk, primaryObjSet, z, t, forDerivedMeas);
                CalculateDerivedMeasurements(objectCount, primaryObjSet, null, z, t, measureRecipe.Config.DerivedMeasurements, forDerivedMeas,fov.BaseSpan,fov.BaseDepth,fov.BaseRes);
                #endregion 

			}
			catch (ApplicationException)
			{
				// An ApplicationException from the measurement steps, such as a failed labeled
				// mask, is reported as a generic failure; other exceptions pass on through the
				// next handler.
				throw new Exception("Failed to calculate measurements.");
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				// Invoke owns the labeled primary mask. The category loop reuses it without
				// disposing it, so it is released only here.
				if (labledPrimaryMask != null)
				{
                    labledPrimaryMask.Dispose();
					
				}
			}
            
        }

        /// <summary>
        /// Calculate basic measurements for different categories
        /// </summary>
        /// <param name="measureRecipe"></param>
        /// <param name="fov"></param>
        /// <param name="objectCount"></param> 
        /// <param name="labledPrimaryMask"></param>
        /// <param name="primaryMask"></param>
        /// <param name="nucleiObjectSet"></param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        
        protected static void CalculateBasicMeasurements(WizardMeasurementRecipe measureRecipe, Field fov,
            int objectCount, SVRowWiseImage labledPrimaryMask, Image primaryMask, Feature[] primaryObjSet, int z, int t,
            Hashtable forDerivedMeas)
        {
            WizardMeasurementConfig config = measureRecipe.Config;
            // These three tables form a cache keyed by channel index and shared by all categories,
            // so each channel's native image is converted once per call. The finally block
            // disposes the row-wise table's images.
            Hashtable intensityImages = new Hashtable();
            Hashtable rowWiseIntensityImages = new Hashtable();
            Hashtable intensityImageNames = new Hashtable();
            try
            {
                // Categories are processed in recipe order. A null category, or one whose selected
                // feature count is zero, is skipped.
                for (int i = 0; i < config.Categories.Count; i++)
                {
                    WizardMeasurementCategory category = measureRecipe.Config.Categories[i];

                    if (category != null)
                    {
                        ArrayList toBeComputedFeatures = new ArrayList();


                        WizardMeasureOperation.GetAllSelectedFeaturesOfACategory(
                            config.Categories[i], ref toBeComputedFeatures);

                        if (config.Categories[i].SelectedFeatureCount != 0)
                        {
                            bool IsPrimaryMask = false; //is this the primary mask?
                            // A category measures on the primary mask only when both its mask
                            // index and its mask channel index match the primary ones. In that
                            // case the labeled primary mask is reused instead of building a new
                            // one.
                            if (category.MaskIndex == config.PrimaryMaskIndex && category.MaskChannelIndex == config.PrimaryMaskChannelIndex)
                            {
                                IsPrimaryMask = true;
                            }

                            //prepare the mask image (labeled mask compatible with nuclei features).
                            SVRowWiseImage labeledMask = null;

                            //normal mask
                            string maskName = String.Empty;
                            //mask channel image
                            string maskChannelName = String.Empty;

                            Image currentMask = null;

                            if (IsPrimaryMask)
                            {
                                labeledMask = labledPrimaryMask;
                                maskName = primaryMask.Name;
                                currentMask = primaryMask;
                            }
                            else
                            {
                                // A secondary mask that the field does not provide is skipped
                                // without error. A mask that exists but cannot be labeled throws
                                // below.
                                Image mask = ImagingUtility.GetMask(fov, category.MaskChannelIndex, category.MaskIndex);
                                if(mask == null)
                                {
                                    continue; //Not available.
                                }
                                
                                maskName = mask.Name;
                                currentMask = mask;

                                // The secondary mask is labeled against the primary labels, so its
                                // results can be indexed by the primary objects' labels in the
                                // same way as the primary mask's results.
                                labeledMask = CreateLabeledMask(labledPrimaryMask, mask, z, t, measureRecipe.Config.DoNotPartitionedSeg);
                            }

                            if (labeledMask == null)
                            {
                                // Thrown as ApplicationException so that Invoke reports it as a
                                // failed measurement calculation.
                                throw new ApplicationException("Failed to get labeled mask.");
                            }

                            // When no mask channel image is found, maskChannelName stays empty,
                            // and the morphology set name is then the mask name alone.
                            Image maskChannel = ImagingUtility.GetMaskChannel(fov, currentMask);
                           
                            if(maskChannel != null)
                            {
                                maskChannelName = maskChannel.Name;
                            }

                            #region Morphology measurements
                      
                            // Morphology needs only the labeled mask, so it runs once per
                            // category. The intensity measurements below run once for each
                            // intensity group's channel.
                            CalculateBasicMorphologyMeasurements(category.MorphologyGroup, fov, labeledMask,
                                maskName, maskChannelName, objectCount, primaryObjSet, z, t, 
                                measureRecipe.Config.DerivedMeasurements, forDerivedMeas);
                            #endregion

                            #region Intensity Measurements
                            //Calculate intensity measurements on different channels (different images)
                            for (int j = 0; j < category.IntensityGroups.Count; j++)
                            {
                                // The three cache tables are passed through, so a channel used by
                                // several groups or categories reuses the same native image.
                                CalculateBasicIntensityMeasurements(fov, category.IntensityGroups[j], labeledMask,
                                    maskName, intensityImages, rowWiseIntensityImages, intensityImageNames, 
                                    objectCount, primaryObjSet, z, t, 
                                    measureRecipe.Config.DerivedMeasurements, forDerivedMeas);
                            }
                            #endregion 

                            #region External Measurement Operations

                            //Calcualte derived operations on the source channel.
                            MeasureOpManager.ApplyMeasureOps(category.MeasurementOpGroup, fov, maskChannel, labeledMask, 
                                labledPrimaryMask, maskName, maskChannelName, objectCount, primaryObjSet, z, t,
                                measureRecipe.Config.DerivedMeasurements, forDerivedMeas);

                                //Calculate derived measurement operations on the result of the operation that 
                                //is applied on the source channel.
                            foreach (WizardMeasurementGroup mg in category.ExternalGroups)
                            {
                                // Each external group collects the operation of every selected
                                // measurement across its lists into one group. The group's parent
                                // is set from the category before the group runs on its own
                                // channel.
                                List<MeasureOp> ops = new List<MeasureOp>();
                                foreach (WizardMeasurementList ml in mg.MeasurementLists)
                                {
                                    foreach (WizardSingleMeasurement ell in ml.SelectedFeatures)
                                    {
                                        ops.Add(ell.Op);
                                    }
                                }

                                MeasureOpGroup measureOpGroup = new MeasureOpGroup(ops);
                                measureOpGroup.UpdateParentProprogate(category);

                                // A missing channel here throws a plain Exception, which Invoke
                                // rethrows as it is instead of turning it into the
                                // failed-measurements message.
                                Image channel = ImagingUtility.GetChannel(fov, mg.ChannelIndex);
                                if (channel == null)
                                {
                                    throw new Exception("Failed to get measurement channel.");
                                }

                                MeasureOpManager.ApplyMeasureOps(measureOpGroup, fov, channel, labeledMask, labledPrimaryMask,
                                    maskName, channel.Name, objectCount, primaryObjSet, z, t,
                                        measureRecipe.Config.DerivedMeasurements, forDerivedMeas);
                            }
                            #endregion

                            // Only a mask built for this category is disposed here; the labeled
                            // primary mask belongs to Invoke.
                            if (!IsPrimaryMask)
                            {
                                labeledMask.Dispose();
                            }
                        }
                    }
                }
            }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            finally
            {
                // Disposes every cached native channel image created during the call, whether the
                // loop finished or threw.
                foreach (SVRowWiseImage labeledMask in rowWiseIntensityImages.Values)
                {
                    if (labeledMask != null)
                    {
                        labeledMask.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Calculate basic morphology measurements.
        /// </summary>
        /// <param name="morphologyGroup"></param>
        /// <param name="fov"></param>
        /// <param name="labeledMask"></param>
        /// <param name="maskName"></param>
        /// <param name="maskChannelName"></param>
        /// <param name="objectCount"></param>
        /// <param name="primaryObjSet"></param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        protected static void CalculateBasicMorphologyMeasurements(
            WizardMeasurementGroup morphologyGroup, Field fov, SVRowWiseImage labeledMask,
            string maskName, string maskChannelName, int objectCount,
            Feature[] primaryObjSet, int z, int t,
            List<WizardDerivedMeasurement> derivedMeas, Hashtable forDerivedMeas)
        {
            // An empty selection leaves the data manager untouched and injects nothing for derived
            // measurements.
            ArrayList toBeComputedFeatures = new ArrayList();
            WizardMeasureOperation.GetAllSelectedFeaturesOfAGroup(morphologyGroup, ref toBeComputedFeatures);
            if (toBeComputedFeatures.Count <= 0)
            {
                return;
            }

			SVMeasurement.UpdateMeasurementNameMapping(fov, toBeComputedFeatures);
		    
            string setName = string.Empty;

			// The set name joins the mask channel name and the mask name with a hyphen, or uses
			// the mask name alone when no channel name is known. For channel C1 and mask M1 it is
			// C1-M1.
			if (maskChannelName.Equals(string.Empty))
			{
				setName = maskName;
			}
			else
			{
				setName = maskChannelName + "-" + maskName;
			}

            //The calculation manager.
            SVCellFeatureMgr featureMgr = new SVCellFeatureMgr(setName.Trim(), objectCount);
            // Both arrays run parallel to toBeComputedFeatures, so index i refers to the same
            // selected measurement in all three.
            OfcMeasure[] features = new OfcMeasure[toBeComputedFeatures.Count];
            string[] givenNames = new string[toBeComputedFeatures.Count];

            for (int i = 0; i < toBeComputedFeatures.Count; i++)
            {
                WizardMeasureInfo info = (WizardMeasureInfo)toBeComputedFeatures[i];
                features[i] = info.OfcMeasure;
                givenNames[i] = info.GivenName;
            }

            //Generate all the selected measurement features.
            featureMgr.SelectBasicFeatures(features);

            // A null name list ends the method before any calculation.
            string[] featureNames = featureMgr.GetSelectedFeatureNames();
            if (featureNames == null)
            {
                return;
            }

            // Index i of the returned names is paired with index i of the given names. Any given
            // name other than None replaces the calculated name at that position.
            for (int i=0; i < featureNames.Length; i++)
            {
                if (!givenNames[i].Equals("None")) featureNames[i] = givenNames[i];
            }

            // The calculation takes an array of intensity images. Morphology supplies one new
            // 8-bit image with the labeled mask's dimensions and disposes it right after the
            // calculation.
            FENDEVO.SVRowWiseImage tmp = new FENDEVO.SVRowWiseImage(labeledMask.Width, labeledMask.Height, 8);

            // Results are indexed by object label, then by frame position (0 here, for the single
            // frame), then by feature.
            double[,,] results = featureMgr.CalculateFeaturesForAllObjectsForTimeLapse(
                objectCount, labeledMask, new FENDEVO.SVRowWiseImage[] { tmp }, false);

            tmp.Dispose();
            // Rows are sized objectCount + 1 so that label values up to objectCount fit. Only rows
            // whose label belongs to a primary object are copied: with objectCount 3 and objects
            // labeled 1 and 3, rows 0 and 2 stay zero.
            double[,,] subResults = new double[objectCount + 1, 1, featureNames.Length];
            for (int i = 0; i < primaryObjSet.Length; i++)
            {
                int label = primaryObjSet[i].Label;
                for (int j = 0; j < toBeComputedFeatures.Count; j++)
                {
                    subResults[label, 0, j] = results[label, 0, j];
                }
            }

            // Sample IDs come from the primary objects, and the range covers only frame (z, t), so
            // each call adds one frame of values under these names.
            DataManager.Instance.AddSeries(featureNames,
                                DataManager.Instance.AcquireSampleIDs(primaryObjSet),
                                new ZTRange[] { DataManager.GetSingleFrameRange(z, t) }, subResults, true);


            //Measurement Category
            if (derivedMeas.Count > 0)
            {
                // Morphology inputs of a derived measurement are those with channel index -1 on
                // this category's mask and mask channel. Slot 0 feeds the first input and slot 1
                // the second, and one group can fill both.
                WizardMeasurementCategory category = morphologyGroup.Parent;
                foreach (WizardDerivedMeasurement dm in derivedMeas)
                {
                    if (dm.Measurement1 != null && dm.Measurement1.ChannelIndex == -1 &&
                        dm.Measurement1.MaskIndex == category.MaskIndex &&
                        dm.Measurement1.MaskChannelIndex == category.MaskChannelIndex)
                    {
                        WizardMeasurementUtil.InjectDerivedMeasData(objectCount, forDerivedMeas, toBeComputedFeatures, subResults,
                            dm, dm.Measurement1, 0);
                    }

                    if (dm.Measurement2 != null && dm.Measurement2.ChannelIndex == -1 &&
                        dm.Measurement2.MaskIndex == category.MaskIndex &&
                        dm.Measurement2.MaskChannelIndex == category.MaskChannelIndex)
                    {
                        WizardMeasurementUtil.InjectDerivedMeasData(objectCount, forDerivedMeas, toBeComputedFeatures, subResults,
                            dm, dm.Measurement2, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Get the SVRoWWise image for mask measurement.
        /// </summary>
        /// <param name="fov"></param>
        /// <param name="channelIndex"></param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        /// <param name="intensityImages"></param>
        /// <param name="rowWiseIntensityImages"></param>
        /// <param name="intensityImageNames"></param>
        /// <param name="channelImgName"></param>
        /// <returns></returns>
        protected static SVRowWiseImage getMeasChannelImage(Field fov, int channelIndex, int z, int t, Hashtable intensityImages, Hashtable rowWiseIntensityImages,
            Hashtable intensityImageNames, ref string channelImgName)
        {
            Image image = null;
            SVRowWiseImage svrwImage = null;
            
            // The name is cleared first, so a channel that cannot be found leaves the caller with
            // an empty name and a null image.
            channelImgName = string.Empty;

            // All three tables are filled together, and only after a successful conversion, so a
            // key in the row-wise table is also present in the other two. A failed conversion is
            // not cached and is attempted again on the next request.
            if (rowWiseIntensityImages.Contains(channelIndex))
            {
                image = intensityImages[channelIndex] as Image;
                svrwImage = rowWiseIntensityImages[channelIndex] as SVRowWiseImage;
                channelImgName = (string)intensityImageNames[channelIndex];
            }
            else
            {
                image = ImagingUtility.GetChannel(fov, channelIndex);
                if (image != null)
                {
                    channelImgName = image.Name;
                    svrwImage = MeasureOperation.GetNative(image, z, t, true);
                    if (svrwImage != null)
                    {
                        intensityImageNames.Add(channelIndex,channelImgName);
                        intensityImages.Add(channelIndex, image);
                        rowWiseIntensityImages.Add(channelIndex, svrwImage);
                    }
                }
            }
            return svrwImage;
        }

        /// <summary>
        /// Calculate basic intensity measurements for the given intensity image.
        /// 
        /// </summary>
        /// <param name="fov"></param>
        /// <param name="category"></param>
        /// <param name="fov"></param>
        /// <param name="intensityGroup"></param>
        /// <param name="labeledMask"></param>
        /// <param name="maskName"></param>
        /// <param name="objectCount"></param>
        /// <param name="primaryObjSet"></param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        protected static void CalculateBasicIntensityMeasurements(Field fov, 
            WizardMeasurementGroup intensityGroup, SVRowWiseImage labeledMask,
            string maskName, 
            Hashtable intensityImages,
            Hashtable rowWiseIntensityImages,
            Hashtable intensityImageNames,
            int objectCount,
            Feature[] primaryObjSet, int z, int t,
            List<WizardDerivedMeasurement> derivedMeas, Hashtable forDerivedMeas)
        {
            //Obtain a list of selected features.
            ArrayList toBeComputedFeatures = new ArrayList();
            WizardMeasureOperation.GetAllSelectedFeaturesOfAGroup(intensityGroup, ref toBeComputedFeatures);

            // With no selected features, nothing is stored or injected.
            if (toBeComputedFeatures.Count <= 0)
            {
                return; //No selected features.
            }

		    SVMeasurement.UpdateMeasurementNameMapping(fov, toBeComputedFeatures);
            //Get intensity image.
            string channelImgName = string.Empty;
            // A channel that is missing or cannot be converted ends the method without storing any
            // results.
            SVRowWiseImage svrwImage = getMeasChannelImage(fov, intensityGroup.ChannelIndex, z, t, intensityImages, 
                                rowWiseIntensityImages, intensityImageNames, ref channelImgName);

            if (svrwImage == null)
            {
                return; //No image available.
            }


            //Create the set name.
            string setName = channelImgName + "-" + maskName;
	  
            //The calculation manager.
            SVCellFeatureMgr featureMgr = new SVCellFeatureMgr(setName.Trim(), objectCount);
            // These are parallel arrays as in the morphology step: index i describes the same
            // selected measurement in each.
            OfcMeasure[] features = new OfcMeasure[toBeComputedFeatures.Count];
            string[] givenNames = new string[toBeComputedFeatures.Count];
            for (int i = 0; i < toBeComputedFeatures.Count; i++)
            {
                WizardMeasureInfo info = (WizardMeasureInfo)toBeComputedFeatures[i];
                features[i] = info.OfcMeasure;
                givenNames[i] = info.GivenName;
            }

            //Select the measurement features.
            featureMgr.SelectBasicFeatures(features);

            //Get the selected features.
            string[] featureNames = featureMgr.GetSelectedFeatureNames();
            if (featureNames == null)
            {
                return;
            }

            // A given name other than None replaces the calculated name at the same index.
            for (int i = 0; i < featureNames.Length; i++)
            {
                if (!givenNames[i].Equals("None")) featureNames[i] = givenNames[i];
            }


            //Calculate intensity features for all the objects.
            double[,,] results = featureMgr.CalculateFeaturesForAllObjectsForTimeLapse(objectCount, labeledMask, new FENDEVO.SVRowWiseImage[] { svrwImage }, false);

            //Compute the dominant measurement (Hue, Saturation, Lightness).
            Dictionary<string, int> dominantFeatureIndexes = null;
            // Dominant hue, saturation and lightness have no basic measure (OfcMeasure.Undef).
            // Their column indexes are recorded by name and their values filled in below, and a
            // column without a given name takes the measurement's own name.
            for (int i = 0; i < toBeComputedFeatures.Count; i++)
            {
                WizardMeasureInfo info = (WizardMeasureInfo)toBeComputedFeatures[i];
                if (info.OfcMeasure == OfcMeasure.Undef)
                {
                    if (new[] { "Dominant Hue", "Dominant Saturation", "Dominant Lightness" }.Contains(info.Name))
                    {
                        if (dominantFeatureIndexes == null) dominantFeatureIndexes = new Dictionary<string, int>();
                        dominantFeatureIndexes[info.Name] = i;

                        if (givenNames[i] == "None") featureNames[i] = info.Name;

                    }
                }
            }

            if (dominantFeatureIndexes != null)
            {
                // The mask index is found by matching the mask name against the field's masks. If
                // no mask has that name, the dominant columns keep the values returned by the
                // feature manager.
                int maskIndex = CollUtil.FindIndex(fov.Masks.Cast<Image>(), delegate(Image i) { return i.Name == maskName;});
                
                double dominantHue = 0.0;
                double dominantSat = 0.0;
                double dominantLight = 0.0;

                if (maskIndex != -1)
                {
                   
                    // Each object's values go into the row given by its label, in the column
                    // recorded for each selected dominant measurement.
                    for (int j = 0; j < primaryObjSet.Length; j++)
                    {
                        int label = primaryObjSet[j].Label;
                        HslCalc.ComputeDominant(primaryObjSet[j], maskIndex, out dominantHue, out dominantSat, out dominantLight);
                        if (dominantFeatureIndexes.ContainsKey("Dominant Hue")) results[label, 0, dominantFeatureIndexes["Dominant Hue"]] = dominantHue;
                        if (dominantFeatureIndexes.ContainsKey("Dominant Saturation")) results[label, 0, dominantFeatureIndexes["Dominant Saturation"]] = dominantSat;
                        if (dominantFeatureIndexes.ContainsKey("Dominant Lightness")) results[label, 0, dominantFeatureIndexes["Dominant Lightness"]] = dominantLight;                    
                    }
                }
            }

            // This is the same label-indexed copy as in the morphology step: unused labels stay
            // zero.
            double[,,] subResults = new double[objectCount + 1, 1, featureNames.Length];
            for (int i = 0; i < primaryObjSet.Length; i++)
            {
                int label = primaryObjSet[i].Label;
                for (int j = 0; j < toBeComputedFeatures.Count; j++)
                {
                    subResults[label, 0, j] = results[label, 0, j];
                }
            }

            //Update the datamanager.
            DataManager.Instance.AddSeries(featureNames,
                                DataManager.Instance.AcquireSampleIDs(primaryObjSet),
                                new ZTRange[] { DataManager.GetSingleFrameRange(z, t) }, subResults, true);

            if (derivedMeas.Count > 0 )
            {
                // Intensity inputs are matched on a non-negative channel index equal to this
                // group's channel, as well as on the category's mask and mask channel. This keeps
                // them apart from morphology inputs, which use channel index -1.
                WizardMeasurementCategory category = intensityGroup.Parent;
                foreach (WizardDerivedMeasurement dm in derivedMeas)
                {
                    if (dm.Measurement1 != null && dm.Measurement1.ChannelIndex >= 0 &&
                        dm.Measurement1.ChannelIndex == intensityGroup.ChannelIndex &&
                        dm.Measurement1.MaskIndex == category.MaskIndex &&
                        dm.Measurement1.MaskChannelIndex == category.MaskChannelIndex)
                    {
                        WizardMeasurementUtil.InjectDerivedMeasData(objectCount, forDerivedMeas, toBeComputedFeatures, subResults,
                            dm, dm.Measurement1,0);
                    }

                    if (dm.Measurement2 != null && dm.Measurement2.ChannelIndex >= 0 &&
                        dm.Measurement2.ChannelIndex == intensityGroup.ChannelIndex &&
                        dm.Measurement2.MaskIndex == category.MaskIndex &&
                        dm.Measurement2.MaskChannelIndex == category.MaskChannelIndex)
                    {
                        WizardMeasurementUtil.InjectDerivedMeasData(objectCount, forDerivedMeas, toBeComputedFeatures, subResults,
                            dm, dm.Measurement2,1);
                    }
                }
            }
        }

        /// <summary>
        /// To calculate derived measurements.
        /// </summary>
        /// <param name="objectCount"></param>
        /// <param name="primaryObjSet"></param>
        /// <param name="trackPts">Used for calculating measurements on object coordinate system.</param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        /// <param name="derivedMeas"></param>
        /// <param name="baseSpan"></param>
        /// <param name="baseDepth"></param>
        /// <param name="res"></param>
        protected static void CalculateDerivedMeasurements(int objectCount,
            Feature[] primaryObjSet, Feature[] trackPts, int z, int t,
           List<WizardDerivedMeasurement> derivedMeas, Hashtable forDerivedMeas, int baseSpan, int baseDepth, FourRes res)
        {

            // Nothing is stored when the recipe has no derived measurements.
            if (derivedMeas == null || derivedMeas.Count <= 0)
            {
                return;
            }


            int[] ids = DataManager.Instance.AcquireSampleIDs(primaryObjSet);
            // Rows are sized by the number of primary objects plus one, and column i holds derived
            // measurement i under its recipe name.
            double[,,] results = new double[primaryObjSet.Length + 1, 1, derivedMeas.Count];
            string[] derivedNames = new string[derivedMeas.Count];

            for (int i = 0; i < derivedMeas.Count; i++)
            {
                derivedNames[i] = derivedMeas[i].Name;
                // Entries come from the basic steps. A derived measurement with no entry keeps a
                // zero column but is still stored.
                double[][] inputMeas = forDerivedMeas[derivedMeas[i]] as double[][];
                if (inputMeas != null)
                {
                    double[] values = null;

                    // A one-input measurement needs a non-empty first slot. Any other measurement
                    // needs both slots non-empty and of equal length; otherwise its column stays
                    // zero.
                    if (derivedMeas[i].NumOfRequiredInputMeasurements == 1)
                    {
                        if (inputMeas[0] != null && inputMeas[0].Length > 0)
                        {
                            values = CalculateDerivedWithOneInput(derivedMeas[i], inputMeas[0],res);
                        }
                    }
                    else
                    {
                        if (inputMeas[0] != null && inputMeas[1] != null &&
                            inputMeas[0].Length > 0 && inputMeas[0].Length == inputMeas[1].Length)
                        {
                            values = CalculateDerivedWithTwoInputs(
                                derivedMeas[i], inputMeas[0], inputMeas[1],
                                t, z,ids,true,
                                baseSpan, baseDepth, res);                                                 
                        }
                    }

                    if (values != null)
                    {
                        // Values are copied by position starting at index 1, not by label. With 3
                        // objects and 4 values, rows 1 to 3 receive values[1] to values[3], and
                        // Math.Min stops at whichever array is shorter.
                        for (int j = 0; j < Math.Min(values.Length - 1, primaryObjSet.Length); j++)
                        {
                            results[j + 1, 0, i] = values[j + 1];
                        }
                    }
                }
            }

            // All derived columns are stored together for frame (z, t) under the primary objects'
            // sample IDs.
            DataManager.Instance.AddSeries(derivedNames, ids,
                                    new ZTRange[] { DataManager.GetSingleFrameRange(z, t) }, results, true);
        }

        /// <summary>
        /// Create labeled primary mask.
        /// </summary>
        /// <param name="z"></param>
        /// <param name="primaryMsk"></param>
        /// <returns></returns>
        protected static SVRowWiseImage CreateLabeledPrimaryMask(Image primaryMsk, int z, int t, ref int objectCount, bool prePartitionedSeg)
        {

            if (primaryMsk == null)
            {
                return null;
            }

            int derivedMaskT = 0;
            int derivedMaskZ = 0;
            // A mask tagged DerivedMask is checked for emptiness at frame (0, 0); any other mask
            // is checked at the requested (z, t). Labeling below uses (z, t) in both cases.
            if (primaryMsk.Tags["DerivedMask"] == null)
            {
                derivedMaskT = t; 
                derivedMaskZ = z;
            }

            // An empty block returns null, which Invoke treats as a failure rather than as zero
            // objects.
            if (primaryMsk.IsEmptyBlock(derivedMaskZ, derivedMaskT))
            {
                return null;
            }

            SVConnComponentsResult components = null;
            SVRowWiseImage labeledMask = null;

            if (MainGUI.Settings.IsXLVersion) // In case of XL version image don't have that much contiguous memory
            {
                MaskConversion.LabelObjectMaskXL(primaryMsk, z, t, ref components, ref labeledMask);
            }
            else
            {
                MaskConversion.LabelObjectMask(primaryMsk, z, t, ref components, ref labeledMask);
            }


            // objectCount comes from the connected components, even when the pre-partitioned
            // branch below returns a different image.
            objectCount = components.NumCC;

            // With pre-partitioned segmentation, the freshly labeled image is disposed, and the
            // mask frame itself is converted and returned.
            if (prePartitionedSeg)
            {
                 if (labeledMask != null)
                 {
                     labeledMask.Dispose();
                 }
                 return FENDEVOManagedInterface.ConvertToSVRowWiseImage(primaryMsk, z, t);   // in case of prepartitioned Object segmentation has to be used for measurement
            }
            else
            {
                return labeledMask;
            }
        }

        /// <summary>
        /// Create labeled mask.
        /// </summary>
        /// <param name="labeledPrimaryMsk"></param>
        /// <param name="mask"></param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        protected static SVRowWiseImage CreateLabeledMask(SVRowWiseImage labeledPrimaryMask, Image mask, int z, int t, bool prePartitionedSeg)
        {
            // A missing or empty mask returns null, which the caller turns into an
            // ApplicationException.
            if (mask == null || mask.IsEmptyBlock(z, t))
            {
                return null;
            }

            

            // The caller owns the returned image. In the pre-partitioned case it is this
            // conversion, returned without partitioning against the primary labels.
            SVRowWiseImage maskToMeasureSegData = FENDEVOManagedInterface.ConvertToSVRowWiseImage(mask, z, t);
            if (prePartitionedSeg == true)
            {
                return maskToMeasureSegData;
            }


            const int border = 8;

            // The 16-bit output receives labels from partitioning the mask against the labeled
            // primary mask with the border constant above. The using block releases the
            // intermediate partitioned image.
            SVRowWiseImage labeledMask = new SVRowWiseImage(mask.Width, mask.Height, 16);

            using (SVRowWiseImage partitioned = new SVRowWiseImage(mask.Width, mask.Height, 16))
            {
                // On failure, both images allocated here are disposed before null is returned.
                if (AlgInterface_m.SVCellAlgInterfaceWrapper.AZOIPartition(labeledPrimaryMask, maskToMeasureSegData, border, partitioned, labeledMask) == false)
                {
                    maskToMeasureSegData.Dispose();
                    labeledMask.Dispose();
                    return null;
                }
            }

            // The converted mask is only an input to partitioning, so it is released once labeling
            // succeeds.
            maskToMeasureSegData.Dispose();

            return labeledMask;
        }

    }

    /// <summary>
    /// Soft Tracking Measurement Parameters
    /// </summary>
    [Serializable]
    public class SoftTrackingMeasurementParams
    {
        /// <summary>
        /// The Serializable attribute lets the runtime's serializers persist the values of these
        /// auto-properties.
        /// </summary>
        public int DiffusionWindowSize
        {
            get;
            set;
        }

        public int RefDirectionAngle
        {
            get;
            set;
        }
        public int OutsideRingRadius
        {
            get;
            set;
        }
        public int TrackPointRadius
        {
            get;
            set;
        }

        public int FirstIntensityChannelIdx
        {
            get;
            set;
        }
        public int SecondIntensityChannelIdx
        {
            get;
            set;
        }

        /// <summary>
        /// The defaults give two distinct intensity channels, 0 and 1, and equal ring and track
        /// point radii of 3.
        /// </summary>
        public SoftTrackingMeasurementParams()
        {
            DiffusionWindowSize = 10;
            RefDirectionAngle = 0;
            OutsideRingRadius = 3;
            TrackPointRadius = 3;
            FirstIntensityChannelIdx = 0;
            SecondIntensityChannelIdx = 1;
        }

    }
}
