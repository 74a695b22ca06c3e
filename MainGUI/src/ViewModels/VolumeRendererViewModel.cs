/*
 * Binds the settings and commands of a volume-rendering window to a VolumeRenderFrame. The
 * properties read and write the frame's render mode, Z scale and clipping-plane flag directly, and
 * raise a change notification only when the value actually differs. Fixed choice lists are offered
 * for selection. Each command looks up the main form's active MDI child and does nothing unless it
 * is a RecognitionFrame. Most commands also need an active field of view, which they pass, with
 * the volume region selection where needed, to global operations or the view manager.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Imaging.Extensions;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using System;
using System.Linq;
using System.Windows;
using VolumeRender;

namespace ValbeVio.MainGUI.ViewModels
{
    public class VolumeRendererViewModel : ViewModelBase
    {
        #region public Constants

        public const string RenderModeKey = "RenderMode";
        public const string ZScaleKey = "ZScale";
        public const string IsCropBoxVisibleKey = "IsCropBoxVisible";

        #endregion

        /// <summary>
        /// The frame holds all rendering state; this view model keeps no copy of it.
        /// </summary>
        private VolumeRenderFrame model;

        #region public properties

        public VolumeRenderFrame.RenderMode RenderMode
        {
            get { return model.Mode; }
            set
            {
                if (model.Mode != value)
                {
                    model.Mode = value;
                    OnPropertyChanged(RenderModeKey);
                }
            }
        }

        /// <summary>
        /// Builds a new array of every RenderMode value on each read.
        /// </summary>
        public VolumeRenderFrame.RenderMode[] Modes => Enum.GetValues(typeof(VolumeRenderFrame.RenderMode)).OfType<VolumeRenderFrame.RenderMode>().ToArray();

        public float ZScale
        {
            get
            {
                return model.ZScale;
            }
            set
            {
                if (model.ZScale != value)
                {
                    model.ZScale = value;
                    OnPropertyChanged(ZScaleKey);
                }
            }
        }

        public float[] Scales
        {
            get
            {
                // Z scale choices from a quarter to tenfold; a new array is created on each read.
                return new float[] { 0.25f, 0.5f, 0.75f, 1f, 2f, 5f, 10f };
            }
        }

        public bool IsCropBoxVisible
        {
            get
            {
                return model.EnableClippingPlane;
            }
            set
            {
                if (model.EnableClippingPlane != value)
                {
                    model.EnableClippingPlane = value;
                    OnPropertyChanged(IsCropBoxVisibleKey);
                }
            }
        }

        #endregion

        #region Commands

        public RelayCommand ResetDisplay { get; private set; }

        public RelayCommand CreateMipImage { get; private set; }

        public RelayCommand CropVolume { get; private set; }

        public RelayCommand CropCuttingPlane { get; private set; }

        public RelayCommand ShowVolumeSettings { get; private set; }

        public RelayCommand CreateCombinedRGB { get; private set; }

        #endregion

        public VolumeRendererViewModel(VolumeRenderFrame model)
        {
            this.model = model;
            // The lambda uses the constructor argument, which is the same frame as the field.
            ResetDisplay = new RelayCommand(() => { model.ResetCamera(); });
            CreateMipImage = new RelayCommand(createMIP);
            CropVolume = new RelayCommand(crop3DVolume);
            CropCuttingPlane = new RelayCommand(cropCuttingPlane);
            ShowVolumeSettings = new RelayCommand(displaySettings);
            CreateCombinedRGB = new RelayCommand(CreateCombinedRGBMask);
        }

        private void CreateCombinedRGBMask()
        {
            RecognitionFrame viewer = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            // The active viewer only gates this command; the mask operation is started without it.
            if (viewer == null) return;

            GlobalOperations.OnCreateRGBCombinedMask();
        }

        private void createMIP()
        {
            RecognitionFrame viewer = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (viewer == null) return;
            // The region is read before the field-of-view check. The maximum projection is limited
            // to that region and shown as a new view.
            Rectangle3I region = GlobalOperations.getVolumeRegionSelection();
            Field fov = viewer.ActiveFov;
            if(fov == null) return;
            Field mip = GlobalOperations.createCroppedMaxProjection(fov, region, new DummyJobController());
            ViewManager.Instance.Display(mip);
        }


        private void crop3DVolume()
        {
            RecognitionFrame viewer = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (viewer == null) return;
            Field fov = viewer.ActiveFov;
            if(fov == null) return;
            Rectangle3I region = GlobalOperations.getVolumeRegionSelection();
            // The cropped field is shown through the view manager as its own view.
            Field croppedFov = GlobalOperations.createCroppedField(fov, region);
            ViewManager.Instance.Display(croppedFov);
        }

        private void cropCuttingPlane()
        {
            RecognitionFrame viewer = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (viewer == null) return;
            Field fov = viewer.ActiveFov;
            if(fov == null) return;
            // Unlike the other crop commands, this one reads no region selection; only the field
            // is passed.
            GlobalOperations.createVolumeRegionCrop(fov);
        }

        private void displaySettings()
        {
            RecognitionFrame viewer = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (viewer == null) return;
            // The viewer itself shows the settings, not this view model.
            viewer.DisplayVolumeSettings();
        }
    }
}
