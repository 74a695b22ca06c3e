/*
 * Copies on-screen dot plots and trace plots into spreadsheet charts, and exports a field's
 * trajectory measurements to workbook files. The chart copiers skip empty plot series, turn each
 * remaining series' points into boxed category and value arrays through GetPointData, and rebuild
 * it in a Syncfusion chart with the plot's colours, axis titles and grid styling. The tracking
 * export sorts the field's trajectories, takes series and statistic measure names from the first
 * one, and writes each measure over as many sheets as the column limit requires. One variant
 * writes through XlsIO and the other through an EPPlus package; both reuse any sheets the new
 * workbook starts with, counting leftovers in allocated, and delete the unused ones before saving.
 * Final sheet names come from GetTrackExportSheetName, which shortens them and keeps them unique
 * within one workbook.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dundas.Charting.WinControl;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Plots.Plotters;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels.Imaging;
using ValbeVio.MainGUI.WindowsManagement;
using DravoNia.Imaging;
using DravoNia.Imaging.MasterDetail;
using DravoNia.Imaging.Processors.Measurement.Trajectory;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Recipe.Serialization;
using DravoNia.Utility;
using Syncfusion.XlsIO;
using Axis = DravoNia.Imaging.Axis;
using Color = System.Drawing.Color;
using DockStyle = System.Windows.Forms.DockStyle;

namespace ValbeVio.MainGUI.Views.Imaging
{	
	public sealed partial class ExpDataViewer : UserControl, IFrameSynced, IGVControl, IGVDataLinkBroadcaster, IDataLinkBroadcaster, IGVDataLinkListener, IDataLinkListener
	{
		#region Master list dotplot

		/// <summary>
		/// Adds one marker series per non-empty plot series to a new scatter chart on the sheet.
		/// When groups is non-empty it is indexed by chart series position, so it must have an
		/// entry for every series.
		/// </summary>
		private static void CopyDotPlot(ScatterPlot scp, IWorksheet sheet)
		{
			IChartShape scatterChart = sheet.Charts.Add();
			scatterChart.ChartType = ExcelChartType.Scatter_Markers;

			for(int i = 0, legendIndex = 1; i < scp.Chart.Series.Count; i++)
			{
				if(scp.Chart.Series[i].Points.Count == 0) continue; // skip empty serie
				// legendIndex advances only when the fallback name is used. For example, with no
				// groups and series 0 empty, series 1 and 2 become "Serie 1" and "Serie 2".
				var series = scatterChart.Series.Add(!ArrayUtil.IsNullOrEmpty(scp.groups) && scp.groups[i] is IModel ? ((IModel)scp.groups[i]).Name : string.Format("Serie {0}", legendIndex++));
				
				object[] cats, vals;
				GetPointData(scp.Chart.Series[i].Points, out cats, out vals);
				// For series tagged as empty, every X value that is not NaN is replaced by 0, so
				// those points all sit at x = 0; NaN X values are left as they are.
				if(scp.Chart.Series[i].LegendToolTip == Plot.EmptySeriesTag)
					for(int x = 0; x < cats.Length; x++) if(!double.IsNaN(scp.Chart.Series[i].Points[x].XValue)) cats[x] = 0d;

				series.EnteredDirectlyCategoryLabels = cats;
				series.EnteredDirectlyValues = vals;
				series.SerieFormat.MarkerStyle = ExcelChartMarkerType.Circle;
				series.SerieFormat.IsAutoMarker = false;
				// Fill and outline both take the plot series colour, so the markers are solid.
				series.SerieFormat.MarkerBackgroundColor = series.SerieFormat.MarkerForegroundColor = scp.Chart.Series[i].Color;
			}
				
			scatterChart.ChartTitle = "";
			scatterChart.PlotArea.Fill.ForeColor = Color.White;
			scatterChart.PrimaryCategoryAxis.Title = scp.XLabel;
			scatterChart.PrimaryCategoryAxis.Font.FontName = "Arial";
			scatterChart.PrimaryCategoryAxis.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
			scatterChart.PrimaryCategoryAxis.HasMajorGridLines = true;
			scatterChart.PrimaryCategoryAxis.MajorGridLines.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
			scatterChart.PrimaryValueAxis.Title = scp.YLabel;
			scatterChart.PrimaryValueAxis.TitleArea.TextRotationAngle = 90;
			scatterChart.PrimaryValueAxis.Font.FontName = "Arial";
			scatterChart.PrimaryValueAxis.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
			scatterChart.PrimaryValueAxis.HasMajorGridLines = true;
			scatterChart.PrimaryValueAxis.MajorGridLines.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
		}

		#endregion

		#region TracePlot

		/// <summary>
		/// The series are copied into an array and passed with the plot's current X axis minimum
		/// and maximum, so the spreadsheet chart shows the same visible window as the plot.
		/// </summary>
		private static void CopyTracePlot(TracePlot tcp, IWorksheet sheet)
		{
			// create a copy of the series and use the base method
			var series = new Series[tcp.Chart.Series.Count];
			tcp.Chart.Series.CopyTo(series, 0);

			CopyTracePlot(tcp, series, tcp.AxisX.Minimum, tcp.AxisX.Maximum, sheet.Charts.Add());
		}
		
		/// <summary>
		/// Builds a line scatter chart whose category axis is fixed to min..max. Series without
		/// points are skipped, and each remaining one keeps its name and line colour.
		/// </summary>
		private static void CopyTracePlot(TracePlot tcp, Series[] series, double min, double max, IChartShape chart)
		{
			chart.ChartType = ExcelChartType.Scatter_Line;

			// With time stamps the category axis becomes a time axis and reuses the plot's label
			// format string, so the exported labels read the same way.
			if (tcp.HasTimeStamps)
			{
				chart.PrimaryCategoryAxis.CategoryType = ExcelCategoryType.Time;
				chart.PrimaryCategoryAxis.NumberFormat = tcp.AxisX.LabelStyle.Format;
			}

			for (int i = 0; i < series.Length; i++)
			{
				if (series[i].Points.Count == 0) continue;

				var xls = chart.Series.Add(series[i].Name);
				object[] cats, vals;
				GetPointData(series[i].Points, out cats, out vals);
				xls.EnteredDirectlyCategoryLabels = cats;
				xls.EnteredDirectlyValues = vals;
				xls.SerieFormat.LineProperties.LineColor = series[i].Color;
			}

			chart.ChartTitle = "";
			chart.PlotArea.Fill.ForeColor = Color.White;
			chart.PrimaryCategoryAxis.Title = tcp.XLabel;
			chart.PrimaryCategoryAxis.MinimumValue = min;
			chart.PrimaryCategoryAxis.MaximumValue = max;

		    // Only hour, minute and second grid intervals are converted to a major unit; any other
		    // interval type leaves the spreadsheet's default spacing.
		    switch (tcp.AxisX.MajorGrid.IntervalType)
		    {
		        case DateTimeIntervalType.Hours:
		            // The unit is a fraction of a day. For example, a 6 hour interval becomes
		            // 0.25.
		            chart.PrimaryCategoryAxis.MajorUnit = ConvertToOleAut(TimeSpan.FromHours(tcp.AxisX.MajorGrid.Interval));
		            break;
		        case DateTimeIntervalType.Minutes:
		            chart.PrimaryCategoryAxis.MajorUnit = ConvertToOleAut(TimeSpan.FromMinutes(tcp.AxisX.MajorGrid.Interval));
		            break;
		        case DateTimeIntervalType.Seconds:
		            chart.PrimaryCategoryAxis.MajorUnit = ConvertToOleAut(TimeSpan.FromSeconds(tcp.AxisX.MajorGrid.Interval));
		            break;
		    }

		    chart.PrimaryCategoryAxis.Font.FontName = "Arial";
			chart.PrimaryCategoryAxis.MajorTickMark = ExcelTickMark.TickMark_None;
			chart.PrimaryCategoryAxis.HasMajorGridLines = true;
			chart.PrimaryCategoryAxis.MajorGridLines.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
			chart.PrimaryCategoryAxis.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
			chart.PrimaryValueAxis.Title = tcp.YLabel;
			chart.PrimaryValueAxis.TitleArea.TextRotationAngle = 90;
			chart.PrimaryValueAxis.Font.FontName = "Arial";
			chart.PrimaryValueAxis.MajorTickMark = ExcelTickMark.TickMark_None;
			chart.PrimaryValueAxis.HasMajorGridLines = true;
			chart.PrimaryValueAxis.MajorGridLines.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
			chart.PrimaryValueAxis.Border.ColorIndex = ExcelKnownColors.Grey_25_percent;
		}

		/// <summary>
		/// Gets data from the defined points
		/// </summary>
		private static void GetPointData(DataPointCollection pts, out object[] yVals)
		{
			// Only the first Y value of each point is kept, in point order.
			yVals = new object[pts.Count];
			for(int i = 0; i < pts.Count; i++)
				yVals[i] = pts[i].YValues[0];
		}

		/// <summary>
		/// Both arrays have one entry per point, and index i in each refers to the same point. The
		/// values are boxed so they can be assigned directly to chart series.
		/// </summary>
		private static void GetPointData(DataPointCollection pts, out object[] xVals, out object[] yVals)
		{
			xVals = new object[pts.Count];
			yVals = new object[pts.Count];
			for (int i = 0; i < pts.Count; i++)
			{
				xVals[i] = pts[i].XValue;
				yVals[i] = pts[i].YValues[0];
			}
		}

		/// <summary>
		/// Converts the timespan to OA time interval, which treats one day as 1.0
		/// </summary>
		private static double ConvertToOleAut(TimeSpan time)
		{
			// The span is returned in days, for example 6 hours gives 0.25.
			return time.TotalDays;
		}

		#endregion
		
		#region Utility

		/// <summary>
		/// Blends the colour toward white. Each channel becomes 255 × (1 − opacity) + channel ×
		/// opacity, with both parts truncated. For example, a channel of 200 at opacity 0.5 gives
		/// 127 + 100 = 227. Opacity 1 keeps the colour and opacity 0 gives white.
		/// </summary>
		private static Color Fade(Color c, float opacity)
		{
			int baseline = (int) (255*(1 - opacity));
			return Color.FromArgb(baseline + (int)(c.R * opacity), baseline + (int)(c.G * opacity), baseline + (int)(c.B * opacity));
		}
		
		/// <summary>
		/// Creates useful styles to enhance the quality of the read-only export
		/// </summary>
		private static void ConfigureStyles(IWorkbook wb)
		{
			// Registers only the "Title" (bold) and "Special" (italic) named styles. The "ZT" case
			// in ApplyStyle is not created here.
			string[] styles = new[] { "Title", "Special" };
			foreach (string config in styles)
				ApplyStyle(wb.Styles.Add(config), config);
		}

		/// <summary>
		/// Maps a style name to font or alignment settings on an XlsIO style. Names that are not
		/// listed leave the style unchanged.
		/// </summary>
		private static void ApplyStyle(IStyle style, string config)
		{
			switch (config)
			{
				case "Title":
					style.Font.Bold = true;
					break;
				case "Special":
					style.Font.Italic = true;
					break;
				case "ZT":
					style.HorizontalAlignment = ExcelHAlign.HAlignCenter;
					break;
			}
		}

		/// <summary>
		/// Same mapping as the XlsIO overload, applied to EPPlus styles; the two switches should
		/// list the same names.
		/// </summary>
		private static void ApplyStyle(ExcelStyle style, string config)
		{
			switch (config)
			{
				case "Title":
					style.Font.Bold = true;
					break;
				case "Special":
					style.Font.Italic = true;
					break;
				case "ZT":
					style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
					break;
			}
		}
		#endregion

		#region Tracking Export

		/// <summary>
		/// The global compatibility flag picks the legacy writer or the OOXML writer, and recipe
		/// parameters are included by default.
		/// </summary>
		public static void ExportTracking(Field fov, string path)
		{
			if(MeasurementExportUtil.Excel2003Compat)
				ExportTrackingXls(fov, path);
			else
				ExportTrackingXLSX(fov, path);
		}

		/// <summary>
		/// Exports all trajectories available for the field
		/// </summary>
		/// <param name="fov">The field containing the trajectories</param>
		/// <param name="path">The path to save to</param>
		/// <param name="includeRecipeParams">True to add recipe information on a separate visible sheet, False to exclude.</param>
		public static void ExportTrackingXls(Field fov, string path, bool includeRecipeParams = true)
		{
			// Passed by ref to every GetSeries call, and created from the first non-empty series
			// if it is still null, so one ZT range is carried across all measures and
			// trajectories.
			ZTRange ranges = null;

			var getList = fov.GetTrajectories();
			// With no trajectories, no workbook is built and no file is written.
			if (getList.Count == 0) return;

			Feature[] traj = new Feature[getList.Count];
			getList.CopyTo(traj, 0);
			// Sorting fixes the column order. The first trajectory after sorting decides which
			// measures every trajectory is exported with.
			Array.Sort(traj, ModelComparer.Default);

			//get the measurements for the objects.
			List<string> keys = new List<string>();
			keys.AddRange(DataManager.Instance.GetSeriesMeasures(traj[0], true));
			// Series measures come first in keys. nSeriesCount marks where the statistic measures
			// begin, which decides whether a sheet gets Time and Frame columns.
			int nSeriesCount = keys.Count;
			keys.AddRange(DataManager.Instance.GetStatMeasures(traj[0], true));

			var xl = new ExcelEngine();
			try
			{
				var app = xl.Excel;
				app.UseNativeStorage = false;
				app.DefaultVersion = MeasurementExportUtil.Excel2003Compat ? ExcelVersion.Excel97to2003 : ExcelVersion.Excel2007;

				// Create a new workbook
				app.SheetsInNewWorkbook = 1;
				IWorkbook wb = xl.Excel.Workbooks.Add(app.DefaultVersion);
				HashSet<string> sheetNames = new HashSet<string>();

				//take the existing sheet and rename it if possible
				int allocated = wb.Worksheets.Count, ctr = 0;

				//make annotations worksheet if needed
				int col;
				if (fov.HasTrackAnnotations)
				{
					col = 0;
					// Each annotation page holds up to MaxXlsCols − 1 trajectories, one per
					// column, with the name in row 1 and the annotation in row 2.
					int nPages = traj.Length / (MeasurementExportUtil.MaxXlsCols - 1) + 1;
					for (int page = 0; page < nPages; page++)
					{
						string pageHeader = nPages == 1 ? "Annotation" : string.Format("Annotation {0} of {1}", page + 1, nPages);
						if (allocated > 0)
						{
							// Count − allocated is the first starting sheet not yet used. ctr
							// counts the sheets filled so far and addresses the sheet being
							// written.
							wb.Worksheets[(wb.Worksheets.Count - allocated)].Name = pageHeader;
							--allocated;
						}
						else
						{
							wb.Worksheets.Create(pageHeader);
						}

						for (int pageRow = 0; pageRow < MeasurementExportUtil.MaxXlsCols - 1 && col < traj.Length; ++col, ++pageRow)
						{
							wb.Worksheets[ctr].Range[1, pageRow + 1].Text = traj[col].Name;
							wb.Worksheets[ctr].Range[2, pageRow + 1].Text = fov.GetTrackAnnotation(traj[col].Label);
						}
						++ctr;
					}
				}
				//and now the tracks
				HashSet<string> names = new HashSet<string>();
				for (int i = 0; i < keys.Count; i++)
				{
					// A repeated measure name gets "+" appended until it is unique, so each
					// measure's temporary sheet names differ.
					for (; names.Contains(keys[i]); keys[i] += "+") ;
					names.Add(keys[i]);

					// For series measures, columns 1 and 2 are kept for Time and Frame and
					// trajectories start at column 3. Statistic measures start at column 1.
					int rowOffset = (i < nSeriesCount ? 1 : 0);
					//people frequently exceed 255 cols in these.  Chop 'em up if needed
					int pages = 0;
					// Index into the sorted trajectories. It carries over between pages, so each
					// page continues where the previous one stopped.
					int poolID = 0;
					// Each page holds MaxXlsCols - 2 * rowOffset - 1 tracks; the loop runs while the
					// first track of the page is still in range, so at least one page is made
					// whenever any trajectory exists.
					for (int page = 0; page * (MeasurementExportUtil.MaxXlsCols - 2 * rowOffset - 1) < traj.Length; ++page)
					{
						string sheetname = string.Format("{0} {1}", keys[i], page + 1);
						if (allocated > 0)
						{
							wb.Worksheets[(wb.Worksheets.Count - allocated)].Name = sheetname;
							--allocated;
						}
						else
						{
							wb.Worksheets.Create(sheetname);
						}

						int maxRow = 0;
						// pageRow runs from rowOffset up to the page capacity or the remaining
						// trajectories. For example, with rowOffset 1 and 10 trajectories left,
						// columns 3 to 12 are filled and poolID advances by 10.
						for (int pageRow = rowOffset, last = Math.Min(traj.Length + rowOffset - poolID, MeasurementExportUtil.MaxXlsCols - rowOffset - 1); pageRow < last; ++pageRow, ++poolID)
						{
							int index = pageRow + rowOffset + 1;
							wb.Worksheets[ctr].Range[1, index].Text = traj[poolID].Name;
							
							// Row t + 2 gets the sample at j. j steps by Z.Count for each time
							// step, so only one entry of each Z group is written, and NaN samples
							// leave the cell blank.
							double[] series = DataManager.Instance.GetSeries(keys[i], traj[poolID], ref ranges);
							if(series != null && series.Length > 0)
							{
								if(ranges == null)
									ranges = new ZTRange(series.Length - 1);
								
								for (int t = ranges.T.Min, j = 0; t <= ranges.T.Max; t += ranges.T.Interval, j += ranges.Z.Count)
									if(!double.IsNaN(series[j]))
										wb.Worksheets[ctr].Range[t + 2, index].Value2 = ScaleXYZT(fov, series[j], fov.BaseRes.XRes, fov.BaseRes.ZRes, fov.BaseRes.TRes, keys[i]); //+2 b/c xls is 1-based and there's a header

								// The largest T.Max seen on this page sets how many Time and Frame
								// rows are written.
								maxRow = Math.Max(maxRow, ranges.T.Max);
							}
						}

						if(rowOffset == 1)
						{
							//insert time and frame information
							string timeUnits = fov.BaseRes.AbbreviatedUnit(Axis.T);
							wb.Worksheets[ctr].Range[1, 1].Text = string.IsNullOrEmpty(timeUnits) ? "Time" : string.Format("Time ({0})", timeUnits);
							wb.Worksheets[ctr].Range[1, 2].Text = "Frame";
							for (int t = 0; t <= maxRow; t++)
							{
								// Time is frame × TRes. For example, frame 4 with a TRes of 0.5
								// gives 2.0.
								wb.Worksheets[ctr].Range[t + 2, 1].Value2 = t * fov.BaseRes.TRes;
								wb.Worksheets[ctr].Range[t + 2, 2].Value2 = t;
							}
						}
						++pages;
						++ctr;
					}

					// The temporary "{key} {n}" names are replaced with calibrated names. This
					// measure's pages are the last `pages` sheets written before the unused
					// starting sheets, hence the index Count − allocated − pages + page.
					string keysName = GlobalOperations.FormatMeasurementNamesWithCalibration(fov, keys[i], fov.BaseRes, false);
					for(int page = 0; page < pages; ++page)
						wb.Worksheets[wb.Worksheets.Count - allocated - pages + page].Name = GetTrackExportSheetName(keysName, page + 1, pages, sheetNames);
				}

				if(includeRecipeParams)
				{
					// The recipe sheet can also take a leftover starting sheet, so allocated is
					// passed by ref.
					exportRecipeParameters(new FieldList(fov), wb, ref allocated);
				}

				//cleanup excess sheets if needed
				for (int i = 0; i < allocated; i++) wb.Worksheets.Remove(wb.Worksheets.Count - 1);

				wb.SaveAs(path);
			}
			finally
			{
				// Errors from disposal are swallowed, so they cannot replace an exception from the
				// export or fail a save that already succeeded.
				try {
					xl.Dispose();
				}
				catch {}
			}
		}
		/// <summary>
		/// Exports all trajectories available for the field using OOXML compression
		/// </summary>
		/// <param name="fov">The field containing the trajectories</param>
		/// <param name="path">The path to save to</param>
		/// <param name="includeRecipeParams">True to add recipe information on a separate visible sheet, False to exclude.</param>
		public static void ExportTrackingXLSX(Field fov, string path, bool includeRecipeParams = true)
		{
			ZTRange ranges = null;

			var getList = fov.GetTrajectories();
			if (getList.Count == 0) return;

			Feature[] traj = new Feature[getList.Count];
			getList.CopyTo(traj, 0);
			Array.Sort(traj, ModelComparer.Default);

			//get the measurements for the objects
			List<string> keys = new List<string>();
			keys.AddRange(DataManager.Instance.GetSeriesMeasures(traj[0], true));
			int nSeriesCount = keys.Count;
			keys.AddRange(DataManager.Instance.GetStatMeasures(traj[0], true));

			//first, we need the base workbook
			if(File.Exists(path))
			{
				try
				{
					File.Delete(path);
				}
				catch (Exception ex)
				{
					throw new ApplicationException("Unable to overwrite existing file.", ex);
				}
			}

			FileInfo tempFile = new FileInfo(path);
			// The using block releases the package after Save, or after an exception.
			using(ExcelPackage wb = new ExcelPackage(tempFile))
			{
				var xlsx = wb.Workbook;

				//take the existing sheet and rename it if possible
				var sheetCollection = xlsx.Worksheets;
				HashSet<string> names = new HashSet<string>();

				int allocated = sheetCollection.Count, ctr = 0;

				//make annotations worksheet if needed
				int col;
				if (fov.HasTrackAnnotations)
				{
					col = 0;
					int nPages = traj.Length / (MeasurementExportUtil.MaxXlsCols - 1) + 1;
					for (int page = 0; page < nPages; page++)
					{
						string pageHeader = nPages == 1 ? "Annotation" : string.Format("Annotation {0} of {1}", page + 1, nPages);
						if (allocated > 0)
						{
							// Worksheets are addressed from 1 in this collection, so every
							// position used in the Xls variant, including ctr, is shifted by one
							// here.
							sheetCollection[-allocated + sheetCollection.Count + 1].Name = pageHeader;
							--allocated;
						}
						else
						{
							sheetCollection.Add(pageHeader);
						}

						for (int pageRow = 0; pageRow < MeasurementExportUtil.MaxXlsCols - 1 && col < traj.Length; ++col, ++pageRow)
						{
							sheetCollection[ctr + 1].SetValue(1, pageRow + 1, traj[col].Name);
							sheetCollection[ctr + 1].SetValue(2, pageRow + 1, fov.GetTrackAnnotation(traj[col].Label));
						}
						++ctr;
					}
				}

				//and now the tracks
				HashSet<string> sheets = new HashSet<string>();
				for (int i = 0; i < keys.Count; i++)
				{
					for (; names.Contains(keys[i]); keys[i] += "+") ;
					names.Add(keys[i]);

					int rowOffset = (i < nSeriesCount ? 1 : 0);
					//people frequently exceed 255 cols in these.  Chop 'em up if needed
					int pages = 0;
					int poolID = 0;
					// Paging matches the Xls variant: each page holds MaxXlsCols − 2 × rowOffset −
					// 1 trajectories.
					for (int page = 0; page * (MeasurementExportUtil.MaxXlsCols - 2 * rowOffset - 1) < traj.Length; ++page)
					{
						string sheetname = string.Format("{0} {1}", keys[i], page + 1);
						if (allocated > 0)
						{
							sheetCollection[-allocated + sheetCollection.Count + 1].Name = sheetname;
							--allocated;
						}
						else
						{
							sheetCollection.Add(sheetname);
						}

						//save max time region to help construct time series
						int maxRow = 0;
						//insert the counts into the tab
						for (int pageRow = rowOffset, last = Math.Min(traj.Length + rowOffset - poolID, MeasurementExportUtil.MaxXlsCols - rowOffset - 1); pageRow < last; ++pageRow, ++poolID)
						{
							int index = pageRow + rowOffset + 1;
							sheetCollection[ctr + 1].SetValue(1, index, traj[poolID].Name);

							// GetSeries shares ranges by ref across all calls, exactly as in the
							// Xls variant.
							double[] series = DataManager.Instance.GetSeries(keys[i], traj[poolID], ref ranges);

							if (series != null && series.Length > 0)
							{
								if (ranges == null)
									ranges = new ZTRange(series.Length - 1);

								for (int t = ranges.T.Min, j = 0; t <= ranges.T.Max; t += ranges.T.Interval, j += ranges.Z.Count)
								{
									if (!double.IsNaN(series[j]))
										sheetCollection[ctr + 1].SetValue(t + 2, index, ScaleXYZT(fov, series[j], fov.BaseRes.XRes, fov.BaseRes.ZRes, fov.BaseRes.TRes, keys[i])); //+2 b/c xls is 1-based and there's a header
								}

								maxRow = Math.Max(maxRow, ranges.T.Max);
							}
						}

						if (rowOffset == 1)
						{
							//insert time and frame information
							string timeUnits = fov.BaseRes.AbbreviatedUnit(Axis.T);
							// SetValue takes the row first and then the column, so Time goes in
							// column 1 and Frame in column 2 of the header row.
							sheetCollection[ctr + 1].SetValue(1, 1, string.IsNullOrEmpty(timeUnits) ? "Time" : string.Format("Time ({0})", timeUnits));
							sheetCollection[ctr + 1].SetValue(1, 2, "Frame");

							for (int t = 0; t <= maxRow; t++)
							{
								sheetCollection[ctr + 1].SetValue(t + 2, 1, t * fov.BaseRes.TRes);
								sheetCollection[ctr + 1].SetValue(t + 2, 2, t);
							}
						}

						++pages;
						++ctr;
					}

					string keysName = GlobalOperations.FormatMeasurementNamesWithCalibration(fov, keys[i], fov.BaseRes, false);
					for (int j = 0; j < pages; ++j)
						sheetCollection[sheetCollection.Count - allocated - pages + j + 1].Name = GetTrackExportSheetName(keysName, j + 1, pages, sheets);
				}

				if (includeRecipeParams)
				{
					exportRecipeParametersXlsx(new FieldList(fov), wb.Workbook, ref allocated);
				}

				//cleanup excess sheets if needed
				for (int j = 0; j < allocated; j++)
					sheetCollection.Delete(sheetCollection.Count);

				// Writes the package to the FileInfo given at construction, which is the requested
				// path.
				wb.Save();
			}

		}

		/// <summary>
		/// Builds a sheet name of at most 31 characters that is not already in usedNames. n
		/// reserves room for the page suffix: 1 for a single page, 10 for up to 9 pages and 12
		/// beyond that.
		/// </summary>
		private static string GetTrackExportSheetName(string measureName, int page, int pageCount, HashSet<string> usedNames)
		{
			//need a sane name, no more than 31 chars, no duplicates
			string name = measureName;
			int n = 1;
			if (pageCount > 1)
			{
				n = pageCount > 9 ? 12 : 10;
			}

			if (measureName.Length + n > 30)
			{
				//clip middle
				int len = 31 - (n + 5);
				// Keeps the first 3 and last len characters. For example, a 40 character name on
				// one page gives len 25 and a 30 character result. With 3 pages, n is 10, len is
				// 16 and the clipped name is 21 characters, or 30 with " (1 of 3)".
				name = string.Format("{0}..{1}", measureName.Substring(0, 3), measureName.Substring(measureName.Length - len, len));
			}

			if (pageCount > 1)
			{
				name = string.Format("{0} ({1} of {2})", name, page, pageCount); //worst case: 31 -> 23
			}

			//是否出现过相同的名字								    
			if (usedNames.Contains(name))
			{
				//out of room; clip a bit more at end to add identifer
				int len = 31 - (n + 6);
				// On a collision the name is rebuilt from the measure name with one character
				// fewer than the first clip, leaving room for a numeric suffix.
				name = string.Format("{0}..{1}", measureName.Substring(0, 3), measureName.Substring(measureName.Length - len, len));

				if (pageCount > 1)
				{
					name = string.Format("{0} ({1} of {2})", name, page, pageCount); //worst case: 31 -> 23
				}

				int id;
			    // Tries suffixes from 2 upward. For example, if X and X2 are already used, X3 is
			    // chosen.
			    for (id = 2; usedNames.Contains(string.Format("{0}{1}", name, id)); id++)
			        ;

			    name = string.Format("{0}{1}", name, id);
			}

			// The chosen name is recorded, so later calls that share the same set within a
			// workbook avoid it.
			usedNames.Add(name);
			return name;
		}
		#endregion
		
		#region Tracking Export 3D

		/// <summary>
		/// Uses the same compatibility flag to choose the legacy or the OOXML three-dimensional
		/// tracking writer.
		/// </summary>
		public static void Export3DTracking(Field fov, string path)
		{
			if(MeasurementExportUtil.Excel2003Compat)
				Export3DTrackingXls(fov, path);
			else
				Export3DTrackingXLSX(fov, path);
		}

		#endregion
	}
	
}
