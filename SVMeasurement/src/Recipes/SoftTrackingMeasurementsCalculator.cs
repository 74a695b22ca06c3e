/*
 * Turns tracked trajectories into per-frame and per-trajectory measurements and stores them in
 * DataManager.Instance, keyed by the sample ID of each trajectory's head Feature.
 * UpdateTrajectoryMeasurements first calls CalculateTrajsMeasurements, which merges the Features
 * into the shared SoftTrackingDataWrapper, runs the native per-frame pass on channel 0, then reads
 * point and trajectory values. It then calls CalculateIntensityChannelMeasV2 once per requested
 * intensity channel. Position i in the Feature list must match Trajectories[i] of the wrapper,
 * directly or through trajIndex. Peak, drop and fitting helpers reduce one intensity curve per
 * trajectory to scalar statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoftTracking_m;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Measurement;
using FENDEVO;
using DravoNia.Utility;
using Wintellect.PowerCollections;

using AlgInterface_m;

namespace ValbeVio.SVMeasurement.Recipes
{
    #region SoftTracking Measurement calculation

    // SoftTracking Measurement caculator
    public static class SoftTrackingMeasurementsCalculator
    {
        /// <summary>
        /// Shared logger; the calculation loops write a progress line through it for frame numbers
        /// divisible by 10 and for every 100th trajectory.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("SoftTrackingMeasurementsCalculator");

        /// <summary>
        /// built-in trajectory measurements
        /// </summary>
        public static string[] SoftTrackingTrajectoryFeatureNames = {"Total Time", "First Frame", "Last Frame", "Sum Vx", "Sum Vy",
                                                                    "SqSum Vx", "SqSum Vy", "Straight Line Length", "Straight Line Velocity", "Total Length",
                                                                    "Curvilinear Velocity", "Curvature Rate", "Track Linearity Pct"
                                                                   };


        /// <summary>
        /// default trajectory point measurements needed for built-in kinetic analysis
        /// </summary>
        public static string[] DefaultTrackPointMeasurementNames = {"Object ID", "Predecessor", "Successor", "X",
                                                                "Y", "Z", "Object Size",
                                                                "Average Intensity", "State"};

        /// <summary>
        /// Optional track-point names. Together with DefaultTrackPointMeasurementNames, every entry
        /// matches a branch in CalculateTrackPointMeasurements, so none of these yields NaN just
        /// because its name is unknown.
        /// </summary>
        public static string[] AdditionalTrackPointMeasurementNames = {
            "Match Score", "Mean Intensity", "Mean Intensity Center", "Mean Intensity Boundary",
            "Maximum Confidence", "Average Confidence", "Velocity Magnitude",
            "Velocity Angle", "Acceleration", "Straight Line Length",
            "Straight Line Velocity", "Total Length", "Curvilinear Velocity",
            "Curvature Rate", "Track Linearity Pct", "Ellipse Centroid X",
            "Ellipse Centroid Y", "Ellipse Major Axis", "Ellipse Minor Axis", "Ellipse Major Axis Angle",
            "Tracking State", "Model-based Tracking State", "Diffusion Constant",
            "Diffusion Constant Fit Err", "Random Walk", "Total Persistence", "Directional Movement Velocity",
            "Directional Movement Velocity Fit Err" };


        /// <summary>
        /// Concatenation of the default and additional track-point name lists, 9 plus 28 names,
        /// rebuilt into a new array on every read.
        /// </summary>
        public static string[] AllObjectFeatureNames
        {
            get
            {
                // track point features
                List<string> allTrackPointMeasurements = new List<string>();
                // Defaults are added first, so positions 0 to 8 of the result hold the default
                // names and the additional names start at position 9.
                allTrackPointMeasurements.AddRange(DefaultTrackPointMeasurementNames);
                allTrackPointMeasurements.AddRange(AdditionalTrackPointMeasurementNames);

                // ToArray returns a fresh array on each read, so a caller that edits the returned
                // array leaves both static lists unchanged.
                return allTrackPointMeasurements.ToArray();
            }
        }


        /// <summary>
        /// read defult feature configuration
        /// </summary>
        public static TrackingMeasurementTemplate GetDefaultMeasurementConfig()
        {
            // The template is filled from the XML text embedded in the project resources rather
            // than from a file on disk.
            TrackingMeasurementTemplate m = new TrackingMeasurementTemplate();
            try
            {
                m.LoadTemplateFromXMLString(Properties.Resources.SoftTrackingMeasurementConfig);
            }
            catch
            {
                // Whatever LoadTemplateFromXMLString throws is replaced by this
                // ApplicationException, so callers handle one exception type with a fixed message.
                throw new ApplicationException("Failed to load default measurements from XML file");
            }

            return m;
        }


        /// <summary>
        /// Calculate trajectory measurements and track point measurement
        /// </summary>
        public static SoftTrackingDataWrapper UpdateTrajectoryMeasurements(Field field, int startFrame, int endFrame, List<Feature> editedTrajs, TrackingMeasurementTemplate measurementTemplate,
            int sampleWindowSize, int trackZoneWindowSize, int diffusionWindowSize, int refDirectionAngle, int outsideRingRadius, int trackPointRadius, IJobController controller, int firstIntensityChannelIdx = -1, int secondIntensityChannelIdx = -1)
        {
			int numFrames = field.BaseSpan;

            // output data
            SoftTrackingDataWrapper outputData = new SoftTrackingDataWrapper();

            
            // calculate trajectory measurements
            Feature[] editedTrajs_tmp = new Feature[editedTrajs.Count];
            // CalculateTrajsMeasurements receives this array copy, while the original list is kept
            // for the intensity passes below. Both hold the same order, so position i refers to
            // one trajectory throughout the method.
            editedTrajs.CopyTo(editedTrajs_tmp);
            // The intensity passes below index outputData.Trajectories by position, so they rely
            // on this call having combined the Features into the wrapper; passing it by ref lets
            // the callee's wrapper reach this method's variable.
            CalculateTrajsMeasurements(measurementTemplate, sampleWindowSize, trackZoneWindowSize, diffusionWindowSize, refDirectionAngle, ref outputData,
                editedTrajs_tmp, field, startFrame, endFrame, controller
            );
                 

            // update measurement values
            List<int> editedTrajIndex = new List<int>(editedTrajs.Count);
            // Identity mapping from list position to internal trajectory index. The intensity
            // methods look up Trajectories[trajIndex[i]], so here Feature i reads internal
            // trajectory i.
            for (int i = 0; i < editedTrajs.Count; i++)
            {
                editedTrajIndex.Add(i);
            }

            // Track-point names selected in the DEFAULT, KINETIC and GAUSSIAN FITTING groups; the
            // interned array built from them is handed to each intensity pass as its
            // allObjectMeasures argument.
            Set<string> selectedTrackPointMeasNames = measurementTemplate.GetSelectedFullNames("Track Point Measurements", "DEFAULT", "KINETIC", "GAUSSIAN FITTING");

            string[] trackPointMeasurements = new string[selectedTrackPointMeasNames.Count];
            int k = 0;
            foreach (string s in selectedTrackPointMeasNames)
            {
                // string.Intern returns the runtime's pooled instance for the text, so equal
                // measurement names share one string instance.
                trackPointMeasurements[k] = string.Intern(s);
                k++;
            }


            Set<string> selectedTrajMeasNames = measurementTemplate.GetSelectedFullNames("Trajectory Measurements", "DEFAULT", "KINETIC", "CONFIDENCE");
            string[] trajMeasurements = selectedTrajMeasNames.ToArray();
            for (int i = 0; i < trajMeasurements.Length; i++)
            {
                trajMeasurements[i] = string.Intern(trajMeasurements[i]);
            }

            // An index of -1, the default, skips the pass. Each pass prefixes its result names
            // with that channel image's name, so two channels whose images have different names
            // store their results under distinct names.
            if (firstIntensityChannelIdx != -1)
                CalculateIntensityChannelMeasV2(field, measurementTemplate, sampleWindowSize, trackZoneWindowSize, outsideRingRadius, trackPointRadius, diffusionWindowSize, refDirectionAngle, firstIntensityChannelIdx, outputData, editedTrajs, editedTrajIndex, trackPointMeasurements, startFrame, endFrame);

            if (secondIntensityChannelIdx != -1)
                CalculateIntensityChannelMeasV2(field, measurementTemplate, sampleWindowSize, trackZoneWindowSize, outsideRingRadius, trackPointRadius, diffusionWindowSize, refDirectionAngle, secondIntensityChannelIdx, outputData, editedTrajs, editedTrajIndex, trackPointMeasurements, startFrame, endFrame);
		
			// Returns the wrapper that CombineTrajectories and the per-frame native calls worked
			// on.
			return outputData;
        }

		/// <summary>
		/// Computes the geometric and kinetic measurements on channel 0 and stores them per
		/// trajectory. Returns false without storing anything in DataManager when the input is null
		/// or channel 0 has no image. Otherwise it stores one time series and one row of trajectory
		/// statistics for every Feature and returns true. trackData is filled as a side effect, and
		/// the intensity passes read it later.
		/// </summary>
		public static bool CalculateTrajsMeasurements(TrackingMeasurementTemplate measures, int sampleWindowSize, int trackZoneWinSize, int diffusionWindowSize, int refDirectionAngle,
			ref SoftTrackingDataWrapper trackData, Feature[] editedTrajsInput, Field theFOV, int startFrame, int endFrame, IJobController controller)
        {
            // Checked first, so a null input leaves trackData untouched.
            if (editedTrajsInput == null)
                return false;

            //Make a copy of editedTrajs (Workaround)
            Feature[] editedTrajs = new Feature[editedTrajsInput.Length];

            // Only the array is copied, so anything CombineTrajectories does to the array's slots
            // stays out of the caller's array.
            for (int i = 0; i < editedTrajsInput.Length; i++)
                editedTrajs[i] = editedTrajsInput[i];

			// This convert trajectories back to Motion pair trajectories, which is required. Don't change this code.
			SVCellAlgInterfaceWrapper.CombineTrajectories(editedTrajs, trackData);

            // The per-frame pass below reads pixels of channel 0 of the field, whatever intensity
            // channels the caller requested.
            Image img = ImagingUtility.GetChannel(theFOV, 0);
            if (img == null)
                return false;
            if (editedTrajs == null)
                return false;

            // channel is the index handed to GetPixels on the image already selected. A stepSize
            // of 1 makes every frame in the range visit the native routine.
            int channel = 0;
            int stepSize = 1;

            SVImage imgSV = null;

			// The nested job counts one unit per frame, e.g. frames 5 to 14 give 10 units, and
			// job.Advance below moves it once per frame. The using block disposes the job even if
			// a frame throws.
			using (IJob job = controller.StartNestedJob(endFrame - startFrame + 1, "Reading..."))
            {
				for (int i = startFrame; i <= endFrame; i += stepSize)
                {
                    // Logs on frame numbers divisible by 10, independent of startFrame; for
                    // example, a range of 5 to 24 logs at frames 10 and 20.
                    if (i % 10 == 0)
                        Msg.Write("Calculate measurements for frame " + i + "\n");

                    // The using block disposes each SVImage before the next frame is read, so only
                    // one frame's wrapper is alive at a time.
                    using (imgSV = new SVImage(img.GetPixels(channel, i, true), img.Width, img.Height))
                    {
						bool isMin, isMax;
						// isMin and isMax are true only for the first and last frame of the range;
						// with a single-frame range, both are true.
						isMin = (i == startFrame ? true : false);
						isMax = (i == endFrame ? true : false);

						// The native routine works on trackData for frame i. The literals 3 and 5
						// sit in the positions where the intensity passes give trackPtRadius and
						// outsideRingRadius, so the radii in this pass are fixed.
						SVCellAlgInterfaceWrapper.SoftTrackCalTrajMeas(imgSV, trackData, i, isMin, isMax, stepSize, sampleWindowSize, trackZoneWinSize, 3, 5);
                    }

                    job.Advance();
                }
            }

            // calculate track point measurements
            Set<string> selectedTrackPointMeasNames = measures.GetSelectedFullNames("Track Point Measurements", "DEFAULT", "KINETIC", "GAUSSIAN FITTING");

            // update measurement values
            string[] measurementsTP = new string[selectedTrackPointMeasNames.Count];
            // k walks the Set in its enumeration order. That order defines the column order of
            // every trajectory's table and also the names handed to AddSeries, because both use
            // measurementsTP.
            int k = 0;
            // Column of "Tracking State" in measurementsTP, or -1 when that measurement is not
            // selected; in that case the Features keep their existing TrackingState.
            int trStateIdx = -1;
            foreach (string s in selectedTrackPointMeasNames)
            {
                measurementsTP[k] = string.Intern(s);

                if ("Tracking State".Equals(measurementsTP[k]))
                    trStateIdx = k;

                k++;
            }


            // Trajectory-level names come from the DEFAULT, KINETIC and CONFIDENCE groups. Names
            // without a branch in CalculateTrajectoryMeasurements are stored as NaN.
            Set<string> selectedTrajMeasNames = measures.GetSelectedFullNames("Trajectory Measurements", "DEFAULT", "KINETIC", "CONFIDENCE");
            string[] trajMeasurements = selectedTrajMeasNames.ToArray();
            for (int i = 0; i < trajMeasurements.Length; i++)
            {
                trajMeasurements[i] = string.Intern(trajMeasurements[i]);
            }


            // Indexed by the same position as editedTrajs, so the combine step must leave exactly
            // one internal trajectory per Feature, in the same order.
            SoftTrackingTrajectory[] allInternalTrajs = trackData.Trajectories;

            int j = 0;
            double[,] trackPointMeas = null;
            double[] trajMeas = null;

            for (int i = 0; i < editedTrajs.Length; i++)
            {
                // Progress line for trajectories 0, 100, 200 and so on.
                if (i % 100 == 0)
                    Msg.Write("Save measurements for trajectory " + i + "\n");

                Feature feature = editedTrajs[i];
                Feature FeatureTail = editedTrajs[i].TrajectoryTail;
                // Start and end are the frame times of the head and tail Features, truncated to
                // int; a head at T=12 and a tail at T=20 give 9 rows.
                int start = (int)feature.Location.T;
                int end = (int)FeatureTail.Location.T;

                SoftTrackingTrajectory trajInternal = allInternalTrajs[i];

                // j is the row within this trajectory and also the point index into trajInternal,
                // counted from the trajectory's first frame rather than from startFrame.
                j = 0;
                int numberOfTPs = end - start + 1;
                Feature trajPointFt = feature;
                // One row per frame from head to tail inclusive, and one column per selected
                // track-point name.
                trackPointMeas = new double[numberOfTPs, measurementsTP.Length];

                for (int pt = start; pt <= end; pt += stepSize)
                {
                    // Returns one value per name, in measurementsTP order. An index past the
                    // internal trajectory's FrameCount yields a row of NaN rather than an
                    // exception.
                    trajMeas = CalculateTrackPointMeasurements(trajInternal, j, measurementsTP, diffusionWindowSize, refDirectionAngle);

                    // Frame-addressed lookup of the Feature point, needed only for the
                    // TrackingState write-back below.
                    trajPointFt = feature.GetTrajectoryPointAt(pt);

                    for (int k0 = 0; k0 < measurementsTP.Length; k0++)
                    {
                        trackPointMeas[j, k0] = trajMeas[k0];
                    }


                    // Writes the computed state onto the Feature itself, truncating the double to
                    // int, so the Feature points carry the native tracking state after this call.
                    if (trStateIdx >= 0)
                        trajPointFt.TrackingState = (int)trajMeas[trStateIdx];

                    j += stepSize;

                }

                // The sample ID keys every stored value for this trajectory, both the time series
                // and the trajectory statistics.
                int objectId = DataManager.Instance.AcquireSampleID(feature);
                // Row r of trackPointMeas is stored against frame start + r of this range.
                ZTRange frRange = new ZTRange(start, end);
                DataManager.Instance.AddSeries(measurementsTP, objectId, frRange, trackPointMeas, true);

                // Trajectory statistics are computed after the point loop.
                // CalculateTrajectoryMeasurements first runs the trajectory's own
                // calculateTrajectoryMeasurement, then reads its fields.
                double[] trajMeasResult = CalculateTrajectoryMeasurements(trajInternal, trajMeasurements, refDirectionAngle);

                DataManager.Instance.AddStats(trajMeasurements, objectId, trajMeasResult);
            }


            return true;

        }


        /// <summary>
        /// Older intensity pass. It keeps only the names containing "Intensity", reruns the native
        /// per-frame routine over every frame of the field on the given channel, then stores a
        /// per-point series plus Max, Max Ending and max-ratio statistics per trajectory. Returns
        /// true without doing any work when no name matches, and false when the channel has no
        /// image.
        /// </summary>
        public static bool CalculateIntensityChannelMeasV1(Field fov, int sampleWindowSize, int outsideRingRadius, int trackPtRadius, int diffusionWindowSize,
            int refDirectionAngle, int intensityChannelIndex, SoftTrackingDataWrapper trackData,
            List<Feature> allTrajs, List<int> trajIndex, string[] allObjectMeasures)
        {
            List<string> intensityMeasures = new List<string>();

            // get intensity measures
            foreach (string s in allObjectMeasures)
            {
                // Case-sensitive substring test, so "Average Intensity", "Mean Intensity" and
                // "Mean Intensity Center" qualify while "Object Size" does not.
                if (s.Contains("Intensity"))
                {
                    intensityMeasures.Add(s);
                }
            }

            if (intensityMeasures.Count == 0)
                return true;

            // The channel image supplies both the pixels and the name that labels every stored
            // measurement.
            Image img = ImagingUtility.GetChannel(fov, intensityChannelIndex);

            if (img == null)
                return false;

            string intensityChannelName = img.Name;

            int stepSize = 1;
            {
                int channel = 0;
                int trkWinSz = fov.BaseSpan;
                int zoneWinSz = stepSize;
                int start = 0;
                // Unlike V2, this pass covers the whole field, frames 0 to BaseSpan - 1,
                // regardless of any caller range.
                int end = fov.BaseSpan - 1;

                for (int i = start; i <= end; i += stepSize)
                {
                    using (SVImage imgSV = new SVImage(img.GetPixels(channel, i, true), img.Width, img.Height))
                    {
                        bool isMin, isMax;
                        isMin = (i == start ? true : false);
                        isMax = (i == end ? true : false);

                        // sampleWindowSize is passed for both window arguments, and the caller's
                        // radii fill the last two.
                        SVCellAlgInterfaceWrapper.SoftTrackCalTrajMeas(imgSV, trackData, i, isMin, isMax, stepSize, sampleWindowSize, sampleWindowSize, trackPtRadius, outsideRingRadius);
                    }
                }
            }

            string[] objectMeasurements = new string[intensityMeasures.Count];
            string[] objectMeasurementsCompleteName = new string[intensityMeasures.Count];
            int[] objectMeasurementsIndex = new int[intensityMeasures.Count];
            string[] objectMeasurementsMax = new string[intensityMeasures.Count];
            string[] objectMeasurementsMaxEnd = new string[intensityMeasures.Count];
            string[] objectMeasurementsMaxChangeRatio = new string[intensityMeasures.Count];

            {
                for (int i = 0; i < objectMeasurementsIndex.Length; i++)
                {
                    objectMeasurements[i] = string.Intern(intensityMeasures[i]);
                    objectMeasurementsIndex[i] = i;
                    // Stored names are the channel name with underscores turned into spaces, a
                    // space, then the measurement name; e.g. channel "Ch_2" and "Mean Intensity"
                    // give "Ch 2 Mean Intensity". The three statistic names prepend "Max ", "Max
                    // Ending " and "Ratio of Max " to that.
                    objectMeasurementsCompleteName[i] = intensityChannelName.Replace('_', ' ') + " " + objectMeasurements[i];
                    objectMeasurementsMax[i] = "Max " + objectMeasurementsCompleteName[i];
                    objectMeasurementsMaxEnd[i] = "Max Ending " + objectMeasurementsCompleteName[i];
                    objectMeasurementsMaxChangeRatio[i] = "Ratio of Max " + objectMeasurementsCompleteName[i];
                }

                // Number of trailing rows that count as the ending window; a non-positive
                // sampleWindowSize falls back to 1.
                int gapSize = 1;
                if (sampleWindowSize > 0)
                    gapSize = sampleWindowSize;

                // Initialize internal trajectories
                SoftTrackingTrajectory[] allInternalTrajs = trackData.Trajectories;

                double[,] trackPointMeas = null;
                double[] trajMeas = null;

                int maxIndex = 0;
                int numberOfTPs = 0;

                for (int i = 0; i < allTrajs.Count; i++)
                {
                    Feature feature = allTrajs[i];
                    Feature featureTail = allTrajs[i].TrajectoryTail;
                    int start = (int)feature.Location.T;
                    int end = (int)featureTail.Location.T;

                    // trajIndex translates the list position into the internal trajectory index,
                    // so allTrajs and trajIndex must match in order and length.
                    SoftTrackingTrajectory trajInternal = allInternalTrajs[trajIndex[i]];

                    numberOfTPs = end - start + 1;

                    maxIndex = 0;
                    int resultSize = end - start + 1;

                    Feature trajPointFt = feature;
                    trackPointMeas = new double[resultSize, objectMeasurements.Length];

                    int pt = start;
                    while (pt <= end)
                    {
                        // maxIndex is the point index counted from the trajectory's start; every
                        // selected intensity name is computed at each point.
                        trajMeas = CalculateTrackPointMeasurements(trajInternal, maxIndex, objectMeasurements, diffusionWindowSize, refDirectionAngle);

                        for (int j = 0; j < objectMeasurementsIndex.Length; j++)
                        {
                            int idx = objectMeasurementsIndex[j];

                            if (idx >= 0)
                                try
                                {
                                    // Column idx equals j here, because objectMeasurementsIndex is
                                    // the identity mapping 0..n-1.
                                    trackPointMeas[maxIndex, idx] = trajMeas[idx];
                                }
                                catch
                                {
                                }
                        }

                        pt += stepSize;
                        maxIndex += stepSize;
                    }
                    
                    // The series is stored against the trajectory's own frame range before the
                    // summary statistics are derived from the same table.
                    int objectId = DataManager.Instance.AcquireSampleID(feature);
                    ZTRange ztRange = new ZTRange(start, end);
                    DataManager.Instance.AddSeries(objectMeasurementsCompleteName, objectId, ztRange, trackPointMeas, true);

                    // Calculate max and max ending
                    double[] maxStats = new double[objectMeasurements.Length];
                    double[] maxEndingStats = new double[objectMeasurements.Length];
                    double[] maxChangeStats = new double[objectMeasurements.Length];

                    // The ending window is the last gapSize rows, clamped at row 0. For example,
                    // 10 rows with gapSize 3 cover rows 7 to 9, while gapSize 20 covers all 10
                    // rows.
                    int lastIndexTP = trackPointMeas.GetLength(0) - 1;
                    int firstIndexTP = lastIndexTP - gapSize + 1 >= 0 ? lastIndexTP - gapSize + 1 : 0;

                    for (int j = 0; j < objectMeasurements.Length; j++)
                    {
                        // max
                        double max = double.MinValue;

                        // A NaN value never passes the > test, so it cannot become the maximum; a
                        // column that is all NaN keeps double.MinValue.
                        for (int mi = lastIndexTP; mi >= 0; mi--)
                        {
                            if (trackPointMeas[mi, j] > max)
                                max = trackPointMeas[mi, j];
                        }

                        maxStats[j] = max;


                        // max ending
                        double maxEnding = double.MinValue;

                        for (int mi = lastIndexTP; mi >= firstIndexTP; mi--)
                        {
                            if (trackPointMeas[mi, j] > maxEnding)
                                maxEnding = trackPointMeas[mi, j];
                        }

                        maxEndingStats[j] = maxEnding;
                        // Ratio of the ending maximum to the overall maximum, e.g. 30 over 40
                        // gives 0.75. It is at most 1 when the maximum is positive, and a zero
                        // maximum stores 0 instead of dividing.
                        maxChangeStats[j] = maxStats[j] == 0 ? 0 : maxEndingStats[j] / maxStats[j];

                    }

                    //giving Max Objects
                    if (maxStats != null && maxStats.Length > 0)
                    {
                        // Each statistic is stored as its own set of names against the same object
                        // ID.
                        DataManager.Instance.AddStats(objectMeasurementsMax, objectId, maxStats);
                    }

                    //giving Max Ending objects
                    if (maxEndingStats != null && maxEndingStats.Length > 0)
                    {
                        DataManager.Instance.AddStats(objectMeasurementsMaxEnd, objectId, maxEndingStats);
                    }

                    if (maxChangeStats != null && maxChangeStats.Length > 0)
                    {
                        DataManager.Instance.AddStats(objectMeasurementsMaxChangeRatio, objectId, maxChangeStats);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Intensity pass for one channel, driven by the INTENSITY groups of the template. It
        /// reruns the native per-frame routine on that channel over startFrame..endFrame with the
        /// caller's radii and stores one series per selected point measurement. It then stores the
        /// selected min/max statistics and, for selected peak and drop names, statistics from the
        /// mean, center and boundary curves. Returns true without work when no point measurement is
        /// selected, and false when the channel has no image.
        /// </summary>
        public static bool CalculateIntensityChannelMeasV2(Field fov, TrackingMeasurementTemplate measures, int sampleWindowSize,
            int trackZoneWinSize, int outsideRingRadius, int trackPtRadius, int diffusionWindowSize,
            int refDirectionAngle, int intensityChannelIndex, SoftTrackingDataWrapper trackData,
            List<Feature> allTrajs, List<int> trajIndex, string[] allObjectMeasures, int startFrame, int endFrame)
        {
            // Only the INTENSITY group of track-point names drives this pass; their list order
            // becomes the column order of the stored series.
            Set<string> selectedTrackPointMeasNames = measures.GetSelectedFullNames("Track Point Measurements", "INTENSITY");
            List<string> selectedTrackPointMeasList = new List<string>(selectedTrackPointMeasNames.Count);
            selectedTrackPointMeasList.AddRange(selectedTrackPointMeasNames);

            int nSelected = selectedTrackPointMeasList.Count;
            if (nSelected == 0)
                return true;

            // Trajectory-level INTENSITY names act only as switches: each selected name below
            // turns on one family of statistics.
            Set<string> selectedTrajMeasNames = measures.GetSelectedFullNames("Trajectory Measurements", "INTENSITY");

            Image img = ImagingUtility.GetChannel(fov, intensityChannelIndex);

            if (img == null)
                return false;

            // The trimmed image name prefixes every stored name; e.g. " Red " becomes "Red", and
            // "Mean Intensity Center" is stored as "Red Mean Intensity Center".
            string intensityChannelName = img.Name.Trim();
            intensityChannelName.Replace('_', ' ');

            int channel = 0;
            int stepSize = 1;
            int trkWinSz = fov.BaseSpan;
            // A negative zone window falls back to the sample window before it reaches the native
            // routine.
            if (trackZoneWinSize < 0)
                trackZoneWinSize = sampleWindowSize;

            int zoneWinSz = stepSize;
            int start = startFrame;
            int end = endFrame;

            // Same per-frame loop as the channel 0 pass, but over the caller's frame range, on
            // this channel's pixels and with the caller's radii. The point values read below
            // therefore come after the native routine has seen this channel's frames.
            for (int i = start; i <= end; i += stepSize)
            {
                using (SVImage imgSV = new SVImage(img.GetPixels(channel, i, true), img.Width, img.Height))
                {
                    bool isMin, isMax;
                    isMin = (i == start ? true : false);
                    isMax = (i == end ? true : false);

                    SVCellAlgInterfaceWrapper.SoftTrackCalTrajMeas(imgSV, trackData, i, isMin, isMax, stepSize, sampleWindowSize, trackZoneWinSize, trackPtRadius, outsideRingRadius);
                }
            }
            string[] names = new string[nSelected];
            string[] completeNames = new string[nSelected];
            int[] completeIndex = new int[nSelected];
            // A statistic's name array exists only when its trajectory name is selected. A null
            // array later suppresses the AddStats call, although the values are computed for every
            // column regardless.
            string[] minNames = (selectedTrajMeasNames.Contains("Min") ? new string[nSelected]: null);
            string[] maxNames = (selectedTrajMeasNames.Contains("Max") ? new string[nSelected]: null);
            string[] minMaxRatioNames = (selectedTrajMeasNames.Contains("Min to Max Ratio") ? new string[nSelected]: null);
            string[] eltOfMaxNames = (selectedTrajMeasNames.Contains("Elapsed Time of Max") ? new string[nSelected]: null);
            string[] eltOfMaxToSpanRatioNames = (selectedTrajMeasNames.Contains("Elapsed Time of Max to Span Ratio") ? new string[nSelected]: null);

            for (int i = 0; i < completeIndex.Length; i++)
            {
                names[i] = string.Intern(selectedTrackPointMeasList[i]);
                completeIndex[i] = i;
                // completeNames[i] labels column i of the stored series, and each statistic name
                // prepends its label, e.g. "Max Red Mean Intensity Center".
                completeNames[i] = intensityChannelName + " " + names[i];
                if (minNames != null)
                    minNames[i] = "Min " + completeNames[i];
                if (maxNames != null)
                    maxNames[i] = "Max " + completeNames[i];
                if (minMaxRatioNames != null)
                    minMaxRatioNames[i] = "Min to Max Ratio " + completeNames[i];
                if (eltOfMaxNames != null)
                    eltOfMaxNames[i] = "Elapsed Time of Max " + completeNames[i];
                if (eltOfMaxToSpanRatioNames != null)
                    eltOfMaxToSpanRatioNames[i] = "Elapsed Time of Max to Span Ratio " + completeNames[i];
            }

            // Slot k of isCalArray matches slot k of the 21-value array returned by
            // CalculateMaxPeakMeasStats, so the checks below must stay in slot order. The slots
            // are: 0 height, 1 strength, 2 averaged neighbour spread, 3 frames from the max peak
            // to the end, 4 that count over the span, 5 and 6 fit outputs, 7 to 13 peak-curve
            // statistics, 14 to 17 combined values, 18 and 19 location, and 20 frame.
            int nMaxPeakMeas = 21;
            bool[] isCalArray = new bool[nMaxPeakMeas];
            List<string> maxPeakMeasList = new List<string>();
            // Each selected name appends its label with the channel name at the end, e.g. "Max
            // Peak Height Red", in slot order. Position n of maxPeakMeasList therefore matches the
            // n-th true flag.
            if (selectedTrajMeasNames.Count > 0)
            {
                if (selectedTrajMeasNames.Contains("Max Peak Height"))
                {
                    maxPeakMeasList.Add("Max Peak Height " + intensityChannelName);
                    isCalArray[0] = true;
                }
                if (selectedTrajMeasNames.Contains("Max Peak Strength"))
                {
                    maxPeakMeasList.Add("Max Peak Strength " + intensityChannelName);
                    isCalArray[1] = true;
                }
                if (selectedTrajMeasNames.Contains("Max Peak Strength Std Dev"))
                {
                    maxPeakMeasList.Add("Max Peak Strength Std Dev " + intensityChannelName);
                    isCalArray[2] = true;
                }
                if (selectedTrajMeasNames.Contains("Elapsed Time of Max Peak Strength"))
                {
                    maxPeakMeasList.Add("Elapsed Time of Max Peak Strength " + intensityChannelName);
                    isCalArray[3] = true;
                }
                if (selectedTrajMeasNames.Contains("Elapsed Time of Max Peak Strength to Span Ratio"))
                {
                    maxPeakMeasList.Add("Elapsed Time of Max Peak Strength to Span Ratio " + intensityChannelName);
                    isCalArray[4] = true;
                }
                if (selectedTrajMeasNames.Contains("Drop at Max Peak Strength"))
                {
                    maxPeakMeasList.Add("Drop at Max Peak Strength " + intensityChannelName);
                    isCalArray[5] = true;
                }
                if (selectedTrajMeasNames.Contains("Falling Time at Max Peak Strength"))
                {
                    maxPeakMeasList.Add("Falling Time at Max Peak Strength " + intensityChannelName);
                    isCalArray[6] = true;
                }
                if (selectedTrajMeasNames.Contains("Peak Strength Curve Peak Count"))
                {
                    maxPeakMeasList.Add("Peak Strength Curve Peak Count " + intensityChannelName);
                    isCalArray[7] = true;
                }
                if (selectedTrajMeasNames.Contains("Peak Strength Curve Peak Value Avg"))
                {
                    maxPeakMeasList.Add("Peak Strength Curve Peak Value Avg " + intensityChannelName);
                    isCalArray[8] = true;
                }
                if (selectedTrajMeasNames.Contains("Peak Strength Curve Peak Value Std Dev"))
                {
                    maxPeakMeasList.Add("Peak Strength Curve Peak Value Std Dev " + intensityChannelName);
                    isCalArray[9] = true;
                }
                if (selectedTrajMeasNames.Contains("Peak Strength Curve Max Peak Value"))
                {
                    maxPeakMeasList.Add("Peak Strength Curve Max Peak Value " + intensityChannelName);
                    isCalArray[10] = true;
                }
                if (selectedTrajMeasNames.Contains("Peak Strength Curve Max-2nd Peak Ratio"))
                {
                    maxPeakMeasList.Add("Peak Strength Curve Max-2nd Peak Ratio " + intensityChannelName);
                    isCalArray[11] = true;
                }
                if (selectedTrajMeasNames.Contains("Peak Strength Curve Max-avg Peak Ratio"))
                {
                    maxPeakMeasList.Add("Peak Strength Curve Max-avg Peak Ratio " + intensityChannelName);
                    isCalArray[12] = true;
                }
                if (selectedTrajMeasNames.Contains("Peak Strength Curve Peak Count Span Ratio"))
                {
                    maxPeakMeasList.Add("Peak Strength Curve Peak Count Span Ratio " + intensityChannelName);
                    isCalArray[13] = true;
                }
                // voting results
                if (selectedTrajMeasNames.Contains("APH of Max Peak Height"))
                {
                    maxPeakMeasList.Add("APH of Max Peak Height " + intensityChannelName);
                    isCalArray[14] = true;
                }
                if (selectedTrajMeasNames.Contains("Sum of Max Peak Height"))
                {
                    maxPeakMeasList.Add("Sum of Max Peak Height " + intensityChannelName);
                    isCalArray[15] = true;
                }
                if (selectedTrajMeasNames.Contains("APS of Max Peak Strength"))
                {
                    maxPeakMeasList.Add("APS of Max Peak Strength " + intensityChannelName);
                    isCalArray[16] = true;
                }
                if (selectedTrajMeasNames.Contains("Sum of Max Peak Strength"))
                {
                    maxPeakMeasList.Add("Sum of Max Peak Strength " + intensityChannelName);
                    isCalArray[17] = true;
                }
                if (selectedTrajMeasNames.Contains("Max Peak Strength Location X"))
                {
                    maxPeakMeasList.Add("Max Peak Strength Location X " + intensityChannelName);
                    isCalArray[18] = true;
                }
                if (selectedTrajMeasNames.Contains("Max Peak Strength Location Y"))
                {
                    maxPeakMeasList.Add("Max Peak Strength Location Y " + intensityChannelName);
                    isCalArray[19] = true;
                }
                if (selectedTrajMeasNames.Contains("Max Peak Strength Time"))
                {
                    maxPeakMeasList.Add("Max Peak Strength Time " + intensityChannelName);
                    isCalArray[20] = true;
                }
            }
            // Counts the true flags. This equals maxPeakMeasList.Count, because every flag is set
            // together with exactly one Add.
            int numMaxPeakMeas = 0;
            for (int i = 0; i < nMaxPeakMeas; ++i)
            {
                if (isCalArray[i])
                    ++numMaxPeakMeas;
            }
            string[] maxPeakMeasNames = maxPeakMeasList.ToArray();
            string[] higherTrajMeasName1 = null;
            // The classification name is prepared here, but its value is stored only in the center
            // block, which runs when Mean Intensity Center is selected.
            if (selectedTrajMeasNames.Contains("Peak Fitting Classification"))
            {
                higherTrajMeasName1 = new string[1];
                higherTrajMeasName1[0] = "Peak Fitting Classification " + intensityChannelName;
            }
            string[] higherTrajMeasName2 = null;
            string[] higherTrajMeasName3 = null;
            // Boundary names follow the same flag order as maxPeakMeasNames, so the n-th true flag
            // fills position n and lines up with the compacted value array built per trajectory.
            if (numMaxPeakMeas > 0)
            {
                higherTrajMeasName2 = new string[numMaxPeakMeas];
                int counterr = 0;
                if (isCalArray[0])
                    higherTrajMeasName2[counterr++] = "Max Peak Height Boundary " + intensityChannelName;
                if (isCalArray[1])
                    higherTrajMeasName2[counterr++] = "Max Peak Strength Boundary " + intensityChannelName;
                if (isCalArray[2])
                    higherTrajMeasName2[counterr++] = "Max Peak Strength Boundary Std Dev " + intensityChannelName;
                if (isCalArray[3])
                    higherTrajMeasName2[counterr++] = "Elapsed Time of Max Peak Strength Boundary " + intensityChannelName;
                if (isCalArray[4])
                    higherTrajMeasName2[counterr++] = "Elapsed Time of Max Peak Strength Boundary to Span Ratio " + intensityChannelName;
                if (isCalArray[5])
                    higherTrajMeasName2[counterr++] = "Drop at Max Peak Strength Boundary " + intensityChannelName;
                if (isCalArray[6])
                    higherTrajMeasName2[counterr++] = "Falling Time at Max Peak Strength Boundary " + intensityChannelName;
                if (isCalArray[7])
                    higherTrajMeasName2[counterr++] = "Peak Strength Curve Peak Count Boundary " + intensityChannelName;
                if (isCalArray[8])
                    higherTrajMeasName2[counterr++] = "Peak Strength Curve Peak Value Avg Boundary " + intensityChannelName;
                if (isCalArray[9])
                    higherTrajMeasName2[counterr++] = "Peak Strength Curve Peak Value Std Dev Boundary " + intensityChannelName;
                if (isCalArray[10])
                    higherTrajMeasName2[counterr++] = "Peak Strength Curve Max Peak Value Boundary " + intensityChannelName;
                if (isCalArray[11])
                    higherTrajMeasName2[counterr++] = "Peak Strength Curve Max-2nd Peak Ratio Boundary " + intensityChannelName;
                if (isCalArray[12])
                    higherTrajMeasName2[counterr++] = "Peak Strength Curve Max-avg Peak Ratio Boundary " + intensityChannelName;
                if (isCalArray[13])
                    higherTrajMeasName2[counterr++] = "Peak Strength Curve Peak Count Span Ratio Boundary " + intensityChannelName;
                // voting results;
                if (isCalArray[14])
                    higherTrajMeasName2[counterr++] = "APH of Max Peak Height Boundary " + intensityChannelName;
                if (isCalArray[15])
                    higherTrajMeasName2[counterr++] = "Sum of Max Peak Height Boundary " + intensityChannelName;
                if (isCalArray[16])
                    higherTrajMeasName2[counterr++] = "APS of Max Peak Strength Boundary " + intensityChannelName;
                if (isCalArray[17])
                    higherTrajMeasName2[counterr++] = "Sum of Max Peak Strength Boundary " + intensityChannelName;
                if (isCalArray[18])
                    higherTrajMeasName2[counterr++] = "Max Peak Strength Location X Boundary " + intensityChannelName;
                if (isCalArray[19])
                    higherTrajMeasName2[counterr++] = "Max Peak Strength Location Y Boundary " + intensityChannelName;
                if (isCalArray[20])
                    higherTrajMeasName2[counterr++] = "Max Peak Strength Time Boundary " + intensityChannelName;
                // Center names are the Boundary names with "Boundary" replaced by "Center".
                // String.Replace rewrites every occurrence, including any inside the channel name.
                higherTrajMeasName3 = new string[numMaxPeakMeas];
                counterr = 0;
                for (int i = 0; i < nMaxPeakMeas; ++i)
                {
                    if (isCalArray[i])
                    {
                        higherTrajMeasName3[counterr] = higherTrajMeasName2[counterr].Replace("Boundary", "Center");
                        ++counterr;
                    }
                }
            }
            int numDropMeas = 5;
            bool[] isCalDropsArray = new bool[numDropMeas];
            string[] maxDropMeasNames = null;
            string[] higherTrajMeasName4 = null;
            List<string> maxDropMeasList = new List<string>();
            // Drop names are considered only when some peak statistic is selected, so drop
            // statistics depend on that gate as well as on their own names.
            if (numMaxPeakMeas > 0)
            {
                // Slot k of isCalDropsArray matches slot k of CalculateMaxDropMeasStats' 5-value
                // output: 0 height, 1 strength, 2 averaged spread, 3 fitted drop, and 4 strength
                // against the companion curve.
                if (selectedTrajMeasNames.Contains("Max Drop Height"))
                {
                    maxDropMeasList.Add("Max Drop Height Boundary " + intensityChannelName);
                    isCalDropsArray[0] = true;
                }
                if (selectedTrajMeasNames.Contains("Max Drop Strength"))
                {
                    maxDropMeasList.Add("Max Drop Strength Boundary " + intensityChannelName);
                    isCalDropsArray[1] = true;
                }
                if (selectedTrajMeasNames.Contains("Max Drop Strength Std Dev"))
                {
                    maxDropMeasList.Add("Max Drop Strength Boundary Std Dev " + intensityChannelName);
                    isCalDropsArray[2] = true;
                }
                if (selectedTrajMeasNames.Contains("Drop at Max Drop Strength"))
                {
                    maxDropMeasList.Add("Drop at Max Drop Strength Boundary " + intensityChannelName);
                    isCalDropsArray[3] = true;
                }
                if (selectedTrajMeasNames.Contains("ADS of Max Drop Strength"))
                {
                    maxDropMeasList.Add("ADS of Max Drop Strength Boundary " + intensityChannelName);
                    isCalDropsArray[4] = true;
                }
                if (maxDropMeasList.Count > 0)
                {
                    // Drop names already carry "Boundary"; their center counterparts are made by
                    // the same replacement, so both arrays share positions.
                    maxDropMeasNames = maxDropMeasList.ToArray();
                    higherTrajMeasName4 = new string[maxDropMeasNames.Length];
                    for (int i = 0; i < maxDropMeasNames.Length; ++i)
                    {
                        higherTrajMeasName4[i] = maxDropMeasNames[i].Replace("Boundary", "Center");
                    }
                }
            }

            int gapSize = 1;
            if (sampleWindowSize > 0)
                gapSize = sampleWindowSize;

            SoftTrackingTrajectory[] allInternalTrajs = trackData.Trajectories;

            double[,] trackPointMeas = null;
            double[] trajMeas = null;

            int maxIndex = 0;
            int numberOfTPs = 0;
            
            // For each trajectory: read the series, store it, store the min/max statistics, then
            // store the peak and drop statistics for the mean, boundary and center curves as
            // selected.
            for (int i = 0; i < allTrajs.Count; i++)
            {
                Feature feature = allTrajs[i];
                Feature featureTail = allTrajs[i].TrajectoryTail;
                // frameStart and frameEnd come from the head and tail Features; totalFrames is the
                // divisor for the elapsed-time ratio.
                int frameStart = (int)feature.Location.T;
                int frameEnd = (int)featureTail.Location.T;
                int totalFrames = frameEnd - frameStart + 1;


                SoftTrackingTrajectory trajInternal = allInternalTrajs[trajIndex[i]];

                maxIndex = 0;
                numberOfTPs = frameEnd - frameStart + 1;

                Feature trajPointFt = feature;
                trackPointMeas = new double[numberOfTPs, names.Length];

                for (int pt = frameStart; pt <= frameEnd; pt += stepSize)
                {
                    // The point index maxIndex counts from the trajectory's first frame; columns
                    // follow names, the interned INTENSITY list.
                    trajMeas = CalculateTrackPointMeasurements(trajInternal, maxIndex, names, diffusionWindowSize, refDirectionAngle);

                    for (int j = 0; j < completeIndex.Length; j++)
                    {
                        int idx = completeIndex[j];

                        if (idx >= 0)
                            try
                            {
                                trackPointMeas[maxIndex, idx] = trajMeas[idx];
                            }
                            catch
                            {
                            }
                    }

                    maxIndex += stepSize;
                }

                int objectId = DataManager.Instance.AcquireSampleID(feature);
                ZTRange ztRange = new ZTRange(frameStart, frameEnd);
                // Stored against frameStart..frameEnd, so row r belongs to frame frameStart + r.
                DataManager.Instance.AddSeries(completeNames, objectId, ztRange, trackPointMeas, true);

                double[] minStats = new double[names.Length];
                double[] maxStats = new double[names.Length];
                double[] minMaxRatioStats = new double[names.Length];
                double[] eltOfMaxStats = new double[names.Length];
                double[] eltOfMaxToSpanRatio = new double[names.Length];



                // The column scan runs from the last row back to row 0 with strict comparisons, so
                // when maxima are equal the latest row wins.
                int lastIndexTP = trackPointMeas.GetLength(0) - 1;
                for (int j = 0; j < names.Length; j++)
                {
                    // max
                    double maxEng = double.MinValue;
                    double minEng = double.MaxValue;
                    int theMaxIndex = lastIndexTP;

                    for (int mi = lastIndexTP; mi >= 0; mi--)
                    {
                        if (trackPointMeas[mi, j] > maxEng)
                        {
                            maxEng = trackPointMeas[mi, j];
                            theMaxIndex = mi;
                        }
                        if (trackPointMeas[mi, j] < minEng)
                            minEng = trackPointMeas[mi, j];
                    }

                    minStats[j] = minEng;
                    maxStats[j] = maxEng;
                    // Min over max, e.g. 20 over 80 gives 0.25; a zero maximum stores
                    // Int32.MaxValue instead of dividing.
                    minMaxRatioStats[j] = (maxEng == 0) ? Int32.MaxValue : minEng / maxEng;
                    // Frames from the maximum to the end, inclusive: 10 rows with the maximum at
                    // row 6 give 4, and a span ratio of 4 / 10 = 0.4. A column of NaN leaves
                    // theMaxIndex at the last row and gives 1.
                    eltOfMaxStats[j] = lastIndexTP - theMaxIndex + 1;
                    eltOfMaxToSpanRatio[j] = eltOfMaxStats[j] / totalFrames;
                }
                //giving min values
                if (minNames != null && minStats != null && minStats.Length > 0)
                {
                    DataManager.Instance.AddStats(minNames, objectId, minStats);
                }
                //giving max values
                if (maxNames != null && maxStats != null && maxStats.Length > 0)
                {
                    DataManager.Instance.AddStats(maxNames, objectId, maxStats);
                }
                //giving min/max ratio values
                if (minMaxRatioNames != null && minMaxRatioStats != null && minMaxRatioStats.Length > 0)
                {
                    DataManager.Instance.AddStats(minMaxRatioNames, objectId, minMaxRatioStats);
                }
                //giving elapsed time of max values
                if (eltOfMaxNames != null && eltOfMaxStats != null && eltOfMaxStats.Length > 0)
                {
                    DataManager.Instance.AddStats(eltOfMaxNames, objectId, eltOfMaxStats);
                }
                //giving elapsed time of max to span ratio values
                if (eltOfMaxToSpanRatioNames != null && eltOfMaxToSpanRatio != null && eltOfMaxToSpanRatio.Length > 0)
                {
                    DataManager.Instance.AddStats(eltOfMaxToSpanRatioNames, objectId, eltOfMaxToSpanRatio);
                }
                // The trimSize value is passed as CalculateMaxPeakMeasStats' type: 1 selects the
                // Mean Intensity curve, 3 the boundary curve and 2 the center curve.
                if (numMaxPeakMeas > 0)
                {
                    int trimSize = 1;

                    //not outside ring
                    double[] measFeaturesTrajLevel = CalculateMaxPeakMeasStats(sampleWindowSize, trajInternal, trimSize);

                    if (measFeaturesTrajLevel != null)
                    {
                        double[] trajMeasRes2 = new double[maxPeakMeasNames.Length];
                        int counter = 0;
                        for (int tmpI = 0; tmpI < nMaxPeakMeas; ++tmpI)
                        {
                            if (isCalArray[tmpI])
                            {
                                // Slots 14 to 17 are written as 0 for the mean curve;
                                // CalculateMaxPeakMeasStats returns before filling them for type 1
                                // in any case.
                                trajMeasRes2[counter] = (tmpI > 13 && tmpI < 18) ? 0 : measFeaturesTrajLevel[tmpI];
                                ++counter;
                            }
                        }
                        DataManager.Instance.AddStats(maxPeakMeasNames, objectId, trajMeasRes2);
                    }
                }
                // Boundary statistics use type 3, the outside-ring curve, and need both a peak
                // statistic and Mean Intensity Boundary to be selected.
                if (numMaxPeakMeas > 0 && selectedTrackPointMeasNames.Contains("Mean Intensity Boundary"))
                {
                    int trimSize = 3;

                    double[] measFeaturesTrajLevel = CalculateMaxPeakMeasStats(sampleWindowSize, trajInternal, trimSize);

                    if (measFeaturesTrajLevel != null)
                    {
                        // Compacted values: only flagged slots are copied, in slot order, so they
                        // match higherTrajMeasName2 position by position.
                        double[] trajMeasRes2 = new double[higherTrajMeasName2.Length];
                        int counter = 0;
                        for (int tmpI = 0; tmpI < nMaxPeakMeas; ++tmpI)
                        {
                            if (isCalArray[tmpI])
                            {
                                trajMeasRes2[counter] = measFeaturesTrajLevel[tmpI];
                                ++counter;
                            }
                        }
                        DataManager.Instance.AddStats(higherTrajMeasName2, objectId, trajMeasRes2);
                    }

                    if (maxDropMeasList.Count > 0)
                    {
                        // Drop statistics on the same boundary curve; the flag array again
                        // compacts the 5 slots down to the selected ones.
                        double[] measFeaturesTrajLevel2 = CalculateMaxDropMeasStats(sampleWindowSize, trajInternal, trimSize);
                        double[] trajMeasRes3 = new double[maxDropMeasList.Count];
                        int counter2 = 0;
                        for (int tmp2I = 0; tmp2I < numDropMeas; ++tmp2I)
                        {
                            if (isCalDropsArray[tmp2I])
                            {
                                trajMeasRes3[counter2] = measFeaturesTrajLevel2[tmp2I];
                                ++counter2;
                            }
                        }
                        DataManager.Instance.AddStats(maxDropMeasNames, objectId, trajMeasRes3);
                    }
                }
                // Center statistics use type 2, the track point mean intensity curve.
                if (numMaxPeakMeas > 0 && selectedTrackPointMeasNames.Contains("Mean Intensity Center"))
                {
                    int trimSize = 2;

                    double[] measFeaturesTrajLevel = CalculateMaxPeakMeasStats(sampleWindowSize, trajInternal, trimSize);

                    if (measFeaturesTrajLevel != null)
                    {
                        double[] trajMeasRes2 = new double[higherTrajMeasName3.Length];
                        int counter = 0;
                        for (int tmpI = 0; tmpI < nMaxPeakMeas; ++tmpI)
                        {
                            if (isCalArray[tmpI])
                            {
                                trajMeasRes2[counter] = measFeaturesTrajLevel[tmpI];
                                ++counter;
                            }
                        }
                        DataManager.Instance.AddStats(higherTrajMeasName3, objectId, trajMeasRes2);
                    }

                    // calculate peak fitting classification
                    if (higherTrajMeasName1 != null)
                    {
                        // Slot 3 is the number of frames from the max peak to the end, and
                        // GetPeakCurveFittingClassification turns it back into the peak's index
                        // from the trajectory start. For example, length 30 with the peak at index
                        // 12 gives slot 3 = 18, which maps back to 12.
                        double classification = GetPeakCurveFittingClassification(trajInternal, (int)measFeaturesTrajLevel[3]);
                        DataManager.Instance.AddStats(higherTrajMeasName1, objectId, new double[] { classification });
                    }
                    
                    if (maxDropMeasList.Count > 0)
                    {
                        double[] measFeaturesTrajLevel2 = CalculateMaxDropMeasStats(sampleWindowSize, trajInternal, trimSize);
                        double[] trajMeasRes3 = new double[higherTrajMeasName4.Length];
                        int counter2 = 0;
                        for (int tmp2I = 0; tmp2I < numDropMeas; ++tmp2I)
                        {
                            if (isCalDropsArray[tmp2I])
                            {
                                trajMeasRes3[counter2] = measFeaturesTrajLevel2[tmp2I];
                                ++counter2;
                            }
                        }
                        DataManager.Instance.AddStats(higherTrajMeasName4, objectId, trajMeasRes3);
                    }
                }
            }

            // Returns true once every trajectory in allTrajs has been stored.
            return true;
        }

        /// <summary>
        /// For type 2 (center) or type 3 (boundary), compares the peak strength of each qualifying
        /// trajectory with its strongest spatial neighbour around the same frame, and stores two
        /// ratios per trajectory. It reads per-trajectory values that must already be stored under
        /// names such as "Max Peak Strength Center Original". Trajectories that do not qualify, or
        /// that have no neighbour, keep 0.
        /// </summary>
        public static bool CalculateRatioToMaxNeighborOnMaxPeakStrength(Field fov, string intensityChannelName,
            List<Feature> allTrajs, List<int> trajIndex,
            SoftTrackingTrajectory[] trajectories, int inputWinSize, int type)
        {
            // Any other type returns false before touching DataManager.
            if (type != 2 && type != 3)
                return false;

            // collect sample ids
            int[] ids = new int[allTrajs.Count];
            // ids[i] is the sample ID of allTrajs[i], and GetValues below returns one value per ID
            // in the same order.
            for (int i = 0; i < allTrajs.Count; i++)
            {
                ids[i] = DataManager.Instance.AcquireSampleID(allTrajs[i]);
            }

            // The field is cut into 20-pixel cells, with cell counts rounded up; e.g. a width of
            // 510 gives 25.5, hence 26 columns.
            int imageW = (int)fov.Extent.Width;
            int imageH = (int)fov.Extent.Height;
            int gridSize = 20;
            int mGrid = imageW / gridSize;
            if (imageW % gridSize != 0) mGrid++;
            int nGrid = imageH / gridSize;
            if (imageH % gridSize != 0) nGrid++;
            // One bucket per cell in row-major order, with cell (x, y) at y * mGrid + x. Buckets
            // hold positions into indexv2, not into allTrajs.
            List<int>[] xyRowFrIdx = new List<int>[mGrid * nGrid];
            int tmpI2 = 0;
            for (int j = 0; j < nGrid; j++)
            {
                for (int i = 0; i < mGrid; i++)
                {
                    xyRowFrIdx[tmpI2] = new List<int>();
                    ++tmpI2;
                }
            }

            string tmpName="";
            if (type == 2)
                tmpName = "Max Peak Strength Center Original";
            else if (type == 3)
                tmpName = "Max Peak Strength Boundary Original";
            else
                return false;

            // One stored strength per trajectory, in ids order, read under the center or boundary
            // name chosen by type.
            double[] oriPeakStrengthVec = DataManager.Instance.GetValues(tmpName, ids);
            List<int> indexv2 = new List<int>();
            for (int i = 0; i < allTrajs.Count; ++i)
            {
                Feature currObj = allTrajs[i];
                int end = currObj.TrajectoryTail.T;
                int totalFrames = end - currObj.T + 1;
                // A trajectory becomes a candidate only with a stored strength above 3 and more
                // than 5 frames; only candidates get ratios.
                if (oriPeakStrengthVec[i] > 3 && totalFrames > 5)
                {
                    indexv2.Add(i);
                }
            }

            double[] physicsXLoc2 = new double[indexv2.Count];
            double[] physicsYLoc2 = new double[indexv2.Count];
            int[] maxFrIdxGroup2 = new int[indexv2.Count];
            Feature tmpObj = null;
            int end2 = 0;
            int totalFrames2;
            int eltMaxF = 0;
            Feature tmpPoint = null;

            int xGrid, yGrid, xyIdx;

            if (type == 2)
                tmpName = "Elapsed Time of Max Peak Strength Center Original";
            else if (type == 3)
                tmpName = "Elapsed Time of Max Peak Strength Boundary Original";
            else
                return false;

            for (int i = 0; i < indexv2.Count; ++i)
            {
                tmpObj = allTrajs[indexv2[i]];
                end2 = tmpObj.TrajectoryTail.T;
                totalFrames2 = end2 - tmpObj.T + 1;
                // The stored value is the number of elapsed frames from the max peak to the end,
                // so the peak frame is end - elapsed + 1; e.g. end 80 and elapsed 5 give frame 76.
                eltMaxF = (int)DataManager.Instance.GetValue(tmpName, ids[indexv2[i]]);
                maxFrIdxGroup2[i] = end2 - eltMaxF + 1;
                tmpPoint = tmpObj.GetTrajectoryPointAt(end2 - eltMaxF + 1);
                physicsXLoc2[i] = tmpPoint.X;
                physicsYLoc2[i] = tmpPoint.Y;
                // Integer division places the peak location in its cell; e.g. x 47 and y 65 give
                // cell (2, 3).
                xGrid = tmpPoint.X / gridSize;
                yGrid = tmpPoint.Y / gridSize;
                xyIdx = yGrid * mGrid + xGrid;

                // The bucket gets the candidate's position i in indexv2, which is how physicsXLoc2
                // and maxFrIdxGroup2 are indexed.
                xyRowFrIdx[xyIdx].Add(i);
            }


            int xNeighbor1 = 0;
            int xNeighbor2 = 0;
            int yNeighbor1 = 0;
            int yNeighbor2 = 0;
            double x2 = 0;
            double y2 = 0;
            double maxPeakStrength2 = double.MinValue;
            double maxPeakStrength3 = double.MinValue;
            double currPeakStrength2 = 0;
            double currPeakStrength3 = 0;
            // Squared neighbour radius, 2 × 20² = 800, so neighbours lie within about 28.3 pixels,
            // the diagonal of one cell. Only the 3×3 block of cells around the candidate is
            // searched.
            double distanceThr2 = gridSize * gridSize * 2;
            // The window width is forced odd, e.g. 4 becomes 5 and 5 stays 5; halfSize2 is half of
            // that, rounded down.
            int trimSize = inputWinSize % 2 == 0 ? inputWinSize + 1 : inputWinSize;
            int halfSize2 = trimSize / 2;
            double[] ratioMaxNeighborPeakStrength = new double[allTrajs.Count];
            double[] ratioMaxNeighborPeakHeight = new double[allTrajs.Count];
            for (int i = 0; i < indexv2.Count; ++i)
            {
                tmpObj = allTrajs[indexv2[i]];
                tmpPoint = tmpObj.GetTrajectoryPointAt(maxFrIdxGroup2[i]);
                x2 = tmpPoint.X;
                y2 = tmpPoint.Y;
                xGrid = (int)(x2 / gridSize);
                yGrid = (int)(y2 / gridSize);

                // The neighbour cell range is clamped to the grid, so edge cells search a 2×2 or
                // 2×3 block.
                xNeighbor1 = xGrid > 0 ? xGrid - 1 : 0;
                xNeighbor2 = xGrid + 1 < mGrid ? xGrid + 1 : mGrid - 1;
                yNeighbor1 = yGrid > 0 ? yGrid - 1 : 0;
                yNeighbor2 = yGrid + 1 < nGrid ? yGrid + 1 : nGrid - 1;

                int eltMaxPK = maxFrIdxGroup2[i];
                maxPeakStrength2 = double.MinValue;
                maxPeakStrength3 = double.MinValue;
                bool existNeighbors = false;
                for (int j = yNeighbor1; j <= yNeighbor2; ++j)
                {
                    for (int k = xNeighbor1; k <= xNeighbor2; ++k)
                    {
                        xyIdx = j * mGrid + k;
                        foreach (int index2 in xyRowFrIdx[xyIdx])
                        {
                            // index2 != i skips the candidate itself; other candidates must fall
                            // inside the squared distance threshold.
                            if (index2 != i && (physicsXLoc2[index2] - x2) * (physicsXLoc2[index2] - x2) +
                                (physicsYLoc2[index2] - y2) * (physicsYLoc2[index2] - y2) <= distanceThr2)
                            {
                                existNeighbors = true;
                                SoftTrackingTrajectory tmpObj5 = trajectories[trajIndex[indexv2[index2]]];
                                currPeakStrength3 = 0;
                                // The neighbour's strength is measured around the current
                                // candidate's peak frame eltMaxPK, not around the neighbour's own
                                // peak; currPeakStrength3 receives the matching peak height.
                                currPeakStrength2 = calculateMaxPeakStrength(tmpObj5, eltMaxPK, halfSize2, type, ref currPeakStrength3);
                                if (currPeakStrength2 > maxPeakStrength2)
                                    maxPeakStrength2 = currPeakStrength2;
                                if (currPeakStrength3 > maxPeakStrength3)
                                    maxPeakStrength3 = currPeakStrength3;
                            }
                        }
                    }
                }

                // Without neighbours, both ratios stay 0. The candidate is measured with the same
                // window and frame as its neighbours. A neighbour best of 0 gives a ratio of 1,
                // and otherwise, e.g., 6 over a neighbour best of 4 gives 1.5.
                if (existNeighbors)
                {
                    SoftTrackingTrajectory tmpObj2 = trajectories[trajIndex[indexv2[i]]];
                    currPeakStrength3 = 0;
                    currPeakStrength2 = calculateMaxPeakStrength(tmpObj2, eltMaxPK, halfSize2, type, ref currPeakStrength3);
                    ratioMaxNeighborPeakStrength[indexv2[i]] = maxPeakStrength2 == 0 ? 1 : currPeakStrength2 / maxPeakStrength2;
                    ratioMaxNeighborPeakHeight[indexv2[i]] = maxPeakStrength3 == 0 ? 1 : currPeakStrength3 / maxPeakStrength3;
                }
            }


            if (type == 2)
                tmpName = "Ratio to Max Neighbor on Peak Strength Center";
            else if (type == 3)
                tmpName = "Ratio to Max Neighbor on Peak Strength Boundary";
            // Stored for every ID, including non-candidates, whose entries remain 0.
            DataManager.Instance.AddStats(tmpName, ids, ratioMaxNeighborPeakStrength);

            if (type == 2)
                tmpName = "Ratio to Max Neighbor on Peak Height Center";
            else if (type == 3)
                tmpName = "Ratio to Max Neighbor on Peak Height Boundary";
            DataManager.Instance.AddStats(tmpName, ids, ratioMaxNeighborPeakHeight);

            return true;
        }

        /// <summary>
        /// Peak strength of one intensity curve in a window around an absolute frame: the window's
        /// maximum minus the mean of the other samples, divided by their standard deviation about
        /// that mean. Type 2 reads the center curve and type 3 the boundary curve; other types
        /// return 0. peakHeight receives the height only when a result is computed, so callers
        /// preset it.
        /// </summary>
        public static double calculateMaxPeakStrength(SoftTrackingTrajectory traj, int theMaxPeakIdx, int halfSize, int type, ref double peakHeight)
        {
            if (type != 2 && type != 3)
                return 0;

            // Trajectories shorter than 6 frames return 0 and leave peakHeight unchanged.
            int totalFrames = traj.EndFrame - traj.StartFrame + 1;

            if (totalFrames < 6)
                return 0;
            // The frame's offset from StartFrame, plus one; e.g. StartFrame 100 and frame 110 give
            // 11, and with halfSize 3 the window is 8 to 14, seven samples.
            int eltMaxPK = theMaxPeakIdx - traj.StartFrame + 1;
            int start = eltMaxPK - halfSize;
            if (start < 0)
                start = 0;
            int end = eltMaxPK + halfSize;
            if (end > totalFrames - 1)
                end = totalFrames - 1;
            // Fewer than 6 samples after clamping returns 0, so halfSize must be at least 3 to
            // give a result; halfSize 2 allows at most 5 samples.
            if (end - start + 1 < 6)
                return 0;

            double[] intensityVec = new double[end - start + 1];
            int currCount = 0;
            int currMaxIdx2 = 0;
            double avgIntensity = 0;
            double maxIntensity2 = double.MinValue;
            // One pass fills the window, sums it and remembers the first largest sample.
            for (int k = start; k <= end; ++k)
            {
                switch (type)
                {
                    case 2:
                        intensityVec[currCount] = traj[k].TrackPointMeanIntensity;
                        break;
                    case 3:
                        intensityVec[currCount] = traj[k].OutsideRingMeanIntensity;
                        break;
                    default:
                        intensityVec[currCount] = traj[k].TrackPointMeanIntensity;
                        break;
                }

                avgIntensity += intensityVec[currCount];
                if (intensityVec[currCount] > maxIntensity2)
                {
                    maxIntensity2 = intensityVec[currCount];
                    currMaxIdx2 = currCount;
                }

                ++currCount;
            }

            // The maximum is removed from the mean; e.g. samples 2, 3, 4, 10, 3, 2 give (24 - 10)
            // / 5 = 2.8.
            avgIntensity = (avgIntensity - maxIntensity2) / (currCount - 1);

            double standardDeviation = 0;
            double varianceIntensity = 0;
            for (int k = 0; k < intensityVec.Length; ++k)
            {
                if (k != currMaxIdx2)
                    varianceIntensity += (intensityVec[k] - avgIntensity) * (intensityVec[k] - avgIntensity);
            }

            // Population deviation of the other samples about that mean; in the example this is
            // √(2.8 / 5) ≈ 0.75.
            standardDeviation = Math.Sqrt(varianceIntensity / (currCount - 1));

            peakHeight = maxIntensity2 - avgIntensity;

            // Zero deviation returns a strength of 0 rather than dividing, though peakHeight is
            // still set. In the example, the height 7.2 gives a strength of about 9.6.
            double maxPeakStrength = standardDeviation == 0 ? 0 : (maxIntensity2 - avgIntensity) / standardDeviation;

            return maxPeakStrength;
        }





        /// <summary>
        /// Returns one value per name, in featureNames order, read from the internal trajectory's
        /// own fields; names without a branch stay NaN.
        /// </summary>
        public static double[] CalculateTrajectoryMeasurements(SoftTrackingTrajectory traj, string[] featureNames, int refDirectionAngle)
        {
            double[] result = new double[featureNames.Length];
            for (int i = 0; i < featureNames.Length; i++)
                result[i] = double.NaN;

            // Runs the trajectory's own measurement routine once before the name loop reads its
            // fields.
            traj.calculateTrajectoryMeasurement();


            for (int i = 0; i < featureNames.Length; i++)
            {
                if (featureNames[i] == "Total Time")
                {
                    result[i] = traj.FrameCount;
                }
                else if (featureNames[i] == "First Frame")
                {
                    result[i] = traj.StartFrame;
                }
                else if (featureNames[i] == "Last Frame")
                {
                    result[i] = traj.EndFrame;
                }
                else if (featureNames[i] == "Sum Vx")
                {
                    result[i] = traj.SumVx;
                }
                else if (featureNames[i] == "Sum Vy")
                {
                    result[i] = traj.SumVy;
                }
                else if (featureNames[i] == "SqSum Vx")
                {
                    result[i] = traj.SqSumVx;
                }
                else if (featureNames[i] == "SqSum Vy")
                {
                    result[i] = traj.SqSumVy;
                }
                else if (featureNames[i] == "Straight Line Length")
                {
                    result[i] = traj.LinearDistance;
                }
                else if (featureNames[i] == "Straight Line Velocity")
                {
                    result[i] = traj.AvgLinearDistance;
                }
                else if (featureNames[i] == "Total Length")
                {
                    result[i] = traj.CurvatureDistance;
                }
                else if (featureNames[i] == "Curvilinear Velocity")
                {
                    result[i] = traj.AvgCurvatureDistance;
                }
                else if (featureNames[i] == "Curvature Rate")
                {
                    result[i] = traj.CurvatureRate;
                }
                else if (featureNames[i] == "Track Linearity Pct")
                {
                    result[i] = traj.LCDistanceRatio;
                }
                else if (featureNames[i] == "Bounding Box Area")
                {
                    result[i] = BoundingBoxArea(traj);
                }
                else if (featureNames[i] == "Diffusion Coefficient")
                {
                    // Whole-trajectory coefficient, evaluated at the last point index with a
                    // window of FrameCount.
                    result[i] = traj.DiffusionCoefficient(traj.FrameCount - 1, traj.FrameCount);
                }
                else if (featureNames[i] == "Directedness")
                {
                    // Directedness at the last point, relative to the caller's reference angle.
                    result[i] = traj.Directedness(traj.FrameCount - 1, refDirectionAngle);
                }
                else if (featureNames[i] == "Confidence")
                {
                    result[i] = traj.Confidence;
                }
                else if (featureNames[i] == "Avg Match Score")
                {
                    result[i] = traj.ConfMeas[0]; //avgScore;
                }
                else if (featureNames[i] == "Std Match Score")
                {
                    result[i] = traj.ConfMeas[1]; //stdScore;
                }
                else if (featureNames[i] == "Avg Mean Intensity")
                {
                    result[i] = traj.ConfMeas[2]; //avgMeanInt;
                }
                else if (featureNames[i] == "Std Mean Intensity")
                {
                    result[i] = traj.ConfMeas[3]; //stdMeanInt;
                }
                else if (featureNames[i] == "Avg Mean Intensity Diff")
                {
                    result[i] = traj.ConfMeas[4]; //avgMeanIntDiff;
                }
                else if (featureNames[i] == "Std Mean Intensity Diff")
                {
                    result[i] = traj.ConfMeas[5]; //stdMeanIntDiff;
                }
                else if (featureNames[i] == "Avg Median Intensity")
                {
                    result[i] = traj.ConfMeas[6]; //avgMedianInt;
                }
                else if (featureNames[i] == "Avg Object Size")
                {
                    result[i] = traj.ConfMeas[7]; //avgObjectSize;
                }
                else if (featureNames[i] == "Std Object Size")
                {
                    result[i] = traj.ConfMeas[8]; //stdObjectSize;
                }
                else if (featureNames[i] == "Avg Speed")
                {
                    result[i] = traj.ConfMeas[9]; //avgSpeed;
                }
                else if (featureNames[i] == "Std Speed")
                {
                    result[i] = traj.ConfMeas[10]; //stdSpeed;
                }
                else if (featureNames[i] == "Avg Acceleration")
                {
                    result[i] = traj.ConfMeas[11]; //avgAcc;
                }
                else
                {
                    result[i] = double.NaN;
                }
            }

            return result;
        }

        /// <summary>
        /// Axis-aligned area in inclusive pixel units: extents 3..7 in x and 10..12 in y give 5 × 3
        /// = 15, and a single point gives 1. The point count comes from the frame span, so every
        /// index from 0 to span - 1 must exist in traj.
        /// </summary>
        public static double BoundingBoxArea(SoftTrackingTrajectory traj)
        {
            int numTrackPoints = traj.EndFrame - traj.StartFrame + 1;
            SoftTrackPoint pt1 = traj[0];
            double minX = pt1.XLoc;
            double maxX = minX;
            double minY = pt1.YLoc;
            double maxY = minY;

            for (int i = 1; i < numTrackPoints; i++)
            {
                pt1 = traj[i];
                if (pt1.XLoc < minX) minX = pt1.XLoc;
                if (pt1.XLoc > maxX) maxX = pt1.XLoc;
                if (pt1.YLoc < minY) minY = pt1.YLoc;
                if (pt1.YLoc > maxY) maxY = pt1.YLoc;
            }

            return ((maxX - minX + 1) * (maxY - minY + 1));
        }


        /// <summary>
        /// calculate measurements at the track point level
        /// </summary>
        public static double[] CalculateTrackPointMeasurements(SoftTrackingTrajectory traj, int index, string[] featureNames,
            int diffusionWinSize, int refDirectionAngle)
        {
            // Every entry starts as NaN, so unknown names and invalid inputs both show up as NaN
            // rather than 0.
            double[] result = new double[featureNames.Length];

            for (int i = 0; i < featureNames.Length; i++)
                result[i] = double.NaN;

            // A null trajectory, or an index outside 0..FrameCount-1, returns the all-NaN row.
            if (traj == null || index < 0 || index >= traj.FrameCount)
                return result;

            SoftTrackPoint pt = traj[index];
            // Synthetic point ID built from the trajectory ID and the point index; e.g. ID 4 and
            // index 7 give 50007. Predecessor and Successor below are this value minus or plus 1.
            int objectId = (traj.ID + 1) * 10000 + index;

            for (int i = 0; i < featureNames.Length; i++)
            {
                if (featureNames[i] == "X")
                {
                    result[i] = pt.XLoc;
                }
                else if (featureNames[i] == "Y")
                {
                    result[i] = pt.YLoc;
                }
                else if (featureNames[i] == "Z")
                {
                    result[i] = pt.ZLoc;
                }
                else if (featureNames[i] == "State")
                {
                    result[i] = pt.State;
                }
                else if (featureNames[i] == "Object Size")
                {
                    result[i] = pt.ObjectSize;
                }
                else if (featureNames[i] == "Average Intensity")
                {
                    result[i] = pt.AvgIntensity;
                }
                else if (featureNames[i] == "Object ID" || featureNames[i] == "ID")
                {
                    // "ID" is accepted as an alias for "Object ID".
                    result[i] = objectId;
                }
                else if (featureNames[i] == "Predecessor")
                {
                    // The first point has no predecessor and gets -1; likewise, the last point
                    // gets a Successor of -1.
                    result[i] = index == 0 ? -1 : objectId - 1;
                }
                else if (featureNames[i] == "Successor")
                {
                    result[i] = index == traj.FrameCount - 1 ? -1 : objectId + 1;
                }
                else if (featureNames[i] == "Mean Intensity")
                {
                    result[i] = pt.MeanIntensity;
                }
                else if (featureNames[i] == "Mean Intensity Center")
                {
                    result[i] = pt.TrackPointMeanIntensity;
                }
                else if (featureNames[i] == "Mean Intensity Boundary")
                {
                    result[i] = pt.OutsideRingMeanIntensity;
                }
                else if (featureNames[i] == "Median Intensity")
                {
                    result[i] = pt.MedianIntensity;
                }
                else if (featureNames[i] == "Maximum Confidence")
                {
                    result[i] = pt.MaxConfidence;
                }
                else if (featureNames[i] == "Average Confidence")
                {
                    result[i] = pt.AvgConfidence;
                }
                else if (featureNames[i] == "Velocity Magnitude")
                {
                    result[i] = pt.VelocityMag;
                }
                else if (featureNames[i] == "Velocity Angle")
                {
                    result[i] = pt.VelocityAngle;
                }
                else if (featureNames[i] == "Acceleration")
                {
                    // Change of velocity magnitude per frame since the previous point; e.g. 4.0
                    // then 6.0 two frames apart give 1.0. The first point and a zero frame gap
                    // give 0.
                    double acc = 0;
                    if (index > 0)
                    {
                        SoftTrackPoint prevPt = traj[index - 1];
                        int deltaFrames = pt.FrameNum - prevPt.FrameNum;

                        if (deltaFrames != 0)
                            acc = ((pt.VelocityMag - prevPt.VelocityMag) / deltaFrames);

                    }

                    result[i] = acc;
                }
                else if (featureNames[i] == "Straight Line Length")
                {
                    result[i] = pt.LinearDistance;
                }
                else if (featureNames[i] == "Straight Line Velocity")
                {
                    result[i] = pt.AvgLinearDistance;
                }
                else if (featureNames[i] == "Total Length")
                {
                    result[i] = pt.CurvatureDistance;
                }
                else if (featureNames[i] == "Curvilinear Velocity")
                {
                    result[i] = pt.AvgCurvatureDistance;
                }
                else if (featureNames[i] == "Curvature Rate")
                {
                    result[i] = pt.CurvatureRate;
                }
                else if (featureNames[i] == "Track Linearity Pct")
                {
                    result[i] = pt.LCDistanceRatio;
                }
                else if (featureNames[i] == "Tracking State")
                {
                    // "Tracking State" returns the same pt.State as "State";
                    // CalculateTrajsMeasurements copies this column back onto the Features.
                    result[i] = pt.State;
                }
                else if (featureNames[i] == "Model-based Tracking State")
                {
                    result[i] = pt.ModeledState;
                }
                else if (featureNames[i] == "Ellipse Centroid X")
                {
                    result[i] = pt.CentroidX;
                }
                else if (featureNames[i] == "Ellipse Centroid Y")
                {
                    result[i] = pt.CentroidY;
                }
                else if (featureNames[i] == "Ellipse Major Axis")
                {
                    result[i] = pt.MajorAxis;
                }
                else if (featureNames[i] == "Ellipse Minor Axis")
                {
                    result[i] = pt.MinorAxis;
                }
                else if (featureNames[i] == "Ellipse Major Axis Angle")
                {
                    result[i] = pt.MajorAxisAngle;
                }
                else if (featureNames[i] == "Diffusion Constant")
                {
                    result[i] = pt.DiffusionConstant;
                }
                else if (featureNames[i] == "Diffusion Constant Fit Err")
                {
                    result[i] = pt.DiffusionFitErr;
                }
                else if (featureNames[i] == "Random Walk")
                {
                    result[i] = pt.RandomWalk;
                }
                else if (featureNames[i] == "Total Persistence")
                {
                    result[i] = pt.TotalPersistence;
                }
                else if (featureNames[i] == "Directional Movement Velocity")
                {
                    result[i] = pt.DirMoveVelocity;
                }
                else if (featureNames[i] == "Directional Movement Velocity Fit Err")
                {
                    result[i] = pt.DirMoveVelocityFitErr;
                }
                else if (featureNames[i] == "Match Score")
                {
                    result[i] = pt.MatchScore;
                }
                else if (featureNames[i] == "Gaussian Mean X")
                {
                    result[i] = pt.Gaussian2dX;
                }
                else if (featureNames[i] == "Gaussian Mean Y")
                {
                    result[i] = pt.Gaussian2dY;
                }
                else if (featureNames[i] == "Gaussian Covariance 11")
                {
                    result[i] = pt.Gaussian2dCovariance11;
                }
                else if (featureNames[i] == "Gaussian Covariance 22")
                {
                    result[i] = pt.Gaussian2dCovariance22;
                }
                else if (featureNames[i] == "Gaussian Covariance 12")
                {
                    result[i] = pt.Gaussian2dCovariance12;
                }
                else if (featureNames[i] == "Mean Square Displacement")
                {
                    // Trajectory-level helpers evaluated at this point index; the diffusion window
                    // and reference angle come from the caller.
                    result[i] = traj.MeanSquareDisplacement(index);
                }
                else if (featureNames[i] == "Diffusion Coefficient")
                {
                    result[i] = traj.DiffusionCoefficient(index, diffusionWinSize);
                }
                else if (featureNames[i] == "Directedness")
                {
                    result[i] = traj.Directedness(index, refDirectionAngle);
                }
                else
                {
                    result[i] = double.NaN;
                }
            }

            return result;
        }

        /// <summary>
        /// Summarises the local maxima of a curve into 7 values: count, mean peak value, population
        /// standard deviation of the peak values, largest peak, largest over second largest,
        /// largest over mean, and count over curve length. Curves shorter than 2 return all zeros.
        /// </summary>
        public static double[] CalculatePeakStats(double[] curve)
        {
            double[] output = new double[7];

            if (curve.Length < 2)
                return output;

            ushort[] tmpVecUSnP = new ushort[curve.Length];
            ushort[] dltRst = new ushort[curve.Length];

            int numP;
            for (numP = 0; numP < curve.Length; numP++)
            {
                // Values are rounded to ushort for the dilation, e.g. 1.4 to 1 and 1.5 to 2. The
                // curves passed from CalculateMaxPeakMeasStats are non-negative.
                tmpVecUSnP[numP] = (ushort)(curve[numP] + 0.5);
            }

            int delSize = 13;
            // dltRst receives Dilate1D's result with window 13. A sample counts as a peak where
            // its rounded value equals dltRst, and the unrounded value is the one collected.
            SVImageProcessor.Default.Dilate1D(tmpVecUSnP, delSize, ref dltRst);
            // get max peaks
            List<double> peakValues = new List<double>();
            List<int> peakFrIdx = new List<int>();
            double peakValAvg = 0;
            for (int i = 0; i < curve.Length; ++i)
            {
                if (tmpVecUSnP[i] == dltRst[i])
                {
                    peakValues.Add(curve[i]);
                    peakFrIdx.Add(i);
                    peakValAvg += curve[i];
                }
            }
            int countPK = peakValues.Count;
            // Mean over the peaks found, using the unrounded curve values.
            double peakValMean = peakValAvg / countPK;
            peakValAvg = 0;
            double curVariance = 0;
            for (int i = 0; i < countPK; ++i)
            {
                curVariance = peakValues[i] - peakValMean;
                peakValAvg += curVariance * curVariance;
            }
            // Population deviation, divided by the count, of the peak values about their mean.
            double fftStdDev = Math.Sqrt(peakValAvg / countPK);
            // Sorting ascending puts the largest peak last and the second largest just before it;
            // e.g. peaks 2, 5, 3 give slot 3 = 5 and slot 4 = 5 / 3 ≈ 1.67.
            peakValues.Sort();

            output[0] = countPK;
            output[1] = peakValMean;
            output[2] = fftStdDev;
            output[3] = countPK == 0 ? 0 : peakValues[countPK - 1];
            // With a single peak, slot 4 stays 0, as it does when the second peak is 0.
            if (countPK > 1)
                output[4] = (peakValues[countPK - 2] == 0) ? 0 : (peakValues[countPK - 1] / peakValues[countPK - 2]);
            // Largest over mean; continuing the example, 5 over (2 + 5 + 3) / 3 gives 1.5.
            output[5] = peakValMean == 0 ? 0 : output[3] / peakValMean;
            output[6] = (double)countPK / curve.Length; //ratio of the number of peaks to the trajectory span

            return output;
        }


        /// <summary>
        /// Reduces one intensity curve of a trajectory to 21 peak statistics. Type 1 uses Mean
        /// Intensity, type 2 the track point (center) intensity, and any other value the outside
        /// ring (boundary) intensity. A sample is a peak candidate when it exceeds the mean of its
        /// neighbours within halfSize. The largest excess gives the max peak, scaled by the mean
        /// neighbour deviation of all candidates. A null or empty trajectory returns zeros.
        /// </summary>
        public static double[] CalculateMaxPeakMeasStats(int inputWinSize, SoftTrackingTrajectory traj, int type)
        {
            double[] output;
            output = new double[21];
            if (traj == null)
                return output;
            int length = traj.EndFrame - traj.StartFrame + 1;
            if (length < 1)
                return output;
            // A single point has no neighbours, so only its location is filled.
            if (length == 1)
            {
                output[18] = traj.FirstTrackPoint.XLoc;
                output[19] = traj.FirstTrackPoint.YLoc;
                return output;
            }
            int trimSize;
            // The window is made odd as in the other peak helpers, e.g. 6 becomes 7 and halfSize
            // is 3. With inputWinSize 0, halfSize is 0, no sample has neighbours, and heights and
            // strengths stay 0.
            trimSize = inputWinSize % 2 == 0 ? inputWinSize + 1 : inputWinSize;
            int halfSize = trimSize / 2;
            double[] curve = new double[length];
            double[] valuesOutsideRing = new double[length];
            bool[] isMerging = new bool[length];
            int mergingState = ObjectTracking_m.TrajectoryPoint.ALG_MERGING_STATE_VAL();
            if (type == 1)
            {
                for (int j = 0; j < length; j++)
                {
                    curve[j] = traj[j].MeanIntensity;
                    valuesOutsideRing[j] = 1;
                }
            }
            else if (type == 2)
            {
                for (int j = 0; j < length; j++)
                {
                    curve[j] = traj[j].TrackPointMeanIntensity;
                    valuesOutsideRing[j] = traj[j].TrackPointAreaRatio;
                }
            }
            else
            {
                for (int j = 0; j < length; j++)
                {
                    curve[j] = traj[j].OutsideRingMeanIntensity;
                    valuesOutsideRing[j] = traj[j].OutsideRingAreaRatio;
                }
            }
            for (int j = 0; j < length; j++)
            {
                isMerging[j] = false;
            }
            for (int j = 0; j < length; j++)
            {
                if (traj[j].State == mergingState)
                {
                    isMerging[j] = true;
                    if (j - 2 >= 0)
                        isMerging[j - 2] = true;
                    if (j - 1 >= 0)
                        isMerging[j - 1] = true;
                    if (j + 1 < length)
                        isMerging[j + 1] = true;
                    if (j + 2 < length)
                        isMerging[j + 2] = true;
                }
            }
            double avg1 = 0;
            double variance1 = 0;
            double variance2 = 0;
            double standardDeviation = 0;
            double diff = 0;
            double sumOfSTD = 0;
            int countOfPeaks = 0;
            double maxPeakHeight2 = 0;
            double avgPeakHeight = 0;
            double maxPeakStrength = 0;
            int theMaxPeakIdx = 0;
            int countCnd = 0;
            double stdVec2 = 0;
            int j2 = 0;
            double[] normFactor = new double[length];
            // For each i, take the mean of the neighbours within halfSize, excluding i and clipped
            // at the ends. If curve[i] exceeds it, the excess is a candidate height and the
            // neighbours' deviation about that mean is added to sumOfSTD. With halfSize 1 and
            // curve 2, 5, 3, index 1 has mean 2.5, height 2.5 and deviation 0.5, while indices 0
            // and 2 lie below their neighbour mean of 5.
            for (int i = 0; i < length; ++i)
            {
                countCnd = 0;
                avg1 = 0;
                for (j2 = i - halfSize; j2 <= i + halfSize; ++j2)
                {
                    if (j2 >= 0 && j2 < length && j2 != i)
                    {
                        countCnd++;
                        avg1 = avg1 + curve[j2];
                    }
                }
                avg1 = avg1 / countCnd;
                if (curve[i] > avg1)
                {
                    diff = curve[i] - avg1;
                    variance1 = 0;
                    for (j2 = i - halfSize; j2 <= i + halfSize; ++j2)
                    {
                        if (j2 >= 0 && j2 < length&&j2!=i)
                        {
                            variance2 = curve[j2] - avg1;
                            variance1 = variance1 + variance2 * variance2;
                        }                      
                    }
                    stdVec2 = Math.Sqrt(variance1 / countCnd);
                    sumOfSTD = sumOfSTD + stdVec2;
                    ++countOfPeaks;
                    // Strict comparison keeps the earliest index among equal heights.
                    if (diff > maxPeakHeight2)
                    {
                        maxPeakHeight2 = diff;
                        theMaxPeakIdx = i;
                    }
                    normFactor[i] = diff;
                }
                else
                {
                    normFactor[i] = 0;
                }
            }
            // Mean neighbour deviation over all candidates; in the example it is 0.5, giving a
            // strength of 2.5 / 0.5 = 5. This mean is what slot 2 stores.
            double ratio = countOfPeaks > 0 ? sumOfSTD / countOfPeaks : 0;
            maxPeakStrength = ratio == 0 ? 0 : maxPeakHeight2 / ratio;
            avgPeakHeight = ratio;
            if (ratio == 0)
            {
                for (int i = 0; i < length; ++i)
                {
                    normFactor[i] = 0;
                }
            }
            else
            {
                for (int i = 0; i < length; ++i)
                {
                    normFactor[i] = normFactor[i] / ratio;
                }
            }
            // Candidate heights in units of that mean deviation, with zeros elsewhere, are
            // summarised into slots 7 to 13.
            double[] meaStats = CalculatePeakStats(normFactor);
            output[7] = meaStats[0];
            output[8] = meaStats[1];
            output[9] = meaStats[2];
            output[10] = meaStats[3];
            output[11] = meaStats[4];
            output[12] = meaStats[5];
            output[13] = meaStats[6];
            output[0] = maxPeakHeight2;
            output[1] = maxPeakStrength;
            output[2] = avgPeakHeight;
            // Slot 3 counts frames from the max peak to the end, inclusive; e.g. length 3 and peak
            // index 1 give 2. Slot 4 divides that by the length, giving 2/3.
            output[3] = length - theMaxPeakIdx;
            output[4] = (double)(length - theMaxPeakIdx) / ((double)length);
            if (ratio != 0)
            {
                for (int i = 0; i < length; ++i)
                {
                    normFactor[i] = normFactor[i] / ratio;
                }
            }
            else
            {
                for (int i = 0; i < length; ++i)
                {
                    normFactor[i] = 0;
                }
            }
            // Fit window of up to 31 samples, 15 on each side of the peak and clamped to the
            // curve; e.g. length 20 and peak 4 take samples 0..19, with the peak at window index
            // 4.
            int exocyCnt = theMaxPeakIdx - 15;
            int exocyCnt1 = theMaxPeakIdx + 15;
            if (exocyCnt < 0) exocyCnt = 0;
            if (exocyCnt1 > length - 1) exocyCnt1 = length - 1;
            int exocyLenngh = exocyCnt1 - exocyCnt + 1;
            double[] exocyCur = new double[exocyLenngh];
            int exocyTmpI = 0;
            for (j2 = exocyCnt; j2 <= exocyCnt1; ++j2)
            {
                exocyCur[exocyTmpI++] = curve[j2];
            }
            bool isFitSucess = false;
            double[] param = new double[15];
            try
            {
                // Fit with 7 samples for the rise baseline, 20 for the fall baseline and a
                // threshold of 1; any exception leaves isFitSucess false.
                exocytosisFitting(exocyCur, exocyLenngh, theMaxPeakIdx - exocyCnt, 7, 20, 1, param);
                isFitSucess = true;
            }
            catch
            { }
            if (isFitSucess)
            {
                // Slot 5 is the fitted peak minus the fitted baseline, clipped at 0, and slot 6 is
                // the fitted decay time; a failed fit stores 0 and double.MaxValue.
                double tau = param[7] - param[8];
                output[5] = tau < 0 ? 0 : tau;
                output[6] = param[9];
            }
            else
            {
                output[5] = 0;
                output[6] = double.MaxValue;
            }
            // length minus slot 3 equals theMaxPeakIdx, so slots 18 and 19 hold the max peak's
            // position and slot 20 holds its absolute frame.
            int longestThsCPT = traj.EndFrame == traj.StartFrame ? 0 : traj.EndFrame - traj.StartFrame + 1 - (int)output[3];
            output[18] = traj[longestThsCPT].XLoc;
            output[19] = traj[longestThsCPT].YLoc;
            output[20] = theMaxPeakIdx + traj.StartFrame;
            // The mean curve has no companion curve, so slots 14 to 17 stay 0 for type 1.
            if (type == 1)
            {
                return output;
            }
            // Companion curve within ±halfSize of the max peak: type 3 reads the center curve and
            // type 2 the boundary curve. Its height (max minus the mean of the others) and its
            // strength (height over their deviation) are added to the main curve's values in slots
            // 15 and 17.
            int numCeil = theMaxPeakIdx - halfSize;
            if (numCeil < 0) numCeil = 0;
            int numCeil2 = theMaxPeakIdx + halfSize;
            if (numCeil2 > length - 1) numCeil2 = length - 1;
            double[] outVaTmp = new double[numCeil2 - numCeil + 1];
            int tmpLng2 = 0;
            int curMaxID = 0;
            double avgOUtVa = 0;
            double maxOUtVa = double.MinValue;
            for (int i = numCeil; i <= numCeil2; ++i)
            {
                outVaTmp[tmpLng2] = type == 3 ? traj[i].TrackPointMeanIntensity : traj[i].OutsideRingMeanIntensity;
                avgOUtVa += outVaTmp[tmpLng2];
                if (outVaTmp[tmpLng2] > maxOUtVa)
                {
                    maxOUtVa = outVaTmp[tmpLng2];
                    curMaxID = tmpLng2;
                }
                ++tmpLng2;
            }
            avg1 = (avgOUtVa - maxOUtVa) / (tmpLng2 - 1);
            output[14] = maxOUtVa - avg1;
            output[15] = output[0] + output[14];
            variance1 = 0;
            for (int i = 0; i < outVaTmp.Length; ++i)
            {
                if (i != curMaxID)
                    variance1 += (outVaTmp[i] - avg1) * (outVaTmp[i] - avg1);
            }
            standardDeviation = Math.Sqrt(variance1 / (tmpLng2 - 1));
            output[16] = standardDeviation == 0 ? 0 : (maxOUtVa - avg1) / standardDeviation;
            output[17] = output[1] + output[16];
            return output;
        }

        
        /// <summary>
        /// Passes the center curve, the boundary curve and the peak's index from the start to
        /// SVCellAlgInterfaceWrapper.GetPeakFittingClassification. Returns 1 when the native result
        /// is 1 or more, and 2 otherwise or when the native call throws. elapsedPeakIndex is
        /// counted in frames from the peak to the trajectory end.
        /// </summary>
        public static double GetPeakCurveFittingClassification(SoftTrackingTrajectory traj, int elapsedPeakIndex)
        {
            // 1 - valid; 2 - invalid
            double classification = 2;
            int length = traj.EndFrame - traj.StartFrame + 1;

            // Trajectories of 15 frames or fewer return 2 without calling the native classifier.
            if (length <= 15)
                return classification;

            //the index from the trajectory tail
            int elapsedIdx = traj.EndFrame - elapsedPeakIndex + 1 - traj.StartFrame;
            double[] curve = new double[length];
            double[] valuesOutsideRing = new double[length];

            for (int i = 0; i < length; ++i)
            {
                valuesOutsideRing[i] = traj[i].OutsideRingMeanIntensity;
                curve[i] = traj[i].TrackPointMeanIntensity;
            }
            try
            {
                int returnedValue = SVCellAlgInterfaceWrapper.GetPeakFittingClassification(curve, valuesOutsideRing, length, elapsedIdx);

                if (returnedValue < 1)
                    classification = 2;
                else
                    classification = 1;
            }
            catch
            {
            }


            return classification;
        }


        /// <summary>
        /// Drop counterpart of CalculateMaxPeakMeasStats, returning 5 values: the largest drop
        /// height, that height over the mean window deviation, the mean deviation itself, the
        /// fitted drop, and (for types 2 and 3) the companion curve's maximum over its deviation.
        /// The drop at i is the mean of up to 7 samples before i minus the mean of up to 7 samples
        /// after it. Null trajectories, or those with fewer than 2 points, return zeros.
        /// </summary>
        public static double[] CalculateMaxDropMeasStats(int inputWinSize, SoftTrackingTrajectory traj, int type)
        {
            double[] output;
            output = new double[5];
            if (traj == null)
                return output;
            int length = traj.EndFrame - traj.StartFrame + 1;
            if (length <= 1)
                return output;
            // Fixed half-width of 7, used both for the before/after means and for the companion
            // window.
            int halfSize = 15 / 2;
            double[] curve = new double[length];
            bool[] isMerging = new bool[length];
            int mergingState = ObjectTracking_m.TrajectoryPoint.ALG_MERGING_STATE_VAL();
            if (type == 1)
            {
                for (int j = 0; j < length; j++)
                {
                    curve[j] = traj[j].MeanIntensity;
                }
            }
            else if (type == 2)
            {
                for (int j = 0; j < length; j++)
                {
                    curve[j] = traj[j].TrackPointMeanIntensity;
                }
            }
            else
            {
                for (int j = 0; j < length; j++)
                {
                    curve[j] = traj[j].OutsideRingMeanIntensity;
                }
            }
            for (int j = 0; j < length; j++)
            {
                isMerging[j] = false;
            }
            for (int j = 0; j < length; j++)
            {
                if (traj[j].State == mergingState)
                {
                    isMerging[j] = true;
                    if (j - 2 >= 0)
                        isMerging[j - 2] = true;
                    if (j - 1 >= 0)
                        isMerging[j - 1] = true;
                    if (j + 1 < length)
                        isMerging[j + 1] = true;
                    if (j + 2 < length)
                        isMerging[j + 2] = true;
                }
            }
            double avg1 = 0;
            int countOf1 = 0;
            double avg2 = 0;
            int countOf2 = 0;
            double avg3 = 0;
            double variance1 = 0;
            double variance2 = 0;
            double standardDeviation = 0;
            double diff = 0;
            double stdOutsideRingDiff0 = 0;
            int countOfDrops = 0;
            double maxDropHeight2 = 0;
            double avgDropHeight = 0;
            double maxDropStrength = 0;
            int theMaxDropIdx = 0;
            int countCnd = 0;
            int j2 = 0;
            double[] normFactor = new double[length];
            for (int i = 0; i < length; ++i)
            {
                // calculate left average (before) first
                countCnd = 0;
                avg1 = 0;
                // At i = 0 there is nothing before, so the first sample stands in and its count
                // stays 0, giving it no weight in avg3; the end case mirrors this with the last
                // sample.
                if (i == 0)
                {
                    avg1 = curve[0];
                }
                else
                {
                    for (j2 = i - halfSize; j2 < i; ++j2)
                    {
                        if (j2 >= 0)
                        {
                            countCnd++;
                            avg1 = avg1 + curve[j2];
                        }
                    }
                    avg1 = avg1 / countCnd;
                }
                countOf1 = countCnd;
                // calculate right average (after) second
                countCnd = 0;
                avg2 = 0;
                if (i == length - 1)
                {
                    avg2 = curve[length - 1];
                }
                else
                {
                    for (j2 = i + 1; j2 <= i + halfSize; ++j2)
                    {
                        if (j2 < length)
                        {
                            countCnd++;
                            avg2 = avg2 + curve[j2];
                        }
                    }
                    avg2 = avg2 / countCnd;
                }
                countOf2 = countCnd;
                // then calculate average of the two adjacent parts' averages
                countCnd = countOf1 + countOf2;
                // Pooled mean of both sides, weighted by their sample counts; the deviation below
                // is taken about it.
                avg3 = (avg1 * countOf1 + avg2 * countOf2) / countCnd;
                
                // Positive when intensity falls after i. For 10, 10, 10, 2, 2, 2, index 2 gives 10
                // - 2 = 8, as does index 3, and strict > keeps index 2.
                diff = avg1 - avg2;
                variance1 = 0;
                for (j2 = i - halfSize; j2 <= i + halfSize; ++j2)
                {
                    if (j2 >= 0 && j2 < length && j2 != i)
                    {
                        variance2 = curve[j2] - avg3;
                        variance1 = variance1 + variance2 * variance2;
                    }
                    
                }
                // Every index adds one deviation, so the divisor for the mean below is the curve
                // length.
                standardDeviation = Math.Sqrt(variance1 / countCnd);
                stdOutsideRingDiff0 += standardDeviation;
                ++countOfDrops;
                if (diff > maxDropHeight2)
                {
                    maxDropHeight2 = diff;
                    theMaxDropIdx = i;
                }
                normFactor[i] = diff;
            }

            // Mean deviation over all indices; slot 1 is the largest drop expressed in those
            // units, and slot 2 is the mean itself.
            double ratio = countOfDrops > 0 ? stdOutsideRingDiff0 / countOfDrops : 0;
            maxDropStrength = ratio == 0 ? 0 : maxDropHeight2 / ratio;


            avgDropHeight = ratio;

            if (ratio == 0)
            {
                for (int i = 0; i < length; ++i)
                {
                    normFactor[i] = 0;
                }
            }
            else
            {
                for (int i = 0; i < length; ++i)
                {
                    normFactor[i] = normFactor[i] / ratio;
                }
            }
            output[0] = maxDropHeight2;
            output[1] = maxDropStrength;
            output[2] = avgDropHeight;
            // get tau
            int exocyCnt = theMaxDropIdx - 15;
            int exocyCnt1 = theMaxDropIdx + 15;
            if (exocyCnt < 0) exocyCnt = 0;
            if (exocyCnt1 > length - 1) exocyCnt1 = length - 1;
            int exocyLenngh = exocyCnt1 - exocyCnt + 1;
            double[] exocyCur = new double[exocyLenngh];
            int exocyTmpI = 0;
            for (j2 = exocyCnt; j2 <= exocyCnt1; ++j2)
            {
                exocyCur[exocyTmpI++] = curve[j2];
            }
            bool isFitSucess = false;
            double[] param = new double[15];
            try
            {
                // Same fit as for peaks, on up to 31 samples around the largest drop. Only the
                // fitted drop is kept, clipped at 0, and a failed fit stores 0.
                exocytosisFitting(exocyCur, exocyLenngh, theMaxDropIdx - exocyCnt, 7, 20, 1, param);
                isFitSucess = true;
            }
            catch
            { }
            if (isFitSucess)
            {
                double tau = param[7] - param[8];
                output[3] = tau < 0 ? 0 : tau;
            }
            else
            {
                output[3] = 0;
            }
            
            // For type 1, slot 4 stays 0.
            if (type == 1)
            {
                return output;
            }
            // Companion window of ±7 around the drop: type 3 reads the center curve, and any other
            // type the boundary curve.
            int numCeil = theMaxDropIdx - halfSize;
            if (numCeil < 0) numCeil = 0;
            int numCeil2 = theMaxDropIdx + halfSize;
            if (numCeil2 > length - 1) numCeil2 = length - 1;
            double[] outVaTmp = new double[numCeil2 - numCeil + 1];
            int tmpLng2 = 0;
            int curMaxID = 0;
            double avgOUtVa = 0;
            double maxOUtVa = double.MinValue;
            for (int i = numCeil; i <= numCeil2; ++i)
            {
                outVaTmp[tmpLng2] = type == 3 ? traj[i].TrackPointMeanIntensity : traj[i].OutsideRingMeanIntensity;
                avgOUtVa += outVaTmp[tmpLng2];
                if (outVaTmp[tmpLng2] > maxOUtVa)
                {
                    maxOUtVa = outVaTmp[tmpLng2];
                    curMaxID = tmpLng2;
                }
                ++tmpLng2;
            }
            avg1 = (avgOUtVa - maxOUtVa) / (tmpLng2 - 1);
            variance1 = 0;
            for (int i = 0; i < outVaTmp.Length; ++i)
            {
                if (i != curMaxID)
                    variance1 += (outVaTmp[i] - avg1) * (outVaTmp[i] - avg1);
            }
            standardDeviation = Math.Sqrt(variance1 / (tmpLng2 - 1));
            // Unlike the peak helper, this divides the companion maximum itself, not its excess
            // over the mean, by the deviation; zero deviation stores 0.
            output[4] = standardDeviation == 0 ? 0 : maxOUtVa / standardDeviation;
            return output;
        }

        /// <summary>
        /// Diffusion coefficient from the mean squared displacement curve. It averages squared
        /// displacements for each frame lag, fits a line through the origin, and returns a quarter
        /// of the slope.
        /// </summary>
        public static double DiffusionConstant(SoftTrackingTrajectory traj)
        {
            int nPoints = traj.EndFrame - traj.StartFrame + 1;

            // A single point returns 0.
            if (nPoints == 1)
                return 0;


            if (nPoints == 2)
            {
                double sqDisplacement = (traj[0].XLoc - traj[1].XLoc) * (traj[0].XLoc - traj[1].XLoc) +
                                        (traj[0].YLoc - traj[1].YLoc) * (traj[0].YLoc - traj[1].YLoc);

                // Two points: the fourth root of the squared step, divided by 4; e.g. a step of
                // length 4 gives 2 / 4 = 0.5.
                return Math.Sqrt(Math.Sqrt(sqDisplacement)) / 4;
            }


            int MSD_Compensation = 0;

            SoftTrackPoint pt;

            // initialize internal Vectors
            double[] x = new double[nPoints * 2];

            int ind1 = 0;

            // X1 and Y1
            for (int i = 0; i < nPoints; i++)
            {
                pt = traj[i];

                x[ind1++] = pt.XLoc;
                x[ind1++] = pt.YLoc;
            }

            // The largest lag is three quarters of the point count, e.g. 20 points give lag 15.
            // Below 8 points, every lag up to n - 1 is used, e.g. 7 points give 6.
            int maxPoint = 3 * nPoints / 4;

            if (nPoints < 8)
                maxPoint = nPoints - 1;


            double[] meanSqDisplacement = new double[maxPoint + 1];
            double[] numberOfPoints = new double[maxPoint + 1];


            double msd = 0;
            double npts = 0;

            int ind2;

            // Positions are stored interleaved as x, y pairs, so a lag of offset shifts by 2 *
            // offset entries; each lag averages over n - offset pairs.
            for (int offset = 1; offset <= maxPoint; offset++)
            {
                msd = 0;
                npts = 0;
                int shift = 2 * offset;

                for (int i = offset; i < nPoints; i++)
                {
                    ind1 = 2 * i;

                    msd += ((x[ind1] - x[ind1 - shift]) * (x[ind1] - x[ind1 - shift]) +
                            (x[ind1 + 1] - x[ind1 - shift + 1]) * (x[ind1 + 1] - x[ind1 - shift + 1]));

                    npts++;
                }

                // Example with points (0,0), (1,0), (2,0): lag 1 averages 1 and 1 to give 1, and
                // lag 2 gives 4.
                meanSqDisplacement[offset] = msd / npts;
                numberOfPoints[offset] = npts;
            }


            // calculate actual messurement
            msd = 0;
            npts = 0;
            double slope;


            // MSD_Compensation is set to 0 above, so this branch is the one that runs.
            if (MSD_Compensation == 0)
            {
                for (int i = 1; i <= maxPoint; i++)
                {
                    msd += (double)i * i;
                    npts += meanSqDisplacement[i] * i;
                }

                // Least-squares slope through the origin: the sum of i · MSD(i) over the sum of
                // i². The example gives (1 + 8) / (1 + 4) = 1.8, and hence a coefficient of 0.45.
                slope = npts /= msd;
            }
            else if (MSD_Compensation == 1)
            {
                for (int i = 1; i <= maxPoint; i++)
                {
                    msd += numberOfPoints[i] * i * i;
                    npts += numberOfPoints[i] * meanSqDisplacement[i] * i;
                }

                slope = npts /= msd;
            }
            else if (MSD_Compensation == 2)
            {
                double mean_offset = 0;
                double mean_msd_step = 0;
                double stddev_offset2 = 0;
                double cov_msd_step_offset = 0;


                ind2 = 0;
                for (int i = 1; i <= maxPoint; i++)
                {
                    mean_offset += i;
                    mean_msd_step += meanSqDisplacement[i];
                    stddev_offset2 += (double)i * i;
                    cov_msd_step_offset += meanSqDisplacement[i] * i;
                    ind2++;
                }

                mean_offset /= ind2;
                mean_msd_step /= ind2;

                // Variation
                double stddev_offset =
                    (double)stddev_offset2 / ind2 - mean_offset * mean_offset;

                stddev_offset2 = stddev_offset;

                // Covariance
                stddev_offset =
                    (double)cov_msd_step_offset / ind2 - mean_offset * mean_msd_step;

                cov_msd_step_offset = stddev_offset;


                slope = cov_msd_step_offset / stddev_offset2;
            }
            else
            {
                double meanOffset = 0;
                double meanMsdStep = 0;
                double stdDevOffset2 = 0;
                double covMsdStepOffset = 0;

                int sumPoints = 0;

                ind2 = 0;

                for (int i = 1; i <= maxPoint; i++)
                {
                    sumPoints += (int)numberOfPoints[i];
                }



                for (int i = 1; i <= maxPoint; i++)
                {
                    meanOffset += numberOfPoints[i] * i;
                    meanMsdStep += numberOfPoints[i] * meanSqDisplacement[i];
                }

                meanOffset /= sumPoints;
                meanMsdStep /= sumPoints;


                for (int i = 1; i <= maxPoint; i++)
                {
                    stdDevOffset2 += numberOfPoints[i] * i * i;
                    covMsdStepOffset += numberOfPoints[i] * meanSqDisplacement[i] * i;
                }

                // variance
                double stdDevOffset = stdDevOffset2 / sumPoints - meanOffset * meanOffset;

                stdDevOffset2 = stdDevOffset;

                // covariance
                stdDevOffset = covMsdStepOffset / sumPoints - meanOffset * meanMsdStep;

                covMsdStepOffset = stdDevOffset;


                slope = covMsdStepOffset / stdDevOffset2;
            }


            double diffusionCoeff = slope / 4;

            return diffusionCoeff;
        }

        /// <summary>
        /// Fits a rise-and-decay model around a peak in value and writes 10 parameters: 0 peak
        /// index, 1 rise start, 2 and 3 rise baseline and amplitude, 4 rise time, 5 fall end index,
        /// 6 value there, 7 peak value, 8 fall baseline, 9 decay time. sizee and sizeeFall set the
        /// baseline windows before the rise and after the fall, and only samples above minThres
        /// enter those baselines.
        /// </summary>
        public static bool exocytosisFitting(double[] value, int lengg, int maxLocation, int sizee, int sizeeFall, double minThres, double[] param)
        {
            // Step 1: detect the exocytosis event
            double aa, bb, a1, s1, s2, dv;
            int maxLoc = maxLocation;
            double maxVal = value[maxLoc];
            // The peak is refined to the largest sample within two positions of maxLocation.
            for (int iFind = maxLocation - 2; iFind <= maxLocation + 2; iFind++)
            {
                if (iFind >= 0 && iFind < lengg && maxVal < value[iFind])
                {
                    maxVal = value[iFind];
                    maxLoc = iFind;
                }
            }
            
            if (maxLocation < 0)
            {
                maxVal = value[0];
                maxLoc = 0;
                for (int iFind = 1; iFind < lengg; iFind++)
                {
                    if (maxVal < value[iFind])
                    {
                        maxVal = value[iFind];
                        maxLoc = iFind;
                    }
                }
                double dv1 = value[maxLoc] - value[maxLoc + 1];
                double dv2 = value[maxLoc + 1] - value[maxLoc + 2];
                if (dv1 < 0.5 * dv2)
                    maxLoc++;
            }

            // Rise start search: min begins one sample before the peak and moves back while that
            // sample is still more than a quarter of the way from the baseline to the peak and the
            // curve keeps rising toward the peak. The baseline is recomputed from the sizee
            // samples before min at each step.
            int min = maxLoc - 1;
            double avgStart = 0;
            double cntStart = 0;

            for (int i = min - sizee; i < min; i++)
            {
                if (i >= 0 && i < lengg && value[i] > minThres)
                {
                    avgStart = avgStart + value[i];
                    ++cntStart;
                }
            }

            if (cntStart > 0)
                avgStart = avgStart / cntStart;

            int cond = 0;
            while (cond == 0 && min >= 0)
            {
                cond = 1;
                if (0.75 * (maxVal - avgStart) > maxVal - value[min] && value[min + 1] >= value[min])
                {
                    cond = 0;
                }
                min--;
                avgStart = 0;
                cntStart = 0;
                for (int i = min - sizee; i < min; i++)
                {
                    if (i >= 0 && i < lengg && value[i] > minThres)
                    {
                        avgStart += value[i];
                        ++cntStart;
                    }
                }

                if (cntStart > 0)
                    avgStart = avgStart / cntStart;
            }
            // Clamped so that min + 1 is a valid index, then pulled forward so the rise starts at
            // most 5 frames before the peak.
            if (min < -1) min = -1;

            if (maxLoc - 5 > min) min = maxLoc - 5;

            // Indices in param refer to positions in value, the fit window, not to frames of the
            // trajectory.
            param[0] = maxLoc;
            param[1] = min;

            // The rise rate a1 comes from a value bb between the start and the peak over the
            // distance dv; bb is raised to at least (avgStart + 3·aa) / 4.
            if (maxLoc - min > 2)
            {
                bb = value[min + 1];
                aa = value[maxLoc];

                dv = maxLoc - min;
                // An even distance takes the exact midpoint sample; an odd distance weights the
                // sample just after the midpoint three to one.
                if (dv % 2 == 0)
                    bb = value[(maxLoc + min) / 2];
                else
                    bb = (value[(maxLoc + min) / 2] + 3.0 * value[(maxLoc + min) / 2 + 1]) / 4.0;

                if (bb < (avgStart + 3.0 * aa) / 4.0)
                    bb = (avgStart + 3.0 * aa) / 4.0;

                a1 = 2.0 * Math.Log((bb - avgStart) / (aa - bb)) / Math.Log(2.718281828459044) / dv;
                s1 = avgStart;
                s2 = (bb - avgStart) * (bb - avgStart) / (2.0 * bb - avgStart - aa);
            }
            else if (maxLoc - min == 2)
            {
                bb = value[min + 1];
                aa = value[min + 2];
                if (bb < (avgStart + 3.0 * aa) / 4.0)
                    bb = (avgStart + 3.0 * aa) / 4.0;
                a1 = Math.Log((bb - avgStart) / (aa - bb)) / Math.Log(2.718281828459044);
                s1 = avgStart;
                s2 = (bb - avgStart) * (bb - avgStart) / (2.0 * bb - avgStart - aa);
            }
            else
            {
                // A rise of one frame: the baseline is the sample before the peak, or 0 at the
                // start, and bb is fixed three quarters of the way to the peak.
                avgStart = 0;
                if (min >= 0) avgStart = value[min];
                aa = value[min + 1];
                bb = (3.0 * aa + avgStart) / 4.0;
                a1 = Math.Log((bb - avgStart) / (aa - bb)) / Math.Log(2.718281828459044);
                a1 *= 2;
                s1 = avgStart;
                s2 = (bb - avgStart) * (bb - avgStart) / (2.0 * bb - avgStart - aa);
            }


            param[2] = s1;
            param[3] = s2;
            param[4] = 1.0 / a1;

            // The fall search starts three frames after the peak and advances while the sample is
            // still more than 2.5% of the way above the baseline of the next sizeeFall samples. It
            // stops sizeeFall + 2 frames before the end.
            min = maxLoc + 3;
            avgStart = 0;
            cntStart = 0;
            for (int i = min + 1; i <= min + sizeeFall; i++)
            {
                if (i >= 0 && i < lengg && value[i] > minThres)
                {
                    avgStart = avgStart + value[i];
                    ++cntStart;
                }
            }


            if (cntStart > 0)
                avgStart = avgStart / cntStart;

            while (min < lengg - sizeeFall - 2 && 0.975 * (maxVal - avgStart) > maxVal - value[min])
            {
                min++;

                avgStart = 0;
                cntStart = 0;
                for (int i = min + 1; i <= min + sizeeFall; i++)
                {
                    if (i >= 0 && i < lengg && value[i] > minThres)
                    {
                        avgStart = avgStart + value[i];
                        ++cntStart;
                    }
                }


                if (cntStart > 0)
                    avgStart = avgStart / cntStart;
            }

            double valueFallMin = 0;
            // valueFallMin is the lowest above-threshold sample after the fall end, starting from
            // the peak value. It stays 0 when min + sizeeFall / 2 lies past the curve or that
            // sample is negative.
            if (min + sizeeFall / 2 < lengg && value[min + sizeeFall / 2] >= 0)
            {
                valueFallMin = value[maxLoc];
                for (int i = min + 1; i < lengg; i++)
                {
                    if (value[i] > minThres && valueFallMin > value[i])
                    {
                        valueFallMin = value[i];
                    }
                }
            }


            param[5] = min;

            if (min >= lengg)
                param[6] = 0;
            else
                param[6] = value[min];

            // Initial decay estimate from the peak aa and the next two samples bb and cc. tmp and
            // mm bound the baseline, from half the fall-end value and valueFallMin up to the
            // fall-end value.
            aa = value[maxLoc];

            bb = 0;
            if (maxLoc + 1 < lengg)
                bb = value[maxLoc + 1];

            double cc = 0;
            if (maxLoc + 2 < lengg)
                cc = value[maxLoc + 2];

            double tmp = 0;
            double mm = 0;
            if (min < lengg)
            {
                tmp = 0.5 * value[min];
                mm = value[min];
            }

            if (tmp < valueFallMin) tmp = valueFallMin;

            if (mm < tmp) mm = tmp;

            if (bb - cc <= (aa - cc) / 8.0)
            {
                bb = (7 * cc + aa) / 8.0;
            }


            // Three-point baseline (aa·cc - bb²) / (aa + cc - 2·bb); e.g. 10, 6, 4 give 4 / 2 = 2
            // and, before clamping, a rate of ln(8 / 4) ≈ 0.69. bb is first raised so that its
            // distance from cc exceeds an eighth of aa - cc.
            avgStart = (aa * cc - bb * bb) / (aa + cc - 2.0 * bb);

            if (tmp > avgStart)
                avgStart = tmp;

            if (mm < avgStart)
                avgStart = mm;

            if (bb - avgStart <= (aa - avgStart) / 8.0)
            {
                bb = (7 * avgStart + aa) / 8.0;
            }

            // Rate from the ratio of the peak's and the next sample's distances to the baseline,
            // after bb has been raised so that the second distance exceeds an eighth of the first.
            a1 = Math.Log((aa - avgStart) / (bb - avgStart)) / Math.Log(2.718281828459044);

            int spacing = 2; // sizeFall2 and sizeFall3 share the following code
            // A slow estimate, with a1 · sizeeFall below 0.5, is redone once using samples two
            // frames apart, and the log is divided by 2.
            if (a1 * sizeeFall < 0.5 && spacing < 4)
            {
                bb = 0;
                if (maxLoc + spacing < lengg)
                    bb = value[maxLoc + spacing];

                cc = 0;
                if (maxLoc + 2 * spacing < lengg)
                    cc = value[maxLoc + 2 * spacing];

                if (bb - cc <= (aa - cc) / 8.0)
                    bb = (7 * cc + aa) / 8.0;

                avgStart = (aa * cc - bb * bb) / (aa + cc - 2.0 * bb);

                if (tmp > avgStart)
                    avgStart = tmp;
                if (mm < avgStart)
                    avgStart = mm;
                if (bb - avgStart <= (aa - avgStart) / 8.0)
                    bb = (7 * avgStart + aa) / 8.0;

                a1 = Math.Log((aa - avgStart) / (bb - avgStart)) / (Math.Log(2.718281828459044) * spacing);
                ++spacing;
            }

            int ceil = min;
            if (ceil > lengg - 1) ceil = lengg - 1;
            int iteNum = 0;

            // The 30 refinement rounds run only when at least two samples follow the peak;
            // otherwise the initial estimate is kept.
            if (maxLoc + 2 < lengg) iteNum = 30;


            for (int ite = 0; ite < iteNum; ite++)
            {
                double aa11 = 0, aa12 = 0;
                // Given the current rate, the baseline is the least-squares B in value ≈
                // aa·e^(-a1·t) + B·(1 - e^(-a1·t)), taken from the peak to the fall end and then
                // clamped to tmp..mm.
                for (int i = maxLoc; i <= Math.Min(min, value.Length - 1); i++)
                {
                    double val = 1 - Math.Exp(-a1 * (i - maxLoc));
                    aa11 = aa11 + val * val;
                    aa12 = aa12 + val * (value[i] - aa * (1 - val));
                }

                if (aa11 > 0)
                    avgStart = aa12 / aa11;
                else
                    avgStart = 0.0;

                if (tmp > avgStart)
                    avgStart = tmp;

                if (mm < avgStart)
                    avgStart = mm;

                // bisection iteration
                double bisecL = 0;
                // Bracket a root of g2Value in the rate: start at [0, a1] and step the interval by
                // a1 until the sign changes, at most 50 times.
                double bisecH = a1;
                double f1 = g2Value(value, maxLoc, ceil, aa, avgStart, bisecL);
                double f2 = g2Value(value, maxLoc, ceil, aa, avgStart, bisecH);

                int fCountt = 0;
                while (f1 * f2 > 0 && fCountt < 50)
                {
                    f1 = f2;
                    bisecL = bisecH;
                    bisecH += a1;
                    f2 = g2Value(value, maxLoc, ceil, aa, avgStart, bisecH);
                    ++fCountt;
                }

                // Bisection down to a width of 1e-4 runs only when the bracket was found in fewer
                // than 45 steps; otherwise a1 keeps its value for this round.
                if (fCountt < 45)
                {
                    while (Math.Abs(bisecH - bisecL) > 1e-4)
                    {
                        double cntrL = (bisecL + bisecH) / 2.0;
                        double f3 = g2Value(value, maxLoc, ceil, aa, avgStart, cntrL);

                        if (f1 * f3 <= 0)
                        {
                            bisecH = cntrL;
                            f2 = f3;
                        }
                        else
                        {
                            bisecL = cntrL;
                            f1 = f3;
                        }
                    }
                    a1 = (bisecL + bisecH) / 2.0;
                }

            }


            // Slot 9 is the decay time 1/a1, or double.MaxValue when a1 is NaN.
            param[7] = aa;
            param[8] = avgStart;
            param[9] = !Double.IsNaN(a1) ? (1 / a1) : Double.MaxValue;

            return true;
        }

        /// <summary>
        /// Average of t · e^(-dd·t) · (aa + bb·(1 - e^(-dd·t)) - value) over the samples from
        /// jStart to jEnd, with t counted from jStart.
        /// </summary>
        public static double g1Value(double[] value, int jStart, int jEnd, double aa, double bb, double dd)
        {
            double gg = 0;
            double cnt = 0;
            for (int j = jStart; j <= jEnd; j++)
            {
                double cftA = Math.Exp(-dd * (j - jStart));
                double t0 = (double)(j - jStart);
                gg = gg + aa * t0 * cftA + bb * t0 * cftA * (1 - cftA) - t0 * value[j] * cftA;
                cnt++;
            }
            gg = gg / cnt;
            return gg;
        }
        /// <summary>
        /// Average over jStart..jEnd of t · e^(-dd·t) · (e^(-dd·t) - y), where y is the sample
        /// normalised so that baseline bb maps to 0 and peak aa to 1. Up to a constant factor this
        /// is the derivative with respect to dd of the squared error between e^(-dd·t) and y, so
        /// its root is the least-squares decay rate.
        /// </summary>
        public static double g2Value(double[] value, int jStart, int jEnd, double aa, double bb, double dd)
        {
            double gg = 0;
            double cnt = 0;
            for (int j = jStart; j <= jEnd; j++)
            {
                double cftA = Math.Exp(-dd * (j - jStart));
                double t0 = (double)(j - jStart);
                gg = gg + t0 * cftA * (cftA - (value[j] - bb) / (aa - bb));
                cnt++;
            }
            gg = gg / cnt;
            return gg;
        }

        /// <summary>
        /// Rebuilds the fitted curve from exocytosisFitting's parameters: a constant baseline
        /// before the rise start, an exponential rise up to the peak index, and an exponential
        /// decay toward the fall baseline after it. Rise or decay times of 0.0001 or less make the
        /// exponent 0, so the rise part gives the baseline and the decay part gives the peak value.
        /// </summary>
        public static double[] getFittedCurve(int nFrame, double[] paramExo)
        {
            double[] output = new double[nFrame];
            for (int i = 0; i < nFrame; ++i)
            {
                if (i < paramExo[1])
                {
                    output[i] = paramExo[2];
                }
                else if (i <= paramExo[0])
                {
                    double expCor = 0;
                    if (paramExo[4] > 0.0001)
                        expCor = (i - paramExo[1]) / paramExo[4];
                    output[i] = paramExo[2] + paramExo[3] * (1 - Math.Exp(-expCor));
                }
                else
                {
                    double fvmCor = 0;
                    if (paramExo[9] > 0.0001)
                        fvmCor = (i - paramExo[0]) / paramExo[9];
                    output[i] = (paramExo[7] - paramExo[8]) * Math.Exp(-fvmCor) + paramExo[8];
                }
            }
            return output;
        }

        /// <summary>
        /// Looks for two change points in a 2-D path. At two smoothing scales it builds three
        /// distance signals per frame: the distance to the mean of preceding positions, the
        /// distance to a centered moving average, and the step length. Each signal is smoothed and
        /// turned into a later-minus-earlier difference. jResOut is a frame where these differences
        /// are strongly negative, and jStepOut is a later frame chosen the same way on the second
        /// scale; both stay -1 when no frame qualifies.
        /// </summary>
        private static bool movingAnalysisII(double[] xLoc, double[] yLoc, int numFrame1, int mvSize, int mvSizeC,
            int mvSizeS, int mvSizeSC, int jRes, int jStep, out int jResOut, out int jStepOut)
        {
            int ii, jj;
            double[] mea1 = new double[numFrame1];
            double[] mea2 = new double[numFrame1];
            double[] avg1000 = new double[numFrame1];
            double[] avg2000 = new double[numFrame1];
            double[] vec1 = new double[numFrame1];
            double[] vec2 = new double[numFrame1];
            double[] vec3 = new double[numFrame1];
            double[] vec4 = new double[numFrame1];
            double[] vec5 = new double[numFrame1];
            double[] vec6 = new double[numFrame1];
            double[] vec7 = new double[numFrame1];
            jResOut = -1;
            jStepOut = -1;

            mea1[0] = xLoc[0];
            mea2[0] = yLoc[0];
            for (ii = 0; ii < numFrame1; ++ii)
            {
                vec4[ii] = 0;
            }
            // Trailing mean of up to mvSize previous positions, excluding the current one; frame 0
            // uses itself, and frame 1 uses frame 0 alone.
            for (ii = 1; ii < mvSize; ++ii)
            {
                double currSumX = 0; double currSumY = 0; double countX = 0;
                for (jj = 0; jj < ii; ++jj)
                {
                    currSumX += xLoc[jj];
                    currSumY += yLoc[jj];
                    ++countX;
                }
                currSumX /= countX; currSumY /= countX;
                mea1[ii] = currSumX;
                mea2[ii] = currSumY;

            }
            for (ii = mvSize; ii < numFrame1; ++ii)
            {
                double currSumX = 0; double currSumY = 0; double countX = 0;
                for (jj = ii - mvSize; jj < ii; ++jj)
                {
                    currSumX += xLoc[jj];
                    currSumY += yLoc[jj];
                    ++countX;
                }
                currSumX /= countX; currSumY /= countX;
                mea1[ii] = currSumX;
                mea2[ii] = currSumY;
            }
            // Centered averages with half-width mvSizeC / 2, e.g. mvSizeC 5 gives ±2 frames.
            mvAverage(xLoc, numFrame1, mvSizeC, avg1000);
            mvAverage(yLoc, numFrame1, mvSizeC, avg2000);
            vec2[0] = (double)Math.Sqrt((xLoc[0] - mea1[0]) * (xLoc[0] - mea1[0]) + (yLoc[0] - mea2[0]) * (yLoc[0] - mea2[0]));
            vec3[0] = (double)Math.Sqrt((xLoc[0] - avg1000[0]) * (xLoc[0] - avg1000[0]) + (yLoc[0] - avg2000[0]) * (yLoc[0] - avg2000[0]));
            vec1[0] = 0;
            for (ii = 1; ii < numFrame1; ++ii)
            {
                vec2[ii] = (double)Math.Sqrt((xLoc[ii] - mea1[ii]) * (xLoc[ii] - mea1[ii]) + (yLoc[ii] - mea2[ii]) * (yLoc[ii] - mea2[ii]));
                vec3[ii] = (double)Math.Sqrt((xLoc[ii] - avg1000[ii]) * (xLoc[ii] - avg1000[ii]) + (yLoc[ii] - avg2000[ii]) * (yLoc[ii] - avg2000[ii]));
                vec1[ii] = (double)Math.Sqrt((xLoc[ii] - xLoc[ii - 1]) * (xLoc[ii] - xLoc[ii - 1]) + (yLoc[ii] - yLoc[ii - 1]) * (yLoc[ii] - yLoc[ii - 1]));
            }
            mvAverage(vec2, numFrame1, mvSizeC, vec6);
            mvAverage(vec3, numFrame1, mvSizeC, vec7);
            mvAverage(vec1, numFrame1, mvSizeC, vec5);
            mvAverage(vec2, numFrame1, mvSizeC, mea1);
            // Each distance signal is smoothed again, then replaced by the difference between the
            // smoothed values mvSizeC frames ahead and mvSizeC frames behind, through a window of
            // 2·mvSizeC + 1.
            mvBeforeMinusAfter(mea1, numFrame1, 2 * mvSizeC + 1, vec2);
            mvAverage(vec3, numFrame1, mvSizeC, mea1);
            mvBeforeMinusAfter(mea1, numFrame1, 2 * mvSizeC + 1, vec3);
            mvAverage(vec1, numFrame1, mvSizeC, mea1);
            mvBeforeMinusAfter(mea1, numFrame1, 2 * mvSizeC + 1, vec1);

            for (ii = 0; ii < numFrame1; ++ii)
            {
                mea1[ii] = (double)(Math.Abs(vec1[ii]) + Math.Abs(vec3[ii]));
            }
            int mvSizeCS = mvSizeSC / 2;
            mea1[0] = xLoc[0];
            mea2[0] = yLoc[0];
            // Second scale: the same three signals, using mvSizeS for the trailing mean and
            // mvSizeSC for the centered average and smoothing, stored in vec6, vec7 and vec5.
            for (ii = 1; ii < mvSizeS; ++ii)
            {
                double currSumX = 0; double currSumY = 0; double countX = 0;
                for (jj = 0; jj < ii; ++jj)
                {
                    currSumX += xLoc[jj];
                    currSumY += yLoc[jj];
                    ++countX;
                }
                currSumX /= countX; currSumY /= countX;
                mea1[ii] = currSumX;
                mea2[ii] = currSumY;

            }
            for (ii = mvSizeS; ii < numFrame1; ++ii)
            {
                double currSumX = 0; double currSumY = 0; double countX = 0;
                for (jj = ii - mvSizeS; jj < ii; ++jj)
                {
                    currSumX += xLoc[jj];
                    currSumY += yLoc[jj];
                    ++countX;
                }
                currSumX /= countX; currSumY /= countX;
                mea1[ii] = currSumX;
                mea2[ii] = currSumY;
            }

            mvAverage(xLoc, numFrame1, mvSizeSC, avg1000);
            mvAverage(yLoc, numFrame1, mvSizeSC, avg2000);
            vec6[0] = (double)Math.Sqrt((xLoc[0] - mea1[0]) * (xLoc[0] - mea1[0]) + (yLoc[0] - mea2[0]) * (yLoc[0] - mea2[0]));
            vec7[0] = (double)Math.Sqrt((xLoc[0] - avg1000[0]) * (xLoc[0] - avg1000[0]) + (yLoc[0] - avg2000[0]) * (yLoc[0] - avg2000[0]));
            vec5[0] = 0;
            for (ii = 1; ii < numFrame1; ++ii)
            {
                vec6[ii] = (double)Math.Sqrt((xLoc[ii] - mea1[ii]) * (xLoc[ii] - mea1[ii]) + (yLoc[ii] - mea2[ii]) * (yLoc[ii] - mea2[ii]));
                vec7[ii] = (double)Math.Sqrt((xLoc[ii] - avg1000[ii]) * (xLoc[ii] - avg1000[ii]) + (yLoc[ii] - avg2000[ii]) * (yLoc[ii] - avg2000[ii]));
                vec5[ii] = (double)Math.Sqrt((xLoc[ii] - xLoc[ii - 1]) * (xLoc[ii] - xLoc[ii - 1]) + (yLoc[ii] - yLoc[ii - 1]) * (yLoc[ii] - yLoc[ii - 1]));

            }
            double max000 = 0;

            mvAverage(vec6, numFrame1, mvSizeSC, mea1);
            mvBeforeMinusAfter(mea1, numFrame1, 2 * mvSizeSC + 1, vec6);
            mvAverage(vec7, numFrame1, mvSizeSC, mea1);
            mvBeforeMinusAfter(mea1, numFrame1, 2 * mvSizeSC + 1, vec7);
            mvAverage(vec5, numFrame1, mvSizeSC, mea1);
            mvBeforeMinusAfter(mea1, numFrame1, 2 * mvSizeSC + 1, vec5);
            for (ii = 0; ii < numFrame1; ++ii)
            {
                max000 = Math.Max(max000, vec2[ii]);
                max000 = Math.Max(max000, vec3[ii]);
                max000 = Math.Max(max000, vec1[ii]);
                max000 = Math.Max(max000, vec6[ii]);
                max000 = Math.Max(max000, vec7[ii]);
                max000 = Math.Max(max000, vec5[ii]);
            }
            if (jRes >= 0 && jRes < numFrame1)
            {
                vec4[jRes] = max000;
            }
            if (jStep >= 0 && jStep < numFrame1)
            {
                vec4[jStep] = max000;
            }
            double estim3 = 0;
            int indiceA1 = -1;
            double estimA1 = 0, estimA2 = 0;
            // First candidate: all three first-scale differences must be negative (the !(x >= 0)
            // form also admits NaN), with the trailing and step differences below the centered
            // one. The lowest 5·vec3 + 2·vec1 wins.
            for (ii = 0; ii < numFrame1; ++ii)
            {
                if (
                    !(vec1[ii] >= 0)
                    && !(vec2[ii] >= 0)
                    && !(vec3[ii] >= 0)
                    && !(vec2[ii] >= vec3[ii])
                    && !(vec1[ii] >= vec3[ii])
                   )
                {
                    double estimTmp = 5 * vec3[ii] + 2 * vec1[ii];
                    if (estimTmp < estim3)
                    {
                        estim3 = estimTmp;
                        indiceA1 = ii;
                        estimA1 = vec3[ii];
                        estimA2 = vec1[ii];
                    }
                }
            }
            // With no candidate, both outputs stay -1, yet the method still returns true.
            if (indiceA1 < 0)
                return true;
            // Later candidates, from five frames on, must reach at least 90% of the first
            // candidate's negative step or centered difference. The lowest centered difference
            // among them becomes jResOut, which defaults to the first candidate.
            estimA1 *= 0.9; estimA2 *= 0.9;
            estim3 = 0;
            int indiceB1 = indiceA1;
            for (ii = indiceA1 + 5; ii < numFrame1; ++ii)
            {
                if (
                    !(vec1[ii] >= 0)
                    && !(vec2[ii] >= 0)
                    && !(vec3[ii] >= 0)
                    && !(vec1[ii] >= vec3[ii])
                   )
                    if (vec1[ii] < estimA2 || vec3[ii] < estimA1)
                        if (estim3 > vec3[ii])
                        {
                            estim3 = vec3[ii];
                            indiceB1 = ii;
                        }
            }
            jResOut = indiceB1;
            estim3 = 0;
            estimA1 = 0;
            indiceB1 = jResOut + 4;
            int ijkTmp = Math.Min(jResOut + 21, numFrame1);
            int mNum4 = 0;
            // Second-scale search from 4 to 20 frames after jResOut. Once any second-scale
            // difference is non-negative, or vec7 reaches the current pick's step difference (0
            // before any pick), later all-negative frames compete on the lowest vec7. With no
            // pick, the result is jResOut + 4, clamped to the last frame.
            for (ii = jResOut + 4; ii < ijkTmp; ++ii)
            {
                if (
                    vec5[ii] >= 0
                    || vec6[ii] >= 0
                    || vec7[ii] >= estimA1
                   )
                    mNum4 = 1;
                if (
                    !(vec5[ii] >= 0)
                    && !(vec6[ii] >= 0)
                    && !(vec7[ii] >= 0)
                    && !(vec6[ii] >= vec7[ii])
                    && !(vec5[ii] >= vec7[ii])
                    && (estim3 > vec7[ii])
                    && (mNum4 == 1)
                   )
                {
                    estim3 = vec7[ii];
                    estimA1 = vec5[ii];
                    indiceB1 = ii;
                }
            }
            indiceB1 = Math.Min(indiceB1, numFrame1 - 1);
            estim3 = vec5[indiceB1];
            int numCeil = Math.Min(indiceB1 + 20, ijkTmp + 4);
            numCeil = Math.Min(numCeil, numFrame1);
            for (ii = indiceB1 + 4; ii < numCeil; ++ii)
            {
                if (!(vec5[ii] >= estim3))
                {
                    estim3 = vec5[ii];
                }
            }
            jStepOut = indiceB1;
            return true;
        }

        /// <summary>
        /// Difference over a window of aveSize: out[i] = in[i + h] - in[i - h], with h = aveSize /
        /// 2, using in[0] before the start and in[lengg - 1] past the end; e.g. h 3 gives out[5] =
        /// in[8] - in[2]. The leading loop reads in[i + h], so lengg must be at least 2h.
        /// </summary>
        private static bool mvBeforeMinusAfter(double[] inpArray, int lengg, int aveSize, double[] outArray)
        {
            int mvSizeC = aveSize / 2;


            for (int i = 0; i < mvSizeC; ++i)
            {
                outArray[i] = (inpArray[i + mvSizeC] - inpArray[0]);
            }
            for (int i = mvSizeC; i < lengg - mvSizeC; ++i)
            {
                outArray[i] = (inpArray[i + mvSizeC] - inpArray[i - mvSizeC]);
            }
            for (int i = lengg - mvSizeC; i < lengg; ++i)
            {
                outArray[i] = (inpArray[lengg - 1] - inpArray[i - mvSizeC]);
            }
            return true;
        }

        /// <summary>
        /// Centered moving average with half-width aveSize / 2, shrinking at both ends. For
        /// example, aveSize 5 gives out[0] = mean(in[0..2]), out[1] = mean(in[0..3]) and the mean
        /// of five in the middle; an even aveSize such as 4 also gives half-width 2.
        /// </summary>
        private static bool mvAverage(double[] inpArray, int lengg, int aveSize, double[] outArray)
        {
            int mvSizeC = aveSize / 2;
            for (int i = 0; i < mvSizeC; ++i)
            {
                double countF = 0;
                double sumF = 0;
                for (int j = 0; j <= i + mvSizeC; ++j)
                {
                    sumF += inpArray[j];
                    countF++;
                }
                sumF /= countF;
                outArray[i] = sumF;
            }
            for (int i = mvSizeC; i < lengg - mvSizeC; ++i)
            {
                double countF = 0;
                double sumF = 0;
                for (int j = i - mvSizeC; j <= i + mvSizeC; ++j)
                {
                    sumF += inpArray[j];
                    countF++;
                }
                sumF /= countF;
                outArray[i] = sumF;
            }
            for (int i = lengg - mvSizeC; i < lengg; ++i)
            {
                double countF = 0;
                double sumF = 0;
                for (int j = i - mvSizeC; j < lengg; ++j)
                {
                    sumF += inpArray[j];
                    countF++;
                }
                sumF /= countF;
                outArray[i] = sumF;
            }
            return true;
        }

        /// <summary>
        /// Derives a frame for the trajectory from the change points of its path: StartFrame plus
        /// jResOut from movingAnalysisII. It returns StartFrame when the trajectory has fewer than
        /// 20 frames or no change point is found.
        /// </summary>
        static double GetDockingTime(SoftTrackingTrajectory traj, int exocyTime)
        {
            double dockingTime = traj.StartFrame;

            int totalFrames = traj.EndFrame - traj.StartFrame + 1;

            if (totalFrames < 20)
                return dockingTime;

            double[] PathX = new double[totalFrames];
            double[] PathY = new double[totalFrames];

            int countPts = 0;
            SoftTrackPoint tmpPt = traj.FirstTrackPoint;
            // Positions are collected by following NextTrackPoint links from the first point,
            // stopping at a null link or after totalFrames points; unfilled entries stay 0.
            while (tmpPt != null && countPts < totalFrames)
            {
                PathX[countPts] = tmpPt.XLoc;
                PathY[countPts] = tmpPt.YLoc;
                ++countPts;
                tmpPt = tmpPt.NextTrackPoint;
            }

            // By argument order these become mvSize 5, mvSizeC 5, mvSizeS 3 and mvSizeSC 3, and
            // the last two values fill jRes and jStep.
            int regularN1 = 5;
            int regularN2 = 5;
            int velocityW1 = 3;
            int velocityW2 = 3;
            int maxLoc1 = 50;
            int maxLoc2 = 60;

            int jResOut = -1;
            int jStepOut = -1;

            if (movingAnalysisII(PathX, PathY, totalFrames, regularN1, regularN2, velocityW1,
                velocityW2, maxLoc1, maxLoc2, out jResOut, out jStepOut))
            {
                // jResOut is non-negative only when movingAnalysisII found a first candidate.
                if (jResOut >= 0)
                {
                    dockingTime = traj.StartFrame + jResOut;
                }
            }

            return dockingTime;
        }

        #endregion
    }

}
