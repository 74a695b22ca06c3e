/*
 * Previews a sequence of calibration-overlay models as a looping animation and exports them as an
 * AVI movie. Playback uses a DispatcherTimer on the UI thread; each tick advances a wrapping index
 * through CalibrationOverlayedModels and publishes that model for binding. PlayCommand toggles
 * between starting and stopping the timer. Saving renders each model into an off-screen
 * CollageItem sized like the given control, turns the render into a GDI+ bitmap and appends it to
 * an AVI stream, showing progress and closing the file even if a frame fails.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;
using AviFile;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views.GalleryViewer;
using DravoNia.Utility.Job;
using System.Windows.Threading;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    public sealed class AviVM : SavableVM
    {
        public const string AviFPSPropertyName              = "AviFPS";
        public const string SaveCompressedPropertyName      = "SaveCompressed";
        public const string IsPlayingPropertyName           = "IsPlaying";
        public const string CurrentPreviewModelPropertyName = "CurrentPreviewModel";
        /// <summary>
        /// Display size that setupModel applies to every model.
        /// </summary>
        public const int    DefaultDisplaySize              = 240;

        #region members

        private bool _saveCompressed;
        private bool _isPlaying;
        /// <summary>
        /// Index of the model shown during playback. stop leaves it unchanged, so the next play
        /// continues from the same position.
        /// </summary>
        private int  _currentPreviewIndex;

        private double                         _aviFPS = 30;
        /// <summary>
        /// Non-null only while playing; stop discards it and play creates a new one.
        /// </summary>
        private DispatcherTimer             _tmr;
        private IGVCalibrationOverlayModel _currentPreviewModel;

        #endregion

        #region constructors

        public AviVM(IGVVisualService visualService, IGVFrameService frameService, IGVDataLinkingService dataLinkService, IGVData srcGVData) : base(visualService, frameService, dataLinkService)
        {
            if (srcGVData == null) 
                throw new ArgumentNullException("srcGVData");
            _gData            = srcGVData;
            setupCommands();
            IsScaleStatic = true;
        }

        #endregion

        #region properties

        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                if (_isPlaying == value) return;
                _isPlaying = value;
                RaisePropertyChanged(IsPlayingPropertyName);
            }
        }

        public IGVCalibrationOverlayModel CurrentPreviewModel
        {
            get { return _currentPreviewModel; }
            set
            {
                if (_currentPreviewModel == value) return;
                _currentPreviewModel = value;
                RaisePropertyChanged(CurrentPreviewModelPropertyName);
            }
        }

        public double AviFPS
        {
            get
            {
                return _aviFPS;
            }
            set
            {
                // The rate is clamped to 1..60 frames per second, so 0 becomes 1 and 120 becomes
                // 60. There is no equality check, so every set raises the notification.
                _aviFPS = Math.Min(60, Math.Max(1, value));
                RaisePropertyChanged(AviFPSPropertyName);
            }
        }

        public bool SaveCompressed
        {
            get { return _saveCompressed; }
            set
            {
                _saveCompressed = value;
                RaisePropertyChanged(SaveCompressedPropertyName);
            }
        }

        #endregion

        #region Commands

        public RelayCommand PlayCommand { get; private set; }

        #endregion

        #region methods

        protected override void setupModels()
        {
            base.setupModels();
            // Shows the first model as soon as the models exist, so the preview has content before
            // playback starts.
            if (!_calibrationOverlayedModels.IsNullOrEmpty())
                CurrentPreviewModel = _calibrationOverlayedModels.FirstOrDefault();
        }

        protected override void setupCommands()
        {
            SaveCmd = new RelayCommand<Control>(save);
            PlayCommand = new RelayCommand(() =>
            {
                if (IsPlaying)
                    stop();
                else 
                    play();
            });
        }

        private void play()
        {
            IsPlaying = true;
            // The interval is fixed from the rate at this moment, e.g. 30 FPS gives (int)(1000 /
            // 30) = 33 ms. Changing AviFPS while playing takes effect only at the next play.
            _tmr = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, (int) (1000 / AviFPS))
            };
            _tmr.Tick += timer_Tick;
            _tmr.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Wraps to the first model after the last: with 3 models the index runs 0, 1, 2, 0 and
            // so on.
            if (_currentPreviewIndex + 1 >= CalibrationOverlayedModels.Count)
                _currentPreviewIndex = 0;
            else
                _currentPreviewIndex++;
            CurrentPreviewModel = CalibrationOverlayedModels[_currentPreviewIndex];
        }

        private void stop()
        {
            if (_tmr != null)
            {
                // Stopping the timer before dropping it ensures no further ticks change the
                // preview.
                _tmr.Stop();
                _tmr = null;
            }
            IsPlaying = false;
        }

        protected override void save(Control control)
        {
            // There is nothing to export without models, and the view stays open.
            if(CalibrationOverlayedModels == null || CalibrationOverlayedModels.Count < 1) return;

            string   filename;
            int numberOfFrames  = CalibrationOverlayedModels.Count;
            // Suggested file name built from the data set, e.g. name A, 30 FPS, frames 0 to 10
            // with unit s gives A_30FPS_0s_10s.
            string defaultName  = string.Format("{0}_{1}FPS_{2}{3}_{4}{3}", _gData.Name, AviFPS, _gData.FirstFrame, _gData.TUnit, _gData.LastFrame);
            if (CoreModule.AskToSave("Export Previews", "AVI Movie", "avi", defaultName, out filename))
            {
                // The manager is created only after the user confirms a path. The finally block
                // closes it whether the loop completes, is aborted or throws.
                var man        = new AviManager(filename, false);
                AviFile.VideoStream stream = null;
                try
                {

                var controller = new ProgressJobController();
                GlobalOperations.CreateAndLinkProgressDialog(controller, 1, 1, "Saving previews as avi.");

                using (var job = controller.StartJob(1, "Saving"))
                using (var nested = controller.StartNestedJob(numberOfFrames, "Saving previews as avi."))
                {
                    for (int i = 0; i < numberOfFrames; i++)
                    {
                        // The abort check runs before any work on a frame, so a cancelled export
                        // stops between frames.
                        nested.AbortThrow();
                        nested.Advance();

                        System.Threading.Thread.Yield();
                        // Each frame comes from a new CollageItem bound to one model and sized
                        // like the control, so all frames share one size.
                        var item = new CollageItem { Width = control.ActualWidth, Height = control.ActualHeight, DataContext = CalibrationOverlayedModels[i] };
                        // The item is not part of a visual tree, so it must be measured, arranged
                        // and laid out explicitly before it can be rendered.
                        item.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        item.Arrange(new Rect(new Point(0, 0), item.RenderSize));
                        item.UpdateLayout();

                        // Rendering at 96 DPI makes one pixel equal one device-independent unit.
                        // The result is encoded as BMP in memory to build the System.Drawing
                        // bitmap that the AVI classes take.
                        var rtb = new RenderTargetBitmap((int) item.Width, (int) item.Height, 96.0, 96.0, System.Windows.Media.PixelFormats.Default);
                        rtb.Render(item);
                        using (var ms = new System.IO.MemoryStream())
                        {
                            var bitmapEncoder = new BmpBitmapEncoder();
                            bitmapEncoder.Frames.Add(BitmapFrame.Create(rtb));
                            bitmapEncoder.Save(ms);

                            var bmp = new System.Drawing.Bitmap(ms);

                            // The first frame creates the video stream from the compression
                            // choice, the rate and its own bitmap; later frames are appended to
                            // that stream.
                            if (stream == null)
                                stream = man.AddVideoStream(SaveCompressed, AviFPS, bmp);
                            else
                                stream.AddFrame(bmp);
                        }
                    }
                }

                }
                finally
                {
                    man.Close();
                }
                // Reached only when the export finishes without an exception; the view model then
                // asks to be closed.
                RequestClose();
            }
        }

        protected override void setupModel(IGVCalibrationOverlayModel model)
        {
            // Runs the base setup first, then replaces the display size with DefaultDisplaySize.
            base.setupModel(model);
            model.DisplaySize = DefaultDisplaySize;
        }

        #endregion
    }
}
