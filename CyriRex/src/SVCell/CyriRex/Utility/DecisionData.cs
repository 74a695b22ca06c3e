using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using DRAREMEX;
using ClassifierToolWrapper = DRAREMEX.ClassifierToolWrapper;
using SVCell.CyriRex.Recipes;
using DravoNia.Imaging;
using DravoNia.Mining.RTree.Objects;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace SVCell.CyriRex.Utility
{
	/// <summary>
	/// Summary description for DecisionData.
	/// </summary>
	public class DecisionData
	{
		/// <summary>
		/// This takes an array of strings that specifies what feats
		/// we will actually be handing to DRVML; and then it takes the list
		/// of Decision samples (Feature objects) and puts them in a
		/// format for RTree.
		///
		/// Outputs:  a RTreeDataSample array, where each DRVML sample is represented by one
		///           element in the array
		///
		/// Note:  if there are no features that we're supposed to hand to DRVML, returns
		///        null.
		///
		/// Note 2:  if a line in dataSamples hasn't been measured for the entire
		///          feature set, returns null.
		/// </summary>
        public static RTreeDataSample[] GetObjectMeasurements(ArrayList dataSamples,
														   string[] feats,
														   DecisionRecipe recipe)
		{
			if (dataSamples == null)
				return null;

			if (feats.Length <= 0)
			{
				Msg.Error("No data sample features are available.");
				return null;
			}

			RTreeDataSample[] samples = new RTreeDataSample[dataSamples.Count];

			try
			{
				for (int i = 0; i < dataSamples.Count; ++i)
				{
					Feature f = dataSamples[i] as Feature;

					// Each value lines up with the name at the same position in feats; -1.0 marks
					// a value that was not measured.
					double[] values = DataManager.Instance.GetValues(feats, f) as double[];

					bool isAnyValid = false;
					for (int j = 0; j < values.Length; j++)
					{
						if (values[j] != -1.0)
						{
							isAnyValid = true;
						}
					}

					// One sample with every value at -1.0 makes the whole call return null, not
					// just skip that sample.
					if (!isAnyValid) return null;
										
					ObjectLabelManager mgr = DataManager.Instance.GetDecisionLabelManager(f.Field);
					ObjectLabel label = (mgr == null) ? null : mgr.GetLabel(f);

					// Label index 0 is used when there is no recipe or template, or the object is unlabelled.
					int labelIndex = (recipe == null || recipe.Template == null || label == null) ? 0 : recipe.Template.GetLabelIndex(label.Name);

					samples[i] = new RTreeDataSample(
						values,
						labelIndex,
						(label == null ? "" : label.Name),
						1.0,
						f.ID,
						f.GetUnitBounds(),
						f.Field.Name,
						((f.Field as ModelBase).Tags.Contains("DecisionFovOrigID") ? new Guid((string)(f.Field.Tags["DecisionFovOrigID"])) : new Guid(f.Field.ID.ToString())));
				}
			}
			catch
			{
				//	could not convert Features to RTreeDataSample[] RTree format
				return null;
			}

			return samples;
		}

		/// <summary>
		/// Unlike GetObjectMeasurements, samples with no measured value are skipped here, so the
		/// result can be shorter than dataSamples or empty.
		/// </summary>
		public static global::DRAREMEX.ClassifierToolWrapper.Data[] ConvertSamplesToMLData(ArrayList dataSamples, string[] feats, DecisionRecipe recipe)
		{
			if (dataSamples == null || ArrayUtil.IsNullOrEmpty(feats))
				return null;

			List<global::DRAREMEX.ClassifierToolWrapper.Data> samples = new List<global::DRAREMEX.ClassifierToolWrapper.Data>();

			try
			{
				for (int i = 0; i < dataSamples.Count; ++i)
				{
					Feature f = dataSamples[i] as Feature;

					double[] values = DataManager.Instance.GetValues(feats, f) as double[];

					bool isAnyValid = false;
					for (int j = 0; j < values.Length; j++)
					{
						if (values[j] != -1.0)
						{
							isAnyValid = true;
							break;
						}
					}

					if (isAnyValid)
					{
						ObjectLabelManager mgr = DataManager.Instance.GetDecisionLabelManager(f.Field);
						ObjectLabel label = (mgr == null) ? null : mgr.GetLabel(f);

						int labelIndex = (recipe == null || recipe.Template == null || label == null) ? 0 : recipe.Template.GetLabelIndex(label.Name);
						ClassifierToolWrapper.Data data = new global::DRAREMEX.ClassifierToolWrapper.Data(labelIndex, values);
						samples.Add(data);
					}
				}
			}
			catch
			{
				//	could not convert Features to classifier data format
				return null;
			}

			return samples.ToArray();
		}

		/// <summary>
		/// The logging object.  This is initialized so that none of the
		/// other methods will have to create this object... making them
		/// faster.
		/// </summary>
		protected static LogMessenger Msg = new LogMessenger("Decision");
	}
}
