/*
 * Reads measurements from Excel workbooks through Syncfusion XlsIO and stores them in the
 * DataManager for the objects and tracks of one field of view. Each import first maps the field's
 * objects or trajectories to sample IDs and asks the DataManager which measures it already holds.
 * It then walks every worksheet under a progress dialog, skipping any sheet whose measure name,
 * with units removed, is already known. GetDistanceUnit reads the units written in a measure name,
 * such as 'Area (µm²)', and DecodeDegree combines their degrees, so each value can be scaled with
 * the viewer's XY and time scales. The unit lists and the unit-stripping regex are built lazily
 * from the DistanceUnit and TimeUnit enums and kept in static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Syncfusion.XlsIO;
using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Utility.IO;
using DravoNia.Utility.Job;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.MainGUI.Utility {

    public static class MeasurementImportUtil {
        private static LogMessenger Msg = new LogMessenger("MeasurementImportUtil");

        /// <summary>
        /// Cached list of distance abbreviations joined by '|'; the empty string marks it as not
        /// built yet.
        /// </summary>
        private static string distanceUnitList = "";
        public static string DistanceUnitList {
            get {
                // Built on first access: each DistanceUnit with a non-empty abbreviation is
                // appended with a '|' after it, then the trailing '|' is removed, giving an
                // alternation like 'a|b|c' for RemoveMeasuresRegex.
                if (distanceUnitList == "") {
                    StringBuilder sb = new StringBuilder();
                    foreach (DistanceUnit unit in Enum.GetValues(typeof(DistanceUnit))) {
                        string unitString = FourRes.Abbreviate(unit);
                        if (unitString != "") {
                            sb.Append(unitString);
                            sb.Append("|");
                        }
                    }
                    sb.Remove(sb.Length - 1, 1);
                    distanceUnitList = sb.ToString();
                }
                return distanceUnitList;
            }
        }

        private static string timeUnitList = "";
        public static string TimeUnitList {
            get {
                // Built the same way as DistanceUnitList, but from the TimeUnit enum.
                if (timeUnitList == "") {
                    StringBuilder sb = new StringBuilder();
                    foreach (TimeUnit unit in Enum.GetValues(typeof(TimeUnit))) {
                        string unitString = FourRes.Abbreviate(unit);
                        if (unitString != "") {
                            sb.Append(unitString);
                            sb.Append("|");
                        }
                    }
                    sb.Remove(sb.Length - 1, 1); // remove trailing '|'
                    timeUnitList = sb.ToString();
                }
                return timeUnitList;
            }
        }


        public static string removeMeasuresRegex = "";
        public static string RemoveMeasuresRegex {
            get {
                // The pattern matches a space, '(' and one of the distance abbreviations, then
                // greedily everything up to the last ')'. Only distance units are listed, so a
                // parenthesis that starts with a time unit is not matched.
                if (removeMeasuresRegex == "") {
                    removeMeasuresRegex = string.Format(" \\(({0}).*\\)", DistanceUnitList);
                }
                return removeMeasuresRegex;
            }
        }

        /// <param name="path">The path to file containing measurements</param>
        public static void ImportObjectMeasurements(string path, Field fov, RecognitionFrame rf) {
            // A new ExcelEngine is created for each import, and UseNativeStorage is turned off
            // before any workbook is opened.
            ExcelEngine excelEngine = new ExcelEngine();
            IApplication application = excelEngine.Excel;
            application.UseNativeStorage = false;

            // FileShare.ReadWrite lets the file open even while another process has it open for
            // writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                IWorkbook workbook = application.Workbooks.Open(stream);
                IWorksheets worksheets = workbook.Worksheets;
                //This dictionary serves to quickly look up the objID given its fov name (which includes both fov and channel info) and its frameNumber
                Dictionary<Tuple<string, int>, int> nameTimeframeToSampleID = HashFOVObjects(fov);
                // determine which measures the DataManager already has; those are skipped
                string[] measNames = DataManager.Instance.GetAllMeasures(nameTimeframeToSampleID.Values.ToArray(), false);
                
                // The progress job has one step per worksheet, advanced at the start of each
                // sheet, including sheets that are skipped afterwards.
                var progJob = new ProgressJobController();
                GlobalOperations.CreateAndLinkProgressDialog(progJob, 1, 1, "Importing Measurements");
                using (IJob job = progJob.StartJob(workbook.Worksheets.Count, "Processing Sheets")) {
                    foreach (IWorksheet worksheet in worksheets) {
                        job.Advance();

                        int tStart = 0; int tEnd = 0;

                        string measName = "";
                        // Sheets are expected to be named like 'Speed_T0-T9'. Only the T range is
                        // taken from the tab name; a sheet whose name does not parse is logged and
                        // skipped.
                        if(!ParseNameAndTimeframe(worksheet.Name, out measName, out tStart, out tEnd)) {
                            Msg.Log(Level.Warn, "Failed to parse input tab '{0}", worksheet.Name);
                            continue;
                        }
                        
                        // The measurement name with its units comes from cell A1 and replaces the
                        // name parsed from the tab.
                        measName = worksheet.GetText(1, 1);
                        string nakedName = RemoveUnitFromName(measName); //remove units from the measure name (nakedName should be 'Area' for example)
                        if (ArrayUtil.Contains(measNames, nakedName))
                            continue;

                        // Look for name of cell (column 1) starting with the 3d data row
                        int rowToCheck = 3;
                        string objName = worksheet.GetText(rowToCheck, 1);
                        // Rows are read until column A is empty. Each row is one object, with its
                        // values for tStart to tEnd in the columns from B onward.
                        while(!string.IsNullOrEmpty(objName)) {
                            ParseAndAddObjectRow(nameTimeframeToSampleID, worksheet, objName, measName, rowToCheck, tStart, tEnd, rf.ViewerVM.XYUnit, rf.ViewerVM.XYUnitScale, rf.ViewerVM.TimeUnitScale);
                            rowToCheck++;
                            objName = worksheet.GetText(rowToCheck, 1);
                        }
                    }

                    workbook.Close();
                }
            }
        }
       
        // Remove unit and degree from name of measurement
        // eg. "Area (µm²)" -> "Area"
        public static string RemoveUnitFromName(string measure) {
            // Strips a parenthesised suffix that starts with a distance unit, up to the last ')'.
            // A name without such a suffix comes back unchanged, so the result can serve as the
            // unit-free measure key.
            return Regex.Replace(measure, RemoveMeasuresRegex, "");
        }
        
        /// <summary>
        /// Returns the distance unit of the numerator, and gives the numerator degree, the
        /// denominator degree and the time unit as out values. The unit part is whatever is left
        /// after the bare name is removed, with parentheses turned into spaces. Text from 'per' or
        /// '/' onward is the denominator.
        /// </summary>
        public static DistanceUnit GetDistanceUnit(string measure, out Degree numeratorDeg, out Degree denomDeg, out TimeUnit timeUnit) {
            //init out params
            timeUnit = TimeUnit.none;
            numeratorDeg = Degree.zero;
            denomDeg = Degree.zero;
            DistanceUnit distanceUnit = DistanceUnit.none;

            string name = RemoveUnitFromName(measure);
            // Example, assuming 'µm' is a distance abbreviation: 'Area (µm²)' gives name 'Area'
            // and slash ' (µm²)', which becomes '  µm² '. With no 'per' or '/', the numerator is
            // trimmed to 'µm²' and timeSlashDistance is left as three spaces.
            string slash = measure.Replace(name, "");

            string numerator = "";
            string timeSlashDistance = "";
            string den = "";
            string deg = "";

            slash = slash.Replace(')', ' ');
            slash = slash.Replace('(', ' ');
            // Cuts off the denominator; for example '  µm per s ' leaves '  µm ' as the numerator.
            numerator = Regex.Replace(slash, "(per|\\/|px per).*", ""); ;

            // A numerator of one character or less is treated as absent, and the whole unit part
            // is then searched for a time unit.
            if (numerator.Length > 1) {
                numerator = numerator.Replace(" ", "");
                timeSlashDistance = slash.Replace(numerator, "");
            } else {
                timeSlashDistance = slash;
            }

            if (numerator.Length > 1) {
                int lenStr = 0;
                // The longest abbreviation found in the numerator wins, so a unit is not mistaken
                // for a shorter one it contains. Empty abbreviations never win, because a match
                // must be longer than the best so far, which starts at 0.
                foreach (DistanceUnit durguDistanceUnit in Enum.GetValues(typeof(DistanceUnit))) {
                    string str = FourRes.Abbreviate(durguDistanceUnit);
                    if (numerator.Contains(str) && str.Length > lenStr) {
                        distanceUnit = durguDistanceUnit;
                        lenStr = str.Length;
                        den = str;
                    }
                }
            }
            // Time units are matched the same way, longest first, in the text that remains after
            // the numerator.
            if (timeSlashDistance.Length > 1) {
                int lenStr = 0;
                foreach (TimeUnit durguTimeUnit in Enum.GetValues(typeof(TimeUnit))) {
                    string str = FourRes.Abbreviate(durguTimeUnit);
                    if (timeSlashDistance.Contains(str) && str.Length > lenStr) {
                        timeUnit = durguTimeUnit;
                        lenStr = str.Length;
                        deg = str;
                    }
                }
            }

            // A numerator degree is looked for only when a distance unit matched. The first
            // DegreeChars entry found decides it, so 'µm²' yields squared.
            if (den.Length > 0) {
                for (int i = 0; i < DegreeChars.Length; i++) {
                    if (numerator.Contains(DegreeChars[i])) {
                        numeratorDeg = DegreeCharVals[i];
                        break;
                    }
                }
            }
            // The denominator degree comes from the remaining text, for example '²' in 's²' gives
            // squared.
            if (timeSlashDistance.Length > 0) {
                for (int i = 0; i < DegreeChars.Length; i++) {
                    if (timeSlashDistance.Contains(DegreeChars[i])) {
                        denomDeg = DegreeCharVals[i];
                            break;
                    }
                }
            }
            // A matched unit with no degree character counts as the first power; without a unit,
            // the degree stays zero.
            if (distanceUnit != DistanceUnit.none && numeratorDeg == Degree.zero) {
                numeratorDeg = Degree.one;
            }
            if (timeUnit != TimeUnit.none && denomDeg == Degree.zero) {
                denomDeg = Degree.one;
            }
            return distanceUnit;
        }

        /// <param name="path">The path to file containing measurements</param>
        public static void ImportTrackMeasurements(string path, Field fov, RecognitionFrame rf) {
            ExcelEngine excelEngine = new ExcelEngine();
            IApplication application = excelEngine.Excel;
            application.UseNativeStorage = false;

            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                IWorkbook workbook = application.Workbooks.Open(stream);
                IWorksheets worksheets = workbook.Worksheets;
                // This dictionary serves to quickly look up the objID given its Name (fov AND channel info AND track id AND frame)
                Dictionary<string, int> trackHash = HashFOVTracksObjects(fov);
                // determine which measures the DataManager already has; those are skipped
                string[] measNames = DataManager.Instance.GetAllMeasures(trackHash.Values.ToArray(), false);

                var progJob = new ProgressJobController();
                GlobalOperations.CreateAndLinkProgressDialog(progJob, 1, 1, "Importing Track Measurements");
                using (IJob job = progJob.StartJob(workbook.Worksheets.Count, "Processing Sheets")) {
                    foreach (IWorksheet worksheet in worksheets) {
                        job.Advance();

                        // The header cells decide the layout. If A1 starts with 'Time' or B1 is
                        // 'Frame', each track has a column of values per frame; any other
                        // non-empty A1 means one value per track. An empty A1 is logged and the
                        // sheet is skipped.
                        string s = worksheet.GetText(1, 1);
                        string s2 = worksheet.GetText(1, 2);
                        if (String.IsNullOrEmpty(s)) {
                            Msg.Log(Level.Warn, "Failed to parse input tab '{0}", worksheet.Name);
                        } else if (s.StartsWith("Time") || s2 == "Frame") {
                            ParseAndAddTrackPointMeasures(trackHash, worksheet, measNames, rf.ViewerVM.XYUnit, rf.ViewerVM.XYUnitScale, rf.ViewerVM.TimeUnitScale);
                        } else {
                            ParseAndAddTrackMeasures(trackHash, worksheet, measNames, rf.ViewerVM.XYUnit, rf.ViewerVM.XYUnitScale, rf.ViewerVM.TimeUnitScale);
                        }
                    }
                }

                workbook.Close();
            }
        }

        /// <summary>
        /// Imports a per-frame measure. The sheet name holds the measure name and units, row 1
        /// holds track names from column B on, and column A holds frame numbers from row 2 down.
        /// Tracks not found in trackHash are logged and skipped.
        /// </summary>
        public static void ParseAndAddTrackPointMeasures(Dictionary<string, int> trackHash, IWorksheet ws, string[] sheetNamesToIgnore, DistanceUnit baseDistanceUnit, double baseScaleBy, double timeScaleBy) {

            // Get name from ws
            Degree numeratorSlashDistanceDegree = Degree.zero;
            Degree denominatorSlashTimeDegree = Degree.zero;
            TimeUnit timespan = TimeUnit.none;
            string name = RemoveUnitFromName(ws.Name);

            // Ignore measures the DataManager already has or doesn't need
            if (ArrayUtil.Contains(sheetNamesToIgnore, name))
                return;

            GetDistanceUnit(ws.Name, out numeratorSlashDistanceDegree, out denominatorSlashTimeDegree, out timespan);

            // Frames are taken as consecutive: only A2 is read as a frame number, and lastT counts
            // the numeric cells below it. Example: A2 = 5, numbers in A3 to A6 and A7 empty give
            // lastT 9 and numTimes 5, read from rows 2 to 6.
            int firstT = (int)ws.GetNumber(2, 1);
            int lastT = firstT;
            int currentRow = 3;
            // The count stops at the first row whose column A cell gives NaN from GetNumber.
            while (!double.IsNaN(ws.GetNumber(currentRow, 1))) {
                currentRow++;
                lastT++;
            }
            int numTimes = lastT - firstT + 1;

            ZTRange ztRange = new DravoNia.Imaging.ZTRange(firstT, lastT);

            DegreeCombo dc = DecodeDegree(numeratorSlashDistanceDegree, denominatorSlashTimeDegree);

            // Start getting numbers at B1
            int currentColumn = 2;
            string trackIndex = ws.GetText(1, currentColumn);

            // import this measurement until trackIndex doesn't exist
            while (!string.IsNullOrEmpty(trackIndex)) {
                int objID;
                if (trackHash.TryGetValue(trackIndex, out objID)) {
                    // import value at each timeframe
                    double[] vals = new double[numTimes];
                    for (int i = 0; i < vals.Length; i++) {
                        double val = ws.GetNumber(i + 2, currentColumn);
                        val = ScaleConverter.Scale(val, baseScaleBy, timeScaleBy, dc, true);
                        vals[i] = val;
                    }

                    // Each track's column becomes one series over ztRange, tagged with the decoded
                    // degree.
                    DravoNia.Imaging.DataManager.Instance.AddSeries(name, objID, ztRange, vals, true).Degree = dc;
                } else {
                    Msg.Warning("Could not import {0}", trackIndex);
                }

                currentColumn++;
                trackIndex = ws.GetText(1, currentColumn);
            }
        }

        /// <summary>
        /// Imports one value per track: row 1 holds track names from column A on, and row 2 holds
        /// each track's value. Tracks not found in trackHash are skipped without a log entry.
        /// </summary>
        public static void ParseAndAddTrackMeasures(Dictionary<string, int> trackHash, IWorksheet ws, string[] sheetNamesToIgnore, DistanceUnit baseDistanceUnit, double baseScaleBy, double timeScaleBy) {

            // Get name from ws
            string name = Regex.Replace(ws.Name, "\\(.* of .*\\)", "");
            // A parenthesised part containing ' of ' is dropped first, so only the unit suffix is
            // left for GetDistanceUnit; the unit-free name becomes the stat key.
            string naked = RemoveUnitFromName(name);

            // Ignore measures the DataManager already has or doesn't need
            if (ArrayUtil.Contains(sheetNamesToIgnore, naked))
                return;

            //import meas vals for each entry, and also convert it to base units
            TimeUnit timespan = TimeUnit.none;

            Degree numeratorSlashDistanceDegree = Degree.zero;
            Degree denominatorSlashTimeDegree = Degree.zero;
            GetDistanceUnit(name, out numeratorSlashDistanceDegree, out denominatorSlashTimeDegree, out timespan);
            DegreeCombo dc = DecodeDegree(numeratorSlashDistanceDegree, denominatorSlashTimeDegree);

            // Start getting numbers at A1
            int currentColumn = 1;
            string trackIndex = ws.GetText(1, currentColumn);

            // import this measurement until trackIndex doesn't exist
            while (!string.IsNullOrEmpty(trackIndex)) {
                int objID;
                if (trackHash.TryGetValue(trackIndex, out objID)) {
                    double val = ws.GetNumber(2, currentColumn);
                    val = ScaleConverter.Scale(val, baseScaleBy, timeScaleBy, dc, true);

                    DravoNia.Imaging.DataManager.Instance.AddStat(naked, objID, val).Degree = dc;
                }

                currentColumn++;
                trackIndex = ws.GetText(1, currentColumn);
            }
        }

        

        /// <summary>
        /// Maps each trajectory name to its sample ID. Dictionary.Add throws ArgumentException if
        /// two trajectories share a name.
        /// </summary>
        public static Dictionary<string, int> HashFOVTracksObjects(Field fov) {
            Dictionary<string, int> nameToObjIdDict = new Dictionary<string, int>();
            HashSet<Feature> trajectories = fov.GetTrajectories();
            foreach (var trajectory in trajectories) {
                Feature traj = (Feature)trajectory;
                nameToObjIdDict.Add(traj.Name, traj.SampleID);
            }
            return nameToObjIdDict;
        }

        /// <summary>
        /// Keys pair the object name with frame T, and values are sample IDs from the DataManager.
        /// When objects share both name and frame, only the first is kept.
        /// </summary>
        public static Dictionary<Tuple<string, int>, int> HashFOVObjects(Field fov) {
            Dictionary<Tuple<string, int>, int> nameTimeframeToSampleID = new Dictionary<Tuple<string, int>, int>();
            foreach (var obj in fov.Objects) {
                Feature ff = (Feature)obj;
                //look up the objects' sample ID and stick it in the dictionary
                Tuple<string, int> nameT = new Tuple<string, int>(ff.Name, ff.T);
                if (!nameTimeframeToSampleID.ContainsKey(nameT)) {
                    nameTimeframeToSampleID.Add(nameT, DataManager.Instance.GetSampleID(ff));
                }
            }
            return nameTimeframeToSampleID;
        }

        /// <summary>
        /// Decodes the units of measName once, then for each frame from tStart to tEnd reads column
        /// currT - tStart + 2, so tStart is column B. For example, tStart 3 and currT 5 read column
        /// 4 (D). Frames with no matching object are logged and skipped, and the method returns
        /// true in every case.
        /// </summary>
        private static bool ParseAndAddObjectRow(Dictionary<Tuple<string, int>, int> nameTimeframeToSampleID, IWorksheet ws, string objName, string measName, int currentRow, int tStart, int tEnd, DistanceUnit baseDistanceUnit, double baseScaleBy, double timeScaleBy) {
            TimeUnit timespan = TimeUnit.none;
            Degree numeratorSlashDistanceDegree = Degree.zero;
            Degree denominatorSlashTimeDegree = Degree.zero;
            GetDistanceUnit(measName, out numeratorSlashDistanceDegree, out denominatorSlashTimeDegree, out timespan);
            DegreeCombo dc = DecodeDegree(numeratorSlashDistanceDegree, denominatorSlashTimeDegree);
            string currMeasureName = RemoveUnitFromName(measName);

            for (int currT = tStart; currT <= tEnd; currT++) {
                int sampleID;
                //look for the next name-timeframe pair
                if (nameTimeframeToSampleID.TryGetValue(new Tuple<string, int>(objName, currT), out sampleID)) {
                    //if we successfully found it, parse the measurement value and stick it in the DataManager
                    double val = ws.GetNumber(currentRow, currT - tStart + 2);
                    val = ScaleConverter.Scale(val, baseScaleBy, timeScaleBy, dc, true);

                    DravoNia.Imaging.DataManager.Instance.AddSeries(currMeasureName, sampleID, currT, val, true).Degree = dc;
                }
                else {
                    Msg.Log(Level.Warn, "Failed importing '{0}' on T '{1}'", objName, currT);
                }
            }
            return true;
        }

        //splits a sheet name such as 'Speed_T0-T9' into the measurement name and its T range
        //if the name does not capture both a measurement name and valid T range, then we return false
        private static bool ParseNameAndTimeframe(string worksheetName, out string measurementName, out int tStart, out int tEnd) {
            measurementName = "";
            tStart = 0;
            tEnd = 0;
            // Trace for 'Speed_T0-T9': the last '_' is at 5, so this is 6 and the name is 'Speed'.
            // Character 6 is 'T' and the next 'T' is at 9. tStart is parsed from index 7 up to the
            // '-' at 8, giving 0, and tEnd from index 10 to the end, giving 9.
            int lastCharOfTimeframe = worksheetName.LastIndexOf("_") + 1;
            // Without a '_', LastIndexOf returns -1, so the sum is 0.
            if(lastCharOfTimeframe <= 0) {
                return false;
            }
            
            // Underscores inside the measure name become spaces, so 'Mean_Speed_T0-T9' gives 'Mean
            // Speed'.
            measurementName = worksheetName.Substring(0, lastCharOfTimeframe - 1).Replace('_', ' ');
            if(worksheetName.Length <= lastCharOfTimeframe || worksheetName[lastCharOfTimeframe] != 'T') {
                return false;
            }
            
            int firstCharOfT2 = worksheetName.IndexOf('T', lastCharOfTimeframe + 1);
            if(firstCharOfT2 == -1) {
                return false;
            }

            if(!int.TryParse(worksheetName.Substring(lastCharOfTimeframe + 1, worksheetName.LastIndexOf("-") - (lastCharOfTimeframe + 1)), out tStart)) {
                return false;
            }

            if (!int.TryParse(worksheetName.Substring(firstCharOfT2 + 1, (worksheetName.Length - 1) - firstCharOfT2), out tEnd)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// DegreeChars and DegreeCharVals are parallel arrays, searched in this order, and the
        /// first character present wins.
        /// </summary>
        public static char[] DegreeChars = new char[] { '²', '2', '³', '3', '4' };
        public static Degree[] DegreeCharVals = new Degree[] { Degree.squared, Degree.squared, Degree.cubed, Degree.cubed, Degree.quad };
        /// <summary>
        /// Builds one DegreeCombo from the distance degree's exponent and the negated time
        /// exponent, since time is the denominator.
        /// </summary>
        private static DegreeCombo DecodeDegree(Degree numeratorSlashDistance, Degree denominatorSlashTime) {
            return DegreeCombo.FromExponent(DegreeInfo.ExponentOfDegree(numeratorSlashDistance), -DegreeInfo.ExponentOfDegree(denominatorSlashTime));
        }

    }
}
