/*
 * Arranges a set of calibration overlay models as a collage grid. The export column and row counts
 * are kept consistent with the model count. A shared gap margin and display size are applied, and
 * the models can be zoomed so each matches the widest original image. SetModels must run first,
 * because the column and row setters return early while there are no models. save renders the
 * UniformGrid inside the given control to a PNG file chosen by the user. It requests close after a
 * save or a caught failure, but not when the dialog is cancelled or no grid is found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.ViewModels.ImageViewer;
using DravoNia.Imaging;
using GalaSoft.MvvmLight.Command;
using System.Windows.Forms;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    public sealed class GalleryViewCollageVM : SavableVM
    {
        public const int DefaultRow = 4;
        public const int DefaultDisplaySize = 100;

        public const string MarginPropertyName = "GapMargin";
        public const string ExportColsPropertyName = "ExportCols";
        public const string ExportRowsPropertyName = "ExportRows";

        double _gapMargin = 5.0;
        public double GapMargin
        {
            get
            {
                return _gapMargin;
            }
            set
            {
                // There is no equality check, so every assignment is pushed to all models and
                // notified.
                _gapMargin = value;

                if (CalibrationOverlayedModels != null)
                {
                    foreach (var item in CalibrationOverlayedModels)
                    {
                        item.Margin = GapMargin;
                    }
                }
                RaisePropertyChanged(MarginPropertyName);
            }
        }

        int _exportCols;

        int _exportRows = DefaultRow;
        public int ExportCols
        {
            get
            {
                return _exportCols;
            }
            set
            {
                if(_exportCols == value)
                {
                    return;
                }
                if(CalibrationOverlayedModels == null)
                {
                    return;
                }
                // Columns are limited to between 1 and the model count.
                value = MathUtil.Clamp(value, 1, CalibrationOverlayedModels.Count);
                
                _exportCols = value;
                // Rows are the model count divided by columns, rounded up. For example, 10 models
                // in 3 columns gives 4 rows.
                _exportRows = CalibrationOverlayedModels.Count / _exportCols + ((CalibrationOverlayedModels.Count % _exportCols) == 0 ? 0 : 1);
                RaisePropertyChanged(GalleryViewCollageVM.ExportColsPropertyName);
                RaisePropertyChanged(GalleryViewCollageVM.ExportRowsPropertyName);
            }
        }
        public int ExportRows
        {
            get
            {
                return _exportRows;
            }
            set
            {
                
                // Nothing changes until at least one model is present.
                if(CalibrationOverlayedModels == null || CalibrationOverlayedModels.Count == 0)
                {
                    return;
                }
                value = MathUtil.Clamp(value, 1, CalibrationOverlayedModels.Count);
                var originR = _exportRows;
                _exportRows = value;
                // Columns are the model count divided by rows, rounded up. For example, 10 models
                // in 4 rows gives 3 columns.
                var newCols = CalibrationOverlayedModels.Count / _exportRows + ((CalibrationOverlayedModels.Count % _exportRows) == 0 ? 0 : 1);
                // The loop runs while the last row would be empty. Rows move further in the
                // direction of the change, and the else branch also applies when rows are
                // unchanged. Example: 10 models going from 4 to 6 rows gives 2 columns, and
                // 6×2−2=10 is not above 10, so rows step to 7, 8, 9 and 10. At 10 rows, columns
                // become 1 and the loop stops with a 10×1 grid.
                while (CalibrationOverlayedModels.Count <= ExportRows * newCols - newCols)
                {
                    if(_exportRows > originR)
                    {
                        _exportRows++;
                    }
                    else
                    {
                        _exportRows--;
                    }
                    newCols = CalibrationOverlayedModels.Count / _exportRows + ((CalibrationOverlayedModels.Count % _exportRows) == 0 ? 0 : 1);
                }
                _exportCols = newCols;
                RaisePropertyChanged(GalleryViewCollageVM.ExportRowsPropertyName);
                RaisePropertyChanged(GalleryViewCollageVM.ExportColsPropertyName);
            }
        }

        
        public GalleryViewCollageVM(IGVVisualService visualService, IGVFrameService frameService, IGVDataLinkingService dataLinkingService) : base (visualService,frameService,dataLinkingService)
        {
            // Makes SetModels equalise the zoom of every model once they are loaded.
            this.IsScaleStatic = true;
            setupCommands();
        }

        public void SetModels(IList<IGVCalibrationOverlayModel> models)
        {
            if(models == null) { return; }
            // The collection is built before the models are set up, so setupModel sees each
            // model's place in it for the overlay visibility.
            this.CalibrationOverlayedModels = new System.Collections.ObjectModel.ObservableCollection<IGVCalibrationOverlayModel>(models);
            foreach (var item in models)
            {
                setupModel(item);
            }
            // Assigning the current value runs the setter, which clamps rows and recomputes
            // columns for the new model count.
            ExportRows = ExportRows;
            if (IsScaleStatic)
            {
                this.EnsureSameScale();
            }
        }

        protected override void setupModel(IGVCalibrationOverlayModel model)
        {
            base.setupModel(model);
            // Every model gets the default display size and the current gap margin.
            model.DisplaySize = DefaultDisplaySize;
            model.Margin = GapMargin;
        }

        protected override void save(System.Windows.Controls.Control control)
        {
            if(control == null)
            {
                throw new ArgumentNullException("control");
            }

            try
            {
                var galleryGrid = WPFUtil.GetVisualChild<UniformGrid>(control);
                if(galleryGrid == null)
                {
                    // Returns without requesting close when the control holds no grid.
                    return;
                }

                var size = galleryGrid.RenderSize;
                // Renders at 96 DPI, so the bitmap's pixel size equals the grid's size in
                // device-independent units.
                var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, PixelFormats.Default);
                bitmap.Render(galleryGrid);

                SaveFileDialog saveWindow = new SaveFileDialog();
                saveWindow.Title = "Save Gallery Viewer";
                saveWindow.Filter = "PNG|*.png";
                saveWindow.DefaultExt = ".png";

                // The WinForms dialog is shown modally, owned by the main form.
                var doIt = saveWindow.ShowDialog(MainForm.Instance);

                if(doIt != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
                pngBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (Stream image = File.Create(saveWindow.FileName))
                {
                    pngBitmapEncoder.Save(image);
                }
            }
            catch
            {
                // Any exception while rendering, choosing the file or writing it ends here with
                // this message.
                System.Windows.MessageBox.Show("Target Image is too large to render. Try lowering the scale or reducing the number of samples.", "Save Collage Image Error");
            }
            
            RequestClose();
        }

        public void EnsureSameScale()
        {
            if(CalibrationOverlayedModels == null)
            {
                return;
            }
            // Each model's zoom is the widest original width divided by its own width. For
            // example, widths 200 and 400 give zooms 2 and 1, so both display at 400.
            var max = CalibrationOverlayedModels.Max(x => x.OriginalImageRes.Width);
            foreach (var model in CalibrationOverlayedModels)
            {
                var zoom = max / (float)model.OriginalImageRes.Width;
                model.ZoomLv = zoom;
            }
        }

        public void RestoreNormalScale()
        {
            foreach (var item in CalibrationOverlayedModels)
            {
                // Every model goes back to a zoom of 1, its original width.
                item.ZoomLv = 1;
            }
        }
    }

}
