/*
 * Static helpers that turn tracked objects and recognition frames into CSV and Excel files. The
 * three CSV exporters follow one path: get a Field's trajectories, order them with SortTracks,
 * fill a string table with a header row and one row per track, and write it with
 * TableUtil.WriteCsv. The Excel exporters hand each frame or field to DataControl.ExportXls or
 * ExpDataViewer and report failures through a LogMessenger instead of throwing.
 * ExportExcelWorkbook writes one sheet per supplied table, using Syncfusion XlsIO for the 2003
 * format and OfficeOpenXml otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Syncfusion.XlsIO;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging.MeasureStatsSupport;
using DravoNia.Imaging.FeatureMeasures;
using DravoNia.Imaging.ComponentMeasures;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Utility
{
	/// <summary>
	/// Provides static utility methods for data export.
	/// </summary>
	public class ExportUtility
	{
		/// <summary>
		/// Error sink for this class's Excel exports.
		/// </summary>
		internal static LogMessenger Msg = new LogMessenger ("ExportUtility");

		[Spec (2595)]
		public static void ExportTrackLocationsCsv (Field fov, string outputPath)
		{
			// With no trajectories the method returns without creating any file.
			ISet<Feature> unsortedTracks = fov.GetTrajectories ();
			if (unsortedTracks == null || unsortedTracks.Count == 0)
				return;
			List<Feature> tracks = SortTracks (unsortedTracks);
			if (tracks == null || tracks.Count == 0)
				return;
			// BaseSpan sets the number of time points and so the width of every row.
			int numT = fov.BaseSpan;
			// Each time point takes an X and a Y column after the Name column; with 3 time points
			// that is 7 columns: Name, X(0), Y(0), X(1), Y(1), X(2), Y(2).
			int numCol = numT*2 + 1;
			int numRow = tracks.Count + 1;
			var data = new string [numRow, numCol];
			data [0, 0] = "Name";
			int col, newCol;
			for (col = 0; col < numT; col++) { // fill t values on first row
				newCol = col*2 + 1;
				data [0, newCol] = "X(" + col + ")";
				data [0, newCol + 1] = "Y(" + col + ")";
			}
			int row = 1;
			foreach (Feature track in tracks) {
				// A track's first and last time points decide where its values start and stop;
				// cells before and after are left empty.
				int tHead = (int)track.Location.T;
				int tTail = (int)track.TrajectoryTail.Location.T;
				data [row, 0] = track.Name;
				col = 1;
				for (int t = 0; t < tHead; t++) {
					data [row, col++] = "";
					data [row, col++] = "";
				}
				ZTRange range;
				// The series are read from index 0 at the track's head time point, so x[i] belongs
				// to time tHead + i.
				double[] x = DataManager.Instance.GetSeries ("X", track, out range);
				double[] y = DataManager.Instance.GetSeries ("Y", track, out range);
				if (x.Length == 0)
					throw new Exception ("No location are available to save.");
				int i = 0;
				for (int t = tHead; t <= tTail; t++) {
					// Negative coordinates are written as empty cells.
					data [row, col++] = (x [i] < 0 ? "" : x [i].ToString ());
					data [row, col++] = (y [i] < 0 ? "" : y [i].ToString ());
					i++;
				}
				// Pads the row out to the full width so every row has numCol cells.
				for (int t = tTail + 1; t < numT; t++) {
					data [row, col++] = "";
					data [row, col++] = "";
				}
				row++;
			}
			TableUtil.WriteCsv(data, outputPath);
			data = null;
		}

		public static void ExportTrackXYZLocationsCsv (Field fov, string outputPath)
		{
			ISet<Feature> unsortedTracks = fov.GetTrajectories ();
			if (unsortedTracks == null || unsortedTracks.Count == 0)
				return;
			List<Feature> tracks = SortTracks (unsortedTracks);
			if (tracks == null || tracks.Count == 0)
				return;
			int numT = fov.BaseSpan;
			// Three columns per time point (X, Y, Z) after the Name column.
			int numCol = numT*3 + 1;
			int numRow = tracks.Count + 1;
			var data = new string [numRow, numCol];
			data [0, 0] = "Name";
			int col, newCol;
			for (col = 0; col < numT; col++) { // fill t values on first row
				newCol = col*3 + 1;
				data [0, newCol] = "X(" + col + ")";
				data [0, newCol + 1] = "Y(" + col + ")";
				data [0, newCol + 2] = "Z(" + col + ")";
			}
			int row = 1;
			foreach (Feature track in tracks) {
				int tHead = (int)track.Location.T;
				int tTail = (int)track.TrajectoryTail.Location.T;
				data [row, 0] = track.Name;
				col = 1;
				for (int t = 0; t < tHead; t++) {
					data [row, col++] = "";
					data [row, col++] = "";
					data [row, col++] = "";
				}
				// Values are taken by walking the successor chain from the trajectory head, one
				// time point per feature.
				for (Feature f = track.TrajectoryHead; f != null; f = f.Successor) {
					data [row, col++] = f.Location.X.ToString ();
					data [row, col++] = f.Location.Y.ToString ();
					data [row, col++] = f.Location.Z.ToString ();
				}
				for (int t = tTail + 1; t < numT; t++) {
					data [row, col++] = "";
					data [row, col++] = "";
					data [row, col++] = "";
				}
				row++;
			}
			TableUtil.WriteCsv(data, outputPath);
			data = null;
		}

		[Spec (2596)]
		public static void ExportTrackMeasurementsCsv (Field fov, string outputPath)
		{
			ISet<Feature> unsortedTracks = fov.GetTrajectories ();
			if (unsortedTracks == null || unsortedTracks.Count == 0)
				return;
			List<Feature> tracks = SortTracks (unsortedTracks);
			if (tracks == null || tracks.Count == 0)
				return;
			// The sample of the first sorted track decides which measures make up the columns for
			// all tracks.
			int sampleID = DataManager.Instance.GetSampleID (tracks [0]);
			
			string[] measures = DataManager.Instance.GetStatMeasures(sampleID, true);
			if (measures == null || measures.Length == 0)
				return;

			/// Sort measures so that the timepoint one 
			/// precedes its corresponding timpoint mean
			var preMeasures = new List<string>();
			var postMeasures = new List<string>();
			// Measures whose names contain "#%" go first, keeping their order, and all others
			// follow. The array is rewritten in that order.
			for (int i = 0; i < measures.Length; i++ )
			{
				if (measures[i].Contains("#%"))
				{
					preMeasures.Add(measures[i]);
				}
				else
				{
					postMeasures.Add(measures[i]);
				}
			}
			int loc = 0;
			for (int j = 0; j < preMeasures.Count; j++ )
			{
				measures[loc++] = preMeasures[j];
			}
			for (int j = 0; j < postMeasures.Count; j++)
			{
				measures[loc++] = postMeasures[j];
			}

			int numCol = measures.Length + 1;
			int numRow = tracks.Count + 1;
			var data = new string [numRow, numCol];
			data [0, 0] = "Name";
			for (int col = 0; col < measures.Length; col++) { // fill t values on first row
				// Trailing '%' and '#' are trimmed for the header only; for example "Area#%" is
				// shown as "Area". The untrimmed names are still used to look up values.
				data [0, col + 1] = measures [col].TrimEnd ('%', '#');
			}
			int row = 1;
			foreach (Feature f in tracks) {
				data [row, 0] = f.Name;
				// Values come back in the order of the reordered measures and are written with
				// five decimal places.
				var vals = DataManager.Instance.GetValues (measures, f);

				for (int col = 0; col < vals.Length; col++) {
					data[row, col + 1] = vals[col].ToString("0.00000");
				}
				row++;
			}
			TableUtil.WriteCsv (data, outputPath);
			data = null;
		}

		/// <summary>
		/// Orders tracks by the number after the first space in their name, so "Track 2" comes
		/// before "Track 10". Names with no space or a non-integer second word go last, in the
		/// set's iteration order.
		/// </summary>
		protected static List<Feature> SortTracks (ISet<Feature> unsortedTrajs)
		{
			var tracks = new List<Feature> ();
			var noNameTracks = new List<Feature> ();
			var indexList = new List<int> ();
			int maxIndex = 0; int index = 0;
			foreach (Feature f in unsortedTrajs) {
				Feature track = f as Feature;
				// Only the second space-separated word is read; "Track 7 left" still sorts as 7.
				string[] strSplitArray = track.Name.Split (new []{' '});
				if (strSplitArray.Length < 2) {
					noNameTracks.Add (track);
					continue;
				}
				try {
					index = Convert.ToInt32 (strSplitArray [1]);
				} catch {
					noNameTracks.Add (track);
					continue;
				}
				if (index > maxIndex)
					maxIndex = index;
				tracks.Add (track);
				indexList.Add (index);
			}
			// One bin per index up to the largest found; empty bins are skipped when the list is
			// built.
			var sortedTracks = new Feature[maxIndex + 1];
			for (int i = 0; i < tracks.Count; i++) // fill bins with index
				sortedTracks [indexList [i]] = tracks [i];
			var masterList = new List<Feature> ();
			for (int i = 0; i < sortedTracks.Length; i++) {
				if (sortedTracks [i] != null)
					masterList.Add (sortedTracks [i]);
			}
			masterList.AddRange (noNameTracks);
			tracks = null;
			noNameTracks = null;
			indexList = null;
			sortedTracks = null;
			return masterList;
		}
        
		/// <summary>
		/// Exports a single recognition frame to an Excel file at savePath without asking the user.
		/// Nothing happens when frame is null.
		/// </summary>
		public static void PrintToExcelNoDialog (RecognitionFrame frame, string savePath)
		{
			// build list of frames to export
			var selectedFovs = new List<RecognitionFrame> ();
			if (frame != null)	selectedFovs.Add (frame);
			else { return; }

			// remove empty spreadsheets
			for (int i = 0; i < selectedFovs.Count; i++) {
				frame = selectedFovs [i] as RecognitionFrame;
				// A frame with no measures gets one attempt to initialise its data controls before
				// it is dropped.
				if (frame.DataControl.MeasureCount == 0) {
					frame.InitDataControls ();
					if (frame.DataControl.MeasureCount == 0) {
						selectedFovs.RemoveAt (i);
						i--;
					}
				}
			}
			// All frames were dropped for having no data, so the error is logged and nothing is
			// exported.
			if (selectedFovs.Count == 0) {
				LogMessenger.Default.Error ("The selected spreadsheets contain no data.");
				return;
			}

			foreach (var rf in selectedFovs) {
				if (rf != null && rf.DataControl.MeasureCount != 0)
					AfterZTSelect (rf, savePath, new DummyJobController ());
			}
		}
        
		/// <summary>
		/// Writes one frame's data through its DataControl. The span comes from the viewer's
		/// MaxSpan, or 1 when there is no viewer.
		/// </summary>
		private static void AfterZTSelect (RecognitionFrame rf, string path, IJobController controller)
		{
			try {
				int ztRange = rf.Viewer != null ? rf.Viewer.MaxSpan : 1;
				rf.DataControl.ExportXls (path, 
				new ZTRange (0, 0, rf.Z, ztRange, 1, 1), 
				false, controller);			
			} catch (Exception err) {
				// The exception details are added to the message only when
				// MainForm.IsWithinUserContext returns true for the error.
				if (MainForm.IsWithinUserContext (err))
					ExportUtility.Msg.Error ("Could not create Excel workbook.\n" + err);
				else
					ExportUtility.Msg.Error ("Could not create Excel workbook.");
			}
		}
        
		/// <summary>
		/// Exports tracking data for each selected field that has trajectories, one file per field.
		/// </summary>
		public static void PrintTracksToExcel (Field[] selectedFields, string path)
		{
			if (selectedFields.Length == 0) {
				Msg.Error ("No FOVs are selected.");
				return;
			}

			//filter out untracked Fovs
			var exportFovs = new List<Field> ();
			foreach (var f in selectedFields)
				if (f.HasTrajectories)
					exportFovs.Add (f);

			if (exportFovs.Count == 0) {
				LogMessenger.Default.Error ("The selected spreadsheets contain no data.");
				return;
			}

			// With several fields each file gets its index before the extension: "out.xls" becomes
			// "out0.xls", "out1.xls". A single field uses the path as given.
			var paths = new string[exportFovs.Count];
			if (exportFovs.Count > 1) {
				for (int i = 0; i < exportFovs.Count; i++) {
					string extension = Path.GetExtension (path);
					paths [i] = path.Substring (0, path.Length - extension.Length) + i + extension;
				}
			} else
				paths [0] = path;

			try {
				for (int i = 0; i < exportFovs.Count; i++) {
					// Fields with more than one depth slice use the 3D tracking export.
					if (exportFovs [i].BaseDepth > 1)
						ExpDataViewer.Export3DTracking (exportFovs [i], paths [i]);
					else
				        ExpDataViewer.ExportTracking (exportFovs [i], paths [i]);					
				}
			} catch (Exception err) {
				if (MainForm.IsWithinUserContext (err))
					ExportUtility.Msg.Error (err.Message + err);
				else
					ExportUtility.Msg.Error ("Could not create Excel workbook.");
			}
		}

        
		/// <summary>
		/// Writes each table to its own worksheet, named by the matching entry of tabNames. Returns
		/// false on invalid input and shows errors unless suppressUI is set.
		/// </summary>
		public static bool ExportExcelWorkbook (string path, List<string[,]> entries, List<string> tabNames,
			bool use2003Format = true, bool suppressUI = false)
		{
			// entries and tabNames are paired by index, so their counts must match.
			if (string.IsNullOrWhiteSpace(path) || entries == null || tabNames == null || 
				entries.Count != tabNames.Count) {
				if (!suppressUI)
					Msg.Error ("Excel export failed:\nInvalid or mismatched parameters.");				
				return false;
			}

			// check worksheet tab names are unique
			var uniqueTabNames = new HashSet<string> (tabNames);
			// Duplicate names are rejected before anything is written.
			if (uniqueTabNames.Count != tabNames.Count) {
                if (!suppressUI)
                    Msg.Error ("Excel export failed:\nNon-unique worksheet names found.");
				return false;
			}

			// When the 2003 format is not requested, the OfficeOpenXml writer is used and these
			// Syncfusion steps are skipped.
			if (!use2003Format) {
				return ExportExcelWorkbookXLSX (path, entries, tabNames);
			}
			 
			ExcelEngine excelEngine = new ExcelEngine ();
			IApplication application = excelEngine.Excel;
            application.UseNativeStorage = false;

			IWorkbook book = excelEngine.Excel.Workbooks.Add ();
			int wsCnt = book.Worksheets.Count;

			// remove all worksheets but one, otherwise not converted correctly:
			for (int i = 0; i < wsCnt - 1; i++)
				book.Worksheets.Remove (0);
			// The one remaining default sheet is renamed and filled for the first table; each
			// later table gets a newly created sheet.
			if (entries.Count > 0) {
				IWorksheet sheet = book.Worksheets [0];
				sheet.Name = tabNames [0];
				if (entries [0] != null && entries [0].Length > 0) {
					sheet.ImportArray (entries [0], 1, 1);
				}
			}
			for (int i = 1; i < entries.Count; i++) {
				IWorksheet sheet = book.Worksheets.Create (tabNames [i]);
				if (entries [i] != null && entries [i].Length > 0) {
					sheet.ImportArray (entries [i], 1, 1);
				}
			}
			// The engine is disposed only after the save has finished.
			book.SaveAs (path);
			excelEngine.Dispose ();
			return true;
		}

		/// <summary>
		/// Writes every table cell by cell into a new package. Excel cells are one-based, so table
		/// cell [0,0] goes to row 1, column 1.
		/// </summary>
		private static bool ExportExcelWorkbookXLSX (string path, List<string[,]> entries, List<string> tabNames)
		{
			// An existing file is deleted first so the package starts empty instead of opening the
			// old workbook.
			var fi = new FileInfo (path);
			if (fi.Exists) {
				fi.Delete ();
				fi.Refresh ();
			}
			var pack = new OfficeOpenXml.ExcelPackage (fi);
			for (int n = 0; n < tabNames.Count; n++) {
			    var ws = pack.Workbook.Worksheets.Add (tabNames [n]);
				for (int i = 0; i < entries [n].GetLength(0); i++)
				for (int j = 0; j < entries [n].GetLength(1); j++)
					ws.SetValue (i+1, j+1, entries[n] [i, j]);
			}
			pack.Save ();
			pack.Dispose ();
			return true;
		}
	}
}
