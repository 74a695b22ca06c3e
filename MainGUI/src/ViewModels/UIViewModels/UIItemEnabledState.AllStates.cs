using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Models.GalleryViewer;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
    /// <summary>
    /// Represents the underlying ability of a tool view model.
    /// </summary>
    public enum UIItemEnabledState
    {
        /// <summary>
        /// Flag values that are powers of two, so they can be combined.
        /// </summary>
        DXRenderer = 1,
        VolumeView = 2,
        GalleryView = 4,
        MipView = 8,
        HasZ = 16,
        HasT = 32,
        // Product and selection conditions SVRecognition names; IsEnabled checks view modes and Z/T only.
        Always = 0, SVPlus = 0x200, Professional = 0x400, Basic = 0x800, Reviewer = 0x1000,
        FieldSelected = 0x2000, MaskSelected = 0x4000, BeforeSelectionOrNoDefect = 0x8000,
        /// <summary>
        /// Combined masks: NonVolume = 1 + 8 + 4 = 13, NonGallery = 1 + 2 + 8 = 11, AllViewModes =
        /// 15. HasZ and HasT are not included.
        /// </summary>
        NonVolume = DXRenderer + MipView + GalleryView,
        NonGallery = DXRenderer + VolumeView + MipView,
        AllViewModes = DXRenderer + VolumeView + GalleryView + MipView,

        // What an item shows (SVMeasurement's tool buttons): its image, its text, its tool tip.
        Image = 64,
        Text = 128,
        ToolTip = 256,
        // Data states named by SVAnalysis; they carry no view-mode flag, so such items are enabled in every mode.
        DataOn = 512,
        DataOnDataOnImageReady = 1024,
        DataLoaded = 2048
    }
}
