/*
 * Adds saving and closing to the calibration-overlay preview. Once setupCommands has created
 * SaveCmd, it runs save, which only raises RequestClosed. IsScaleStatic switches every model
 * between a shared scale and a ZoomLv of 1; the shared scale raises each ZoomLv so narrower images
 * match the widest one. Setting SrcGVData rebuilds the models and reapplies the shared scale when
 * it is on.
 */
using System;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility.WPF;
using DravoNia.Utility;
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;
using System.Linq;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    public class SavableVM : CalibrationOverlayedVM, IRequestCloseViewModel
    {
        public SavableVM(IGVVisualService visualService, IGVFrameService frameService, IGVDataLinkingService dataLinkingService) : base(visualService, frameService, dataLinkingService) { }

        #region IRequestCloseViewModel
        public event EventHandler RequestClosed;
        public void RequestClose()
        {
            RequestClosed?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// SaveCmd is assigned only here, so it stays null until something runs this method.
        /// </summary>
        protected virtual void setupCommands()
        {
            SaveCmd = new RelayCommand<Control>(save);
        }

        protected virtual void save(Control control)
        {
            RequestClose();
        }

        public RelayCommand<Control> SaveCmd { get; protected set; }

        #region P:IsScaleStatic
        public const string IsScaleStaticPropertyName = "IsScaleStatic";

        private bool _isScaleStatic = false;
        public bool IsScaleStatic
        {
            get
            {
                return _isScaleStatic;
            }
            set
            {
                // Toggling applies or undoes the shared scale on the current models; models built
                // later get it from setupModels.
                if (_isScaleStatic == value)
                    return;

                _isScaleStatic = value;
                if (_isScaleStatic)
                    ensureSameScale();
                else
                    restoreNormalScale();

                RaisePropertyChanged(IsScaleStaticPropertyName);
            }
        }
        #endregion

        public override IGVData SrcGVData
        {
            get => base.SrcGVData;
            set
            {
                base.SrcGVData = value;
                setupModels();
            }
        }

        protected override void setupModels()
        {
            base.setupModels();
            if (IsScaleStatic)
                ensureSameScale();
        }

        protected void ensureSameScale()
        {
            if (CalibrationOverlayedModels.IsNullOrEmpty()) return;

            // For example, widths 400 and 800 give ZoomLv 2 and 1, so both images show at 800
            // wide. The widths come from OriginalImageRes, which drawModel fills in.
            var displayImageChanlimageWidth = CalibrationOverlayedModels.Max(x => x.OriginalImageRes.Width);
            foreach (var model in CalibrationOverlayedModels)
            {
                model.ZoomLv = displayImageChanlimageWidth / model.OriginalImageRes.Width;
            }
        }

        protected void restoreNormalScale()
        {
            // Only null is skipped; an empty collection simply loops zero times.
            if (CalibrationOverlayedModels == null) return;

            foreach (var model in CalibrationOverlayedModels)
            {
                model.ZoomLv = 1;
            }
        }
    }
}
