/*
 * Turns motility trajectories for one field into track features and writes their measurements to
 * the DataManager. processTrackedObjects filters the trajectories and creates one chained feature
 * per trajectory point, with the first point acting as the track head. For each track it builds a
 * per-point matrix of tracking features, adds optional windowed statistics, and stores the series
 * and per-trajectory stats under the track's sample ID. Across trajectories it keeps a division
 * map that links later splitting tracks to earlier parents, plus per-frame directedness sums.
 * After the loop it imports the track heads, prunes one-sided lineage links, and computes field,
 * lineage and polar measurements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

using DravoNia.Utility;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.RecipeApplication;
using ValbeVio.MainGUI.Util;
using ValbeVio.MainGUI.Stage;

using SVCell.SVException;
using ValbeVio.RalnoTec;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.WizarRecipes;
using SVCell.SVData;
using ValbeVio.SVTracking.Recipes;
using ValbeVio.SVTracking.TrackEditing;
using ValbeVio.SVTracking.WizardRecipes;

using DravoNia.Imaging;
using DravoNia.Imaging.Processors.FeatureProcessors;
using DravoNia.Imaging.Util;
using DravoNia.Modeling;
using DravoNia.Recipe;

namespace ValbeVio.SVTracking.MotilityTracking {
   public partial class MotilityTracking : SVModule {


		protected static bool processTrackedObjects(Field field, int channelIndex, int maskIndex, MotilityTracking_m.MotilityTrajectory[] trackedTrajectories,
																 MotilityTrackingSubRecipe recipe, int tStart, int tStop, int tFreq, IJobController controller) {
			// When the parent channel recipe asks for it, features already in this field are
			// deleted over an unbounded Z/T range before new tracks are created.
			if (((TrackingChannelSubRecipe)recipe.ParentRecipe).RemoveExistingTrackData) {
				FieldManagement.DeleteFeaturesInRange(
					 new List<Field>(new Field[] { field }),
					 ZTRange.Infinite,
					 false, true, true, true, true);
			}

			int[] directednessValIndices = null;
			int[] expValIndices = null;
			int[] statValIndices = null;
			int[] trajValIndices = null;
			int[] fieldValIndices = null;
			// With no measurement config a default template is used. An empty selection falls back
			// to every object, sample-stat and previous-state name; a non-empty one is always
			// topped up with the default feature names.
			TrackingMeasurementTemplate measurementConfig = recipe.MeasurementConfig ?? new TrackingMeasurementTemplate();
			HashSet<string> selectedNames = new HashSet<string>(measurementConfig.GetSelectedNames());
			if (selectedNames == null || selectedNames.Count == 0) {
				selectedNames = new HashSet<string>();
				selectedNames.UnionWith(TrackingMeasurementCalculator.AllObjectFeatureNames);
				selectedNames.UnionWith(TrackingMeasurementCalculator.SampleStatMeasureNames);
				selectedNames.UnionWith(TrackingMeasurementCalculator.PrevStateMeasureNames);
			}
			else {
				foreach (string defaultFeatureName in TrackingMeasurementCalculator.DefaultFeatureNames) {
					if (!selectedNames.Contains(defaultFeatureName)) {
						selectedNames.Add(defaultFeatureName);
					}
				}
			}
			// This set holds the raw user selection without the defaults added above. It decides
			// which features get columns in the per-point matrix (selectedTrackingFtNames).
			HashSet<string> sampleStatValNames = new HashSet<string>(measurementConfig.GetSelectedNames());
			// Each call returns the chosen names and fills the matching index array by ref. The
			// loops below use those indices to map positions back into the returned name arrays or
			// matrix columns, skipping negative entries.
			string[] selectedTrackingFtNames = TrackingMeasurementCalculator.GetSelectedMeasures(sampleStatValNames, TrackingMeasurementCalculator.AllObjectFeatureNames, ref directednessValIndices);
			string[] availableObjectFtNames = TrackingMeasurementCalculator.GetSelectedMeasures(selectedNames, TrackingMeasurementCalculator.AllObjectFeatureNames, ref expValIndices);
			string[] availableObjectSampFtNames = TrackingMeasurementCalculator.GetSelectedMeasures(selectedNames, TrackingMeasurementCalculator.SampleStatMeasureNames, ref statValIndices);
			string[] selectedTrajFtNames = TrackingMeasurementCalculator.GetSelectedMeasures(selectedNames, TrackingMeasurementCalculator.TrajectoryFeatureNamesMotility, ref trajValIndices);
			string[] selectedFieldFtNames = TrackingMeasurementCalculator.GetSelectedMeasures(selectedNames, TrackingMeasurementCalculator.FieldFeatureNamesMotility, ref fieldValIndices);
			List<Feature> trackedObjects = new List<Feature>();
			TrackingChannelSubRecipe parentChannelRecipe = (TrackingChannelSubRecipe)recipe.ParentRecipe;
			bool isPolarMin = false;
			bool isPolarMax = false;

			List<string> measurementNames = new List<string>();
			int trackCounter = 1;
			DravoNia.Imaging.Image mask = ImagingUtility.GetMask(field, channelIndex, maskIndex);
			Hashtable trajId2PrimaryFeatureMap = new Hashtable();

			//filter non tracks
			MotilityTracking_m.MotilityTrajectory[] trajectories;
			FilterTrajectories(field, parentChannelRecipe, trackedTrajectories, out trajectories);

			Dictionary<int, Feature> trackId2PrimaryFeature = new Dictionary<int, Feature>();
			Dictionary<int, Feature> label2PrimaryFeature = new Dictionary<int, Feature>();

			// Directedness also gets a field-level output. When it is selected, per-frame sums and
			// counts sized to the field's base span collect every track's values and are averaged
			// after the loop.
			int directenessIndex = -1;
			double[] directednessSum = null;
			int[] directenessNum = null;
			for (int index = 0; index < selectedTrackingFtNames.Length; ++index) {
				if ("Directedness".Equals(selectedTrackingFtNames[index])) {
					directenessIndex = index;
					break;
				}
			}
			if (directenessIndex >= 0) {
				directednessSum = new double[field.BaseSpan];
				directenessNum = new int[field.BaseSpan];
			}

			if (trajectories.Length > 0) {
				int[] trackIds = new int[trajectories.Length];
				Feature[] trackInitFeatures = new Feature[trajectories.Length];
				// The nested job is advanced once per trajectory, so progress counts trajectories,
				// not points.
				using (IJob job = controller.StartNestedJob(trajectories.Length, "Processing trajectories...")) {
					for (int trajIndex = 0; trajIndex < trajectories.Length; ++trajIndex)
					{
						MotilityTracking_m.MotilityTrajectory trajectory = trajectories[trajIndex];
						trackIds[trajIndex] = -1;
						int timeZero = trajectory.StartFrame;
						Feature track = null;
						int numTrajPoints = trajectory.FrameCount;

						// There is one row per trajectory point. objFtMat has a column per
						// selected tracking feature, and sampleStatMat reserves one column per
						// (statistic, feature) pair.
						double[,] objFtMat = new double[numTrajPoints, selectedTrackingFtNames.Length];
						double[,] sampleStatMat = new double[numTrajPoints, (availableObjectSampFtNames.Length * selectedTrackingFtNames.Length)];

						string[] allexpValNames = null;
						double[,] expValMat = null;
						Feature oldFeature = null;
						// The loop runs FrameCount times while trajFrameIndex walks the stored
						// points from StartIndex. Once it passes EndIndex, a point at (0,0) is
						// made up with frame StartFrame + trajPointIndex so the rows still cover
						// the full frame count.
						for (int trajPointIndex = 0, trajFrameIndex = trajectory.StartIndex; trajPointIndex < numTrajPoints; ++trajPointIndex, ++trajFrameIndex) {
							ObjectTracking_m.TrajectoryPoint trajPoint = null;
							if (trajFrameIndex <= trajectory.EndIndex) {
								trajPoint = trajectory[trajFrameIndex];
							}
							else {
								trajPoint = new ObjectTracking_m.TrajectoryPoint();
								trajPoint.XLoc = 0;
								trajPoint.YLoc = 0;
								trajPoint.FrameNum = trajectory.StartFrame + trajPointIndex;
							}

							// timeZero is the current point's frame. It sets the feature's time
							// and is compared with StartFrame/EndFrame below to spot the first and
							// last points.
							timeZero = trajPoint.FrameNum;
							Feature trackedObject = SVTracking.createFeatureAt(field, trajPoint.XLoc, trajPoint.YLoc, trajPoint.ZLoc, timeZero);
							trackedObject.Tags["PrimaryObject"] = true;
							trackedObject.Tags["Mask"] = mask;
							trackedObject.Tags["MaskID"] = mask.ID;
							// Both states are packed into one number, e.g. State 2 with
							// ModeledState 3 gives 3002.
							trackedObject.Tags["MotilityState"] = trajPoint.State + trajPoint.ModeledState * 1000;

							trackedObject.TrackBoundingBoxCenter = new PointF((float)((trajPoint.RoiX0 + trajPoint.RoiX1) * 0.5), (float)((trajPoint.RoiY0 + trajPoint.RoiY1) * 0.5));
							// Extent is inclusive of both ROI edges, so RoiX0 = 10 and RoiX1 = 19
							// give a width of 10.
							trackedObject.Extent = new FourSpace(trajPoint.RoiX1 - trajPoint.RoiX0 + 1, trajPoint.RoiY1 - trajPoint.RoiY0 + 1, trackedObject.Depth, trackedObject.Span);

							// The first point becomes the track head. Only the head is added to
							// field.Objects and named after its label, and it is the entry used in
							// both lookup maps and later in trackInitFeatures.
							if (track == null) {
								track = trackedObject;
								field.Objects.Add(track);
								track.AddToLinkToDataManager(true);
								trackInitFeatures[trajIndex] = track;
								track.Name = String.Format("Track {0}", track.Label);
								track.Tags["TrackID"] = track.Label;
								++trackCounter;
								label2PrimaryFeature[track.Label] = track;
								trackId2PrimaryFeature[trajectory.ID] = track;
							}

							// Each point is connected to the one before it ahead of the
							// measurement loop, where the State case inspects the point's
							// Predecessor.
							if (oldFeature != null) {
								TrackEditUtil.ConnectTrackPoints(oldFeature, trackedObject);
							}
							oldFeature = trackedObject;

							// Object features are computed for the stored point at trajFrameIndex.
							// They are indexed by the positions that expValIndices refers to.
							double[] values = calcObjectFeatures(trajectory, trajFrameIndex, recipe.ReferenceDirectionAngle, availableObjectFtNames);

							double newX = double.NaN;
							double newY = double.NaN;
							double newState = double.NaN;
							if (trajFrameIndex <= trajectory.EndIndex) {
								double[] objIdMsrmts = calcObjectFeatures(trajectory, trajFrameIndex, recipe.ReferenceDirectionAngle, new string[] { "Object ID" });
								if (!ArrayUtil.IsNullOrEmpty(objIdMsrmts)) {
									int objID = (int)objIdMsrmts[0];
								}
							}

							DataManager.Instance.AcquireSampleID(trackedObject);

							// X, Y and State are also captured for updating the feature. Any value
							// whose name is in the raw selection is copied into objFtMat at the
							// column given by directednessValIndices. An exception skips only that
							// one measurement.
							for (int index = 0; index < expValIndices.Length; ++index) {
								int orgIndex = expValIndices[index];
								if (orgIndex < 0)
									continue;
								try {
									switch (availableObjectFtNames[orgIndex]) {
										case "X":
											newX = values[orgIndex];
											break;
										case "Y":
											newY = values[orgIndex];
											break;
										case "State":
											// A stable point whose predecessor was merging is
											// re-labelled as splitting.
											if (values[orgIndex] == ObjectTracking_m.TrajectoryPoint.ALG_STABLE_STATE_VAL()
													&& trackedObject.Predecessor != null
													&& trackedObject.Predecessor.TrackingState == ObjectTracking_m.TrajectoryPoint.ALG_MERGING_STATE_VAL()) {
												newState = ObjectTracking_m.TrajectoryPoint.ALG_SPLITING_STATE_VAL();
											}
											else
												newState = values[orgIndex];
											// The stored State series value is scaled by ten
											// (state 2 becomes 20) after newState has been taken,
											// so the state checks below use the unscaled value.
											values[orgIndex] *= 10.0;
											break;
									}
									if (sampleStatValNames.Contains(availableObjectFtNames[orgIndex])) {
										objFtMat[trajPointIndex, directednessValIndices[index]] = values[orgIndex];
									}
								} catch {
									//ignore
								}
							}

							// The location moves only when both X and Y were measured; otherwise
							// the position from createFeatureAt stays.
							if (!double.IsNaN(newX) && !double.IsNaN(newY)) {
								trackedObject.Location = FourCoord.FromXY(newX, newY, trackedObject.Location);
							}

							// Only merging and splitting states override the feature's
							// TrackingState, and they are flagged BypassState.
							if (newState == ObjectTracking_m.TrajectoryPoint.ALG_MERGING_STATE_VAL() || newState == ObjectTracking_m.TrajectoryPoint.ALG_SPLITING_STATE_VAL()) {
								trackedObject.TrackingState = (int)newState;
								trackedObject.Tags["BypassState"] = true;
							}

							int algDivisionState = ObjectTracking_m.TrajectoryPoint.ALG_DIVISION_STATE_VAL();
							// A trajectory that ends in division records its track head under the
							// trajectory ID. Later trajectories that start by splitting look it up
							// here.
							if (timeZero == trajectory.EndFrame && (int)newState == algDivisionState) {
								trajId2PrimaryFeatureMap[trajectory.ID] = track;
							}

							int newSplitState = ObjectTracking_m.TrajectoryPoint.ALG_SPLITING_STATE_VAL();
							// The parent is found through the point's SharingTIndex. Only
							// trajectories processed earlier in the array can be found. A missing
							// key yields null from the Hashtable, so no link is made.
							if (timeZero == trajectory.StartFrame && (int)newState == newSplitState && recipe.EnableLineage) {
								Feature parentTrack = trajId2PrimaryFeatureMap[trajPoint.SharingTIndex] as Feature;
								if (parentTrack != null) {
									// int.MinValue marks an empty child slot. The first splitting
									// child fills Child1 and any later one fills Child2.
									if (parentTrack.Child1LabelID == int.MinValue)
										parentTrack.Child1LabelID = track.Label;
									else
										parentTrack.Child2LabelID = track.Label;

									track.ParentLabelID = parentTrack.Label;
								}
							}

							// The column set for raw per-point measurements is fixed by the first
							// point's keys. Later points get NaN for missing keys, and any extra
							// keys they carry are ignored.
							int numMeasurements = trajPoint.Measurements.Keys.Count;
							if (expValMat == null) {
								allexpValNames = new string[numMeasurements];
								trajPoint.Measurements.Keys.CopyTo(allexpValNames, 0);
								expValMat = new double[numTrajPoints, numMeasurements];
							}
							for (int expindex = 0; expindex < allexpValNames.Length; ++expindex) {
								if (trajPoint.Measurements.ContainsKey(allexpValNames[expindex])) {
									expValMat[trajPointIndex, expindex] = trajPoint.Measurements[allexpValNames[expindex]];
								}
								else {
									expValMat[trajPointIndex, expindex] = double.NaN;
								}
							}

						}

						if (directenessIndex >= 0) {
							//Outputting field mean of directedness
							for (int i = trajectory.StartFrame; i <= trajectory.EndFrame; ++i) {
								directednessSum[i] += objFtMat[i - trajectory.StartFrame, directenessIndex];
								directenessNum[i]++;
							}
						}

						if (availableObjectSampFtNames.Length > 0) {
							for (int i = 0; i < numTrajPoints; ++i) {
								//actual frame number on trajectory
								int actualFrameID;
								if (trajectory.StartIndex + i <= trajectory.EndIndex) {
									ObjectTracking_m.TrajectoryPoint trajPoint = trajectory[trajectory.StartIndex + i];
									actualFrameID = trajPoint.FrameNum;
								}
								else {
									actualFrameID = trajectory.StartFrame + i;
								}

								Feature currObject = track.GetTrajectoryPointAt(actualFrameID);
								int trajSampleID = DataManager.Instance.AcquireSampleID(currObject);

								ZTRange trajRange = DataManager.GetSingleFrameRange(actualFrameID);

								// The name list is rebuilt for every row, so after the loop it
								// describes the column order of the last row. That order is the
								// same for every row.
								measurementNames = new List<string>();
								// The window grows with the point index and is capped by
								// SampleWindowSize; a size of zero or less means all points so
								// far. With a size of 3, point i = 1 uses rows 0–1 and point i = 5
								// uses rows 3–5.
								int windowSamples = i + 1;
								int transformIndex = 0;
								for (int originalIndex = 0; originalIndex < selectedTrackingFtNames.Length; ++originalIndex) {
									//Time-based windowing measurements are computed for motility measurements only
									if (ArrayUtil.ContainsOnce(TrackingMeasurementCalculator.MotilityMeasureNames, selectedTrackingFtNames[originalIndex])) {
										int effecWindowSize = recipe.SampleWindowSize;
										if (effecWindowSize <= 0 || effecWindowSize > windowSamples) {
											effecWindowSize = windowSamples;
										}
										double[] vals = new double[effecWindowSize];
										for (int j = 0; j < effecWindowSize; j++) {
											vals[j] = objFtMat[i - (effecWindowSize - j - 1), originalIndex];

										}
										for (int expSamIndex = 0; expSamIndex < statValIndices.Length; ++expSamIndex) {
											if (statValIndices[expSamIndex] >= 0) {
												string expMeasureName = availableObjectSampFtNames[statValIndices[expSamIndex]];
												double calcValue = Double.NaN;
												//calc calcValue
												if (trajectory.StartIndex + i <= trajectory.EndIndex) {
													if (expMeasureName.ToLower().Equals("min")) {
														calcValue = Statistics.CalcMin(vals);
													}
													else if (expMeasureName.ToLower().Equals("max")) {
														calcValue = Statistics.CalcMax(vals);
													}
													else if (expMeasureName.ToLower().Equals("avg")) {
														calcValue = Statistics.CalcMean(vals);
													}
													else if (expMeasureName.ToLower().Equals("sum")) {
														calcValue = Statistics.CalcSum(vals);
													}
													else if (expMeasureName.ToLower().Equals("diff prev")) {
														calcValue = vals.Length >= 2 ? vals[vals.Length - 1] - vals[vals.Length - 2] : vals[vals.Length - 1];
													}
													else if (expMeasureName.ToLower().Equals("diff start")) {
														calcValue = vals[vals.Length - 1] - vals[0];
													}
												}
												// Names take the form "Stat(Feature)", e.g.
												// "max(Speed)". Per-point series are written only
												// for points other than the head; the head's values
												// go out through the combined matrix below.
												string expMeasurement = String.Format("{0}({1})", expMeasureName, selectedTrackingFtNames[originalIndex]);
												if (currObject != track && currObject != null) {
													DataManager.Instance.AddSeries(expMeasurement, trajSampleID, trajRange, new double[] { calcValue }, true);
												}
												measurementNames.Add(expMeasurement);
												sampleStatMat[i, transformIndex] = calcValue;
												++transformIndex;
											}
										}
									}
								}
							}
						}

						string[] seriesNames = selectedTrackingFtNames;
						// Statistic columns are appended to the feature matrix only when a
						// positive window size was set and at least one statistic name was
						// produced.
						if (recipe.SampleWindowSize > 0 && sampleStatMat.GetLength(0) == objFtMat.GetLength(0) && measurementNames.Count > 0) {
							double[,] combinedMat = new double[objFtMat.GetLength(0), objFtMat.GetLength(1) + measurementNames.Count];
							for (int row = 0; row < combinedMat.GetLength(0); ++row) {
								int col = 0;
								for (int ftIndex = 0; ftIndex < objFtMat.GetLength(1); ++ftIndex, ++col) {
									combinedMat[row, col] = objFtMat[row, ftIndex];
								}
								for (int statIndex = 0; statIndex < measurementNames.Count; ++statIndex, ++col) {
									combinedMat[row, col] = sampleStatMat[row, statIndex];
								}
							}
							objFtMat = combinedMat;
							seriesNames = new string[selectedTrackingFtNames.Length + measurementNames.Count];
							selectedTrackingFtNames.CopyTo(seriesNames, 0);
							measurementNames.CopyTo(seriesNames, selectedTrackingFtNames.Length);
						}

						// Merges the feature series with the raw per-point measurements, returning
						// the combined names and matrix through the ref arguments.
						DataManager.CombineSeries(
							 seriesNames, allexpValNames,
							 objFtMat, expValMat,
							 ref seriesNames, ref objFtMat
						);

						// trackIds keeps -1 for any trajectory without a track; otherwise it holds
						// the track's sample ID for the polar step below.
						if (track != null) {
							trackedObjects.Add(track);
							int sampleID = DataManager.Instance.AcquireSampleID(track);
							// The series time range starts at the trajectory's first frame and
							// spans as many frames as the matrix has rows.
							ZTRange timeSeqRange = DataManager.GetFrameRange(trajectory.StartFrame, objFtMat.GetLength(0), true);
							trackIds[trajIndex] = sampleID;

							if (seriesNames.Length > 0) {
								DataManager.Instance.AddSeries(seriesNames, sampleID, timeSeqRange, objFtMat, true);
							}
							track.Tags["StartFrame"] = trajectory.StartFrame;
							track.Tags["EndFrame"] = trajectory.EndFrame;
							double[] trajFtVals = TrackingMeasurementCalculator.calcTrajectoryFeatures(trajectory, selectedTrajFtNames, tStart, tStop, tFreq,
																																	 recipe.ReferenceDirectionAngle);
							string[] trajFtNames;
							double[] trajFtTrackVals;
							string[] trajFtMeasurements;
							int numTrajFtMeasurements = trajectory.Measurements.Keys.Count;
							trajFtMeasurements = new string[numTrajFtMeasurements];
							trajectory.Measurements.Keys.CopyTo(trajFtMeasurements, 0);
							trajFtTrackVals = new double[numTrajFtMeasurements];
							for (int index = 0; index < trajectory.Measurements.Keys.Count; ++index) {
								trajFtTrackVals[index] = trajectory.Measurements[trajFtMeasurements[index]];
							}

							// Trajectory stats are the computed trajectory features followed by
							// the trajectory's own measurements, with names and values joined in
							// the same order.
							trajFtNames = new string[selectedTrajFtNames.Length + trajFtMeasurements.Length];
							selectedTrajFtNames.CopyTo(trajFtNames, 0);
							trajFtMeasurements.CopyTo(trajFtNames, selectedTrajFtNames.Length);
							double[] allTrajFtVals = new double[trajFtVals.Length + trajFtTrackVals.Length];
							trajFtVals.CopyTo(allTrajFtVals, 0);
							trajFtTrackVals.CopyTo(allTrajFtVals, trajFtVals.Length);
							DataManager.Instance.AddStats(trajFtNames, sampleID, allTrajFtVals);
						}
						job.Advance();
					}
				}
				if (directenessIndex >= 0) {
					int fieldExtValId = DataManager.Instance.AcquireSampleID(field);
					ZTRange fieldExtRange = new ZTRange(0, field.BaseSpan - 1);
					double[] meanOfDirectedness = new double[field.BaseSpan];
					for (int i = 0; i < field.BaseSpan; ++i) {
						// Frames no track covered get 0 instead of a division by zero.
						meanOfDirectedness[i] = directenessNum[i] > 0 ? directednessSum[i] / directenessNum[i] : 0;
					}
					DataManager.Instance.AddSeries("Mean of Directedness", fieldExtValId, fieldExtRange, meanOfDirectedness, true).ForFovs = true;
				}

				// Only the track heads are imported; the remaining points are reached through
				// their track links.
				ObjectManager.Instance.ImportAll(trackInitFeatures);

				foreach (Feature trackFeature in trackedObjects) {
					// Parent–child links are kept only when both children were assigned. A parent
					// with a single child has that child detached on both sides.
					if (trackFeature.Child1LabelID != int.MinValue && trackFeature.Child2LabelID == int.MinValue) {
						trackFeature.Child1.Parent = null;
						trackFeature.Child1 = null;
					}
					else if (trackFeature.Child1LabelID == int.MinValue && trackFeature.Child2LabelID != int.MinValue) {
						trackFeature.Child2.Parent = null;
						trackFeature.Child2 = null;
					}
				}

				// Field measurements use the filtered trajectories, not the original input array.
				TrackingMeasurementCalculator.processFieldMeasurements(trajectories, field, selectedFieldFtNames, tStart, tStop, tFreq);
				if (recipe.EnableLineage) {
					foreach (Feature trackFeature in trackedObjects) {
						TrackingMeasurementCalculator.calcLineageFeatures(trackFeature);
					}
				}


				// Polar local min/max values are added only when the selected names call for them.
				// They are keyed by the sample IDs gathered in trackIds.
				WizardMeasurementUtil.AddPolarMinMax(selectedTrackingFtNames, availableObjectFtNames, out isPolarMin, out isPolarMax);
				if (isPolarMin || isPolarMax) {
					TrackingMeasurementCalculator.AddPolarLocalMaxMin(trajectories, trackIds, isPolarMin, isPolarMax);
				}
			}
			// Tags the channel mask with the list of track heads; ConvertAll hands over a new list
			// rather than trackedObjects itself.
			ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, "Trajectories",
															   trackedObjects.ConvertAll<Feature>(f => { return f; }),
															   false);
			// The method returns true on every path shown.
			return true;
		}
	}
}
