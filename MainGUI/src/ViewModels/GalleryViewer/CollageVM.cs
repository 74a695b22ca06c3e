/*
 * Lays out the calibration overlay models as a grid collage and saves that grid as a PNG file.
 * ExportCols and ExportRows are linked: setting either one clamps it to the model count and
 * recomputes the other so the grid holds every model without a wholly empty last row. Saving finds
 * the UniformGrid inside the control, renders it to a bitmap, asks for a file name, and writes the
 * PNG.
 */
using ValbeVio.MainGUI.Interfaces.GalleryViewer;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
	public sealed class CollageVM : SavableVM
	{
		public const int DefaultRow = 4;

		public const int DefaultDisplaySize = 100;

		public const string ExportColsPropertyName = "ExportCols";

		public const string ExportRowsPropertyName = "ExportRows";

		public const string MarginPropertyName = "GapMargin";

		public const string SaveGalleryPreviewName = "Preview Collage";


		/// <summary>
		/// Starts at 0 while rows start at DefaultRow; setupModels reassigns ExportRows so columns
		/// are derived from the models that exist.
		/// </summary>
		private int _exportCols = 0;

		private int _exportRows = DefaultRow;

		private double _gapMargin = 5.0;


		public int ExportCols
		{
			get { return _exportCols; }
			set
			{
				if (_exportCols == value) { return; }

				if (CalibrationOverlayedModels == null) { return; }

				value = DravoNia.Utility.MathUtil.Clamp(value, 1, CalibrationOverlayedModels.Count);
				
				_exportCols = value;
				// Rows are the ceiling of count over columns: 10 models in 3 columns give 10/3 + 1
				// = 4 rows.
				_exportRows = CalibrationOverlayedModels.Count / _exportCols
							  + (CalibrationOverlayedModels.Count % _exportCols == 0 ? 0 : 1);

				RaisePropertyChanged(ExportColsPropertyName);
				RaisePropertyChanged(ExportRowsPropertyName);
			}
		}

		public int ExportRows
		{
			get { return _exportRows; }
			set
			{
				if (CalibrationOverlayedModels == null || CalibrationOverlayedModels.Count == 0) { return; }

				value = DravoNia.Utility.MathUtil.Clamp(value, 1, CalibrationOverlayedModels.Count);

				int cacheRow = _exportRows;
				_exportRows = value;
				int cacheCol = CalibrationOverlayedModels.Count / _exportRows
					+ (CalibrationOverlayedModels.Count % _exportRows == 0 ? 0 : 1);

				// The loop runs while the first rows-1 rows already hold every model, moving rows
				// further in the direction of the change. For example, 10 models with rows going
				// from 4 to 6 give 2 columns, and 10 <= 6*2-2, so rows rise until they reach 10
				// with 1 column.
				while (CalibrationOverlayedModels.Count <= _exportRows * cacheCol - cacheCol)
				{
					if (_exportRows > cacheRow) { ++_exportRows; }
					else { --_exportRows; }

					cacheCol = CalibrationOverlayedModels.Count / _exportRows + (CalibrationOverlayedModels.Count % _exportRows == 0 ? 0 : 1);
				}
				
				_exportCols = cacheCol;
				RaisePropertyChanged(ExportRowsPropertyName);
				RaisePropertyChanged(ExportColsPropertyName);
			}
		}

		/// <summary>
		/// Pushes the value to each current model and raises the notification even when unchanged;
		/// models set up later get it in setupModel.
		/// </summary>
		public double GapMargin
		{
			get { return _gapMargin; }
			set
			{
				_gapMargin = value;
				if (CalibrationOverlayedModels!=null)
				{
					foreach (var m in CalibrationOverlayedModels)
					{
						m.Margin = GapMargin;
					}
				}
				RaisePropertyChanged(MarginPropertyName);
			}
		}
		

		public CollageVM(IGVVisualService visualService, IGVFrameService frameService,
						 IGVDataLinkingService dataLinkingService, IGVData srcGVData)
			: base(visualService, frameService, dataLinkingService)
		{
			if (srcGVData == null) { throw new System.ArgumentNullException("srcGVData"); }

			_gData = srcGVData;

			IsScaleStatic = true;
			setupCommands();
		}

		protected override void setupModels()
		{
			base.setupModels();

			// Self-assignment runs the setter so columns are derived from the models just set up.
			ExportRows = ExportRows;
		}

		protected override void setupModel(Interfaces.GalleryViewer.IGVCalibrationOverlayModel model)
		{
			base.setupModel(model);

			model.DisplaySize = DefaultDisplaySize;
			model.Margin = GapMargin;
		}

		protected override void save(System.Windows.Controls.Control control)
		{
			if (control == null) { throw new System.ArgumentNullException("control"); }

			try
			{
				var uniformGrid = Presentation.Support.WPFUtil.GetVisualChild<System.Windows.Controls.Primitives.UniformGrid>(control);
				if (uniformGrid == null) { return; }

				System.Windows.Size size = uniformGrid.RenderSize;
				// The grid's rendered size in device-independent units becomes the pixel size at
				// 96 DPI.
				var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, System.Windows.Media.PixelFormats.Default);
				bmp.Render(uniformGrid);
				
				var bmpDialog = new System.Windows.Forms.SaveFileDialog()
				{
					Title = SaveGalleryPreviewName,
					Filter = "PNG|*.png",
					DefaultExt = ".png"
				};
				var result = bmpDialog.ShowDialog(
					(MainForm.Instance as System.Windows.Forms.IWin32Window)
				);

				if (result != System.Windows.Forms.DialogResult.OK) { return; }

				var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
				encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
				using (var fStream = System.IO.File.Create(bmpDialog.FileName))
				{
					encoder.Save(fStream);
				}
			}
			catch
			{
				// Every exception in the block, from rendering, the dialog or the file write,
				// shows this same message.
				System.Windows.MessageBox.Show("Target Image is too large to render. Try lowering the scale or reducing the number of samples.", "Save Collage Image Error");
			}

			// Reached after a file is written or an exception is caught; the early returns for no
			// grid or a cancelled dialog skip it.
			base.save(control);
		}
	}
}
