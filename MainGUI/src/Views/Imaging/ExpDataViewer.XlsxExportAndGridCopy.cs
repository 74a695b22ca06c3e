/*
 * Exports the viewer's grids to an .xlsx workbook and writes grids and charts into spreadsheet
 * sheets. ExportXLSX clamps the requested Z/T range to the host frame's extent and sets up one
 * worksheet per tab through AddExcelGrid. It then steps the view through each Z/T position,
 * refilling the grids and appending each grid's visible rows with CopyGrid, and starts a
 * continuation sheet when a sheet reaches the row limit. Finally it styles the summary sheet,
 * optionally adds recipe parameters, drops leftover empty sheets and saves, with a finally block
 * that restores the view. printChartToExcel, CopyHistogram and the XlsIO overloads of CopyGrid and
 * FillCol write the same kind of content through Syncfusion XlsIO worksheets instead of EPPlus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Dundas.Charting.WinControl;

using OfficeOpenXml;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

using Syncfusion.Windows.Forms.Grid;
using Syncfusion.XlsIO;

using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Utility;
using Axis = Dundas.Charting.WinControl.Axis;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public sealed partial class ExpDataViewer : UserControl, IFrameSynced, IGVControl,
        IGVDataLinkBroadcaster, IDataLinkBroadcaster, IGVDataLinkListener, IDataLinkListener
    {
        #region Export

        /// <summary>
        /// Writes a new workbook at path from the grids for every Z/T position in zt. Progress and
        /// aborts go through nested jobs of controller; each AbortThrow can end the export early,
        /// and the finally block still restores the view. Any existing file at path is replaced.
        /// </summary>
        public void ExportXLSX(string path, ZTRange zt, IJobController controller, bool includeRecipeParams = true)
        {
            // The summary grid must keep its field-of-view column at 1 and its subset column at 2.
            // Otherwise the export throws before any view state is touched.
            if (summarySrc.FovCol != 1 || summarySrc.SubsetCol != 2)
                throw new NotImplementedException("ExportXls implementation is out of date.");

            FilterTracksDisplayedByMask = false;
            if (guide != null)
                guide.Pause();
            // When hosted in a RecognitionFrame, its guide is paused, zt is clamped and the frame
            // stays in update mode until the finally block calls EndUpdate. Without a frame,
            // painting of this control is suspended instead.
            RecognitionFrame frame = FindForm() as RecognitionFrame;
            if (frame != null)
            {
                frame.Guide.Pause();
                FourSpace maxExtent = frame.Viewer.MaxExtent;
                int zMax = maxExtent.GetDepthCount() - 1, tMax = maxExtent.GetSpanCount() - 1;
                // Maxima are clamped between their minimum and the axis's last index (count - 1),
                // and minima are clamped against that last index too. For example, T 0..50 on a
                // 20-frame series becomes T 0..19.
                zt = new ZTRange(
                    MathUtil.Clamp(zt.Z.Min, zMax), MathUtil.Clamp(zt.T.Min, tMax),
                    MathUtil.Clamp(zt.Z.Max, zt.Z.Min, zMax), MathUtil.Clamp(zt.T.Max, zt.T.Min, tMax),
                    zt.Z.Interval, zt.T.Interval);

                frame.BeginUpdate();
            }

            // Number of axes that vary over the export: 0 for a single frame, 2 when both Z and T
            // span several positions. AddExcelGrid and the continuation-sheet suffix both depend
            // on it.
            int axisCount = (zt.Z.Count > 1 ? 1 : 0) + (zt.T.Count > 1 ? 1 : 0);
            Msg.Info("Exporting to Excel...");

            bool origHide = hideEmptyXSets;
            // The view's frame and empty-set setting are changed for the export and must be
            // restored in the finally block, which refills the grids only when something changed.
            int origT = t, origZ = z;
            // Weight 3.0 matches the three workJob.Advance calls, one after each phase (setup,
            // data, formatting).
            using (IJob workJob = controller.StartNestedJob(3.0, "Exporting"))
            {
                try
                {
                    #region Get prelim info.

                    var file = new FileInfo(path);
                    // Deleting first makes the package start from an empty workbook instead of
                    // loading the old file's contents.
                    if (file.Exists)
                        file.Delete();
                    ExcelPackage pkg = new ExcelPackage(file);

                    HashSet<string> aliases = new HashSet<string>();
                    List<string> xAliases = new List<string>();
                    List<int> displayedSheets = new List<int>();
                    List<int> displayIndices = new List<int>();

                    // Counts sheets that exist but hold nothing yet. The sheet-adding helpers take
                    // it by ref, and whatever is left is deleted from the end of the workbook
                    // before saving.
                    int emptySheetCount = pkg.Workbook.Worksheets.Count;
                    // Empty sets are hidden only when no field of view has any objects.
                    hideEmptyXSets = !fovs.Any(field => field.Objects.Count > 0);
                    // Sheet headers and layout are built from frame Z=0, T=0, so Refill below must
                    // run after this reset.
                    t = 0; z = 0;

                    #endregion

                    #region Refill existing sheets.

                    // Sets up one sheet per tab, in tab order. displayedSheets records which tab
                    // each exported sheet shows, and displayIndices records the grid column its
                    // data copying starts from; the data phase uses worksheet iter + 1 for entry
                    // iter.
                    using (IJob fillJob = controller.StartNestedJob(tabControl.TabBarPages.Count))
                    {
                        if (frame == null)
                            FormsUtil.AllowPaint(this, false);

                        Refill();
                        for (int iter = 0; iter < tabControl.TabBarPages.Count; iter++)
                        {
                            AddExcelGrid(iter, GetGrid(iter, null),
                                aliases, displayedSheets, displayIndices, axisCount,
                                pkg.Workbook, ref emptySheetCount);
                            fillJob.Advance();
                            fillJob.AbortThrow();
                        }
                    }
                    workJob.Advance();
                    workJob.AbortThrow();

                    #endregion

                    #region Add data sheets for each grid.

                    // Units come from the first field of view's base resolution. They label every
                    // sheet's T column and the calibrated data headers.
                    string xAxisUnit = fovs[0].BaseRes.AbbreviatedUnit(DravoNia.Imaging.Axis.X);
                    string tAxisUnit = fovs[0].BaseRes.AbbreviatedUnit(DravoNia.Imaging.Axis.Time);

                    // Holds, for each exported sheet, the number of data rows already written. A
                    // negative value marks a sheet that hit the row limit and handed over to a
                    // continuation sheet.
                    List<int> lastSheetsFilled = Enumerable.ToList(new int[displayedSheets.Count]);
                    using (IJob ztJob = controller.StartNestedJob(zt.Count))
                    {
                        // T is the outer loop, so all Z positions of one time point are written
                        // before the next time point.
                        for (int newT = zt.T.Min; newT <= zt.T.Max; newT += zt.T.Interval)
                            for (int newZ = zt.Z.Min; newZ <= zt.Z.Max; newZ += zt.Z.Interval)
                            {
                                z = newZ;
                                t = newT;
                                Refill();

                                // Holds, for each sheet, the zero-based grid data row where
                                // copying starts in this frame. Only continuation sheets added
                                // during this frame get a nonzero start; every new frame starts
                                // again at row 0.
                                List<int> rowEnds = Enumerable.ToList(new int[displayedSheets.Count]);
                                // displayedSheets.Count is re-read on each pass. A continuation
                                // entry appended below is therefore filled in this same frame,
                                // picking up at the row where the full sheet stopped.
                                for (int iter = 0; iter < displayedSheets.Count; iter++)
                                {
                                    // don't export to xlsx if this sheet is full
                                    if (lastSheetsFilled[iter] < 0) 
                                        continue; 

                                    AGridSource info = GetGrid(displayedSheets[iter], null);
                                    if (info == null || info.Grid == paramsGrid) // don't export parameters from UI.
                                        continue;

                                    bool isTracks = info.Name.EndsWith(" - Tracks");
                                    // Tracks sheets are copied only at the first Z/T position and
                                    // never get Z or T columns.
                                    if (!(newT <= zt.T.Min && newZ <= zt.Z.Min) && isTracks) // export Z,T=0 tracks.
                                        continue; 

                                    int srcRowEnd; 
                                    int srcRowVisibleCount;
                                    // The limit leaves room for the header row and one row for a
                                    // continuation note. With MaxXlsRows M and 0 rows written, at
                                    // most M - 2 rows fit on sheet rows 2 to M - 1, and the note
                                    // lands on row M.
                                    GetVisRows(info.Grid, rowEnds[iter], MeasurementExportUtil.MaxXlsRows - lastSheetsFilled[iter] - 2,
                                        out srcRowEnd, out srcRowVisibleCount);

                                    // Rows go to the sheet's next free row. CopyGrid writes the
                                    // header row only while lastSheetsFilled for this sheet is
                                    // still 0.
                                    CopyGrid(info, info.Grid.Cols.FrozenCount, displayIndices[iter], rowEnds[iter], srcRowEnd, srcRowVisibleCount,
                                        pkg.Workbook.Worksheets[iter + 1], lastSheetsFilled[iter],
                                        zt.Z.Count > 1 && !isTracks, zt.T.Count > 1 && !isTracks, newZ, newT,
                                        xAxisUnit, tAxisUnit);

                                    lastSheetsFilled[iter] += srcRowVisibleCount;

                                    string sheetRootName = pkg.Workbook.Worksheets[iter + 1].Name, sheetName;
                                    ExcelWorksheet actual;

                                    // Only when source rows remain past srcRowEnd is a
                                    // continuation sheet needed; srcRowEnd, zero-based like the
                                    // rows GetVisRows offsets by 2, is RowCount - 1 once the last
                                    // grid row (RowCount) is taken.
                                    if (srcRowEnd >= info.Grid.RowCount - 1)
                                        continue;

                                    // The suffix names the frame where the overflow happened: "TZ"
                                    // with both values when T and Z both vary, "T" when only T
                                    // varies, "Z" when only Z varies, otherwise " contd". For
                                    // example, newT 7 and newZ 3 with both axes varying give "
                                    // TZ=7,3...".
                                    string apdx = zt.T.Count > 1 && axisCount != 1 ? " TZ={0},{1}..." : zt.T.Count > 1 ? " T={0}..." : axisCount == 1 ? " Z={1}..." : " contd";
                                    sheetName = sheetRootName.TrimAt(apdx.TrimAt("{"));
                                    actual = AddExcelSheet(sheetName, string.Format(apdx, newT, newZ), info, aliases, pkg.Workbook, ref emptySheetCount);
                                    // The note goes on the row just after the last data row
                                    // written to the full sheet.
                                    pkg.Workbook.Worksheets[iter + 1].SetValue(lastSheetsFilled[iter] + 2, 1, "Continued in \"" + actual.Name + "\"");
                                    ApplyStyle(pkg.Workbook.Worksheets[iter + 1].Cells[lastSheetsFilled[iter] + 2, 1].Style, "Special");

                                    // Registers the continuation as a new entry. It starts at
                                    // srcRowEnd in the grid and at row 0 of its own sheet, so it
                                    // gets a header, and it copies the same tab from the same
                                    // start column.
                                    rowEnds.Add(srcRowEnd);
                                    // -displayedSheets.Count is read before the list grows, so it
                                    // is at most -1. The full sheet's entry is then skipped in
                                    // this and every later frame.
                                    rowEnds[iter] = lastSheetsFilled[iter] = -displayedSheets.Count;
                                    lastSheetsFilled.Add(0);
                                    displayIndices.Add(displayIndices[iter]);
                                    displayedSheets.Add(displayedSheets[iter]);
                                }

                                ztJob.Advance();
                                ztJob.AbortThrow();
                            }
                    }
                    workJob.Advance();
                    workJob.AbortThrow();
                    #endregion

                    #region Format data grid sheets.

                    using (IJob formatJob = controller.StartNestedJob(displayedSheets.Count))
                    {
                        // Summary rows are read as they stand after the last frame's Refill.
                        List<RowInfo> rows = summarySrc.Rows;
                        for (int i = 0; i < displayedSheets.Count; i++)
                        {
                            AGridSource info = GetGrid(displayedSheets[i], null);
                            if (info.Grid.Equals(paramsGrid)) continue;

                            var sheet = pkg.Workbook.Worksheets[i + 1];
                            sheet.Row(0).StyleName = "Title";

                            // Counts the leading columns before a sheet's data columns. T adds two
                            // (time and Frame), Z adds one, and tab 0 adds two more; tab 0 with
                            // both axes varying gives 5.
                            int fixedCols = (zt.Z.Count > 1 ? 1 : 0) +
                                (zt.T.Count > 1 ? 2 : 0) + (displayedSheets[i] == 0 ? 2 : 0);
                            // Sheet row 1 holds the column headers written by CopyGrid.
                            sheet.Row(1).Style.Font.Bold = true;

                            // Only sheets showing tab 0, the summary grid, get row fills and
                            // Special cells.
                            if (displayedSheets[i] == 0)
                            {
                                int dstRow = 2;
                                int visEnd, visCnt;
                                // visCnt is the number of visible summary data rows, the size of
                                // the block each Z/T position contributed to this sheet.
                                GetVisRows(summaryGrid, 0, rows.Count - 2, out visEnd, out visCnt);
                                // Each of the zt.Count blocks gets the same pattern, moved down by
                                // visCnt rows per block.
                                for (int iter = 0; iter < zt.Count; iter++)
                                {
                                    int thisRow = dstRow;
                                    // Hidden summary rows are skipped without advancing thisRow,
                                    // matching how CopyGrid packed the visible rows.
                                    for (int srcRow = 2; srcRow < rows.Count; srcRow++)
                                        if (!(summaryGrid.HideRows[srcRow]))
                                        {
                                            Subset s = rows[srcRow].Sub;
                                            // A visible row whose subset carries a LabelColor tag
                                            // of type Color gets a solid fill: that color passed
                                            // through Fade with 0.2.
                                            if (s != null && s.Tags != null && s.Tags["LabelColor"] is Color)
                                            {
                                                ExcelRow actual = sheet.Row(thisRow);
                                                actual.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                                                actual.Style.Fill.BackgroundColor.SetColor(Fade((Color)s.Tags["LabelColor"], 0.2f));
                                            }
                                            thisRow++;
                                        }

                                    if (fovs.Count > 1)
                                    {
                                        // Runs to subs.Count inclusive, so subs.Count + 1 cells in
                                        // the column before the data are styled.
                                        for (int subXIter = 0; subXIter <= subs.Count; subXIter++)
                                            ApplyStyle(sheet.Cells[dstRow + subXIter, fixedCols - 1].Style, "Special");
                                    }
                                    if (subs.Count > 0)
                                    {
                                        // For example, 3 fields and 2 subsets style (3 + 1) * (2 +
                                        // 1) = 12 cells; a single field gives 1 * (2 + 1) = 3.
                                        int fovCount = fovs.Count > 1 ? fovs.Count + 1 : 1, setCount = subs.Count + 1;
                                        for (int i2 = 0; i2 < fovCount * setCount; i2++)
                                            ApplyStyle(sheet.Cells[dstRow + i2, fixedCols].Style, "Special");
                                    }

                                    dstRow += visCnt;
                                }
                            }

                            formatJob.AbortThrow();
                            formatJob.Advance();
                        }
                    }
                    workJob.Advance();
                    workJob.AbortThrow();

                    #endregion

                    #region Wrap up.

                    if (xAliases.Count > 0) // worksheet for aliasing column names
                    {
                        ExcelWorksheet aliasTableSheet = null;
                        if (emptySheetCount > 0)
                        {
                            aliasTableSheet = pkg.Workbook.Worksheets[pkg.Workbook.Worksheets.Count - emptySheetCount + 1];
                            aliasTableSheet.Name = "<ALIASED>";
                            emptySheetCount--;
                        }
                        else
                            aliasTableSheet = pkg.Workbook.Worksheets.Add("<ALIASED>");
                        for (int i = 0; i < xAliases.Count; i++)
                        {
                            aliasTableSheet.SetValue(i + 1, 1, $"<{i + 1}>");
                            aliasTableSheet.SetValue(i + 1, 2, xAliases[i]);
                        }
                    }

                    // Recipe parameters come from all fields of view and can take one of the
                    // remaining empty sheets through the shared count.
                    if (includeRecipeParams)
                        exportRecipeParametersXlsx(new FieldList(fovs), pkg.Workbook, ref emptySheetCount);

                    // Each Delete removes the current last worksheet, so the leftover empty sheets
                    // are taken off the end.
                    for (int i = 0; i < emptySheetCount; i++)
                        pkg.Workbook.Worksheets.Delete(pkg.Workbook.Worksheets.Count);
                    pkg.Save();
                    pkg.Dispose();
                    #endregion
                }
                finally
                {
                    // Runs even when the export is aborted or throws, so the view's frame and
                    // empty-set setting are restored, painting resumes, the frame leaves update mode
                    // and track filtering is switched back on.
                    if (hideEmptyXSets != origHide || t != origT || z != origZ)
                    {
                        hideEmptyXSets = origHide;
                        z = origZ; t = origT;
                        Refill();
                    }

                    if (frame == null)
                        FormsUtil.AllowPaint(this, true);
                    Msg.Info("Done.");
                    if (frame != null) { frame.EndUpdate(true); }
                    else Refresh();
                    FilterTracksDisplayedByMask = true;
                }
            }
        }

        /// <summary>
        /// Writes the frame's active chart into worksheets created by addSheet, with a sheet name
        /// and an empty second argument. Nothing is written when the active chart is not an IPlot
        /// or is empty. The type checks run in order, and the first match returns.
        /// </summary>
        static void printChartToExcel(RecognitionFrame rf, Func<string, string, IWorksheet> addSheet)
        {
            IPlot plot = rf.ActiveChartControl as IPlot;
            if (plot != null && !plot.IsEmpty)
            {
                if (plot is HistogramPlot)
                {
                    HistogramPlot hcp = (HistogramPlot)plot;
                    CopyHistogram(hcp, addSheet("Histogram", ""));
                    return;
                }
                if (plot is ScatterPlot)
                {
                    CopyDotPlot((ScatterPlot)plot, addSheet("Dot Plot", ""));
                    return;
                }
                if (plot is TraceGrid)
                {
                    TraceGrid tg = (TraceGrid)plot;
                    ChartArea[] areas;
                    Series[][] allSeries;
                    // Returns parallel arrays: allSeries[i] holds the series drawn in areas[i].
                    tg.GetAreaSeries(out areas, out allSeries);
                    for (int i = 0; i < areas.Length; i++)
                    {
                        if (!ArrayUtil.IsNullOrEmpty(allSeries[i]))
                        {
                            // Area names must parse as integers, and the sheet number is that
                            // index plus one, so area "0" becomes "Trace Plot 1". Areas with no
                            // series get no sheet.
                            IWorksheet sheet = addSheet("Trace Plot " + (int.Parse(areas[i].Name) + 1), "");
                            CopyTracePlot(tg, allSeries[i], (double)areas[i].AxisX.Minimum, (double)areas[i].AxisX.Maximum, sheet.Charts.Add());
                        }
                    }
                    return;
                }
                if (plot is TracePlot)
                {
                    CopyTracePlot((TracePlot)plot, addSheet("Trace Plot", ""));
                    return;
                }
            }
        }

        /// <summary>
        /// Counts visible grid rows from data index start (grid row start + 2) up to RowCount,
        /// stopping after max visible ones. end is the data index just past the last row examined,
        /// ready to pass as the next start. With RowCount 10, nothing hidden, start 0 and max 3,
        /// rows 2 to 4 are counted and end is 3; with max 100, end is 9, i.e. RowCount - 1. A max
        /// of 0 or less leaves end equal to start.
        /// </summary>
        static void GetVisRows(GridControl grid, int start, int max, out int end, out int count)
        {
            count = 0;
            int iter = start + 2;
            while (iter <= grid.RowCount && count < max)
                if (!grid.HideRows[iter++])
                    count++;
            end = iter - 2;
        }

        /// <summary>
        /// Copies grid data rows srcRow up to srcRowEnd (zero-based, end exclusive) from column
        /// srcCol onward into sheet, below the dstRow rows already written, skipping hidden rows
        /// and columns. srcRowVis must equal the visible count in that span, as GetVisRows returns,
        /// because the Z/T columns are filled for exactly that many rows.
        /// </summary>
        void CopyGrid(AGridSource info, int fixedCols, int srcCol, int srcRow, int srcRowEnd, int srcRowVis,
            IWorksheet sheet, int dstRow, bool addZ, bool addT, int z, int t, string xAxisUnit, string tAxisUnit)
        {
            // Caps the data columns so the leading and data columns fit the sheet width. With
            // srcCol 5, two frozen columns, Z and T, the range is 5 to 5 + MaxXlsCols - 6: that is
            // MaxXlsCols - 5 data columns plus 5 leading columns, before hidden ones are dropped.
            int totalScrCols = srcCol, srcColEnd = Math.Min(info.ColCount,
                totalScrCols + MeasurementExportUtil.MaxXlsCols - fixedCols - (addZ ? 1 : 0) - (addT ? 2 : 0) - 1);

            int dstCol = 1;
            #region Copy fixed column names.

            // The header row is written only for the first block on a sheet.
            if (dstRow == 0)
            {
                if (addT)
                {
                    sheet.Range[1, dstCol++].Text = string.IsNullOrEmpty(tAxisUnit) ? "T" : string.Format("T ({0})", tAxisUnit);
                    sheet.Range[1, dstCol++].Text = "Frame";
                }
                if (addZ)
                    sheet.Range[1, dstCol++].Text = "Z";
                // Frozen grid columns 1 to fixedCols follow the Z/T columns; grid column 0 is not
                // exported.
                for (srcCol = 1; srcCol <= fixedCols; srcCol++)
                    if (!info.Grid.HideCols[srcCol])
                        sheet.Range[1, dstCol++].Text = info.GetCellText(1, srcCol);

                // srcCol served as the loop variable, so the start column is restored from
                // totalScrCols.
                srcCol = totalScrCols;
                for (; srcCol <= srcColEnd; srcCol++)
                    if (!info.Grid.HideCols[srcCol])
                    {
                        string name = info.GetCellText(1, srcCol);
                        // Data headers are rewritten with the first field of view's calibration
                        // and the axis units.
                        sheet.Range[1, dstCol++].Text = GlobalOperations.FormatMeasurementNamesWithCalibration(
                            fovs.FirstOrDefault(), name, xAxisUnit, tAxisUnit, export: true);
                    }
            }
            #endregion

            // Grid rows 0 and 1 come before the data, and sheet row 1 is the header, so both sides
            // are offset by 2. srcRowEnd becomes an exclusive grid row bound.
            int rowIn = srcRow + 2, rowOut = dstRow + 2;
            srcRowEnd += 2;
            dstCol = 1;

            {
                #region Copy fixed column values.

                if (addT)
                {
                    // The T column gets t scaled by TimeScaleBy and Frame gets the raw index. Both
                    // are repeated on every visible row of the block.
                    FillCol(t * TimeScaleBy, srcRowVis, sheet, rowOut, dstCol++);
                    FillCol(t, srcRowVis, sheet, rowOut, dstCol++);
                }
                if (addZ)
                    FillCol(z, srcRowVis, sheet, rowOut, dstCol++);

                for (srcCol = 1; srcCol <= fixedCols; srcCol++)
                {
                    if (info.Grid.HideCols[srcCol]) continue;
                    srcRow = rowIn; dstRow = rowOut;
                    // Hidden rows advance only srcRow, so the visible rows land on consecutive
                    // sheet rows.
                    while (srcRow < srcRowEnd)
                    {
                        if (!info.Grid.HideRows[srcRow])
                            sheet.Range[dstRow++, dstCol].Text = info.GetCellText(srcRow, srcCol);
                        srcRow++;
                    }
                    dstCol++;
                }
                #endregion

                #region Copy data values.

                srcCol = totalScrCols;
                for (; srcCol <= srcColEnd; srcCol++)
                {
                    if (info.Grid.HideCols[srcCol]) continue;
                    srcRow = rowIn; dstRow = rowOut;
                    // Whether a column is numeric is decided once per column, not per cell.
                    bool isNum = info.IsColNumeric(srcCol);
                    while (srcRow < srcRowEnd)
                    {
                        if (!info.Grid.HideRows[srcRow])
                        {
                            // NaN numbers and null text leave the cell blank.
                            if (isNum)
                            {
                                double val = info.GetCellValue(srcRow, srcCol);
                                if (!double.IsNaN(val))
                                    sheet.Range[dstRow, dstCol].Value2 = val;
                            }
                            else
                            {
                                string val = info.GetCellText(srcRow, srcCol);
                                if (val != null)
                                    sheet.Range[dstRow, dstCol].Text = val;
                            }

                            dstRow++;
                        }
                        srcRow++;
                    }
                    dstCol++;
                }
                #endregion
            }
        }

        /// <summary>
        /// Writes the same layout as the XlsIO overload, but through EPPlus SetValue; this is the
        /// overload ExportXLSX calls.
        /// </summary>
        void CopyGrid(AGridSource info, int fixedCols, int srcCol, int srcRow, int srcRowEnd, int srcRowVis,
            ExcelWorksheet sheet, int dstRow, bool addZ, bool addT, int z, int t, string xAxisUnit, string tAxisUnit)
        {
            // The column budget matches the other overload: the T, Frame and Z columns and the
            // frozen columns come out of MaxXlsCols before the data columns.
            int totalScrCols = srcCol, srcColEnd = Math.Min(info.ColCount,
                totalScrCols + MeasurementExportUtil.MaxXlsCols - fixedCols - (addZ ? 1 : 0) - (addT ? 2 : 0) - 1);

            int dstCol = 1;
            #region Copy fixed column names.

            if (dstRow == 0)
            {
                if (addT)
                {
                    sheet.SetValue(1, dstCol++, string.IsNullOrEmpty(tAxisUnit) ? "T" : string.Format("T ({0})", tAxisUnit));
                    sheet.SetValue(1, dstCol++, "Frame");
                }
                if (addZ)
                    sheet.SetValue(1, dstCol++, "Z");
                for (srcCol = 1; srcCol <= fixedCols; srcCol++)
                    if (!info.Grid.HideCols[srcCol])
                        sheet.SetValue(1, dstCol++, info.GetCellText(1, srcCol));

                srcCol = totalScrCols;
                for (; srcCol <= srcColEnd; srcCol++)
                    if (!info.Grid.HideCols[srcCol])
                    {
                        string name = info.GetCellText(1, srcCol);
                        sheet.SetValue(1, dstCol++,
                            GlobalOperations.FormatMeasurementNamesWithCalibration(
                                fovs.FirstOrDefault(), name, xAxisUnit, tAxisUnit, export: true));
                    }
            }
            #endregion

            // Both offsets skip the two leading grid rows and the sheet's header row, so row
            // indices line up with GetVisRows' zero-based data indices.
            int rowIn = srcRow + 2, rowOut = dstRow + 2;
            srcRowEnd += 2;
            dstCol = 1;

            {
                #region Copy fixed column values.

                if (addT)
                {
                    // Numbers are stored as values, not text, so the time, Frame and Z columns
                    // stay numeric in the workbook.
                    FillCol(t * TimeScaleBy, srcRowVis, sheet, rowOut, dstCol++);
                    FillCol(t, srcRowVis, sheet, rowOut, dstCol++);
                }
                if (addZ)
                    FillCol(z, srcRowVis, sheet, rowOut, dstCol++);

                for (srcCol = 1; srcCol <= fixedCols; srcCol++)
                {
                    if (info.Grid.HideCols[srcCol]) continue;
                    srcRow = rowIn; dstRow = rowOut;
                    while (srcRow < srcRowEnd)
                    {
                        if (!info.Grid.HideRows[srcRow])
                            sheet.SetValue(dstRow++, dstCol, info.GetCellText(srcRow, srcCol));
                        srcRow++;
                    }
                    dstCol++;
                }
                #endregion

                #region Copy data values.

                srcCol = totalScrCols;
                for (; srcCol <= srcColEnd; srcCol++)
                {
                    if (info.Grid.HideCols[srcCol]) continue;
                    srcRow = rowIn; dstRow = rowOut;
                    bool isNum = info.IsColNumeric(srcCol);
                    while (srcRow < srcRowEnd)
                    {
                        // The sheet row advances only for visible grid rows, so each block holds
                        // exactly srcRowVis rows, matching the Z/T columns filled above.
                        if (!info.Grid.HideRows[srcRow])
                        {
                            if (isNum)
                            {
                                double val = info.GetCellValue(srcRow, srcCol);
                                if (!double.IsNaN(val))
                                    sheet.SetValue(dstRow, dstCol, val);
                            }
                            else
                            {
                                string val = info.GetCellText(srcRow, srcCol);
                                if (val != null)
                                    sheet.SetValue(dstRow, dstCol, val);
                            }

                            dstRow++;
                        }
                        srcRow++;
                    }
                    dstCol++;
                }
                #endregion
            }
        }

        /// <summary>
        /// Writes val into count consecutive rows of one column, starting at dstRow; nothing is
        /// written when count is 0 or less.
        /// </summary>
        static void FillCol(object val, int count, IWorksheet sheet, int dstRow, int dstCol)
        {
            for (int i = 0; i < count; i++)
                sheet.Range[dstRow + i, dstCol].Value2 = val;
        }
        static void FillCol(object val, int count, ExcelWorksheet sheet, int dstRow, int dstCol)
        {
            for (int i = 0; i < count; i++)
                sheet.SetValue(dstRow + i, dstCol, val);
        }

        #endregion

        #region Export chart

        /// <summary>
        /// Adds a chart to sheet that holds every non-empty histogram series over the bins as
        /// categories. The chart is scatter with lines and markers when the plot is drawn as lines,
        /// and clustered columns otherwise.
        /// </summary>
        static void CopyHistogram(HistogramPlot hcp, IWorksheet sheet)
        {
            IChart chart = sheet.Charts.Add();
            chart.ChartType = (hcp.LineStyle) ? ExcelChartType.Scatter_Line_Markers : ExcelChartType.Column_Clustered;

            object[] bins = new ArrayList(hcp.GetBins()).ToArray();

            object[] data;
            for (int i = 0, j = 1; i < hcp.Chart.Series.Count; i++)
            {
                if (hcp.Chart.Series[i].Points.Count == 0) continue;
                // A series is named after the matching group when that group is an IModel.
                // Otherwise it becomes "Serie j", where j counts only fallback names, so two
                // unnamed series are "Serie 1" and "Serie 2" even with a named one between them.
                IChartSerie serie = chart.Series.Add(!ArrayUtil.IsNullOrEmpty(hcp.groups) && hcp.groups[i] is IModel ? ((IModel)hcp.groups[i]).Name : "Serie " + j++);
                GetPointData(hcp.Chart.Series[i].Points, out data);
                serie.EnteredDirectlyCategoryLabels = bins;
                serie.EnteredDirectlyValues = data;
                // Column charts take the plot's series color as fill with a gap width of 20; line
                // charts take it as line color.
                if (chart.ChartType == ExcelChartType.Column_Clustered)
                {
                    serie.SerieFormat.AreaProperties.ForegroundColor = hcp.Chart.Series[i].Color;
                    serie.SerieFormat.CommonSerieOptions.GapWidth = 20;
                }
                else
                {
                    serie.SerieFormat.LineProperties.LineColor = hcp.Chart.Series[i].Color;
                }
            }

            // Clears the title and makes the chart border and plot area white.
            chart.ChartTitle = "";
            chart.ChartArea.Border.LineColor = Color.White;
            chart.PlotArea.Fill.ForeColor = Color.White;

            chart.PrimaryCategoryAxis.Title = hcp.XLabel;
            chart.PrimaryCategoryAxis.Font.FontName = "Arial";
            chart.PrimaryCategoryAxis.MajorTickMark = ExcelTickMark.TickMark_None;
            chart.PrimaryCategoryAxis.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
            // Log scale is set only for line-style charts with a nonzero axis scale, so column
            // histograms keep linear axes.
            if (hcp.LineStyle && hcp.AxisXScale != 0)
                chart.PrimaryCategoryAxis.IsLogScale = true;

            chart.PrimaryValueAxis.Font.FontName = "Arial";
            chart.PrimaryValueAxis.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
            chart.PrimaryValueAxis.HasMajorGridLines = true;
            chart.PrimaryValueAxis.MajorGridLines.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
            if (hcp.LineStyle && hcp.AxisYScale != 0)
                chart.PrimaryValueAxis.IsLogScale = true;
        }
        #endregion
    }
}
