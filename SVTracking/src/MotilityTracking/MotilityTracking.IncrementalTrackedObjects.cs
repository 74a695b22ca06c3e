/*
 * Builds or extends one track feature per tracked trajectory of a field and computes that track's
 * per-frame, windowed and per-trajectory measurements. The measurement selection from the recipe
 * is first split into object, sample-statistic, trajectory and field name lists. Each filtered
 * trajectory is then either started as a new track head or has its newest point linked onto the
 * feature already recorded for its ID. Its values go into the DataManager series and stats, and
 * division/splitting states link parents and children across iterations. After the loop come the
 * field mean directedness, the import of new heads, lineage and polar extremes, and the track list
 * is saved as the "Trajectories" tag on the channel mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using DravoNia.Imaging;
using DrawingImage = DravoNia.Imaging.Image;
using DravoNia.Modeling;
using DravoNia.Utility;
using Stats = DravoNia.Utility.Statistics;
using ValbeVio.SVTracking.Recipes;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.WizarRecipes;
using ValbeVio.MainGUI.Modules;

namespace ValbeVio.SVTracking.MotilityTracking
{
    public partial class MotilityTracking : SVModule
    {
        #region Protected Methods
        /// <summary>
        /// Starts processing time points.
        /// </summary>
        /// <param name="field">Field containing images.</param>
        /// <param name="channelIndex">Which channel of the field to use.</param>
        /// <param name="tStart">First index to analyze.</param>
        /// <param name="tStop">Last index to analyze.</param>
        /// <param name="controller">To hear about pausing, cancelling.</param>
        /// <param name="trackingData">Tracking results to process.</param>
        /// <param name="recipe">Execution parameters.</param>
        /// <returns>Whether the processing completed successfully.</returns>
		protected static bool processTrackedObjectsIncremental( Field field, int channelIndex, int maskIndex, MotilityTracking_m.MotilityTrackingDataWrapper trackingData,
			Dictionary<int,Feature> tracksToFeatures,
			MotilityTrackingSubRecipe recipe, int tStart, int tStop, int tFreq, IJobController controller )
        {
            bool fieldFoundPolar = false, fieldFoundNominal = false;
            int localized_time_point = 0;
            // The index arrays below start null and are filled through the ref arguments of
            // GetSelectedMeasures; entries below zero are treated later as "not selected" and
            // skipped.
            int[] selectedMeasureIndices = null;
            int[] nominalFieldIndices = null;
            int[] objFeatureIndices = null;
            int[] fsIndices = null;
            int[] fieldIndices = null;

			// A recipe without a measurement configuration falls back to a fresh template, so the
			// selection below is read from its defaults.
			TrackingMeasurementTemplate template = recipe.MeasurementConfig ?? new TrackingMeasurementTemplate();
			HashSet<string> setToUse = new HashSet<string>( template.GetSelectedNames() );
			// setToUse decides what gets computed; an empty selection widens it to every object,
			// sample-statistic and previous-state name, while a non-empty one only gains the
			// default names.
			if(setToUse == null || setToUse.Count==0)
			{
				//If nothing is checked, use them all
				setToUse = new HashSet<string>();
				setToUse.UnionWith( TrackingMeasurementCalculator.AllObjectFeatureNames );
				setToUse.UnionWith( TrackingMeasurementCalculator.SampleStatMeasureNames );
				setToUse.UnionWith( TrackingMeasurementCalculator.PrevStateMeasureNames );
			}
			else
			{
				//Ensure some needed measures are always included
				foreach(string measName in TrackingMeasurementCalculator.DefaultFeatureNames)
				{
					if(!setToUse.Contains( measName ))
					{
						setToUse.Add( measName );
					}
				}
			}
			// selectedNames keeps the raw selection without the defaults added above, so measures
			// (and the columns of the stored series) come only from names the template marks
			// selected.
			HashSet<string> selectedNames = new HashSet<string>( template.GetSelectedNames() );

            // Each call intersects a name set with one catalogue: measures and objMeasures from
            // the object features, sampleStats from the sample statistics, fs from the trajectory
            // features and traj from the field features.
            string[] measures = TrackingMeasurementCalculator.GetSelectedMeasures( selectedNames, TrackingMeasurementCalculator.AllObjectFeatureNames, ref selectedMeasureIndices );
            string[] objMeasures = TrackingMeasurementCalculator.GetSelectedMeasures( setToUse, TrackingMeasurementCalculator.AllObjectFeatureNames, ref nominalFieldIndices );
            string[] sampleStats = TrackingMeasurementCalculator.GetSelectedMeasures( setToUse, TrackingMeasurementCalculator.SampleStatMeasureNames, ref objFeatureIndices );
            string[] fs = TrackingMeasurementCalculator.GetSelectedMeasures( setToUse, TrackingMeasurementCalculator.TrajectoryFeatureNamesMotility, ref fsIndices );
            string[] traj = TrackingMeasurementCalculator.GetSelectedMeasures( setToUse, TrackingMeasurementCalculator.FieldFeatureNamesMotility, ref fieldIndices );

            List<Feature> trackingFeatures = new List<Feature>();
            List<string> localMeasures = new List<string>();

            int nextLabel = 1;
			// The mask is fetched once and tagged onto every new trajectory point, so all points
			// refer to the same mask object and ID.
			DrawingImage mask = ImagingUtility.GetMask( field, channelIndex, maskIndex );
            // Maps a trajectory ID to the track feature whose last point is in the division state,
            // so a later trajectory that starts by splitting can find its parent through
            // SharingTIndex.
            Hashtable sharingFeatureTable = new Hashtable();
            {
                MotilityTracking_m.MotilityTrajectory[] trajectories;


                TrackingChannelSubRecipe tct = (TrackingChannelSubRecipe) recipe.ParentRecipe;
                // Only the trajectories that pass the channel recipe's filter are processed; the
                // rest of the method indexes into this filtered array.
                FilterTrajectories(field, tct, trackingData.Trajectories, out trajectories);

                if (trajectories.Length == 0)
                {
                    // With nothing to process, an empty track list still replaces the
                    // "Trajectories" tag and the call reports success.
                    ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, "Trajectories", trackingFeatures.ConvertAll(f => f), false);
                    return true;
                }

                Dictionary<int, Feature> createdFeatures = new Dictionary<int, Feature>();
                Dictionary<int, Feature> localFeatures = new Dictionary<int, Feature>();
                {
                    int directednessIndex = -1;
                    double[] sumDirectedness = null;
                    int[] countDirectedness = null;

                    // Directedness is averaged per frame for the field only when it is one of the
                    // selected measures; its column index in seriesVals is remembered here.
                    for (int mIndex = 0; mIndex < measures.Length; mIndex++)
                    {
                        if ("Directedness".Equals(measures[mIndex]))
                        {
                            directednessIndex = mIndex;
                            break;
                        }
                    }

                    if (directednessIndex >= 0)
                    {
                        // Both arrays are indexed by absolute frame number, so they span the
                        // field's whole base span rather than one trajectory.
                        sumDirectedness = new double[field.BaseSpan];
                        countDirectedness = new int[field.BaseSpan];
                    }

                    ZTRange localRange = null;
                    // Holds the DataManager sample ID of each trajectory's track in the same order
                    // as trajectories; it stays -1 for trajectories skipped below.
                    int[] signatureTrackDistanceFeats = new int[trajectories.Length];

                    // Only newly created track heads are collected here for the import after the
                    // loop; extended tracks are already known.
                    List<Feature> trackingHeadsCreated = new List<Feature>();

                    // The nested job counts one step per trajectory, and the step is advanced for
                    // skipped trajectories too.
                    using (IJob tipsJob = controller.StartNestedJob(trajectories.Length, "Processing trajectories..."))
                    {
                        for (int i = 0; i < trajectories.Length; i++)
                        {
                            Msg.Debug("Processing trajectory {0} of {1}", i, trajectories.Length);
                            MotilityTracking_m.MotilityTrajectory trajectory = trajectories[i];
                            ObjectTracking_m.TrajectoryPoint cur_to = null;
                            signatureTrackDistanceFeats[i] = -1;

                            Feature oldFeature = null;
                            // A trajectory ID with no recorded feature leaves oldFeature null,
                            // which makes it a new track.
                            tracksToFeatures.TryGetValue(trajectory.ID, out oldFeature);
                            // A trajectory is processed when it has no track yet, or when its
                            // frame count equals the existing track's time extent plus one; any
                            // other existing track is left untouched this pass.
                            if (trajectory == null || oldFeature==null
                                || trajectory.FrameCount == oldFeature.GetTrackRange().T.Extent + 1)
                            {
                                // Only the newest trajectory point becomes a new feature; its
                                // frame number is kept in localized_time_point for the lineage
                                // checks further down.
                                cur_to = trajectory[trajectory.FrameCount - 1];
                                localized_time_point = cur_to.FrameNum;
                                Feature atf = SVTracking.createFeatureAt(field, cur_to.XLoc, cur_to.YLoc, cur_to.ZLoc, localized_time_point);
                                atf.Tags["PrimaryObject"] = true;
                                atf.Tags["Mask"] = mask;
                                atf.Tags["MaskID"] = mask.ID;
                                // Packs both states into one integer, for example State 2 and
                                // ModeledState 3 give 3002.
                                atf.Tags["MotilityState"] = cur_to.State + cur_to.ModeledState * 1000;
                                // The bounding box is inclusive, so for RoiX0 10 and RoiX1 20 the
                                // centre is 15 and the width set just below is 11.
                                atf.TrackBoundingBoxCenter = new PointF((float)(cur_to.RoiX0 + cur_to.RoiX1) / 2, (float)(cur_to.RoiY0 + cur_to.RoiY1) / 2);
                                atf.Extent = new FourSpace(cur_to.RoiX1 - cur_to.RoiX0 + 1, cur_to.RoiY1 - cur_to.RoiY0 + 1, atf.Depth, atf.Span);

                                Feature f = oldFeature;

                                // A new track uses the new point itself as its head: it is added
                                // to the field, named from its label (label 7 gives "Track 7") and
                                // recorded for import.
                                if (f == null)
                                {
                                    f = atf;
                                    field.Objects.Add(f);
                                    f.AddToLinkToDataManager(true);
                                    trackingHeadsCreated.Add(f);
                                    f.Name = string.Format("Track {0}", f.Label);
                                    f.Tags["TrackID"] = f.Label;
                                    nextLabel++;
                                    localFeatures[f.Label] = f;
                                    createdFeatures[trajectory.ID] = f;
                                }
                                else
                                {
                                    // An existing track is extended by linking the new point after
                                    // its current tail, so f stays the track head in both
                                    // branches.
                                    TrackEditing.TrackEditUtil.ConnectTrackPoints(f.TrajectoryTail, atf);
                                }

                                #region Trajectory Feature Computation, Per Field
                                double[] objVals;
                                // Object features are computed for the trajectory's last point
                                // only; earlier rows of the series come from values already stored
                                // for the track.
                                objVals = calcObjectFeatures(trajectory, trajectory.EndIndex, recipe.ReferenceDirectionAngle, objMeasures);
                                int timesteps = trajectory.FrameCount;
                                // One row per trajectory frame: seriesVals holds the selected
                                // object measures, polarMeasures the windowed statistics derived
                                // from them.
                                var seriesVals = new double[timesteps, measures.Length];
                                var polarMeasures = new double[timesteps, sampleStats.Length * measures.Length];
                                double overrideX = double.NaN, overrideY = double.NaN, overrideState = double.NaN;
                                DataManager.Instance.AcquireSampleID(atf);
                                // Position j pairs objMeasures[index] with column
                                // selectedMeasureIndices[j] of seriesVals; any exception while
                                // handling one measure is dropped and the loop moves on to the
                                // next.
                                for (int j = 0; j < nominalFieldIndices.Length; j++)
                                {
                                    int index = nominalFieldIndices[j];
                                    try
                                    {
                                        if (index >= 0)
                                        {
                                            // X and Y are captured to reposition the new point,
                                            // and State is captured as the state override; other
                                            // names only feed the series.
                                            switch (objMeasures[index])
                                            {
                                                case "X":
                                                    overrideX = objVals[index];
                                                    break;
                                                case "Y":
                                                    overrideY = objVals[index];
                                                    break;
                                                case "State":
                                                    // A stable state directly after a merging
                                                    // predecessor is read as a split, so the track
                                                    // records the split rather than a stable state.
                                                    if (objVals[index] == ObjectTracking_m.TrajectoryPoint.ALG_STABLE_STATE_VAL() && atf.Predecessor != null && atf.Predecessor.TrackingState == ObjectTracking_m.TrajectoryPoint.ALG_MERGING_STATE_VAL())
                                                    {
                                                        overrideState = ObjectTracking_m.TrajectoryPoint.ALG_SPLITING_STATE_VAL();
                                                    }
                                                    else
                                                    {
                                                        overrideState = objVals[index];
                                                    }
                                                    // The override keeps the raw state while the stored
                                                    // series value is scaled, so a state of 3 is stored
                                                    // as 30.
                                                    objVals[index] *= 10;
                                                    break;
                                                case "Object ID":
                                                    break;
                                            }
                                            // For a selected measure the stored series of the
                                            // track is copied into the first rows and the newest
                                            // value overwrites the last row; with 5 frames and 4
                                            // stored values, rows 0–3 are copied and row 4 gets
                                            // the new value.
                                            if (selectedNames.Contains(objMeasures[index]))
                                            {
                                                double[] values = DataManager.Instance.GetSeries(objMeasures[index], f);
                                                for (int k = 0; k < values.Length; k++)
                                                {
                                                    seriesVals[k, selectedMeasureIndices[j]] = values[k];
                                                }
                                                seriesVals[timesteps - 1, selectedMeasureIndices[j]] = objVals[index];
                                            }
                                               
                                        }
                                    }
                                    catch { }
                                }
								// The point is moved only when both X and Y were measured; the
								// remaining coordinates are kept from its current location.
								if( !double.IsNaN( overrideX ) && !double.IsNaN( overrideY ) )
								{
									atf.Location = FourCoord.FromXY( overrideX, overrideY, atf.Location );
								}

                                //update overrided (radical) feature values on feature
                                if (overrideState == ObjectTracking_m.TrajectoryPoint.ALG_MERGING_STATE_VAL() ||
                                    overrideState == ObjectTracking_m.TrajectoryPoint.ALG_SPLITING_STATE_VAL())
                                {
                                    // Only merging and splitting overrides are written onto the
                                    // point, flagged with BypassState; other states are left as
                                    // set when the point was created.
                                    atf.TrackingState = (int) overrideState;
                                    atf.Tags["BypassState"] = true;
                                }


                                //update lineage
                                int divi = ObjectTracking_m.TrajectoryPoint.ALG_DIVISION_STATE_VAL();
                                // localized_time_point still holds the newest point's frame here,
                                // so a track whose last point is its end frame in the division
                                // state becomes a possible parent for later splits.
                                if (localized_time_point == trajectory.EndFrame && (int)overrideState == divi)
                                {
                                    sharingFeatureTable[trajectory.ID] = f;
                                }

                                int spli = ObjectTracking_m.TrajectoryPoint.ALG_SPLITING_STATE_VAL();
                                // A trajectory whose newest point is also its start frame and is
                                // in the splitting state is a daughter; its parent must have been
                                // recorded by an earlier trajectory in this call.
                                if (localized_time_point == trajectory.StartFrame
                                    && (int)overrideState == spli
                                    && recipe.EnableLineage)
                                {
                                    var originFeature = sharingFeatureTable[cur_to.SharingTIndex] as Feature;
                                    if (originFeature != null)
                                    {
                                        // The first daughter found fills Child1, and any later one
                                        // overwrites Child2; int.MinValue marks an empty slot.
                                        if (originFeature.Child1LabelID == int.MinValue)
                                        {
                                            originFeature.Child1LabelID = f.Label;
                                        }
                                        else
                                        {
                                            originFeature.Child2LabelID = f.Label;
                                        }
                                        f.ParentLabelID = originFeature.Label;
                                    }
                                }

                                if (directednessIndex >= 0)
                                {
                                    for (int frameNum = trajectory.StartFrame; frameNum <= trajectory.EndFrame; frameNum++)
                                    {
                                        // Row frameNum - StartFrame of seriesVals holds that
                                        // frame's directedness; for example frame 12 of a
                                        // trajectory that starts at 10 is row 2.
                                        sumDirectedness[frameNum] += seriesVals[frameNum - trajectory.StartFrame, directednessIndex];
                                        countDirectedness[frameNum]++;
                                    }
                                }
                              
                                if (sampleStats.Length > 0)
                                {
                                    // t2 walks the rows while j walks the trajectory's point
                                    // indices; once j passes EndIndex the frame is taken as
                                    // StartFrame + t2.
                                    for (int t2 = 0, j = trajectory.StartIndex; t2 < timesteps; t2++)
                                    {
                                        if (j <= trajectory.EndIndex)
                                        {
                                            //trajectory point exist
                                            localized_time_point = trajectory[j].FrameNum;
                                        }
                                        else
                                        {
                                            //trajectory point not existed(). instead using traj.StartFrame as its timpoint.
                                            localized_time_point = trajectory.StartFrame + t2;
                                        }
                                        // The point feature at this frame receives the per-frame
                                        // windowed values; localMeasures is rebuilt for each row
                                        // so it ends with the names of the last row.
                                        Feature temp_fe = f.GetTrajectoryPointAt(localized_time_point);
                                        int f_id = DataManager.Instance.AcquireSampleID(temp_fe);
                                        localRange = DataManager.GetSingleFrameRange(localized_time_point);
                                        localMeasures = new List<string>();
                                        int pmIndex = 0;
                                        for (int pm = 0; pm < measures.Length; pm++)
                                        {
                                            string sampleStat = measures[pm];
                                            // Windowed statistics are computed only for measures
                                            // that are motility measures; other columns get no
                                            // derived values.
                                            if (ArrayUtil.ContainsOnce(TrackingMeasurementCalculator.MotilityMeasureNames, sampleStat))
                                            {
                                                int sampleWindow = recipe.SampleWindowSize;
                                                // A window of zero, a negative one or one longer
                                                // than the trajectory uses the whole trajectory, and
                                                // it is then cut to t2 + 1 rows so it never reaches
                                                // before row 0; with window 3 at t2 = 1 it holds 2
                                                // rows.
                                                if (sampleWindow <= 0 || sampleWindow > trajectory.FrameCount)
                                                {
                                                    sampleWindow = trajectory.FrameCount;
                                                }
                                                if (sampleWindow > t2 + 1)
                                                {
                                                    sampleWindow = t2 + 1;
                                                }
                                                double[] polarDatas = new double[sampleWindow];
                                                for (int iDataIndex = 0; iDataIndex < sampleWindow; iDataIndex++)
                                                {
                                                    // The window ends at the current row, so with window
                                                    // 3 at t2 = 4 it holds rows 2, 3 and 4 in order.
                                                    polarDatas[iDataIndex] = seriesVals[t2 - (sampleWindow - iDataIndex - 1), pm];
                                                }

                                                for (int iStats = 0; iStats < objFeatureIndices.Length; iStats++)
                                                {
                                                    // Statistic names are matched case-insensitively; a
                                                    // name that matches none of them stores NaN.
                                                    if (objFeatureIndices[iStats] >= 0)
                                                    {
                                                        double val = double.NaN;
                                                        string stat = sampleStats[objFeatureIndices[iStats]];

                                                        if (stat.ToLower().Equals("min"))
                                                        {
                                                            val = Stats.CalcMin(polarDatas);
                                                        }
                                                        else if (stat.ToLower().Equals("max"))
                                                        {
                                                            val = Stats.CalcMax(polarDatas);
                                                        }
                                                        else if (stat.ToLower().Equals("avg"))
                                                        {
                                                            val = Stats.CalcMean(polarDatas);
                                                        }
                                                        else if (stat.ToLower().Equals("sum"))
                                                        {
                                                            val = Stats.CalcSum(polarDatas);
                                                        }
                                                        else if (stat.ToLower().Equals("diff prev"))
                                                        {
                                                            // The difference to the previous value falls back to
                                                            // the single value itself when the window holds one
                                                            // row, which is always the case at t2 = 0.
                                                            val = (polarDatas.Length >= 2) ? polarDatas[polarDatas.Length - 1] -
                                                                  polarDatas[polarDatas.Length - 2] : polarDatas[polarDatas.Length - 1];
                                                        }
                                                        else if (stat.ToLower().Equals("diff start"))
                                                        {
                                                            // The difference to the start compares the newest
                                                            // value with the oldest one still inside the window,
                                                            // not with the trajectory's first value.
                                                            val = polarDatas[polarDatas.Length - 1] - polarDatas[0];
                                                        }

                                                        // Derived names combine statistic and measure, for
                                                        // example "avg(Speed)".
                                                        string newMeasure = string.Format("{0}({1})", stat, sampleStat);
                                                        // The single-frame value is stored on the point
                                                        // feature only when that point exists and is not the
                                                        // track head itself.
                                                        if (temp_fe != f && temp_fe != null)
                                                        {
                                                            DataManager.Instance.AddSeries(newMeasure, f_id, localRange, new double[] { val }, true);
                                                        }
                                                        localMeasures.Add(newMeasure);
                                                        // pmIndex counts only the statistics actually
                                                        // computed, so columns follow the order measures ×
                                                        // selected statistics, matching the order of
                                                        // localMeasures.
                                                        polarMeasures[t2, pmIndex] = val;
                                                        pmIndex++;
                                                    }
                                                }

                                            }
                                        }
                                        j = j + 1;
                                    }
                                }
                                #endregion end of measurement computing

                                string[] tMeasures = measures;
                                // When windowing is on and derived names exist, the derived
                                // columns are appended after the measure columns; for example 2
                                // measures and 3 derived names give 5 columns.
                                if (recipe.SampleWindowSize > 0
                                    && polarMeasures.GetLength(0) == seriesVals.GetLength(0)
                                    && localMeasures.Count > 0)
                                {
                                    int dataIndex = 0;
                                    double[,] multiDi = new double[seriesVals.GetLength(0), seriesVals.GetLength(1) + localMeasures.Count];
                                    tMeasures = new string[seriesVals.GetLength(1) + localMeasures.Count];
                                    for (int row = 0; row < multiDi.GetLength(0); row++)
                                    {
                                        dataIndex = 0;
                                        for (int innerColumn = 0; innerColumn < seriesVals.GetLength(1); innerColumn++)
                                        {
                                            multiDi[row, dataIndex] = seriesVals[row, innerColumn];
                                            dataIndex++;
                                        }
                                        for (int innerColumn = 0; innerColumn < localMeasures.Count; innerColumn++)
                                        {
                                            multiDi[row, dataIndex] = polarMeasures[row, innerColumn];
                                            dataIndex++;
                                        }
                                    }
                                    // tMeasures is rebuilt in the same column order as the merged
                                    // rows so that names and columns line up in AddSeries.
                                    seriesVals = multiDi;

                                    dataIndex = 0;
                                    for (int ii = 0; ii < measures.Length; ii++)
                                    {
                                        tMeasures[dataIndex] = measures[ii];
                                        dataIndex++;
                                    }
                                    for (int ii = 0; ii < localMeasures.Count; ii++)
                                    {
                                        tMeasures[dataIndex] = localMeasures[ii];
                                        dataIndex++;
                                    }
                                }


                                // Every processed track is kept for the lineage clean-up, the
                                // field measurements and the final "Trajectories" tag.
                                trackingFeatures.Add(f);

                                int f_id2 = DataManager.Instance.AcquireSampleID(f);
                                // The stored series starts at the trajectory's start frame and
                                // covers one frame per row of seriesVals.
                                localRange = DataManager.GetFrameRange(trajectory.StartFrame, seriesVals.GetLength(0), true);

                                // The track's sample ID is kept at the trajectory's position so
                                // the polar extremes step can match trajectories to their samples.
                                signatureTrackDistanceFeats[i] = f_id2; //remember for signature track distance for the track
                                if (tMeasures.Length > 0)
                                {
                                    DravoNia.Imaging.DataManager.Instance.AddSeries(tMeasures, f_id2, localRange, seriesVals, true);
                                }

                                // Start and end frames are tagged on the track head so it carries
                                // its frame range.
                                f.Tags["StartFrame"] = trajectory.StartFrame;
                                f.Tags["EndFrame"] = trajectory.EndFrame;

                                // Whole-trajectory features are computed over tStart..tStop at
                                // step tFreq and stored as single stats, not series.
                                double[] singleResults = TrackingMeasurementCalculator.calcTrajectoryFeatures(trajectory, fs, tStart, tStop, tFreq,
                                                                                         recipe.ReferenceDirectionAngle);
                                DataManager.Instance.AddStats(fs, f_id2, singleResults);

                            }
                            tipsJob.Advance();
                        }
                    }

                    #region Update field values
                    {
                        // The field receives one mean directedness per frame across all processed
                        // trajectories.
                        if (directednessIndex >= 0)
                        {
                            int f_id = DataManager.Instance.AcquireSampleID(field);
                            ZTRange range = new ZTRange(0, field.BaseSpan - 1);
                            double[] avgDirectedness = new double[field.BaseSpan];

                            for (int mf = 0; mf < field.BaseSpan; mf++)
                            {
                                // Frames without any trajectory get 0; for example sums 1.2 over
                                // count 3 give 0.4.
                                avgDirectedness[mf] = countDirectedness[mf] > 0
                                    ? (sumDirectedness[mf]) / countDirectedness[mf] : 0;
                            }

                            // The averaged series is stored on the field's own sample and marked
                            // ForFovs.
                            DataManager.Instance.AddSeries("Mean of Directedness", f_id, range, avgDirectedness, true).ForFovs
                                = true;
                        }

                        Msg.Debug("Importing track heads");
                        // New heads are imported together after all trajectories are built, so
                        // their lineage labels are already set.
                        MainGUI.ObjectManager.Instance.ImportAll(trackingHeadsCreated.ToArray());

                        foreach (var feats in trackingFeatures)
                        {
                            // When only one of the two child slots is filled, that child's parent
                            // link is cleared in both directions; tracks with both children or
                            // none are left as they are.
                            if (feats.Child1LabelID != int.MinValue && feats.Child2LabelID == int.MinValue)
                            {
                                feats.Child1.Parent = null;
                                feats.Child1 = null;
                            }
                            else if( feats.Child1LabelID == int.MinValue && feats.Child2LabelID != int.MinValue)
                            {
                                feats.Child2.Parent = null;
                                feats.Child2 = null;
                            }
                        }

                

                        // Field-level measurements run over the filtered trajectories using the
                        // field feature names selected earlier.
                        TrackingMeasurementCalculator.processFieldMeasurements(trajectories, field, traj, tStart, tStop, tFreq);

                        // Lineage features are computed only after the single-child links above
                        // have been cleared.
                        if (recipe.EnableLineage)
                        {
                            foreach (var feats in trackingFeatures)
                            {
                                TrackingMeasurementCalculator.calcLineageFeatures(feats);
                            }
                        }

						// Checks which polar or nominal min/max measures are present; the extremes
						// pass runs only if either flag is set and uses the sample IDs saved per
						// trajectory.
						WizardMeasurementUtil.AddPolarMinMax( measures, objMeasures, out fieldFoundPolar, out fieldFoundNominal );
						if(fieldFoundPolar || fieldFoundNominal)
						{
							TrackingMeasurementCalculator.AddPolarLocalMaxMin( trajectories, signatureTrackDistanceFeats,
								fieldFoundPolar, fieldFoundNominal );
						}

                        Msg.Debug("Saving trajectories to channel");
                        // The processed tracks replace the channel mask's "Trajectories" tag, the
                        // same tag written in the empty case above.
                        ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, "Trajectories", trackingFeatures.ConvertAll(f => f), false);

                        return true;
                    }
                    #endregion
                }
            }
        }
        #endregion
    }
}
