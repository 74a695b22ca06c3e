/*
 * Runs one measurement recipe on a single Z/T frame of a field. It checks the inputs, labels the
 * connected objects of the primary mask, splits every other mask by those labels, and computes
 * per-object basic features for each mask and channel pair. It then computes derived and
 * inter-mask measurements from those basic features. Invoke drives the whole path, and the helpers
 * pass data through Hashtables keyed by configured mask name, with feature tables keyed
 * "channel-mask". Each feature table has one row per position in the primary object array,
 * starting at row 1, so row 0 stays zero. Results go to DataManager as series, and the primary
 * objects are written back into the operands under "Objects".
 */
using System;
using System.Collections;
using DravoNia.Modeling.Documentation;
using FENDEVO;
using DravoNia.Imaging;
using System.Collections.Generic;
using DravoNia.Utility;
using DravoNia.Measurement.FeatureCalculation;
using System.Linq;
using ValbeVio.MainGUI;
using System.Windows.Forms;
using AlgInterface_m;
using ValbeVio.MainGUI.Utility;
using DravoNia.Modeling;

namespace ValbeVio.SVMeasurement.Recipes
{
    /// <summary>
    /// A single shared instance, built by the Lazy wrapper on the first read of Instance; the
    /// private constructor stops other code from creating more.
    /// </summary>
    public class SingleFrameMeasureOperation : MeasureOperation
    {
        internal static DravoNia.Utility.LogMessenger Msg = new DravoNia.Utility.LogMessenger("SingleFrameMeasureOperation");

        private static readonly Lazy<SingleFrameMeasureOperation> lazy =
            new Lazy<SingleFrameMeasureOperation>(() => new SingleFrameMeasureOperation());

        public static SingleFrameMeasureOperation Instance { get { return lazy.Value; } }
        
        /// <summary>
        /// Declares the operand names and slots that Invoke reads back by name, so renaming an
        /// input here needs the matching change in Invoke.
        /// </summary>
        private SingleFrameMeasureOperation()
        {
            this.id = Guid.NewGuid();

            this.AddInput("MeasurementRecipe", typeof(NewMeasurementRecipe), 0);
            this.AddInput("FOV", typeof(DravoNia.Imaging.Field), 1);
            this.AddInput("Z", typeof(int), 2);
            this.AddInput("T", typeof(int), 3);
            this.AddOutput("Objects", typeof(Feature[]), 4);
        }
        
        /// <summary>
        /// Checks the recipe, FOV, T, Z and selected feature count in that order, and throws a
        /// plain Exception at the first failure. A frame with no primary objects returns without
        /// writing "Objects". Otherwise "Objects" is written before any feature work, so it stays
        /// set even when feature calculation stops early.
        /// </summary>
        public override void Invoke(System.Collections.IDictionary operands, DravoNia.Modeling.IModelManager manager)
        {
            if (operands == null || operands.Count == 0)
            {
                throw new Exception("Missing inputs.");
            }

            NewMeasurementRecipe measureRecipe = operands["MeasurementRecipe"] as NewMeasurementRecipe;
            if (measureRecipe == null)
            {
                throw new Exception("No valid measurement recipe is provided.");
            }

            DravoNia.Imaging.Field fov = operands["FOV"] as DravoNia.Imaging.Field;
            if (fov == null)
            {
                throw new Exception("No valid FOV is provided.");
            }

            // A null T means frame 0; otherwise T must lie in [0, BaseSpan). With BaseSpan 10, T 9
            // is accepted and T 10 throws. The unboxing cast throws if the operand is not a boxed
            // int.
            int t = 0;
            if (operands["T"] != null)
            {
                int tOp = (int)operands["T"];

                if (tOp < 0 || tOp >= fov.BaseSpan)
                {
                    throw new Exception("Invalid T: " + tOp + ".");
                }

                t = tOp;
            }
            
            // Same rule for Z against BaseDepth: with BaseDepth 5, Z may be 0 to 4.
            int z = 0;
            if (operands["Z"] != null)
            {
                int zOp = (int)operands["Z"];
                if (zOp < 0 || zOp >= fov.BaseDepth)
                {
                    throw new Exception("Invalid Z: " + zOp + ".");
                }

                z = zOp;
            }

            if (measureRecipe.Template.Config.SelectedSupportedFeatureCount <= 0)
            {
                throw new Exception("No measurement to calculate.");
            }

            // The pair list feeds both the feature-list and mask lookups and is iterated again in
            // CalculateBasicFeatures, so it sets which masks and channels are measured.
            System.Collections.ArrayList uniqueMskChannelPairs = GetUniqueMaskChannelPairs(measureRecipe, fov);
            System.Collections.Hashtable featureLists = GetFeatureLists(measureRecipe, uniqueMskChannelPairs);
            if (featureLists == null)
            {
                throw new Exception("No measurements to calculate.");
            }

            // Masks are fetched only for the single point range at z and t.
            System.Collections.Hashtable masks = GetAllMasks(fov, measureRecipe, uniqueMskChannelPairs, ZTRange.GetPointRange(z, t));
            if (masks == null || masks.Count == 0)
            {
                throw new Exception("No mask available for measurement calculation.");
            }

            Image primaryMask = null;
            string primaryMaskName = null;
            // primaryMaskName is filled through ref and is the key used later to find the primary
            // label image among the labeled masks.
            primaryMask = GetPrimarMask(measureRecipe, fov, masks, ref primaryMaskName);

            if (primaryMask == null)
            {
                throw new Exception("No primary mask available for measurement calculation.");
            }

            int primaryObjsCnt = 0;
            System.Collections.Hashtable uniqueLabeledMaskNames = new System.Collections.Hashtable();
            // Must come after the primary mask is known, because every other mask is split against
            // the primary label image. primaryObjsCnt receives the primary connected-component
            // count.
            Hashtable labeledMasks = CreateLabeledMasks(primaryMask, primaryMaskName, masks, z, t, measureRecipe.DoNotPartitionSeg, ref uniqueLabeledMaskNames, ref primaryObjsCnt);
            if (labeledMasks == null)
            {
                throw new Exception("Unable to create labeled masks.");
            }

            // An empty primary frame gives an empty table and a zero count, which ends the
            // operation quietly instead of throwing.
            if (primaryObjsCnt == 0 || labeledMasks.Count == 0)
            {
                return;
            }

            // The primary label image is looked up under the same key CreateLabeledMasks stored it
            // with.
            Feature[] primaryObjects = GetPrimaryObjects(fov, primaryMaskName, primaryMask, (SVRowWiseImage)labeledMasks[primaryMaskName], primaryObjsCnt, measureRecipe.RoiSettings, true, false, z, t);
            if (primaryObjects == null)
            {
                throw new Exception("Unable to obtain the primary object set.");
            }

            // Objects smaller than MinObjectDimension in width or height stay in the array but get
            // no PrimaryObject tag. With a minimum of 5, a 10 by 4 object is left untagged.
            foreach (Feature f in primaryObjects)
            {
                if (f.Width >= measureRecipe.MinObjectDimension && f.Height >= measureRecipe.MinObjectDimension)
                {
                    f.Tags["PrimaryObject"] = true;
                }
            }

            operands["Objects"] = primaryObjects;

            Hashtable features = null;
            // Label images are needed only for basic features, so the finally block disposes them
            // even if the calculation throws. The later steps read only the computed tables and
            // the original masks.
            try
            {
                features = CalculateBasicFeatures(measureRecipe, fov, uniqueMskChannelPairs, primaryObjsCnt, featureLists, labeledMasks, uniqueLabeledMaskNames, primaryObjects, z, t);
            }
            finally
            {
                foreach (object o in labeledMasks.Values)
                {
                    SVRowWiseImage predef = o as SVRowWiseImage;
                    if (predef != null)
                    {
                        predef.Dispose();
                    }
                }
            }

            // Null means basic features were abandoned (missing list, label image, channel or
            // feature names, or a cancelled dialog), so the derived and inter-mask steps are
            // skipped.
            if (features == null)
            {
                return;
            }

            // Both later steps read columns from the basic tables held in features, using the same
            // "channel-mask" keys.
            CalculateDerivedMeasurements(measureRecipe, fov, masks, featureLists, features, uniqueLabeledMaskNames, primaryObjects, z, t);
            CalculateInterMaskMeasurements(measureRecipe, fov, masks, featureLists, features, uniqueLabeledMaskNames, primaryObjects, z, t);
            CalcBoosted(measureRecipe, primaryObjects);
        }

        /// <summary>
        /// For each mask and channel pair, computes the selected basic features on the label image
        /// over the channel's native frame. It reorders the rows to follow primaryObjSet, stores
        /// the table under "channel-mask" and adds it to DataManager. Returns null when a pair
        /// lacks a feature list, label image or feature names, or when the user declines a missing
        /// channel. Series already added for earlier pairs stay in DataManager.
        /// </summary>
        protected static System.Collections.Hashtable CalculateBasicFeatures(
            NewMeasurementRecipe measureRecipe,
            DravoNia.Imaging.Field fov,
            System.Collections.ArrayList uniqueMaskChannelPairs,
            int objectCount,
            System.Collections.Hashtable featureLists,
            System.Collections.Hashtable labeledMasks,
            System.Collections.Hashtable labeledMaskNames,
            Feature[] primaryObjSet,
            int z, int t)
        {
            Hashtable features = new Hashtable();
        
            foreach (MaskAndChannelPair pair in uniqueMaskChannelPairs)
            {
                System.Collections.ArrayList flist = featureLists[pair.ConfigMaskName] as System.Collections.ArrayList;
                if (flist == null || flist.Count == 0)
                {
                    return null;
                }

                SVRowWiseImage lMask = labeledMasks[pair.ConfigMaskName] as SVRowWiseImage;
                if (lMask == null)
                {
                    return null;
                }

                // The channel is searched by name among both channels and masks of the field, and
                // the first match is used.
                Image[] channelsAnMasks = fov.ChannelsAndMasks;
                Image ch = channelsAnMasks.FirstOrDefault(i => i.Name == pair.ChannelImgName);
                if (ch == null)
                {
                    // With several pairs, OK skips only this channel. Cancel, or OK when this is
                    // the only pair, returns null and stops all feature calculation. The dialog
                    // blocks until answered, and the main form is refreshed after it closes.
                    DialogResult r = System.Windows.Forms.MessageBox.Show(string.Format("\"{0}\" requires a channel named \"{1}\".\nThe available channels are: {2}.\n\n{3}", 
                                                measureRecipe.Name, 
                                                pair.ChannelImgName, 
                                                StringUtil.FormatList(fov.Channels, ", ", "\"{0}\"", typeof(Image).GetProperty("Name")), 
                                                uniqueMaskChannelPairs.Count == 1 ? "No measurements calculated." : "Skip measurements on this channel?"),
                                               "Missing Input",
                                               MessageBoxButtons.OKCancel,
                                               MessageBoxIcon.Asterisk);
                    ValbeVio.MainGUI.MainForm.Instance.Refresh();
                    if (r == DialogResult.OK && uniqueMaskChannelPairs.Count > 1)
                    {
                        continue;
                    }

                    return null;
                }

                // An empty channel frame produces no table for this pair. The derived and
                // inter-mask steps then find null data for its key and skip it.
                if (ch.IsEmptyBlock(z, t))
                {
                    continue;
                }

                string lblMaskName = (string)labeledMaskNames[pair.ConfigMaskName];
                // The table name joins the channel name with the mask's image name recorded in
                // labeledMaskNames, not with its configured key.
                string tableName = ch.Name + "-" + lblMaskName;
        
                SVCellFeatureMgr mgr = new SVCellFeatureMgr(tableName, objectCount);

                // Features are taken in flist order. The copy loop below and the column searches
                // in the later methods rely on that same position order.
                OfcMeasure[] selectedFeatures = new OfcMeasure[flist.Count];
                for (int i = 0; i < flist.Count; i++)
                {
                    MeasureInfo info = (MeasureInfo)flist[i];
                    selectedFeatures[i] = info.OfcMeasure;
                }

                mgr.SelectBasicFeatures(selectedFeatures);
                string[] featureNames = mgr.GetSelectedFeatureNames();
                if (featureNames == null)
                {
                    return null;
                }

                double[,,] data = null;

                // The native channel image is disposed in finally, whether or not the calculation
                // succeeds.
                SVRowWiseImage nativeImg = GetNative(ch, z, t, true);
                try
                {
                    data = mgr.CalculateFeaturesForAllObjectsForTimeLapse(objectCount, lMask, new SVRowWiseImage[] { nativeImg }, pair.IsBoundaryMask);
                }
                finally
                {
                    if (nativeImg != null)
                    {
                        nativeImg.Dispose();
                    }
                }

                // Rows are indexed by position in primaryObjSet starting at 1, not by label. If
                // primaryObjSet[0].Label is 7, row 1 receives data[7,0,*]. Row 0 is never written.
                double[,,] dataToReturn = new double[objectCount + 1, 1, featureNames.Length];
                for (int i = 1; i <= primaryObjSet.Length; i++)
                {
                    int l = primaryObjSet[i - 1].Label;
                    for (int j = 0; j < flist.Count; j++)
                    {
                        dataToReturn[i, 0, j] = data[l, 0, j];
                    }
                }

                if (dataToReturn != null)
                {
                    // For channel C1 and mask M1 the key is "C1-M1". CalculateDerivedMeasurements
                    // and CalculateInterMaskMeasurements rebuild keys in the same format to find
                    // this table.
                    features[pair.ChannelImgName + "-" + pair.ConfigMaskName] = dataToReturn;
                    DataManager.Instance.AddSeries(featureNames, DataManager.Instance.AcquireSampleIDs(primaryObjSet), new ZTRange[] { DataManager.GetSingleFrameRange(z, t) }, dataToReturn, true);
                }
            }

            return features;
        }
        
        /// <summary>
        /// Labels the connected objects of the primary mask, then builds one label image for each
        /// other non-empty mask, keyed by the mask's key in masks. It records each mask's image
        /// name in labeledMaskNames, and objectCount receives the number of primary components.
        /// Returns null on missing arguments or a failed split. Returns an empty table when the
        /// primary frame is empty, leaving objectCount unchanged.
        /// </summary>
        protected static Hashtable CreateLabeledMasks(
            Image primaryMsk, 
            string primaryMaskName, 
            Hashtable masks, 
            int z, int t, 
            bool prePartitionedSeg, 
            ref Hashtable labeledMaskNames, 
            ref int objectCount)
        {
            if (primaryMsk == null || primaryMaskName == null || primaryMaskName == string.Empty || masks == null || masks.Count == 0)
            {
                return null;
            }

            Hashtable labeledMasks = new Hashtable(masks.Count);
            SVRowWiseImage primaryMaskNative = null;
            
            // A mask tagged DerivedMask is checked for emptiness at frame (0,0); any other mask is
            // checked at the requested z and t.
            int derivedT = 0;
            int derivedZ = 0;
            if (primaryMsk.Tags["DerivedMask"] == null)
            {
                derivedT = t;
                derivedZ = z;
            }
            if (primaryMsk.IsEmptyBlock(derivedZ, derivedT))
            {
                return labeledMasks;
            }
            
            SVConnComponentsResult primaryCCRst = null;
            SVRowWiseImage primaryCCLblMsk = null;
            MaskConversion.LabelObjectMask(primaryMsk, z, t, ref primaryCCRst, ref primaryCCLblMsk);
            labeledMasks[primaryMaskName] = primaryCCLblMsk;
            labeledMaskNames[primaryMaskName] = primaryMsk.Name;

            // The component count sets the number of rows the basic feature tables are sized for.
            objectCount = primaryCCRst.NumCC;

            int red8 = 8;

            foreach (DictionaryEntry item in masks)
            {
                // The primary mask is already labeled above, so it is skipped here.
                if (item.Key.ToString().Equals(primaryMaskName))
                {
                    continue;
                }

                Image maskImg = item.Value as Image;

                derivedT = 0;
                derivedZ = 0;
                if (maskImg.Tags["DerivedMask"] == null)
                {
                    derivedT = t;
                    derivedZ = z;
                }
                // Reset on each pass, so an empty mask leaves this null and gets no entry in
                // either table.
                primaryMaskNative = null;
                if (!maskImg.IsEmptyBlock(derivedZ, derivedT))
                {
                    primaryMaskNative = FENDEVOManagedInterface.ConvertToSVRowWiseImage(maskImg, z, t);
                }
                if (primaryMaskNative != null)
                {
                    // With pre-partitioned segmentation, the mask's own pixel values are kept as
                    // its labels and the native image is stored as is; Invoke disposes it later.
                    // Otherwise it is split against the primary label image into a new 16-bit
                    // label image. The temporary and native images are then disposed once the
                    // result is stored.
                    if (prePartitionedSeg)
                    {
                        labeledMasks[item.Key.ToString()] = primaryMaskNative;
                        labeledMaskNames[item.Key.ToString()] = maskImg.Name;
                    }
                    else
                    {
                        SVRowWiseImage secondaryCCLblMask = new SVRowWiseImage(maskImg.Width, maskImg.Height, 16);
                        SVRowWiseImage tmpLbImg = new SVRowWiseImage(maskImg.Width, maskImg.Height, 16);
                        
                        // A failed split returns null, which makes Invoke throw.
                        if (!SVCellAlgInterfaceWrapper.AZOIPartition(primaryCCLblMsk, primaryMaskNative, red8, tmpLbImg, secondaryCCLblMask))
                        {
                            return null;
                        }
                        else
                        {
                            labeledMasks[item.Key.ToString()] = secondaryCCLblMask;
                            labeledMaskNames[item.Key.ToString()] = maskImg.Name;
                            tmpLbImg.Dispose();
                            primaryMaskNative.Dispose();
                        }
                    }
                }
            }

            return labeledMasks;
        }

        /// <summary>
        /// Handles each category with inter-mask features whose two masks are both present and
        /// mapped to channels. It combines one basic-feature column of mask 1 with one of mask 2
        /// for each primary object, for every pairing of a mask 1 channel with a mask 2 channel.
        /// Two and three mapped channels give six combinations. Returns false only for a null
        /// recipe.
        /// </summary>
        protected static bool CalculateInterMaskMeasurements(
            NewMeasurementRecipe measureRecipe, 
            DravoNia.Imaging.Field fov, 
            Hashtable masks, 
            Hashtable featureLists, 
            Hashtable featureData, 
            Hashtable labeledMaskNames, 
            Feature[] primaryObjSet, int z, int t)
        {
            if (measureRecipe == null)
            {
                return false;
            }

            foreach (MeasurementCategory category in measureRecipe.Template.Config.Categories)
            {
                System.Collections.ArrayList interMaskFeatures = new System.Collections.ArrayList();
                MeasureOperation.GetAllInterMaskFeaturesOfACategory(category, ref interMaskFeatures);

                if (interMaskFeatures.Count <= 0 || !masks.ContainsKey(category.Mask1Name) || !masks.ContainsKey(category.Mask2Name))
                {
                    continue;
                }

                System.Collections.ArrayList maskOnechannelImgNames = measureRecipe.ChannelMapping[category.Mask1Name] as System.Collections.ArrayList;
                System.Collections.ArrayList maskTwochannelImgNames = measureRecipe.ChannelMapping[category.Mask2Name] as System.Collections.ArrayList;
                if (maskOnechannelImgNames == null || maskOnechannelImgNames.Count == 0
                    || maskTwochannelImgNames == null || maskTwochannelImgNames.Count == 0)
                {
                    continue;
                }

                foreach (string channel1ImgName in maskOnechannelImgNames)
                {
                    foreach (string channel2ImgName in maskTwochannelImgNames)
                    {
                        System.Collections.ArrayList maskOneFeatureList = featureLists[category.Mask1Name] as System.Collections.ArrayList;
                        System.Collections.ArrayList maskTwoFeatureList = featureLists[category.Mask2Name] as System.Collections.ArrayList;

                        // Tables are found by the "channel-mask" key. A combination whose table is
                        // missing, because the channel was skipped or its frame was empty, is
                        // passed over.
                        double[,,] mask1Data = featureData[channel1ImgName + "-" + category.Mask1Name] as double[,,];
                        double[,,] mask2Data = featureData[channel2ImgName + "-" + category.Mask2Name] as double[,,];

                        if (mask1Data != null && mask2Data != null)
                        {
                            double[,,] primaryObjectMeasureMents = new double[primaryObjSet.Length + 1, 1, interMaskFeatures.Count];
                            string[] modifiedNames = new string[interMaskFeatures.Count];
                            
                            for (int i = 0; i < interMaskFeatures.Count; i++)
                            {
                                SingleMeasurement m = (SingleMeasurement)interMaskFeatures[i];
                                OfcMeasure mask1Feature = SVCellFeatureMgr.GetFeatureType(m.Feature1);
                                OfcMeasure mask2Feature = SVCellFeatureMgr.GetFeatureType(m.Feature2);

                                // The column index is the first position in the mask's feature
                                // list whose enum matches. If nothing matches, it stays 0 and the
                                // first column is used.
                                int index1 = 0;
                                int c = 0;
                                foreach (MeasureInfo info in maskOneFeatureList)
                                {
                                    if (info.OfcMeasure == mask1Feature)
                                    {
                                        index1 = c;
                                        break;
                                    }
                                    c++;
                                }

                                int index2 = 0;
                                c = 0;
                                foreach (MeasureInfo info in maskTwoFeatureList)
                                {
                                    if (info.OfcMeasure == mask2Feature)
                                    {
                                        index2 = c;
                                        break;
                                    }
                                    c++;
                                }

                                // Series names use the masks' image names recorded by
                                // CreateLabeledMasks, not their configured keys.
                                string maskOneName = (string)labeledMaskNames[category.Mask1Name];
                                string maskTwoName = (string)labeledMaskNames[category.Mask2Name];
                                modifiedNames[i] = SVCellFeatureMgr.GetInterMaskFeatureName(channel1ImgName, channel2ImgName, maskOneName, maskTwoName, mask1Feature, mask2Feature, m.Operation);

                                // Rows 1 to N follow the same primary object order as the basic
                                // tables, so row j of both inputs refers to the same object.
                                for (int j = 1; j <= primaryObjSet.Length; j++)
                                {
                                    primaryObjectMeasureMents[j, 0, i] = SVCellFeatureMgr.CalculateInterMaskFeature(mask1Data[j, 0, index1], mask2Data[j, 0, index2], m.Operation);
                                }
                            }

                            Image channel1 = null;
                            Image channel2 = null;
                            // Each search keeps the last channel whose name matches.
                            foreach (Image channel in fov.Channels)
                            {
                                if (channel1ImgName.Equals(channel.Name))
                                {
                                    channel1 = channel;
                                }

                                if (channel2ImgName.Equals(channel.Name))
                                {
                                    channel2 = channel;
                                }
                            }
                            // Results reach DataManager only when both channel names exist in
                            // fov.Channels.
                            if (channel1 != null && channel2 != null)
                            {
                                double[,,] dataToReturn = new double[primaryObjSet.Length + 1, 1, interMaskFeatures.Count];
                                for (int i = 1; i <= primaryObjSet.Length; i++)
                                {
                                    for (int j = 0; j < interMaskFeatures.Count; j++)
                                    {
                                        dataToReturn[i, 0, j] = primaryObjectMeasureMents[i, 0, j];
                                    }
                                }

                                DataManager.Instance.AddSeries(modifiedNames, DataManager.Instance.AcquireSampleIDs(primaryObjSet), new ZTRange[] { DataManager.GetSingleFrameRange(z, t) }, dataToReturn, true);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Handles each category with derived features whose first mask is present and mapped to
        /// channels. For each mapped channel, it turns one basic-feature column per primary object
        /// into a new series. Returns false only for a null recipe.
        /// </summary>
        protected static bool CalculateDerivedMeasurements(
            NewMeasurementRecipe recipe, 
            DravoNia.Imaging.Field fov, 
            Hashtable masks, 
            Hashtable featureLists, 
            Hashtable featureData, 
            Hashtable labeledMaskNames, 
            Feature[] primaryObjSet, int z, int t)
        {
            if (recipe == null)
            {
                return false;
            }

            foreach (MeasurementCategory category in recipe.Template.Config.Categories)
            {
                System.Collections.ArrayList derivedFeatures = new System.Collections.ArrayList();
                MeasureOperation.GetAllDerivedFeaturesOfACategory(category, ref derivedFeatures);

                if (derivedFeatures.Count <= 0 || !masks.ContainsKey(category.Mask1Name))
                {
                    continue;
                }

                System.Collections.ArrayList maskOnechannelImgNames = recipe.ChannelMapping[category.Mask1Name] as System.Collections.ArrayList;
                if (maskOnechannelImgNames == null || maskOnechannelImgNames.Count == 0)
                {
                    continue;
                }

                foreach (string name in maskOnechannelImgNames)
                {
                    System.Collections.ArrayList flist = featureLists[category.Mask1Name] as System.Collections.ArrayList;
                    // A channel whose basic table is missing for this mask is skipped.
                    double[,,] featuredata = featureData[name + "-" + category.Mask1Name] as double[,,];
                    if (featuredata != null)
                    {
                        double[,,] primaryObjectMeasureMents = new double[primaryObjSet.Length + 1, 1, derivedFeatures.Count];

                        string[] modifiedNames = new string[derivedFeatures.Count];
                        for (int i = 0; i < derivedFeatures.Count; i++)
                        {
                            SingleMeasurement m = (SingleMeasurement)derivedFeatures[i];
                            OfcMeasure feature = SVCellFeatureMgr.GetFeatureType(m.Feature1);
                            // As in the inter-mask step, the index is the first matching position
                            // in flist, or 0 if none matches.
                            int index = 0;
                            int c = 0;
                            foreach (MeasureInfo info in flist)
                            {
                                if (info.OfcMeasure == feature)
                                {
                                    index = c;
                                    break;
                                }
                                c++;    
                            }

                            string maskname = (string)labeledMaskNames[category.Mask1Name];
                            modifiedNames[i] = SVCellFeatureMgr.GetDerivedFeatureName(name, maskname, m.Operation, feature);

                            // Log gives log10 of positive values and 0 otherwise. For example,
                            // 1000 becomes 3, and 0 or -5 become 0.
                            if (m.OperationType == MeasurementOperationType.Log)
                            {
                                for (int j = 1; j <= primaryObjSet.Length; j++)
                                {
                                    primaryObjectMeasureMents[j, 0, i] = featuredata[j, 0, index] > 0 ? Math.Log10(featuredata[j, 0, index]) : 0;
                                }
                            }
                        }

                        // The series is stored only if the name matches a channel in fov.Channels;
                        // the first match is used.
                        Image channel = null;
                        foreach (Image im in fov.Channels)
                        {
                            if (name.Equals(im.Name))
                            {
                                channel = im;
                                break;
                            }
                        }

                        if (channel != null)
                        {
                            // The rows already follow the primary object order of the basic
                            // features.
                            double[,,] dataToReturn = new double[primaryObjSet.Length + 1, 1, derivedFeatures.Count];
                            for (int i = 1; i <= primaryObjSet.Length; i++)
                            {
                                for (int j = 0; j < derivedFeatures.Count; j++)
                                {
                                    dataToReturn[i, 0, j] = primaryObjectMeasureMents[i, 0, j];
                                }
                            }

                            DataManager.Instance.AddSeries(modifiedNames, DataManager.Instance.AcquireSampleIDs(primaryObjSet), new ZTRange[] { DataManager.GetSingleFrameRange(z, t)},  dataToReturn, true);
                        }
                    }
                }
            }

            return true;
        }
    }
}
