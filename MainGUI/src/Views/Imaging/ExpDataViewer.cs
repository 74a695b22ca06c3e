using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mime;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Imaging.History;
using DravoNia.Imaging.Processors;

using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModel.GalleryViewer;
using ValbeVio.MainGUI.ViewModel.ExperimentViewer;
using SVCell.Recipe;

namespace ValbeVio.MainGUI.Views.Imaging
{
	/// <summary>
	/// A datagrid of recognition outcomes.
	/// </summary>
	[DravoNia.Modeling.Documentation.Spec(118)]
	[DravoNia.Modeling.Documentation.Spec(116)]
	[DravoNia.Modeling.Documentation.Spec(117)]
	[DravoNia.Modeling.Documentation.Spec(112)]
	[DravoNia.Modeling.Documentation.Spec(110)]
	[DravoNia.Modeling.Documentation.Spec(111)]
	[DravoNia.Modeling.Documentation.Spec(114)]
	[DravoNia.Modeling.Documentation.Spec(119)]
	[DravoNia.Modeling.Documentation.Spec(113)]
	[DravoNia.Modeling.Documentation.Spec(115)]
	public sealed partial class ExpDataViewer : UserControl, IFrameSynced, IGVControl, IGVDataLinkBroadcaster, IDataLinkBroadcaster, IGVDataLinkListener, IDataLinkListener
	{
		private const int SrcRowStart = 2; // no header row in IDataGridSources used by P3DGUI ExpDataViewer
		private const int DstRowStart = 2; // series info header row exported by P3DGUI ExpDataViewer
		private const Syncfusion.XlsIO.ExcelKnownColors LightGrey = Syncfusion.XlsIO.ExcelKnownColors.Grey_25_percent;
		internal const int NameColWidth = 180;

		internal static DravoNia.Utility.LogMessenger Msg = new DravoNia.Utility.LogMessenger("ExpDataViewer");

		internal bool isSingleLineHeader;

		internal DravoNia.Imaging.IFrameCursor guide;

		/// <summary>
		/// True to show only primary criteria in each bargraph or other summary column, false to show all.
		/// </summary>
		internal bool selectedToTop;

		/// <summary>
		/// Used to prevent momentary invalid ZT slice selection exceptions when a field is switched and T+1 or Z+1.
		/// </summary>
		internal bool suspendZT;

		/// <summary>
		/// True to flip the time or Z guide to match the selection.
		/// </summary>
		internal bool autoAdvance;

		/// <summary>
		/// Set by some anonymous event handlers to ensure the float-up dialog effect happens when user clicked on a TabBarTab.
		/// </summary>
		internal bool ignoreTabChange;

		/// <summary>
		/// The set of objects that will be selected when selection is updated (if that's still possible).
		/// </summary>
		private ISet<Feature> _tempSelectSet;

		internal SummaryGridSource summarySrc;

		private int lastActivePage;

		/// <summary>
		/// The current T frame.
		/// </summary>
		internal int t;

		/// <summary>
		/// The current Z frame.
		/// </summary>
		internal int z;

		internal bool borderActive;

		#region PARAMETERS PAGE

		private IList<int> _selectedGVSamples = new List<int>();
	
		#endregion

		private bool focusLinkListeningEnabled;

		private bool focusLinkBroadcastingEnabled;

		private bool updatingSelection;

		private System.Windows.Forms.ContextMenuStrip gridMenu;

		private bool ZTHoldInitialized;

		private System.ComponentModel.IContainer components;
		private Syncfusion.Windows.Forms.TabBarSplitterControl tabControl;
		private Syncfusion.Windows.Forms.TabBarPage summaryPage;
		private Syncfusion.Windows.Forms.Grid.GridControl summaryGrid;
		private Syncfusion.Windows.Forms.TabBarPage paramsPage;
		private Syncfusion.Windows.Forms.Grid.GridControl paramsGrid;
		private System.Windows.Forms.ToolStrip dataToolbar;
		private System.Windows.Forms.ToolStripButton clearDataButton;
		private System.Windows.Forms.ToolStripButton exportAllButton;
		private System.Windows.Forms.ToolStripButton toggleStatsButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;

		public void ExportXls( string path, IJobController controller ) {
			ZTRange zt = ZTRange.GetPointRange(z, t);
			
			RecognitionFrame frame2 = FindForm() as RecognitionFrame;
			if (frame2!=null) {
				frame2.Guide.Pause();
				FourSpace space = frame2.Viewer.MaxExtent;
				// Exports every Z and T plane of the viewer with step 1 when a recognition frame
				// hosts this control. Otherwise only the current plane is exported.
				zt = new ZTRange(0,0,space.GetDepthCount()-1,space.GetSpanCount()-1, 1,1);
				frame2.BeginUpdate();
			}
			
			try {
				if (MeasurementExportUtil.Excel2003Compat) {//use the old route
					ExportXls( path, zt, controller, true );
				} else {//go xlsx route
					ExportXLSX( path, zt, controller, true );
				}
			} finally {
				if (frame2!=null) {
					frame2.EndUpdate(true);
				}
			}
		}
		

		public void ExportXls( string path, DravoNia.Imaging.ZTRange zt, bool printByMeasurement, IJobController controller ) {
			if (printByMeasurement) {
				MeasurementExportUtil.ExportPagesFormatted(path, fovs, zt,controller);
			} else {
				ConfigureFrom(fovs);
			
				
				if (MeasurementExportUtil.Excel2003Compat) {//use the old route
                    ExportXls(path, zt, controller, true);
                } else{//go xlsx route
				    ExportXLSX(path, zt, controller, true);
			    }


            }
		}

        /// <summary>
        /// Export data in current series and page as a xls (Excel 2003) workbook.
        /// </summary>
        /// <param name="path">The path where the XLS file will be written.</param>
        /// <param name="zt">The plane extents</param>
        /// <param name="controller">A job controller.</param>
        /// <param name="includeRecipeParams">True to include an appendix of recipe parameter settings.</param>
		public void ExportXls( string path, DravoNia.Imaging.ZTRange zt, IJobController controller, bool includeRecipeParams=true ) {

			// The export code expects the FOV column at 1 and the subset column at 2, and refuses
			// any other layout.
			if (this.summarySrc.FovCol !=1 || this.summarySrc.SubsetCol != 2 ) {
				throw new NotImplementedException("ExportXls implementation is out of date.");
			}

			FilterTracksDisplayedByMask = false;

			if ( guide!=null )
				guide.Pause();
			RecognitionFrame frame2 = FindForm() as RecognitionFrame;
			if (frame2!=null) {
				frame2.Guide.Pause();
				FourSpace space = frame2.Viewer.MaxExtent;
				int maxZ = space.GetDepthCount()-1, maxT = space.GetSpanCount()-1;
				// Clamps the requested planes to the extent of the viewer. Each maximum is kept at
				// or above its minimum.
				zt = new ZTRange(MathUtil.Clamp(zt.Z.Min,maxZ), MathUtil.Clamp(zt.T.Min,maxT), MathUtil.Clamp(zt.Z.Max, zt.Z.Min, maxZ), MathUtil.Clamp(zt.T.Max, zt.T.Min, maxT), zt.Z.Interval, zt.T.Interval);
				frame2.BeginUpdate();
			}

			// Counts how many of Z and T vary; that many columns are kept for them on every sheet.
			int planes = (zt.Z.Count>1 ? 1 : 0) + (zt.T.Count>1 ? 1 : 0);

			Msg.Info("Exporting to Excel...");
			bool oldHideXSets = hideEmptyXSets;
			int oldT = t;
			int oldZ = z;
			using (IJob operation = controller.StartNestedJob(3.0, "Exporting")) {
				try {
					Syncfusion.XlsIO.ExcelEngine excelEngine = new Syncfusion.XlsIO.ExcelEngine();
					
					// Instantiate the Excel Object
					Syncfusion.XlsIO.IApplication excel = excelEngine.Excel;

					excel.UseNativeStorage = false; //Indicates whether to use native Stream instance if the storage is ASP.NET Web application
					
					// Create New Workbook
					Syncfusion.XlsIO.IWorkbook wkbook = excelEngine.Excel.Workbooks.Add();
				

					HashSet<string> names = new HashSet<string>();
					List<string> aliasNames = new List<string>();

					List<int> sheetGrids = new List<int>(); // indices of corresponding tabs in tabControl
					List<int> srcColOffsets = new List<int>(); // horizontal index of each sheet in the sheetGrids grid
					int reuse = wkbook.Worksheets.Count; // reuse initial sheets by appending content as needed
					// Empty subsets are hidden only when no field has objects. The earlier hide
					// setting, Z and T are saved above and put back in the finally block.
					hideEmptyXSets = !fovs.Any(field => field.Objects.Count > 0);
					z = 0;
					t = 0;
					using (IJob jobP = controller.StartNestedJob(tabControl.TabBarPages.Count)) {
						if (frame2 == null) {
							FormsUtil.AllowPaint(this, false); // don't update display until done
						}
						// This refill with Z and T at 0 lays out the sheets before any plane is
						// copied. Every sheet must exist before data is written, because sheet
						// index j follows sheetGrids.
						Refill(); // we need the summary grid that represents all enabled S rules
						for (int i=0; i<tabControl.TabBarPages.Count; ++i) {
							AddExcelGrid(i, GetGrid(i, null), names, sheetGrids, srcColOffsets, planes, wkbook, ref reuse);
							jobP.Advance(); jobP.AbortThrow();
						}
					}

					operation.Advance(); operation.AbortThrow();

					string xUnits = fovs[0].BaseRes.AbbreviatedUnit(Axis.X);
					string yUnits = fovs[0].BaseRes.AbbreviatedUnit(Axis.Y);
					using (IJob job = controller.StartNestedJob((double)zt.Count)) { // Exporting each T and Z
						List<int> offsets = Enumerable.ToList( new int[sheetGrids.Count] );
						for (int ct = zt.T.Min; ct <= zt.T.Max; ct += zt.T.Interval) {
							for (int cz = zt.Z.Min; cz <= zt.Z.Max; cz += zt.Z.Interval) {
								z = cz;
								t = ct;
								Refill(); // we need the grid for the current ZT

								List<int> visRowStarts = Enumerable.ToList(new int[sheetGrids.Count]);
								for (int j=0; j<sheetGrids.Count; ++j) { // for each grid mapped to an Excel sheet
									// Negative offsets mark sheets whose rows have already moved
									// to a continuation sheet. Those sheets are skipped for every
									// later plane.
									if (offsets[j]>=0) { // (may be negative for continuing sheets with same grid)
										AGridSource grid = GetGrid(sheetGrids[j], null);
										bool perFOVTable =
											(grid.Name.EndsWith(" - Tracks"));
										// Tables whose names end in " - Tracks" are written only
										// for the first Z/T plane, since their content does not
										// change by plane.
										if( (ct > zt.T.Min || cz > zt.Z.Min) && perFOVTable) {
											continue; // print only one for all TZ, though this was computed early in the loop
										}

										if (grid != null) {
											// knowing the indices of filtered rows, compute the visible rows in case some are 
											// being hidden (a possibility if we export each TZ to the same sheet)
											int visRowOffset;
											int numVisRows;
											// The row budget is the sheet row limit, less the rows
											// already used on this sheet, less two for the header
											// rows.
											GetVisRows(grid.Grid, visRowStarts[j], MeasurementExportUtil.MaxXlsRows - offsets[j]-2,
												out visRowOffset, out numVisRows);

											// print the visible rows
											CopyGrid(grid, grid.Grid.Cols.FrozenCount, srcColOffsets[j], visRowStarts[j], visRowOffset, numVisRows,
												wkbook.Worksheets[j], offsets[j], zt.Z.Count > 1 && !perFOVTable, zt.T.Count > 1 && !perFOVTable, cz, ct, xUnits, yUnits );
										
											// offset to next T,Z in this sheet
											offsets[j] += numVisRows;

											// need additional sheet? (if clipped above and we started in the middle)
											if ( visRowOffset < grid.Grid.RowCount-1) {
												string format = zt.T.Count > 1 && zt.Z.Count > 1 ? " TZ={0},{1}..." :
													zt.T.Count > 1 ? " T={0}..." :
													zt.Z.Count > 1 ? " Z={1}..." :
													" contd";
												string usename = ((Syncfusion.XlsIO.ITabSheet)wkbook.Worksheets[j]).Name;
												// Strips any earlier continuation suffix from the
												// base name, so repeated continuations do not stack
												// suffixes.
												usename = usename.TrimAt(format.TrimAt("{"));

												// append another sheet to the workbook
												Syncfusion.XlsIO.IWorksheet addl = AddExcelSheet(usename, 
													string.Format(format,ct,cz), grid, names, wkbook, ref reuse); 
												
												// inform the first sheet that we're splitting it over a new tab
												Syncfusion.XlsIO.IRange info = wkbook.Worksheets[j].Range[offsets[j]+DstRowStart, 1];
												info.Text = string.Format("Continued in \"{0}\"", ((Syncfusion.XlsIO.ITabSheet)addl).Name);
												ApplyStyle(info.CellStyle, "Special");

												// prepare to go to next set of rows, in next sheet
												visRowStarts.Add(visRowOffset);

												// discontinue existing sheet in this loop using index -nSheets as a sentinel
												visRowStarts[j] = offsets[j] = -sheetGrids.Count;

												// we'll process the aux tab in the next pass
												offsets.Add(0);
												srcColOffsets.Add(srcColOffsets[j]);
												sheetGrids.Add(sheetGrids[j]);
											}
										}
									}
								}
								job.Advance(); job.AbortThrow();
							}
						}
					}

					operation.Advance(); operation.AbortThrow();

					using (IJob job = controller.StartNestedJob(sets.Count+sheetGrids.Count)) { // configuring sheet one
							#region Styles
							ConfigureStyles( wkbook ); // setting up basic xls style definitions
							#endregion

							#region Markup
							// Subset colours are written into the palette from the last entry
							// down. The loop stops when the palette runs out, and later subsets
							// get no style.
							int platteIdx = wkbook.Palette.Length - 1;
							foreach (Subset set in sets) {
								if (set.Tags["LabelColor"] is Color && !wkbook.Styles.Contains(set.Name)) {
									Syncfusion.XlsIO.IStyle style = wkbook.Styles.Add(set.Name);
									// Each label colour is faded by Fade(..., 0.2F) before use as
									// a row background.
									wkbook.SetPaletteColor(platteIdx, Fade((Color)set.Tags["LabelColor"], 0.2F));
									style.ColorIndex = (Syncfusion.XlsIO.ExcelKnownColors)platteIdx;
									if (--platteIdx < 0) {
										break;
									}
								}
								job.Advance(); job.AbortThrow();
							}

							IList<RowInfo> rows = summarySrc.Rows;
							for (int i = 0; i < sheetGrids.Count; ++i) {
								Syncfusion.XlsIO.IWorksheet sheet = wkbook.Worksheets[i];
							   
								sheet.Rows[0].CellStyleName = "Title";

								// The T columns take 2 and the Z column takes 1, which matches the
								// leftmost Z/T columns written per plane.
								int cols = (zt.Z.Count > 1 ? 1 : 0) + (zt.T.Count > 1 ? 2 : 0);
								for (int j=0; j<cols; ++j) { // leftmost columns for Z and T
									ApplyStyle( sheet.Columns[j].CellStyle, "ZT" );
								}

								if (sheetGrids[i] == 0) { // did an all-group in order for Subset rules to be enabled
									// apply Subset style to Mask name, rule rows
									cols += 2;
									int row = 2;

                                    int visRow;
                                    int numVisRows;
                                    GetVisRows( summaryGrid, 0, rows.Count-2, out visRow, out numVisRows );

									for (int plane=0; plane<zt.Count; ++plane) {
										int oldrow = row;
										// Grid rows 0 and 1 are headers, so subset rows start at
										// 2. Hidden rows are skipped to stay in step with the
										// exported rows.
										for (int gridrow=2; gridrow<rows.Count; ++gridrow) {
											if (summaryGrid.HideRows[gridrow])
												continue;

											Subset subset = rows[gridrow].Sub;
											if (subset!=null && wkbook.Styles.Contains(subset.Name)) {
												sheet.Rows[oldrow-1].CellStyleName = subset.Name;
											}

											++oldrow;
										}

										// each FOV group if multiple
										if (fovs.Count>1) { // the "flat" row will be there if there are 0 or 2+ functions
											for (int i2=0; i2<=subs.Count; ++i2) {
												ApplyStyle(sheet.Range[row+i2,cols-1].CellStyle,"Special");
											}
										}
										// each measurement column if named
										if (subs.Count > 0) {
                                            int numRows = (fovs.Count>1 ? (fovs.Count+1) : 1);
                                            int numCols = subs.Count+1;
                                            for (int i2 = 0; i2 < numRows*numCols; ++i2) {
                                                ApplyStyle(sheet.Range[row+i2,cols].CellStyle,"Special");
											}
										}

                                        // Moves to the next plane's block by the visible row count
                                        // of the summary grid.
                                        row += numVisRows;
									}
								}
								job.AbortThrow(); job.Advance();
							}
							#endregion

							#region Aliasing page (optional)
							if (aliasNames.Count > 0) { // feature set names were truncated and aliased
								Syncfusion.XlsIO.IWorksheet alias = null;
								if (reuse > 0) {
									// Reuses the next unused initial sheet for the alias list when
									// one is left.
									alias = wkbook.Worksheets[wkbook.Worksheets.Count-reuse];
									((Syncfusion.XlsIO.ITabSheet)alias).Name = "<ALIASED>";
									reuse--;
								} else {
									alias = wkbook.Worksheets.Create("<ALIASED>");
								}
								for (int i=0; i<aliasNames.Count; ++i) {
									alias.Range[1+i, 1].Text = string.Format("<{0}>", 1+i);
									alias.Range[1+i, 2].Text = aliasNames[i];
								}
							}
							#endregion

							#region Recipe parameters
							if (includeRecipeParams) {
								exportRecipeParameters(new FieldList(fovs), wkbook, ref reuse);
							}
							#endregion

							// Removes initial sheets that were never used, taken from the end of
							// the workbook.
							for (int i=0; i<reuse; ++i) {
								wkbook.Worksheets.Remove(wkbook.Worksheets.Count - 1);
							}

							wkbook.SaveAs(path);

							// Errors from disposing the engine are ignored, so they cannot stop
							// the export once the file is saved.
							try {
								excelEngine.Dispose();
							} catch(Exception) {
								// Gives an error when main thread trys to interrupt job it started
							}
					}
				} finally {
					// Refills only when a view setting was changed for the export, so the
					// display goes back to its earlier state, even on abort or error.
					if (hideEmptyXSets!=oldHideXSets || t!=oldT || z!=oldZ) {
						hideEmptyXSets = oldHideXSets;
						z = oldZ;
						t = oldT;
						Refill();
					}

					if (frame2 == null) {
						FormsUtil.AllowPaint(this, true);
					}
					Msg.Info("Done.");
					if (frame2!=null) {
						frame2.EndUpdate(true);
					} else {
						Refresh();
					}
					// The finally block always sets FilterTracksDisplayedByMask back to true and
					// ends the frame update, even on abort or error.
					FilterTracksDisplayedByMask = true;
				}
			}
		}

		private Syncfusion.XlsIO.IWorksheet AddExcelSheet( string name, string suffix, AGridSource info, HashSet<string> names, Syncfusion.XlsIO.IWorkbook workbook, ref int reuse) {
			string strsheetname = FitExcelTabName(name, suffix, info);
			int attempts = 2;
			// Appends "(2)", "(3)" and so on before the suffix until the name is unique, because
			// tab names must differ. Each try fits the name to 31 characters again.
			while (names.Contains(strsheetname)) { // handle duplicate tab names
				strsheetname = FitExcelTabName(name, string.Format("({0}){1}",attempts++,suffix), info);
			}

			names.Add(strsheetname);
			// Sheets the workbook already has are renamed and handed out in order before any new
			// sheet is created, so no empty default sheets are left in front.
			if (reuse > 0) {
				Syncfusion.XlsIO.ITabSheet sheet = (Syncfusion.XlsIO.ITabSheet)workbook.Worksheets[workbook.Worksheets.Count-reuse];
				sheet.Name = strsheetname;
				--reuse;
				return (Syncfusion.XlsIO.IWorksheet)workbook.Worksheets[workbook.Worksheets.Count-reuse-1];
			} else {
				return workbook.Worksheets.Create(strsheetname);
			}
		}


		private OfficeOpenXml.ExcelWorksheet AddExcelSheet( string name, string suffix, AGridSource info, HashSet<string> names, OfficeOpenXml.ExcelWorkbook workbook, ref int reuse) {
			string strsheetname = FitExcelTabName(name, suffix, info);
			int attempts = 2;
			while (names.Contains(strsheetname)) { // handle duplicate tab names
				strsheetname = FitExcelTabName(name, string.Format("({0}){1}",attempts++,suffix), info);
			}

			names.Add(strsheetname);
			if (reuse > 0) {
				// EPPlus worksheet indices start at 1, hence the +1 compared with the XlsIO
				// overload.
				OfficeOpenXml.ExcelWorksheet sheet = workbook.Worksheets[workbook.Worksheets.Count-reuse+1];
				sheet.Name = strsheetname;
				--reuse;
				return workbook.Worksheets[workbook.Worksheets.Count-reuse];
			} else {
				return workbook.Worksheets.Add(strsheetname);
			}
		}


		/// <summary>
		/// Break a large data grid into an XLS workbook of multiple sheets if there's more than 256 columns,
		///  the xls limit.
		///  <para>Note that this doesn't split text into rows, but this shouldn't matter since this should
		///  never happen with human-readable measurements.</para>
		/// </summary>
		/// <param name="index">Where in this tab page the grid is found.</param>
		/// <param name="info"></param>
		/// <param name="workbook"></param>
		/// <param name="names"></param>
		/// <param name="sheetGrids"></param>
		/// <param name="srcColOffsets"></param>
		private void AddExcelGrid( int index, AGridSource info, HashSet<string> names, List<int> sheetGrids, List<int> srcColOffsets, int ztCols, Syncfusion.XlsIO.IWorkbook workbook, ref int reuse) {
			string title = ((Syncfusion.Windows.Forms.TabBarPage)info.Grid.Parent).Text;
			// The first copied source column is 3 for the summary grid and 2 otherwise. This
			// matches the summary grid's extra label column.
			int firstMeasureCol = (info.Grid==summaryGrid ? 3 : 2);

			// A grid that fits within the column limit, including the Z/T columns, keeps a single
			// sheet with no suffix.
			if (info.Grid.ColCount+ztCols <= MeasurementExportUtil.MaxXlsCols) {
				string suffix = "";
				AddExcelSheet(title, suffix, info, names, workbook, ref reuse);
				sheetGrids.Add(index);
				srcColOffsets.Add(firstMeasureCol);
			} else {
				// The summary grid has two leading label columns; the other grids have one.
				int ledge = (info.Grid==summaryGrid ? 2 : 1);
				int remainingCols = info.Grid.ColCount - ledge; // in the source grid
				// The leading label columns and the Z/T columns are repeated on every split sheet,
				// so only the rest of the column limit holds measurements.
				int capacity = (MeasurementExportUtil.MaxXlsCols - (ledge+ztCols)); // destination grid measurement cols available
				// One more sheet than the whole-capacity quotient, so a remainder always gets a
				// sheet. With 600 remaining columns and a capacity of 250 this gives 3 sheets;
				// exactly 500 also gives 3, and the last one is empty.
				int sheets = (remainingCols/capacity) + 1;
				for (int i=0; i<sheets; ++i) {
					// append indices #1 of 4, #2 of 4, ... thru #4 of 4
					string suffix = string.Format(" ({0} of {1})", i+1, sheets);
					AddExcelSheet(title, suffix, info, names, workbook, ref reuse);
					sheetGrids.Add(index);
					srcColOffsets.Add(firstMeasureCol);
					firstMeasureCol += capacity;
				}
			}
		}


		private void AddExcelGrid( int index, AGridSource info, HashSet<string> names, List<int> sheetGrids, List<int> srcColOffsets, int ztCols, OfficeOpenXml.ExcelWorkbook workbook, ref int reuse) {
			string title = ((Syncfusion.Windows.Forms.TabBarPage)info.Grid.Parent).Text;
			int firstMeasureCol = (info.Grid==summaryGrid ? 3 : 2);

			if (info.Grid.ColCount+ztCols <= MeasurementExportUtil.MaxXlsCols) {
				string suffix = "";
				AddExcelSheet(title, suffix, info, names, workbook, ref reuse);
				sheetGrids.Add(index);
				srcColOffsets.Add(firstMeasureCol);
			} else {
				int ledge = (info.Grid==summaryGrid ? 2 : 1);
				int remainingCols = info.Grid.ColCount - ledge; // in the source grid
				int capacity = (MeasurementExportUtil.MaxXlsCols - (ledge+ztCols)); // destination grid measurement cols available
				int sheets = (remainingCols/capacity) + 1;
				for (int i=0; i<sheets; ++i) {
					// append indices #1 of 4, #2 of 4, ... thru #4 of 4
					string suffix = string.Format(" ({0} of {1})", i+1, sheets);
					AddExcelSheet(title, suffix, info, names, workbook, ref reuse);
					sheetGrids.Add(index);
					srcColOffsets.Add(firstMeasureCol);
					firstMeasureCol += capacity;
				}
			}
		}



		/// <summary>
		/// Fits a sheet tab name within 31 characters with an "..." before the suffix. When the
		/// group name occurs in the title, it is shortened instead of the tail. For example, a
		/// 30-character name with the suffix " (1 of 2)" has 30+3+9-31 = 11 characters removed.
		/// </summary>
		private string FitExcelTabName( string name, string suffix, AGridSource info) {
			if (name.Length+suffix.Length > 31) {
				const string ellipsis = "...";
				int totalremove = (name.Length+ellipsis.Length+suffix.Length) - 31;
				string mask = info.Group.Name;
				int i = name.IndexOf(mask);
				if (i>=0) {
					name = name.Substring(mask.Length);
					mask = mask.Substring(0, mask.Length-totalremove);
					name = mask + ellipsis + name;
				} else {
					name = name.Substring(0, name.Length-totalremove);
					name = name + ellipsis;
				}
			}
			return (name+suffix);
		}
	}
}
