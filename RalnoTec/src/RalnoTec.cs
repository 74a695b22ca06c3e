using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using DravoNia.Imaging;
using DravoNia.Modeling;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.RalnoTec.Controls;
using ValbeVio.RalnoTec.IntensityProfiling;
using ValbeVio.RalnoTec.Tools.MaskEditTool;
using ValbeVio.RalnoTec.ViewModels;
using ValbeVio.RalnoTec.Views;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.RalnoTec
{
    /// <summary>
    /// Module of the examination tools: magnifier, zoom-to, regions of interest, mask editing and
    /// line profiles on the examination toolbar, the image operators of RalnoTecOps, and burning a
    /// display overlay (scale bar or image information) into the image.
    /// </summary>
    [ModuleAttribute("RalnoTec")]
    public class RalnoTec : SVModule
    {
        private static RalnoTec instance;

        /// <summary>The most recently created module.</summary>
        public static RalnoTec Instance
        {
            get { return instance; }
        }

        /// <summary>Icon of the thresholding panels other modules show in the object explorer.</summary>
        public static Icon ThresholdIcon
        {
            get { return Properties.Resources.HighlightRange; }
        }

        public RalnoTec()
        {
            instance = this;
        }

        /// <summary>Shared by the mask display options buttons of every frame.</summary>
        private readonly GlobalToggleState maskDisplayOptionsState = new GlobalToggleState();

        public override void RegisterToolBars(ToolBarSetViewModel viewer)
        {
            base.RegisterToolBars(viewer);
            ToolBarViewModel bar = viewer.GetBar(UIItemID.ExaminationToolBar);
            bar.Add(new ToolViewModel(new MagnifierTool(), UIItemID.MagnifierTool, Properties.Resources.MagnifierToolIcon) { Name = "Magnifier",
                PopUp = element => new MagnifierSettingsView { ViewModel = new MagnifierSettingsViewModel((MagnifierTool)((ToolViewModel)element).Tool) } });
            bar.Add(new ToolViewModel(new ZoomToTool(), UIItemID.ZoomToTool, Properties.Resources.ZoomToSmall) { Name = "Zoom To" });
            bar.Add(new ToolViewModel(new RoiTool(), UIItemID.RoiTool, Properties.Resources.ROI) { Name = "Region of Interest" });
            bar.Add(new ToolViewModel(new MaskEditTool(), UIItemID.MaskEditTool, Properties.Resources.MaskEdit) { Name = "Mask Edit", PopUp = maskEditToolPopup });
            bar.Add(new ToolViewModel(new LineProfileTool(), UIItemID.LineProfilerTool, Properties.Resources.LineProfiler) { Name = "Line Profiler" });

            // Channel and masks, the channel only, or the masks only: one of the three is checked.
            ToggleButtonViewModel[] layers =
            {
                new ToggleButtonViewModel(UIItemID.Overlay, Properties.Resources.ChannelAndMasks) { Name = "Channel and Masks" },
                new ToggleButtonViewModel(UIItemID.OverlayChannelOnly, Properties.Resources.ChannelOnly) { Name = "Channel Only" },
                new ToggleButtonViewModel(UIItemID.OverlayMasksOnly, Properties.Resources.MasksOnly) { Name = "Masks Only" },
            };
            new ToggleButtonGroup(layers);
            foreach (ToggleButtonViewModel layer in layers)
            {
                layer.IsCheckedChanged += layerToggled;
                bar.Add(layer);
            }
            bar.Add(overlayToggle(UIItemID.ToggleMetaData, HudElements.Metadata, "Image Information", Properties.Resources.ShowImageInfoOFF, Properties.Resources.ShowImageInfoON));
            bar.Add(overlayToggle(UIItemID.ToggleScale, HudElements.Scale, "Scale Bar", Properties.Resources.ShowHorzScaleOFF, Properties.Resources.ShowHorzScaleON));
            bar.Add(new GlobalToggleState.GlobalToggleButtonViewModel(UIItemID.MaskDisplayOptions, Properties.Resources.MaskDisplayOptions, maskDisplayOptionsState) { Name = "Mask Display Options" });
            bar.Add(new ButtonViewModel(UIItemID.CropImageZTButton, "Crop Image", "Crop the image", Properties.Resources.CropRegion) { PopUp = element => new WindowsFormsHost { Child = new CropOptionForm() } });
            bar.Add(new ButtonViewModel(UIItemID.ModifyFramesButton, "Modify Frames", "Modify the frames of the image", Properties.Resources.EditFrames));
            bar.Add(new ButtonViewModel(UIItemID.ImageAlignmentButton, "Image Alignment", "Align the frames of the image", Properties.Resources.GlobalAlignment) { PopUp = element => new WindowsFormsHost { Child = new AlignmentOptionsPanel() } });
        }

        /// <summary>No popup when the tool's viewer is not in a recognition frame.</summary>
        private System.Windows.UIElement maskEditToolPopup(UIItemViewModel element)
        {
            RecognitionFrame frame = element.Viewer == null ? null : element.Viewer.ParentForm as RecognitionFrame;
            return frame == null || frame.Gallery == null ? null : new UpdateMeasurementsPanelWPF(new MaskMeasurementUpdateViewModel(frame));
        }

        /// <summary>Shows the layers of the checked button in the frame of its viewer.</summary>
        private static void layerToggled(object sender, ToggleButtonEventArgs e)
        {
            RecognitionFrame frame = e.ViewModel.Viewer == null ? null : e.ViewModel.Viewer.ParentForm as RecognitionFrame;
            if (!e.ViewModel.IsChecked || frame == null)
                return;
            if (e.ViewModel.ID == UIItemID.OverlayChannelOnly)
                frame.ShowJustChannels();
            else if (e.ViewModel.ID == UIItemID.OverlayMasksOnly)
                frame.ShowJustMasks();
            else
                frame.ShowChannelsAndMasks();
        }

        /// <summary>A toggle showing the gallery's scale bar or image information, its popup offering to burn it in.</summary>
        private static ToggleButtonViewModel overlayToggle(UIItemID id, HudElements element, string name, Bitmap off, Bitmap on)
        {
            ToggleButtonViewModel toggle = new ToggleButtonViewModel(id, off) { Name = name, PopUp = item => new OverlaySubmenu(item, element) };
            toggle.ToggledIcon = Presentation.Support.WPFUtil.CreateBitmapSource(on);
            toggle.IsCheckedChanged += (sender, e) =>
            {
                FieldGallery gallery = e.ViewModel.Viewer == null ? null : e.ViewModel.Viewer.Gallery;
                if (gallery == null)
                    return;
                if (element == HudElements.Scale)
                    gallery.ScaleOverlayOn = e.ViewModel.IsChecked;
                else
                    gallery.MetaOverlayOn = e.ViewModel.IsChecked;
                gallery.Invalidate();
            };
            return toggle;
        }

        public override IList GetPlugins(Type pluginType)
        {
            if (pluginType != typeof(IGalleryTool))
                return new object[] { };
            return new IGalleryTool[] { new MagnifierTool(), new ZoomToTool(), new RoiTool(), new MaskEditTool(), new LineProfileTool() };
        }

        public override List<IOperator> ExtractOps()
        {
            List<IOperator> ops = new List<IOperator>();
            ops.AddRange(RemotingProxyOperator.ExtractOps(typeof(RalnoTecOps)));
            return ops;
        }

        /// <summary>
        /// The regions of interest drawn with the ROI tool on the frame's active field; none when
        /// the frame has no ROI tool or no field.
        /// </summary>
        public static Rectangle[] GetRois(RecognitionFrame frame)
        {
            RoiTool tool = frame == null ? null : frame.Gallery.GetTool<RoiTool>();
            Field fov = frame == null ? null : frame.Gallery.ActiveFov;
            if (tool == null || fov == null)
                return new Rectangle[0];
            return tool.GetRois(fov);
        }

        /// <summary>
        /// Draws the overlay asked for (the scale bar for Scale, else the image information) of the active frame
        /// at full resolution and writes every pixel it covers into the active channel
        /// at the shown z and t, at the channel's maximum value. False when there is no active
        /// field or channel, or the user does not confirm.
        /// </summary>
        public bool BurnOverlay(HudElements overlay)
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            FieldGallery gallery = frame == null ? null : frame.Gallery;
            Image channel = gallery == null || gallery.ActiveFov == null ? null : ImagingUtility.GetChannel(gallery.ActiveFov, gallery.ActiveChannel);
            if (channel == null)
                return false;
            if (MessageBox.Show(MainForm.Instance, string.Format("Burn the {0} overlay into {1}? This changes its pixels.", overlay, channel.Name),
                    "Burn Overlay", MessageBoxButtons.OKCancel) != DialogResult.OK)
                return false;

            Rectangle bounds = new Rectangle(0, 0, channel.Width, channel.Height);
            int z = gallery.Z, t = gallery.T;
            int value = (int)channel.MaxPixelValue;
            int view = gallery.GetView(gallery.Width / 2, gallery.Height / 2, false, false);
            using (Bitmap bmp = new Bitmap(bounds.Width, bounds.Height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    if (overlay == HudElements.Scale)
                        gallery.DrawScaleOverlay(view, 1, g, bounds);
                    else
                        gallery.DrawMetaOverlay(view, 1, g, bounds);
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                        if (bmp.GetPixel(x, y).A != 0)
                            channel.SetPixel(z, t, x, y, value);
            }
            gallery.Refresh();
            return true;
        }
    }
}
