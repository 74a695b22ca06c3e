/*
 * Lets a user mark spans on a recognition frame's time chart as want, don't-want or background
 * regions, learns a soft-matching model from those spans and the charted measurement series, and
 * scores fields with a learned recipe. Regions are kept per channel and mask in a Hashtable stored
 * under EventSoftMatchingTag, keyed by SoftMatchingRegionType, with a List<Range> as each value.
 * Toggling the FreehandRegion item hooks chart paint, click, selection and key handlers that draw,
 * select and delete those spans. OnSMEvent trains and then scores, aligning series with
 * padOffsetData. ApplyRecipe repeats only the scoring step, in batch, over the recipe's learned
 * measures.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVEventDetection.Recipes;
using ValbeVio.SVRecognition;
using ValbeVio.SVRecognition.SoftMatching;
using DravoNia.Imaging;
using DravoNia.Utility;
using Range=DravoNia.Utility.Range<double>;

namespace ValbeVio.SVEventDetection.EventSoftMatching
{
    [Module("Event Soft Matching")]
    public class EventSoftMatching : SVModule
    {
        internal static LogMessenger Msg = new LogMessenger("EventSoftMatching");
        public static String ModuleTag = "EventSoftMatching";
        /// <summary>
        /// Key for the per-channel/mask Hashtable of region lists, shared by the region editing,
        /// painting, click, delete and learning code below.
        /// </summary>
        public static String EventSoftMatchingTag = "EventSoftMatchingTag";
        /// <summary>
        /// Key under which ApplyRecipe stores each field's confidence array on the given channel
        /// and mask.
        /// </summary>
        public static String EventSoftMatchingOutputTag = "EventSoftMatchingOutputTag";

        public override string TreeViewIconsName
        {
            get { return "Brown"; }
        }

        /// <summary>
        /// This subscription is how the FreehandRegion toggle reaches toggleRegionMode, so region
        /// editing only works once an instance exists.
        /// </summary>
        public EventSoftMatching() : base()
        {
            ToolBarAndMenuManager.Instance.ToggleItemClicked += HandleToggleItemClicked;
        }

        /// <summary>
        /// Scores each field with an already learned recipe: it fetches every measure named in
        /// recipe.LearnedMeasures for the field's sample, aligns them on one frame axis, flattens
        /// them and calls EnhanceData. The score is stored as an SM_Confidence# series and as a tag
        /// object on channelIndex/maskIndex. Returns false at once for null fields or recipe, or
        /// when a field fails a range or recipe check. Otherwise the result tells whether the last
        /// non-null field had all its measures.
        /// </summary>
        public static bool ApplyRecipe(Field[] fields, int channelIndex, int maskIndex, 
            EventSoftMatchingRecipe recipe, ZTRange applyRange, IJobController controller)
        {
            if (fields == null || recipe == null) return false;

            var i = 0;
            ZTRange zTRange;
            // The job is sized to fields.Length, but Advance is only reached for fields that get
            // through scoring, so skipped fields leave progress short.
            using (var job = controller.StartJob(fields.Length, "Event soft-matching..."))
            {
                var success = true;
                foreach (var field in fields)
                {
                    if (field == null) continue;

                    success = true;
                    // The sample ID is the key that links this field to its series in DataManager,
                    // both for reading measures and for writing the score.
                    var sampleId = DataManager.Instance.AcquireSampleID(field);
                    var range = ZTRange.GetRange(field);
                    // applyRange narrows the field's own range. For example, a field spanning T
                    // 0..99 intersected with T 10..19 leaves a T extent of 10.
                    if (applyRange != null) range = range.GetIntersection(applyRange);
                    if (range.IsEmpty) return false;
                    // Only a single Z plane is accepted, so the data is handled as a time series
                    // along T.
                    if (range.Z.Extent != 1)
                    {
                        Msg.Error("The recipe {0} can only be applied to T dimension.");
                        return false;
                    }
                    if (range.T.Extent > 1 && range.Z.Extent > 1)
                    {
                        Msg.Error("The recipe {0} can only be applied to one dimension at a time.");
                        return false;
                    }
                    // With Z fixed at one plane, this rejects ranges with fewer than three time
                    // points. For example, a T extent of 2 fails here.
                    if (range.T.Extent < 3 && range.Z.Extent < 3)
                    {
                        Msg.Error("The specified Z/T range is too small.");
                        return false;
                    }
                    int len = range.T.Extent*range.Z.Extent;

                    var numMeas = recipe.LearnedMeasures.Count;
                    if (numMeas == 0)
                    {
                        Msg.Error("Recipe does not have any measurements specified.");
                        return false;
                    }
                    // allMeasures holds one row per learned measure. eachOffset holds each series'
                    // first frame, and minOffset, the smallest of these, is where the score series
                    // is placed.
                    var allMeasures = new double[numMeas][];
                    var eachOffset = new int[numMeas];
                    int minOffset = Int32.MaxValue;

                    i = 0;
                    for (; i < numMeas; i++)
                    {
                        var measureName = recipe.LearnedMeasures[i];
                        zTRange = null;
                        // The series' starting frame comes from the returned range's T.Min, and is
                        // 0 when no range comes back.
                        var measData = DataManager.Instance.GetSeries(measureName, sampleId, out zTRange);
                        // A missing or empty series stops reading further measures. success=false
                        // then skips scoring for this field, and the loop moves on to the next
                        // field.
                        if (measData == null || measData.Length == 0)
                        {
                            Msg.Error("The FOV {0} does not contain the required measurement {1}.",
                                field.Name, measureName);
                            success = false;
                            break;
                        }
                        allMeasures[i] = measData;
                        eachOffset[i] = zTRange != null ? zTRange.T.Min : 0;
                        if (eachOffset[i] < minOffset) minOffset = eachOffset[i];
                    }
                    if (success)
                    {
                        len = 0;
                        // Shifts each series right by its offset and pads every row to the
                        // furthest end, writing that common length into len. For example, offsets
                        // 2 and 0 with lengths 5 and 6 give len 7.
                        allMeasures = padOffsetData(allMeasures, eachOffset, 0, ref len);
                        if (allMeasures == null)
                        {
                            Msg.Error("Internal error encountered while processing {0}.", recipe.Name);
                            continue;
                        }

                        // The wrapper is given numMeas and len next to the flattened array so it
                        // can tell the rows apart again.
                        var data = allMeasures.Flatten();

                        // The nested job takes an equal share of overall progress per field, for
                        // example 0.25 each with four fields.
                        using (var subJob = controller.StartNestedJob(1.0 / fields.Length, "Reading..."))
                        {
                            // Get the confidence score using global recipe.
                            double[] score = null;
                            // On failure the error is shown and the loop continues with the next
                            // field, without advancing the job.
                            if(!SoftMatching_m.InteractiveSegWrapper.EnhanceData(data, numMeas, len, recipe, ref score))
                            {
                                MainForm.Error("Error during data softmatching operation.");
                                continue;
                            }

                            // Display the confidence score.
                            if (score != null)
                            {
                                // The score is registered as a series starting at frame minOffset
                                // and spanning score.Length frames, and the field is updated
                                // afterwards so views can refresh.
                                DataManager.Instance.AddSeries("SM_Confidence#", sampleId,
                                    DataManager.GetFrameRange(minOffset, score.Length), score, true);
                                ObjectManager.Instance.Update(field);
                                ImagingUtility.SetChannelMaskTagObject(field,
                                    channelIndex, maskIndex, EventSoftMatchingOutputTag, score, false);
                            }
                        }

                        // Advancing and then checking for abort lets cancellation take effect once
                        // per completed field.
                        job.Advance();

                        job.AbortThrow();
                    }
                }

                return success;
            }
        }

        /// <summary>
        /// The three menu handlers only differ in the region type they pass to
        /// AssignSelectedRegions.
        /// </summary>
        public void OnSMSetAsWant()
        {
            AssignSelectedRegions(SoftMatchingRegionType.Want);
        }

        public void OnSMSetAsDontWant()
        {
            AssignSelectedRegions(SoftMatchingRegionType.DontWant);
        }

        public void OnSMSetAsBackground()
        {
            AssignSelectedRegions(SoftMatchingRegionType.Background);
        }

        /// <summary>
        /// Takes the chart's current X selection and carves it out of every existing region list,
        /// so regions of different types do not overlap. It then appends the selection to the list
        /// for regionType, marks it selected and drops zero- or negative-width leftovers. Nothing
        /// happens unless the active MDI child is a RecognitionFrame with a chart and an active
        /// RegionTool.
        /// </summary>
        protected static void AssignSelectedRegions(SoftMatchingRegionType regionType)
        {
            var checkboxItem = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (checkboxItem == null) return;

            if (checkboxItem.TChart == null) return;
            var currenttool = checkboxItem.ActiveTool as RegionTool;
            if (currenttool == null) return;

            // The Hashtable is created on first use and stored back on the frame's active
            // channel/mask, so the paint, click and learn code all find the same instance later.
            var smHash = ImagingUtility.GetChannelMaskTagObject(checkboxItem.ActiveFov,
                checkboxItem.Viewer.ActiveChannelIndex, checkboxItem.Viewer.ActiveMaskIndex, EventSoftMatchingTag) as System.Collections.Hashtable;
            if (smHash == null)
            {
                smHash = new System.Collections.Hashtable();
                ImagingUtility.SetChannelMaskTagObject(checkboxItem.ActiveFov,
                    checkboxItem.Viewer.ActiveChannelIndex, checkboxItem.Viewer.ActiveMaskIndex, 
                    EventSoftMatchingTag, smHash, false);
            }

            // Ordering the ends with Min/Max makes a selection dragged right-to-left give the same
            // range as one dragged left-to-right.
            var rs = new Range(Math.Min(checkboxItem.TChart.CursorX.SelectionStart,
                checkboxItem.TChart.CursorX.SelectionEnd), Math.Max(checkboxItem.TChart.CursorX.SelectionStart,
                checkboxItem.TChart.CursorX.SelectionEnd));

            List<Range> rl = null;
            // erase forged/nowanted/background areas
            foreach (var key in smHash.Keys)
            {
                rl = smHash[key] as List<Range>;
                if (rl != null)
                {
                    var newlyAdded = new List<Range>();
                    foreach (var r in rl)
                    {
                        Range nr = null;
                        // Worked cases with rs=[20,30]: r=[10,50] splits into [10,20] and [30,50];
                        // r=[10,25] becomes [10,20]; r=[25,40] becomes [30,40]; r=[22,28] lies
                        // inside rs and is dropped. Any other r is kept as it is.
                        if (r.Contains(rs.Min) && r.Contains(rs.Max))
                        {
                            nr = new Range(r.Min, rs.Min);
                            newlyAdded.Add(nr);
                            nr = new Range(rs.Max, r.Max);
                        }
                        else if (r.Contains(rs.Min))
                        {
                            nr = new Range(r.Min, rs.Min);
                        }
                        else if (r.Contains(rs.Max))
                        {
                            nr = new Range(rs.Max, r.Max);
                        }
                        else if (rs.Contains(r.Min) && rs.Contains(r.Max))
                        {
                            continue;
                        }
                        // nr stays null when r neither holds an end of rs nor lies inside it, so
                        // the original range is kept.
                        newlyAdded.Add(nr != null ? nr : r);
                    }
                    // The list is emptied and refilled in place, so the Hashtable keeps referring
                    // to the same List object.
                    rl.Clear();
                    if (newlyAdded.Count > 0) rl.AddRange(newlyAdded);
                }
            }

            // The list for this region type is created the first time that type is assigned.
            rl = smHash[regionType] as List<Range>;
            if (rl == null)
            {
                rl = new List<Range>();
                smHash[regionType] = rl;
            }
            rl.Add(rs);
            // Storing the new range as selectedRange makes PrePaint outline it and lets
            // Delete/Backspace remove it.
            checkboxItem.TChart.RegionData["selectedRange"] = rs;

            // Trimming can leave a piece of zero width, such as [10,10] when a selection starts
            // exactly at an existing region's start. This pass removes such pieces from every
            // list.
            foreach (var key in smHash.Keys)
            {
                rl = smHash[key] as List<Range>;
                if (rl != null)
                {
                    var newlyAdded = new List<Range>();

                    foreach (var r in rl)
                    {
                        if (r.Max <= r.Min) continue;
                        newlyAdded.Add(r);
                    }

                    rl.Clear();
                    rl.AddRange(newlyAdded);
                }
            }

            // Clearing the cursor and recalculating the chart area forces a repaint, so PrePaint
            // draws the updated bands.
            checkboxItem.TChart.ClearCursor();
            checkboxItem.TChart.Chart.ChartAreas[0].ReCalc();
        }

        /// <summary>
        /// Trains a soft-matching recipe from the active frame's regions and charted measures, then
        /// scores the same data with it. In learn mode the recipe lives on the channel sub-recipe;
        /// otherwise a fresh one is used and discarded. All three region types must have at least
        /// one range, and at least one measure must be charted. In learn mode the field, its
        /// regions and copies of its measure series are also recorded in the recipe.
        /// </summary>
        public void OnSMEvent(BaseItem item)
        {
            // Clicks from anything other than a ButtonItem are ignored; the item is not used
            // otherwise.
            var clcikedItem = item as ButtonItem;
            if (clcikedItem == null) return;

            var frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

            if (frame == null || frame.ActiveFov == null) return;

            EventSoftMatchingRecipe esmRecipe = null;
            
            if (CoreModule.InLearnMode)
            {
                // In learn mode the sub-recipe's EventSMRecipe is created on demand, so the
                // training below writes into the recipe that is kept.
                var subRecipe = SVEventDetection.Instance.SelectEventDetectionChannelSubRecipe(frame, true);

                if (subRecipe.EventSMRecipe == null)
                {
                    subRecipe.EventSMRecipe = new EventSoftMatchingRecipe();
                }

                esmRecipe = subRecipe.EventSMRecipe;
            }

            if (esmRecipe == null)
            {
                esmRecipe = new EventSoftMatchingRecipe();
            }

            if (esmRecipe == null)
            {
                Msg.Error("Internal error: null esmRecipe.");
                return;
            }

            var smHash = ImagingUtility.GetChannelMaskTagObject(frame.ActiveFov,
                        frame.Viewer.ActiveChannelIndex, frame.Viewer.ActiveMaskIndex, EventSoftMatchingTag) as System.Collections.Hashtable;
            if (smHash == null)
            {
                Msg.Error("There're no softmatching regions defined for the selected channel/mask.");
                return;
            }

            // The Hashtable indexer yields null for a region type never assigned, which the check
            // below treats as missing.
            var witList = smHash[SoftMatchingRegionType.Want] as List<Range>;
            var ditList = smHash[SoftMatchingRegionType.DontWant] as List<Range>;
            var bgList = smHash[SoftMatchingRegionType.Background] as List<Range>;

            if (witList == null || witList.Count == 0 ||
                ditList == null || ditList.Count == 0 ||
                bgList == null || bgList.Count == 0)
            {
                Msg.Error("Not all required softmatching regions are defined for the selected channel/mask.");
                return;
            }
            var times = 0;
            // Each range becomes two ints, [min,max], in a flat array. Math.Round rounds halves to
            // even, so [12.5, 30.6] becomes 12 and 31, and [13.5, 20.0] becomes 14 and 20.
            var witArray = new int[witList.Count * 2];
            var ditArray = new int[ditList.Count * 2];
            var bgArray = new int[bgList.Count * 2];
            foreach (var r in witList)
            {
                witArray[times] = (int)Math.Round(r.Min);
                witArray[times + 1] = (int)Math.Round(r.Max);
                times = times + 2;
            }

            times = 0;
            foreach (var r in ditList)
            {
                ditArray[times] = (int)Math.Round(r.Min);
                ditArray[times + 1] = (int)Math.Round(r.Max);
                times = times + 2;
            }

            times = 0;
            foreach (var r in bgList)
            {
                bgArray[times] = (int)Math.Round(r.Min);
                bgArray[times + 1] = (int)Math.Round(r.Max);
                times = times + 2;
            }

            // The measures come from the chart's Y measures, already padded to one common length
            // by getDisplayedMeasurements.
            var meassures = getDisplayedMeasurements();
            if (meassures == null || meassures.Count == 0)
            {
                Msg.Error("Please select the measurements to be soft-matched.");
                return;
            }

            // times counts the rows actually filled. minOffset ends as the earliest starting frame
            // among the measures.
            var dataArray = new double[meassures.Count][];

            times = 0;
            int minOffset = Int32.MaxValue;

            foreach (var measure in meassures.Keys)
            {
                var info = meassures[measure];
                if (info == null || info.Length < 2) continue;
                
                minOffset = Math.Min(minOffset, (int) info[0]);
                dataArray[times] = (double[])info[1];
                times++;
            }

            // Every row has the same padded length, so dataArray[0].Length is the series length
            // passed to both wrapper calls. The region arrays are passed with their range counts,
            // which are half their array lengths.
            var inArray = dataArray.Flatten();


            //*******get Learning Confidence********
            if(!SoftMatching_m.InteractiveSegWrapper.LearnData(inArray, dataArray.GetLength(0), dataArray[0].Length, 
                witArray, witList.Count, ditArray, ditList.Count, bgArray, bgList.Count, esmRecipe))
            {
                MainForm.Error("Error during data softmatching operation.");
                return;
            }

            // conf receives the per-frame confidence from EnhanceData, run with the recipe just
            // trained on the same flattened data.
            double[] conf = null;

            //*******get Global Confidence********
            if(!SoftMatching_m.InteractiveSegWrapper.EnhanceData(inArray, dataArray.GetLength(0), dataArray[0].Length,
                (SoftMatching_m.FeatureLearnedDataWrapper)esmRecipe, ref conf))
            {
                MainForm.Error("Error during data softmatching operation.");
                return;
            }
            
            // Display the confidence score.
            if (conf != null)
            {
                // The confidence is registered on the active field's sample, starting at
                // minOffset, and the field is updated so charts can show the new series.
                DataManager.Instance.AddSeries("SM_Confidence#", DataManager.Instance.AcquireSampleID(frame.ActiveFov),
                DataManager.GetFrameRange(minOffset, conf.Length), conf, true);
                ObjectManager.Instance.Update(frame.ActiveFov);
            }

            if (CoreModule.InLearnMode)
            {
                // Measure names are collected in the dictionary's key order, so the recorded list
                // matches the order the data rows were built in.
                var measList = new List<string>();

                foreach (var meas in meassures.Keys)
                {
                    measList.Add(meas.Name);
                }

                // The same sub-recipe as above is fetched again, so the learned image is added to
                // the recipe that was just trained.
                var subRecipe = SVEventDetection.Instance.SelectEventDetectionChannelSubRecipe(frame, true);

                if (subRecipe.EventSMRecipe == null)
                {
                    subRecipe.EventSMRecipe = new EventSoftMatchingRecipe();
                }

                esmRecipe = subRecipe.EventSMRecipe;

                // AddLearnedImage returns a sample whose LearnedImage gets its own sample ID. Each
                // measure's padded series is copied under that ID, with a frame range built from
                // the measure's own offset and padded length.
                var smSample = esmRecipe.AddLearnedImage(frame.ActiveFov, witList, ditList, bgList, measList);
                var smSampleId = DataManager.Instance.AcquireSampleID(smSample.LearnedImage);
                foreach (var measure in meassures.Keys)
                {
                    var info = meassures[measure];
                    if (info == null || info.Length < 2) continue;
                    var dataArray1 = (double[])info[1];
                    var range = DataManager.GetFrameRange((int)info[0], dataArray1.Length);
                    DataManager.Instance.AddSeries(measure.Name, smSampleId, range, dataArray1, true);

                }
            }
        }


        /// <summary>
        /// Collects, for the active frame's chart, each Y measure that has a series for the active
        /// field's sample, together with that series' start frame. All series are then padded to a
        /// common length. Each value is an array of the offset (int) and the padded double[].
        /// Returns null without a frame, field or chart, and an empty dictionary when no Y measure
        /// has data.
        /// </summary>
        protected Dictionary<Measure, Object[]> getDisplayedMeasurements()
        {
            var frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

            if (frame == null || frame.ActiveFov == null || frame.TChart == null) return null;

            List<Measure> validYMeasures = new List<Measure>();
            var measData = new List<double[]>();
            var offsets = new List<int>();
            var sampleId = DataManager.Instance.AcquireSampleID(frame.ActiveFov);
            
            ZTRange zTRange = null;
            foreach (var measure in frame.TChart.YMeasures)
            {
                var data = DataManager.Instance.GetSeries(measure.Name, sampleId, out zTRange);
                if (data != null)
                {
                    validYMeasures.Add(measure);
                    measData.Add(data);
                    offsets.Add(zTRange == null ? 0 : zTRange.T.Min);
                }
            }

            var result = new Dictionary<Measure, Object[]>();

            int length = 0;
            // No null rows are added here, so padded row i matches validYMeasures[i] and
            // offsets[i].
            var padded = padOffsetData(measData.ToArray(), offsets.ToArray(), 0, ref length);

            for (var i = 0; i < padded.GetLength(0); i++)
            {
                var measure = validYMeasures[i];
                var info = new object[] {offsets[i], padded[i]};
                result[measure] = info;
            }

            return result;
        }

        /// <summary>
        /// Aligns series of different start frames and lengths into rows of one length, which is
        /// returned through length. The first pass finds the largest offset plus row length. The
        /// second fills each row with padValue before the offset, then the data shifted by the
        /// offset with NaN turned into padValue, then padValue to the end. Null rows are dropped
        /// and a missing offset counts as 0. Returns null only when rawData or offsets is null.
        /// </summary>
        protected static double[][] padOffsetData(double[][] rawData, int[] offsets, double padValue, ref int length)
        {
            if (rawData == null || offsets == null) return null;

            var i = 0;

            length = 0;
            for (i = 0; i < rawData.GetLength(0); i++)
            {
                if (rawData[i] == null) continue;

                var offset = i < offsets.Length ? offsets[i] : 0;
                // Example: rows [1,NaN,3] at offset 2 and [4,5] at offset 0 give length
                // max(5,2)=5. With padValue 0 the rows become [0,0,1,0,3] and [4,5,0,0,0].
                length = Math.Max(length, offset + rawData[i].Length);
            }

            var result = new List<double[]>();

            i = 0;

            foreach (var row in rawData)
            {
                if (row == null) continue;

                var offset = i < offsets.Length ? offsets[i] : 0;

                var nr = new double[length];

                var j = 0;

                for (j = 0; j < offset; j++)
                {
                    nr[j] = padValue;
                }

                for (j = 0; j < row.Length; j++)
                {
                    nr[j + offset] = Double.IsNaN(row[j]) ? padValue : row[j];
                }

                for (j = offset + row.Length; j < length; j++)
                {
                    nr[j] = padValue;

                }

                result.Add(nr);

                i++;
            }

            return result.ToArray();
        }


        /// <summary>
        /// Any change to the chart's X selection clears the RegionTool's own selection, so only the
        /// chart range is selected.
        /// </summary>
        void Chart_SelectionRangeChanged(object sender, Dundas.Charting.WinControl.CursorEventArgs e)
        {
            var checkboxItem = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (checkboxItem == null) return;
            var regionTool = checkboxItem.ActiveTool as RegionTool;
            if (regionTool != null)
            {
                regionTool.DeselectAll();
            }
        }

        /// <summary>
        /// Delete or Backspace removes the selected range from whichever region list holds it, then
        /// repaints. This handler is only attached while a click has found a region.
        /// </summary>
        void Chart_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                var frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                if (frame == null) return;
                if (frame.ActiveFov == null) return;

                Range region = frame.TChart.RegionData["selectedRange"] as Range;
                if (region == null) return;

                var hash = ImagingUtility.GetChannelMaskTagObject(frame.ActiveFov,
                        frame.Viewer.ActiveChannelIndex, frame.Viewer.ActiveMaskIndex, EventSoftMatchingTag) as System.Collections.Hashtable;
                if (hash == null) return;

                foreach (var key in hash.Keys)
                {
                    var mySMregionsList = hash[key] as List<Range>;
                    // List.Remove matches by Equals, so only a list holding a range equal to the
                    // selected one changes.
                    mySMregionsList.Remove(region);
                }

                frame.TChart.Chart.ChartAreas[0].ReCalc();

                
            }
        }

        /// <summary>
        /// Converts the click's pixel X to an axis value and selects the first stored range
        /// containing it, searching all region types. The chart is focused so key events reach it.
        /// KeyUp is attached when a range was found and detached otherwise, which makes deletion
        /// available only while something is selected.
        /// </summary>
        void Chart_MouseClick(object sender, MouseEventArgs e)
        {
            var chart = sender as Plot;
            if (chart == null) return;
            var checkboxItem = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (checkboxItem == null || checkboxItem.ActiveFov == null) return;

            var hash = ImagingUtility.GetChannelMaskTagObject(checkboxItem.ActiveFov,
                    checkboxItem.Viewer.ActiveChannelIndex, checkboxItem.Viewer.ActiveMaskIndex, EventSoftMatchingTag) as System.Collections.Hashtable;
            if (hash == null) return;

            double m = chart.AxisX.PixelPositionToValue(e.X);
            
            var found = false;

            // The old selection is cleared first, so a click outside every range leaves nothing
            // selected.
            chart.RegionData["selectedRange"] = null;

            foreach (var value in hash.Values)
            {
                var DitList = value as List<Range>;
                if (DitList != null)
                {
                    
                    foreach (Range region in DitList)
                    {
                        if (!(region == null))
                        {
                            if (region.Contains(m))
                            {
                                chart.RegionData["selectedRange"] = region;
                                found = true;
                                break;
                            }
                        }
                    }
                    if (found) break;
                }
            }

            checkboxItem.TChart.Focus();
            if (found)
                checkboxItem.TChart.Chart.KeyUp += Chart_KeyUp;
            else
                checkboxItem.TChart.Chart.KeyUp -= Chart_KeyUp; 

            checkboxItem.TChart.Chart.ChartAreas[0].ReCalc();
        }

        /// <summary>
        /// Repaints when the viewer's active mask changes, because the regions drawn come from the
        /// Hashtable of the newly active channel/mask.
        /// </summary>
        void frame_ActiveMaskIndexChanged(object sender, EventArgs e)
        {
            var frame = sender as FieldViewer;
            if (frame == null) return;
            var checkboxItem = frame.FindForm() as RecognitionFrame;
            if (checkboxItem == null || checkboxItem.TChart == null) return;

            checkboxItem.TChart.Chart.ChartAreas[0].ReCalc();
        }

        /// <summary>
        /// Draws each stored range as a filled vertical band from r.Min to r.Max across the plot
        /// height, coloured by region type, and outlines the selected range in black. Nothing is
        /// drawn unless a RegionTool is active and the active field has a region Hashtable.
        /// </summary>
        void Chart_PrePaint(object sender, Dundas.Charting.WinControl.ChartPaintEventArgs e)
        {
            var chartArea1 = sender as Dundas.Charting.WinControl.ChartArea;
            if (chartArea1 == null) return;
            var checkboxItem = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (checkboxItem == null || checkboxItem.ActiveFov == null) return;
            var smHash = ImagingUtility.GetChannelMaskTagObject(checkboxItem.ActiveFov,
                checkboxItem.Viewer.ActiveChannelIndex, checkboxItem.Viewer.ActiveMaskIndex, EventSoftMatchingTag) as System.Collections.Hashtable;
            if (smHash == null) return;

            var currenttool = checkboxItem.ActiveTool as RegionTool;
            if (currenttool == null) return;

            var g = e.ChartGraphics;
            //drawn on top the canvas.

            Range region = checkboxItem.TChart.RegionData["selectedRange"] as Range;

            foreach (var key in smHash.Keys)
            {
                var list = smHash[key] as List<Range>;
                if (list != null)
                {
                    
                    foreach (var r in list)
                    {
                        var rect = new System.Drawing.RectangleF();
                        var tempLineLeft = chartArea1.AxisX.ValueToPixelPosition(r.Min);
                        var tempLineRight = chartArea1.AxisX.ValueToPixelPosition(r.Max);
                        // Screen Y grows downward, so the pixel for the axis maximum is the top.
                        // That makes tempBottom - tempTop the band height, and the band spans the
                        // whole plot area.
                        var tempBottom = chartArea1.AxisY.ValueToPixelPosition(chartArea1.AxisY.Minimum);
                        var tempTop = chartArea1.AxisY.ValueToPixelPosition(chartArea1.AxisY.Maximum);
                        rect.X = (float)tempLineLeft;
                        rect.Y = (float)tempTop;
                        rect.Width = (float)(tempLineRight - tempLineLeft);
                        rect.Height = (float)(tempBottom - tempTop);
                        // The region type's enum value indexes SoftMatching.RegionColors, so each
                        // type is drawn in its own colour.
                        g.Graphics.FillRectangle(new System.Drawing.SolidBrush(SoftMatching.RegionColors[(int)key]), rect);

                        if (region != null && r.Equals(region))
                        {
                            g.Graphics.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.Black),
                                rect.X, rect.Y, rect.Width, rect.Height);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the FreehandRegion toggle is handled here; its Checked state decides whether region
        /// editing is switched on or off.
        /// </summary>
        protected void HandleToggleItemClicked(object sender, EventArgs e)
        {
            var item = sender as ButtonItem;
            if (item == null) return;
            var itemName = ToolBarAndMenuManager.Instance.GetItemBaseName(item);

            if (itemName == "FreehandRegion")
            {
                toggleRegionMode(item.Checked);
            }
        }

        /// <summary>
        /// Enabling sets X-range selection on the chart and hooks the paint, click, selection and
        /// mask-change handlers. It also hides the chart's own selection colour and leaves the
        /// selection in place, so AssignSelectedRegions can read its start and end. Disabling
        /// undoes each hook and restores the defaults. The hooks bind to whichever frame is active
        /// at the time, so switching off must happen on that same frame.
        /// </summary>
        private void toggleRegionMode(bool enabled)
        {
            var frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

            if (frame == null) return;

            if (frame.TChart == null) return;

            if (enabled)
            {
                frame.TChart.CursorEffect = CursorEffects.SelectX;
                frame.TChart.Chart.PrePaint += Chart_PrePaint;
                frame.TChart.MouseClick += Chart_MouseClick;
                frame.TChart.Chart.SelectionRangeChanged += Chart_SelectionRangeChanged;
                frame.Viewer.ActiveMaskIndexChanged += frame_ActiveMaskIndexChanged;
                frame.TChart.SelectedColor = System.Drawing.Color.Empty;
                frame.TChart.ClearCursorAfterSelection = false;
            }
            else
            {
                frame.TChart.CursorEffect = CursorEffects.None;
                frame.TChart.Chart.PrePaint -= Chart_PrePaint;
                frame.TChart.MouseClick -= Chart_MouseClick;
                frame.TChart.Chart.SelectionRangeChanged -= Chart_SelectionRangeChanged;
                frame.Viewer.ActiveMaskIndexChanged -= frame_ActiveMaskIndexChanged;
                frame.TChart.SelectedColor = Plot.DefaultSelectedColor;
                frame.TChart.ClearCursorAfterSelection = true;
            }

            frame.TChart.Chart.ChartAreas[0].ReCalc();
        }
    }
}
