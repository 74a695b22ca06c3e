///////////////////////////////////////////////////////////////////////
// TrackingMeasurementCalculator.cs
//
// An algorithm class that calculates measurements
//
// This file provides the implementation to calculate measurement from
// the tracking data in a preprocessed timelapse image sequence.
//
///////////////////////////////////////////////////////////////////////
using System;
using System.Linq;
using System.Collections.Generic;

using ValbeVio.MainGUI.Utility;
using ObjectTracking_m;
using MotilityTracking_m;
using DravoNia.Imaging;
using DravoNia.Modeling;
using FENDEVO;
using DravoNia.Measurement.FeatureCalculation;
using EM = AlgInterface_m.SVCellAlgInterfaceWrapper;
using System.Diagnostics;
using System.Drawing;
using DravoNia.Utility;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.WizarRecipes;

namespace ValbeVio.SVMeasurement.Recipes
{
    public static class TrackingMeasurementCalculator
    {
        private static LogMessenger Msg = new LogMessenger("TrackingMeasurementCalculator");

        /// <summary>
        /// Shared measure name. It appears in MotilityMeasureNames and is dropped from
        /// AllObjectFeatureNames when IsSupportLicensed is false. UpdateMeasurementsOnTracks checks
        /// for it to turn on both polar output and min/max collection. calcObjectFeatures matches
        /// the same literal text and returns the count of local maxima, not a radius.
        /// </summary>
        public static readonly string POLAR_MAX = "Polar Local Max Radii";
        /// <summary>
        /// Counterpart of POLAR_MAX for local minima. It is treated the same way in every place,
        /// and calcObjectFeatures returns localMinRadiusCnt for it.
        /// </summary>
        public static readonly string POLAR_MIN = "Polar Local Min Radii";
        /// <summary>
        /// Per-object features answered by CalcStandardObjectFeatures. When a selection is
        /// non-empty, UpdateMeasurementsOnTracks adds each of these names to it.
        /// AllObjectFeatureNames puts them first, so mapping arrays built against that list index
        /// these names before the motility names.
        /// </summary>
        public static readonly string[] DefaultFeatureNames = {
            "Object ID",
            "Predecessor",
            "Successor",
			"X",
			"Y",
			"Z",
			"Object Size",
			"Average Intensity",
			"Median Intensity",
			"Top 5% Intensity",
            "Top 10% Intensity",
			"Top 15% Intensity",
			"Top 20% Intensity",
			"State",
            "Overlap State"
		};
        /// <summary>
        /// Running-window statistics. Each is combined with a motility measure into a name such as
        /// "Min(Velocity Magnitude)". UpdateMeasurementsOnTracks compares them in lower case, so
        /// their spelling must stay equal to the literals tested there.
        /// </summary>
        public static readonly string[] SampleStatMeasureNames = { "Min", "Max", "Avg", "Sum", "Diff Prev", "Diff Start" };
        /// <summary>
        /// Used only to fill the default selection when the template selects nothing.
        /// </summary>
        public static readonly string[] PrevStateMeasureNames = { "Duration", "Distance", "Velocity", "Acceleration" };
        /// <summary>
        /// Indexed by StateSummaryStats. There are exactly four entries, matching NUM_STATS, and
        /// computeStateSummaryFeatures relies on that count when it writes columns at labelIndex *
        /// 4 + stat.
        /// </summary>
        public static readonly string[] StatNames = { "Duration", "Total Distance", "Avg. Velocity", "Avg. Acceleration" };
        /// <summary>
        /// Measures computed per track point by calcObjectFeatures. Running-window stats are
        /// computed only for object measures that ArrayUtil.ContainsOnce finds in this array, so a
        /// default feature such as X never gets Min/Max/Avg columns.
        /// </summary>
        public static readonly string[] MotilityMeasureNames = {
			"Velocity Magnitude",
			"Velocity Angle",
			"Acceleration",
            "Match Score",
            "Compactness",
			"Major-to-minor Ratio",
			"Ellipse Fitting Angle",
			"Norm Mean Radius",
			"Process Count",
			"Norm Process Mean Radius",
			"Relative Process Angle Mean",
			"Relative Process Angle Std",
            "Directedness",
			POLAR_MAX,
			POLAR_MIN
		};

        /// <summary>
        /// Includes lineage names (Parent, Child 1, Child 2, Descendants, Generation). Those are
        /// written as stats by calcLineageFeatures. calcTrajectoryFeatures has no case for them or
        /// for "Confidence", so it would return NaN for them.
        /// </summary>
        public static string[] TrajectoryFeatureNames = {
            "Total Time",
            "First Frame",
            "Last Frame",
            "Sum Vx",
            "Sum Vy",
            "SqSum Vx",
            "SqSum Vy",
            "Straight Line Length",
            "Straight Line Velocity",
            "Total Length",
            "Curvilinear Velocity",
            "Curvature Rate",
            "Track Linearity Pct",
            "Parent",
            "Child 1",
            "Child 2",
            "Descendants",
            "Generation",
            "Confidence",
        };

        /// <summary>
        /// Default name list for the five-argument calcTrajectoryFeatures overload and for the
        /// "Trajectory Measurements" list of the default template. Only the Trajectory overload
        /// handles the overlap count, percentage and velocity entries; the wrapper overload leaves
        /// them NaN.
        /// </summary>
        public static string[] TrajectoryFeatureNamesMotility = {
            "Total Time",
            "First Frame",
            "Last Frame",
            "Sum Vx",
            "Sum Vy",
            "SqSum Vx",
            "SqSum Vy",
            "Straight Line Length",
            "Straight Line Velocity",
            "Total Length",
            "Curvilinear Velocity",
            "Curvature Rate",
            "Track Linearity Pct",
            // They're computed as the mean value of VelocityMag among trajpoints (corresponding to different frames) with modeledState = 1 and = 0.
            "Overlapped Frame Count",
            "Overlapped Frame Pct",
            "Non-overlapped Frame Count",
            "Non-overlapped Frame Pct",
            "Mean Overlapped Velocity",
            "Mean Non-overlapped Velocity",
            "StdDev of Overlapped Velocity",
            "StdDev of Non-overlapped Velocity",
            "Directedness",
        };

        /// <summary>
        /// Per-frame, field-wide measures. processFieldMeasurements has a case for each of these
        /// six names, and other names leave their column NaN.
        /// </summary>
        public static string[] FieldFeatureNamesMotility = {
            "Overlapped Count",
            "Overlapped Pct",
            "Non-overlapped Count",
            "Non-overlapped Pct",
            "Mean Overlapped Velocity",
            "Mean Non-overlapped Velocity",
        };

        /// <summary>
        /// Builds a new array on every get: DefaultFeatureNames followed by MotilityMeasureNames.
        /// GetSelectedMeasures produces mapping indices against this order, so both lists must keep
        /// their order between the calls that build mappingObject and mappingAllObject.
        /// </summary>
        public static string[] AllObjectFeatureNames
        {
            get
            {
                List<string> names = new List<string>();
                // So that the standard features get stored and the Field Plot can plot them.
                names.AddRange(DefaultFeatureNames);
                names.AddRange(MotilityMeasureNames);
                // List.Remove drops the first match only. Each polar name occurs once in the
                // combined list, so both are removed when the setting is off.
                if (!MainGUI.Settings.IsSupportLicensed)
                {
                    // This is not in the measurement group in the default settings (DefaultMeasurementRecipe.xml), 
                    // so no need to remove from there.
                    names.Remove(POLAR_MAX);
                    names.Remove(POLAR_MIN);
                }
                return names.ToArray();
            }
        }

        /// <summary>
        /// Returns one "Motility" group with four lists: object, trajectory, running-window and
        /// field measures. The object list reads AllObjectFeatureNames, so whether it carries the
        /// polar names depends on the setting at the time of the call.
        /// </summary>
        public static TrackingMeasurementTemplate GetDefaultMeasurementConfig()
        {
            // Construct a padding measurement template for
            //  initialization, not for actual use
            TrackingMeasurementTemplate template = new TrackingMeasurementTemplate();

            MeasurementGroup grp = new MeasurementGroup("Motility");

            MeasurementList lst = new MeasurementList("Motility Measurements");
            lst.AddRange(AllObjectFeatureNames);
            grp.Add(lst);

            lst = new MeasurementList("Trajectory Measurements");
            lst.AddRange(TrajectoryFeatureNamesMotility);
            grp.Add(lst);

            lst = new MeasurementList("Running Window Stats");
            lst.AddRange(SampleStatMeasureNames);
            grp.Add(lst);

            lst = new MeasurementList("Field Measurements");
            lst.AddRange(FieldFeatureNamesMotility);
            grp.Add(lst);

            template.Groups.Add(grp);
            return template;
        }

        /// <summary>
        /// Tags measure names with a unit kind through DataManager.SetDegreeHint. A hint takes
        /// effect only if the name text is exactly what the other methods write as a series or stat
        /// name.
        /// </summary>
        internal static void RegisterDegrees()
        {
            // Degree combo
            string[] lengthKeys = { "X", "Y", "Sum Vx", "Sum Vy", "Straight Line Length", "Total Length", "Total Distance", "Norm Process Mean Radius" };
            // The polar names are appended only when the setting is on. The running-window loop
            // below then also registers names such as "Min(Polar Local Max Radii)" for them.
            if (MainGUI.Settings.IsSupportLicensed)
            {   // Needed so that the polar radii are recognized in the Field Plot
                lengthKeys = ArrayUtil.Extend(lengthKeys, new[] { POLAR_MIN, POLAR_MAX });
            }
            Array.ForEach<string>(lengthKeys, delegate (string key) { DataManager.SetDegreeHint(key, DegreeCombo.Length); });

            string[] velKeys = { "Avg. Velocity", "Velocity Magnitude", "Straight Line Velocity", "Curvilinear Velocity", "Mean Overlapped Velocity", "Mean Non-overlapped Velocity", "StdDev of Overlapped Velocity", "StdDev of Non-overlapped Velocity" };
            Array.ForEach<string>(velKeys, delegate (string key) { DataManager.SetDegreeHint(key, DegreeCombo.Velocity); });

            string[] accKeys = { "Avg. Acceleration", "Acceleration" };
            Array.ForEach<string>(accKeys, delegate (string key) { DataManager.SetDegreeHint(key, DegreeCombo.Acceleration); });

            string[] areaKeys = { "SqSum Vx", "SqSum Vy", "Bounding Box Area", "Object Size" };
            Array.ForEach<string>(areaKeys, delegate (string key) { DataManager.SetDegreeHint(key, DegreeCombo.Area); });

            // For every running-window stat, registers the composite names built with the same
            // "{0}({1})" format as aggregateStatName in UpdateMeasurementsOnTracks, e.g. "Avg(X)".
            // Composites of length keys get DegreeCombo.Length and composites of area keys get
            // DegreeCombo.Acceleration.
            Array.ForEach<string>(SampleStatMeasureNames, delegate (string statMeasure)
            {
                Array.ForEach<string>(lengthKeys, delegate (string key) { DataManager.SetDegreeHint(string.Format("{0}({1})", statMeasure, key), DegreeCombo.Length); });
                Array.ForEach<string>(areaKeys, delegate (string key) { DataManager.SetDegreeHint(string.Format("{0}({1})", statMeasure, key), DegreeCombo.Acceleration); });
            }
            );

            // Registers Length hints for "Polar Local Max Radius i" and "Polar Local Min Radius i"
            // with i from 0 to 8 (i < 9). The angle columns written by AddPolarLocalMaxMin get no
            // hint here.
            for (int i = 0; i < 9; i++)
            {
                DravoNia.Imaging.DataManager.SetDegreeHint("Polar Local Max Radius " + i, DravoNia.Utility.DegreeCombo.Length);
                DravoNia.Imaging.DataManager.SetDegreeHint("Polar Local Min Radius " + i, DravoNia.Utility.DegreeCombo.Length);
            }
        }

        /// <summary>
        /// Returns one value per requested name, in request order. Every slot starts as NaN, so a
        /// null trajectory, an out-of-range index (e.g. index == FrameCount) or an unknown name
        /// yields NaN. Index is a position in the trajectory's point array, not a frame number.
        /// </summary>
        public static double[] CalcStandardObjectFeatures(Trajectory traj, int index, string[] featureNames)
        {
            double[] measurements = new double[featureNames.Length];
            for (int i = 0; i < featureNames.Length; ++i) measurements[i] = double.NaN;
            if (traj == null || index < 0 || index >= traj.FrameCount) return measurements;
            TrajectoryPoint pt = traj[index];
            for (int i = 0; i < featureNames.Length; ++i)
            {
                switch (featureNames[i])
                {
                    case "Object ID": measurements[i] = pt.ID; break;
                    case "Predecessor":
                        {
                            // IDs of the neighbouring points in the array, with -1 at the ends.
                            // For example, index 0 gives Predecessor -1, and the last index gives
                            // Successor -1.
                            measurements[i] = ((index == 0) ? -1 : traj[index - 1].ID);
                            break;
                        }

                    case "Successor":
                        {
                            measurements[i] = ((index == traj.FrameCount - 1) ? -1 : traj[index + 1].ID);
                            break;
                        }

                    case "X": measurements[i] = pt.XLoc; break;
                    case "Y": measurements[i] = pt.YLoc; break;
                    case "Z": measurements[i] = pt.ZLoc; break;
                    case "State": measurements[i] = pt.State; break;
                    // ModeledState is multiplied by 10, so a modeled state of 1 is reported as 10
                    // and 0 stays 0.
                    case "Overlap State":
                        {
                            // Convert overlapped state into an integer between 0 and 10.
                            measurements[i] = pt.ModeledState * 10;
                            break;
                        }

                    case "Object Size": measurements[i] = pt.ObjectSize; break;
                    case "Average Intensity": measurements[i] = pt.AvgIntensity; break;
                    case "Median Intensity": measurements[i] = pt.MedianIntensity; break;
                    // HistPctIntensity slots 0 to 3 feed the top 5%, 10%, 15% and 20% names. A
                    // null array gives NaN for all four.
                    case "Top 5% Intensity": measurements[i] = (pt.HistPctIntensity == null) ? double.NaN : pt.HistPctIntensity[0]; break;
                    case "Top 10% Intensity": measurements[i] = (pt.HistPctIntensity == null) ? double.NaN : pt.HistPctIntensity[1]; break;
                    case "Top 15% Intensity": measurements[i] = (pt.HistPctIntensity == null) ? double.NaN : pt.HistPctIntensity[2]; break;
                    case "Top 20% Intensity": measurements[i] = (pt.HistPctIntensity == null) ? double.NaN : pt.HistPctIntensity[3]; break;
                    default: measurements[i] = double.NaN; break;
                }//end switch
            }//end for i

            return measurements;
        }

        /// <summary>
        /// Wrapper overload with the same NaN prefill and range check. It knows fewer names: Object
        /// ID, Predecessor, Successor and Overlap State fall to the default branch and stay NaN.
        /// Histogram values come from getHistPctIntensity(k) with k from 0 to 3.
        /// </summary>
        public static double[] CalcStandardObjectFeatures(MotilityTracking_TrajectoryWrapper traj, int index, string[] featureNames)
        {
            double[] measurements = new double[featureNames.Length];
            for (int i = 0; i < featureNames.Length; ++i) measurements[i] = double.NaN;
            if (traj == null || index < 0 || index >= traj.FrameCount) return measurements;
            MotilityTracking_TrackPointWrapper pt = traj[index];
            for (int i = 0; i < featureNames.Length; ++i)
            {
                switch (featureNames[i])
                {
                    case "X": measurements[i] = pt.XLoc; break;
                    case "Y": measurements[i] = pt.YLoc; break;
                    case "Z": measurements[i] = pt.ZLoc; break;
                    case "State": measurements[i] = pt.State; break;
                    case "Object Size": measurements[i] = pt.ObjectSize; break;
                    case "Average Intensity": measurements[i] = pt.AvgIntensity; break;
                    case "Median Intensity": measurements[i] = pt.MedianIntensity; break;
                    case "Top 5% Intensity": measurements[i] = pt.getHistPctIntensity(0); break;
                    case "Top 10% Intensity": measurements[i] = pt.getHistPctIntensity(1); break;
                    case "Top 15% Intensity": measurements[i] = pt.getHistPctIntensity(2); break;
                    case "Top 20% Intensity": measurements[i] = pt.getHistPctIntensity(3); break;
                    default: measurements[i] = double.NaN; break;
                }//end switch
            }//end for i

            return measurements;
        }



        /// <summary>
        /// Computes the state-based summary series (duration, distance, velocity, acceleration per label) of a trajectory.
        /// </summary>
        /// <param name="traj">the input trajectory, must be not null</param>
        /// <param name="template">state-based summary template, must be not null</param>
        public static bool computeStateSummaryFeatures(Feature traj, LabelTemplateEx template)
        {
            // Check input.
            if (traj == null || template == null)
            {
                // A null trajectory or template produces no series and reports false.
                return false;
            }

            // Get the object Labels from the LabelTemplate.
            List<ObjectLabel> objectLabelEntries = new List<ObjectLabel>();
            // Keeps only entries that are ObjectLabel and not named "None". The label value read
            // later is used as a position in this filtered list, so the filter decides which label
            // owns which column block.
            for (int i = 0; i < template.Labels.Count; i++)
            {
                ObjectLabel info = template.Labels[i] as ObjectLabel;
                if (info != null && !info.Name.Equals("None"))
                {
                    objectLabelEntries.Add(info);
                }
            }

            // Generate the stats names. Note, it's a 2-dimensional loop.
            List<string> statsNames = new List<string>();
            int numKnownObjects = 0;
            // For each kept label, adds four names "{MeasureName}_{Label}_{Stat}". Example: labels
            // A and B with measure M give columns 0 to 3 for A (M_A_Duration … M_A_Avg.
            // Acceleration) and columns 4 to 7 for B.
            for (int i = 0; i < objectLabelEntries.Count; i++)
            {
                ObjectLabel info = objectLabelEntries[i];
                if (info != null)
                {
                    for (int j = 0; j < (int)StateSummaryStats.NUM_STATS; j++)
                    {
                        string var = string.Format("{0}_{1}_{2}", template.MeasureName, info.Name, StatNames[j]);
                        statsNames.Add(var);
                    }
                    numKnownObjects++;
                }
            }

            int numCols = statsNames.Count;
            int numFrames = 0;
            // Counts the frames by walking the Successor chain from the head. This sets the row
            // count even if traj itself is not the head.
            Feature tmp = traj.TrajectoryHead;
            while (tmp != null)
            {
                numFrames++;
                tmp = tmp.Successor;
            }
            // New double arrays start at zero. Rows for frames that are never written therefore
            // stay 0.
            double[,] statsData = new double[numFrames, numCols];

            tmp = traj.TrajectoryHead;
            double durTime = 0;
            double totDist = 0;
            double velMag = 0;
            double desAcc = 0;
            List<double> allDists = null;
            List<double> allVelocitys = null;
            List<double> allAccs = null;

            // currLabVal holds the label of the last frame that was processed. Starting it at -1
            // forces a reset on the first labelled frame.
            int labVal = -1;
            int currLabVal = -1;
            // Set around the per-frame GetValue calls and cleared right after the loop, before the
            // series is added.
            DataManager.PreventLookups = true;
            int frameIdx = 0;
            while (tmp != null && frameIdx < numFrames)
            {
                // The label value is fetched as a number and truncated to int before it is used as
                // a label index.
                labVal = (int)DataManager.Instance.GetValue(template.MeasureName, tmp);
                // A label outside 0 to numKnownObjects-1 skips the frame: its row stays all zero,
                // and the next labelled frame copies other labels' values from that zero row.
                if (labVal >= 0 && labVal < numKnownObjects)
                {
                    // A run restarts when the label changes or at the chain head. Duration becomes
                    // 1, the step values become 0, and the lists are renewed, so the sums and
                    // means below cover the current run only.
                    if (labVal != currLabVal || tmp.Predecessor == null)
                    {
                        durTime = 1;
                        totDist = 0;
                        velMag = 0;
                        desAcc = 0;
                        allDists = new List<double>();
                        allVelocitys = new List<double>();
                        allAccs = new List<double>();
                    }
                    else
                    {
                        // The time step comes from Location.T and the distance is the straight XY
                        // line from the predecessor. Example: predecessor (0,0) at T=4 and current
                        // (3,4) at T=6 give deltaTime 2, a step of 5 and a velocity of 2.5. If the
                        // previous velocity was 0, the acceleration is 2.5 / 2 = 1.25.
                        double deltaTime = tmp.Location.T - tmp.Predecessor.Location.T;
                        durTime += deltaTime;
                        PointF start = tmp.Predecessor.XYLocation;
                        PointF end = tmp.XYLocation;
                        Line ln = new Line(start.X, tmp.Predecessor.XYLocation.Y, end.X, tmp.XYLocation.Y);
                        // totDist holds only this step's length. The running total comes from
                        // summing allDists below.
                        totDist = ln.Length;

                        velMag = totDist / deltaTime;

                        // allVelocitys is never empty here, because every run begins in the reset
                        // branch, which adds one velocity before any later frame reads the last
                        // element.
                        double accel = velMag - allVelocitys[allVelocitys.Count - 1];
                        desAcc = accel / deltaTime;
                    }
                    allDists.Add(totDist);
                    allVelocitys.Add(velMag);
                    allAccs.Add(desAcc);

                    // Writes this label's block at column labVal * 4: the run duration, the summed
                    // step distances, and the mean velocity and mean acceleration over the run.
                    // The first frame of a run contributes 0 to both means.
                    statsData[frameIdx, labVal * 4 + 0] = durTime;
                    statsData[frameIdx, labVal * 4 + 1] = Statistics.CalcSum(allDists);
                    statsData[frameIdx, labVal * 4 + 2] = Statistics.CalcMean(allVelocitys);
                    statsData[frameIdx, labVal * 4 + 3] = Statistics.CalcMean(allAccs);
                    // Every other label's block is copied from the previous row, or is 0 on the
                    // first row, so each block always shows that label's latest values.
                    for (int j = 0; j < objectLabelEntries.Count; j++)
                    {
                        if (j != labVal)
                        {
                            ObjectLabel objectLabel = objectLabelEntries[j];
                            if (objectLabel != null)
                            {
                                statsData[frameIdx, j * 4 + 0] = ((frameIdx > 0) ? statsData[frameIdx - 1, j * 4 + 0] : 0);
                                statsData[frameIdx, j * 4 + 1] = ((frameIdx > 0) ? statsData[frameIdx - 1, j * 4 + 1] : 0);
                                statsData[frameIdx, j * 4 + 2] = ((frameIdx > 0) ? statsData[frameIdx - 1, j * 4 + 2] : 0);
                                statsData[frameIdx, j * 4 + 3] = ((frameIdx > 0) ? statsData[frameIdx - 1, j * 4 + 3] : 0);
                            }
                        }
                    }
                    // Both branches advance the chain and frameIdx together, so row numbers stay
                    // aligned with chain positions.
                    tmp = tmp.Successor;
                    currLabVal = labVal;
                    frameIdx++;
                }
                else
                {
                    tmp = tmp.Successor;
                    frameIdx++;
                }
            }
            DataManager.PreventLookups = false;

            // The series is stored under the trajectory's sample, with rows mapped to consecutive
            // frames starting at traj.Location.T.
            int sampleID = DataManager.Instance.AcquireSampleID(traj);
            ZTRange rng = DataManager.GetFrameRange((int)traj.Location.T, statsData.GetLength(0), true);
            DataManager.Instance.AddSeries(statsNames, sampleID, rng, statsData, true);

            return true;
        }

        /// <summary>
        /// Returns the subset of intersect that appears in config, in intersect's order, and fills
        /// mapping with each entry's column in that subset or -1. Config names are first normalized
        /// through Measure.LegacyParse(...).Name. Example: intersect {A,B,C} and config {C,A} give
        /// mapping {0,-1,1} and the result {A,C}.
        /// </summary>
        public static string[] GetSelectedMeasures(ISet<string> config, string[] intersect, ref int[] mapping)
        {
            List<string> configStr = new List<string>();
            foreach (string str in config)
            {
                configStr.Add(Measure.LegacyParse(str).Name);
            }
            // The array is replaced only when it is null or has the wrong length. Because the
            // parameter is ref, the caller always receives an array sized to intersect.
            if ((mapping == null) || (mapping.Length != intersect.Length))
            {
                mapping = new int[intersect.Length];
            }
            int numValid = 0;
            int i = 0;
            while (i < intersect.Length)
            {
                if (configStr.Contains(intersect[i]))
                {
                    mapping[i] = (numValid++);
                }
                else
                {
                    mapping[i] = -1;
                }
                i++;
            }
            string[] newConfig = null;
            // When every name matches, the same intersect array is returned rather than a copy.
            if (numValid == intersect.Length)
            {
                newConfig = intersect;
            }
            else
            {
                newConfig = new string[numValid];
                for (int j = 0; j < mapping.Length; j++)
                {
                    if (mapping[j] != -1)
                    {
                        newConfig[mapping[j]] = intersect[j];
                    }
                }
            }
            return newConfig;
        }

        #region Polar MeasFeature

        /// <summary>
        /// Writes per-frame polar local extrema as series. Each requested kind adds 20 columns,
        /// radius and angle pairs for indices 0 to 9, with the max block first. Example: both kinds
        /// give 40 columns, with column 1 "Polar Local Max Angle 0" and column 20 "Polar Local Min
        /// Radius 0".
        /// </summary>
        public static bool AddPolarLocalMaxMin(MotilityTrajectory[] trajectories, int[] sampleIds,
			bool needLocalMax, bool needLocalMin)
        {
            // Reports false for empty input, a length mismatch, or when neither kind is requested.
            // Otherwise it reports true, even if every trajectory was skipped.
            if (trajectories == null || trajectories.Length == 0
				|| sampleIds == null || sampleIds.Length != trajectories.Length)
            {
                return false;
            }

            int dataColum = 0;
            if (needLocalMax)
            {
                dataColum += 20;
            }
            if (needLocalMin)
            {
                dataColum += 20;
            }
            if (dataColum == 0)
            {
                return false;
            }
            string[] statsName = new string[dataColum];
            int iStats = 0;
            if (needLocalMax)
            {
                for (int i = 0; i < 10; i++)
                {
                    statsName[iStats] = "Polar Local Max Radius " + i;
                    iStats++;
                    statsName[iStats] = "Polar Local Max Angle " + i;
                    iStats++;
                }
            }
            if (needLocalMin)
            {
                for (int i = 0; i < 10; i++)
                {
                    statsName[iStats] = "Polar Local Min Radius " + i;
                    iStats++;
                    statsName[iStats] = "Polar Local Min Angle " + i;
                    iStats++;
                }
            }

            for (int m = 0; m < trajectories.Length; m++)
            {
                // Trajectories with a negative sample ID are skipped. UpdateMeasurementsOnTracks
                // leaves the ID at -1 when a track has no sample.
                if (sampleIds[m] >= 0 && trajectories[m] != null)
                {
                    int frameCount = trajectories[m].FrameCount;
                    double[,] statsData = new double[frameCount, dataColum];
                    int frameI = 0;
                    int frameNum = 0;
                    // The polar feature list is read by the row position frameI, one entry per
                    // frame of the trajectory.
                    PolarFeaturesWrapper[] features = (trajectories[m] as MotilityTracking_m.MotilityTrajectory).PolarFeaturesList;
                    for (frameI = 0, frameNum = trajectories[m].StartIndex; frameI < frameCount; frameNum++, frameI++)
                    {
                        PolarFeaturesWrapper polarFeatureInFrame = features[frameI];
                        iStats = 0;
                        if (needLocalMax)
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                statsData[frameI, iStats] = polarFeatureInFrame.getLocalMaxRadiuses(i);
                                iStats++;
                                statsData[frameI, iStats] = polarFeatureInFrame.getLocalMaxRadiusAngles(i);
                                iStats++;
                            }
                        }
                        if (needLocalMin)
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                statsData[frameI, iStats] = polarFeatureInFrame.getLocalMinRadiuses(i);
                                iStats++;
                                statsData[frameI, iStats] = polarFeatureInFrame.getLocalMinRadiusAngles(i);
                                iStats++;
                            }
                        }
                    }

                    // Rows are mapped to consecutive frames starting at StartFrame.
                    ZTRange rng = DataManager.GetFrameRange(trajectories[m].StartFrame, statsData.GetLength(0), true);
                    DataManager.Instance.AddSeries(statsName, sampleIds[m], rng, statsData, true);
                }
            }

            return true;
        }

        /// <summary>
        /// Wrapper overload. It uses the same column layout but reads the extrema from each track
        /// point instead of from a PolarFeaturesList.
        /// </summary>
        public static bool AddPolarLocalMaxMin(MotilityTracking_TrajectoryWrapper[] trajectories, int[] sampleIds,
            bool needLocalMax, bool needLocalMin)
        {
            if (trajectories == null || trajectories.Length == 0
                || sampleIds == null || sampleIds.Length != trajectories.Length)
            {
                return false;
            }

            int dataColum = 0;
            if (needLocalMax)
            {
                dataColum += 20;
            }
            if (needLocalMin)
            {
                dataColum += 20;
            }
            if (dataColum == 0)
            {
                return false;
            }
            string[] statsName = new string[dataColum];
            int iStats = 0;
            if (needLocalMax)
            {
                for (int i = 0; i < 10; i++)
                {
                    statsName[iStats] = "Polar Local Max Radius " + i;
                    iStats++;
                    statsName[iStats] = "Polar Local Max Angle " + i;
                    iStats++;
                }
            }
            if (needLocalMin)
            {
                for (int i = 0; i < 10; i++)
                {
                    statsName[iStats] = "Polar Local Min Radius " + i;
                    iStats++;
                    statsName[iStats] = "Polar Local Min Angle " + i;
                    iStats++;
                }
            }

            for (int m = 0; m < trajectories.Length; m++)
            {
                if (sampleIds[m] >= 0 && trajectories[m] != null)
                {
                    int frameCount = trajectories[m].FrameCount;
                    double[,] statsData = new double[frameCount, dataColum];
                    int frameI = 0;
                    int frameNum = 0;
                    
                    for (frameI = 0, frameNum = trajectories[m].StartFrame; frameI < frameCount; frameNum++, frameI++)
                    {
                        MotilityTracking_TrackPointWrapper polarFeatureInFrame = trajectories[m][frameI];
                        iStats = 0;
                        if (needLocalMax)
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                statsData[frameI, iStats] = polarFeatureInFrame.getLocalMaxRadiuses(i);
                                iStats++;
                                statsData[frameI, iStats] = polarFeatureInFrame.getLocalMaxRadiusAngles(i);
                                iStats++;
                            }
                        }
                        if (needLocalMin)
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                statsData[frameI, iStats] = polarFeatureInFrame.getLocalMinRadiuses(i);
                                iStats++;
                                statsData[frameI, iStats] = polarFeatureInFrame.getLocalMinRadiusAngles(i);
                                iStats++;
                            }
                        }
                    }

                    ZTRange rng = DataManager.GetFrameRange(trajectories[m].StartFrame, statsData.GetLength(0), true);
                    DataManager.Instance.AddSeries(statsName, sampleIds[m], rng, statsData, true);
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Convenience overload that requests every name in TrajectoryFeatureNamesMotility.
        /// </summary>
        public static double[] calcTrajectoryFeatures(Trajectory traj, int tStart, int tStop, int tFreq, int refDirectionangle)
        {
            return calcTrajectoryFeatures(traj, TrajectoryFeatureNamesMotility, tStart, tStop, tFreq, refDirectionangle);
        }
        /// <summary>
        /// Returns one value per requested name, with NaN for unknown names.
        /// calculateTrajectoryMeasurement is invoked once before any aggregate property such as
        /// SumVx or LinearDistance is read.
        /// </summary>
        public static double[] calcTrajectoryFeatures(Trajectory traj, string[] featureNames, int tStart, int tStop, int tFreq, int refDirectionangle)
        {
			double[] measurements = new double[featureNames.Length];
			for(int i = 0; i < featureNames.Length; ++i)
				measurements[i] = double.NaN;

            traj.calculateTrajectoryMeasurement();
			for(int i = 0; i < featureNames.Length; ++i)
			{
				switch(featureNames[i])
				{
					case "Total Time":
                        measurements[i] = traj.FrameCount;
                        break;

					case "First Frame":
                        measurements[i] = traj.StartFrame;
                        break;

					case "Last Frame":
                        measurements[i] = traj.EndFrame;
                        break;

					case "Sum Vx":
                        measurements[i] = traj.SumVx;
                        break;

					case "Sum Vy":
                        measurements[i] = traj.SumVy;
                        break;

					case "SqSum Vx":
                        measurements[i] = traj.SqSumVx;
                        break;

					case "SqSum Vy":
                        measurements[i] = traj.SqSumVy;
                        break;

					case "Straight Line Length":
                        measurements[i] = traj.LinearDistance;
                        break;

					case "Straight Line Velocity":
                        measurements[i] = traj.AvgLinearDistance;
                        break;

					case "Total Length":
                        measurements[i] = traj.CurvatureDistance;
                        break;

					case "Curvilinear Velocity":
                        measurements[i] = traj.AvgCurvatureDistance;
                        break;

					case "Curvature Rate":
                        measurements[i] = traj.CurvatureRate;
                        break;

					case "Track Linearity Pct":
                        measurements[i] = traj.LCDistanceRatio;
                        break;

                    // Peak-ratio names pass measType 0 (MeanIntensity) for "MI" and 1
                    // (AvgIntensity) for "AI", and the trailing number as the closing kernel size.
                    case "MI Peak Ratio 3":
                        measurements[i] = calcIntensityPeakRatio(0, traj, 3);
                        break;
                    case "MI Peak Ratio 7":
                        measurements[i] = calcIntensityPeakRatio(0, traj, 7);
                        break;
                    case "MI Peak Ratio 11":
                        measurements[i] = calcIntensityPeakRatio(0, traj, 11);
                        break;
                    case "MI Peak Ratio 15":
                        measurements[i] = calcIntensityPeakRatio(0, traj, 15);
                        break;
                    case "AI Peak Ratio 3":
                        measurements[i] = calcIntensityPeakRatio(1, traj, 3);
                        break;
                    case "AI Peak Ratio 7":
                        measurements[i] = calcIntensityPeakRatio(1, traj, 7);
                        break;
                    case "AI Peak Ratio 11":
                        measurements[i] = calcIntensityPeakRatio(1, traj, 11);
                        break;
                    case "AI Peak Ratio 15":
                        measurements[i] = calcIntensityPeakRatio(1, traj, 15);
                        break;
                    // Counts and percentages test ModeledState == 1 (overlapped) and == 0
                    // (non-overlapped). The velocity cases below treat any nonzero state as
                    // overlapped, so a state of 2 would join the overlapped velocities but neither
                    // frame count.
                    case "Overlapped Frame Count":
						measurements[i] = calcOverlapFrameStats(traj, true);
						break;
					
					case "Overlapped Frame Pct":
						measurements[i] = calcOverlapFrameStats(traj, false);
						break;

					case "Non-overlapped Frame Count":
                        measurements[i] = calcNonOverlapFrameStats(traj, true);
                        break;

					case "Non-overlapped Frame Pct":
                        measurements[i] = calcNonOverlapFrameStats(traj, false);
                        break;

					case "Mean Overlapped Velocity":
                        // The lambda returns NaN for points of the other state.
                        // calcCustomTrajFeature skips NaN, so the mean or standard deviation
                        // covers only the chosen state.
                        measurements[i] = calcCustomTrajFeature(traj, (TrajectoryPoint p) => { return p.ModeledState == 0 ? Double.NaN : p.VelocityMag; }, Stat.Mean);
                        break;

					case "Mean Non-overlapped Velocity":
                        measurements[i] = calcCustomTrajFeature(traj, (TrajectoryPoint p) => { return p.ModeledState != 0 ? Double.NaN : p.VelocityMag; }, Stat.Mean);
                        break;

					case "StdDev of Overlapped Velocity":
                        measurements[i] = calcCustomTrajFeature(traj, (TrajectoryPoint p) => { return p.ModeledState == 0 ? Double.NaN : p.VelocityMag; }, Stat.StdDev);
                        break;

					case "StdDev of Non-overlapped Velocity":
                        measurements[i] = calcCustomTrajFeature(traj, (TrajectoryPoint p) => { return p.ModeledState != 0 ? Double.NaN : p.VelocityMag; }, Stat.StdDev);
                        break;

                    // Directedness is evaluated at the last point index against the given
                    // reference angle.
                    case "Directedness":
                        measurements[i] = traj.Directedness(traj.FrameCount - 1, refDirectionangle);
                        break;

					default: 
						measurements[i] = double.NaN; 
						break;
				}//end switch
			}//end for i

			return measurements;
        }

        /// <summary>
        /// Wrapper overload. It has no overlap-count, overlap-percentage or per-state velocity
        /// cases, so those names give NaN here.
        /// </summary>
        public static double[] calcTrajectoryFeatures(MotilityTracking_TrajectoryWrapper traj, string[] featureNames, int tStart, int tStop, int tFreq, int refDirectionAngle)
        {
            double[] measurements = new double[featureNames.Length];
            for (int i = 0; i < featureNames.Length; ++i)
                measurements[i] = double.NaN;

            traj.calculateTrajectoryMeasurement();
            for (int i = 0; i < featureNames.Length; ++i)
            {
                switch (featureNames[i])
                {
                    case "Total Time":
                        measurements[i] = traj.FrameCount;
                        break;

                    case "First Frame":
                        measurements[i] = traj.StartFrame;
                        break;

                    case "Last Frame":
                        measurements[i] = traj.EndFrame;
                        break;

                    case "Sum Vx":
                        measurements[i] = traj.SumVx;
                        break;

                    case "Sum Vy":
                        measurements[i] = traj.SumVy;
                        break;

                    case "SqSum Vx":
                        measurements[i] = traj.SqSumVx;
                        break;

                    case "SqSum Vy":
                        measurements[i] = traj.SqSumVy;
                        break;

                    case "Straight Line Length":
                        measurements[i] = traj.LinearDistance;
                        break;

                    case "Straight Line Velocity":
                        measurements[i] = traj.AvgLinearDistance;
                        break;

                    case "Total Length":
                        measurements[i] = traj.CurvatureDistance;
                        break;

                    case "Curvilinear Velocity":
                        measurements[i] = traj.AvgCurvatureDistance;
                        break;

                    case "Curvature Rate":
                        measurements[i] = traj.CurvatureRate;
                        break;

                    case "Track Linearity Pct":
                        measurements[i] = traj.LCDistanceRatio;
                        break;

                    case "MI Peak Ratio 3":
                        measurements[i] = calcIntensityPeakRatio(0, traj, 3);
                        break;
                    case "MI Peak Ratio 7":
                        measurements[i] = calcIntensityPeakRatio(0, traj, 7);
                        break;
                    case "MI Peak Ratio 11":
                        measurements[i] = calcIntensityPeakRatio(0, traj, 11);
                        break;
                    case "MI Peak Ratio 15":
                        measurements[i] = calcIntensityPeakRatio(0, traj, 15);
                        break;
                    case "AI Peak Ratio 3":
                        measurements[i] = calcIntensityPeakRatio(1, traj, 3);
                        break;
                    case "AI Peak Ratio 7":
                        measurements[i] = calcIntensityPeakRatio(1, traj, 7);
                        break;
                    case "AI Peak Ratio 11":
                        measurements[i] = calcIntensityPeakRatio(1, traj, 11);
                        break;
                    case "AI Peak Ratio 15":
                        measurements[i] = calcIntensityPeakRatio(1, traj, 15);
                        break;
                    case "Directedness":
                        measurements[i] = traj.Directedness(traj.FrameCount - 1, refDirectionAngle);
                        break;
                    default:
                        measurements[i] = double.NaN;
                        break;
                }//end switch
            }//end for i

            return measurements;
        }

        /// <summary>
        /// Applies fetcher to each point by relative index 0 to EndFrame-StartFrame and pushes only
        /// non-NaN results into RunningStats. It then returns the requested statistic of the pushed
        /// values.
        /// </summary>
        private static double calcCustomTrajFeature(Trajectory traj, RetreiveStatData fetcher, Stat stat)
        {
            int numFrames = traj.EndFrame - traj.StartFrame + 1;
            RunningStats stats = new RunningStats();
            for (int i = 0; i < numFrames; i++)
            {
                double val = fetcher(traj[i]);
                if (!Double.IsNaN(val))
                    stats.Push(val);
            }
            return stats[stat];
        }

        /// <summary>
        /// Calculates the object feature indicated by the name of the feature
        /// </summary>
        /// <param name="traj"></param>
        /// <param name="index">the index of the object's trajectory</param>
        /// <param name="featureNames"></param>
        /// <returns></returns>
        public static double[] calcObjectFeatures(Trajectory traj, int index, string[] featureNames)
        {
			double[] measurements = new double[featureNames.Length];
			for(int i = 0; i < featureNames.Length; ++i)
				measurements[i] = double.NaN;

            if (traj == null || index < 0 || index >= traj.FrameCount)
            {
                return measurements;
            }

            // The point and its polar features share the same index. The polar cases read
            // PolarFeaturesList from the trajectory cast to MotilityTrajectory.
            TrajectoryPoint pt = traj[index];
            PolarFeaturesWrapper[] polarFeatures = (traj as MotilityTracking_m.MotilityTrajectory).PolarFeaturesList;
            for (int i = 0; i < featureNames.Length; ++i)
            {
                string fName = featureNames[i];
                switch (fName)
                {
                    case "Match Score":
                        measurements[i] = pt.MatchScore;
                        break;
					case "Mean Intensity": measurements[i] = pt.MeanIntensity; break;
                    case "Mean Intensity Center": measurements[i] = pt.TrackPointMeanIntensity; break;
                    case "Mean Intensity Boundary": measurements[i] = pt.OutsideRingMeanIntensity; break;
                    case "Maximum Confidence": measurements[i] = pt.MaxConfidence; break;
                    case "Average Confidence": measurements[i] = pt.AvgConfidence; break;

                    case "Velocity Magnitude":
                        measurements[i] = pt.VelocityMag;
                        break;

                    case "Velocity Angle":
                        measurements[i] = pt.VelocityAngle;
                        break;

                    // The change in velocity magnitude divided by the frame gap to the previous
                    // point. It is 0 for the first point or a zero gap. Example: 4 at frame 10 and
                    // 7 at frame 13 give (7 - 4) / 3 = 1.
                    case "Acceleration":
                        double acc = 0;
                        if (index > 0)
                        {
                            TrajectoryPoint prev = traj[index - 1];
                            int deltaFrame = pt.FrameNum - prev.FrameNum;
                            if (deltaFrame != 0)
                            {
                                acc = (double)(pt.VelocityMag - prev.VelocityMag)/(double)deltaFrame;
                            }
                        }
                        measurements[i] = acc;
                        break;

					case "Straight Line Length":
                        measurements[i] = pt.LinearDistance;
                        break;

					case "Straight Line Velocity":
                        measurements[i] = pt.AvgLinearDistance;
                        break;

					case "Total Length":
                        measurements[i] = pt.CurvatureDistance;
                        break;

					case "Curvilinear Velocity":
                        measurements[i] = pt.AvgCurvatureDistance;
                        break;

					case "Curvature Rate":
                        measurements[i] = pt.CurvatureRate;
                        break;

					case "Track Linearity Pct":
                        measurements[i] = pt.LCDistanceRatio;
                        break;

                    case "Tracking State":
                        measurements[i] = pt.State;
                        break;

                    case "Model-based Tracking State":
                        measurements[i] = pt.ModeledState;
                        break;

                    case "Compactness":
                        measurements[i] = polarFeatures[index].compactness;
                        break;

                    case "Major-to-minor Ratio":
                        measurements[i] = polarFeatures[index].major2minorRatio;
                        break;

                    case "Ellipse Fitting Angle":
                        measurements[i] = polarFeatures[index].ellipseFittingAngle;
                        break;

                    case "Max Polar Radius":
                        measurements[i] = polarFeatures[index].maxPolarRadius;
                        break;

                    case "Min Polar Radius":
                        measurements[i] = polarFeatures[index].minPolarRadius;
                        break;

                    case "Norm Mean Radius":
                        measurements[i] = polarFeatures[index].norMeanRadius;
                        break;
                    case "Process Count":
                        measurements[i] = polarFeatures[index].processCount;
                        break;

                    case "Norm Process Mean Radius":
                        measurements[i] = polarFeatures[index].norProcessMeanRadius;
                        break;

                    case "Relative Process Angle Mean":
                        measurements[i] = polarFeatures[index].relativeProcessAngleMean;
                        break;

                    case "Relative Process Angle Std":
                        measurements[i] = polarFeatures[index].relativeProcessAngleStd;
                        break;
                    // These two names return the number of local extrema (localMaxRadiusCnt and
                    // localMinRadiusCnt), not radii.
                    case "Polar Local Max Radii":
                        measurements[i] = polarFeatures[index].localMaxRadiusCnt;
                        break;
                    case "Polar Local Min Radii":
                        measurements[i] = polarFeatures[index].localMinRadiusCnt;
                        break;
                    case "Polar Average Intensity":
                        measurements[i] = polarFeatures[index].avgIntensity;
                        break;
                    case "Polar Maximum Intensity":
                        measurements[i] = polarFeatures[index].maxIntensity;
                        break;
                    case "Polar Minimum Intensity":
                        measurements[i] = polarFeatures[index].minIntensity;
                        break;
                    case "Polar Maximum Intensity Angle":
                        measurements[i] = polarFeatures[index].maxIntensityAngle;
                        break;
                    case "Polar Minimum Intensity Angle":
                        measurements[i] = polarFeatures[index].minIntensityAngle;
                        break;
                    case "Polar Intensity StdDev":
                        measurements[i] = polarFeatures[index].intensityStdDev;
                        break;
                    default:
                        // Any other name goes to CalcStandardObjectFeatures for that single name.
                        // Default features such as X or State are answered there, and names
                        // unknown to both methods give NaN.
                        measurements[i] = CalcStandardObjectFeatures(traj, index, new string[] { featureNames[i] })[0];
						break;
				}//end switch
			}//end for i

			return measurements;
        }

        /// <summary>
        /// Counts points whose ModeledState is exactly 1, over frame span EndFrame-StartFrame+1. It
        /// returns that count, or 100 * count / span. Example: 3 of 12 frames gives 25. A null
        /// trajectory gives -1.
        /// </summary>
        public static double calcOverlapFrameStats(Trajectory traj, bool countOnly)
        {
            if (traj == null)
            {
                return -1;
            }

            int countOverlap = 0;
            int numFrames = traj.EndFrame - traj.StartFrame + 1;
            for (int i = 0; i < numFrames; i++)
            {
                if (traj[i].ModeledState == 1)
                {
                    countOverlap++;
                }
            }
            if (countOnly)
            {
                return countOverlap;
            }
            return 100.0 * countOverlap / numFrames;
        }

        /// <summary>
        /// Same as calcOverlapFrameStats but counts ModeledState == 0. Points with any other state
        /// fall into neither count, so the two percentages can add up to less than 100.
        /// </summary>
        public static double calcNonOverlapFrameStats(Trajectory traj, bool countOnly)
        {
            if (traj == null)
            {
                return -1;
            }

            int countNonOverlap = 0;
            int numFrames = traj.EndFrame - traj.StartFrame + 1;
            for (int i = 0; i < numFrames; i++)
            {
                if (traj[i].ModeledState == 0)
                {
                    countNonOverlap++;
                }
            }
            if (countOnly)
            {
                return countNonOverlap;
            }
            return 100.0 * countNonOverlap / numFrames;
        }

        // At the current frame, returns the difference between its local peak intensity and average
        // intensity, averaged over kernelSize frames
        // 0 indicates mean intensity, 1 indicates average intensity
        public static double calcIntensityPeakRatio(int measType, Trajectory traj, int kernelSize)
        {
			double avgDiff = 0;
			int numFrames = traj.EndFrame - traj.StartFrame + 1;
			if( numFrames <= kernelSize ) return avgDiff;
			TrajectoryPoint currPoint = traj[0];
			float[] Iavg = new float[numFrames];
			float[] Iavg2 = null;
			int i = 0;
			if ( measType == 0 ) {
				// Mean intensity
				for (; i < numFrames; i++) {
					Iavg[i] =  (float)traj[i].MeanIntensity;
				}
                // Smooth the mean intensity using a light average filter
                Iavg2 = SV1DImageProcessor.AverageFilter1D(Iavg, 3);
			} else {
				// Average intensity
				for (; i < numFrames; i++) {
					Iavg[i] =  (float)traj[i].AvgIntensity;
				}
                Iavg2 = Iavg;
			}
			if (Iavg2 == null) {return 0;}
			float[] Iavg2smth = SV1DImageProcessor.Morph_Close1D(Iavg2, kernelSize);
			if (Iavg2smth == null) {return 0;}
			float totDiff = 0;
			for (i = 0; i < numFrames; i++)
			{
				totDiff = totDiff + Iavg2[i] - Iavg2smth[i];
			}
			avgDiff = (double)totDiff / numFrames;
			return avgDiff;
        }

		// At the current frame, returns the difference between its local peak intensity and average
		// intensity, averaged over kernelSize frames
		// 0 indicates mean intensity, 1 indicates average intensity
        public static double calcIntensityPeakRatio(int measType, MotilityTracking_TrajectoryWrapper traj, int kernelSize)
        {
            double avgDiff = 0;
            int numFrames = traj.EndFrame - traj.StartFrame + 1;
            if (numFrames <= kernelSize) return avgDiff;
            MotilityTracking_TrackPointWrapper currPoint = traj[0];
            float[] Iavg = new float[numFrames];
            float[] Iavg2 = null;
            int i = 0;
            if (measType == 0)
            {
                // Mean intensity
                for (; i < numFrames; i++)
                {
                    Iavg[i] = (float)traj[i].MeanIntensity;
                }
                // Smooth the mean intensity using a light average filter
                Iavg2 = SV1DImageProcessor.AverageFilter1D(Iavg, 3);
            }
            else
            {
                // Average intensity
                for (; i < numFrames; i++)
                {
                    Iavg[i] = (float)traj[i].AvgIntensity;
                }
                Iavg2 = Iavg;
            }
            if (Iavg2 == null) { return 0; }
            float[] Iavg2smth = SV1DImageProcessor.Morph_Close1D(Iavg2, kernelSize);
            if (Iavg2smth == null) { return 0; }
            float totDiff = 0;
            for (i = 0; i < numFrames; i++)
            {
                totDiff = totDiff + Iavg2[i] - Iavg2smth[i];
            }
            avgDiff = (double)totDiff / numFrames;
            return avgDiff;
        }

        // At the current frame, returns the difference between its local peak intensity and average
		// intensity, averaged over kernelSize frames
		// 0 indicates MI, 1 indicates AI
        public static double calcIntensityPeakRatio(int measType, Trajectory traj, int currFrame, int winSampleSize, int kernelSize)
        {
			// Windowed variant. It returns 0 when currFrame lies outside the trajectory, then uses
			// a window ending at currFrame of at most winSampleSize frames, clipped at StartFrame.
			double avgDiff = 0;
			if (currFrame < traj.StartFrame || currFrame > traj.EndFrame) return avgDiff;
			// Get a sample window from the previous frames
			int end = currFrame;
			// Example: StartFrame 10, currFrame 14 and winSampleSize 8 give start 10 and a 5-frame
			// window. With kernelSize 7, the check below then returns 0.
			int start = (end - winSampleSize + 1) < traj.StartFrame ? traj.StartFrame : (end - winSampleSize + 1);
			int numFrames = end - start + 1;
			if( numFrames <= kernelSize ) return avgDiff;
			TrajectoryPoint currPoint = traj[0];
			float[] Iavg = new float[numFrames];
			float[] Iavg2 = null;
			int i = 0;
			int j = 0;
			if ( measType == 0 ) {	// Mean intensity
				for (i = start; i <= end; i++) {
					// Absolute frame numbers become point indices by subtracting StartFrame, and j
					// fills the window array from 0.
					Iavg[j] = (float)traj[i - traj.StartFrame].MeanIntensity;
					j++;
				}
				// Smooth the mean intensity using a light average filter
				Iavg2 = SV1DImageProcessor.AverageFilter1D(Iavg, 3);
			} else { // Average intensity 
				for (i = start; i <= end; i++)
				{
					Iavg[j] = (float)traj[i - traj.StartFrame].AvgIntensity;
					j++;
				}
				Iavg2 = Iavg; 
			}
			if( Iavg2 == null ){ return 0; }

			// Compute the intensity peaks based on the above smoothed values
			float[] Iavg2smth = SV1DImageProcessor.Morph_Close1D(Iavg2, kernelSize);
			if( Iavg2smth == null ){ return 0; }

			// Compute the average difference based on the above two
			float totDiff = 0;
			for (i = 0; i < numFrames; i++)
			{
				totDiff = totDiff + Iavg2[i] - Iavg2smth[i];
			}

			avgDiff = (double)totDiff / numFrames;
			return avgDiff;
		}



        /// <summary>
        /// Writes lineage stats under the head's sample ID. Defaults (Parent, Child 1 and Child 2 =
        /// -1, Descendants 0, Generation 1) are added first, so a missing relative keeps its
        /// default. Related tracks are identified by their head's Label.
        /// </summary>
        public static bool calcLineageFeatures(Feature traj)
        {
            traj = traj.TrajectoryHead;
            int sampleID = DataManager.Instance.AcquireSampleID(traj);
            DataManager.Instance.AddStat("Parent", sampleID, -1);
            DataManager.Instance.AddStat("Child 1", sampleID, -1);
            DataManager.Instance.AddStat("Child 2", sampleID, -1);
            DataManager.Instance.AddStat("Descendants", sampleID, 0);
            DataManager.Instance.AddStat("Generation", sampleID, 1);

            // Message the parents
            Feature pt;

            if (traj.Parent != null)
            {
                pt = traj.Parent.TrajectoryHead;
                if (pt != null)
                {
                    int parentTraj = pt.Label;
                    DataManager.Instance.AddStat("Parent", sampleID, parentTraj);
                }
            }
            // Message the childs
            if (traj.Child1 != null)
            {
                pt = traj.Child1.TrajectoryHead;
                if (pt != null)
                {
                    int child1Traj = pt.Label;
                    DataManager.Instance.AddStat("Child 1", sampleID, child1Traj);
                }
            }
            if (traj.Child2 != null)
            {
                pt = traj.Child2.TrajectoryHead;
                if (pt != null)
                {
                    int child2Traj = pt.Label;
                    DataManager.Instance.AddStat("Child 2", sampleID, child2Traj);
                }
            }

            // Message the generation
            int generation = getGeneration(traj);
            DataManager.Instance.AddStat("Generation", sampleID, generation);
            // Generation is also stored in the head's Tags under "TrajectoryGeneration" for use
            // outside the data manager.
            traj.Tags["TrajectoryGeneration"] = generation;

            // Message the trajectory descendents
            int descendents = getNumDescendants(traj);
            DataManager.Instance.AddStat("Descendants", sampleID, descendents);
            
			return true;
		}

		/// <summary>
		/// Follows Parent links from the given feature until one has no parent and returns that
		/// feature. Null input returns null.
		/// </summary>
		public static Feature getRootAncestor(Feature traj)
		{
			if(traj == null)
				return null;

			for(; traj.Parent != null; traj = traj.Parent)
			{} //NOP

			return traj; //Root Ancestor
		}

		/// <summary>
		/// Counts the head's direct children plus, recursively, all of their descendants. Example:
		/// one child that has two children gives 1 + 2 = 3.
		/// </summary>
		private static int getNumDescendants(Feature traj)
		{
			if(traj == null)
				return 0;

            traj = traj.TrajectoryHead;
			int numD = 0;
			if(traj.Child1 != null)
				numD++;

			if(traj.Child2 != null)
				numD++;

			numD += getNumDescendants(traj.Child1) + getNumDescendants(traj.Child2);
			return numD;
		}

		/// <summary>
		/// One plus the number of ancestors. The first step uses traj.Parent and later steps go
		/// through each ancestor's head. Example: a root is 1 and its grandchild is 3.
		/// </summary>
		public static int getGeneration(Feature traj)
		{
			int numG = 1;
			for(Feature tmp = traj.Parent; tmp != null; tmp = tmp.TrajectoryHead.Parent)
			{
				++numG;
			}

			return numG; 
		}

        /// <summary>
        /// Builds one row per frame 0 to BaseSpan-1 and one column per field measure, prefilled
        /// with NaN so unknown names stay NaN. Each cell aggregates the trajectories present at
        /// that frame, and the table is stored as a series under the field's sample.
        /// </summary>
        public static void processFieldMeasurements(MotilityTrajectory[] trajectories, Field field, string[] fieldMeasures,
             int tStart, int tStop, int tFreq
			)
        {            
			int[] frameVisitationStatus = new int[field.BaseSpan];
			double[,] calculatedMeasurements = new double[field.BaseSpan, fieldMeasures.Length];
			Array.Clear(frameVisitationStatus, 0, frameVisitationStatus.Length);
			
			for(int f = 0; f < calculatedMeasurements.GetLength(0); f++)
			{
				for(int m = 0; m < calculatedMeasurements.GetLength(1); m++)
				{
					calculatedMeasurements[f, m] = double.NaN;
				} //for m
			} //for f

			for(int f = 0; f < field.BaseSpan; f++)
			{
				int j = 0;
				foreach(string meas in fieldMeasures)
				{
					double val = double.NaN;
					switch(meas)
					{
						case "Overlapped Count": 
                            val = calcCustomFieldMeasurement(trajectories, f, p => { return p.ModeledState == 0 ? 0 : 1; }, Stat.Sum);
							break;
							
						case "Overlapped Pct":
							// The percentage divides the overlapped count by the count of
							// trajectories present in the frame. Example: 2 overlapped among 8
							// present gives 25.
							double numOverlapped = calcCustomFieldMeasurement(trajectories, f, p => { return p.ModeledState == 0 ? 0 : 1; }, Stat.Sum);
							double numTotal = calcCustomFieldMeasurement(trajectories, f, p => { return 1.0; }, Stat.Sum);
							val = numOverlapped / numTotal * 100;
							break;

						case "Non-overlapped Count":
                            // Maps ModeledState 0 to 1 and any other state to 0, so the sum counts
                            // non-overlapped points.
                            val = calcCustomFieldMeasurement(trajectories, f, p => { int state = p.ModeledState == 0 ? 0 : 1; return state == 0 ? 1 : 0; }, Stat.Sum);
                            break;

						case "Non-overlapped Pct":
                            double numNonOverlapped = calcCustomFieldMeasurement(trajectories, f, p => { int state = p.ModeledState == 0 ? 0 : 1; return state == 0 ? 1 : 0; }, Stat.Sum);
							double numTotal2 = calcCustomFieldMeasurement(trajectories, f, p => { return 1.0; }, Stat.Sum);
							val = numNonOverlapped / numTotal2 * 100;
							break;

						case "Mean Overlapped Velocity":
                            val = calcCustomFieldMeasurement(trajectories, f, p => { return p.ModeledState == 0 ? Double.NaN : p.VelocityMag; }, Stat.Mean);
                            break;

						case "Mean Non-overlapped Velocity":
                            val = calcCustomFieldMeasurement(trajectories, f, p => { return p.ModeledState != 0 ? Double.NaN : p.VelocityMag; }, Stat.Mean);
                            break;
                    }//end switch

					calculatedMeasurements[f, j] = val;
					j++;
				}//end foreach
			} //for f
            ZTRange rng = new ZTRange(field.BaseSpan - 1);
            DataManager.Instance.AddSeries(fieldMeasures, DataManager.Instance.AcquireSampleID(field), rng, calculatedMeasurements, true);

        }

		/// <summary>
		/// Includes only trajectories whose StartFrame to EndFrame span covers the frame. The point
		/// is read at relative index frame - StartFrame, and NaN values from the fetcher are left
		/// out of the statistic.
		/// </summary>
		private static double calcCustomFieldMeasurement(ObjectTracking_m.Trajectory[] trajectories, int frame, RetreiveStatData fetcher, Stat stat)
		{
            RunningStats stats = new RunningStats();
			foreach(ObjectTracking_m.Trajectory traj in trajectories)
			{
				if(frame >= traj.StartFrame && frame <= traj.EndFrame)
				{
					int relIndex = frame - traj.StartFrame;
					double val = fetcher(traj[relIndex]);
					if(!Double.IsNaN(val))
						stats.Push(val);
				}
			} //for t
			
			return stats[stat];
		}

        /// <summary>
        /// Main pipeline. It passes the tracks and per-point states to the wrapper, gets the
        /// channel and mask images, and calls EM.CalMotilitiyMeasurements for each frame from
        /// startFrame to endFrame. It then writes object series, running-window stats, trajectory
        /// stats, field, lineage and polar-extrema measurements. Every false return sets
        /// shouldReturn to true.
        /// </summary>
        public static bool UpdateMeasurementsOnTracks(Field field, int channelIndex, int maskIndex,
			int startFrame, int endFrame,
			// [inout] the resultant feature tracks WILL NOT BE returned through inputFeatureTracks
			Feature[] inputFeatureTracks,
			TrackingMeasurementTemplate measurementTemplate, int sampleWindowSize, int refDirectionAngle, out bool shouldReturn)
		{
            //fill the featurestep array with the segment feature trajectories
            Feature[] featureTracks = new Feature[inputFeatureTracks.Length];
            // The copy leaves the caller's array untouched, while the elements are the same
            // Feature objects.
            for (int i = 0; i < featureTracks.Length; i++)
                featureTracks[i] = inputFeatureTracks[i];

            shouldReturn = false;
            MotilityTrackingDataWrapper wrapper = new MotilityTrackingDataWrapper();
			ISet<string> selectedMeasures = measurementTemplate.GetSelectedNames();

			// Later code reads wrapper.Trajectories and pairs trajectories[m] with
			// featureTracks[m] by index. The setStates calls below likewise use track index i.
			EM.CombineTrajectories(featureTracks, wrapper);

			for(int i = 0; i < featureTracks.Length; i++)
			{
				Feature traj = featureTracks[i].TrajectoryHead;
				// Motility code relies on the following indices in features
				int startF = traj.T;
				int endF = traj.TrajectoryTail.T;
				int numF = endF - startF + 1;
								
				int[] states = new int[numF];
				int[] modeledStates = new int[numF];
				int j = 0;
				while(traj != null)
				{
					states[j] = 1;  // Default value
					modeledStates[j] = 0;   // Defaut value
					// The MotilityState tag packs the modeled state in the thousands and the state
					// in the remainder. Example: 1003 gives modeled 1 and state 3, and 7 gives
					// modeled 0 and state 7. Untagged points keep state 1 and modeled 0.
					if (traj.Tags.Contains("MotilityState")) {
                        int labVal = (int)traj.Tags["MotilityState"];
                        modeledStates[j] = (int)(labVal * 0.001);
                        states[j] = labVal - (int)(modeledStates[j] * 1000);
					}
					traj = traj.Successor;
					j++;
				}
				
				traj = featureTracks[i].TrajectoryHead;
				// A track with a parent gets the splitting state on its first point. A track with
				// two children gets the division state on its last point, overriding any tagged
				// value.
				if (traj.Parent != null) {
                    states[0] = ObjectTracking_m.TrajectoryPoint.ALG_SPLITING_STATE_VAL();
				}
				if (traj.Child1 != null && traj.Child2 != null) {
                    states[states.Length - 1] = ObjectTracking_m.TrajectoryPoint.ALG_DIVISION_STATE_VAL();
				}

                wrapper.setStates(i, states, modeledStates, startF, endF);
			}

			// If the field has no channel or mask, the images are taken from the first input track
			// instead. If neither source has one, the method logs an error and stops.
			DravoNia.Imaging.Image channel = ImagingUtility.GetChannel(field, channelIndex);
			if(channel == null)
			{
				channel = ImagingUtility.GetFeatureChannel(inputFeatureTracks.First());
				if(channel == null)
				{
					Msg.Error("Channel image not available for field {0}.", field.Name);
					shouldReturn = true;
					return false;
				}
			}
			DravoNia.Imaging.Image mask = ImagingUtility.GetMask(field, channelIndex, maskIndex);
			if(mask == null)
			{
				mask = ImagingUtility.GetFeatureMask(inputFeatureTracks.First());
				if(mask == null)
				{
					Msg.Error("Failed to get mask for field {0}.", field.Name);
					shouldReturn = true;
					return false;
				}
			}

			// Selecting a polar local max or min name turns on both flags. The other shape names
			// turn on only polar output, without min/max collection.
			bool outputPolarFeatures = false;  // Controls whether polar features are calculated
			bool gettingMinMaxValues = false;  // We output min and max values per trajectory
			if (
				selectedMeasures.Contains(POLAR_MAX) || selectedMeasures.Contains(POLAR_MIN)
			)
			{
				outputPolarFeatures = true;
				gettingMinMaxValues = true;
			}
			if (!outputPolarFeatures)
			{
				if (
					selectedMeasures.Contains("Major-to-minor Ratio") ||
					selectedMeasures.Contains("Ellipse Fitting Angle") ||
					selectedMeasures.Contains("Max Polar Radius") ||
					selectedMeasures.Contains("Min Polar Radius") ||
					selectedMeasures.Contains("Norm Mean Radius") ||
					selectedMeasures.Contains("Process Count") ||
					selectedMeasures.Contains("Compactness") ||
					selectedMeasures.Contains("Norm Process Mean Radius") ||
					selectedMeasures.Contains("Relative Process Angle Mean") ||
					selectedMeasures.Contains("Relative Process Angle Std")
				)
				{
					outputPolarFeatures = true;
				}
			}

			int t = 0;
			int frameStart = 0;
			int frameEnd = field.BaseSpan - 1;
			int frameStep = 1; //Every frame by default
			int numFramesVisited = 0;
			bool errorHappened = false;
			// Every frame is visited (step 1). Image blocks are always read at t = 0, and an empty
			// image or mask block aborts the whole call.
			for(int f = startFrame; f <= endFrame; f += frameStep)
			{
				if(	channel.IsEmptyBlock(t, f) ||
					mask.IsEmptyBlock(t, f)
				)
				{
					Msg.Error("The image or mask is empty at frame {0}/{1}.", f, t);
					shouldReturn = true;
					return false;
				}
				
				using(SVImage cMask = new SVImage(mask.GetPixels(t, f), mask.Width, mask.Height))
				using(SVImage imgFrm = new SVImage(channel.GetPixels(t, f), channel.Width, channel.Height))
				{
					bool first = (f == startFrame);
					// With a step of 1, last is true only when f == endFrame. first and last are
					// passed so the call knows the start and end of the sequence.
					bool last = (endFrame - f < frameStep);
					bool success = EM.CalMotilitiyMeasurements(f, imgFrm, cMask,
						wrapper, first, last, outputPolarFeatures, gettingMinMaxValues);
					if(!success)
					{
						errorHappened = true;
						Msg.Error("Error encountered on frame {0}.", f);
						break;
					}
				} //using SVImages

				numFramesVisited++;
			} //for f

			if(errorHappened)
			{
				shouldReturn = true;
				return false;
			}
			
            #region Generate Output Measurements
            #region Precheck measurements
             string[] targetTrajectoryFeatureNames;
             string[] targetObjectFeatureNames;
             string[] targetAllObjectFeatureNames;
             string[] targetSampleStatsFeatureNames;
             string[] targetFieldFeatureNames;
             int[] mappingObject = null;
             int[] mappingAllObject = null;
             int[] mappingStat = null;
             int[] mappingTraj = null;
             int[] mappingField = null;
             // The snapshot is taken before defaults are added. Object series columns follow this
             // snapshot, while selectedMeasures, once the defaults are added, drives the other
             // classifications. With an empty selection the snapshot is empty, so no object
             // columns are produced even though every object feature is computed.
             HashSet<string> motionMeasSet = new HashSet<string>(selectedMeasures);
             if (selectedMeasures == null || selectedMeasures.Count == 0)
             {
                 selectedMeasures = new HashSet<string>();
                 selectedMeasures.UnionWith(AllObjectFeatureNames);
                 // Output trajectory features here unconditionally because one feature may trigger different
                 //   calculation strategy and we don't want to iterate twice
                 selectedMeasures.UnionWith(SampleStatMeasureNames);
                 selectedMeasures.UnionWith(PrevStateMeasureNames);
             }
            else
             {
                 foreach (string baseMeas in DefaultFeatureNames)
                 {
                     if (!selectedMeasures.Contains(baseMeas))
                     {
                         selectedMeasures.Add(baseMeas);
                     }
                 }
             }

            // Classify measurements
            targetObjectFeatureNames = GetSelectedMeasures(motionMeasSet, AllObjectFeatureNames, ref mappingObject);
            targetAllObjectFeatureNames = GetSelectedMeasures(selectedMeasures, AllObjectFeatureNames, ref mappingAllObject);
            targetSampleStatsFeatureNames = GetSelectedMeasures(selectedMeasures, SampleStatMeasureNames, ref mappingStat);
            targetTrajectoryFeatureNames = GetSelectedMeasures(selectedMeasures, TrajectoryFeatureNamesMotility, ref mappingTraj);
            targetFieldFeatureNames = GetSelectedMeasures(selectedMeasures, FieldFeatureNamesMotility, ref mappingField);
            #endregion

            List<string> calcSampleStatsFeatureNames = new List<string>();
			
            MotilityTrajectory[] trajectories = wrapper.Trajectories;
			if (trajectories.Length > 0)
			{
				// Every entry starts at -1, so a trajectory without a sample is skipped later by
				// AddPolarLocalMaxMin.
				int[] sampleIDs = new int[trajectories.Length];
				// init the array to be -1
				sampleIDs = Enumerable.Repeat(-1, sampleIDs.Length).ToArray();

				for(int m = 0; m < trajectories.Length; m++)
				{
					MotilityTrajectory traj = trajectories[m];
					sampleIDs[m] = -1;

					Feature sample = featureTracks[m];
					int tNumFrames = traj.FrameCount;

					// One row per trajectory frame. The extended table reserves a column for each
					// stat and object-measure pair, although only the motility measures fill
					// columns.
					double[,] objectStatsData = new double[tNumFrames,targetObjectFeatureNames.Length];
					double[,] objectStatsDataExtended = new double[tNumFrames, targetSampleStatsFeatureNames.Length * targetObjectFeatureNames.Length];
					int frameI = 0;
					int frameNum = 0;
					// Register the stats with the object's position
                    for (frameI = 0, frameNum = traj.StartIndex; frameI < tNumFrames; frameNum++, frameI++)
					{	
						// Collect Object measures
                        double[] current_stats = calcObjectFeatures(traj, frameNum, targetAllObjectFeatureNames);
                        if (frameNum <= traj.EndIndex)
                        {
                            double[] currentObjectID = calcObjectFeatures(traj, frameNum, new string[] { "Object ID" });
                        }
                        // j runs over AllObjectFeatureNames. colIndex locates the value in
                        // current_stats, and mappingObject[j] gives its column in the output.
                        // State is multiplied by 10 before the copy. Any exception leaves that
                        // cell at its default of 0.
                        for (int j = 0; j < mappingAllObject.Length; j++)
						{
							int colIndex = mappingAllObject[j];
							if( colIndex < 0 ) continue;
							try 
							{ 
								// The state is scaled so that it can be shown in the plot.
								if (targetAllObjectFeatureNames[colIndex].Equals("State"))
								{
									current_stats[colIndex] *= 10;
								}
								if (motionMeasSet.Contains(targetAllObjectFeatureNames[colIndex]))
								{
									objectStatsData[frameI, mappingObject[j]] = current_stats[colIndex];
								}
							} 
							catch 
							{ //NOP
							}
						}
					} //for frameI

					// Running window stats of the motility measures
					if (targetSampleStatsFeatureNames.Length > 0)
					{
                        // The frame number is taken from the point when its index is in range,
                        // otherwise from StartFrame + frameI. The matching per-frame Feature
                        // receives its own single-frame series.
                        for (frameI = 0, frameNum = traj.StartIndex; frameI < tNumFrames; frameNum++, frameI++)
						{
                            int frame;
                            if (frameNum <= traj.EndIndex)
                            {
                                TrajectoryPoint pt = traj[frameNum];
                                frame = pt.FrameNum;
                            }
                            else
                            {
                                frame = traj.StartFrame + frameI;
                            }
							Feature feat = sample.GetTrajectoryPointAt(frame);
							int sampleID = DataManager.Instance.AcquireSampleID(feat);
							ZTRange frameRange = DataManager.GetSingleFrameRange(frame);

                            calcSampleStatsFeatureNames = new List<string>();
							// The window ends at the current row and holds sampleWindowSize rows,
							// or every row so far when that size is non-positive or too large.
							// Example: size 3 at frameI 1 uses rows 0 to 1, and at frameI 5 uses
							// rows 3 to 5.
							int maxWinSize = frameI + 1;
							int statCol = 0;
							for (int k = 0; k < targetObjectFeatureNames.Length; k++)
							{
								string measName = targetObjectFeatureNames[k];
								if (!ArrayUtil.ContainsOnce(MotilityMeasureNames, measName)) continue;

								int currWinSize = sampleWindowSize;
								if( currWinSize <= 0 || currWinSize > maxWinSize ) currWinSize = maxWinSize;
								double[] currWin = new double[currWinSize];
								for(int i = 0; i < currWinSize; i++)
								{
                                    // Take values from the object measures saved in objectStatsData
                                    currWin[i] = objectStatsData[frameI - (currWinSize - i - 1), k];
                                }

								// Stat names are matched in lower case, and rows beyond EndIndex
								// get NaN. Example window [2,5,9]: Min 2, Max 9, Avg 5.33, Sum 16,
								// Diff Prev 4, Diff Start 7. A one-value window gives that value
								// itself for Diff Prev and 0 for Diff Start.
								for (int j = 0; j < mappingStat.Length; j++)
								{
									if (mappingStat[j] < 0) continue;
									string statKey = targetSampleStatsFeatureNames[mappingStat[j]];
									double statValue = double.NaN;
									if( frameNum <= traj.EndIndex )
									{
										if( statKey.ToLower().Equals("min") )
										{
											statValue = Statistics.CalcMin(currWin);
										}
										else if( statKey.ToLower().Equals("max") )
										{
											statValue = Statistics.CalcMax(currWin);
										}
										else if( statKey.ToLower().Equals("avg") )
										{
                                            statValue = Statistics.CalcMean(currWin);
 										}
										else if( statKey.ToLower().Equals("sum") )
										{
											statValue = Statistics.CalcSum(currWin);
										}
										else if( statKey.ToLower().Equals("diff prev") )
										{
											statValue = (currWin.Length >= 2) ? currWin[currWin.Length-1] - currWin[currWin.Length-2] : currWin[currWin.Length-1];
										}
										else if( statKey.ToLower().Equals("diff start") )
										{
                                            statValue = (currWin[currWin.Length - 1] - currWin[0]);
                                        }
                                    }
									// Same "{0}({1})" format as registered in RegisterDegrees. The
									// single-frame write happens only for a per-frame feature that
									// is distinct from the track sample.
									string aggregateStatName = string.Format("{0}({1})", statKey, measName);
									if (feat != sample && feat != null)
									{
										// Write individual stats of each frame back
										DataManager.Instance.AddSeries(aggregateStatName, sampleID, frameRange, new double[1] { statValue }, true);
									}
									// The name list is rebuilt on every frame in the same order,
									// so after the loop it names the columns filled in each row.
									calcSampleStatsFeatureNames.Add(aggregateStatName);
									objectStatsDataExtended[frameI, statCol] = statValue;
									statCol++;
								}
							}
						} //for frameI
					}// if (targetSampleStatsFeatureNames.Length > 0)

					// Append the running window stats to the object measures
					string[] outputFeatureNames = targetObjectFeatureNames;
					// The stat columns are appended only when sampleWindowSize > 0. With 0, the
					// per-frame stats are still written above but do not join the track series.
					if (sampleWindowSize > 0 && objectStatsDataExtended.GetLength(0) == objectStatsData.GetLength(0) && calcSampleStatsFeatureNames.Count > 0)
					{
						double[,] objectStatsDataExtended2 = new double[objectStatsData.GetLength(0),
							objectStatsData.GetLength(1) + calcSampleStatsFeatureNames.Count];
						outputFeatureNames = new string[objectStatsData.GetLength(1) + calcSampleStatsFeatureNames.Count];
						for(frameI = 0; frameI < objectStatsDataExtended2.GetLength(0); frameI++)
						{
							int colI = 0;
							for(int c = 0; c < objectStatsData.GetLength(1); c++, colI++)
							{
								objectStatsDataExtended2[frameI, colI] = objectStatsData[frameI, c];
							}
							for(int c = 0; c < calcSampleStatsFeatureNames.Count; c++, colI++)
							{
								objectStatsDataExtended2[frameI, colI] = objectStatsDataExtended[frameI, c];
							}
						}
						objectStatsData = objectStatsDataExtended2;

						int nameI = 0;
						for (int c = 0; c < targetObjectFeatureNames.Length; c++, nameI++)
						{
							outputFeatureNames[nameI] = targetObjectFeatureNames[c];
						}
						for (int c = 0; c < calcSampleStatsFeatureNames.Count; c++, nameI++)
						{
							outputFeatureNames[nameI] = calcSampleStatsFeatureNames[c];
						}
					}

					// Writes the object series over frames starting at StartFrame, tags the sample
					// with its first and last frame, and stores the trajectory-level stats under
					// the same sample ID.
					if (sample != null)
					{
						int sampleID = DataManager.Instance.AcquireSampleID(sample);
						ZTRange sampleRange = DataManager.GetFrameRange(traj.StartFrame, objectStatsData.GetLength(0), true);
						sampleIDs[m] = sampleID;
						if (outputFeatureNames.Length > 0)
						{
							DataManager.Instance.AddSeries(outputFeatureNames, sampleID, sampleRange, objectStatsData, true);
						}
						sample.Tags["StartFrame"] = traj.StartFrame;
						sample.Tags["EndFrame"] = traj.EndFrame;

						double[] sampleStats = calcTrajectoryFeatures(traj, targetTrajectoryFeatureNames, frameStart, frameEnd, frameStep, refDirectionAngle);
						DataManager.Instance.AddStats(targetTrajectoryFeatureNames, sampleID, sampleStats);
					}
				} // for m
                // Field measurements.
                processFieldMeasurements(trajectories, field, targetFieldFeatureNames, startFrame, endFrame, frameStep);

                // Lineage measurements
                foreach (Feature tr in featureTracks)
                {
                    calcLineageFeatures(tr);
                }

                bool addMin = false;
                bool addMax = false;
                // The out flags select which blocks AddPolarLocalMaxMin writes, using the sample
                // IDs collected above.
                WizardMeasurementUtil.AddPolarMinMax(targetObjectFeatureNames, targetAllObjectFeatureNames, out addMax, out addMin);
                if (addMin || addMax)
                {
                    AddPolarLocalMaxMin(trajectories, sampleIDs, addMax, addMin);
                }
            }// if (trajectories.Length > 0)
			#endregion

            return true;
		}

        public delegate double TrackPointMeasProvider(ObjectTracking_m.Trajectory traj, int index, string measureName);//double data accessor
        /// <summary>
        /// Point-to-value accessor used by the custom trajectory and field statistics. Returning
        /// NaN excludes a point.
        /// </summary>
        private delegate double RetreiveStatData(TrajectoryPoint p);
        /// <summary>
        /// NUM_STATS equals 4 and is the loop bound for the per-label names. It must match the
        /// length of StatNames and the 4-column block size in computeStateSummaryFeatures.
        /// </summary>
        private enum StateSummaryStats : int { DURATION = 0, TOTAL_DISTANCE, AVG_VELOCITY, AVG_ACCELERATION, NUM_STATS };
    }
}
