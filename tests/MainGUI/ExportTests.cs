/*
 * Exports tables, field measurements, paged frame ranges and track data, then reads the files back
 * with EPPlus or as plain text to check their contents. Each test calls MainWindow.Get() first and
 * writes under MainWindow.Dir. The field tests attach values through DataManager sample IDs before
 * exporting. Where a workbook already exists at the path, the test checks that its earlier content
 * does not carry into the export.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Utility;
using OfficeOpenXml;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>Print/export to Excel: the workbook EPPlus reads back holds what was exported.</summary>
	public class ExportTests
	{
		[Fact]
		public void ExcelWorkbookHoldsTheExportedTabs()
		{
			// Paths are built under MainWindow.Dir, so the main window is obtained first.
			MainWindow.Get();
			string path = Path.Combine(MainWindow.Dir, "book.xlsx");
			var entries = new List<string[,]> { new string[,] { { "Name", "Area" }, { "a", "12.5" } }, new string[,] { { "x" } } };
			// EPPlus cells are 1-based, so Cells[1,2] is entries[0][0,1] ("Area") and Cells[2,2]
			// is entries[0][1,1] ("12.5").
			Assert.True(ExportUtility.ExportExcelWorkbook(path, entries, new List<string> { "Objects", "Other" }, true, true));

			using (var pack = new ExcelPackage(new FileInfo(path)))
			{
				ExcelWorksheet ws = pack.Workbook.Worksheets["Objects"];
				Assert.Equal("Area", ws.Cells[1, 2].Text);
				Assert.Equal("12.5", ws.Cells[2, 2].Text);
				Assert.Equal("x", pack.Workbook.Worksheets["Other"].Cells[1, 1].Text);
			}

			// Tabs that do not match the entries: nothing is written.
			string bad = Path.Combine(MainWindow.Dir, "bad.xlsx");
			// The two entries get the same tab name twice. The export is expected to return false
			// and write no file at all.
			Assert.False(ExportUtility.ExportExcelWorkbook(bad, entries, new List<string> { "Same", "Same" }, true, true));
			Assert.False(File.Exists(bad));
		}

		[Fact]
		public void FieldMeasurementsGoToTheSummarySheet()
		{
			MainWindow.Get();
			var field = new Field { Name = "fov", BasePrecision = 8 };
			int id = DataManager.Instance.AcquireSampleID(field);
			DataManager.Instance.AddStat("Intensity", id, 42.0);
			string path = Path.Combine(MainWindow.Dir, "fov.xlsx");
			// A workbook already at the path, as when an earlier export is overwritten.
			using (var old = new ExcelPackage(new FileInfo(path)))
			{
				old.Workbook.Worksheets.Add("Earlier").Cells[40, 2].Value = "stale";
				old.Save();
			}

			MeasurementExportUtil.ExportSpreadsheetFrameless(field, path);

			using (var pack = new ExcelPackage(new FileInfo(path)))
			{
				ExcelWorksheet ws = pack.Workbook.Worksheets["Summary"];
				Assert.Equal("", ws.Cells[40, 2].Text);
				// Row 2 holds the field's own line, with its name in column 3.
				Assert.Equal("fov", ws.Cells[2, 3].Text);
				// The Intensity column is found by searching columns 5–14 for a header that starts
				// with "Intensity". First throws if none matches.
				int col = Enumerable.Range(5, 10).First(c => ws.Cells[1, c].Text.StartsWith("Intensity"));
				Assert.Equal(42.0, ws.Cells[2, col].GetValue<double>());
			}
		}

		/// <summary>
		/// Frames 5 to 16390 over a workbook already at the path: two sheets, the first up to the column limit
		/// (16382 frames after the start), the second with the rest.
		/// </summary>
		[Fact]
		public void FieldPagesCoverEveryFrameOfTheRange()
		{
			MainWindow.Get();
			var field = new Field { Name = "fov", BasePrecision = 8 };
			DataManager.Instance.AcquireSampleID(field);
			string path = Path.Combine(MainWindow.Dir, "pages.xlsx");
			using (var old = new ExcelPackage(new FileInfo(path)))
			{
				old.Workbook.Worksheets.Add("Earlier 1");
				old.Workbook.Worksheets.Add("Earlier 2");
				old.Save();
			}

			// 5 + 16382 = 16387, so the first sheet ends at T16387. The second sheet runs from
			// T16387 to T16390, and the two sheets left from the earlier workbook are gone.
			MeasurementExportUtil.ExportPagesFormatted(path, new List<Field> { field }, new ZTRange(5, 16390), new DummyJobController());

			using (var pack = new ExcelPackage(new FileInfo(path)))
				Assert.Equal(new[] { "fov_T5-T16387", "fov_T16387-T16390" }, pack.Workbook.Worksheets.Select(w => w.Name));
		}

		[Fact]
		public void TrackMeasurementsGoToCsvOneRowPerTrack()
		{
			MainWindow.Get();
			var field = new Field { Name = "fov", BasePrecision = 8 };
			// The tracks are added in reverse name order, and the CSV at 739 is expected to list
			// them sorted by name, with values written to five decimals (1.25 becomes 1.25000).
			foreach (var t in new[] { new { Name = "Track 2", Speed = 2.5 }, new { Name = "Track 1", Speed = 1.25 } })
			{
				var head = new Feature { Field = field, Name = t.Name, Type = FeatureType.Trajectory };
				field.Objects.Add(head);
				DataManager.Instance.AddStat("Speed", DataManager.Instance.AcquireSampleID(head), t.Speed);
			}
			string path = Path.Combine(MainWindow.Dir, "tracks.csv");

			ExportUtility.ExportTrackMeasurementsCsv(field, path);

			Assert.Equal(new[] { "Name, Speed", "Track 1, 1.25000", "Track 2, 2.50000" }, File.ReadAllLines(path));
		}

		/// <summary>Excel 97 export of a series for one track more than a sheet's columns hold: every track gets a column.</summary>
		[Fact]
		public void TrackSeriesOverTwoSheetsKeepEveryTrack()
		{
			MainWindow.Get();
			var field = new Field { Name = "fov", BasePrecision = 8 };
			for (int i = 0; i < 254; i++)
			{
				var head = new Feature { Field = field, Name = "Track " + i, Type = FeatureType.Trajectory };
				field.Objects.Add(head);
				// Each of the 254 tracks gets a two-value series over frames 0–1.
				DataManager.Instance.AddSeries("Step", head, new ZTRange(0, 1), new[] { 1.0, 2.0 });
			}
			string path = Path.Combine(MainWindow.Dir, "steps.xls");

			// Excel2003Compat is a static flag, so it is reset in finally to keep it from leaking
			// into other tests.
			MeasurementExportUtil.Excel2003Compat = true;
			try { ExpDataViewer.ExportTrackingXls(field, path, false); }
			finally { MeasurementExportUtil.Excel2003Compat = false; }

			using (var pack = new ExcelPackage(new FileInfo(path)))
				Assert.Equal(254, pack.Workbook.Worksheets.Sum(ws => Enumerable.Range(3, 254).Count(c => ws.Cells[1, c].Text.StartsWith("Track "))));
		}
	}
}
