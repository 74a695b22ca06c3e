/*
 * Writes measurement data of fields of view to Excel workbooks in two layouts.
 * ExportPagesFormatted collects sample IDs for every field and for every named object across the
 * fields. It then writes one sheet per field and one sheet per series measure, split into frame
 * chunks so that no sheet passes the column limit. Excel2003Compat picks the library for that
 * layout: Syncfusion XlsIO for xls or EPPlus for xlsx. ExportSpreadsheetFrameless writes a single
 * field through ExcelWrapper as a summary sheet, a row-per-object sheet, a track statistics sheet
 * and a lineage sheet. The per-frame counts gathered while filling these sheets are written back
 * into the summary sheet just before saving. All values come from DataManager.Instance and are
 * scaled by ScaleConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Modeling.Documentation;
using System.Windows.Media.Media3D;
using DravoNia.Mining;
using Syncfusion.XlsIO;
using OfficeOpenXml;

namespace ValbeVio.MainGUI.Utility
{
    [Spec(2593)]
    [Spec(2594)]
    public static class MeasurementExportUtil {

        /// <summary>
        /// A process-wide switch that is read on each call. When true, it selects the xls column
        /// and row limits, the xls extension, the Syncfusion path in ExportPagesFormatted and the
        /// xls format in ExportSpreadsheetFrameless. When false, it selects the xlsx equivalents
        /// and the EPPlus path.
        /// </summary>
        public static bool Excel2003Compat = false;
        /// <summary>
        /// Excel limits worksheet names to 31 characters. GetUniqueNameForWorksheet fits the base
        /// name, any counter digits and the frame suffix within this length.
        /// </summary>
        public const int MaxXlsNameLen = 31;
        /// <summary>
        /// Columns per worksheet in the selected format. The paged exports subtract two from this
        /// value to size each frame chunk, because column 1 holds labels.
        /// </summary>
        public static int MaxXlsCols
        {
            get
            {
                return Excel2003Compat ? 256 : 16384;
            }
        }

        public static int MaxXlsRows
        {
            get
            {
                return Excel2003Compat ? 65536 : 1048576;
            }
        }

        /// <summary>
        /// Returned without a leading dot.
        /// </summary>
        public static string ExcelFileExt
        {
            get
            {
                return Excel2003Compat ? "xls" : "xlsx";
            }
        }

        /// <summary>
        /// The paged exports log only their start through this messenger.
        /// </summary>
        static LogMessenger Msg = new LogMessenger("MeasurementExportUtil");
        /// <summary>
        /// The flag is read once here, so a whole workbook is written by one library. Both branches
        /// produce the same sheet order and cell layout.
        /// </summary>
        public static void ExportPagesFormatted(string path, List<Field> fovs, ZTRange zt, IJobController controller) {

            if (Excel2003Compat)
                ExportPagesFormattedXLS(path, fovs, zt, controller);
            else
                ExportPagesFormattedXLSX(path, fovs, zt, controller);

        }

        /// <summary>
        /// Builds the workbook in memory and calls SaveAs once at the end. If any step throws
        /// first, nothing is written to path.
        /// </summary>
        private static void ExportPagesFormattedXLS(string path, List<Field> fovs, ZTRange zt, IJobController controller) {
            Msg.Info("Exporting to Excel...");
            // Weight 2.0: the first unit is advanced after all field sheets are written, and the
            // feature sheets follow under the second.
            using (var job = controller.StartNestedJob(2.0, "Exporting fovs")) {
                // Frame columns start at column 2, and a chunk can hold up to maxCols+1 frames, so
                // the last column is at most 2 + maxCols = MaxXlsCols. For xls that is 254 frames
                // past the chunk start, landing in column 256.
                int maxCols = MaxXlsCols - 2;

                List<string> sortedObjNames = new List<string>();
                // Field IDs are keyed by field name with one ID each. Object IDs are keyed by
                // feature name across all fields, so one name can carry IDs from several fields.
                Dictionary<string, List<int>> fovLabelToIDSFPDict = GetFOVSampleIDs(fovs);
                Dictionary<string, List<int>> objLabelToIDSFPDict = GetSampleIDsInFOVs(fovs);
                sortedObjNames = objLabelToIDSFPDict.Keys.ToList();
                // This sorted list fixes the row order shared by every feature sheet in the
                // workbook.
                sortObjectNames(sortedObjNames);

                // DATA: series measure
                string[] seriesMeasuresNames = DataManager.Instance.GetSeriesMeasures(objLabelToIDSFPDict.Values.SelectMany(x => x).ToArray());
                // The object measure list above gives one feature sheet per name. This list from
                // the field IDs gives the rows of every field sheet.
                string[] seriesMeasuresNamesFOV = DataManager.Instance.GetSeriesMeasures(fovLabelToIDSFPDict.Values.SelectMany(x => x).ToArray());

                ExcelEngine excelEng = new ExcelEngine();
                IApplication xlsXl = excelEng.Excel;
                xlsXl.UseNativeStorage = false;
                IWorkbook workbook = excelEng.Excel.Workbooks.Add();

                // Export FOV Measures
                int sheetNr = 0;
                // sheetNr counts the sheets written so far and is not reset between the two loops,
                // so the feature sheets continue after the last field sheet.
                using (var fov_job = controller.StartNestedJob(fovs.Count, "Exporting fovs")) {
                    for (int j = 0; j < fovs.Count; ++j) {
                        // The nested job count uses the same expression as the loop bound, so each
                        // chunk advances it once.
                        using (var time_job = controller.StartNestedJob(zt.T.Extent / maxCols + 1)) {
                            for (int i = 0; i < zt.T.Extent / maxCols + 1; ++i) {
                                // Chunk i starts at T.Min + i*maxCols and ends maxCols frames
                                // later, clipped to T.Max. For example, with xls (maxCols 254), T
                                // from 0 to 599 and an Extent of 599 or 600, the integer division
                                // gives 2, which makes three chunks: 0–254, 254–508 and 508–599.
                                ZTRange fragment = new ZTRange(zt.Z, new DravoNia.Utility.Range(zt.T.Min + i * maxCols, Math.Min(zt.T.Max, zt.T.Min + (i * maxCols) + maxCols)));
                                // A suffix such as _T254-T508 marks the chunk in the sheet name
                                // and counts against the 31-character limit.
                                string append = string.Format("_T{0}-T{1}", fragment.T.Min, fragment.T.Max);

                                // A sheet is created only when the workbook holds fewer than
                                // sheetNr+1 sheets. Sheets the workbook already has are reused by
                                // index and renamed.
                                if (workbook.Worksheets.Count <= sheetNr)
                                    workbook.Worksheets.Create();

                                IWorksheet worksheet = workbook.Worksheets[sheetNr];
                                // Each field sheet uses that field's own X and T resolution and
                                // units. It lists every measure found on any field, and a cell is
                                // left empty when its scaled value is NaN.
                                ExportFieldMeasurements(fovs[j], append, DataManager.Instance.GetSampleID(fovs[j]), seriesMeasuresNamesFOV, fragment, worksheet, fovs[j].BaseRes.XRes, fovs[j].BaseRes.AbbreviatedUnit(Axis.X), fovs[j].BaseRes.TRes, fovs[j].BaseRes.AbbreviatedUnit(Axis.T));
                                ++sheetNr;

                                time_job.Advance();
                                // Advance and AbortThrow follow each finished sheet, so the job is
                                // updated only between sheets, never partway through one.
                                time_job.AbortThrow();
                            }
                        }
                        fov_job.Advance();
                        fov_job.AbortThrow();
                    }
                }
                // Completes the first of the two outer units once every field sheet is done.
                job.Advance();
                job.AbortThrow();

                // One feature sheet per object series measure, repeated for each frame chunk.
                using (var fov_job = controller.StartNestedJob(seriesMeasuresNames.Length, "Exporting features")) {
                    for (int j = 0; j < seriesMeasuresNames.Length; ++j) {
                        using (var time_job = controller.StartNestedJob(zt.T.Extent / maxCols + 1)) {
                            for (int i = 0; i < zt.T.Extent / maxCols + 1; ++i) {
                                ZTRange fragment = new ZTRange(zt.Z, new DravoNia.Utility.Range(zt.T.Min + i * maxCols, Math.Min(zt.T.Max, zt.T.Min + (i * maxCols) + maxCols)));
                                string append = string.Format("_T{0}-T{1}", fragment.T.Min, fragment.T.Max);

                                if (workbook.Worksheets.Count <= sheetNr)
                                    workbook.Worksheets.Create();

                                IWorksheet worksheet = workbook.Worksheets[sheetNr];
                                // Every feature sheet takes its resolution and unit labels from
                                // fovs[0]. Objects of later fields are therefore scaled with the
                                // first field's XRes and TRes.
                                ExportSeriesMeasurementSheet(fovs[0], seriesMeasuresNames[j], append, sortedObjNames, objLabelToIDSFPDict, fragment, worksheet, fovs[0].BaseRes.XRes, fovs[0].BaseRes.AbbreviatedUnit(Axis.X), fovs[0].BaseRes.TRes, fovs[0].BaseRes.AbbreviatedUnit(Axis.T));
                                ++sheetNr;

                                time_job.Advance();
                                time_job.AbortThrow();
                            }
                        }
                        fov_job.Advance();
                        fov_job.AbortThrow();
                    }
                }

                // The workbook reaches disk only here, after all sheets have been filled.
                workbook.SaveAs(path);
                excelEng.Dispose();
            }
        }

        /// <summary>
        /// Same sheet sequence and layout as the xls path, built with EPPlus in an ExcelPackage
        /// that is saved once at the end.
        /// </summary>
        private static void ExportPagesFormattedXLSX(string path, List<Field> fovs, ZTRange zt, IJobController controller) {
            Msg.Info("Exporting to Excel...");
            using (var job = controller.StartNestedJob(2.0, "Exporting fovs")) {
                // With xlsx, maxCols is 16382, so a frame range whose Extent is below 16382 yields
                // 16382-division of 0 and fits in one chunk per sheet.
                int maxCols = MaxXlsCols - 2;

                List<string> sortedObjNames = new List<string>();
                Dictionary<string, List<int>> fovLabelToIDSFPDict = GetFOVSampleIDs(fovs);
                Dictionary<string, List<int>> objLabelToIDSFPDict = GetSampleIDsInFOVs(fovs);
                sortedObjNames = objLabelToIDSFPDict.Keys.ToList();
                sortObjectNames(sortedObjNames);

                // DATA: series measure
                string[] seriesMeasuresNames = DataManager.Instance.GetSeriesMeasures(objLabelToIDSFPDict.Values.SelectMany(x => x).ToArray());
                string[] seriesMeasuresNamesFOV = DataManager.Instance.GetSeriesMeasures(fovLabelToIDSFPDict.Values.SelectMany(x => x).ToArray());

                // SaveAs at the end writes the package to this file.
                FileInfo file = new FileInfo(path);
                // The package starts empty and is written to this path when saved, so any
                // worksheets already in that file are replaced.
                ExcelPackage package = new ExcelPackage();

                // Export FOV Measures
                int sheetNr = 0;
                // sheetNr runs on across both loops, exactly as on the xls path.
                using (var fov_job = controller.StartNestedJob(fovs.Count, "Exporting fovs")) {
                    for (int j = 0; j < fovs.Count; ++j) {
                        using (var time_job = controller.StartNestedJob(zt.T.Extent / maxCols + 1)) {
                            for (int i = 0; i < zt.T.Extent / maxCols + 1; ++i) {
                                ZTRange fragment = new ZTRange(zt.Z, new DravoNia.Utility.Range(zt.T.Min + i * maxCols, Math.Min(zt.T.Max, zt.T.Min + (i * maxCols) + maxCols)));
                                string append = string.Format("_T{0}-T{1}", fragment.T.Min, fragment.T.Max);

                                // The package starts empty and each pass adds one sheet and then
                                // increments sheetNr, so Count equals sheetNr at this point and
                                // the test adds a sheet on every pass.
                                if (package.Workbook.Worksheets.Count <= sheetNr)
                                    package.Workbook.Worksheets.Add("Temp");

                                // LastOrDefault picks the sheet just added. It is named Temp and
                                // renamed inside the export call, so the next Add("Temp") never
                                // finds another sheet with that name, which EPPlus would reject.
                                ExcelWorksheet worksheet = package.Workbook.Worksheets.LastOrDefault();
                                // The field sheet uses this field's own calibration, as on the xls
                                // path.
                                ExportFieldMeasurementsXLSX(fovs[j], append, DataManager.Instance.GetSampleID(fovs[j]), seriesMeasuresNamesFOV, fragment, worksheet, fovs[j].BaseRes.XRes, fovs[j].BaseRes.AbbreviatedUnit(Axis.X), fovs[j].BaseRes.TRes, fovs[j].BaseRes.AbbreviatedUnit(Axis.T));
                                ++sheetNr;

                                time_job.Advance();
                                time_job.AbortThrow();
                            }
                        }
                        fov_job.Advance();
                        fov_job.AbortThrow();
                    }
                }
                // Completes the first of the two outer units after the field sheets.
                job.Advance();
                job.AbortThrow();

                // One feature sheet per object series measure and frame chunk, numbered on after
                // the field sheets.
                using (var fov_job = controller.StartNestedJob(seriesMeasuresNames.Length, "Exporting features")) {
                    for (int j = 0; j < seriesMeasuresNames.Length; ++j) {
                        using (var time_job = controller.StartNestedJob(zt.T.Extent / maxCols + 1)) {
                            for (int i = 0; i < zt.T.Extent / maxCols + 1; ++i) {
                                ZTRange fragment = new ZTRange(zt.Z, new DravoNia.Utility.Range(zt.T.Min + i * maxCols, Math.Min(zt.T.Max, zt.T.Min + (i * maxCols) + maxCols)));
                                string append = string.Format("_T{0}-T{1}", fragment.T.Min, fragment.T.Max);

                                if (package.Workbook.Worksheets.Count <= sheetNr)
                                    package.Workbook.Worksheets.Add("Temp");

                                ExcelWorksheet worksheet = package.Workbook.Worksheets.LastOrDefault();
                                // Calibration comes from fovs[0] for every feature sheet, matching
                                // the xls path.
                                ExportSeriesMeasurementsXLSX(fovs[0], seriesMeasuresNames[j], append, sortedObjNames, objLabelToIDSFPDict, fragment, worksheet, fovs[0].BaseRes.XRes, fovs[0].BaseRes.AbbreviatedUnit(Axis.X), fovs[0].BaseRes.TRes, fovs[0].BaseRes.AbbreviatedUnit(Axis.T));
                                ++sheetNr;

                                time_job.Advance();
                                time_job.AbortThrow();
                            }
                        }
                        fov_job.Advance();
                        fov_job.AbortThrow();
                    }
                }
                package.SaveAs(file);
                package.Dispose();
            }
        }

        /// <summary>
        /// Layout: row 1 holds the bold measurement header. Row 2 holds "Object Name" in column 1
        /// and frame labels from column 2 on. From row 3, each row holds one sorted object name
        /// with its values across the frames of zt.
        /// </summary>
        private static void ExportSeriesMeasurementSheet(Field fov, string measurementName, string append, List<string> sortedObjectNames, Dictionary<string, List<int>> labelToSampleIDDict, ZTRange zt, IWorksheet worksheet, double xScale, string xAxisUnitLabel, double tScale, string tAxisUnitLabel) {
            int row = 1;
            int col = 1;
            string colTitle = "Object Name";
            int longestCol = colTitle.Length;

            // Get current sheet names
            List<string> sheetNames = new List<string>();
            // The list includes this sheet's own current name, so the chosen name differs from
            // every existing sheet, including this one.
            foreach (IWorksheet sheet in worksheet.Application.Worksheets) {
                sheetNames.Add(sheet.Name);
            }
            // Renaming before any cell is written keeps the placeholder name free for the next
            // sheet.
            worksheet.Name = GetUniqueNameForWorksheet(measurementName, append, zt, sheetNames);

            // The header text is formatted with the calibration units passed in, not the units of
            // each object's own field.
            string measureTextHeader = GlobalOperations.FormatMeasurementNamesWithCalibration(fov, measurementName, xAxisUnitLabel, tAxisUnitLabel, true);
            worksheet.Range[row, col].Text = measureTextHeader;
            // The two row++ steps move row from 1 to 3. The header sits in row 1, the column title
            // in row 2 (also used for frame labels as row - 1), and object rows start at 3.
            worksheet.Range[row++, col].CellStyle.Font.Bold= true;
            worksheet.Range[row++, col].Text = colTitle;

            int tmpRow = row;
            // Names are written from row 3 in the sorted order, and the longest name sets the
            // column width.
            foreach (string name in sortedObjectNames) {
                longestCol = Math.Max(longestCol, name.Length);
                worksheet.Range[tmpRow++, col].Text = name;
            }
            // The width is counted in characters of the longest object name or the title,
            // whichever is longer. The bold header in row 1 may be wider.
            worksheet.SetColumnWidth(col, longestCol);
            col++;

            // The degree depends only on the measurement, so it is looked up once rather than per
            // cell.
            DegreeCombo degree = DataManager.Instance.GetDegree(measurementName);
            for (int i = zt.T.Min; i <= zt.T.Max; i++) {
                int displayColIndex = i - zt.T.Min;
                // Column 2 holds the first frame of this chunk. For example, in chunk 254–508,
                // frame 300 lands in column 2 + 46 = 48.
                worksheet.Range[row - 1, col + displayColIndex].Value2 = string.Format("Frame {0}", i);

                int resultRowIndex = 0;
                // resultRowIndex advances once per name, not once per sample ID, so all IDs
                // sharing a name write into the same row. If two fields each hold "Cell 3", the
                // later ID's non-NaN value overwrites the earlier one.
                foreach (string labelName in sortedObjectNames) {
                    foreach (int sampleID in labelToSampleIDDict[labelName]) {
                        double val = DataManager.Instance.GetValueAt(measurementName, sampleID, 0, i);
                        val = ScaleConverter.Scale(val, xScale, tScale, degree);
                        // A NaN after scaling leaves the cell empty instead of writing a value.
                        if (!Double.IsNaN(val)) {
                            worksheet.Range[row + resultRowIndex, col + displayColIndex].Value2 = val;
                        }
                    }
                    resultRowIndex++;
                }
            }
        }

        /// <summary>
        /// Layout: row 1 holds the field name in bold. Row 2 holds "Measurement" in column 1 and
        /// frame labels from column 2 on. From row 3, each row holds one measurement's calibrated
        /// header with its per-frame values for this field's single sample ID.
        /// </summary>
        private static void ExportFieldMeasurements(Field fov, string append, int sampleID, string[] seriesMeasurementNames, ZTRange zt, IWorksheet worksheet, double xScale, string xAxisUnitLabel, double tScale, string tAxisUnitLabel) {
            string name = fov.Name;
            int row = 1;
            int col = 1;
            // The label column is at least 10 characters wide. It is widened by the raw
            // measurement names, not by the longer calibrated text actually written.
            int longestCol = 10;

            // Get current sheet names
            List<string> sheetNames = new List<string>();
            foreach (IWorksheet sheet in worksheet.Application.Worksheets) {
                sheetNames.Add(sheet.Name);
            }
            // Field names that repeat across chunks or fields get a counter before the suffix to
            // keep sheet names distinct.
            worksheet.Name = GetUniqueNameForWorksheet(name, append, zt, sheetNames);

            worksheet.Range[row, col].Text = name;
            // As on the feature sheet, row moves from 1 to 3 across these two lines.
            worksheet.Range[row++, col].CellStyle.Font.Bold = true;
            worksheet.Range[row++, col].Text = "Measurement";

            for (int x = 0; x < seriesMeasurementNames.Length; ++x) {
                longestCol = Math.Max(longestCol, seriesMeasurementNames[x].Length);
                string measureTextHeader = GlobalOperations.FormatMeasurementNamesWithCalibration(fov, seriesMeasurementNames[x], xAxisUnitLabel, tAxisUnitLabel, true);
                // Measurement x goes in row 3+x, and the value loop below uses the same index, so
                // labels and values stay aligned.
                worksheet.Range[x + row, col].Text = measureTextHeader;
            }
            worksheet.SetColumnWidth(col, longestCol);
            col++;

            for (int f = zt.T.Min; f <= zt.T.Max; f++) {
                int rel = f - zt.T.Min;
                // Frame labels share row 2 with the "Measurement" title.
                worksheet.Range[row - 1, col + rel].Value2 = string.Format("Frame {0}", f);
                for (int l = 0; l < seriesMeasurementNames.Length; ++l) {
                    double val = DataManager.Instance.GetValueAt(seriesMeasurementNames[l], sampleID, 0, f);
                    // The degree is looked up per measurement on each frame, because every row is
                    // a different measurement.
                    val = ScaleConverter.Scale(val, xScale, tScale, DataManager.Instance.GetDegree(seriesMeasurementNames[l]));
                    if (!Double.IsNaN(val)) {
                        worksheet.Range[row + l, col + rel].Value2 = val;
                    }
                }
            }
        }

        /// <summary>
        /// The EPPlus twin of ExportSeriesMeasurementSheet, with the same rows, columns, renaming
        /// and merging of sample IDs that share a name.
        /// </summary>
        private static void ExportSeriesMeasurementsXLSX(Field fov, string measurementName, string append, List<string> sortedObjectNames, Dictionary<string, List<int>> labelToSampleIDDict, ZTRange zt, ExcelWorksheet worksheet, double xScale, string xAxisUnitLabel, double tScale, string tAxisUnitLabel) {
            int row = 1;
            int col = 1;
            string colTitle = "Object Name";
            int longestCol = colTitle.Length;

            // Get current sheet names
            List<string> sheetNames = new List<string>();
            // Sheet names are read from the package workbook, which includes the Temp name this
            // sheet still has.
            foreach (ExcelWorksheet sheet in worksheet.Workbook.Worksheets) {
                sheetNames.Add(sheet.Name);
            }
            worksheet.Name = GetUniqueNameForWorksheet(measurementName, append, zt, sheetNames);

            string measureTextHeader = GlobalOperations.FormatMeasurementNamesWithCalibration(fov, measurementName, xAxisUnitLabel, tAxisUnitLabel, true);
            worksheet.SetValue(row, col, measureTextHeader);
            // Both row++ steps leave row at 3, with frame labels in row 2 as on the xls path.
            worksheet.Cells[row++, col].Style.Font.Bold = true;
            worksheet.SetValue(row++, col, colTitle);

            int tmpRow = row;
            foreach (string name in sortedObjectNames) {
                longestCol = Math.Max(longestCol, name.Length);
                worksheet.SetValue(tmpRow++, col, name);
            }
            // The width is in character units, taken from the longest object name or the title.
            worksheet.Column(col).Width = longestCol;
            col++;

            DegreeCombo degree = DataManager.Instance.GetDegree(measurementName);
            for (int i = zt.T.Min; i <= zt.T.Max; i++) {
                int displayColIndex = i - zt.T.Min;
                worksheet.SetValue(row - 1, col + displayColIndex, string.Format("Frame {0}", i));

                int resultRowIndex = 0;
                foreach (string labelName in sortedObjectNames) {
                    // Every sample ID under one name writes into that name's single row, so a
                    // later non-NaN value replaces an earlier one.
                    foreach (int sampleID in labelToSampleIDDict[labelName]) {
                        double val = DataManager.Instance.GetValueAt(measurementName, sampleID, 0, i);
                        val = ScaleConverter.Scale(val, xScale, tScale, degree);
                        if (!Double.IsNaN(val)) {
                            worksheet.SetValue(row + resultRowIndex, col + displayColIndex, val);
                        }
                    }
                    resultRowIndex++;
                }
            }
        }

        /// <summary>
        /// The EPPlus twin of ExportFieldMeasurements, with the same layout and width rule.
        /// </summary>
        private static void ExportFieldMeasurementsXLSX(Field fov, string append, int sampleID, string[] seriesMeasurementNames, ZTRange zt, ExcelWorksheet worksheet, double xScale, string xAxisUnitLabel, double tScale, string tAxisUnitLabel) {
            string name = fov.Name;
            int row = 1;
            int col = 1;
            int longestCol = 10;

            // Get current sheet names
            List<string> sheetNames = new List<string>();
            foreach (ExcelWorksheet sheet in worksheet.Workbook.Worksheets) {
                sheetNames.Add(sheet.Name);
            }
            // Renaming away from Temp here is what lets the caller add the next Temp sheet.
            worksheet.Name = GetUniqueNameForWorksheet(name, append, zt, sheetNames);

            worksheet.SetValue(row, col, name);
            worksheet.Cells[row++, col].Style.Font.Bold = true;
            // Leaves row at 3, with the frame labels in row 2.
            worksheet.SetValue(row++, col, "Measurement");

            for (int x = 0; x < seriesMeasurementNames.Length; ++x) {
                longestCol = Math.Max(longestCol, seriesMeasurementNames[x].Length);
                string measureTextHeader = GlobalOperations.FormatMeasurementNamesWithCalibration(fov, seriesMeasurementNames[x], xAxisUnitLabel, tAxisUnitLabel, true);
                // Row 3+x for measurement x, matching index l in the value loop.
                worksheet.SetValue(x + row, col, measureTextHeader);
            }
            worksheet.Column(col).Width = longestCol;
            col++;

            for (int f = zt.T.Min; f <= zt.T.Max; f++) {
                int rel = f - zt.T.Min;
                worksheet.SetValue(row - 1, col + rel, string.Format("Frame {0}", f));
                for (int l = 0; l < seriesMeasurementNames.Length; ++l) {
                    double val = DataManager.Instance.GetValueAt(seriesMeasurementNames[l], sampleID, 0, f);
                    // NaN after scaling leaves the cell empty.
                    val = ScaleConverter.Scale(val, xScale, tScale, DataManager.Instance.GetDegree(seriesMeasurementNames[l]));
                    if (!Double.IsNaN(val)) {
                        worksheet.SetValue(row + l, col + rel, val);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a name of at most MaxXlsNameLen characters that is not in usedNames. The base
        /// name is cut from its end so that the frame suffix always survives, and a counter from 2
        /// upward goes between the two when needed.
        /// </summary>
        public static string GetUniqueNameForWorksheet(string baseName, string append, ZTRange zt, IEnumerable<string> usedNames) {
            // Example: the base "Mean Intensity Channel 1 Nucleus" (32 characters) with append
            // "_T0-T99" (7 characters) keeps 24 characters, giving "Mean Intensity Channel
            // 1_T0-T99" of exactly 31. If append alone exceeds 31 characters, the length passed to
            // Substring is negative and Substring throws.
            string truncatedLabel = baseName.Substring(0, Math.Min(baseName.Length, MaxXlsNameLen - append.Length));
            string uniqueLabel = truncatedLabel + append;

            // The first retry uses 2, so a clash with the bare name gives "...2_T0-T99".
            int tries = 2;
            while (usedNames.Contains(uniqueLabel)) {
                string digit = tries.ToString();
                // The cut grows with the counter's digit count: 2–9 take one character and 10–99
                // take two. In the example, the second try keeps 23 characters, "Mean Intensity
                // Channel ", followed by "2". The candidates differ in their counters, so the loop
                // ends once it passes the finite set of used names.
                truncatedLabel = baseName.Substring(0, Math.Min(baseName.Length, MaxXlsNameLen - append.Length - digit.Length)); // reduce by 2 characters (for up to 99 duplicates)
                uniqueLabel = truncatedLabel + digit + append;
                tries++;
            }
            return uniqueLabel;
        }

        /// <summary>
        /// Maps each feature name to the sample IDs of all qualifying features with that name
        /// across every field. This is what lets one row of a feature sheet gather an object from
        /// several fields.
        /// </summary>
        public static Dictionary<string, List<int>> GetSampleIDsInFOVs(List<Field> fovs) {
            Dictionary<string, List<int>> labelToSampleIDDict = new Dictionary<string, List<int>>();
            List<Feature> objsAndTracks;
            foreach (Field fov in fovs) {
                objsAndTracks = new List<Feature>();
                objsAndTracks.AddRange(fov.Objects);
                // Tracks are added beside the field's own objects so that trajectory heads are
                // considered as well.
                objsAndTracks.AddRange(ImagingUtility.GetAllTracks(fov));
                foreach (Feature feature in objsAndTracks) {
                    if (feature == null)
                        continue;
                    // Only trajectory heads, points, annotations and features tagged PrimaryObject
                    // are exported, and all other features are skipped.
                    if (feature.IsTrajectoryHead || feature.Type == FeatureType.Point || feature.Type == FeatureType.Annotation || feature.Tags.Contains("PrimaryObject")) {
                        int sampleID = DataManager.Instance.GetSampleID(feature);
                        // int.MinValue is the value that marks a feature without a sample ID.
                        // Features without an ID or with an empty name get no row.
                        if (sampleID != int.MinValue && feature.Name != string.Empty) {
                            // Features with the same name merge under one key, with their IDs in
                            // visiting order.
                            if (!labelToSampleIDDict.ContainsKey(feature.Name)) {
                                labelToSampleIDDict.Add(feature.Name, new List<int>());
                            }
                            labelToSampleIDDict[feature.Name].Add(sampleID);
                        }
                    }
                }
            }
            return labelToSampleIDDict;
        }

        /// <summary>
        /// Gives each field one entry, keyed by its name, holding its single sample ID. Two fields
        /// with the same Name make Dictionary.Add throw an ArgumentException.
        /// </summary>
        public static Dictionary<string, List<int>> GetFOVSampleIDs(List<Field> fovs) {
            Dictionary<string, List<int>> labelToSampleIDDict = new Dictionary<string, List<int>>();
            foreach (Field fov in fovs) {
                // The ID is acquired before GetSampleID reads it, so a field not yet registered
                // still gets a valid ID.
                DataManager.Instance.AcquireSampleID(fov);  // Ensure this FOV is in the data system

                List<int> sampleIDs = new List<int>();
                sampleIDs.Add(DataManager.Instance.GetSampleID(fov));
                labelToSampleIDDict.Add(fov.Name, sampleIDs);
            }
            return labelToSampleIDDict;
        }

        /// <summary>
        /// Sorts the list in place with NaturalStringComparer. The resulting order is the row order
        /// of every feature sheet.
        /// </summary>
        public static void sortObjectNames(List<string> inputList) {
            NaturalStringComparer sorter = new NaturalStringComparer();
            inputList.Sort(sorter);
        }

        /// <summary>
        /// Writes one field to a workbook whose format follows Excel2003Compat, using zero-based
        /// row and column indices. Sheet 0 is the per-frame summary and sheet 1 lists a row per
        /// object or track point. When tracks exist, a track statistics sheet follows, and a
        /// lineage sheet is added when any statistic is a Child or Parent link. Per-frame counts
        /// collected on sheet 1 are written into the summary last.
        /// </summary>
        public static void ExportSpreadsheetFrameless(Field fov, string path) {
            ExcelWrapper Wbk = new ExcelWrapper(Excel2003Compat ? ExcelWrapper.ExcelFormat.xls : ExcelWrapper.ExcelFormat.xlsx, path);

            // Separate children from tracks
            List<Feature> objects = fov.Objects.Where(f => f.Type == FeatureType.Point).ToList();
            // Only path features that are trajectory heads count as tracks, so each track appears
            // once.
            List<Feature> tracks = fov.Objects.Where(f => f.Type == FeatureType.Path && f.IsTrajectoryHead).ToList();

            // The time header carries the unit abbreviation only when the field has a time unit.
            string tTextHeader = (fov.BaseRes.TUnit != TimeUnit.None) ? string.Format("T ({0})", FourRes.Abbreviate(fov.BaseRes.TUnit)) : "T";

            int currentSheet = 0;
            // Summary layout: row 0 holds the headers and row t+1 holds frame t. The columns are
            // T, Frame, FOV and Count, then one column per field measure from column 4.
            Wbk.SetSheetName(currentSheet, "Summary");
            Wbk.SetCell(currentSheet, 0, 0, tTextHeader);
            Wbk.SetCell(currentSheet, 0, 1, "Frame");
            Wbk.SetCell(currentSheet, 0, 2, "FOV");
            Wbk.SetCell(currentSheet, 0, 3, "Count");
            int fovSampleID = DataManager.Instance.AcquireSampleID(fov);
            string[] measureNames = DataManager.Instance.GetAllMeasures(fovSampleID, true);
            // Despite its name, this flag becomes true only when no stored Count measure exists.
            // In that case the Count column is filled at the end from the rows counted on the
            // objects sheet.
            bool countMeasureExists = false;
            int[] objCountTotalsPerFrame = new int[fov.BaseSpan];
            // A stored Count series is taken out of the measure list so that it does not get a
            // second column, and it goes straight into column 3.
            if (measureNames.Contains("Count")) {
                List<String> tmpMeasureNames = measureNames.ToList();
                tmpMeasureNames.Remove("Count");
                measureNames = tmpMeasureNames.ToArray();
                ZTRange fovZTRange;
                var fovCountSeries = DataManager.Instance.GetSeries("Count", fovSampleID, out fovZTRange);
                // The series is used only when its length matches the frame range at its interval.
                // For example, Min 0, Max 8 and Interval 2 require 5 values, which land in rows 1,
                // 3, 5, 7 and 9. Otherwise the column is left empty.
                if (fovCountSeries.Length == (fovZTRange.T.Max - fovZTRange.T.Min) / fovZTRange.T.Interval + 1) {
                    for (int t = 0; t < fovCountSeries.Length; t++) {
                        int t2 = fovZTRange.T.Min + t * fovZTRange.T.Interval;
                        Wbk.SetCell(currentSheet, t2 + 1, 3, fovCountSeries[t]);
                    }
                }
            }
            else {
                countMeasureExists = true;
            }
            // Every frame of the field's base span gets a row, whether or not any measure has data
            // for it.
            for (int t = 0; t < fov.BaseSpan; t++) {
                Wbk.SetCell(currentSheet, t + 1, 0, t * fov.BaseRes.TRes);
                Wbk.SetCell(currentSheet, t + 1, 1, t);
                Wbk.SetCell(currentSheet, t + 1, 2, fov.Name);
            }
            for (int i = 0; i < measureNames.Length; ++i) {
                // Underscores in the calibrated measure name are shown as spaces in the header.
                Wbk.SetCell(currentSheet, 0, i + 4, GlobalOperations.FormatMeasurementNamesWithCalibration(fov, measureNames[i], fov.BaseRes, true).Replace('_', ' '));
                // The degree hint is looked up without trailing '#' or '%', so those variants
                // scale like their base measure.
                DegreeCombo outputDegree = DataManager.GetDegreeHint(measureNames[i].TrimEnd(new char[] { '#', '%' }));
                ZTRange fovZTRange;
                var fovCountSeries = DataManager.Instance.GetSeries(measureNames[i], fovSampleID, out fovZTRange);
                // Without a range, the measure is a single value, written only in row 1, the row
                // of frame 0.
                if (fovZTRange == null) {
                    if (fov.BaseRes.XYUnit != DistanceUnit.None || fov.BaseRes.TUnit != TimeUnit.None) {
                        // Scaling applies only when the field has a distance or time unit.
                        // Uncalibrated fields keep raw values.
                        Wbk.SetCell(currentSheet, 1, i + 4, ScaleConverter.Scale(fovCountSeries[0], fov.BaseRes.XRes, fov.BaseRes.TRes, outputDegree, false));
                    }
                    else {
                        Wbk.SetCell(currentSheet, 1, i + 4, fovCountSeries[0]);
                    }
                }
                else if (fovCountSeries.Length == (fovZTRange.T.Max - fovZTRange.T.Min) / fovZTRange.T.Interval + 1) {
                    for (int t = 0; t < fovCountSeries.Length; t++) {
                        double val = fovCountSeries[t];
                        if (fov.BaseRes.XYUnit != DistanceUnit.None || fov.BaseRes.TUnit != TimeUnit.None)
                            val = ScaleConverter.Scale(val, fov.BaseRes.XRes, fov.BaseRes.TRes, outputDegree, false);
                        // As with Count, value t belongs to frame Min + t*Interval, in row t2+1.
                        int t2 = fovZTRange.T.Min + t * fovZTRange.T.Interval;
                        Wbk.SetCell(currentSheet, t2 + 1, i + 4, val);
                    }
                }
            }
            // Sheet 1 is next, but it is written only if the field has objects.
            currentSheet++;

            // Tracks
            if (fov.Objects.Count > 0) {

                // Meta data
                List<string> measureList = new List<string>();
                // The columns are the union of the first point object's and the first track's
                // series measures, deduplicated and sorted. Other objects are written only for
                // these columns.
                if (objects.Count > 0)
                    measureList.AddRange(DataManager.Instance.GetSeriesMeasures(objects[0], false));
                if (tracks.Count > 0)
                    measureList.AddRange(DataManager.Instance.GetSeriesMeasures(tracks[0], false));
                measureList = measureList.Distinct().ToList();
                measureList.Sort();

                // This sheet is named after the field without the length fitting that the paged
                // export applies.
                Wbk.SetSheetName(currentSheet, fov.Name);
                Wbk.SetCell(currentSheet, 0, 0, tTextHeader);
                Wbk.SetCell(currentSheet, 0, 1, "Frame");
                Wbk.SetCell(currentSheet, 0, 2, "Name");
                // Measure columns start at 3, after T, Frame and Name.
                for (int i = 0; i < measureList.Count; ++i) {
                    Wbk.SetCell(currentSheet, 0, i + 3, GlobalOperations.FormatMeasurementNamesWithCalibration(fov, measureList[i], fov.BaseRes, true));
                }

                // row counts written rows across all frames, so objects appear grouped by frame.
                int row = 1;
                for (int t = 0; t < fov.BaseSpan; t++) {
                    // When the field has any track, only track points fill this sheet and point
                    // objects are left out. Points are listed only for fields without tracks.
                    if (tracks.Count > 0) {
                        foreach (Feature track in tracks) {
                            // Rows are written only for tracks that return a point at frame t.
                            Feature trackPoint = track.GetTrajectoryPointAt(t);
                            if (trackPoint != null) {
                                // T
                                Wbk.SetCell(currentSheet, row, 0, t * fov.BaseRes.TRes);
                                // Frame
                                Wbk.SetCell(currentSheet, row, 1, t);
                                // Name
                                Wbk.SetCell(currentSheet, row, 2, track.Name);
                                // Fill rest
                                for (int i = 0; i < measureList.Count; i++) {
                                    // Track values are read by the track's sample ID at frame t,
                                    // while points below are read per object.
                                    double val = DataManager.Instance.GetValueAt(measureList[i], DataManager.Instance.AcquireSampleID(track), 0, t);
                                    DegreeCombo outputDegree = DataManager.GetDegreeHint(measureList[i]);
                                    if (!Double.IsNaN(val)) {
                                        if (fov.BaseRes.XYUnit != DistanceUnit.None || fov.BaseRes.TUnit != TimeUnit.None)
                                            val = ScaleConverter.Scale(val, fov.BaseRes.XRes, fov.BaseRes.TRes, outputDegree, false);
                                        Wbk.SetCell(currentSheet, row, i + 3, val);
                                    }
                                }
                                // Each written row adds one to its frame's count, and the count is
                                // used only when no stored Count exists.
                                if (countMeasureExists)
                                    objCountTotalsPerFrame[t]++;
                                row++;
                            }
                        }
                    }
                    else {
                        if (objects.Count > 0) {
                            foreach (Feature obj in objects) {
                                // Every object is checked at every frame and written at the frame
                                // it lies on.
                                if (obj.T == t) {
                                    // T
                                    Wbk.SetCell(currentSheet, row, 0, t * fov.BaseRes.TRes);
                                    // Frame
                                    Wbk.SetCell(currentSheet, row, 1, t);
                                    // Name
                                    Wbk.SetCell(currentSheet, row, 2, obj.Name);
                                    // Fill rest
                                    for (int i = 0; i < measureList.Count; i++) {
                                        double val = DataManager.Instance.GetValue(measureList[i], obj);
                                        DegreeCombo outputDegree = DataManager.GetDegreeHint(measureList[i]);
                                        if (!Double.IsNaN(val)) {
                                            if (fov.BaseRes.XYUnit != DistanceUnit.None || fov.BaseRes.TUnit != TimeUnit.None)
                                                val = ScaleConverter.Scale(val, fov.BaseRes.XRes, fov.BaseRes.TRes, outputDegree, false);
                                            Wbk.SetCell(currentSheet, row, i + 3, val);
                                        }
                                    }
                                    if (countMeasureExists)
                                        objCountTotalsPerFrame[t]++;
                                    row++;
                                }
                            }
                        }
                    }
                }
                // The track statistics sheet, if any, follows the objects sheet.
                currentSheet++;

                // Tracks summary
                if (tracks.Count > 0) {
                    // Row j+1 holds track j, with one statistic per column from column 1.
                    Wbk.SetSheetName(currentSheet, fov.Name + " - Tracks");
                    Wbk.SetCell(currentSheet, 0, 0, "Name");
                    for (int i = 0; i < tracks.Count; ++i) {
                        Wbk.SetCell(currentSheet, i + 1, 0, tracks[i].Name);
                    }
                    // Set only by Child or Parent statistics. Annotation statistics are
                    // non-numeric too, but they do not enable the lineage sheet.
                    bool anyMeasureIsNonNumeric = false;
                    // The statistic list is taken from the first track and applied to all tracks.
                    string[] measures = DataManager.Instance.GetStatMeasures(tracks[0], true);
                    for (int i = 0; i < measures.Length; ++i) {
                        Wbk.SetCell(currentSheet, 0, i + 1, GlobalOperations.FormatMeasurementNamesWithCalibration(fov, measures[i], fov.BaseRes, true));
                        // Numeric statistics are scaled like the per-frame values. Link statistics
                        // are written as the linked feature's name.
                        bool isNumericMeasure = IsMeasureNumeric(measures[i]);
                        DegreeCombo outputDegree = DataManager.GetDegreeHint(measures[i]);
                        for (int j = 0; j < tracks.Count; ++j) {
                            if (isNumericMeasure) {
                                double val = DataManager.Instance.GetValue(measures[i], tracks[j]);
                                if (!Double.IsNaN(val)) {
                                    if (fov.BaseRes.XYUnit != DistanceUnit.None || fov.BaseRes.TUnit != TimeUnit.None)
                                        val = ScaleConverter.Scale(val, fov.BaseRes.XRes, fov.BaseRes.TRes, outputDegree, false);
                                    Wbk.SetCell(currentSheet, j + 1, i + 1, val);
                                }
                            }
                            else {
                                if (!measures[i].StartsWith("Annotation"))
                                    anyMeasureIsNonNumeric = true;
                                // Cells hold the linked feature's name, or "n/a" when it is
                                // missing.
                                Wbk.SetCell(currentSheet, j + 1, i + 1, GetNonNumericMeasurement(tracks[j], measures[i]));
                            }
                        }
                    }
                    // The lineage sheet, if written, is the last sheet.
                    currentSheet++;

                    // Lineages
                    if (anyMeasureIsNonNumeric) {

                        // Columns: T, Frame and Name, then series measures, stat measures, and
                        // four columns (Min, Max, Mean, StdDev) per track measure.
                        Wbk.SetSheetName(currentSheet, fov.Name + " - Lineages");
                        Wbk.SetCell(currentSheet, 0, 0, tTextHeader);
                        Wbk.SetCell(currentSheet, 0, 1, "Frame");
                        Wbk.SetCell(currentSheet, 0, 2, "Name");
                        FieldLineageInfo fieldLineageInfo = new FieldLineageInfo(fov);
                        // The header columns are counted here, and the row loop below must advance
                        // measureCol by the same amounts to stay aligned.
                        int measureCol = 3;
                        for (int i = 0; i < fieldLineageInfo.SeriesMeasures.Length; ++i) {
                            Wbk.SetCell(currentSheet, 0, measureCol++, fieldLineageInfo.SeriesMeasures[i]);
                        }
                        for (int i = 0; i < fieldLineageInfo.StatMeasures.Length; ++i) {
                            Wbk.SetCell(currentSheet, 0, measureCol++, fieldLineageInfo.StatMeasures[i]);
                        }
                        for (int i = 0; i < fieldLineageInfo.TrackMeasures.Length; ++i) {
                            Wbk.SetCell(currentSheet, 0, measureCol++, fieldLineageInfo.TrackMeasures[i] + " [Min]");
                            Wbk.SetCell(currentSheet, 0, measureCol++, fieldLineageInfo.TrackMeasures[i] + " [Max]");
                            Wbk.SetCell(currentSheet, 0, measureCol++, fieldLineageInfo.TrackMeasures[i] + " [Mean]");
                            Wbk.SetCell(currentSheet, 0, measureCol++, fieldLineageInfo.TrackMeasures[i] + " [StdDev]");
                        }
                        // row restarts for the new sheet.
                        row = 1;
                        for (int t = 0; t < fov.BaseSpan; t++) {
                            // Each lineage gets a row for every frame, even at frames where its
                            // root track has no data. Those rows keep only T, Frame and Name.
                            for (int j = 0; j < fieldLineageInfo.Lineages.Length; ++j) {
                                // T
                                Wbk.SetCell(currentSheet, row, 0, t * fov.BaseRes.TRes);
                                // Frame
                                Wbk.SetCell(currentSheet, row, 1, t);
                                // Name
                                Wbk.SetCell(currentSheet, row, 2, string.Format("Lineage {0}", fieldLineageInfo.Lineages[j].Root.Label));
                                ZTRange measureRange = fieldLineageInfo.Lineages[j].Root.GetTrackRange();
                                // Fill rest
                                measureCol = 3;
                                for (int i = 0; i < fieldLineageInfo.SeriesMeasures.Length; ++i) {
                                    // The series is indexed from the root track's first frame. For
                                    // example, with a track starting at frame 5 and 3 values,
                                    // frames 5 to 7 are filled and the other frames stay empty.
                                    if (t >= measureRange.T.Min) {
                                        double[] series = fieldLineageInfo.Lineages[j].Data[fieldLineageInfo.SeriesMeasures[i]];
                                        if (t < measureRange.T.Min + series.Length && !Double.IsNaN(series[t - measureRange.T.Min]))
                                            Wbk.SetCell(currentSheet, row, measureCol, series[t - measureRange.T.Min]);
                                    }
                                    // measureCol advances even when nothing was written, which
                                    // keeps later values under their headers.
                                    measureCol++;
                                }
                                for (int i = 0; i < fieldLineageInfo.StatMeasures.Length; ++i) {
                                    // Stat measures are single values, repeated on every frame row
                                    // of the lineage.
                                    double val = fieldLineageInfo.Lineages[j].Data[fieldLineageInfo.StatMeasures[i]][0];
                                    if (!Double.IsNaN(val)) {
                                        Wbk.SetCell(currentSheet, row, measureCol, val);
                                    }
                                    measureCol++;
                                }
                                // Each track measure fills four columns in header order. Each
                                // column is skipped when NaN but still counted.
                                for (int i = 0; i < fieldLineageInfo.TrackMeasures.Length; ++i) {
                                    RunningStats stats = fieldLineageInfo.Lineages[j].Stats[fieldLineageInfo.TrackMeasures[i]];
                                    if (!Double.IsNaN(stats.Min)) {
                                        Wbk.SetCell(currentSheet, row, measureCol, stats.Min);
                                    }
                                    measureCol++;
                                    if (!Double.IsNaN(stats.Max)) {
                                        Wbk.SetCell(currentSheet, row, measureCol, stats.Max);
                                    }
                                    measureCol++;
                                    if (!Double.IsNaN(stats.Mean)) {
                                        Wbk.SetCell(currentSheet, row, measureCol, stats.Mean);
                                    }
                                    measureCol++;
                                    if (!Double.IsNaN(stats.StdDev)) {
                                        Wbk.SetCell(currentSheet, row, measureCol, stats.StdDev);
                                    }
                                    measureCol++;
                                }
                                row++;
                            }
                        }
                        currentSheet++;
                    }
                }
            }

            // Frame Totals (before closing)
            if (countMeasureExists) {
                // This runs after every sheet has been written, because the counts come from the
                // objects sheet. Fields without objects get 0 for every frame.
                for (int t = 0; t < fov.BaseSpan; t++) {
                    Wbk.SetCell(0, t + 1, 3, objCountTotalsPerFrame[t]);
                }
            }
            // The workbook is written to path only here.
            Wbk.Save();
            Wbk.Dispose();
        }

        /// <summary>
        /// A measure is treated as text when it names a child, parent or annotation link, judged
        /// only by its name prefix.
        /// </summary>
        public static bool IsMeasureNumeric(string measure) {
            return !measure.StartsWith("Child 1") && !measure.StartsWith("Child 2") && !measure.StartsWith("Parent") && !measure.StartsWith("Annotation");
        }

        /// <summary>
        /// Returns the linked feature's name for Child 1, Child 2 or Parent measures. The prefixes
        /// exclude each other, so at most one branch applies. A missing link, or an Annotation
        /// measure, yields "n/a".
        /// </summary>
        public static string GetNonNumericMeasurement(Feature feature, string measure) {
            var ret = "n/a";
            if (measure.StartsWith("Child 1")) {
                if (feature.Child1 != null)
                    ret = feature.Child1.Name;
            }
            if (measure.StartsWith("Child 2")) {
                if (feature.Child2 != null)
                    ret = feature.Child2.Name;
            }
            if (measure.StartsWith("Parent")) {
                if (feature.Parent != null)
                    ret = feature.Parent.Name;
            }
            return ret;
        }
    }
}
