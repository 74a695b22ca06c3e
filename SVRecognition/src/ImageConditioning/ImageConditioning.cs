/*
 * Filters one image channel with one of four operations (remove background, remove texture,
 * flatten background, remove spots) by converting image blocks into SVRowWiseImage buffers for
 * InteractiveSegWrapper and converting the results back. A params panel drives a live preview: its
 * events run the operation on the line-profiler ROI, or on the whole image, then show the result
 * in the viewer and in the profiles. ApplyOp writes results into the output image tagged on each
 * field, AddICImageToFOV adds a clone of the panel output as a new channel, and ApplyRecipe runs a
 * recipe over many fields within a Z/T range. Input and output images are shared as channel/mask
 * tag objects on fields, always with mask index -1 here. The panel must first be created by
 * ShowPanel or ShowSidePanel, because the update and apply methods only look it up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;

using ValbeVio.RalnoTec;
using ValbeVio.RalnoTec.IntensityProfiling;
using ValbeVio.SVEnhancement.Controls;
using ValbeVio.SVRecognition.Controls;
using ValbeVio.SVRecognition.Recipes;
using ValbeVio.SVRecognition.SoftMatching;
using FENDEVO;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using SoftMatching_m;
using DevComponents.DotNetBar;

using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVRecognition.ImageConditioning
{
    [ModuleAttribute("Image-Conditioning", TopLevel = false)]
    public class ImageConditioning : SVModule
    {
        /// <summary>
        /// Shared logger for the module; Msg.Warning and Msg.Error report user-facing problems
        /// instead of throwing.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("ImageConditioning");

        /// <summary>
        /// Holds the most recently constructed module, set in the constructor and exposed through
        /// Instance.
        /// </summary>
        protected static ImageConditioning instance = null;

        public static ImageConditioning Instance { get { return instance; } }

        public static readonly string ImageConditioningTag = "ImageConditioning";
        public static readonly string ImageConditioningInputTag = "ImageConditioningInput";
        public static readonly string ImageConditioningOutputTag = "ImageConditioningOutput";

        public override string TreeViewIconsName { get { return "Brown"; } }

        /// <summary>
        /// Row-wise copy of the ROI from the last preview run. Setting it to null re-enables the
        /// widening of thin regions on the next run.
        /// </summary>
        private SVRowWiseImage svRegionInput;
        /// <summary>
        /// Output image of the latest preview run, fetched again from the field's output tag on
        /// every preview.
        /// </summary>
        private Image icOutput;
        /// <summary>
        /// ROI used by the last preview run, after any widening; Rectangle.Empty means none yet.
        /// </summary>
        private Rectangle m_regionFilter = Rectangle.Empty;
        /// <summary>
        /// Filter size of the last preview run; -1 marks that no run is cached.
        /// </summary>
        private int m_OldFilterSize = -1;
        /// <summary>
        /// Operation of the last preview run; null until the first run.
        /// </summary>
        private ImageConditioningOperation? m_OldOperation = null;
        
        public ImageConditioning() { instance = this; }

        /// <summary>
        /// Stores an image under the input tag of the field's channel/mask, where the preview,
        /// ApplyOp and updateSidePanel look before falling back to the raw channel.
        /// </summary>
        public static void SetModuleInput(Field field, int channelIndex, int maskIndex, Image input)
        {
            ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, ImageConditioningInputTag, input, true);
        }

        /// <summary>
        /// Reads the output tag of the field's channel/mask; the as-cast yields null when nothing,
        /// or no Image, is stored there.
        /// </summary>
        public static Image GetModuleOutput(Field field, int channelIndex, int maskIndex)
        {
            return ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, ImageConditioningOutputTag) as Image;
        }

        /// <summary>
        /// update output image display if the image conditioning param panel is showing
        /// </summary>
        private void previewCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Raised by the panel itself, so any other sender is ignored.
            ImageConditioningParamsPanel panel = sender as ImageConditioningParamsPanel;
            if (panel == null)
                return;

            if (panel.Preview)
            {
                // With preview on, the work is the same as a parameter change, so the handler that
                // runs the op and swaps the display is reused.
                sidePanel_FilterSizeValueChanged(panel, null);
                return;
            }
            else
            {
                MainForm mainForm = MainForm.Instance;
                if (mainForm.ActiveMdiChild is IViewerForm)
                {
                    // Preview off: the profiles go back to their default images and the
                    // substitution tag is cleared, so the viewer shows the plain channel again.
                    FieldViewer viewer = ((IViewerForm)mainForm.ActiveMdiChild).Viewer;
                    LineProfileTool profiler = GetProfiler(viewer);
                    if (profiler != null)
                        profiler.UpdateProfiles();

                    viewer.ImageSubstitutionTag = null;
                }
            }
        }

        /// <summary>
        /// update output image display if the image conditioning tab is active and op preview is on,
        /// when the parameter values change by user input (via changing the track bar or contrast value)
        /// </summary>
        private void sidePanel_FilterSizeValueChanged(object sender, EventArgs e)
        {
            // Does nothing unless preview is on and the active MDI child is a viewer form.
            ImageConditioningParamsPanel panel = sender as ImageConditioningParamsPanel;
            if (panel == null || !panel.Preview)
                return;

            MainForm mainForm = MainForm.Instance;
            if (!(mainForm.ActiveMdiChild is IViewerForm))
                return;

            FieldViewer viewer = ((IViewerForm)mainForm.ActiveMdiChild).Viewer;
                        
            try
            {
                // The finally block restores the cursor on every exit, including the early return
                // for a missing channel.
                panel.Cursor = Cursors.WaitCursor;

                //get region of interest filter (profiler ROI)
                Rectangle roiSelection = Rectangle.Empty;
                LineProfileTool profiler = GetProfiler(viewer);
                if (profiler != null && profiler.Overlay != null && !profiler.Overlay.IsDisposed)
                {
                    // The profiler overlay's bounds become the ROI; a NaN rectangle counts as no
                    // selection.
                    RectangleF bounds = profiler.Overlay.GetBounds();
                    if (!DrawUtil.IsNaRect(bounds))
                    {
                        roiSelection = DrawUtil.Round(bounds, Rounding.Default);
                    }
                }

                //if none, use entire image
                if (roiSelection.IsEmpty)
                {
                    // Whole-image fallback: a rectangle at the origin with the field's base grid
                    // size.
                    roiSelection = new Rectangle(Point.Empty, viewer.ActiveFov.BaseGrid);
                }

                //check for ROI change
                if (roiSelection != m_regionFilter)
                {
                    // A new ROI drops the cached row-wise copy and sets the old filter size to -1,
                    // so the op reruns and thin-region widening is checked again.
                    m_regionFilter = roiSelection;
                    svRegionInput = null;
                    m_OldFilterSize = -1;
                }

                // -1 means no single channel is active, which the op cannot work on.
                int channelIndex = viewer.ActiveChannelIndex;
                // Mask index -1 is used for every tag read and write in this module.
                int maskIndex = -1;
                if (channelIndex == -1)
                {
                    MessageBox.Show("Please choose a single channel to condition.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                //get input and output images
                icOutput = SoftMatching.SoftMatching.getTaggedImage(viewer.ActiveFov, channelIndex, maskIndex, ImageConditioningOutputTag, true);
                //keep around for later
                ImagingUtility.SetChannelMaskTagObject(viewer.ActiveFov, channelIndex, maskIndex, ImageConditioningOutputTag, icOutput, false);

                // The input tag wins if set, for example by SetModuleInput; otherwise the raw
                // active channel is used.
                Image icInput = SoftMatching.SoftMatching.getTaggedImage(viewer.ActiveFov, channelIndex, maskIndex, ImageConditioningInputTag, false);
                if (icInput == null)
                    icInput = viewer.ActiveFov.GetChannel(viewer.ActiveChannelIndex);

                // The op runs only when the filter size, the operation or the region differs
                // from the last run; Reset and HandleProfileCreated clear the cached state that
                // forces a rerun.
                if (panel.FilterSize != m_OldFilterSize || panel.SelectedOperation != m_OldOperation) // did execute the op 
                {
                    // Widening only happens while no row-wise copy is cached, which means on the
                    // first run after an ROI change.
                    if (svRegionInput == null) {
                        /* ensure that extremely large/thin regions work... */ 
                        int min_thick = 50;
                        // A tall region narrower than 50 px is widened on both sides. Example:
                        // width 10 gives extra_width (50-10)/2 = 20, left L-20, right L+10+20,
                        // width 51, with left clamped at 0 and right at the image width minus 1.
                        if (m_regionFilter.Width < m_regionFilter.Height) {
                            if (m_regionFilter.Width < min_thick) {
                                int extra_width = (min_thick - m_regionFilter.Width) / 2;
                                int left = m_regionFilter.Left - extra_width;
                                int right = m_regionFilter.Right + extra_width;
                                left = Math.Max(left, 0);  
                                right = Math.Min(right, icInput.Width - 1);
                                m_regionFilter = new System.Drawing.Rectangle(left, m_regionFilter.Top, right - left + 1, m_regionFilter.Height);
                            } 
                        }
                        // Same widening for a wide region shorter than 50 px, growing it up and
                        // down and clamping it to the image height.
                        if (m_regionFilter.Height < m_regionFilter.Width) {
                            if (m_regionFilter.Height < 50) {
                                int extra_height = (min_thick - m_regionFilter.Height) / 2;
                                int top = m_regionFilter.Top - extra_height;
                                int bottom = m_regionFilter.Bottom + extra_height;
                                top = Math.Max(top, 0);
                                bottom = Math.Min(bottom, icInput.Height - 1);
                                m_regionFilter = new System.Drawing.Rectangle(m_regionFilter.Left, top, m_regionFilter.Width, bottom - top + 1);
                           }
                        }
                    }
                    

                    // Each depth/span block of the input is processed in turn. The same ROI
                    // rectangle is cut from every block.
                    for (int depthIndex = 0; depthIndex < icInput.Depth; depthIndex++) {
                        for (int spanIndex = 0; spanIndex < icInput.Span; spanIndex++) {
                            /* get rowwise copy of ROI */
                            if (svRegionInput != null)
                                svRegionInput.Dispose();
                            // A fresh row-wise copy of the ROI is made for this block; the
                            // previous copy was disposed just above.
                            svRegionInput = FENDEVOManagedInterface.ConvertToSVRowWiseImage(icInput, m_regionFilter, depthIndex, spanIndex);
                            // PrepOutput is used when there is no output yet or its extent no
                            // longer matches the input, so the block writes below fit.
                            if (icOutput == null || icOutput.Extent != icInput.Extent) {
                                /* make sure output is prepped properly */
                                FENDEVOManagedInterface.PrepOutput(icInput, ref icOutput);
                            }
                            // The output block is seeded with the input's pixels before the op
                            // result is converted back into it.
                            icOutput.SetPixels(depthIndex, spanIndex, icInput.GetPixels(depthIndex, spanIndex, false));
                            //HACK: Temporary - making editor line profile yellow
                            icOutput.Tags["LineProfileColor~"] = Color.Yellow;

                            /* apply op w/ current params */
                            using (SVRowWiseImage outRWI = new SVRowWiseImage()) {
                                // Runs the chosen op on the ROI copy into a temporary buffer,
                                // which the using block disposes once its result is in icOutput.
                                applyOpToRegion(panel.SelectedOperation, panel.FilterSize, svRegionInput, outRWI);
                                FENDEVOManagedInterface.ConvertFromSVRowWiseImage(outRWI, icOutput, depthIndex, spanIndex);
                            }
                        }
                    }

                    // Records the parameters of this run, so an event with the same filter size,
                    // op and ROI skips the op and only refreshes the display.
                    m_OldFilterSize = panel.FilterSize;
                    m_OldOperation = panel.SelectedOperation;
                }

                //update image display
                viewer.ImageSubstitution = new KeyValuePair<string, ChannelMaskPair>(ImageConditioningOutputTag, new ChannelMaskPair(channelIndex, maskIndex));

                //update profile display
                if (profiler != null)
                {
                    // Profiles are drawn for input and output in that order, so the two can be
                    // compared.
                    List<Image> imageList = new List<Image>();
                    imageList.Add(icInput);
                    imageList.Add(icOutput);
                    profiler.UpdateProfiles(imageList);
                }

            }
            finally
            {
                panel.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Dispatches to the InteractiveSegWrapper call for the op, reading inputRegion and writing
        /// outputRegion with filterSize passed through. Returns false, without touching the output,
        /// for any op not listed.
        /// </summary>
        private bool applyOpToRegion(ImageConditioningOperation op, int filterSize, SVRowWiseImage inputRegion, SVRowWiseImage outputRegion) {
            switch (op)
            {
                case ImageConditioningOperation.RemoveBackground:
                    InteractiveSegWrapper.applyRemoveBackground(inputRegion, filterSize, outputRegion);
                    break;
                case ImageConditioningOperation.RemoveTexture:
                    InteractiveSegWrapper.applyRemoveTexture(inputRegion, filterSize, outputRegion);
                    break;
                case ImageConditioningOperation.FlattenBackground:
                    InteractiveSegWrapper.applyFlattenBackground(inputRegion, filterSize, outputRegion);
                    break;
                case ImageConditioningOperation.RemoveSpots:
                    // RemoveSpots runs two calls, bright then dark, each with the same input and
                    // output buffers.
                    InteractiveSegWrapper.applyRemoveBrightSpots(inputRegion, filterSize, outputRegion);
                    InteractiveSegWrapper.applyRemoveDarkSpots(inputRegion, filterSize, outputRegion);
                    break;
                default:
                    return false;
            }
            return true;
        }
       
        /// <summary>
        /// Finds the viewer gallery's "LineProfiler" tool. Returns null if the viewer or gallery is
        /// null, or if the tool is not a LineProfileTool.
        /// </summary>
        public static LineProfileTool GetProfiler(FieldViewer viewer)
        {
            if (viewer == null)
                return null;

            FieldGallery gallery = viewer.Gallery;

            if (gallery != null)
            {
                return gallery.GetTool("LineProfiler") as LineProfileTool;
            }

            return null;
        }

        #region image conditioning main side panel show things

        /// <summary>
        /// Hosts the params panel inside a given WinForms panel. An existing panel of exactly this
        /// type is reused; otherwise one is created, docked, wired to the three handlers and
        /// brought to front. In both cases it is then initialised from the viewer.
        /// </summary>
        public void ShowPanel(FieldViewer viewer, Panel panel)
        {
            ImageConditioningParamsPanel sidePanel = null;
            for (int i = 0; i < panel.Controls.Count; i++)
            {
                if (panel.Controls[i].GetType() == typeof(ImageConditioningParamsPanel))
                {
                    sidePanel = (ImageConditioningParamsPanel)panel.Controls[i];
                    break;
                }
            }

            if (sidePanel == null)
            {
                sidePanel = new ImageConditioningParamsPanel();
                sidePanel.ViewMode = ImageConditioningParamsPanel.OpViewMode.IconSelect;
                sidePanel.Dock = DockStyle.Fill;
                sidePanel.OpExecuted += sidePanel_OpExecuted;
                sidePanel.FilterSizeValueChanged += sidePanel_FilterSizeValueChanged;
                sidePanel.PreviewStateChanged += previewCheckBox_CheckedChanged;
                panel.Controls.Add(sidePanel);
                sidePanel.BringToFront();
            }

            updateSidePanel(viewer, panel);
        }

        /// <summary>
        /// Shows the params panel as the RecognitionFrame's right-side tab, creating and wiring it
        /// on first use. Channel-tab drag handlers are attached only then, so they are added once
        /// for each panel created.
        /// </summary>
        public void ShowSidePanel()
        {
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (frame == null || frame.ActiveFov == null || frame.RightSidePanel == null)
                return;
            ImageConditioningParamsPanel sidePanel = frame.RightSidePanel[ImageConditioningTag] as ImageConditioningParamsPanel;
            if (sidePanel == null)
            {
                sidePanel = new ImageConditioningParamsPanel();
                sidePanel.ViewMode = ImageConditioningParamsPanel.OpViewMode.IconSelect;
                sidePanel.Dock = DockStyle.Fill;
                sidePanel.OpExecuted += sidePanel_OpExecuted;
                sidePanel.FilterSizeValueChanged += sidePanel_FilterSizeValueChanged;
                sidePanel.PreviewStateChanged += previewCheckBox_CheckedChanged;
                frame.RightSidePanel[ImageConditioningTag] = sidePanel;

                //enable drag from field channel tab to this side panel
                frame.Viewer.ChanTabs.DragEnter += new DragEventHandler(HandleChannelTabStripDragEnter);
                frame.Viewer.ChanTabs.DragDrop += new DragEventHandler(HandleChannelTabStripDragDrop);
            }

            LineProfileTool profiler = GetProfiler(frame.Viewer);
            if (profiler != null)
            {
                // Removing before adding keeps a single subscription to each profiler event,
                // however often the panel is shown.
                profiler.ProfileCreated -= HandleProfileCreated;
                profiler.ProfileCreated += HandleProfileCreated;
                profiler.ProfileCleared -= HandleProfileCleared;
                profiler.ProfileCleared += HandleProfileCleared;
            }

            updateSidePanel(frame);
            frame.RightSidePanelExpanded = true;
            // Selecting this tab is what the profile and drag handlers check before they act.
            frame.RightSidePanel.SelectedTabName = ImageConditioningTag;
        }

        /// <summary>
        /// Shows or hides the image conditioning side panel when the button is toggled
        /// </summary>
        public void OnImageConditioning(BaseItem item)
        {
            // Reacts to toggling a ribbon button; anything other than a ButtonItem is ignored.
            ButtonItem buttonItem = item as ButtonItem;
            if (buttonItem == null)
                return;

            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (frame == null || frame.ActiveFov == null || frame.RightSidePanel == null)
                return;

            ImageConditioningParamsPanel sidePanel = frame.RightSidePanel[ImageConditioningTag] as ImageConditioningParamsPanel;

            if (buttonItem.Checked)
            {
                // Without a single active channel the button is unchecked again, so its state
                // matches the hidden panel.
                if (frame.Viewer.ActiveChannelIndex < 0)
                {
                    Msg.Warning("Please select a single channel for image-conditioning.");
                    buttonItem.Checked = false;
                    return;
                }
                
                ShowSidePanel();
            }
            else
            {
                if (sidePanel != null)
                {
                    // Turning preview off fires PreviewStateChanged, whose handler clears the
                    // viewer substitution and restores the profiles.
                    sidePanel.Preview = false;
                }

                LineProfileTool profiler = GetProfiler(frame.Viewer);
                if (profiler != null)
                {
                    // Only ProfileCreated is removed here; HandleProfileCleared removes itself
                    // once the tab is no longer active.
                    profiler.ProfileCreated -= HandleProfileCreated;
                }

                frame.RightSidePanelExpanded = false;
            }
        }
        
        /// <summary>
        /// Same teardown as unchecking the button, but with no button state involved.
        /// </summary>
        public void HideSidePanel()
        {
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (frame == null || frame.ActiveFov == null || frame.RightSidePanel == null)
                return;
            
            ImageConditioningParamsPanel sidePanel = frame.RightSidePanel[ImageConditioningTag] as ImageConditioningParamsPanel;
            if (sidePanel != null)
            {
                sidePanel.Preview = false;
            }

            LineProfileTool profiler = GetProfiler(frame.Viewer);
            if (profiler != null)
            {
                profiler.ProfileCreated -= HandleProfileCreated;
            }
            frame.RightSidePanelExpanded = false;
        }

        /// <summary>
        /// Drops the cached ROI, row-wise copy and output. m_OldOperation is left as it is.
        /// </summary>
        public void Reset()
        {
            m_regionFilter = Rectangle.Empty;
            svRegionInput = null;
            icOutput = null;
            m_OldFilterSize = -1;
        }

        private void HandleProfileCreated(object sender, EventArgs e)
        {
            // The sender must be a LineProfileTool; the cast throws for any other sender.
            LineProfileTool profiler = (LineProfileTool)sender;

            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (frame == null ||
                frame.RightSidePanelExpanded == false ||
                frame.RightSidePanel.SelectedTabName != ImageConditioningTag)
            {
                // Once the tab is collapsed or another tab is selected, the handler unsubscribes
                // itself and does nothing more.
                profiler.ProfileCreated -= HandleProfileCreated;
                return;
            }
            
            ImageConditioningParamsPanel sidePanel = frame.RightSidePanel[ImageConditioningTag] as ImageConditioningParamsPanel;
            if (sidePanel != null && sidePanel.Preview == true)
            {
                //do the default profiling
                profiler.UpdateProfiles();
                
                //reset
                m_regionFilter = Rectangle.Empty;
                Rectangle roiSelection = Rectangle.Empty;
                
                if (profiler.Overlay != null && !profiler.Overlay.IsDisposed)
                {
                    RectangleF bounds = profiler.Overlay.GetBounds();
                    if (!DrawUtil.IsNaRect(bounds))
                    {
                        roiSelection = DrawUtil.Round(bounds, Rounding.Default);
                    }

                    if (!roiSelection.IsEmpty)
                    {
                        // Caps the filter size at the ROI's shorter side; a 120x40 ROI allows at
                        // most 40.
                        int minValue = Math.Min(roiSelection.Width, roiSelection.Height);
                        sidePanel.MaxFilterSize = minValue;
                    }
                }
                // Reruns the preview through the same path as toggling the checkbox; this is a
                // no-op inside that handler when preview is off.
                previewCheckBox_CheckedChanged(sidePanel, null);
            }
            // Refreshes pixels while the tab is active, even when preview is off.
            frame.Viewer.RefreshPixels();
           
        }

        private void HandleProfileCleared(object sender, EventArgs e)
        {
            LineProfileTool profiler = (LineProfileTool)sender;

            // Same self-unsubscribe rule as HandleProfileCreated.
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (frame == null ||
                frame.RightSidePanelExpanded == false ||
                frame.RightSidePanel.SelectedTabName != ImageConditioningTag)
            {
                profiler.ProfileCleared -= HandleProfileCleared;
                return;
            }
            
            // With the profile gone, the viewer goes back to showing the plain channel.
            frame.Viewer.ImageSubstitutionTag = null;
        }

        /// <summary>
        /// Initialises the panel hosted in a plain Panel with the active channel's input and output
        /// images. Does nothing if there is no active channel, no such panel, or no input image.
        /// </summary>
        protected void updateSidePanel(FieldViewer viewer, Panel panel)
        {
            int channelIndex = viewer.ActiveChannelIndex;
            if (channelIndex < 0)
                return;

            int maskIndex = -1;

            //get side panel
            ImageConditioningParamsPanel panelToUpdate = null;

            int keyIndex;
            for (keyIndex = 0; keyIndex < panel.Controls.Count; keyIndex++)
            {
                //search in panel's controls to find the image conditioning param panel
                if (panel.Controls[keyIndex].GetType() == typeof(ImageConditioningParamsPanel))
                {
                    panelToUpdate = (ImageConditioningParamsPanel)panel.Controls[keyIndex];
                    break;
                }
            }

            if (panelToUpdate == null)
            {
                return;
            }

            Image input = viewer.ActiveFov.GetChannelMaskTagObject(channelIndex, maskIndex, ImageConditioningInputTag) as Image;
            if (input == null)
                input = viewer.ActiveFov.GetChannel(channelIndex);

            if (input == null)
                return;

            Image icOutput = viewer.ActiveFov.GetChannelMaskTagObject(channelIndex, maskIndex, ImageConditioningOutputTag) as Image;
            // With no output tag yet, a new Image with the input's location, extent, units and
            // image type is handed to the panel. It is not stored on the field.
            if (icOutput == null)
                icOutput = new Image(null, input.IsFixedZ, input.IsFixedZ, input.Location, input.Extent, input.Units, 8, input.ImageType);

            // The panel's Init runs between BeginUpdate and EndUpdate on the viewer.
            viewer.BeginUpdate();
            panelToUpdate.Init(input, icOutput, viewer);
            panelToUpdate.Visible = true;
            viewer.EndUpdate();
        }

        /// <summary>
        /// Overload for the frame's right-side panel. It does the same lookups as above but passes
        /// no viewer to Init and brackets the update on the frame.
        /// </summary>
        protected void updateSidePanel(RecognitionFrame frame)
        {
            int channelIndex = frame.Viewer.ActiveChannelIndex;
            if (channelIndex < 0 || frame.RightSidePanel == null)
                return;

            int maskIndex = -1;

            //get side panel
            ImageConditioningParamsPanel panelToUpdate = frame.RightSidePanel[ImageConditioningTag] as ImageConditioningParamsPanel;
            if (panelToUpdate == null)
                return;

            Image input = frame.ActiveFov.GetChannelMaskTagObject(channelIndex, maskIndex, ImageConditioningInputTag) as Image;
            if (input == null)
                input = frame.ActiveFov.GetChannel(channelIndex);

            if (input == null)
                return;

            Image icOutput = frame.ActiveFov.GetChannelMaskTagObject(channelIndex, maskIndex, ImageConditioningOutputTag) as Image;
            if (icOutput == null)
                icOutput = new Image(null, input.IsFixedZ, input.IsFixedZ, input.Location, input.Extent, input.Units, 8, input.ImageType);

            frame.BeginUpdate();
            panelToUpdate.Init(input, icOutput);
            panelToUpdate.Visible = true;
            frame.EndUpdate();
        }
        #endregion

        #region image conditioning main op

        /// <summary>
        /// Applies the panel's op to every depth/span block of every field in the viewer's list,
        /// for the active channel. Input and output come from the tags, with fallbacks. Returns at
        /// the first field whose images cannot be found or prepared, leaving later fields
        /// untouched.
        /// </summary>
        public void ApplyOp(FieldViewer viewer, ImageConditioningParamsPanel panel)
        {
            if (panel == null)
                return;

            ImageConditioningParamsPanel sidePanel = panel;
            // The panel's OutputImage must already exist, meaning updateSidePanel has initialised
            // the panel.
            if (sidePanel.OutputImage == null)
            {
                Msg.Error("Internal error.");
                return;
            }
            
            int channelIndex = viewer.ActiveChannelIndex;
            int maskIndex = -1;
            foreach (Field field in viewer.FList.Fields)
            {
                Image input = field.GetChannelMaskTagObject(channelIndex, maskIndex, ImageConditioningInputTag) as Image;
                if (input == null) {
                    input = ImagingUtility.GetChannel(field, channelIndex);
                }

                Image output = field.GetChannelMaskTagObject(channelIndex, maskIndex, ImageConditioningOutputTag) as Image;
                if (output == null)
                {
                    // A missing output is prepared from the input and tagged onto the field, so
                    // later runs and GetModuleOutput find it.
                    FENDEVOManagedInterface.PrepOutput(input, ref output);
                    if (output == null)
                    {
                        Msg.Error("Failed to get image-conditioning output image.");
                        return;
                    }
                    field.SetChannelMaskTagObject(channelIndex, maskIndex, ImageConditioningOutputTag, output, false);
                }

                if (input == null || output == null)
                {
                    Msg.Error("Internal error.");
                    return;
                }

                //for each block (each F, T)
                for (int blockDepthIndex = 0; blockDepthIndex < field.BaseDepth; ++blockDepthIndex) {
                    for (int blockSpanIndex = 0; blockSpanIndex < field.BaseSpan; ++blockSpanIndex) {
                        using (SVRowWiseImage svProcInput = FENDEVOManagedInterface.ConvertToSVRowWiseImage(input, blockDepthIndex, blockSpanIndex))
                        {
                            // The output is also converted to row-wise form, and the op writes
                            // into that buffer before it is converted back into the same block.
                            using (SVRowWiseImage svProcOutput = FENDEVOManagedInterface.ConvertToSVRowWiseImage(output, blockDepthIndex, blockSpanIndex))
                            {
                                applyOpToRegion(sidePanel.SelectedOperation, sidePanel.FilterSize, svProcInput, svProcOutput);
                                FENDEVOManagedInterface.ConvertFromSVRowWiseImage(svProcOutput, output, blockDepthIndex, blockSpanIndex);
                            }
                        }
                    }
                }

                // The substitution tag is set after each field; the state after the last field is
                // what the viewer keeps.
                if (sidePanel.Preview)
                {
                    viewer.ImageSubstitutionTag = ImageConditioningOutputTag;
                }
                else
                {
                    viewer.ImageSubstitutionTag = null;
                }
            }
        }

        /// <summary>
        /// Applies the panel's op to the current Z/T block of the frame's active field only. It
        /// also copies the result into the panel's OutputImage and redraws the panel's output
        /// bitmap from it.
        /// </summary>
        public void ApplyOp(RecognitionFrame frame)
        {
            if (frame.RightSidePanel == null)
                return;
            
            ImageConditioningParamsPanel sidePanel = frame.RightSidePanel[ImageConditioningTag] as ImageConditioningParamsPanel;
            if (sidePanel == null)
                return;

            if (sidePanel.OutputImage == null)
            {
                Msg.Error("Internal error.");
                return;
            }

            int channelIndex = frame.Viewer.ActiveChannelIndex;
            int maskIndex = -1;

            // Same lookup as the preview path: input tag first, then the raw channel.
            Image input = frame.ActiveFov.GetChannelMaskTagObject(channelIndex, maskIndex, ImageConditioningInputTag) as Image;
            if (input == null)
            {
                input = frame.ActiveFov.GetChannel(channelIndex);
            }

            Image output = frame.ActiveFov.GetChannelMaskTagObject(channelIndex, maskIndex, ImageConditioningOutputTag) as Image;
            // A missing output is prepared from the input and tagged on the field before any block
            // is written.
            if (output == null)
            {
                FENDEVOManagedInterface.PrepOutput(input, ref output);
                if (output == null)
                {
                    Msg.Error("Failed to get image-conditioning output image.");
                    return;
                }
                frame.ActiveFov.SetChannelMaskTagObject(channelIndex, maskIndex, ImageConditioningOutputTag, output, false);
            }

            if (input == null || output == null)
            {
                Msg.Error("Internal error.");
                return;
            }

            int depthIndex = frame.Z;
            int spanIndex = frame.T;
            using (SVRowWiseImage svProcInput = FENDEVOManagedInterface.ConvertToSVRowWiseImage(input, depthIndex, spanIndex))
            {
                using (SVRowWiseImage svProcOutput = FENDEVOManagedInterface.ConvertToSVRowWiseImage(output, depthIndex, spanIndex))
                {
                    applyOpToRegion(sidePanel.SelectedOperation, sidePanel.FilterSize, svProcInput, svProcOutput);
                    FENDEVOManagedInterface.ConvertFromSVRowWiseImage(svProcOutput, output, depthIndex, spanIndex);
                    // The same result is written both to the field's output tag and to the panel's
                    // own OutputImage, so the two stay in step for this block.
                    FENDEVOManagedInterface.ConvertFromSVRowWiseImage(svProcOutput, sidePanel.OutputImage, depthIndex, spanIndex);
                }
            }
            // OnMissing.ReturnBlank makes absent pixels render as zero instead of failing the bitmap
            // conversion.
            sidePanel.OutputPanel.Image = ImageVis.ToBitmap(sidePanel.OutputImage, depthIndex, spanIndex, OnMissing.ReturnBlank);

            if (sidePanel.Preview)
            {
                frame.Viewer.ImageSubstitutionTag = ImageConditioningOutputTag;
            }
            else
            {
                frame.Viewer.ImageSubstitutionTag = null;
            }
        }

        /// <summary>
        /// Runs when the panel's execute action fires, using the RecognitionFrame that hosts the
        /// panel; a panel in any other form is ignored.
        /// </summary>
        private void sidePanel_OpExecuted(object sender, EventArgs e)
        {
            ImageConditioningParamsPanel panel = sender as ImageConditioningParamsPanel;
            if (panel == null)
                return;

            RecognitionFrame mainFrame = panel.FindForm() as RecognitionFrame;
            if (mainFrame == null)
                return;

            ApplyOp(mainFrame);
        }

        #endregion

        #region image conditioning channel drag and drop

        /// <summary>
        /// Shows the copy cursor when an image input pin is dragged onto the channel tabs while image conditioning is active
        /// </summary>
        private void HandleChannelTabStripDragEnter(object sender, DragEventArgs e)
        {
            // Only reacts while the image conditioning tab is expanded and selected.
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (frame == null ||
                frame.RightSidePanelExpanded == false ||
                frame.RightSidePanel.SelectedTabName != ImageConditioningTag)
                return;

            // Drag data must carry an OperatorPin under "op param" that is an input of type Image;
            // anything else leaves the drop effect unchanged.
            OperatorPin inputPin = e.Data.GetData("op param") as OperatorPin;

            if (inputPin == null)
                return;

            if (!inputPin.IsInput || !inputPin.Type.Equals(typeof(Image)))
                return;

            //show copy cursor
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// The drop adds the panel's conditioned image as a new channel and selects its tab; the
        /// dragged data is not read here.
        /// </summary>
        private void HandleChannelTabStripDragDrop(object sender, DragEventArgs e)
        {
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

            if (frame == null || 
                frame.RightSidePanelExpanded == false ||
                frame.RightSidePanel.SelectedTabName != ImageConditioningTag)
                return;

            AddICImageToFOV(frame, true);
        }

        /// <summary>
        /// Adds a clone of the panel's OutputImage to the active field as a new, derived channel.
        /// Returns false when there is no right-side panel, no params panel, or no output image.
        /// </summary>
        public bool AddICImageToFOV(RecognitionFrame frame, bool selectNewTab)
        {
            if (frame.RightSidePanel == null)
                return false;

            ImageConditioningParamsPanel sidePanel = frame.RightSidePanel[ImageConditioningTag] as ImageConditioningParamsPanel;
            if (sidePanel == null)
                return false;

            FieldViewer viewer = frame.Viewer;
            int channelIndex = viewer.ActiveChannelIndex;
            RecognitionChannelSubRecipe recipe = null;
            if (CoreModule.InLearnMode)
            {
                recipe = SVRecognition.Instance.SelectRecognitionChannelSubRecipe<RecognitionRecipe>(viewer, true);
            }

            Image baseImage = viewer.ActiveFov.GetChannel(channelIndex);
            Image conditionedImage = sidePanel.OutputImage;
            if (conditionedImage == null)
                return false;
                
            // A clone is added, so later previews that change the panel's output do not change the
            // new channel.
            conditionedImage = conditionedImage.Clone(false, true);
            if (baseImage != null && !String.IsNullOrEmpty(baseImage.Name))
            {
                // The name comes from the base channel's name, for example "Red" becomes "Red_IC".
                // Without a name the index is used, for example channel 2 becomes "Channel2_IC".
                conditionedImage.Name = string.Format("{0}_IC", baseImage.Name);
            }
            else
            {
                conditionedImage.Name = string.Format("Channel{0}_IC", channelIndex);
            }

            conditionedImage.Tags["Derived"] = Boolean.TrueString;

            ((TransientModelManager)MainGUI.ObjectManager.Instance).BeginObjectsRegistered();
            // Object registration is bracketed, with EndObjectsRegistered in the finally block so
            // it runs even if adding the channel throws.
            try
            {
                // Starts as the current channel count and is passed by ref, so AddChannel can
                // report the index the new channel received.
                int channelAdded = viewer.ActiveFov.Channels.Count;
                //add a new channel to an extension of field (fov)
                viewer.AddChannel(conditionedImage, -1, ref channelAdded, selectNewTab, "");
                //put max pixel values/bit depth down the chain
                viewer.ActiveFov.SetCombinedChannelMemberStatus(channelAdded, true);
            }
            finally
            {
                ((TransientModelManager)MainGUI.ObjectManager.Instance).EndObjectsRegistered(false);
            }

            return true;
        }
        #endregion

        #region image conditioning step execution

        /// <summary>
        /// Runs a recipe's op on one field and channel/mask for each non-empty block in the allowed
        /// Z/T range. It reads the recipe's input tag, or the channel without context, and writes
        /// the recipe's output tag, preparing and tagging that output if needed. Returns false when
        /// the field or recipe is null or no input/output can be obtained.
        /// </summary>
        protected bool applyImageConditioning(Field field, int channelIndex, int maskIndex, ImageConditioningRecipe recipe, ZTRange recipeTRange)
        {
            if (field == null || recipe == null)
                return false;

            Image input = field.GetChannelMaskTagObject(channelIndex, maskIndex, recipe.InputTag) as Image;
            if (input == null)
            {
                //default is the channel without context
                input = field.GetChannel(channelIndex, false);
            }

            if (input == null)
            {
                Msg.Error("Failed to get image-conditioning input image.");
                return false;
            }

            Image output = field.GetChannelMaskTagObject(channelIndex, maskIndex, recipe.OutputTag) as Image;
            if (output == null)
            {
                FENDEVOManagedInterface.PrepOutput(input, ref output);
                if (output == null)  //still
                {
                    Msg.Error("Failed to get image-conditioning output image.");
                    return false;
                }
                field.SetChannelMaskTagObject(channelIndex, maskIndex, recipe.OutputTag, output, false);
            }

            // Default range is all depth and span blocks, one step at a time.
            int fromDepthIndex = 0;
            int toDepthIndex = field.BaseDepth - 1;
            int depthInterval = 1;

            int fromSpanIndex = 0;
            int toSpanIndex = field.BaseSpan - 1;
            int spanInterval = 1;

            if (recipeTRange != null)
            {
                // Finite ranges are clipped to the field and bring their own step. Example:
                // BaseDepth 5 with Z from 1 to 10 at interval 2 gives depths 1 and 3.
                if (!recipeTRange.Z.IsInfinite)
                {
                    fromDepthIndex = Math.Max(fromDepthIndex, recipeTRange.Z.Min);
                    toDepthIndex = Math.Min(toDepthIndex, recipeTRange.Z.Max);
                    depthInterval = recipeTRange.Z.Interval;
                }

                if (!recipeTRange.T.IsInfinite)
                {
                    fromSpanIndex = Math.Max(fromSpanIndex, recipeTRange.T.Min);
                    toSpanIndex = Math.Min(toSpanIndex, recipeTRange.T.Max);
                    spanInterval = recipeTRange.T.Interval;
                }
            }

            RecognitionChannelSubRecipe channelRecipe = recipe.ParentRecipe as RecognitionChannelSubRecipe;
            if (channelRecipe != null && channelRecipe.SingleFrameOffset != null)
            {
                // With a single-frame offset on the parent channel recipe, the input is marked
                // fixed in T and only the one span index mapped from the range is processed.
                input.IsFixedT = true;
                //select just one frame (defined by the start of the t-range)
                int singleSpanIndex = (int)channelRecipe.SingleFrameOffset.Map(fromSpanIndex, toSpanIndex, 0);
                fromSpanIndex = toSpanIndex = singleSpanIndex;
            }
            else
            {
                input.IsFixedT = false;
            }

            for (int depthIndex = fromDepthIndex; depthIndex <= toDepthIndex; depthIndex += depthInterval)
            {
                for (int spanIndex = fromSpanIndex; spanIndex <= toSpanIndex; spanIndex += spanInterval)
                {
                    // Empty input blocks are skipped, leaving the output block as it was.
                    if (input.IsEmptyBlock(depthIndex, spanIndex))
                        continue;

                    using (SVRowWiseImage procInput = FENDEVOManagedInterface.ConvertToSVRowWiseImage(input, depthIndex, spanIndex))
                    {
                        // Each block gets a fresh row-wise buffer sized to the output's width,
                        // height and precision; the using blocks dispose both buffers per block.
                        using (SVRowWiseImage procOutput = new SVRowWiseImage(output.Width, output.Height, output.Precision)) {

                            // The recipe's filter size is cast to int to fit the op's parameter.
                            applyOpToRegion(recipe.Operation, (int)recipe.FilterSize, procInput, procOutput);
                            FENDEVOManagedInterface.ConvertFromSVRowWiseImage(procOutput, output, depthIndex, spanIndex);
                        } 
                        
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the recipe on each field under a job with one step per field. Null fields are
        /// skipped without advancing, and the loop stops at the first failing field and returns
        /// false. An empty array returns true.
        /// </summary>
        public bool ApplyRecipe(Field[] fields, int channelIndex, int maskIndex, ImageConditioningRecipe recipe, ZTRange recipeTRange, IJobController controller)
        {
            using (IJob job = controller.StartJob(fields.Length, "Image conditioning..."))
            {
                bool succeeded = true;
                foreach (Field field in fields)
                {
                    if (field == null)
                        continue;

                    if (!applyImageConditioning(field, channelIndex, maskIndex, recipe, recipeTRange))
                    {
                        succeeded = false;
                        break;
                    }

                    job.Advance();
                }

                return succeeded;
            }
        }
        #endregion
    }
}
