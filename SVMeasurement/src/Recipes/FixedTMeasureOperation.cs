/*
 * Computes per-object measurements for one field of view and publishes them as data series. Invoke
 * checks the operands and settles the frame range. It labels the primary mask into objects at z 0,
 * t 0 and partitions the other masks by those labels, then measures every frame of the range
 * against these fixed labels. CalculateBasicFeatures fills a Hashtable keyed "channel-mask" with
 * per-object arrays, and CalculateDerivedMeasurements and CalculateInterMaskMeasurements read it
 * to add more series. Invoke creates the labeled masks and disposes them once basic features are
 * done, so the later steps work only from the Hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Measurement.FeatureCalculation;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Utility;
using FENDEVO;
using AlgInterface_m;
using ValbeVio.MainGUI;
using Image = DravoNia.Imaging.Image;
using System.Reflection;

namespace ValbeVio.SVMeasurement.Recipes
{
	public class FixedTMeasureOperation : MeasureOperation
	{
		internal static LogMessenger Msg = new LogMessenger("FixedTMeasureOperation");
		/// <summary>
		/// One shared instance, built on first access to Instance; the constructor is private, so
		/// this is the only way to obtain the operation.
		/// </summary>
		private static readonly Lazy<FixedTMeasureOperation> lazy = new Lazy<FixedTMeasureOperation>(() =>
		{
			FixedTMeasureOperation op = new FixedTMeasureOperation();
			return op;
		});
		public static FixedTMeasureOperation Instance
		{
			get
			{
				return lazy.Value;
			}
		}
		/// <summary>
		/// Each instance gets a fresh Guid; with the singleton, that Guid is fixed for the life of
		/// the process.
		/// </summary>
		private FixedTMeasureOperation() { //constructure of FixedTMeasureOperation class
			id = Guid.NewGuid();

			// The third argument gives the slot position: the recipe is 0, the field is 1, and the
			// Objects output is 2.
			AddInput("MeasurementRecipe", typeof(NewMeasurementRecipe), 0);
			AddInput("FOV", typeof(Field), 1);

			AddOutput("Objects", typeof(Feature[]), 2);
		}

		/// <summary>
		/// Runs the whole measurement for one field. It returns early, with no Objects output, when
		/// the frame range is empty or no objects are found. It throws when a required input or
		/// mask is missing.
		/// </summary>
		[Spec(2587)]
		[Spec(2589)]
		[Spec(2590)]
		public override void Invoke(IDictionary operands, IModelManager manager)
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
			Field fov = operands["FOV"] as Field;
			if (fov == null)
			{
				throw new Exception("No valid FOV is provided.");
			}

			// Progress reporting is optional; a dummy controller lets the later StartNestedJob and
			// Advance calls run without null checks.
			IJobController progress = operands["jobController"] as IJobController;
			if (progress == null)
			{
				progress = new DummyJobController();
			}
			// An apply range, if given, is clipped to the field's own extent; otherwise the whole
			// field is used. For example, an apply range of T 0..10 on a field with T 0..4 becomes
			// T 0..4.
			ZTRange range = operands["Recipe Apply Range"] as ZTRange;
			if (range != null)
			{
				range = range.GetIntersection(fov);
			}
			else
			{
				range = ZTRange.GetRange(fov);
			}
			if (range.IsEmpty)
			{
				Msg.Info("No frames to process (fov={0}, apply={1}).", ZTRange.GetRange(fov), operands["Recipe Apply Range"] as ZTRange);
				return;
			}
			if (measureRecipe.Template.Config.SelectedSupportedFeatureCount <= 0)
			{
				throw new Exception("No measurement to calculate.");
			}

			ArrayList maskChannelPairs = GetUniqueMaskChannelPairs(measureRecipe, fov);
			Hashtable featureLists = GetFeatureLists(measureRecipe, maskChannelPairs);
			if (featureLists == null)
			{
				throw new Exception("No measurements to calculate.");
			}

			// Masks are fetched at the first index only; object identity comes from this one frame
			// and is reused for every frame measured later.
			Hashtable masks = GetAllMasks(fov, measureRecipe, maskChannelPairs, ZTRange.FirstIndex);
			if (masks == null || masks.Count == 0)
			{
				throw new Exception("No mask available for measurement calculation.");
			}

			string primaryMaskName = null;
			Image primaryMsk = GetPrimarMask(measureRecipe, fov, masks, ref primaryMaskName);
			if (primaryMsk == null)
			{
				throw new Exception("No primary mask available for measurement calculation.");
			}

			int objCount = 0;

			// Filled by CreateLabeledMasks, it maps each recipe mask key to the actual mask image
			// name, which is later used to build feature names.
			Hashtable labeledMaskNames = new Hashtable();
			// Labeling uses z 0 and t 0, and objCount receives the number of connected components
			// in the primary mask.
			Hashtable labeledMasks = CreateLabeledMasks(primaryMsk, primaryMaskName, masks, 0, 0, measureRecipe.DoNotPartitionSeg, ref labeledMaskNames, ref objCount);
			if (labeledMasks == null)
			{
				throw new Exception("Unable to create labeled masks.");
			}
			// A primary mask with no components yields nothing to measure, so no Objects output is
			// set.
			if (objCount == 0)
			{
				return;
			}

			Feature[] primaryObjSet = GetPrimaryObjects(fov, primaryMaskName, primaryMsk, (SVRowWiseImage)labeledMasks[primaryMaskName], objCount, measureRecipe.RoiSettings, true, false, 0, 0);
			if (primaryObjSet == null)
			{
				throw new Exception("Unable to obtain the primary object set.");
			}

			// Only objects at least MinObjectDimension wide and high get the PrimaryObject tag;
			// smaller ones stay in the set untagged.
			foreach (Feature primaryObject in primaryObjSet)
			{
				if (primaryObject.Width >= measureRecipe.MinObjectDimension && primaryObject.Height >= measureRecipe.MinObjectDimension)
				{
					primaryObject.Tags["PrimaryObject"] = true;
				}
			}
			// The output is set before the features are calculated, so callers still get the
			// objects when a later step returns early.
			operands["Objects"] = primaryObjSet;

			Hashtable featureData = null;
			try
			{
				featureData = CalculateBasicFeatures(measureRecipe, fov, maskChannelPairs, objCount, featureLists, labeledMasks, labeledMaskNames, primaryObjSet, range, progress);
			}
			finally
			{
				// The labeled masks are native images used only by the basic-feature pass. They
				// are released here even if that pass throws, which is why the derived and
				// inter-mask steps never receive them.
				foreach (object lblMaskObject in labeledMasks.Values)
				{
					SVRowWiseImage lblMask = lblMaskObject as SVRowWiseImage;
					if (lblMask != null)
					{
						lblMask.Dispose();
					}
				}
			}
			// A null result means basic features were abandoned, for a missing channel, mask or
			// feature list, so no derived or inter-mask series are built.
			if (featureData == null)
			{
				return;
			}
			CalculateDerivedMeasurements(measureRecipe, fov, masks, featureLists, featureData, labeledMaskNames, primaryObjSet, range);
			CalculateInterMaskMeasurements(measureRecipe, fov, masks, featureLists, featureData, labeledMaskNames, primaryObjSet, range);

			CalcBoosted(measureRecipe, primaryObjSet);
		}

		/// <summary>
		/// For each mask and channel pair, measures every labeled object in every frame of the
		/// range. It stores a [object + 1, frame, feature] array under "channel-mask" and also
		/// publishes it through DataManager. It returns null when a pair lacks features, a labeled
		/// mask or feature names, or when a missing channel is not skipped.
		/// </summary>
		protected static Hashtable CalculateBasicFeatures(NewMeasurementRecipe measureRecipe, Field fov, ArrayList uniqueMaskChannelPairs, int objectCount, Hashtable featureLists, Hashtable labeledMasks, Hashtable labeledMaskNames, Feature[] primaryObjSet, ZTRange range, IJobController controller)
		{
			Hashtable featureData = new Hashtable();
			// Frames whose channel block is empty are filled with NaN, so they can be told apart
			// from real zero measurements.
			double noDataPixel = double.NaN;
			using (IJob measureJob = controller.StartNestedJob(uniqueMaskChannelPairs.Count, "Measuring..."))
			{

				foreach (MaskAndChannelPair pair in uniqueMaskChannelPairs)
				{
					ArrayList infos = featureLists[pair.ConfigMaskName] as ArrayList;
					if (infos == null || infos.Count == 0)
					{
						return null;
					}
					SVRowWiseImage labeledMask = labeledMasks[pair.ConfigMaskName] as SVRowWiseImage;
					if (labeledMask == null)
					{
						return null;
					}
					// Checked once per pair, because the labeled mask is the same for every frame.
					bool isBlank = IsBlank(labeledMask);

					Image channel = fov.ChannelsAndMasks.FirstOrDefault(i => i.Name == pair.ChannelImgName);
					if (channel == null)
					{
						// A missing channel asks the user what to do. OK skips only this pair, and
						// only when there are other pairs; Cancel, or a single pair, ends the
						// whole pass with null.
						DialogResult rt = MessageBox.Show(string.Format("\"{0}\" requires a channel named \"{1}\".\nThe available channels are: {2}.\n\n{3}", measureRecipe.Name, pair.ChannelImgName, StringUtil.FormatList(fov.Channels, ", ", "\"{0}\"", typeof(Image).GetProperty("Name")), uniqueMaskChannelPairs.Count == 1 ? "No measurements calculated." : "Skip measurements on this channel?"), "Missing Input", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
						MainForm.Instance.Refresh();
						if (rt == DialogResult.OK && uniqueMaskChannelPairs.Count > 1)
						{
							continue;
						}
						return null;
					}

					IntensityMap map = (IntensityMap)channel.Tags["AssignedMapping"];
					// The manager name uses the real mask image name, not the recipe key, while
					// featureData below is keyed by the recipe key.
					string maskName = (string)labeledMaskNames[pair.ConfigMaskName];
					string mgrName = channel.Name + "-" + maskName;
					mgrName.Trim();

					SVCellFeatureMgr featureMgr = new SVCellFeatureMgr(mgrName, objectCount);
					OfcMeasure[] ofcMeasureList = new OfcMeasure[infos.Count];

					for (int i = 0; i < infos.Count; i++)
					{
						MeasureInfo info = (MeasureInfo)infos[i];
						ofcMeasureList[i] = info.OfcMeasure;
					}

					featureMgr.SelectBasicFeatures(ofcMeasureList);
					string[] basicFeatureNames = featureMgr.GetSelectedFeatureNames();
					if (basicFeatureNames == null)
					{
						return null;
					}

					// A non-null mapping sends frames through GetMappedBuffer; otherwise the
					// channel's precision picks one of the other two conversion paths.
					int[] imageMapping = GetMapping(channel, false);

					// Row 0 belongs to label 0, so objects start at row 1; the middle axis
					// flattens z and t into one frame index.
					double[,,] basicFeatures = new double[objectCount + 1, range.Count, basicFeatureNames.Length];
					using (IJob subJob = controller.StartNestedJob(range.Count))
					{
						int tIndex = 0;

						// t is the outer loop and z the inner one. For T 0..4 step 2 and Z 0..1,
						// the frames visited are (t0,z0), (t0,z1), (t2,z0) and so on, six in all,
						// so tIndex runs from 0 to 5.
						for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
						{
							for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
							{
								double[,,] basicFeatureVal = null;
								// A blank labeled mask has no objects to measure, so this frame
								// keeps the array's default zeros without touching the channel.
								if (isBlank)
								{
									basicFeatureVal = new double[objectCount + 1, 1, basicFeatureNames.Length];
								}
								else if (channel.IsEmptyBlock(z, t))
								{
									basicFeatureVal = new double[objectCount + 1, 1, basicFeatureNames.Length];

									for (int o = 0; o < objectCount + 1; o++)
									{
										for (int f = 0; f < basicFeatureNames.Length; f++)
										{
											basicFeatureVal[o, 0, f] = noDataPixel;
										}
									}
								}
								else
                                {
                                    // Each of the three branches builds a temporary row-wise image
                                    // of the frame and disposes it right after the features are
                                    // calculated.
                                    if (imageMapping != null)
                                    {
                                        byte[] mappedBuffer = GetMappedBuffer(channel, z, t, imageMapping);
                                        using (SVRowWiseImage cvtChannel = new SVRowWiseImage(mappedBuffer, channel.Width, channel.Height))
                                        {
                                            basicFeatureVal = featureMgr.CalculateFeaturesForAllObjectsForTimeLapse(objectCount, labeledMask, new SVRowWiseImage[] { cvtChannel }, pair.IsBoundaryMask);
                                        }
                                    }
                                    else if (channel.Precision > 8)
                                    {
                                        // For channels above 8-bit precision, the raw pixel buffer
                                        // is wrapped directly.
                                        byte[] buffer = channel.GetPixels(z, t, false);
                                        using (SVRowWiseImage cvtChannel = new SVRowWiseImage(buffer, channel.Width, channel.Height))
                                        {
                                            basicFeatureVal = featureMgr.CalculateFeaturesForAllObjectsForTimeLapse(objectCount, labeledMask, new SVRowWiseImage[] { cvtChannel }, pair.IsBoundaryMask);
                                        }
                                    }
                                    else
                                    {
                                        using (SVRowWiseImage cvtChannel = FENDEVOManagedInterface.ConvertToSVRowWiseImage(channel, z, t))
                                        {
                                            basicFeatureVal = featureMgr.CalculateFeaturesForAllObjectsForTimeLapse(objectCount, labeledMask, new SVRowWiseImage[] { cvtChannel }, pair.IsBoundaryMask);
                                        }
                                    }
								}

								// Each row i of the result takes the values of the label held by
								// primaryObjSet[i]. This maps feature-manager label order onto the
								// order of the object set.
								for (int i = 1; i < primaryObjSet.Length; i++)
								{
									int objIndex = primaryObjSet[i].Label;
									for (int f = 0; f < infos.Count; f++)
									{
										basicFeatures[i, tIndex, f] = basicFeatureVal[objIndex, 0, f];
									}
								}
								tIndex++;
								subJob.Advance();
							}
						}
						// This key, channel name plus recipe mask key, is the one the derived and
						// inter-mask steps use to find these arrays.
						featureData[channel.Name + "-" + pair.ConfigMaskName] = basicFeatures;
						DataManager.Instance.AddSeries(basicFeatureNames, DataManager.Instance.AcquireSampleIDs(primaryObjSet), new ZTRange[] { range }, basicFeatures, true);
					}
					measureJob.Advance();
				}

			}

			return featureData;
		}
		/// <summary>
		/// Labels the primary mask at the given z and t and returns a table of row-wise label
		/// images keyed like masks, with the primary under primaryMaskName. Each other mask is
		/// either converted as-is or partitioned against the primary labels. It returns null on
		/// missing input or when a partition fails, and the caller must dispose the returned
		/// images.
		/// </summary>
		protected static Hashtable CreateLabeledMasks(Image primaryMsk, string primaryMaskName, Hashtable masks, int z, int t, bool prePartitionedSeg, ref Hashtable labeledMaskNames, ref int objectCount)
		{
			if (primaryMsk == null || primaryMaskName == null || primaryMaskName == string.Empty || masks == null || masks.Count == 0)
			{
				return null;
			}

			Hashtable labeledMasks = new Hashtable(masks.Count);

			SVConnComponentsResult cc = null;
			SVRowWiseImage primaryLblMask = null;
			MaskConversion.LabelObjectMask(primaryMsk, z, t, ref cc, ref primaryLblMask);

			labeledMasks[primaryMaskName] = primaryLblMask;
			labeledMaskNames[primaryMaskName] = primaryMsk.Name;

			// objectCount comes from the connected-component count of the primary mask.
			objectCount = cc.NumCC;
			int nbPolicy = 8;

			foreach (DictionaryEntry entry in masks)
			{
				// The primary mask is already labeled above, so only the other masks are processed
				// here.
				if (!(entry.Key.ToString().Equals(primaryMaskName)))
				{
					// When segmentation is already partitioned, the mask is only converted, and
					// its existing pixel values act as labels.
					if (prePartitionedSeg)
					{
						Image mask = (Image)entry.Value;
						labeledMasks[entry.Key.ToString()] = FENDEVOManagedInterface.ConvertToSVRowWiseImage(mask, z, t);
						labeledMaskNames[entry.Key.ToString()] = mask.Name;
					}
					else
					{
						Image mask = (Image)entry.Value;
						using (SVRowWiseImage rowWiseMask = FENDEVOManagedInterface.ConvertToSVRowWiseImage(mask, z, t))
						using (SVRowWiseImage gapImage = new SVRowWiseImage(mask.Width, mask.Height, 16))
						{
							SVRowWiseImage partitionedImage = new SVRowWiseImage(mask.Width, mask.Height, 16);
							// Splits the secondary mask by the primary labels. gapImage is a
							// scratch output that is disposed at once, while partitionedImage is
							// kept in the result.
							if (SVCellAlgInterfaceWrapper.AZOIPartition(primaryLblMask, rowWiseMask, nbPolicy, gapImage, partitionedImage) == false)
							{
								return null;
							}
							labeledMasks[entry.Key.ToString()] = partitionedImage;
							labeledMaskNames[entry.Key.ToString()] = mask.Name;
						}
					}
				}
			}

			return labeledMasks;
		}


		/// <summary>
		/// Combines one feature from Mask1 with one from Mask2, using each pairing of their mapped
		/// channels. Each combination is published as a series. Categories without both masks,
		/// channel mappings or stored basic data are skipped. It returns false only for a null
		/// recipe.
		/// </summary>
		protected static bool CalculateInterMaskMeasurements(NewMeasurementRecipe measureRecipe, Field fov, Hashtable masks, Hashtable featureLists, Hashtable featureData, Hashtable labeledMaskNames, Feature[] primaryObjSet, ZTRange range)
		{
			if (measureRecipe == null)
			{
				return false;
			}
			foreach (MeasurementCategory cat in measureRecipe.Template.Config.Categories)
			{
				ArrayList interFeatures = new ArrayList();
				MeasureOperation.GetAllInterMaskFeaturesOfACategory(cat, ref interFeatures);
				if (interFeatures.Count > 0 && masks.ContainsKey(cat.Mask1Name) && masks.ContainsKey(cat.Mask2Name))
				{
					ArrayList ch1Pts = measureRecipe.ChannelMapping[cat.Mask1Name] as ArrayList;
					ArrayList ch2Pts = measureRecipe.ChannelMapping[cat.Mask2Name] as ArrayList;
					if (ch1Pts == null || ch1Pts.Count == 0)
					{
						continue;
					}
					if (ch2Pts == null || ch2Pts.Count == 0)
					{
						continue;
					}

					foreach (string ch1 in ch1Pts)
					{
						foreach (string ch2 in ch2Pts)
						{
							ArrayList ch1MInfos = featureLists[cat.Mask1Name] as ArrayList;
							ArrayList ch2MInfos = featureLists[cat.Mask2Name] as ArrayList;

							double[,,] ch1Data = featureData[ch1 + "-" + cat.Mask1Name] as double[,,];
							double[,,] ch2Data = featureData[ch2 + "-" + cat.Mask2Name] as double[,,];

							if (ch1Data == null || ch2Data == null)
							{
								continue;
							}
							// Sized from the object set plus one row, so that row indexes line up
							// with the basic-feature arrays.
							double[,,] finalData = new double[primaryObjSet.Length + 1, range.Count, interFeatures.Count];

							string[] interFeatureNames = new string[interFeatures.Count];
							for (int i = 0; i < interFeatures.Count; i++)
							{
								SingleMeasurement mInfo = (SingleMeasurement)interFeatures[i];
								OfcMeasure mInfo1 = SVCellFeatureMgr.GetFeatureType(mInfo.Feature1);
								OfcMeasure mInfo2 = SVCellFeatureMgr.GetFeatureType(mInfo.Feature2);
								// Finds where each requested feature sits in the mask's feature
								// list. If it is not found, the index stays 0 and the first
								// feature's values are used.
								int valInd1 = 0;
								int valInd2 = 0;
								int count = 0;
								foreach (MeasureInfo info in ch1MInfos)
								{
									if (info.OfcMeasure == mInfo1)
									{
										valInd1 = count;
										break;
									}
									count++;
								}
								count = 0;
								foreach (MeasureInfo info in ch2MInfos)
								{
									if (info.OfcMeasure == mInfo2)
									{
										valInd2 = count;
										break;
									}
									count++;
								}
								string mask1Name = (string)labeledMaskNames[cat.Mask1Name];
								string mask2Name = (string)labeledMaskNames[cat.Mask2Name];

								interFeatureNames[i] = SVCellFeatureMgr.GetInterMaskFeatureName(ch1, ch2, mask1Name, mask2Name, mInfo1, mInfo2, mInfo.Operation);
								// Each cell combines the two masks' values for the same object row
								// and frame through the category's operation.
								for (int f = 1; f <= primaryObjSet.Length; f++)
								{
									for (int t = 0; t < range.Count; t++)
									{
										finalData[f, t, i] = SVCellFeatureMgr.CalculateInterMaskFeature(ch1Data[f, t, valInd1], ch2Data[f, t, valInd2], mInfo.Operation);
									}
								}
							}

							//filter data...
							double[,,] filteredData = new double[primaryObjSet.Length + 1, range.Count, interFeatures.Count];
							// Rows 1 through Length-1 are copied into a fresh array of the same
							// shape; row 0 and all other rows stay zero.
							for (int i = 1; i < primaryObjSet.Length; i++)
							{
								for (int t = 0; t < range.Count; t++)
								{
									for (int f = 0; f < interFeatures.Count; f++)
									{
										filteredData[i, t, f] = finalData[i, t, f];
									}
								}
							}
							DataManager.Instance.AddSeries(interFeatureNames, DataManager.Instance.AcquireSampleIDs(primaryObjSet), new ZTRange[] { range }, filteredData, true);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Builds single-mask derived measurements for each channel mapped to Mask1, reading basic
		/// values from featureData. It publishes one series per channel and returns false only for
		/// a null recipe.
		/// </summary>
		protected static bool CalculateDerivedMeasurements(NewMeasurementRecipe measureRecipe, Field fov, Hashtable masks, Hashtable featureLists, Hashtable featureData, Hashtable labeledMaskNames, Feature[] primaryObjSet, ZTRange range)
		{
			if (measureRecipe == null)
			{
				return false;
			}
			foreach (MeasurementCategory cat in measureRecipe.Template.Config.Categories)
			{
				ArrayList derivedFeatures = new ArrayList();
				MeasureOperation.GetAllDerivedFeaturesOfACategory(cat, ref derivedFeatures);
				if (derivedFeatures.Count > 0 && masks.ContainsKey(cat.Mask1Name))
				{
					ArrayList ch1Pts = measureRecipe.ChannelMapping[cat.Mask1Name] as ArrayList;
					if (ch1Pts == null || ch1Pts.Count == 0)
					{
						continue;
					}

					foreach (string ch1 in ch1Pts)
					{
						ArrayList ch1MInfos = featureLists[cat.Mask1Name] as ArrayList;

						double[,,] ch1Data = featureData[ch1 + "-" + cat.Mask1Name] as double[,,];

						if (ch1Data == null)
						{
							continue;
						}
						double[,,] finalData = new double[primaryObjSet.Length + 1, range.Count, derivedFeatures.Count];

						string[] derivedFeatureNames = new string[derivedFeatures.Count];
						for (int i = 0; i < derivedFeatures.Count; i++)
						{
							SingleMeasurement mInfo = (SingleMeasurement)derivedFeatures[i];
							OfcMeasure mInfo1 = SVCellFeatureMgr.GetFeatureType(mInfo.Feature1);
							// Same lookup as in the inter-mask step: a feature that is not found
							// falls back to index 0.
							int valInd1 = 0;
							int count = 0;
							foreach (MeasureInfo info in ch1MInfos)
							{
								if (info.OfcMeasure == mInfo1)
								{
									valInd1 = count;
									break;
								}
								count++;
							}
							string mask1Name = (string)labeledMaskNames[cat.Mask1Name];

							derivedFeatureNames[i] = SVCellFeatureMgr.GetDerivedFeatureName(ch1, mask1Name, mInfo.Operation, mInfo1);
							// Only the Log operation type writes values; for any other type the
							// derived column stays all zeros.
							if (mInfo.OperationType == MeasurementOperationType.Log)
							{
								for (int f = 1; f <= primaryObjSet.Length; f++)
								{
									for (int t = 0; t < range.Count; t++)
									{
										// Non-positive inputs give 0. For example, 1000 becomes 3,
										// and 0, -5 or NaN (NaN > 0 is false) all become 0.
										finalData[f, t, i] = (ch1Data[f, t, valInd1] > 0) ? Math.Log10(ch1Data[f, t, valInd1]) : 0;
									}
								}
							}
						}

						//filter data...
						double[,,] filteredData = new double[primaryObjSet.Length + 1, range.Count, derivedFeatures.Count];
						// Same row copy as in the inter-mask step: rows 1 through Length-1 are
						// kept, and the rest stay zero.
						for (int i = 1; i < primaryObjSet.Length; i++)
						{
							for (int t = 0; t < range.Count; t++)
							{
								for (int f = 0; f < derivedFeatures.Count; f++)
								{
									filteredData[i, t, f] = finalData[i, t, f];
								}
							}
						}
						// Each channel's derived features are added as a separate series over the
						// same range and sample IDs as the basic data.
						DataManager.Instance.AddSeries(derivedFeatureNames, DataManager.Instance.AcquireSampleIDs(primaryObjSet), new ZTRange[] { range }, filteredData, true);
					}
				}
			}
			return true;
		}
	}
}
