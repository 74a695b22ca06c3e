namespace ValbeVio.SVMeasurement.Recipes
{
    using System;

    using System.Drawing;
    using System.Diagnostics;
    using System.Collections;

    using ValbeVio.MainGUI.Views.Imaging;

    using DravoNia.Measurement.FeatureCalculation;

    using DravoNia.Utility;
    using DravoNia.Modeling;
    using DravoNia.Imaging;
    using DravoNia.Imaging.Processors;

    using Image = DravoNia.Imaging.Image;

	public abstract class MeasureOperation : OperatorBase
	{
		#region Protected Methods

		protected static Hashtable GetAllMasks(Field fov, NewMeasurementRecipe measureRecipe, ArrayList uniqueMaskChannelPairs, ZTRange range)
		{
			if (fov == null || measureRecipe == null || uniqueMaskChannelPairs == null || ZTRange.IsNullOrEmpty(range))
				return null;

			Hashtable masks = new Hashtable();
			foreach (MaskAndChannelPair pair in uniqueMaskChannelPairs)
			{
				if (!masks.ContainsKey(pair.ConfigMaskName))
				{
					if (pair.IsDerivedMask)
					{
						string sourceMask1Name = string.Empty, sourceMask2Name = string.Empty, sourceOperator = string.Empty;
						bool isImported = false;

						if (measureRecipe.Template.Config.GetDerivedMaskInfo(pair.ConfigMaskName,
							ref sourceMask1Name, ref sourceMask2Name, ref sourceOperator, ref isImported))
						{
							if (pair.IsBoundaryMask)
							{
								if (measureRecipe.MaskMapping.ContainsKey(sourceMask1Name))
								{
									if (measureRecipe.UseIndexMapping)
									{
										int[] indexes = (int[])measureRecipe.MaskIndexMapping[sourceMask1Name];

										Image sourceMask1 = ImagingUtility.GetMask(fov, indexes[0], indexes[1]);
										if (sourceMask1 == null)
											throw new Exception("Missing required mask (Mask " + indexes[1] + " of channel " + indexes[0] + ")" + " for " + sourceMask1Name + ".");

										masks[pair.ConfigMaskName] = sourceMask1;
									}
									else
									{
										string[] maskMap = (string[])measureRecipe.MaskMapping[sourceMask1Name];

										Image sourceMask1 = ImagingUtility.GetMask(fov, maskMap[0], maskMap[1]);
										if (sourceMask1 == null)
											throw new Exception("Missing required mask (" + maskMap[1] + " of " + maskMap[0] + " channel)" + " for " + sourceMask1Name + ".");

										masks[pair.ConfigMaskName] = sourceMask1;
									}
								}

							}

							else if (!isImported)
							{
								Image mask = CreateDerivedMask(fov, measureRecipe, sourceMask1Name, sourceMask2Name, sourceOperator, range);
								if (mask == null)
									throw new Exception("Unable to create derived mask (" + pair.ConfigMaskName + ").");

								mask.Name = pair.ConfigMaskName + "Mask";
								masks[pair.ConfigMaskName] = mask;

								if (!masks.ContainsKey(sourceMask1Name))
								{
									if (measureRecipe.UseIndexMapping)
									{
										int[] indexes = (int[])measureRecipe.MaskIndexMapping[sourceMask1Name];
										masks[sourceMask1Name] = ImagingUtility.GetMask(fov, indexes[0], indexes[1]);
									}
									else
									{
										string[] maskMap1 = (string[])measureRecipe.MaskMapping[sourceMask1Name];
										masks[sourceMask1Name] = ImagingUtility.GetMask(fov, maskMap1[0], maskMap1[1]);
									}

								}
								if (!sourceMask2Name.Equals("None") && !masks.ContainsKey(sourceMask2Name))
								{
									if (measureRecipe.UseIndexMapping)
									{
										int[] indexes = (int[])measureRecipe.MaskIndexMapping[sourceMask2Name];
										masks[sourceMask2Name] = ImagingUtility.GetMask(fov, indexes[0], indexes[1]);
									}
									else
									{
										string[] maskMap2 = (string[])measureRecipe.MaskMapping[sourceMask2Name];
										masks[sourceMask2Name] = ImagingUtility.GetMask(fov, maskMap2[0], maskMap2[1]);
									}
								}
							}
						}

					}

					else if (measureRecipe.MaskMapping.ContainsKey(pair.ConfigMaskName))
					{
						if (measureRecipe.UseIndexMapping)
						{
							int[] indexes = (int[])measureRecipe.MaskIndexMapping[pair.ConfigMaskName];
							Image mask = ImagingUtility.GetMask(fov, indexes[0], indexes[1]);
							if (mask == null)
								throw new Exception("Missing required mask (Mask " + indexes[1] + " of channel " + indexes[0] + ")" + " for " + pair.ConfigMaskName + ".");
							masks[pair.ConfigMaskName] = mask;
						}
						else
						{
							string[] maskMap = (string[])measureRecipe.MaskMapping[pair.ConfigMaskName];

							Image mask = ImagingUtility.GetMask(fov, maskMap[0], maskMap[1]);

							if (mask == null)
								throw new Exception("Missing required mask (" + maskMap[1] + " of " + maskMap[0] + " channel)" + " for " + pair.ConfigMaskName + ".");

							masks[pair.ConfigMaskName] = mask;
						}
					}
				}
			}

			foreach (DictionaryEntry de in measureRecipe.MaskMapping)
			{
				if (!masks.ContainsKey(de.Key))
				{
					if (measureRecipe.UseIndexMapping)
					{
						int[] indexes = (int[])measureRecipe.MaskIndexMapping[de.Key];
						Image mask = ImagingUtility.GetMask(fov, indexes[0], indexes[1]);
						if (mask == null)
							throw new Exception("Missing required mask (Mask " + indexes[1] + " of channel " + indexes[0] + ")" + " for " + de.Key + ".");
						masks[de.Key] = mask;
					}
					else
					{
						string[] maskMap = de.Value as string[];

						Image mask = ImagingUtility.GetMask(fov, maskMap[0], maskMap[1]);

						if (mask == null)
							throw new Exception("Missing required mask (" + maskMap[1] + " of " + maskMap[0] + " channel)" + " for " + de.Key + ".");

						masks[de.Key] = mask;
					}
				}
			}

			return masks;
		}

		protected static Image CreateDerivedMask(Field fov, NewMeasurementRecipe recipe, string sourceMask1Name, string sourceMask2Name, string maskOperationName, ZTRange range)
		{
			if (fov == null || recipe == null || sourceMask1Name == null || sourceMask2Name == null || maskOperationName == null)
				return null;

			Image sourceMask1 = null, sourceMask2 = null;

			if (recipe.UseIndexMapping)
			{
				int[] indexes = (int[])recipe.MaskIndexMapping[sourceMask1Name];
				sourceMask1 = ImagingUtility.GetMask(fov, indexes[0], indexes[1]);
				if (sourceMask1 == null)
					return null;

				if (!sourceMask2Name.Equals("None"))
				{
					indexes = (int[])recipe.MaskIndexMapping[sourceMask2Name];
					sourceMask2 = ImagingUtility.GetMask(fov, indexes[0], indexes[1]);
					if (sourceMask2 == null)
						return null;
				}
			}
			else
			{
				string[] maskMap1 = (string[])recipe.MaskMapping[sourceMask1Name];
				sourceMask1 = ImagingUtility.GetMask(fov, maskMap1[0], maskMap1[1]);
				if (sourceMask1 == null)
					return null;

				if (!sourceMask2Name.Equals("None"))
				{
					string[] maskMap2 = (string[])recipe.MaskMapping[sourceMask2Name];
					sourceMask2 = ImagingUtility.GetMask(fov, maskMap2[0], maskMap2[1]);
					if (sourceMask2 == null)
						return null;
				}
			}

			Image m = null;

			FendevoRowWiseProcessor.PrepOutput(sourceMask1, ref m);

			if (maskOperationName.Equals("Subtract"))
			{
				if(sourceMask1.IsFixedT)
				{
					int z = 0, t = 0;
					using (FENDEVO.SVRowWiseImage m1 = FENDEVOManagedInterface.ConvertToSVRowWiseImage(sourceMask1, z, t))
					{
						using (FENDEVO.SVRowWiseImage m2 = FENDEVOManagedInterface.ConvertToSVRowWiseImage(sourceMask2, z, t))
						{
							using (FENDEVO.SVRowWiseImage output = new FENDEVO.SVRowWiseImage())
							{
								FENDEVO.SVRowWiseImageProcessor.Default.Subtract(m1, m2, output, FENDEVO.ArithmeticScheme.XMinY_0);
								FENDEVOManagedInterface.ConvertFromSVRowWiseImage(output, m, z, t);
							}
						}
					}
					m.IsFixedT = true;
				}
				else
				{
					for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
					{
						for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
						{
							using (FENDEVO.SVRowWiseImage m1 = FENDEVOManagedInterface.ConvertToSVRowWiseImage(sourceMask1, z, t))
							{
								using (FENDEVO.SVRowWiseImage m2 = FENDEVOManagedInterface.ConvertToSVRowWiseImage(sourceMask2, z, t))
								{
									using (FENDEVO.SVRowWiseImage output = new FENDEVO.SVRowWiseImage())
									{
										FENDEVO.SVRowWiseImageProcessor.Default.Subtract(m1, m2, output, FENDEVO.ArithmeticScheme.XMinY_0);
										FENDEVOManagedInterface.ConvertFromSVRowWiseImage(output, m, z, t);
									}
								}
							}
						}
					}
				}
			}
			else
				m = sourceMask1;

			m.Tags["DerivedMask"] = sourceMask1;

			return m;
		}

		protected static Image GetPrimarMask(NewMeasurementRecipe measureRecipe, Field fov, Hashtable masks, ref string primaryMaskName)
		{
			if (measureRecipe == null || fov == null || masks == null)
				return null;

			Image primaryMask = null;

			#region **********  */ Find Primary Mask  /*  **********

			ArrayList maskslist = new ArrayList();
			foreach (DictionaryEntry de in masks)
			{
				Image msk = de.Value as Image;
				if (!maskslist.Contains(msk))
					maskslist.Add(msk);
			}
			if (maskslist.Count == 1)
			{
				foreach (DictionaryEntry de in masks)
				{
					primaryMask = de.Value as Image;
					primaryMaskName = (string)de.Key;
				}

				string[] maskMap = (string[])measureRecipe.MaskMapping[primaryMaskName];
				if (maskMap != null && maskMap.Length == 2)
				{
					measureRecipe.PrimaryChannel = maskMap[0];
					measureRecipe.PrimaryMask = maskMap[1];

					if (measureRecipe.UseIndexMapping)
					{
						int[] indexes = (int[])measureRecipe.MaskIndexMapping[primaryMaskName];
						measureRecipe.PrimaryChannelIndex = indexes[0];
						measureRecipe.PrimaryMaskIndex = indexes[1];
					}
				}
			}
			else if (measureRecipe.MaskMapping.ContainsKey(measureRecipe.Template.Config.PrimaryMask))
			{
				int[] indexes = null;
				string[] maskMap = null;

				if (measureRecipe.UseIndexMapping)
				{
					indexes = (int[])measureRecipe.MaskIndexMapping[measureRecipe.Template.Config.PrimaryMask];
					primaryMask = ImagingUtility.GetMask(fov, indexes[0], indexes[1]);
				}
				else
				{
					maskMap = (string[])measureRecipe.MaskMapping[measureRecipe.Template.Config.PrimaryMask];
					primaryMask = ImagingUtility.GetMask(fov, maskMap[0], maskMap[1]);
				}

				primaryMaskName = measureRecipe.Template.Config.PrimaryMask;

				if (primaryMask == null)
				{
					if (maskMap == null)
						throw new Exception("Missing required prime mask (Mask " + indexes[1] + " of channel " + indexes[0] + ")" + " for " + measureRecipe.Template.Config.PrimaryMask + ".");

					throw new Exception("Missing required prime mask (" + maskMap[1] + " of " + maskMap[0] + " channel)" + " for " + measureRecipe.Template.Config.PrimaryMask + ".");
				}

				maskMap = (string[])measureRecipe.MaskMapping[measureRecipe.Template.Config.PrimaryMask];
				if (maskMap != null && maskMap.Length == 2)
				{
					measureRecipe.PrimaryChannel = maskMap[0];
					measureRecipe.PrimaryMask = maskMap[1];

					if (measureRecipe.UseIndexMapping)
					{
						measureRecipe.PrimaryChannelIndex = indexes[0];
						measureRecipe.PrimaryMaskIndex = indexes[1];
					}
				}
			}
			else
			{
				throw new Exception("Missing required prime mask (" + measureRecipe.Template.Config.PrimaryMask + ").");
			}

			#endregion

			return primaryMask;
		}

		protected static string GetUniqueMaskName(NewMeasurementRecipe measureRecipe, MaskAndChannelPair pair)
		{
			string uniqueMaskName = pair.ConfigMaskName;

			if (!pair.IsDerivedMask || pair.IsBoundaryMask)
			{
				string[] maskMap = null;

				if (pair.IsBoundaryMask)
				{
					string sourceMask1Name = string.Empty, sourceMask2Name = string.Empty, sourceOperator = string.Empty;
					bool isImported = false;

					if (measureRecipe.Template.Config.GetDerivedMaskInfo(pair.ConfigMaskName, ref sourceMask1Name, ref sourceMask2Name, ref sourceOperator, ref isImported)
						&& measureRecipe.MaskMapping.ContainsKey(sourceMask1Name))
					{
						maskMap = (string[])measureRecipe.MaskMapping[sourceMask1Name];
					}
				}
				else
				{
					maskMap = (string[])measureRecipe.MaskMapping[pair.ConfigMaskName];
				}

				string baseName = maskMap[1];
				int count = 0;

				foreach (DictionaryEntry de in measureRecipe.MaskMapping)
				{
					string[] item = de.Value as string[];

					if (item[1].Equals(baseName))
						count++;
				}

				uniqueMaskName = baseName;

				if (count > 1)
					uniqueMaskName = baseName + "(" + maskMap[0] + ")";

				if (pair.IsBoundaryMask)
					uniqueMaskName += "Boundary";
			}

			return uniqueMaskName;
		}

		[Conditional("DEBUG")]
		protected static void SaveImage(FENDEVO.SVRowWiseImage input, string path)
		{
			byte[] pixels = input.GetData();
			ImagingUtility.Save(new byte[][] { pixels }, input.Width, input.Height, path);
		}

		[Conditional("DEBUG")]
		protected static void SaveImage(DravoNia.Imaging.Image input, string path, int z, int t)
		{
			FENDEVO.SVRowWiseImage zti_minus_one = FENDEVOManagedInterface.ConvertToSVRowWiseImage(input, z, t);
			
			byte[] pixels = zti_minus_one.GetData();
			ImagingUtility.Save(new byte[][] { pixels }, input.Width, input.Height, path);
		}

		[Conditional("DEBUG")]
		protected static void Save16bitImage(FENDEVO.SVRowWiseImage input, string path)
		{
			byte[] pixels = input.GetData();
			int width = input.Width;
			int height = input.Height;
			using (Bitmap bmp = ImageUtil.MakeBitmap(width, height, pixels, new int[] { 0, 0, ImageUtil.FindMax(pixels, 16), 255 }))
			{
				bmp.Save(path);
			}
		}

		[Conditional("DEBUG")]
		protected static void Display16bitImageHistogram(FENDEVO.SVImage input)
		{
			ushort[] pixels = input.GetDataAsShort();

			ushort max = 0;
			int tooBigForDisplay = 3000;
			int[] histogram = new int[tooBigForDisplay + 1];

			for(int i = 0; i < pixels.Length; ++i)
			{
				if (pixels[i] < tooBigForDisplay)
					histogram[pixels[i]]++;

				if (pixels[i] > max)
					max = pixels[i];
			}

			int adjMax = max;
			if (adjMax > tooBigForDisplay)
				adjMax = tooBigForDisplay;

			for(int i = 0; i <= adjMax; ++i)
			{
				System.Console.WriteLine("[" + i + "] " + histogram[i]);
			}
		}

		[Conditional("DEBUG")]
		protected static void Display16bitImageHistogram(FENDEVO.SVRowWiseImage input)
		{
			ushort max = 0;
			int tooBigForDisplay = 3000;
			int[] histogram = new int[tooBigForDisplay + 1];

			for(int i = 0; i < input.Height; ++i)
			{
				ushort[] row = input.GetRowAsShort(i);
				for (int x = 0; x < row.Length; ++x)
				{
					if (row[x] < tooBigForDisplay)
						histogram[row[x]]++;

					if (row[x] > max)
						max = row[x];
				}
			}

			int adjMax = max;
			if (adjMax > tooBigForDisplay)
				adjMax = tooBigForDisplay;

			for(int i = 0; i <= adjMax; ++i)
			{
				System.Console.WriteLine("[" + i + "] " + histogram[i]);
			}
		}

		protected static void Display8bitImageHistogram(FENDEVO.SVImage input)
		{
			byte[] pixels = input.GetData();

			byte max = 0;
			int tooBigForDisplay = 0xFF;
			int[] histogram = new int[tooBigForDisplay + 1];

			for(int i = 0; i < pixels.Length; ++i)
			{
				if (pixels[i] < tooBigForDisplay)
					histogram[pixels[i]]++;

				if (pixels[i] > max)
					max = pixels[i];
			}

			int adjMax = max;
			if (adjMax > tooBigForDisplay)
				adjMax = tooBigForDisplay;

			for(int i = 0; i <= adjMax; ++i)
			{
				System.Console.WriteLine("[" + i + "] " + histogram[i]);
			}
		}

		protected static void Display8bitImageHistogram(FENDEVO.SVRowWiseImage input)
		{
			byte max = 0;
			int tooBigForDisplay = 0xff;
			int[] histogram = new int[tooBigForDisplay + 1];

			for (int i = 0; i < input.Height; ++i)
			{
				byte[] row = input.GetRow(i);
				for (int j = 0; j < row.Length; j++)
				{
					if (row[j] < tooBigForDisplay)
						histogram[row[j]]++;

					if (row[j] > max)
						max = row[j];
				}
			}

			int adjMax = max;
			if (adjMax > tooBigForDisplay)
				adjMax = tooBigForDisplay;

			for(int i = 0; i <= adjMax; ++i)
			{
				System.Console.WriteLine("[" + i + "] " + histogram[i]);
			}
		}

		public static byte[] GetMappedBuffer(Image image, int z, int t, int[] curve)
		{
			byte[] buffer = image.GetPixels(z, t, false);
			if (buffer == null)
				return null;

			if (curve != null)
				return ImageUtil.Convert(buffer, image.Precision, 8, curve, false);

			return buffer;
		}

		public static int[] GetMapping(Image image, bool allow16)
		{
			int[] curve = ImagingUtility.GetLutCurve(image, image.AssignedMapping);
			if (curve != null)
				return curve;

			if (image.Precision > 8 && !allow16)
				return new int[] { 0, 0, DataManager.Instance.GuessDeviceMax(image), 255 };

			return null;
		}

		public static FENDEVO.SVRowWiseImage GetNative(Image image, int z, int t, bool allow16)
		{
			if (image == null)
				return null;

			int[] curve = GetMapping(image, allow16);
			if (curve != null)
			{
				byte[] buffer = GetMappedBuffer(image, z, t, curve);
				return new FENDEVO.SVRowWiseImage(buffer, image.Width, image.Height);
			}
			else if (image.Precision > 8)
			{
				byte[] buffer = image.GetPixels(z, t, false);
				return new FENDEVO.SVRowWiseImage(buffer, image.Width, image.Height);
			}
			else
				return FENDEVOManagedInterface.ConvertToSVRowWiseImage(image, z, t);
		}

        protected static bool IsBlank(FENDEVO.SVRowWiseImage input)
        {
            byte[] rowWiseImgData = input.GetData();
            foreach (byte b in rowWiseImgData)
                if (b > 0) return false;
            return true;
        }

		#endregion

		#region Private Methods

		private static string GetOperationShortName(string operation)
		{
			string opName = string.Empty;
			switch (operation)
			{
				case "None":
					break;
				case "Ratio":
					opName = "Ratio";
					break;
				case "ReverseRatio":
					opName = "RvsRatio";
					break;
				case "Difference":
					opName = "Diff";
					break;
				case "ReverseDifference":
					opName = "RvsDiff";
					break;
				case "AbsDifference":
					opName = "AbsDiff";
					break;
				case "Max":
					opName = "Max";
					break;
				case "Min":
					opName = "Min";
					break;
				case "Mean":
					opName = "Mean";
					break;
				case "Contrast":
					opName = "Contrast";
					break;
				case "Log":
					opName = "Log";
					break;
			}

			return opName;
		}

  
		public static Feature[] GetPrimaryObjects(Field fov, string maskName, Image mask, FENDEVO.SVRowWiseImage labelPrimaryMask, int objectCount,
			Hashtable roiSettings, bool createOutline, bool removeObjects, int z, int t)
		{
			if (fov == null)
				throw new ArgumentNullException("fov");

			if (mask == null)
				throw new ArgumentNullException("mask");
			
			if (labelPrimaryMask == null)
				throw new ArgumentNullException("labelPrimaryMask");
			
			if (objectCount < 0)
				throw new ArgumentException("Expected object count greater than zero.");

			if (mask.Tags["DerivedMask"] != null)
				mask = (Image)mask.Tags["DerivedMask"];

			Feature[] primaryObjSet = fov.GetObjectsArray(mask, z, t, true);

			if (primaryObjSet.Length == 0 || primaryObjSet.Length != objectCount)
			{
				Image maskChannel = ImagingUtility.GetMaskChannel(fov, mask);

				primaryObjSet = MaskConversion.ConvertMaskToROIs(mask, maskChannel, labelPrimaryMask, objectCount, primaryObjSet.Length != objectCount, true, createOutline, z, t);

				FeatureOverlaySettings feat = null;
				if (roiSettings != null && roiSettings.ContainsKey(maskName))
					feat = roiSettings[maskName] as FeatureOverlaySettings;

				if (feat != null)
				{
					foreach (Feature f in primaryObjSet)
					{
						Feature curFeat = f;
						curFeat.Tags["ROI Type"] = maskName;
						curFeat.Tags["ROI Settings"] = feat;
					}
				}
			}
			else
			{
				Feature[] reorder = new Feature[objectCount];
				for (int i = 0; i < primaryObjSet.Length; i++)
				{
					int label = primaryObjSet[i].Label;
					if (label > 0 && label <= objectCount)
						reorder[label - 1] = primaryObjSet[i];
				}
				primaryObjSet = reorder;
			}

			return primaryObjSet;
		}

		protected static Hashtable GetFeatureLists(NewMeasurementRecipe measureRecipe, ArrayList uniqueMaskChannelPairs)
		{
			if (measureRecipe == null || uniqueMaskChannelPairs == null || uniqueMaskChannelPairs.Count == 0)
				return null;
			if (measureRecipe.Template == null || measureRecipe.Template.Config == null || measureRecipe.Template.Config.Categories == null || measureRecipe.Template.Config.Categories.Length == 0)
				return null;

			Hashtable maskToAllMeasures = new Hashtable();
			foreach (MaskAndChannelPair map in uniqueMaskChannelPairs)
				maskToAllMeasures[map.ConfigMaskName] = new ArrayList();

			foreach (MeasurementCategory category in measureRecipe.Template.Config.Categories)
			{
				if (category.SelectedSupportedFeatureCount > 0)
				{
					ArrayList feat1List = null;
					if (maskToAllMeasures.ContainsKey(category.Mask1Name))
						feat1List = maskToAllMeasures[category.Mask1Name] as ArrayList;

					ArrayList feat2List = null;
					if (maskToAllMeasures.ContainsKey(category.Mask2Name))
						feat2List = maskToAllMeasures[category.Mask2Name] as ArrayList;

					if (feat1List != null)
						GetAllSelectedFeaturesOfACategory(category, ref feat1List, ref feat2List);

					maskToAllMeasures[category.Mask1Name] = feat1List != null && feat1List.Count == 0 ? feat1List : removeDuplicateFeatures(feat1List);
					maskToAllMeasures[category.Mask2Name] = feat2List != null && feat2List.Count == 0 ? feat2List : removeDuplicateFeatures(feat2List);

				}
			}

			return maskToAllMeasures;
		}

		protected static ArrayList removeDuplicateFeatures(ArrayList featList)
		{
			ArrayList result = null;

			if (featList != null && featList.Count > 0)
			{
				ArrayList cmp = new ArrayList();
				result = new ArrayList();
				foreach (MeasureInfo mi in featList)
				{
					if (!cmp.Contains(mi.OfcMeasure))
					{
						cmp.Add(mi.OfcMeasure);
						result.Add(mi);
					}
				}
			}

			return result;
		}

		protected static bool GetAllSelectedFeaturesOfACategory(MeasurementCategory category, ref ArrayList feat1List, ref ArrayList feat2List)
		{
			GetAllSelectedFeaturesOfAGroup(category.DefaultGroup, ref feat1List, ref feat2List);
			GetAllSelectedFeaturesOfAGroup(category.AdditionalGroup, ref feat1List, ref feat2List);
			GetAllSelectedFeaturesOfAGroup(category.RobustGroup, ref feat1List, ref feat2List);

			return true;
		}

		protected static bool GetAllSelectedFeaturesOfAGroup(MeasurementGroup group, ref ArrayList feat1List, ref ArrayList feat2List)
		{
			if (group == null || group.SelectedSupportedFeatureCount == 0 || group.MeasurementLists == null || group.MeasurementLists.Length == 0)
			{
				return false;
			}

			foreach (MeasurementList ml in group.MeasurementLists)
			{
				GetAllSelectedFeaturesOfAList(ml, ref feat1List, ref feat2List);
			}

			return true;
		}

		protected static bool GetAllSelectedFeaturesOfAList(MeasurementList list, ref ArrayList feat1List, ref ArrayList feat2List)
		{
			if (list == null || list.Features == null || list.SelectedSupportedFeatureCount == 0)
			{
				return false;
			}

			foreach (SingleMeasurement sm in list.Features)
			{
				if (sm != null && sm.IsSelected)
				{
					OfcMeasure ofc = SVCellFeatureMgr.GetFeatureType(sm.Feature1);

					if (ofc != OfcMeasure.NA)
					{
						MeasurementUnitType unit = sm.UnitType;

						if (sm.OperationType == MeasurementOperationType.Ratio ||
							sm.OperationType == MeasurementOperationType.ReverseRatio)
						{
							unit = SingleMeasurement.LookupUnitType(ofc);
						}

						int dg = sm.UnitDegree;

						if (sm.OperationType == MeasurementOperationType.Ratio ||
							sm.OperationType == MeasurementOperationType.ReverseRatio ||
							sm.OperationType == MeasurementOperationType.Difference ||
							sm.OperationType == MeasurementOperationType.ReverseDifference ||
							sm.OperationType == MeasurementOperationType.AbsDifference ||
							sm.OperationType == MeasurementOperationType.Min ||
							sm.OperationType == MeasurementOperationType.Max ||
							sm.OperationType == MeasurementOperationType.Log ||
							sm.OperationType == MeasurementOperationType.Sum)
						{
							dg = SingleMeasurement.LookupUnitDegree(ofc);
						}

						MeasureInfo mi = new MeasureInfo();
						mi.OfcMeasure = ofc;
						mi.UnitType = unit;
						mi.UnitDegree = dg;
						feat1List.Add(mi);

						OfcMeasure ofc2 = SVCellFeatureMgr.GetFeatureType(sm.Feature2);

						if (feat2List != null && ofc2 != OfcMeasure.NA)
						{
							MeasurementUnitType unit2 = sm.UnitType;

							if (sm.OperationType == MeasurementOperationType.Ratio ||
								sm.OperationType == MeasurementOperationType.ReverseRatio)
							{
								unit2 = SingleMeasurement.LookupUnitType(ofc2);
							}

							int dg2 = sm.UnitDegree;

							if (sm.OperationType == MeasurementOperationType.Ratio ||
								sm.OperationType == MeasurementOperationType.ReverseRatio ||
								sm.OperationType == MeasurementOperationType.Difference ||
								sm.OperationType == MeasurementOperationType.ReverseDifference ||
								sm.OperationType == MeasurementOperationType.AbsDifference ||
								sm.OperationType == MeasurementOperationType.Min ||
								sm.OperationType == MeasurementOperationType.Max ||
								sm.OperationType == MeasurementOperationType.Log ||
								sm.OperationType == MeasurementOperationType.Sum)
							{
								dg2 = SingleMeasurement.LookupUnitDegree(ofc2);
							}

							MeasureInfo mi2 = new MeasureInfo();
							mi2.OfcMeasure = ofc2;
							mi2.UnitType = unit2;
							mi2.UnitDegree = dg2;
							feat2List.Add(mi2);
						}
					}
				}
			}

			return true;
		}

		protected static bool GetAllInterMaskFeaturesOfACategory(MeasurementCategory category, ref ArrayList featList)
		{
			GetAllInterMaskFeaturesOfAGroup(category.DefaultGroup, ref featList);
			GetAllInterMaskFeaturesOfAGroup(category.AdditionalGroup, ref featList);
			GetAllInterMaskFeaturesOfAGroup(category.RobustGroup, ref featList);

			return true;
		}

		protected static bool GetAllInterMaskFeaturesOfAGroup(MeasurementGroup group, ref ArrayList featList)
		{
			if (group == null || group.SelectedSupportedFeatureCount == 0 || group.MeasurementLists == null || group.MeasurementLists.Length == 0)
			{
				return false;
			}

			foreach (MeasurementList ml in group.MeasurementLists)
			{
				GetAllInterMaskFeaturesOfAList(ml, ref featList);
			}

			return true;
		}

		protected static bool GetAllInterMaskFeaturesOfAList(MeasurementList list, ref ArrayList featList)
		{
			if (list == null || list.Features == null || list.SelectedSupportedFeatureCount == 0)
			{
				return false;
			}

			foreach (SingleMeasurement sm in list.Features)
			{
				if (sm != null && sm.IsSelected && sm.IsDualFeature())
				{
					featList.Add(sm);
				}
			}

			return true;
		}

		protected static bool GetAllDerivedFeaturesOfACategory(MeasurementCategory category, ref ArrayList featList)
		{
			GetAllDerivedFeaturesOfAGroup(category.DefaultGroup, ref featList);
			GetAllDerivedFeaturesOfAGroup(category.AdditionalGroup, ref featList);
			GetAllDerivedFeaturesOfAGroup(category.RobustGroup, ref featList);

			return true;
		}

		protected static bool GetAllDerivedFeaturesOfAGroup(MeasurementGroup group, ref ArrayList featList)
		{
			if (group == null || group.SelectedSupportedFeatureCount == 0 || group.MeasurementLists == null || group.MeasurementLists.Length == 0)
			{
				return false;
			}

			foreach (MeasurementList ml in group.MeasurementLists)
			{
				GetAllDerivedFeaturesOfAList(ml, ref featList);
			}

			return true;
		}

		protected static bool GetAllDerivedFeaturesOfAList(MeasurementList list, ref ArrayList featList)
		{
			if (list == null || list.Features == null || list.SelectedSupportedFeatureCount == 0)
			{
				return false;
			}

			foreach (SingleMeasurement sm in list.Features)
			{
				if (sm != null && (sm.OperationType == MeasurementOperationType.Log))
				{
					featList.Add(sm);
				}
			}

			return true;
		}

		protected static ArrayList GetUniqueMaskChannelPairs(NewMeasurementRecipe recipe, Field fov)
		{
			ArrayList uniquePairs = new ArrayList();
			if (recipe.UseIndexMapping)
			{
				foreach (DictionaryEntry de in recipe.ChannelIndexMapping)
				{
					string mask = (string)de.Key;
					ArrayList indexes = de.Value as ArrayList;
					if (indexes != null && indexes.Count > 0)
					{
						foreach (int index in indexes)
						{
							string[] masks = recipe.Template.Config.GetRequiredMasks(mask);

							Image c = ImagingUtility.GetChannel(fov, index);

							if (c != null)
							{
								string channelName = c.Name;
								MaskAndChannelPair p1 = new MaskAndChannelPair(masks[0], channelName, recipe.Template.Config.IsBoundaryMask(masks[0]), recipe.Template.Config.IsDerivedMask(masks[0]));
								AddToUniqueMaskChannelPairList(uniquePairs, p1);

								if (masks.Length == 2)
								{
									MaskAndChannelPair p2 = new MaskAndChannelPair(masks[1], channelName, recipe.Template.Config.IsBoundaryMask(masks[1]), recipe.Template.Config.IsDerivedMask(masks[1]));
									AddToUniqueMaskChannelPairList(uniquePairs, p2);
								}
							}
							else
							{
								throw new Exception("Missing required channel (Channel " + index + ").");
							}
						}
					}
				}
			}
			else
			{
				foreach (DictionaryEntry de in recipe.ChannelMapping)
				{
					string mask = (string)de.Key;
					ArrayList names = de.Value as ArrayList;
					if (names != null && names.Count > 0)
					{
						foreach (string name in names)
						{
							string[] masks = recipe.Template.Config.GetRequiredMasks(mask);

							MaskAndChannelPair p1 = new MaskAndChannelPair(masks[0], name, recipe.Template.Config.IsBoundaryMask(masks[0]), recipe.Template.Config.IsDerivedMask(masks[0]));
							AddToUniqueMaskChannelPairList(uniquePairs, p1);

							if (masks.Length == 2)
							{
								MaskAndChannelPair p2 = new MaskAndChannelPair(masks[1], name, recipe.Template.Config.IsBoundaryMask(masks[1]), recipe.Template.Config.IsDerivedMask(masks[1]));
								AddToUniqueMaskChannelPairList(uniquePairs, p2);
							}
						}
					}
				}
			}

			return uniquePairs;
		}

		protected static bool AddToUniqueMaskChannelPairList(ArrayList lst, MaskAndChannelPair pair)
		{
			if (lst == null || pair == null)
				return false;

			bool found = false;
			foreach (MaskAndChannelPair check in lst)
			{
				if (check.SameAs(pair))
				{
					found = true;
					break;
				}
			}

			if (!found)
				lst.Add(pair);

			return true;
		}

        /// <summary>
        /// scaling for distance, area, depth, time, perimeter, max record len, min record len
        /// </summary>
        [Obsolete]
        protected static double[,] ScaleMeasurements(double[,] data, ArrayList info, FourRes units, FourRes rawUnits)
        {
            for (int i = 0; i < info.Count; i++)
            {
                MeasureInfo mi = (MeasureInfo)info[i];
                if (mi.UnitType == MeasurementUnitType.Intensity)
                {
                    if (mi.OfcMeasure == OfcMeasure.GOR)
                    {
                        if (rawUnits != units)
                        {
                            for (int r = 0; r < data.GetLength(0); r++)
                            {
                                data[r, i] *= Math.Pow(rawUnits.XRes, 2);
                            }
                        }
                    }
                }

                double scl = 1.0f;
                if (mi.UnitType == MeasurementUnitType.Distance)
                {
                    if (rawUnits != units)
                    {
                        for (int r = 0; r < data.GetLength(0); r++)
                        {
                            data[r, i] *= Math.Pow(rawUnits.XRes, mi.UnitDegree);
                        }
                    }
                    if (units.XYUnit != DistanceUnit.Pixel)
                    {
                        scl = Math.Pow(units.XRes, mi.UnitDegree);
                    }
                }
                else if (mi.UnitType == MeasurementUnitType.Depth)
                {
                    if (units.ZUnit != DistanceUnit.Pixel)
                    {
                        scl = Math.Pow(units.ZRes, mi.UnitDegree);
                    }
                }
                else if (mi.UnitType == MeasurementUnitType.Time)
                {
                    if (units.TUnit != TimeUnit.Framecount)
                    {
                        scl = Math.Pow(units.TRes, mi.UnitDegree);
                    }
                }

                if (scl != 1.0f)
                {
                    for (int r = 0; r < data.GetLength(0); r++)
                    {
                        data[r, i] *= scl;
                    }
                }
            }

            return data;
        }

        [Obsolete]
        protected static double[,,] ScaleMeasurements(double[,,] data, ArrayList info, FourRes units, FourRes rawUnits)
        {
            for (int i = 0; i < info.Count; i++)
            {
                MeasureInfo mi = (MeasureInfo)info[i];
                if (mi.UnitType == MeasurementUnitType.Intensity)
                {
                    if (mi.OfcMeasure == OfcMeasure.GOR)
                    {
                        if (rawUnits != units)
                        {
                            for (int l = 0; l < data.GetLength(0); l++)
                            {
                                for (int c = 0; c < data.GetLength(1); c++)
                                {
                                    data[l, c, i] *= Math.Pow(rawUnits.XRes, 2);
                                }
                            }
                        }
                    }
                }

                double scl = 1.0f;
                if (mi.UnitType == MeasurementUnitType.Distance)
                {
                    if (rawUnits != units)
                    {
                        for (int l = 0; l < data.GetLength(0); l++)
                        {
                            for (int c = 0; c < data.GetLength(1); c++)
                            {
                                data[l, c, i] *= Math.Pow(rawUnits.XRes, mi.UnitDegree);
                            }
                        }
                    }
                    if (units.XYUnit != DistanceUnit.Pixel)
                    {
                        scl = Math.Pow(units.XRes, mi.UnitDegree);
                    }
                }
                else if (mi.UnitType == MeasurementUnitType.Depth)
                {
                    if (units.ZUnit != DistanceUnit.Pixel)
                    {
                        scl = Math.Pow(units.ZRes, mi.UnitDegree);
                    }
                }
                else if (mi.UnitType == MeasurementUnitType.Time)
                {
                    if (units.TUnit != TimeUnit.Framecount)
                    {
                        scl = Math.Pow(units.TRes, mi.UnitDegree);
                    }
                }

                if (scl != 1.0f)
                {
                    for (int l = 0; l < data.GetLength(0); l++)
                    {
                        for (int c = 0; c < data.GetLength(1); c++)
                        {
                            data[l, c, i] *= scl;
                        }
                    }
                }
            }

            return data;
        }

		#endregion
		#region Boosted Features

		public void CalcBoosted(NewMeasurementRecipe measureRecipe, Feature[] primaryObjSet)
		{
			// Calculate boosted measurements
			int[] ids = DataManager.Instance.AcquireSampleIDs(primaryObjSet);

			for (int boostedIndex = 0; boostedIndex < measureRecipe.BoostedFeatureFormulas.Count; boostedIndex++)
				CalcBoosted(measureRecipe.BoostedFeatureDbNames[boostedIndex], ids, measureRecipe.BoostedFeatureFormulas[boostedIndex],
					measureRecipe.BoostedFeatureComponents[boostedIndex]);
		}

		public void CalcBoosted(string name, int[] owners, string formula, string[] components)
		{
			bool oldPreventLookup = DataManager.PreventLookups;
			DataManager.PreventLookups = DataManager.ConsumeLookupFlag();
			try
			{
				if (owners == null || formula == null || components == null)
					throw new ArgumentNullException(owners == null ? "owners" : formula == null ? "formula" : "components");

				double[] values = new double[owners.Length];
				using (Syncfusion.Calculate.CalcQuickBase calc = new Syncfusion.Calculate.CalcQuickBase())
				{
					for (int i = 0; i < owners.Length; i++)
					{
						for (int j = 0; j < components.Length; j++)
							calc[components[j]] = DataManager.Instance.GetValue(components[j], owners[i]).ToString();

						try { values[i] = double.Parse(calc.ParseAndCompute(formula)); }
						catch (FormatException) { values[i] = double.NaN; }
					}
				}
				DataManager.Instance.AddStats(name, owners, values);
			}
			finally
			{
				DataManager.PreventLookups = oldPreventLookup;
			}
		}
		#endregion
	}
}
