namespace ValbeVio.SVInterface {
	using System;
	using System.IO;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.Reflection;
	using System.Text;
	using System.Transactions;
	using System.Windows.Forms;

	using DevComponents.DotNetBar;

	using DravoNia.Imaging;
	using DravoNia.Imaging.Codecs;
	using DravoNia.Imaging.Readers;
	using DravoNia.Modeling;
	using DravoNia.Recipe;
	using DravoNia.Utility;
	using FENDEVO;

	using Wintellect.PowerCollections;

	using ValbeVio.MainGUI;

	using Image = DravoNia.Imaging.Image;

	public static class FieldCsv {
		#region Constants
		/// <summary>Column index for Object index in traj measure file table.</summary>
		private const int OCol = 0;
		/// <summary>Column index for Z index in traj measure file table.</summary>
		private const int ZCol = 1;
		/// <summary>Column index for T index in traj measure file table.</summary>
		private const int TCol = 2;
		/// <summary>Column index for X index in traj measure file table.</summary>
		private const int XCol = 3;
		/// <summary>Column index for Y index in traj measure file table.</summary>
		private const int YCol = 4;
		/// <summary>Column index for width in traj measure file table.</summary>
		private const int WCol = 5;
		/// <summary>Column index for height in traj measure file table.</summary>
		private const int HCol = 6;
		#endregion

		#region Internal logging
		static internal LogMessenger Msg = SVInterface.Msg;
		#endregion

		#region Export

		/// <summary>Writes formatted details about the current fov.</summary>
		/// <param name="indexFilePath">Absolute path at which to save the fov index file.</param>
		/// <param name="field">Non-null fov from which to retrieve the loading settings.</param>
		/// <param name="range">The fov extent restricted to measures to export.</param>
		/// <param name="fieldMeasPath">Path to file of fov-specific measurements.</param>
		/// <param name="fixedMeasPath">Path to file of fixed-T measurements.</param>
		/// <param name="trajMeasPath">Path to file of trajectory measurements.</param>
		/// <param name="objLabelingPath">Path to file of object labeling.</param>
		/// <param name="fovFrames">Array of saved fov frame file paths.</param>
		/// <param name="fovFramesSubfolder">The name of the frame subdirectory; only name, no parent path.</param>
		/// <param name="objMeas">Non-null but possibly empty array of object measurement file paths.</param>
		/// <param name="objMeasSubfolder">The name of the object measures subdirectory; only name, no parent path.</param>
		static bool ExportIndexFile(string indexFilePath, Field field, ZTRange range, string fieldMeasPath,  string fixedMeasPath, string trajMeasPath, string objLabelingPath, string[] fovFrames, string fovFramesSubfolder, string[] objMeas, string objMeasSubfolder) {
			if (field == null) throw new ArgumentNullException("field");
			if (range == null) throw new ArgumentNullException("range");

			int RowCount = 2;
			int ColCount = 7;

			// Two header rows, one frame-header row, then one row per exported plane. The size is
			// range.Count + 3 rows by 7 columns.
			string[,] Table = new string[range.Count + RowCount + 1, ColCount];

			Table[0, 0] = "Num Of Z";
			Table[0, 1] = "Num Of T";
			Table[0, 2] = "FOV Name";
			Table[0, 3] = "Field Measurements";
			Table[0, 4] = "Fixed-T Measurements";
			Table[0, 5] = "Trajectory Measurements";
			Table[0, 6] = "Object Labeling";

			Table[1, 0] = range.Z.Count.ToString();
			Table[1, 1] = range.T.Count.ToString();
			Table[1, 2] = field.Name;

			string commonDir = FileUtil.GetParentDirectory(indexFilePath); 
			int commonLength = commonDir.Length;
			// Skips the separator after the folder so stored paths are relative. A drive root such
			// as "C:\" already ends in one, so lengths of 3 or less are not bumped. For example
			// "D:\out" has length 6, and "D:\out\a.csv" becomes "a.csv".
			if (commonLength > 3) commonLength++;

			if (fieldMeasPath.StartsWith(commonDir)) fieldMeasPath = fieldMeasPath.Substring(commonLength);
			Table[1, 3] = fieldMeasPath;
			if (fixedMeasPath.StartsWith(commonDir)) fixedMeasPath = fixedMeasPath.Substring(commonLength);
			Table[1, 4] = fixedMeasPath;
			if (trajMeasPath.StartsWith(commonDir)) trajMeasPath = trajMeasPath.Substring(commonLength);
			Table[1, 5] = trajMeasPath;
			if (objLabelingPath.StartsWith(commonDir)) objLabelingPath = objLabelingPath.Substring(commonLength);
			Table[1, 6] = objLabelingPath;

			Table[RowCount, 0] = "Z";
			Table[RowCount, 1] = "T";
			Table[RowCount, 2] = "Frame";
			Table[RowCount, 3] = "Object Measurements";
			RowCount++;

			int T = 0;
			int index = 0;
			// Z and T in the table are written as 0-based plane counters, not as the source field
			// indices. With T from 2 to 6 in steps of 2, the rows read T = 0, 1, 2.
			for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval) {
				int Z = 0;
				for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval) {
					Table[RowCount, 0] = Z.ToString();
					Table[RowCount, 1] = T.ToString();
					// fovFrames and objMeas are indexed in the same T-outer, Z-inner order that
					// ExportFovFrames and ExportFrameMeasurements produce. A null array, an empty
					// entry or "None" is written as "None".
					bool isNone = (fovFrames == null) || (string.IsNullOrEmpty(fovFrames[index]) || fovFrames[index] == "None");
					Table[RowCount, 2] = isNone ? "None" : Path.Combine(fovFramesSubfolder, fovFrames[index]);
					isNone = (objMeas == null) || (string.IsNullOrEmpty(objMeas[index]) || objMeas[index] == "None");
					Table[RowCount, 3] = isNone ? "None" : Path.Combine(objMeasSubfolder, objMeas[index]);
					Z++;
					RowCount++;
					index++;
				}
				T++;
			}

			// The extension is appended only after the file name has been used for the header
			// rows. Rows 1-3 of the index hold paths relative to the index folder.
			if (!Path.HasExtension(indexFilePath)) indexFilePath += ".csv";
			TableUtil.WriteCsv(Table, indexFilePath, System.Text.Encoding.Unicode);

			return true;
		}

		/// <summary>Dumps object data for the current FOV to CSV.</summary>
		/// <param name="path">Absolute path of the CSV file to write.</param>
		/// <param name="objs">Non-null array of at least one object for which to export measurements.</param>
		/// <param name="z">The depth index defining a 2-dimensional intersection in the FOV.</param>
		/// <param name="t">The span index defining a 2-dimensional intersection in the FOV.</param>
		static bool ExportObjectMeasurements(string path, Feature[] objs, int z, int t) {
			if (string.IsNullOrEmpty(path)) throw new ArgumentException("Missing path.");
			if (ArrayUtil.IsNullOrEmpty(objs)) throw new ArgumentException("Missing objs.");

			Feature[] Trajs = new Feature[objs.Length];
			for (int i = 0; i < objs.Length; i++) Trajs[i] = objs[i].TrajectoryHead;

			int[] SampleIDs = DataManager.Instance.GetSampleIDs<Feature>(Trajs);
			// Measures stays null only when Trajs is empty, but objs was already checked to be
			// non-empty.
			string[] Measures = Trajs.Length > 0 ? DataManager.Instance.GetSeriesMeasures(SampleIDs) : null;
			if (Measures.Length == 0) return false;

			Array.Sort<string>(Measures);

			//measure column index offset; there is a label in the spreadsheet in this column
			int TrajMeasuresOffset = Array.IndexOf(Measures, "State") == -1 ? 1 : 0;

			//3 rows (index header, index data, data header) and columns for index and geometry
			const int TableMeasureCol = 4;
			string[,] table = new string[objs.Length + 3, Measures.Length + TableMeasureCol + TrajMeasuresOffset];

			//row 0 header
			table[0, 0] = "Channel Index";
			table[0, 1] = "Mask Index";
			table[0, 2] = "ROI Type";
			//row 1 data
			table[1, 0] = "-1";
			table[1, 1] = "-1";
			table[1, 2] = "Unknown";

			if (objs.Length > 0) {
				Image mask = null;
				// Takes the first object that yields a primary mask. Channel and mask indices come
				// from that mask, and the ROI type comes from objs[0].
				for (int i = 0; i < objs.Length && mask == null; mask = ImagingUtility.GetPrimaryMask(objs[i], ObjectManager.Instance), i++);

				if (mask != null && objs[0].Field != null) {
					int ch = -1;
					int ma = -1;
					// A mask that cannot be placed in the field aborts the whole file, and no CSV
					// is written.
					if (!ImagingUtility.LookupChannelMaskIndices(objs[0].Field, mask, ref ch, ref ma))
						return false;

					table[1, 0] = ch.ToString();
					table[1, 1] = ma.ToString();
					table[1, 2] = (string) objs[0].Tags["ROI Type"];
				}
			}

			//row 2 data
			int measureIndex = 0;
			table[2, 0] = "LocX";
			table[2, 1] = "LocY";
			table[2, 2] = "Width";
			table[2, 3] = "Height";

			measureIndex = 0;
			for (; measureIndex < Measures.Length; measureIndex++)
				table[2, measureIndex + TableMeasureCol] = Measures[measureIndex];

			if (TrajMeasuresOffset == 1)
				//tracking state come last
				table[2, table.GetLength(1) - 1] = "State";

			//remaining rows data
			int row = 3;
			for (int objIndex = 0; objIndex < objs.Length; objIndex++, row++) {
				double[] values = null;
				// Tracked objects read their value at plane (z, t). Untracked objects read their
				// single stored value set.
				if (objs[objIndex].Predecessor != null || objs[objIndex].Successor != null)
					values = DataManager.Instance.GetValuesAt(Measures, SampleIDs[objIndex], z, t);
				else
					values = DataManager.Instance.GetValues(Measures, SampleIDs[objIndex]);

				// A row with no values keeps "missing" in its geometry columns and leaves its
				// measure cells empty.
				if (values == null) {
					table[row, 0] = "missing";
					table[row, 1] = "missing";
					table[row, 2] = "missing";
					table[row, 3] = "missing";
					continue;
				}

				Cluster slice = objs[objIndex].GetSlice(z, t);
				if (slice == null) {
					table[row, 0] = "Unknown";
					table[row, 1] = "Unknown";
					table[row, 2] = "Unknown";
					table[row, 3] = "Unknown";
				}
				else {
					table[row, 0] = ((int) slice.UpperLeftX).ToString();
					table[row, 1] = ((int) slice.UpperLeftY).ToString();
					table[row, 2] = ((int) slice.Width  ).ToString();
					table[row, 3] = ((int) slice.Height ).ToString();
				}

				measureIndex = 0;
				for (; measureIndex < values.Length; measureIndex++)
					//'r' writes to full precision
					table[row, measureIndex + TableMeasureCol] = values[measureIndex].ToString("r");

				if (TrajMeasuresOffset == 1)
					//tracking state come last
					table[row, table.GetLength(1) -1] = objs[objIndex].TrackingState.ToString();
			}

			if (!Path.HasExtension(path)) path += ".csv";
			TableUtil.WriteCsv(table, path);

			return true;
		}

		/// <summary>Writes measurements to CSV by exporting data rows for each non-null slice in a given field.</summary>
		/// <param name="path">The absolute file path.</param>
		/// <param name="fov">The fov from which to retrieve measurements.</param>
		/// <param name="range">The fov extent restricted to measures to export.</param>
		/// <param name="controller">For progress.</param>
		/// <returns>Whether there were any measurements to save..</returns>
		static public bool ExportFieldMeasurements(string path, Field fov, ZTRange range, IJobController controller) {
			if (string.IsNullOrEmpty(path)) throw new ArgumentException("Missing path.");
			if (fov == null) throw new ArgumentNullException("fov");
			if (range == null) throw new ArgumentNullException("range");

			int SampleID = DataManager.Instance.GetSampleID(fov);
			if (SampleID == int.MinValue) return false;

			string[] columnDates = null;

			double[] times = DataManager.Instance.GetTimeStamps(SampleID);
			if (times != null) {
				// Time stamps may be stored per plane (BaseSpan × BaseDepth) or per time point
				// (BaseSpan). The per-time form is resampled through an infinite-Z range so that
				// each Z plane repeats its time.
				if (times.Length == fov.BaseSpan * fov.BaseDepth)
					times = ZTRange.Resample(times, ZTRange.GetRange(fov), range);
				else if (times.Length == fov.BaseSpan) {
					times = ZTRange.Resample(times, new ZTRange(Range.Infinite, new Range(fov.BaseSpan - 1)), range);
				}

				// OA dates are written as "yy/MM/dd_HH:mm". ImportFieldMeasurements puts back the
				// "20" century prefix and turns '_' into 'T'.
				columnDates = Array.ConvertAll(times, t => DateTime.FromOADate(t).ToString("yy/MM/dd_HH:mm"));
			}

			string[] Measures = DataManager.Instance.GetAllMeasures(SampleID);
			Array.Sort<string>(Measures);

			//3+n row 0 descriptions, n rows 1 ... n+1 for n = frameCount
			string[,] columnText = null;
			int col = 0;
			// The Time Stamp column is added only when there is exactly one date per exported row.
			// Otherwise measures start at column 0.
			if (columnDates != null && columnDates.Length == range.Count) {
				columnText = new string[range.Count + 1, Measures.Length + 1];
				columnText[0, 0] = "Time Stamp";
				for (int i = 0; i < range.Count; i++)
					columnText[i + 1, 0] = columnDates[i];

				col = 1;
			}
			else
				columnText = new string[range.Count + 1, Measures.Length];

			string fillText = double.NaN.ToString();

			ZTRange lastRange = null;
			using (IJob job = controller.StartNestedJob(Measures.Length, "Writing measurements")) {

				for (int i = 0; i < Measures.Length; i++, col++, job.Advance(), job.AbortThrow()) {
					columnText[0, col] = Measures[i];

					// lastRange is passed by ref and refreshed by each call. A null result after a
					// non-null series means the series has no stored range.
					double[] col_Series = DataManager.Instance.GetSeries(Measures[i], SampleID, out lastRange);
					if (col_Series == null) {
						//write out empty column
						for (int j = 1; j <= range.Count; j++)
							columnText[j, col] = fillText;
					}
					else {
						if (lastRange == null) {
							// A series with no range that is exactly range.Count long, over a
							// single Z, is taken to already cover the exported frames.
							if (col_Series.Length == range.Count && range.Z.Count == 1) {
								//backwards compatibility support for loading measures calculated over a ROI time series
								lastRange = range;
							}
							else {
								lastRange = new ZTRange(Range.Infinite, new Range(col_Series.Length - 1));
							}
						}

						//handle the case that the frames available to the measure don't align with the frames that are being exported
						if (lastRange != range) {
							col_Series = ZTRange.Resample(col_Series, lastRange, range, double.NaN);
						}

						for (int row = 0; row < col_Series.Length; row++)
							columnText[row + 1, col] = col_Series[row].ToString("r");
					}
				}
			}//using IJob

			// col only advances inside the loop or when the time column is added, so 0 means no
			// measures and no time stamps, and no file is written.
			if (col == 0) return false;

			TableUtil.WriteCsv(columnText, path);
			return true;
		}

		/// <summary>Writes measurements to CSV by exporting data rows for each fixed-T object measurement (also FOV tables and object tables).</summary>
		/// <param name="path">The absolute file path.</param>
		/// <param name="fov">The fov from which to retrieve measurements.</param>
		/// <param name="range">The fov extent restricted to measures to export.</param>
		/// <param name="controller">For progress.</param>
		/// <returns>Whether there were any measurements to save..</returns>
		static public bool ExportFixedMeasurements(string path, Field fov, ZTRange range, IJobController controller) {
			if (string.IsNullOrEmpty(path)) throw new ArgumentException("Missing path.");
			if (fov == null) throw new ArgumentNullException("fov");
			if (range == null) throw new ArgumentNullException("range");

			List<Feature> primaryObjects = new List<Feature>();
			foreach (Feature f in fov.Objects) {
				// Only fixed-ZT primary objects are exported here. Tracked and per-plane objects
				// go to the other tables.
				if (f == null || !f.Tags.Contains("PrimaryObject") || !f.IsFixedZT) continue;

				primaryObjects.Add(f);
			}

			if (primaryObjects.Count == 0) return false;

			Feature[] objects = primaryObjects.ToArray();

			//assume subsample object measures MUST have same measures throughout object's lifetime
			string[] Measures = DataManager.Instance.GetAllMeasures(objects[0]);
			if (Measures.Length == 0) return false;

			Array.Sort<string>(Measures);

			//7 description columns before the measures
			const int tableDescriptCol = 7;
			//3 rows, column headers and data header, (range.Count * objects.Length) rows, one for each object per FOV plane
			const int tableDescriptRow = 3;
			//FOV coordinate description accross rows = (range.Count * objects.Length) x Measure.Length
			string[,] table = new string[range.Count * objects.Length + tableDescriptRow, Measures.Length + tableDescriptCol];

			double[] subSample = null;

			//row 0 data
			table[0, 0] = "Channel Index";
			table[0, 1] = "Mask Index";
			table[0, 2] = "ROI Type";
			table[0, 3] = "Object Count";
			table[0, 4] = "Num Z";
			table[0, 5] = "Num T";

			//row 1 data
			table[1, 0] = "-1";
			table[1, 1] = "-1";
			table[1, 2] = "Unknown";
			table[1, 3] = objects.Length.ToString();
			table[1, 4] = range.Z.Count.ToString();
			table[1, 5] = range.T.Count.ToString();

			Image mask = null;
			for (int i = 0; i < objects.Length && mask == null; mask = ImagingUtility.GetPrimaryMask(objects[i], ObjectManager.Instance), i++);

			if (mask != null) {
				int ch = -1, ma = -1;
				if (!ImagingUtility.LookupChannelMaskIndices(fov, mask, ref ch, ref ma))
					return false;

				table[1, 0] = ch.ToString();
				table[1, 1] = ma.ToString();
				table[1, 2] = (string) objects[0].Tags["ROI Type"];
			}

			//row 2 data
			table[2, 0] = "ObjectIndex";
			table[2, 1] = "Z";
			table[2, 2] = "T";
			table[2, 3] = "LocX";
			table[2, 4] = "LocY";
			table[2, 5] = "Width";
			table[2, 6] = "Height";

			for (int k = 0; k < Measures.Length; k++)
				//7+n columns
				table[2, k + tableDescriptCol] = Measures[k];

			ZTRange lastMeasRange = null;

			//first row of the current object
			int objRow = tableDescriptRow;

			for (int i = 0; i < objects.Length; i++, objRow += range.Count) {
				//object index
				string ObjIndex = i.ToString();

				// Fixed objects share one geometry across all planes, so the slice at (0,0) keys
				// every row of the object. ImportFixedMeasurements matches on the first of those
				// rows.
				Cluster cl_temp = objects[i].GetSlice(0, 0);

				//object bounding rect upper left x
				string X = (cl_temp == null) ? "Unknown" : ((int) cl_temp.UpperLeftX).ToString();
				string Y = (cl_temp == null) ? "Unknown" : ((int) cl_temp.UpperLeftY).ToString();
				string W = (cl_temp == null) ? "Unknown" : ((int) cl_temp.Width      ).ToString();
				string H = (cl_temp == null) ? "Unknown" : ((int) cl_temp.Height     ).ToString();

				//fill each row with same value
				int offset = objRow;
				// Rows run T-outer and Z-inner, the same order the resampled series is written
				// below starting at objRow.
				for (int t = 0; t < range.T.Count; t++) {
					for (int z = 0; z < range.Z.Count; z++) {
						//object index
						table[offset, 0] = ObjIndex;
						//z
						table[offset, 1] = z.ToString();
						//t
						table[offset, 2] = t.ToString();
						//object bounding rect upper left x
						table[offset, 3] = X;
						//object bounding rect upper left y
						table[offset, 4] = Y;
						//object width
						table[offset, 5] = W;
						//object height
						table[offset, 6] = H;

						offset++;
					}
				}

				//now fill column of measure values
				string fillText = double.NaN.ToString();

				using (IJob trackController = controller.StartNestedJob(Measures.Length)) {
					for (int j = 0; j < Measures.Length; j++) {
						subSample = DataManager.Instance.GetSeries(Measures[j], objects[i], out lastMeasRange);
						if (subSample == null) {
							//did not exist, fill in by missing-term
							for (int tt = 0; tt < range.Count; tt++)
								table[objRow + tt, j + tableDescriptCol] = fillText;
						}
						else {
							if (lastMeasRange == null) {
								//backwards compatibility support for loading measures calculated over a ROI time series
								if (subSample.Length == range.Count && range.Z.Count == 1) {
									lastMeasRange = range;
								}
								else {
									lastMeasRange = new ZTRange(Range.Infinite, new Range(subSample.Length - 1));
								}
							}

							//handle the case when the fixed 2D object measures are defined on different fov than being exported
							if (lastMeasRange != range) {
								subSample = ZTRange.Resample(subSample, lastMeasRange, range, double.NaN);
							}

							for (int tt = 0; tt < subSample.Length; tt++)
								//'r' writes to full precision
								table[objRow + tt, j + tableDescriptCol] = subSample[tt].ToString("r");
						}

						trackController.AbortThrow();
						trackController.Advance();
					}
				}
			}//for i

			TableUtil.WriteCsv(table, path);
			return true;
		}

		/// <summary>Writes labels to CSV by exporting object labels per object in objects </summary>
		/// <param name="path">The absolute file path.</param>
		/// <param name="fov">The fov from which to retrieve labels.</param>
		/// <param name="range">The fov extent restricted to measures to export.</param>
		/// <param name="controller">For progress.</param>
		/// <returns>Whether there were any labels to save..</returns>
		static bool ExportObjectLabeling(string path, Field fov, ZTRange range, IJobController controller) {
			if (string.IsNullOrEmpty(path)) throw new ArgumentException("Missing path.");
			if (fov == null) throw new ArgumentNullException("fov");
			if (range == null) throw new ArgumentNullException("range");

			//safe to not AquireLabeling because objects will be loaded to CSV, nothing stored in data manager here
			ObjectLabelManager labeling = DataManager.Instance.GetDecisionLabelManager(fov);
			if (labeling == null) return false;

			List<Pair<Feature, ObjectLabel>> objsLabelingPair_primaryObjs= new List<Pair<Feature, ObjectLabel>>();
			foreach (DictionaryEntry de in labeling.LabelTable) {
				Feature f = de.Key as Feature;
				// The label table may hold objects of other fields. Only keys that belong to fov
				// and carry an ObjectLabel are written.
				if (f != null && f.Field == fov && de.Value is ObjectLabel) {
					objsLabelingPair_primaryObjs.Add(new Pair<Feature, ObjectLabel>(f, (ObjectLabel) de.Value));
				}
			}

			if (objsLabelingPair_primaryObjs.Count == 0) return false;

			// Rows are sized for 3 headers, all template labels, 1 object header and one per
			// object. Null labels and objects without a slice leave trailing rows empty.
			string[,] labelTable = new string[3 + labeling.LabelTmpl.Count + 1 + objsLabelingPair_primaryObjs.Count, 7];

			labelTable[0, 0] = "Label Count";
			labelTable[0, 1] = "Label Template Name";

			labelTable[1, 0] = labeling.LabelTmpl.Count.ToString();
			labelTable[1, 1] = labeling.LabelTmpl.Name;
			
			labelTable[2, 0] = "Label Name";
			labelTable[2, 1] = "R";
			labelTable[2, 2] = "G";
			labelTable[2, 3] = "B";
			labelTable[2, 4] = "Description";

			int rowOffset = 3;
			foreach (ObjectLabel label in labeling.LabelTmpl.Labels) {
				if (label != null) {
					labelTable[rowOffset, 0] = label.Name;
					labelTable[rowOffset, 1] = label.Color.R.ToString();
					labelTable[rowOffset, 2] = label.Color.G.ToString();
					labelTable[rowOffset, 3] = label.Color.B.ToString();
					labelTable[rowOffset, 4] = label.Description;
					rowOffset++;
				}
			}

			labelTable[rowOffset, 0] = "Z";
			labelTable[rowOffset, 1] = "T";
			labelTable[rowOffset, 2] = "X";
			labelTable[rowOffset, 3] = "Y";
			labelTable[rowOffset, 4] = "Width";
			labelTable[rowOffset, 5] = "Height";
			labelTable[rowOffset, 6] = "Label Name";
			rowOffset++;

			for (int i = 0; i < objsLabelingPair_primaryObjs.Count; i++) {
				// An object is keyed by its Z, T and bounding box at its own location.
				// ImportLabeling matches fov objects on exactly these six integers.
				Cluster cl_temp = objsLabelingPair_primaryObjs[i].First.GetSlice((int) objsLabelingPair_primaryObjs[i].First.Location.Z, (int) objsLabelingPair_primaryObjs[i].First.Location.T);
				if (cl_temp != null) {
					labelTable[rowOffset, 0] = ((int) objsLabelingPair_primaryObjs[i].First.Location.Z).ToString();
					labelTable[rowOffset, 1] = ((int) objsLabelingPair_primaryObjs[i].First.Location.T).ToString();
					labelTable[rowOffset, 2] = ((int) cl_temp.UpperLeftX).ToString();
					labelTable[rowOffset, 3] = ((int) cl_temp.UpperLeftY).ToString();
					labelTable[rowOffset, 4] = ((int) cl_temp.Width      ).ToString();
					labelTable[rowOffset, 5] = ((int) cl_temp.Height     ).ToString();
					labelTable[rowOffset, 6] = objsLabelingPair_primaryObjs[i].Second.Name;
					rowOffset++;
				}
			}

			TableUtil.WriteCsv(labelTable, path);
			return true;
		}

		/// <summary>Deteremines whether trajectories are present.  They are considered present during a pause if an orphaned trajectory is present.</summary>
		static bool ContainsTrajectory(Field fov) {
			if (fov == null) return false;

			foreach (Feature f in fov.Objects) {
				// The first clause finds a trajectory start: a node with a successor and no linked
				// predecessor. The second finds a lone node named "Traj…" or "Track…", which stays
				// a trajectory even with no links.
				if (f.Successor != null && (f.Predecessor == null || f.Predecessor.Successor == null) || (f.Predecessor == null && f.Successor == null && (f.Name.StartsWith("Traj") || f.Name.StartsWith("Track"))))
					//leaf trajectory node or isolated trajectory
					return true;
			}

			return false;
		}

		/// <summary>Exports trajectory information.</summary>
		static bool ExportTrajectoryMeasurements(string path, Field fov, ZTRange range, IJobController controller) {
			if (string.IsNullOrEmpty(path)) throw new ArgumentException("Missing path.");
			if (fov == null) throw new ArgumentNullException("fov");
			if (range == null) throw new ArgumentNullException("range");

			Feature[] trajHeads = fov.GetTrajectoriesArray();
			if (trajHeads == null || trajHeads.Length == 0) return false;

			NaturalStringComparer cmp = new NaturalStringComparer();
			// Natural name order, such as "Track 2" before "Track 10", fixes TrajectoryIndex. The
			// import matches by geometry, not by this index.
			Array.Sort(trajHeads, delegate(Feature f1, Feature f2) { return cmp.Compare(f1.Name, f2.Name); });

			//assume subsample object measures MUST have same measures throughout object's lifetime
			string[] Measures = DataManager.Instance.GetStatMeasures(trajHeads[0]);
			if (Measures.Length == 0) return false;

			Array.Sort<string>(Measures);

			//table has measure column (rows) and trajectory index (column) + 3 description rows
			const int tableDescriptRow = 3;
			const int tableDescriptCol = 7;

			//+7 for TrajectoryIndex, Z, T, LocX, LocY, Width, Height
			string[,] table = new string[trajHeads.Length + tableDescriptRow, Measures.Length + tableDescriptCol];

			double[] subSample = null;

			//row 0 data
			table[0, 0] = "Channel Index";
			table[0, 1] = "Mask Index";
			table[0, 2] = "ROI Type";
			table[0, 3] = "Object Count";

			//row 1 data
			table[1, 0] = "-1";
			table[1, 1] = "-1";
			table[1, 2] = "Unknown";
			table[1, 3] = trajHeads.Length.ToString();
			// Columns 4 and 5 hold -1 in row 1 but have no header in row 0, which keeps the layout
			// in line with the fixed table. Only column 3, the count, is read back.
			table[1, 4] = "-1";
			table[1, 5] = "-1";

			Image mask = null;
			for (int i = 0; i < trajHeads.Length && mask == null; mask = ImagingUtility.GetPrimaryMask(trajHeads[i], ObjectManager.Instance), i++);

			if (mask != null) {
				int ch = -1, ma = -1;
				if (!ImagingUtility.LookupChannelMaskIndices(fov, mask, ref ch, ref ma))
					return false;

				table[1, 0] = ch.ToString();
				table[1, 1] = ma.ToString();
				table[1, 2] = (string) trajHeads[0].Tags["ROI Type"];
			}

			//row 2 data
			table[2, 0] = "TrajectoryIndex";
			table[2, 1] = "Z";
			table[2, 2] = "T";
			table[2, 3] = "LocX";
			table[2, 4] = "LocY";
			table[2, 5] = "Width";
			table[2, 6] = "Height";

			for (int i = 0; i < Measures.Length; i++)
				table[2, i + tableDescriptCol] = Measures[i];

			//for Z and T column data

			using (IJob trackController = controller.StartNestedJob(trajHeads.Length)) {

				for (int i = 0; i < trajHeads.Length; i++) {
					// The head's slice at its own Z/T supplies the geometry key used by
					// ImportObjectMeasurementsWithTrajectories and ImportTrajectoryMeasurements.
					Cluster cl_temp = trajHeads[i].GetSlice((int) trajHeads[i].Location.Z, (int) trajHeads[i].Location.T);

					//rows of trajectories without a bounding rect at their location stay empty
					if (cl_temp != null) {
						//Trajectory index
						table[i + tableDescriptRow, 0] = i.ToString();
						//z
						table[i + tableDescriptRow, 1] = ((int) trajHeads[i].Location.Z).ToString();
						//t
						table[i + tableDescriptRow, 2] = ((int) trajHeads[i].Location.T).ToString();
						//object bounding rect upper left x
						table[i + tableDescriptRow, 3] = ((int) cl_temp.UpperLeftX).ToString();
						//object bounding rect upper left y
						table[i + tableDescriptRow, 4] = ((int) cl_temp.UpperLeftY).ToString();
						//object width
						table[i + tableDescriptRow, 5] = ((int) cl_temp.Width      ).ToString();
						//object height
						table[i + tableDescriptRow, 6] = ((int) cl_temp.Height     ).ToString();

						// Values come back in Measures order and are indexed by position. The
						// array is assumed to be as long as Measures.
						subSample = DataManager.Instance.GetValues(Measures, trajHeads[i]);
						for (int j = 0; j < Measures.Length; j++)
							//'r' writes full precision
							table[i + tableDescriptRow, tableDescriptCol + j] = subSample[j].ToString("r");
					}

					trackController.Advance();
					trackController.AbortThrow();
				}//for i
			}//using IJob

			TableUtil.WriteCsv(table, path);
			return true;
		}

		/// <summary>Exports the frames of a field of view to disk.</summary>
		/// <param name="field">The fov to export.</param>
		/// <param name="range">The range of frames to export.</param>
		/// <param name="tempFolderPath">The absolute path to the parent folder.</param>
		/// <param name="controller">For progress.</param>
		/// <returns>Array of filenames.</returns>
		static string[] ExportFovFrames(Field field, ZTRange range, string tempFolderPath, IJobController controller) {
			if (field == null) throw new ArgumentNullException("field");
			if (range == null) throw new ArgumentNullException("range");
			if (string.IsNullOrEmpty(tempFolderPath)) throw new ArgumentException("tempFolderPath");

			int planeZ = 0;
			int planeT = 0;

			string fileName;
			List<string> fovFrames = new List<string>();

			using (IJob opController = controller.StartNestedJob(2.0)) {

				// The fast path writes raw pixels directly. It applies only when nothing else must
				// be drawn or encoded: no compression, one channel, no masks and no objects.
				if (Settings.DefaultCompression == CompressionType.None && field.Channels.Count == 1 && field.Masks.Count == 0 && field.Objects.Count == 0) {
					//use accelerated path

					try {
						Image c = (Image) field.Channels[0];

						using (IJob tracker = controller.StartNestedJob(range.Count)) {

							for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval) {
								planeZ = 0;
								for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval) {
									// File names use plane counters padded to 2 Z digits and 3 T
									// digits, such as "A_z00_t001.tif". Counts above 99 or 999
									// widen the name but stay unique.
									fileName = string.Format("{0}_z{1:00}_t{2:000}", field.Name, planeZ, planeT) + ".tif";
									using (FileStream stream = new FileStream(Path.Combine(tempFolderPath, fileName), FileMode.Create, FileAccess.Write, FileShare.Write))
										QuickTiff.Write(c.GetPixels(z, t, false), c.Width, c.Height, c.Precision, stream);

									fovFrames.Add(fileName);

									tracker.AbortThrow();
									tracker.Advance();

									planeZ++;
								}

								planeT++;
							}
						}

						return fovFrames.ToArray();
					}
					catch {
						//fallback to long export
						for (int i = 0; i < fovFrames.Count; ++i) {
							try { File.Delete(Path.Combine(tempFolderPath, fovFrames[i])); }
							catch { }
						}

						fovFrames.Clear();
					}
				}

				//long export path

				planeT = 0;
				using (IJob tracker = controller.StartNestedJob(range.Count)) {
					string fileNameBegin;
					for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval) {
						planeZ = 0;
						for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval) {
							fileNameBegin = string.Format("{0}_z{1:00}_t{2:000}", field.Name, planeZ, planeT);
							fileName = fileNameBegin + ".tif";
							// Only the first plane keeps fixed-T content. Later frames exclude it
							// so that it is not repeated per frame.
							ExportFrame(field, z, t, z != range.Z.Min || t != range.T.Min, fileName, tempFolderPath, controller);
							fovFrames.Add(fileName);

							tracker.AbortThrow();
							tracker.Advance();

							planeZ++;
						}
						planeT++;
					}
				}
			}//using

			return fovFrames.ToArray();
		}

		/// <summary>Exports a single frame of a field of view to a TIFF image.</summary>
		static private void ExportFrame(Field field, int z, int t, bool excludeFixedT, string filename, string folder, IJobController controller) {
			// The clone is renamed to the frame's base name before saving, so each TIFF carries
			// its own name.
			Field f = field.Clone(z, t, excludeFixedT, false, false, true);
			f.Name = FileUtil.GetBaseName(filename);

			MainGUI.Modules.CoreModule.Instance.SaveFov(f, Path.Combine(folder, filename), controller, ErrorPolicy.Fatal);
		}
		#endregion

		/// <summary>Exports fov slices, measurements, and field/object information to comprised fov, where the input folderPath is the parent folder of files to be written includeing.</summary>
		/// <param name="field">Fov to export.</param>
		/// <param name="range">The fov extent restricted to measures to export.</param>
		/// <param name="folderPath">Absolute path to save parent directory.</param>
		/// <param name="pathCheck">Action to validate paths defining replacement of existing filepaths to new filepaths.</param>
		/// <param name="controller">For progress.</param>
		static public void ExportFov(Field field, ZTRange range, string folderPath, Action<string[]> pathCheck, IJobController controller) {
			if (field == null) return;
			// Tracked fields are always exported whole. Trajectory links and stitched series span
			// all frames, so a sub-range would break them.
			if (range == null || ContainsTrajectory(field)) {
				range = ZTRange.GetRange(field);
			}
			else {
				range = range.GetIntersection(field);
			}

			if (ZTRange.IsNullOrEmpty(range)) throw new ApplicationException("No frames selected.");

			// The order is fixed: the names array is indexed below. pathCheck sees all eight full
			// paths before anything is written.
			string[] names = new string[] { "{0}_TFrames", "{0}_TMeas", "{0}_FieldMeas.csv", "{0}_FixedMeas.csv", "{0}_TrajectoryMeas.csv", "{0}_Index.csv", "{0}_Info.xml", "{0}_ObjectLabeling.csv" };
			names = Array.ConvertAll(names, s => Path.Combine(folderPath, string.Format(s, field.Name)));

			pathCheck(names);

			string fovFramesPath        = names[0];
			string objectMeasuresPath   = names[1];
			string fieldMeasuresPath    = names[2];
			string fixedMeasuresPath    = names[3];
			string trajMeasuresPath     = names[4];
			string indexFilePath        = names[5];
			string fieldInfoPath        = names[6];
			string objectLabelingPath   = names[7];
	 
			//make temp dirs

			using (IJob tracker = controller.StartJob(3, "Saving Fov")) {
				// Frames and object measures are first written to "_TEMP" folders. The existing
				// output folders are replaced only after every table and the index have been
				// written.
				string fovFrameTempFolder       = fovFramesPath      + "_TEMP";
				string objectMeasuresTempFolder = objectMeasuresPath + "_TEMP";

				// Stale temp folders from an earlier run are removed first, so leftover files
				// cannot be taken as part of this export.
				if (Directory.Exists(fovFrameTempFolder)) Directory.Delete(fovFrameTempFolder, true);
				if (Directory.Exists(objectMeasuresTempFolder)) Directory.Delete(objectMeasuresTempFolder, true);

				string[] fovFrames = null;
				using (IJob frameController = controller.StartNestedJob(1.0, "Exporting frames...")) {
					try {
						Directory.CreateDirectory(fovFrameTempFolder);
					}
					catch (Exception e) {
						throw new ApplicationException(string.Format("Unable to create '{0}'.", fovFramesPath), e);
					}

					try {
						fovFrames = ExportFovFrames(field, range, fovFrameTempFolder, controller);
					}
					catch {
						//clean up frame folder
						try { Directory.Delete(fovFrameTempFolder, true); }
						catch { }
						throw;
					}
				}

				tracker.Advance();
				tracker.AbortThrow();

				string[] objMeas = null;
				using (IJob objMeasController = controller.StartNestedJob(1.0, "Exporting measurements...")) {


					try {
						Directory.CreateDirectory(objectMeasuresTempFolder);
					}
					catch (Exception e) {
						throw new ApplicationException(string.Format("Unable to create object measurement folder '{0}'.  Skipping.", objectMeasuresTempFolder), e);
					}

					//object measures
					if (objectMeasuresPath != null) {
						objMeas = ExportFrameMeasurements(field, range, objectMeasuresTempFolder, controller);
					}

				}

				tracker.Advance();
				tracker.AbortThrow();

				using (IJob measController = controller.StartNestedJob(1.0, "Exporting measurements...")) {

					try {
						//table measures
						if (!ExportFieldMeasurements(fieldMeasuresPath, field, range, controller))
							fieldMeasuresPath = "None";

						if (!ExportFixedMeasurements(fixedMeasuresPath, field, range, controller))
							fixedMeasuresPath = "None";

						if (!ExportTrajectoryMeasurements(trajMeasuresPath, field, range, controller))
							trajMeasuresPath = "None";

						if (!ExportObjectLabeling(objectLabelingPath, field, range, controller))
							objectLabelingPath = "None";

						//index file
						int commonLength = folderPath.Length;
						// This uses the same root-drive rule as ExportIndexFile when making the
						// subfolder names relative.
						if (commonLength > 3) commonLength++;

						ExportIndexFile(
							indexFilePath,
							field,
							range,
							fieldMeasuresPath,
							fixedMeasuresPath,
							trajMeasuresPath,
							objectLabelingPath,
							fovFrames,
							fovFramesPath.StartsWith(folderPath) ? fovFramesPath.Substring(commonLength) : fovFramesPath,
							objMeas,
							(objectMeasuresPath != null && objectMeasuresPath.StartsWith(folderPath)) ? objectMeasuresPath.Substring(commonLength) : objectMeasuresPath
							);

						FileUtil.Write(names[6], ImagingUtility.EncodeTags(ImagingUtility.PrepTagsForEncoding(field, true)));

						//finalize results
						try {
							if (Directory.Exists(fovFramesPath))
								Directory.Delete(fovFramesPath, true);

							if (Directory.Exists(objectMeasuresPath))
								Directory.Delete(objectMeasuresPath, true);

							if (Directory.Exists(fovFrameTempFolder))
								Directory.Move(fovFrameTempFolder, fovFramesPath);

							if (Directory.Exists(objectMeasuresTempFolder)) {
								// objMeas is null when no plane produced a row list. The empty
								// temp folder is then discarded instead of replacing the output.
								if (objMeas != null)
									Directory.Move(objectMeasuresTempFolder, objectMeasuresPath);
								else
									Directory.Delete(objectMeasuresTempFolder, true);
							}
						}
						catch (Exception e) {
							// Answering yes keeps the files as written, including any leftover
							// "_TEMP" folders. Answering no throws, and the outer handler removes
							// the outputs.
							if (!MainForm.AskYesNo("Unable to rename temporary folders to indexed folder names.\n\nLeave output as is?", "Folder organization error"))
								throw new AbortException("User cancelled.", e);
						}
					}
					catch {
						//clean up everything
						try { Directory.Delete(fovFrameTempFolder, true); }
						catch { }

						try { Directory.Delete(objectMeasuresTempFolder, true); }
						catch { }

						try { File.Delete(indexFilePath); }
						catch { }

						try { File.Delete(fieldInfoPath); }
						catch { }

						// Paths set to "None" were never written and are skipped. Any exception is
						// rethrown after cleanup.
						if (fieldMeasuresPath != "None") {
							try { File.Delete(fieldMeasuresPath); }
							catch { }
						}

						if (fixedMeasuresPath != "None") {
							try { File.Delete(fixedMeasuresPath); }
							catch { }
						}

						if (trajMeasuresPath != "None") {
							try { File.Delete(trajMeasuresPath); }
							catch { }
						}

						if (objectLabelingPath != "None") {
							try { File.Delete(objectLabelingPath); }
							catch { }
						}

						throw;
					}
				}

				tracker.Advance();
				tracker.AbortThrow();
			}
		}


		/// <summary>Export all table-based measurements and trajectory measurements.</summary>
		/// <param name="field">Fov to export.</param>
		/// <param name="range">The fov extent restricted to measures to export.</param>
		/// <param name="folderPath">Absolute path to save parent directory.</param>
		/// <param name="pathCheck">Action to validate paths defining replacement of existing filepaths to new filepaths.</param>
		/// <param name="controller">For progress.</param>
		static public void ExportAllMeasurements(Field field, ZTRange range, string folderPath, Action<string[]> pathCheck, IJobController controller) {
			if (field == null) return;
			// This follows the same rule as ExportFov: tracked fields always use their full range.
			if (range == null || ContainsTrajectory(field)) {
				range = ZTRange.GetRange(field);
			}
			else {
				range = range.GetIntersection(field);
			}

			// Unlike ExportFov, an empty range writes nothing and is not an error.
			if (ZTRange.IsNullOrEmpty(range)) return;

			string[] names = new string[] { "{0}_TMeas", "{0}_FieldMeas.csv", "{0}_FixedTMeas.csv" };
			//no frame saving w/ AllMeasurements 
			names = Array.ConvertAll(names, s => Path.Combine(folderPath, string.Format((string) s, field.Name)));

			pathCheck(names);

			string objectMeasuresPath = names[0];
			string fieldMeasuresPath  = names[1];
			string fixedMeasuresPath  = names[2];

			//make object measurement dir
			if (!Directory.Exists(objectMeasuresPath)) {
				try {
					Directory.CreateDirectory(objectMeasuresPath);
				}
				catch (Exception e) {
					throw new ApplicationException("Failed to create directory " + objectMeasuresPath, e);
				}
			}

			//object stats
			ExportFrameMeasurements(field, range, objectMeasuresPath, controller);

			//table measures
			ExportFieldMeasurements(fieldMeasuresPath, field, range, controller);
			ExportFixedMeasurements(fixedMeasuresPath, field, range, controller);
		}

		/// <summary>Writes measurements to CSV by exporting data rows for each non-null slice in a given fov.</summary>
		/// <param name="field">The fov from which to retrieve measurements.</param>
		/// <param name="range">The fov extent restricted to measures to export.</param>
		/// <param name="tempFolderPath">The absolute directory path in which to write the files.</param>
		/// <param name="controller">Job controller for progress and preview.</param>
		static string[] ExportFrameMeasurements(Field field, ZTRange range, string tempFolderPath, IJobController controller) {
			if (field == null) throw new ArgumentNullException("field");
			if (range == null) throw new ArgumentNullException("range");
			if (string.IsNullOrEmpty(tempFolderPath))  throw new ArgumentException("tempFolderPath");

			Subset[] subsets = (Subset[]) ObjectManager.Instance.GetObjects(typeof(Subset));

			List<string> fieldMaskMeasFiles = new List<string>();

			using (IJob tracker = controller.StartNestedJob(range.Count, "Exporting measurements...")) {

				for (int t = range.T.Min, tIndex = 0; t <= range.T.Max; t += range.T.Interval, tIndex++) {
					for (int z = range.Z.Min, zIndex = 0; z <= range.Z.Max; z += range.Z.Interval, zIndex++) {
						// Objects are sorted so that the row order in ObjMeas matches the indices
						// written to the ObjSets file of the same plane.
						HashSet<Feature> zt2d_objs = field.GetPrimaryObjects(z, t, false);
						if (CollUtil.IsNullOrEmpty<Feature>(zt2d_objs)) {
							// Exactly one entry is added per plane, in T-outer, Z-inner order. The
							// index file relies on this to line up entries with frames.
							fieldMaskMeasFiles.Add("None");
						}
						else {
							//copy objs of a frame in sorted order
							Feature[] zt2d_objs_array = new Feature[zt2d_objs.Count];
							zt2d_objs.CopyTo(zt2d_objs_array, 0);
							Array.Sort<Feature>(zt2d_objs_array);
							string fileName;
							//export each object measurements at fov plane z, t
							fileName = string.Format("{0}_ObjMeas_z{1:000}_t{2:000}.csv", field.Name, zIndex, tIndex);
							if (ExportObjectMeasurements(Path.Combine(tempFolderPath, fileName), zt2d_objs_array, z, t)) {
								fieldMaskMeasFiles.Add(fileName);

								if (subsets != null) {
									fileName = string.Format("{0}_ObjSets_z{1:000}_t{2:000}.txt", field.Name, zIndex, tIndex);
									StringBuilder text = new StringBuilder();
									foreach (Subset ss in subsets)
										FormatSubset(zt2d_objs_array, ss, text);

									// Subset files are written only when at least one subset has a
									// member in the plane. The import checks that the file exists.
									if (text.Length > 0) {
										FileUtil.Write(Path.Combine(tempFolderPath, fileName), text.ToString());
									}
								}
							}
							else
								fieldMaskMeasFiles.Add("None");
						}

						tracker.AbortThrow();
						tracker.Advance();
					}
				}

				string[] retVal = (fieldMaskMeasFiles.Count == 0) ? null : fieldMaskMeasFiles.ToArray();

				return retVal;
			}
		}

		/// <summary>Exports a slice of measurements for each subset in an fov.</summary>
		static public List<string> ExportAllMeasuresByTab(Field field, string saveFolderPath, IJobController controller) {
			List<string> triedFiles = new List<string>();
			string fileName = string.Empty;

			if (field == null || saveFolderPath == null)
				return triedFiles;

			// Tracked fields are not exported by tab. The list returned is then empty.
			if (ContainsTrajectory(field))
				return triedFiles;

			//Field
			fileName = "Summary.csv";
			try {
				// Each export is tried independently. A failure leaves its file out of the list
				// without stopping the others.
				if (ExportFieldMeasurements(Path.Combine(saveFolderPath, fileName), field, ZTRange.FirstIndex, controller)) {
					triedFiles.Add(fileName);
				}
			}
			catch { }

			//FOV
			fileName = field.Name + ".csv";

			Feature[] objs = new Feature[field.Objects.Count];

			field.Objects.CopyTo(objs, 0);

			try {
				if (objs.Length > 0 && ExportObjectMeasurements(Path.Combine(saveFolderPath, fileName), objs, 0, 0))
					triedFiles.Add(fileName);
			}
			catch { }

			//Object Sets
			Subset[] subsets = (Subset[]) ObjectManager.Instance.GetObjects(typeof(Subset));

			if (subsets != null) {
				foreach (Subset ss in subsets) {
					if (ss.Objects.Count > 0) {
                                                objs = new Feature[ss.Objects.Count];
						ss.Objects.CopyTo(objs, 0);

						fileName = ss.Name + ".csv";
						try {
							if (ExportObjectMeasurements(Path.Combine(saveFolderPath, fileName), objs, 0, 0))
								triedFiles.Add(fileName);
						}
						catch { }
					}
				}
			}

			return triedFiles;
		}

		/// <summary>Writes formatted details about the given subset.</summary>
		/// <remarks>Records missing objects as dashes.</remarks>
		static void FormatSubset(Feature[] set, Subset subset, StringBuilder text) {
			if (subset.Objects.Count == 0)
				return;

			StringBuilder membership = new StringBuilder();

			int memberStart = -1;
			for (int i = 0; i < set.Length; i++) {
				if (subset.Objects.Contains(set[i])) {
					if (memberStart == -1)
						memberStart = i;
				}
				else if (memberStart != -1) {
					if (memberStart == i - 1)
						membership.AppendFormat("{0}, ", memberStart);
					else
						membership.AppendFormat("{0}-{1}, ", memberStart, i - 1);

					memberStart = -1;
				}
			}

			// Nothing is written when no object of set is a member of the subset.
			if (membership.Length == 0 && memberStart == -1)
				return;

			if (memberStart != -1) {
				if (memberStart == set.Length - 1)
					membership.AppendFormat("{0}", memberStart);
				else
					membership.AppendFormat("{0}-{1}", memberStart, set.Length - 1);
			}
			else membership.Remove(membership.Length - 2, 2);

			// Tag fields come before the name, each followed by ": ". The reader takes the
			// second-last field as the name and the last as the indices.
			if (subset.Tags.Contains("DecisionRecipe"))
				text.AppendFormat("{0}: ", subset.Tags["DecisionRecipe"]);

			if (subset.Tags.Contains("DecisionRecipeName"))
				text.AppendFormat("{0}: ", subset.Tags["DecisionRecipeName"]);

			if (subset.Tags.Contains("LabelColor"))
				text.AppendFormat("{0}: ", new ColorWrapper((Color) subset.Tags["LabelColor"]).Hex);

			text.AppendFormat("{0}: ", string.IsNullOrEmpty(subset.Name) ? "Subset" : subset.Name);

			text.Append(membership.ToString());

			text.AppendLine();
		}

		/// <summary>Determines whether the index column exists and is not None.</summary>
		static bool Exists(string[,] table, int col) { return table.GetLength(1) > col && !table[1, col].Equals("None"); }

		/// <summary>Loads a fov from an index file, along with its measurements and labels when enabled.</summary>
		static public Field ImportIndexFile(string indexFilePath, IJobController controller) {
			string jobMessage = string.Format("Importing {0}...", Path.GetFileName(indexFilePath));
			using (IJob task = controller.StartNestedJob(2, jobMessage)) {

				string [,] table = null;

				//reads index
				string parentFolder;

				using (controller.StartNestedJob(1.0, "Reading...")) {
					parentFolder = Path.GetDirectoryName(indexFilePath);
					table = TableUtil.ReadCsv(indexFilePath);
					// The index needs at least its two header rows plus the frame header, and the
					// path and measurement columns.
					if (table == null || table.GetLength(0) < 3 || table.GetLength(1) < 4)
						throw new ApplicationException("Invalid index file.");
                                }
                                task.Advance();
                                task.AbortThrow();

				//Row and column constants
				const int pathCol             = 2;
				const int measurementCol      = 3;
				// measurementCol and fieldMeasCol share column 3. Row 1 holds the field measures
				// path, and plane rows hold the object measures path.
				const int fieldMeasCol          = 3;
				const int fixedMeasCol          = 4;
				// Column 5 holds the trajectory measures file. Its presence selects the import
				// that rebuilds tracks.
				const int objMeasCol            = 5;
				const int labelCol              = 6;

				int z = System.Convert.ToInt32(table[1, 0]);
				int t = System.Convert.ToInt32(table[1, 1]);
				int count = z * t;

                                Field fov = null;

				if (count > 0) {
					int firstindex = 3;
					//empty index table still loads with this same result since count is 0
					if (table.GetLength(0) < firstindex)
						throw new ApplicationException("Index file is missing rows.");

					// A truncated index is loaded as a Z=1 time series of the rows it has. For
					// example a 2×5 index with 7 plane rows loads as 1×7.
					if (table.GetLength(0) < firstindex + count) {
						Msg.Note("Index file reports {0} frames but contains only {1}.  Loading existing as simple time series.", count, table.GetLength(0) - firstindex);
						z = 1;
						t = table.GetLength(0) - firstindex;
						count = t;
					}

					string[] paths = new string[count];

					for (int i = 0; i < count; i++) {
						paths[i] = table[firstindex + i, pathCol];
						if (string.IsNullOrEmpty(paths[i]) || paths[i] == "None")
							throw new ApplicationException("Index file does not specify all paths.");

						paths[i] = Path.Combine(parentFolder, paths[i]);
					}

					using (IJob footController = controller.StartNestedJob(1.0, "Loading FOV...")) {

                                                // Loading and every import run in one ambient
                                                // transaction with a 24 hour timeout. Any exception
                                                // before Complete leaves it uncommitted.
                                                using (System.Transactions.TransactionScope footScope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, TimeSpan.FromHours(24))) {

							fov = ImageReaderFieldLoader.Load(paths, z, t, ObjectManager.Instance, controller, Settings.DelayLoading).Fov;
							if (fov == null)
								throw new ApplicationException("Unable to load FOV components.");

							fov.Name = table[1, 2];

							ObjectManager.Instance.Import(fov);

							if (Settings.LoadSaveObjectsAndData) {
								using (controller.StartNestedJob(3.0, "Loading object measurements...")) {
									for (int i = 0; i < count; i++) {
										// paths is reused for object measure files, still one per
										// plane in T-outer, Z-inner order.
										if (table[firstindex + i, measurementCol] == "None")
											paths[i] = "None";
										else
											paths[i] = Path.Combine(parentFolder, table[firstindex + i, measurementCol]);
									}

									if (Exists(table, objMeasCol))
										ImportObjectMeasurementsWithTrajectories(fov, paths, Path.Combine(parentFolder, table[1, objMeasCol]));
									else
										ImportObjectMeasurements(fov, paths);
								}

								footController.Advance();
								footController.AbortThrow();

								if (Exists(table, fieldMeasCol)) {
									using (controller.StartNestedJob(1.0, "Loading field measurements...")) {
										ImportFieldMeasurements(fov, Path.Combine(parentFolder, table[1, fieldMeasCol]));
									}
								}

								footController.Advance();
								footController.AbortThrow();

								if (Exists(table, fixedMeasCol)) {
									using (controller.StartNestedJob(1.0, "Loading fixed measurements...")) {
										ImportFixedMeasurements(fov, Path.Combine(parentFolder, table[1, fixedMeasCol]));
									}
								}

								footController.Advance();
								footController.AbortThrow();

								if (Exists(table, labelCol)) {
									using (controller.StartNestedJob(1.0, "Loading labels...")) {
										ImportLabeling(fov, Path.Combine(parentFolder, table[1, labelCol]));
									}
								}

								footController.Advance();
								footController.AbortThrow();

								// The info file sits next to the index and shares its prefix, such
								// as "X_Index.csv" and "X_Info.xml". The older "_Info.as" is tried
								// when the XML is missing.
								if (indexFilePath.EndsWith("_Index.csv")) {
									try {
										string commonFilePathImage = StringUtil.Slice(indexFilePath, -"_Index.csv".Length);
										string infoPath = commonFilePathImage + "_Info.xml";
										string infoPathOld = commonFilePathImage + "_Info.as";
										if (File.Exists(infoPath)) {
											//restore fov tags without changing existing tags
											ImagingUtility.AddModelTags(fov.Tags, File.ReadAllText(infoPath));
											ImagingUtility.RestoreFovStateFromTags(fov);
											ImagingUtility.DecodeChannelAndMaskTags(fov, fov.Tags);
										}
										else if (File.Exists(infoPathOld)) {
											DraremexTiff.Load(fov, infoPathOld, ObjectManager.Instance, null, false, false, false);
										}
									}
									catch (System.Exception e) {
										Msg.Debug(e);
									}
								}
							}

							footScope.Complete();
						}
					}
                                }

				return fov;
			}
		}

		/// <summary>Imports ROI measurements files (with presence absence files) to prevent measurements in CSV files to be imported to wrong ROI location.</summary>
		/// <param name="fov">The fov of measures and rois.</param>
		/// <param name="paths">Paths for each fov plane, in order of SpatialPlaneTemporalPlane.</param>
		static private bool ImportObjectMeasurements(Field fov, string[] paths) {
			// There must be one path per plane, BaseDepth × BaseSpan, which equals the index row
			// count after the truncation fallback.
			if (paths == null || paths.Length != fov.BaseDepth * fov.BaseSpan)
				throw new ArgumentException("Path count does not match FOV dimensions.");

			string findPath = null;
			int i, j;
			for (i = 0; i < paths.Length; i++) {
				if (!paths[i].Equals("None")) {
					findPath = paths[i];
					break;
				}
			}

			//object measures not existing; return true, indicating nothing to do
			if (findPath == null)
				return true;

			string[,] measTable = null;

			//reading object measurements, if fails, they are taken to be nonexisting
			try {
				measTable = TableUtil.ReadCsv(findPath);
			}
			catch (Exception e) { Msg.Debug(e); }

			//much one row of measures name
			if (measTable == null || measTable.GetLength(0) < 3)
				return false;

			//4 beginning cols (geometry), 3 header rows
			const int begMeasCol = 4;
			const int endMeasCol = 3;

			int measCount = measTable.GetLength(1) - begMeasCol;
			int objCount  = measTable.GetLength(0) - endMeasCol;

			string[] measName = new string[measCount];
			for (i = 0; i < measCount; i++) {
				measName[i] = measTable[2, i + begMeasCol];
				// Trailing empty header cells end the measure list, because a CSV row can be wider
				// than its names.
				if (measName[i] == "") {
					measCount = i;
					measName  = ArrayUtil.Slice(measName, measCount);
					break;
				}
			}

			Image mask = GetPrimaryMask(fov, measTable[0, 0], measTable[0, 1], measTable[1, 0], measTable[1, 1]);
			if (mask == null) return false;

			string primaryRoiType = measTable[1, 2];

			Dictionary<string, Subset> resultsSubsets = new Dictionary<string, Subset>();

			Stopwatch sw = null;
			// On the UI thread the message loop is pumped every 3 seconds, so the window keeps
			// responding during long loads.
			if (!MainGUI.MainForm.Instance.InvokeRequired) {
				sw = new Stopwatch();
				sw.Start();
			}

			int planeCount = 0;
			for (int t = 0; t < fov.BaseSpan; t++) {
				for (int z = 0; z < fov.BaseDepth; z++) {
					if (sw != null && sw.ElapsedMilliseconds > 3000) {
						Application.DoEvents();
						sw.Reset();
						sw.Start();
					}

					//check zt update bounds in current loop
					if (t < mask.Span && z < mask.Depth) {
						SVConnComponentsResult labelResult   = null;
						SVRowWiseImage         maskLabelImage = null;

						MaskConversion.LabelObjectMask(mask, z, t, ref labelResult, ref maskLabelImage);

						// ROIs are regenerated from the mask, and CSV rows are bound to them only
						// when X, Y, W and H match exactly.
						Feature[] objs = MaskConversion.ConvertMaskToROIs(mask, null, maskLabelImage, labelResult.NumCC, false, true, true, z, t);

						if (maskLabelImage != null) maskLabelImage.Dispose();

						//keep copy for matching to CSV spatial extent
						foreach (Feature f in objs) {
							//for truthful measurements of fov regions; do not use "Primary" since that is for big segments
							f.Tags["ROI Type"] = primaryRoiType;
							f.Tags["PrimaryObject"] = true;
						}

						//spatial geometry keys
						int[,] objsGeom = new int[objs.Length, 4];
						bool[] objsStatus  = new bool[objs.Length];

						for (int k = 0; k < objs.Length; k++) {
							Cluster cl_temp = objs[k].GetSlice(z, t);
							if (cl_temp == null) {
								objsGeom[k, 0] = -1;
								objsGeom[k, 1] = -1;
								objsGeom[k, 2] = -1;
								objsGeom[k, 3] = -1;
							}
							else {
								objsGeom[k, 0] = (int) cl_temp.UpperLeftX;
								objsGeom[k, 1] = (int) cl_temp.UpperLeftY;
								objsGeom[k, 2] = (int) cl_temp.Width;
								objsGeom[k, 3] = (int) cl_temp.Height;
							}
						}

						//continue reading object measurements as needed, the files are specified for ANY plane where feasible (image exists) in the saved dataset
						if (!paths[planeCount].Equals("None")) {
							//(re)read measurements table
							measTable = TableUtil.ReadCsv(paths[planeCount]);

							objCount  = measTable.GetLength(0) - endMeasCol;

							// Series row 0 is unused. Row j holds the j-th object row of the CSV,
							// and csvAssocObjs[j-1] is its ROI or null.
							double[,,] series = new double[objCount + 1, 1, measName.Length];

							//read csv match spatial geometry to the objs with rois
							Feature[] csvAssocObjs = new Feature[objCount];
							for (j = 1; j <= objCount; j++) {
								int begIndex = j + endMeasCol - 1;

								//extent keys of this measure from CSV table
								int x, y, w, h;

								for (int k = 0; k < measName.Length; k++) {
									// Values are parsed before the geometry check, so a
									// non-numeric cell throws even for an unmatched row.
									series[j, 0, k] = double.Parse(measTable[begIndex, k + begMeasCol]);
								}

								if (int.TryParse(measTable[begIndex, 0], out x)
										&& int.TryParse(measTable[begIndex, 1], out y)
										&& int.TryParse(measTable[begIndex, 2], out w)
										&& int.TryParse(measTable[begIndex, 3], out h)) {
									for (int k = 0; k < objs.Length; k++) {
										//find match CSV geom with a fov ROI
										if (x == objsGeom[k, 0] && y == objsGeom[k, 1] && w == objsGeom[k, 2] && h == objsGeom[k, 3]) {
											csvAssocObjs[j - 1] = objs[k];
											objsStatus[k] = true;
											break;
										}
									}
								}
							}//for j

							//csv associated values loaded grouped by each measure
							DataManager.Instance.AddSeries(measName, DataManager.Instance.AcquireSampleIDs(csvAssocObjs), new ZTRange[]{DataManager.GetSingleFrameRange(z, t)}, series, true);

							//attempt to load subsets for current roi file
							string subsetFile = paths[planeCount].Replace("ObjMeas", "ObjSets").Replace(".csv", ".txt");
							if (File.Exists(subsetFile)) {

								foreach (string line in FileUtil.ReadList(subsetFile)) {
									string[] entries = line.Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries);

									if (entries.Length < 2) continue;

									string resultsName = entries[entries.Length - 2];

									Subset resultsSubset;
									// Subsets with the same name across planes are merged into
									// one, and its tags are taken from the first line seen.
									if (!resultsSubsets.TryGetValue(resultsName, out resultsSubset)) {
										resultsSubset = new Subset();
										resultsSubset.Name = resultsName;
										resultsSubsets[resultsName] = resultsSubset;

										for (int it = 0; it < entries.Length - 2; it++) {
											//load subset settings tags
											ParseSubsetTagEntry(entries[it], resultsSubset.Tags);
										}
									}

									//load indices
									entries = entries[entries.Length - 1].Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
									foreach (string e in entries) {
										int dash = e.IndexOf('-');
										if (dash == -1) {
											int index = int.Parse(e);
											// Indices count CSV data rows in sorted export order.
											// Rows whose geometry matched no ROI are dropped.
											if (index >= 0 && index < csvAssocObjs.Length && csvAssocObjs[index] != null)
												resultsSubset.Objects.Add(csvAssocObjs[index]);
										}
										else {
											int start = int.Parse(e.Substring(0, dash));
											int end = int.Parse(e.Substring(dash + 1));
											// A range needs end > start. Singletons never use a
											// dash.
											if (start >= 0 && end < csvAssocObjs.Length && end > start) {
												for (; start <= end; start++)
													if (csvAssocObjs[start] != null)
														resultsSubset.Objects.Add(csvAssocObjs[start]);
											}
										}
									}
								}
							}

							//remove ROI if no matched geometry in CSV
							for (j = 0; j < objs.Length; j++) {
								if (!objsStatus[j]) {
									// ROIs with no CSV row are dropped from the field, but only on
									// planes that have a measurement file.
									fov.Objects.Remove(objs[j]);
								}
							}
						}//if !=None
					}//if within mask extent

					planeCount++;
				}//for z
			}//for t

			//update measure assoc to fov, also adds ROIs that do not have corresponding measurement values to current fov
			ObjectManager.Instance.Update(fov);

			//add result subsets
			Subset[] pre_subsets = (Subset[]) ObjectManager.Instance.GetObjects(typeof(Subset));

			foreach (Subset newSubset in resultsSubsets.Values) {
				Subset matchedSubset = null;
				foreach (Subset preSubset in pre_subsets) {
					if (newSubset.Name == preSubset.Name) {
						matchedSubset = preSubset;
						break;
					}
				}

				// A subset already loaded with the same name takes the new members instead of
				// being duplicated.
				if (matchedSubset != null)
					matchedSubset.Objects.UnionWith(newSubset.Objects);
				else
					ObjectManager.Instance.Import(newSubset);
			}

			return true;
		}

		/// <summary>Restores a subset tag (label color, decision recipe or its name) from a formatted subset entry.</summary>
		static private void ParseSubsetTagEntry(string entry, IDictionary tags) {
			try {
				// Entry forms are told apart by shape: "#" plus 8 hex digits is a color, a
				// 36-character string with 4 dashes is a Guid, and anything else is a recipe name.
				if (entry.Length == 9 && entry[0] == '#')
					tags["LabelColor"] = new ColorWrapper(entry).C;
				else if (entry.Length == 36 && StringUtil.Count(entry, "-") == 4)
					tags["DecisionRecipe"] = new Guid(entry);
				else if (entry.Length > 0)
					tags["DecisionRecipeName"] = entry;
			}
			catch (Exception e) {
				Msg.Debug(e);
			}
		}

		/// <summary>Imports untracked objects and trajectory information from a measures CSV.</summary>
		/// <param name="field">Field to load.</param>
		/// <param name="paths">Array of CSV paths, one for each event plane.</param>
		/// <param name="trajectoryMeasFile">Trajectory file detailing records.</param>
		static private bool ImportObjectMeasurementsWithTrajectories(Field field, string[] paths, string trajectoryMeasFile) {
			if (paths == null || paths.Length != field.BaseDepth * field.BaseSpan)
				throw new ArgumentException("Path count does not match FOV dimensions.");

			int i = 0, j;
			string findPath = null;
			for (i = 0; i < paths.Length; i++) {
				if (!paths[i].Equals("None")) {
					findPath = paths[i];
					break;
				}
			}

			if (findPath == null)
				return true;

			string[,] measTable = TableUtil.ReadCsv(findPath);

			if (measTable == null || measTable.GetLength(0) < 3)
				return false;

			//4 beginning cols (geometry), 3 header rows
			const int begMeasCol = 4;
			const int endMeasCol = 3;

			int measCount = measTable.GetLength(1) - begMeasCol;
			int objCount = measTable.GetLength(0) - endMeasCol;

			Image mask = GetPrimaryMask(field, measTable[0, 0], measTable[0, 1], measTable[1, 0], measTable[1, 1]);
			if (mask == null) return false;

			if (trajectoryMeasFile.Equals("None"))
				return false;

			//Load Trajectory file
			string[,] trajectoryTable = TableUtil.ReadCsv(trajectoryMeasFile);

			if (trajectoryTable == null || trajectoryTable.GetLength(0) < 3)
				return false;

			int trajCountRowOffset = 3;
			// Coordinates use the TrajectoryMeas layout: a count in row 1 column 3, and rows from
			// 3 with Z..H in columns 1-6.
			int trajCount = Convert.ToInt32(trajectoryTable[1, 3]);
			int[,] trajCoords = new int[trajCount, 6];
			for (i = 0; i < trajCount; i++) {
				int rowOffset_currTrajectory = i + trajCountRowOffset;
				trajCoords[i, 0] = Convert.ToInt32(trajectoryTable[rowOffset_currTrajectory, ZCol]);
				trajCoords[i, 1] = Convert.ToInt32(trajectoryTable[rowOffset_currTrajectory, TCol]);
				trajCoords[i, 2] = Convert.ToInt32(trajectoryTable[rowOffset_currTrajectory, XCol]);
				trajCoords[i, 3] = Convert.ToInt32(trajectoryTable[rowOffset_currTrajectory, YCol]);
				trajCoords[i, 4] = Convert.ToInt32(trajectoryTable[rowOffset_currTrajectory, WCol]);
				trajCoords[i, 5] = Convert.ToInt32(trajectoryTable[rowOffset_currTrajectory, HCol]);
			}


			Stopwatch sw = null;
			if (!MainGUI.MainForm.Instance.InvokeRequired) {
				sw = new Stopwatch();
				sw.Start();
			}

			Hashtable prevTrajHeads = null;

			// Heads with no TrajectoryMeas row are numbered from 10000, which keeps their names
			// apart from the "Track n" names taken from the table.
			int trajCounter = 10000;

			//for trajectory indexing, iterate over all fov planes and import measures
			int tempX = 0, tempY = 0, tempW = 0, tempH = 0, tempObjID = 0;
			int planeCount = 0;
			for (int t = 0; t < field.BaseSpan; t++) {
				for (int z = 0; z < field.BaseDepth; z++) {
					// Links run only from the directly previous plane, in T-outer, Z-inner order.
					// A plane without a file clears the previous heads.
					Hashtable currTrajHeads = new Hashtable();

					if (sw != null && sw.ElapsedMilliseconds > 3000) {
						Application.DoEvents();
						sw.Reset();
						sw.Start();
					}

					if (!paths[planeCount].Equals("None")) {
						//read object measurements
						measTable = TableUtil.ReadCsv(paths[planeCount]);

						//search measure names
						int objID = -1;
						int locX  = -1, locY  = -1;
						int trajP = -1, trajS = -1, state = -1;


						//match column name in table to measure name
						string[] measNames = new string[measCount];
						for (j = 0; j < measCount; j++) {
							measNames[j] = measTable[2, j + begMeasCol];
							if (measNames[j] == "") {
								measCount = j;
								//slice it empty words
								measNames = ArrayUtil.Slice(measNames, measCount);
								break;
							}

							if (measNames[j].Equals("Object ID"))
								objID = j;
							else if (measNames[j].Equals("X"))
								locX = j;
							else if (measNames[j].Equals("Y"))
								locY = j;
							else if (measNames[j].Equals("Predecessor"))
								trajP = j;
							else if (measNames[j].Equals("Successor"))
								trajS = j;
							else if (measNames[j].Equals("State"))
								state = j;
						}

						//must read object ID, X, Y, predecessor, successor by measure name
						if (objID < 0 || locX < 0 || locY < 0 || trajP < 0 || trajS < 0) return false;

						objCount = measTable.GetLength(0) - endMeasCol;
						double[,,] series = new double[objCount + 1, 1, measNames.Length];

						//array to be stored in datamanager
						Feature[] rois_array = new Feature[objCount];

						for (j = 1; j <= objCount; j++) {
							int currRowOffset = j + endMeasCol - 1;
							//get extent keys of this measure from CSV table
							if (int.TryParse(measTable[currRowOffset, 0], out tempX)
									&& int.TryParse(measTable[currRowOffset, 1], out tempY)
									&& int.TryParse(measTable[currRowOffset, 2], out tempW)
									&& int.TryParse(measTable[currRowOffset, 3], out tempH)) {
								Rectangle measRect = new Rectangle(tempX, tempY, tempW, tempH);
								Feature newF = new Feature(field, null, measRect);
								//for truthful measurements of fov regions; do not use "Primary" since that is for big segments
								newF.Tags["Mask"] = mask;
								newF.Tags["MaskID"] = mask.ID;
								newF.Tags["PrimaryObject"] = true;
								newF.Tags["Hidden"] = true;
								//val measures
								if (int.TryParse(measTable[currRowOffset, objID + begMeasCol], out tempObjID))
									newF.Label = tempObjID;
								else
									tempObjID = -1;
								//x, y, z, t
								newF.Location = new FourCoord(Double.Parse(measTable[currRowOffset, locX + begMeasCol]), Double.Parse(measTable[currRowOffset, locY + begMeasCol]), z, t);

								rois_array[j - 1] = newF;
								currTrajHeads[tempObjID] = newF;

								//tracking state
								int trackingState;
								if (state != -1 && int.TryParse(measTable[currRowOffset, state + begMeasCol], out trackingState))
									newF.TrackingState = trackingState;

								int thisTrajID, nextTrajID;

								if (!int.TryParse(measTable[currRowOffset, trajP + begMeasCol], out thisTrajID))
									thisTrajID = -1;

								//link objects into a track
								if (!int.TryParse(measTable[currRowOffset, trajS + begMeasCol], out nextTrajID))
									nextTrajID = -1;

								// Predecessor holds the previous plane's Object ID. That object
								// becomes this one's predecessor.
								if (prevTrajHeads != null && thisTrajID != -1 && prevTrajHeads[thisTrajID] != null) {
									Feature iter1 = prevTrajHeads[thisTrajID] as Feature;
									if (iter1 != null) {
										iter1.Successor = newF;
										newF.Predecessor = iter1;
									}
								}

								//add trajectory information; at least give trajectory object names
								if (thisTrajID == -1 &&  nextTrajID != -1) {
									int trajIndex = -1;

									for (int ti = 0; ti < trajCount; ti++) {
										if (z == trajCoords[ti, 0] && t == trajCoords[ti, 1] && tempX == trajCoords[ti, 2] && tempY == trajCoords[ti, 3] && tempW == trajCoords[ti, 4] && tempH == trajCoords[ti, 5]) {
											trajIndex = ti;
											break;
										}
									}
									if (trajIndex >= 0) {
										newF.Name = string.Format("Track {0}", trajIndex + 1);
									}
									else {
										newF.Name = string.Format("Track {0}", trajCounter);
										trajCounter++;
									}
								}
								else {
									newF.Name = string.Format("Object {0}", tempObjID);
								}

								field.Objects.Add(newF);

								//load measure value
								for (int k = 0; k < measNames.Length; k++) {
									series[j, 0, k] = double.Parse(measTable[currRowOffset, k + begMeasCol]);
								}
							}
						}

						//Add object zt-series through data manager
						DataManager.Instance.AddSeries(measNames, DataManager.Instance.AcquireSampleIDs(rois_array), new ZTRange[] {DataManager.GetSingleFrameRange(z, t)}, series, true);
					}//if

					prevTrajHeads = currTrajHeads;

					planeCount++;
				}//for z
			}//for t

			//update measure assoc to fov, also adds ROIs that do not have corresponding measurement values to current fov
			ObjectManager.Instance.Update(field);

			//same as tracking
			ImportTrajectoryMeasurements(field, trajectoryTable);

			return true;
		}

		/// <summary>Stitches trajectory series and loads trajectory statistics from the trajectory measurements table.</summary>
		static private bool ImportTrajectoryMeasurements(Field field, string[,] table) {
			if (field == null || table == null)
				return false;

			//trajectory stats
			const int begMeasCol = 7;

			int trajMeasCount = table.GetLength(1) - begMeasCol;
			int trajObjCount = Convert.ToInt32(table[1, 3]);

			string[] measName = new string[trajMeasCount];
			int i;
			for (i = 0; i < trajMeasCount; i++) {
				measName[i] = table[2, i + begMeasCol];
				if (measName[i] == "") {
					trajMeasCount = i;
					measName = ArrayUtil.Slice(measName, trajMeasCount);
					break;
				}
			}

			Image mask = GetPrimaryMask(field, table[0, 0], table[0, 1], table[1, 0], table[1, 1]);
			if (mask == null) return false;

			int trajDataStartRow = 3;
			int[,] trajCoords = new int[trajObjCount, 6];
			for (i = 0; i < trajObjCount; i++) {
				// Rows advance with i, and Z..H are read from columns 1-6 in the same layout the
				// trajectory export writes.
				trajCoords[i, 0] = Convert.ToInt32(table[trajDataStartRow, 1]);
				trajCoords[i, 1] = Convert.ToInt32(table[trajDataStartRow, 2]);
				trajCoords[i, 2] = Convert.ToInt32(table[trajDataStartRow, 3]);
				trajCoords[i, 3] = Convert.ToInt32(table[trajDataStartRow, 4]);
				trajCoords[i, 4] = Convert.ToInt32(table[trajDataStartRow, 5]);
				trajCoords[i, 5] = Convert.ToInt32(table[trajDataStartRow, 6]);
				//increment row
				trajDataStartRow++;
			}

			//table row and sample of each matched trajectory
			int[] trajRows = new int[trajObjCount];
			int[] trajSampleIDs = new int[trajObjCount];
			List<Feature> trajObjHeads = new List<Feature>();
			int matchCount = 0;

			foreach (Feature f in field.GetTrajectories()) {
				int sampleID = DataManager.Instance.GetSampleID(f);
				if (sampleID == int.MinValue)
					continue;

				//snag z, t for updating trajectory object	
				int loc_z = (int) f.Location.Z;
				int loc_t = (int) f.Location.T;
				//get bounding box
				Cluster bbox = f.GetSlice(loc_z, loc_t);
				if (bbox == null)
					continue;

				int loc_x = (int) bbox.UpperLeftX;
				int loc_y = (int) bbox.UpperLeftY;
				int loc_w = (int) bbox.Width;
				int loc_h = (int) bbox.Height;

				//look up traj info by above keys
				for (int j = 0; j < trajObjCount; j++) {
					if (loc_z == trajCoords[j, 0] && loc_t == trajCoords[j, 1] && loc_x == trajCoords[j, 2] && loc_y == trajCoords[j, 3] && loc_w == trajCoords[j, 4] && loc_h == trajCoords[j, 5]) {
						//stitch measurements
						if (!StitchMeasurements(f, sampleID))
							break;

						trajObjHeads.Add(f);
						//record samples
						trajSampleIDs[matchCount] = sampleID;
						//index measure table with j-th offset
						trajRows[matchCount] = j + 3;
						matchCount++;
						//found a match, break
						break;
					}
				}
			}

			//no trajectory measurements
			if (trajObjHeads.Count == 0)
				return false;

			//important to associate mask with trajectory measures since traj measures are optional!
			int c = -1, m = -1;
			//get index to trajectory channel of the mask
			for (int ch = 0; ch < field.Channels.Count && c < 0; ch++) {
				// m is reset per channel, so when a match breaks out it holds the mask's index
				// within channel c.
				m = 0;
				foreach (Image currMask in ImagingUtility.GetMasks(field, ch)) {
					if (mask.ID.Equals(currMask.ID)) {
						c = ch;
						break;
					}
					m++;
				}
			}

			// Only a matched mask caches the heads on the channel and mask tags.
			if (c >= 0 && m >= 0) {
				//like a trajectory search cache now
				ImagingUtility.SetChannelMaskTagObject(field, c, m, "Trajectories", trajObjHeads, false);
			}

			//trajectory stat values
			double[] traj_stats_values = new double[trajObjHeads.Count];

			//map datamanager traj stats
			for (i = 0; i < measName.Length; i++) {
				int thisCol = i + begMeasCol;
				for (int j = 0; j < traj_stats_values.Length; j++)
					traj_stats_values[j] = double.Parse(table[trajRows[j], thisCol]);

				DataManager.Instance.AddStats(measName[i], trajSampleIDs, traj_stats_values);
			}

			return true;
		}

		static bool StitchMeasurements(Feature start, int id) {
			if (start.Successor == null)
				return false;

			string[] measures = DataManager.Instance.GetSeriesMeasures(start, false);
			if (measures == null || measures.Length == 0)
				return false;

			Dictionary<int, Feature> indexer = new Dictionary<int, Feature>();
			indexer.Add((int) start.Location.T, start);

			Feature end = start;
			while (end.Successor != null) {
				// T must rise strictly along the track. A repeat or a drop stops stitching,
				// because the indexer is keyed by T.
				if (end.Successor.Location.T <= end.Location.T) {
					//invalid trajectory
					Msg.Debug("StitchMeasurements(): invalid trajectory");
					return false;
				}

				end = end.Successor;
				indexer.Add((int) end.Location.T, end);
			}

			ZTRange span = new ZTRange(Range.Infinite, new Range((int) start.Location.T, (int) end.Location.T));

			double[,] series = new double[span.Count, measures.Length];
			int j = 0;
			//zt extent must be specified so trajectories spanning multiple z planes produce correct results
			for (int i = span.T.Min; j < span.Count; j++, i++) {
				double[] rowValue = indexer.ContainsKey(i) ? DataManager.Instance.GetValues(measures, indexer[i]) : null;
				if (rowValue == null) {
					for (int k = 0; k < measures.Length; k++)
						series[j, k] = double.NaN;
				}
				else {
					for (int k = 0; k < rowValue.Length; k++)
						series[j, k] = rowValue[k];
				}
			}

			DataManager.Instance.AddSeries(measures, id, span, series, true);
			return true;
		}


		/// <summary>Imports untracked object measurements from a table CSV.</summary>
		/// <param name="field">The fov to load.</param>
		/// <param name="fieldMeasFile">Path to the CSV file containing measurements.</param>
		static private bool ImportFieldMeasurements(Field field, string fieldMeasFile) {
			if (field == null || fieldMeasFile.Equals("None")) return false;

			string[,] table = TableUtil.ReadCsv(fieldMeasFile);

			//must have (z * t) rows of data on top of 1 header row!
			if (field.BaseSpan * field.BaseDepth != table.GetLength(0) - 1)
				throw new ApplicationException(string.Format("Field measurement table data row count ({0}) does not match FOV extent ({1}×{2})", table.GetLength(0) - 1, field.BaseDepth, field.BaseSpan));

			List<string> measFields = new List<string>();

			//measure names start at 2nd column +
			List<int> measCol = new List<int>();

			int timeCol = -1;

			for (int i = 0; i < table.GetLength(1); i++) {
				//header desriptions
				if (table[0, i].Equals("Time Stamp")) {
					timeCol = i;
				}
				else if (table[0, i] != "File Name" && table[0, i] != string.Empty) {
					measFields.Add(table[0, i]);
					measCol.Add(i);
				}
			}

			//optimization and lazy: just need to obtain field ID, not bother with writing full series
			int fovSampleID = DataManager.Instance.AcquireSampleID(field);

			if (timeCol != -1) {
				List<DateTime> dates = new List<DateTime>();
				// Dates are taken once per T by stepping over the Z rows. "yy/MM/dd_HH:mm" is
				// given back its century and 'T' separator.
				for (int i = 1; i < table.GetLength(0); i += field.BaseDepth) {
					//scale of Z does not matter, since a T-vector is associated with the whole fov
					try {
						dates.Add(DateTime.Parse("20" + table[i, timeCol].Replace('_', 'T')));
					}
					catch {
						// One unparsable date drops all time stamps rather than loading a partial
						// list.
						dates.Clear();
						break;
					}
				}

				//if time stamps were not associated, do not load the rest
				if (dates.Count > 0) {
					DateTime[] t = dates.ToArray();
					//one time per frame
					DataManager.Instance.AddTimeStamps(fovSampleID, t);
				}
			}

			if (measCol.Count == 0)
				return true;

			//data respective to each corresponding header; skip first row
			double[,] measureValues = new double[table.GetLength(0) - 1, measCol.Count];
			for (int i = 1; i < table.GetLength(0); i++) {
				for (int j = 0; j < measCol.Count; j++) {
					// Any cell that starts with "NaN" is read as NaN, so the NaN fill text written
					// at export parses back.
					if (table[i, measCol[j]].StartsWith("NaN"))
						measureValues[i - 1, j] = double.NaN;
					else
						measureValues[i - 1, j] = Double.Parse(table[i, measCol[j]]);
				}
			}

			// A single-Z field passes a null range, which DataManager takes as the default T
			// series.
			DataManager.Instance.AddSeries(measFields, fovSampleID, field.BaseDepth == 1 ? (ZTRange) null : ZTRange.GetRange(field), measureValues, true);
                        DataManager.Instance.MarkAsFieldMeasures(measFields);

			return true;
		}

		/// <summary>Imports fixed-T object measurements from a table CSV.</summary>
		/// <param name="field">The fov to load.</param>
		/// <param name="fixedMeasFile">Path to the CSV file containing measurements.</param>
		static private bool ImportFixedMeasurements(Field field, string fixedMeasFile) {
			if (field == null || fixedMeasFile.Equals("None"))
					return false;
                      
                        string[,] table = TableUtil.ReadCsv(fixedMeasFile);

			if (table == null || table.GetLength(0) < 3)
				return false;

			int begMeasCol = 7;
			int endMeasRow = 3;

			int measCount  = table.GetLength(1) - begMeasCol;
			int objCount   = Convert.ToInt32(table[1, 3]);
			//Z and T extent written for each object
			ZTRange objRange = new ZTRange(0, 0, Convert.ToInt32(table[1, 4]) - 1, Convert.ToInt32(table[1, 5]) - 1, 1, 1);
			if (objRange.Z.Count != field.BaseDepth || objRange.T.Count != field.BaseSpan)
					throw new ApplicationException(string.Format("Fixed object measurements table ZT extent ({0}×{1}) does not match FOV extent ({2}×{3})", objRange.Z.Count, objRange.T.Count, field.BaseDepth, field.BaseSpan));

			//3 header rows, then one row per object and ZT plane
			if (table.GetLength(0) != endMeasRow + objCount * objRange.Count)
					throw new ApplicationException(string.Format("Fixed object measurements table data row count ({0}) does not match ZT extent ({1}×{2})", table.GetLength(0) - endMeasRow, field.BaseDepth, field.BaseSpan));

			string[] measName = new string[measCount];
			for (int i = 0; i < measCount; i++) {
				measName[i] = table[2, i + begMeasCol];
				if (measName[i] == "") {
					measCount = i;
					measName = ArrayUtil.Slice(measName, measCount);
					break;
				}
			}

			Image mask = GetPrimaryMask(field, table[0, 0], table[0, 1], table[1, 0], table[1, 1]);
			// Fixed measurements apply only to a fixed-T mask.
			if (mask == null ||!mask.IsFixedT) return false;

			string primaryRoiType = table[1, 2];

			FENDEVO.SVConnComponentsResult loLabelResult = null;
			SVRowWiseImage loMaskLabelImage = null;

			MaskConversion.LabelObjectMask(mask, 0, 0, ref loLabelResult, ref loMaskLabelImage);

			Feature[] objs = MaskConversion.ConvertMaskToROIs(mask, null, loMaskLabelImage, loLabelResult.NumCC, false, true, true, 0, 0);
			if (loMaskLabelImage != null) loMaskLabelImage.Dispose();

			//keep copy for matching to CSV spatial extent
			foreach (Feature f in objs) {
				//for truthful measurements of fov regions; do not use generic "Primary" since that is for big segments
				f.Tags["ROI Type"]      = primaryRoiType;
				f.Tags["PrimaryObject"] = true;

				//fixed; not dependent upon T
				f.IsFixedZT = true;
			}

			//spatial geometry keys
			int[,] objsGeom  = new int[objs.Length, 4];
			bool[] objsMatch = new bool[objs.Length];

			for (int i = 0; i < objs.Length; i++) {
				Cluster cl_temp = objs[i].GetSlice(0, 0);
				if (cl_temp == null) {
					objsGeom[i, 0] = -1;
					objsGeom[i, 1] = -1;
					objsGeom[i, 2] = -1;
					objsGeom[i, 3] = -1;
				}
				else {
					objsGeom[i, 0] = (int) cl_temp.UpperLeftX;
					objsGeom[i, 1] = (int) cl_temp.UpperLeftY;
					objsGeom[i, 2] = (int) cl_temp.Width;
					objsGeom[i, 3] = (int) cl_temp.Height;
				}
			}

			// The first index is the ROI index plus 1, so row 0 is unused and rows for unmatched
			// ROIs stay zero.
			double[,,] objSeriesSrc = new double[objCount + 1, objRange.Count, measName.Length];

			//Advance table to meas rows
			int rowOffset = endMeasRow;
			//match measures by L, T, W, H of each object's first row
			for (int it = 0; it < objCount; it++, rowOffset += objRange.Count) {
				//extent keys of this measure from CSV table
				int x = Convert.ToInt32(table[rowOffset, begMeasCol - 4]);
				int y = Convert.ToInt32(table[rowOffset, begMeasCol - 3]);
				int w = Convert.ToInt32(table[rowOffset, begMeasCol - 2]);
				int h = Convert.ToInt32(table[rowOffset, begMeasCol - 1]);

				//compare measure extent to CSV file associations
				Feature msr = null;
				int j = 0;
				for (int k = 0; k < objs.Length; k++) {
					//find match CSV geom with a fov ROI
					if (x == objsGeom[k, 0] && y == objsGeom[k, 1] && w == objsGeom[k, 2] && h == objsGeom[k, 3]) {
						j = k;
						msr = objs[k];
						objsMatch[k] = true;
						break;
					}
				}

				if (msr != null) {
					// Shifts to the 1-based slot matching objs[k] in the AcquireSampleIDs order.
					j++;
					for (int k = 0; k < measName.Length; k++) {
						for (int plane = 0; plane < objRange.Count; plane++)
							objSeriesSrc[j, plane, k] = double.Parse(table[rowOffset + plane, k + begMeasCol]);
					}
				}//if
			}

			//csv associated values loaded grouped by each measure
			DataManager.Instance.AddSeries(measName, DataManager.Instance.AcquireSampleIDs(objs), new ZTRange[] {objRange}, objSeriesSrc, true);

			//remove roi from fov if does not have measure
			for (int i = 0; i < objs.Length; i++) {
				// ROIs with no matching CSV object are removed after the series is stored.
				if (!objsMatch[i])
					field.Objects.Remove(objs[i]);
			}

			//updates fov to measure associations
			ObjectManager.Instance.Update(field);

			return true;
		}

		/// <summary>Loads object labeling corresponding to measures imported.</summary>
		static bool ImportLabeling(Field field, string objectLabelingFile) {
			if (field == null || objectLabelingFile.Equals("None"))
				return false;

			string[,] table = TableUtil.ReadCsv(objectLabelingFile);

			//7 columns
			if (table == null || table.GetLength(0) < 3 || table.GetLength(1) != 7)
				return false;

			int rowOffset = 3;
			int rowTerminals = Convert.ToInt32(table[1, 0]);
			//build label template
			LabelTemplate labelTemplate = new LabelTemplate(table[1, 1]);
			//1 for the label name, R, G, B, desc
			for (int i = 0; i < rowTerminals; i++) {
				labelTemplate.AddLabel(new ObjectLabel(table[rowOffset, 0], Color.FromArgb(Convert.ToInt32(table[rowOffset, 1]), Convert.ToInt32(table[rowOffset, 2]), Convert.ToInt32(table[rowOffset, 3])), table[rowOffset, 4]));
				rowOffset += 1;
			}

			//build labeling from these objects
			ObjectLabelManager labeling = new ObjectLabelManager();
			labeling.LabelTmpl = labelTemplate;
			//object rows follow the 3 header rows, the label rows and the object data header
			int rowTerminalObj = table.GetLength(0) - 4 - labelTemplate.Count;

			rowOffset += 1;

			int[,] objKeys       = new int[rowTerminalObj, 6];
			string[] objMeasName = new string[rowTerminalObj];
			for (int i = 0; i < rowTerminalObj; i++) {
				objKeys[i, 0] = Convert.ToInt32(table[rowOffset, 0]);
				objKeys[i, 1] = Convert.ToInt32(table[rowOffset, 1]);
				objKeys[i, 2] = Convert.ToInt32(table[rowOffset, 2]);
				objKeys[i, 3] = Convert.ToInt32(table[rowOffset, 3]);
				objKeys[i, 4] = Convert.ToInt32(table[rowOffset, 4]);
				objKeys[i, 5] = Convert.ToInt32(table[rowOffset, 5]);
				objMeasName[i] = table[rowOffset, 6];
				rowOffset++;
			}

			//now iterate over all objects in fov for matching spatial geometry to add to the ObjectLabelManager dictionary
			bool objFound = false;
			foreach (Feature currObj in field.GetPrimaryObjects()) {
				int loc_z = (int) currObj.Location.Z;
				int loc_t = (int) currObj.Location.T;
				//get bounding box
				Cluster bbox = currObj.GetSlice(loc_z, loc_t);
				if (bbox == null)
					continue;

				int loc_x = (int) bbox.UpperLeftX;
				int loc_y = (int) bbox.UpperLeftY;
				int loc_w = (int) bbox.Width;
				int loc_h = (int) bbox.Height;

				//look up measurement by spatial geometric key
				for (int j = 0; j < rowTerminalObj; j++) {
					if (loc_z == objKeys[j, 0] && loc_t == objKeys[j, 1] && loc_x == objKeys[j, 2] && loc_y == objKeys[j, 3] && loc_w == objKeys[j, 4] && loc_h == objKeys[j, 5]) {
						ObjectLabel assocLabel = labelTemplate.GetLabelByName(objMeasName[j]);
						// An object whose label name is not in the template stays unlabeled.
						if (assocLabel == null)
							break;

						labeling.Assign(currObj, assocLabel);

						objFound = true;
						break;
					}
				}
			}

			// The label manager is registered only when at least one object matched.
			if (objFound) {
				//indicate to all fov consumers that labeling has been associated
				field.Tags["Obj Label Loaded"] = true;

				DataManager.Instance.AddDecisionLabelManager(field, labeling);
			}
			return true;
		}

        /// <summary>Gets the mask corresponding to the tag keys.</summary>
        /// <param name="field">FOV containing mask.</param>
        /// <param name="channelImgHeader">Column header for channel image index (either 'Channel Image Index' or 'Measure Image Index').</param>
        /// <param name="primaryMaskHeader">Column header for primary mask.</param>
        /// <param name="channelImgInfo">Channel image index value (column 3 of data row).</param>
        /// <param name="primaryMaskInfo">Primary mask index value.</param>
        static Image GetPrimaryMask(Field field, string channelImgHeader, string primaryMaskHeader, string channelImgInfo, string primaryMaskInfo) {
			//Use indices format
			if (channelImgHeader == "Channel Index" && primaryMaskHeader == "Mask Index") {
				int channelImgIndex = Convert.ToInt32(channelImgInfo);
				int primaryMaskIndex = Convert.ToInt32(primaryMaskInfo);

				return ImagingUtility.GetMask(field, channelImgIndex, primaryMaskIndex);
			}
			else {
				return ImagingUtility.GetMask(field, channelImgInfo, primaryMaskInfo);
			}
		}


	}
}
