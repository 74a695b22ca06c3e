/*
 * Lets a user preview and apply a pattern-enhancement filter (bright, dark, texture or contrast)
 * to the active channel of a field, and replays a saved recipe over many fields in batch. In the
 * interactive path, ShowPanel or ShowSidePanel finds or creates a parameters panel and wires its
 * events; updateSidePanel gives the panel its input and output images; panel events reach
 * sidePanel_OpExecuted (or ApplyOp). That path finds the images through the field's channel-mask
 * tags, builds the region mask once and caches it in svMaskImage, runs applyOpToRegion on the
 * current Z/T plane, and in learn mode copies the operation and learned kernel sizes into
 * currentRecipe. In the batch path, ApplyRecipe calls applyPatternEnhancement per field, which
 * loops over the Z and T range and applies the recipe's stored kernel sizes with no mask. Other
 * modules share the input and output images as objects tagged on the field.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Properties;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVEnhancement.Controls;
using AlgInterface_m;
using ValbeVio.SVRecognition.Recipes;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Utility;
using ValbeVio.RalnoTec;
using ValbeVio.RalnoTec.Controls;
using FENDEVO;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVRecognition.PatternEnhancement
{
    [Module("Pattern-Enhancement", TopLevel = false)]
    public class PatternEnhancement : SVModule
    {
        #region Constructor

        /// <summary>
        /// Stores the new object in the static field, so Instance returns the most recently
        /// constructed module.
        /// </summary>
        public PatternEnhancement()
        {
            instance = this;
        }

        #endregion

        #region Variables

        /// <summary>
        /// Hides the base class logger with one named for this module; every error in this class is
        /// reported through it.
        /// </summary>
        internal static new LogMessenger Msg = new LogMessenger("PatternEnhancement");
        protected static PatternEnhancement instance = null;
        /// <summary>
        /// Mask of the active pattern regions, sized to the input image and drawn on the first
        /// operation that finds it null. It is then reused by later runs until one of the region
        /// handlers resets it to null. The preview handler also treats a non-null mask as proof
        /// that regions exist.
        /// </summary>
        private SVRowWiseImage svMaskImage = null;
        private Rectangle region = Rectangle.Empty;

        /// <summary>
        /// Key of this module's panel in the recognition frame's right side panel, and the tab name
        /// that the drag handlers compare against.
        /// </summary>
        public static readonly string PatternEnhancementTag = "PatternEnhancement";
        /// <summary>
        /// Tag for an input image set per channel and mask; when nothing is stored under it, the
        /// raw channel image is used instead.
        /// </summary>
        public static readonly string PatternEnhancementInputTag = "PatternEnhancementInput";
        /// <summary>
        /// Tag for the enhanced output image on the field; it is also the key of the viewer's image
        /// substitution while preview is on.
        /// </summary>
        public static readonly string PatternEnhancementOutputTag = "PatternEnhancementOutput";
        /// <summary>
        /// Filled only in learn mode, each time an operation runs, and created lazily on the first
        /// such run.
        /// </summary>
        public PatternEnhancementRecipe currentRecipe = null;
        #endregion

        #region Properties

        public static PatternEnhancement Instance
        {
            get { return instance; }
        }

        public override string TreeViewIconsName
        {
            get { return "Brown"; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Stores the image under the input tag, so later interactive runs and recipe replays for
        /// that channel and mask use it in place of the raw channel.
        /// </summary>
        public static void SetModuleInput(Field field, int channelIndex, int maskIndex, Image input)
        {
            ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, PatternEnhancementInputTag, input, true);
        }

        /// <summary>
        /// Returns null when nothing is stored under the output tag or the stored object is not an
        /// Image.
        /// </summary>
        public static Image GetModuleOutput(Field field, int channelIndex, int maskIndex)
        {
            return ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, PatternEnhancementOutputTag) as Image;
        }

        #endregion
        /// <summary>
        /// Set while the preview handler unchecks the box itself, so the PreviewStateChanged event
        /// that this raises is ignored instead of rerunning the handler.
        /// </summary>
        protected bool updating = false;
        /// <summary>
        /// Event Handler for the side-panel's preview check box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void previewCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (updating) return;

            PatternEnhancementParamsPanel sidePanel = sender as PatternEnhancementParamsPanel;
            if (sidePanel == null)
                return;

            IViewerForm viewerFrame = MainForm.Instance.ActiveMdiChild as IViewerForm;
            if (viewerFrame == null)
                return;

            FieldViewer viewer = viewerFrame.Viewer;

            if (sidePanel.Preview)
            {
                // Preview needs either a cached mask or at least one active region; otherwise the
                // box is unchecked again, with the guard set, and nothing is shown.
                if (svMaskImage == null && !SVRecognition.HasActiveRegions(viewer))
                {                    
                    Msg.Error("Please define at least one pattern region.");                    
                    updating = true;
                    sidePanel.Preview = false;
                    updating = false;
                    return;
                }

                // Preview is already true here, so this reaches sidePanel_OpExecuted and computes
                // the output before the viewer is told to display it.
                sidePanel_FilterSizeValueChanged(sidePanel, null);

                // Makes the viewer display the image under the output tag for the active channel,
                // with the default mask -1, in place of the channel itself.
                viewer.ImageSubstitution = new KeyValuePair<string, ChannelMaskPair>(
                    PatternEnhancementOutputTag,
                    new ChannelMaskPair(viewer.ActiveChannelIndex, -1));

            }
            else
                viewer.ImageSubstitutionTag = null;
        }

        /// <summary>
        /// Reruns the operation on a filter size change only while preview is on, so the output is
        /// recomputed only when it is being shown.
        /// </summary>
        private void sidePanel_FilterSizeValueChanged(object sender, EventArgs e)
        {
            PatternEnhancementParamsPanel sidePanel = sender as PatternEnhancementParamsPanel;
            if (sidePanel == null)
                return;

            if (!sidePanel.Preview) return;

            sidePanel_OpExecuted(sender, e);
        }

        /// <summary>
        /// With a mask, a learning step first derives both kernel sizes from the mask and filter
        /// size and writes them into the ref arguments. With a null mask the caller's kernel sizes
        /// are used as given. The chosen operation then writes into outputRegion. Returns false
        /// when learning fails or the operation is not one of the four handled cases.
        /// </summary>
        private bool applyOpToRegion(PatternEnhancementOperation op, float filterSize, SVRowWiseImage inputRegion, SVRowWiseImage maskImage, SVRowWiseImage outputRegion, ref int horzKernelSize, ref int vertKernelSize)
        {
            if (maskImage != null && !SVCellAlgInterfaceWrapper.applyGenericPatternEnhancement(maskImage, ref horzKernelSize, ref vertKernelSize, filterSize))
            {
                Msg.Error("Failed to perform pattern-enhancement learning step.");
                return false;
            }

            Console.WriteLine("PE >>> Kernel AFTER >> H: " + horzKernelSize + " V: " + vertKernelSize);

            switch (op)
            {
                case PatternEnhancementOperation.Bright:
                    SVCellAlgInterfaceWrapper.applyEnhanceBrightRegion(inputRegion, outputRegion, horzKernelSize, vertKernelSize);
                    break;
                case PatternEnhancementOperation.Dark:
                    SVCellAlgInterfaceWrapper.applyEnhanceDarkRegion(inputRegion, outputRegion, horzKernelSize, vertKernelSize);
                    break;
                case PatternEnhancementOperation.Texture:
                    SVCellAlgInterfaceWrapper.applyEnhanceTextureRegion(inputRegion, outputRegion, horzKernelSize, vertKernelSize);
                    break;
                case PatternEnhancementOperation.Contrast:
                    SVCellAlgInterfaceWrapper.applyEnhanceContrastRegion(inputRegion, outputRegion, horzKernelSize, vertKernelSize);
                    break;
                // An unhandled operation leaves outputRegion as it was.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the panel by exact type, so a subclass would not match. It creates and wires the
        /// panel only when none is found, so the three event handlers are attached once per host
        /// panel. It then refreshes the panel's images.
        /// </summary>
        public void ShowPanel(FieldViewer viewer, System.Windows.Forms.Panel panel)
        {
            PatternEnhancementParamsPanel container = null;

            for (int i = 0; i < panel.Controls.Count; ++i)
            {
                if (panel.Controls[i].GetType() == typeof(PatternEnhancementParamsPanel))
                {
                    container = (PatternEnhancementParamsPanel)panel.Controls[i];
                    break;
                }
            }

            if (container == null)
            {
                container = new PatternEnhancementParamsPanel();
                container.ViewMode = FendevoOpParamsPanel.OpViewMode.Modeling;
                container.Dock = System.Windows.Forms.DockStyle.Fill;

                container.OpExecuted += sidePanel_OpExecuted;
                container.FilterSizeValueChanged += sidePanel_FilterSizeValueChanged;
                container.PreviewStateChanged += previewCheckBox_CheckedChanged;

                container.BringToFront();
                panel.Controls.Add(container);
            }

            updateSidePanel(viewer, panel);          
        }

        /// <summary>
        /// Same find-or-create pattern as ShowPanel, but the panel is stored in the recognition
        /// frame's right side panel under the module tag. The channel-tab drag handlers are
        /// attached in the same branch, so they are also attached only once per frame.
        /// </summary>
        public void ShowSidePanel()
        {
            RecognitionFrame recipeFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (recipeFrame == null || recipeFrame.ActiveFov == null || recipeFrame.RightSidePanel == null)
                return;

            PatternEnhancementParamsPanel sidePanel = recipeFrame.RightSidePanel[PatternEnhancementTag] as PatternEnhancementParamsPanel;
            if (sidePanel == null)
            {
                sidePanel = new PatternEnhancementParamsPanel();
                sidePanel.ViewMode = FendevoOpParamsPanel.OpViewMode.Modeling;
                sidePanel.Dock = System.Windows.Forms.DockStyle.Fill;
                sidePanel.OpExecuted += sidePanel_OpExecuted;
                sidePanel.FilterSizeValueChanged += sidePanel_FilterSizeValueChanged;
                sidePanel.PreviewStateChanged += previewCheckBox_CheckedChanged;

                recipeFrame.RightSidePanel[PatternEnhancementTag] = sidePanel;

                recipeFrame.Viewer.ChanTabs.DragEnter += this.HandlePrimaryTabStripDragEnter;
                recipeFrame.Viewer.ChanTabs.DragDrop += this.HandlePrimaryTabStripDragDrop;

            }

            // The tab is selected after the refresh; the drag handlers accept drops only while
            // this tab is selected and the side panel is expanded.
            this.updateSidePanel(recipeFrame);
            recipeFrame.RightSidePanelExpanded = true;
            recipeFrame.RightSidePanel.SelectedTabName = PatternEnhancementTag;
        }

        /// <summary>
        /// Handles the toolbar button. Checked shows the side panel; unchecked sets the panel's
        /// Preview to false, if the panel exists, and collapses the side panel.
        /// </summary>
        public void OnPatternEnhancement(BaseItem item)
        {
            ButtonItem clickedItem = item as ButtonItem;
            if (clickedItem == null)
                return;

            RecognitionFrame recipeFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (recipeFrame == null || recipeFrame.ActiveFov == null || recipeFrame.RightSidePanel == null)
                return;

            PatternEnhancementParamsPanel sidePanel = recipeFrame.RightSidePanel[PatternEnhancementTag] as PatternEnhancementParamsPanel;

            if (clickedItem.Checked)
                ShowSidePanel();
            else
            {
                if (sidePanel != null)
                    sidePanel.Preview = false;
                recipeFrame.RightSidePanelExpanded = false;
            }
        }

        /// <summary>
        /// Drops the cached mask so the next operation redraws it from the current regions.
        /// </summary>
        void HandleRegionCreated(object sender, EventArgs e)
        {
            svMaskImage = null;
        }

        /// <summary>
        /// Drops the cached mask so the next operation redraws it from the current regions.
        /// </summary>
        void HandleRegionsRemoved(object sender, EventArgs e)
        {
            svMaskImage = null;
        }

        /// <summary>
        /// Prepares the panel found in a plain host panel. The input is the tagged input image, or
        /// the raw channel when there is none. The output is the tagged output, or a new blank
        /// 8-bit image with the input's location, extent, units and type. A new output is not
        /// tagged on the field and lives only in the panel. It returns without change when there is
        /// no active channel, no panel or no input.
        /// </summary>
        protected void updateSidePanel(FieldViewer viewer, System.Windows.Forms.Panel panel)
        {
            int chanIdx = viewer.ActiveChannelIndex;
            int maskIdx = -1;   // Presently, only default mask is supported.
            if (chanIdx < 0)
                return;

            PatternEnhancementParamsPanel sidePanel = null;
            int i;
            for (i = 0; i < panel.Controls.Count; ++i)
            {
                if (panel.Controls[i].GetType() == typeof(PatternEnhancementParamsPanel))
                {
                    sidePanel = (PatternEnhancementParamsPanel)panel.Controls[i];
                    break;
                }
            }

            if (sidePanel == null)
                return;

            Image inputImage = ImagingUtility.GetChannelMaskTagObject(viewer.ActiveFov, chanIdx, maskIdx, PatternEnhancementInputTag) as Image;
            if (inputImage == null)
                inputImage = ImagingUtility.GetChannel(viewer.ActiveFov, chanIdx);

            if (inputImage == null)
                return;

           Image outputImage = ImagingUtility.GetChannelMaskTagObject(viewer.ActiveFov, chanIdx, maskIdx, PatternEnhancementOutputTag) as Image;

            if (outputImage == null)
                outputImage = new Image(null, inputImage.IsFixedZ, inputImage.IsFixedZ, inputImage.Location, inputImage.Extent, inputImage.Units, 8, inputImage.ImageType);   

            // Bracketing Init with BeginUpdate/EndUpdate groups the panel setup into one viewer
            // update.
            viewer.BeginUpdate();
            sidePanel.Init(inputImage, outputImage, viewer);            
            sidePanel.Visible = true;
            viewer.EndUpdate();
        }

        /// <summary>
        /// Same image resolution as the viewer overload, but the panel comes from the frame's right
        /// side panel under the module tag, and Init is called without a viewer.
        /// </summary>
        protected void updateSidePanel(RecognitionFrame frame)
        {
            int chanIdx = frame.Viewer.ActiveChannelIndex;
            int maskIdx = -1;   // Presently, only default mask is supported.
            if (chanIdx < 0 || frame.RightSidePanel == null)
                return;

            PatternEnhancementParamsPanel sidePanel = frame.RightSidePanel[PatternEnhancementTag] as PatternEnhancementParamsPanel;
            if (sidePanel == null)
                return;

            Image inputImage = ImagingUtility.GetChannelMaskTagObject(frame.ActiveFov, chanIdx, maskIdx, PatternEnhancementInputTag) as Image;
            if (inputImage == null)
                inputImage = ImagingUtility.GetChannel(frame.ActiveFov, chanIdx);

            if (inputImage == null)
                return;

            Image outputImage = ImagingUtility.GetChannelMaskTagObject(frame.ActiveFov, chanIdx, maskIdx, PatternEnhancementOutputTag) as Image;
            if (outputImage == null)
                outputImage = new Image(null, inputImage.IsFixedZ, inputImage.IsFixedZ, inputImage.Location, inputImage.Extent, inputImage.Units, 8, inputImage.ImageType);     

            frame.BeginUpdate();
            sidePanel.Init(inputImage, outputImage);            
            sidePanel.Visible = true;
            
            frame.EndUpdate();
        }

        /// <summary>
        /// Unlike ShowPanel, this loop does not stop at the first match, so the last
        /// PatternEnhancementParamsPanel among the controls is used.
        /// </summary>
        public void ApplyOp(FieldViewer viewer, System.Windows.Forms.Panel panel)
        {
            PatternEnhancementParamsPanel sidePanel = null;
            for (int i = 0; i < panel.Controls.Count; ++i)
            {
                if (panel.Controls[i].GetType() == typeof(PatternEnhancementParamsPanel))
                {
                    sidePanel = (PatternEnhancementParamsPanel)panel.Controls[i];
                }
            }
            if (sidePanel == null)
                return;

            // The cast to object selects the overload below instead of calling this method again.
            ApplyOp(viewer, (object)sidePanel);            
        }
        
        /// <summary>
        /// Runs the panel's operation on the given viewer's active channel, at the viewer's current
        /// Z and T; its steps match sidePanel_OpExecuted, which finds the viewer itself. The
        /// panel's OutputImage must already be set, which updateSidePanel does through Init.
        /// </summary>
        public void ApplyOp(FieldViewer viewer, object panel)
        {
            PatternEnhancementParamsPanel sidePanel = panel as PatternEnhancementParamsPanel;
            if (sidePanel == null)
                return;

            if (sidePanel.OutputImage == null)
            {
                Msg.Error("Internal error.");
                return;
            }

            int chanIdx = viewer.ActiveChannelIndex;
            int maskIdx = -1;

            Image inputImage = ImagingUtility.GetChannelMaskTagObject(viewer.ActiveFov, chanIdx, maskIdx, PatternEnhancementInputTag) as Image;
            if (inputImage == null)
                inputImage = ImagingUtility.GetChannel(viewer.ActiveFov, chanIdx);

            if (inputImage == null)
            {
                Msg.Error("Internal error: Failed to get PE input image for channel {0}.", chanIdx);
                return;
            }

            try
            {
                viewer.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                // The output image is created once from the input and stored under the output tag,
                // so later runs and GetModuleOutput reuse the same image.
                Image outputImage = ImagingUtility.GetChannelMaskTagObject(viewer.ActiveFov, chanIdx, maskIdx, PatternEnhancementOutputTag) as Image;
                if (outputImage == null)
                {
                    //Generate output image by cloning input image.                    
                    FENDEVOManagedInterface.PrepOutput(inputImage, ref outputImage);
                    if (outputImage == null)
                    {
                        Msg.Error("Failed to get pattern-enhancement output image.");
                        return;
                    }

                    ImagingUtility.SetChannelMaskTagObject(viewer.ActiveFov, chanIdx, maskIdx, PatternEnhancementOutputTag, outputImage, false);
                }

                if (inputImage == null || outputImage == null)
                {
                    Msg.Error("Internal error.");
                    return;
                }

                int z = viewer.Z;
                int t = viewer.T;

                // The mask is drawn from the active regions only when none is cached; with no
                // active regions the run stops before any image is changed.
                if (svMaskImage == null)
                {
                    RegionDrawing[] activeRegions = SVRecognition.GetActiveRegions(viewer);

                    if (activeRegions.Length == 0)
                    {
                        Msg.Error("Please define at least one pattern region.");
                        return;
                    }

                    svMaskImage = new SVRowWiseImage(inputImage.Width, inputImage.Height, inputImage.Precision);
                    SVRecognition.DrawRegions(activeRegions, svMaskImage, false);
                }

                // Both sizes start at 0; because a mask is always passed here, the learning step
                // replaces them.
                int horzKernelSize = 0;
                int vertKernelSize = 0;
                // Only the plane at the viewer's Z and T is converted and enhanced. The result is
                // copied both into the field's tagged output and into the panel's own output
                // image.
                using (SVRowWiseImage inputRegion = FENDEVOManagedInterface.ConvertToSVRowWiseImage(inputImage, z, t))
                {
                    using (SVRowWiseImage outputRegion = FENDEVOManagedInterface.ConvertToSVRowWiseImage(outputImage, z, t))
                    {
                        applyOpToRegion(sidePanel.SelectedOperation, sidePanel.FilterSize, inputRegion, svMaskImage, outputRegion, ref horzKernelSize, ref vertKernelSize);
                        FENDEVOManagedInterface.ConvertFromSVRowWiseImage(outputRegion, outputImage, z, t);
                        FENDEVOManagedInterface.ConvertFromSVRowWiseImage(outputRegion, sidePanel.OutputImage, z, t);
                    } 
                }

                // The substitution is kept in step with the preview box after every run: on shows
                // the output, off clears it.
                if (sidePanel.Preview)
                    viewer.ImageSubstitution = new KeyValuePair<string, ChannelMaskPair>(PatternEnhancementOutputTag, new ChannelMaskPair(chanIdx, -1));
                else
                    viewer.ImageSubstitutionTag = null;

                // Records the learned kernel sizes with the operation and filter size, so a recipe
                // replay can apply them without a mask.
                if (CoreModule.InLearnMode)
                {
                    if (currentRecipe == null)
                        currentRecipe = new PatternEnhancementRecipe();
                    currentRecipe.Operation = sidePanel.SelectedOperation;
                    currentRecipe.FilterSize = sidePanel.FilterSize;
                    currentRecipe.HorzKernelSize = horzKernelSize;
                    currentRecipe.VertKernelSize = vertKernelSize;
                }
            }
            finally
            {
                // Restores the cursor on every exit, including the early returns inside the try
                // block.
                viewer.Cursor = System.Windows.Forms.Cursors.Default;
            }            
        }

        /// <summary>
        /// Handles the panel's OpExecuted event; it also runs through the filter size and preview
        /// handlers. It takes the viewer from the active MDI child, then follows the same steps as
        /// ApplyOp(FieldViewer, object). A change to one of the two bodies usually belongs in the
        /// other as well.
        /// </summary>
        public void sidePanel_OpExecuted(object sender, EventArgs e)
        {
            PatternEnhancementParamsPanel sidePanel = sender as PatternEnhancementParamsPanel;
            if (sidePanel == null)
                return;

            IViewerForm viewerFrame = MainForm.Instance.ActiveMdiChild as IViewerForm;
            if (viewerFrame == null)
                return;

            FieldViewer viewer = viewerFrame.Viewer;

            if (sidePanel.OutputImage == null)
            {
                Msg.Error("Internal error.");
                return;
            }

            int chanIdx = viewer.ActiveChannelIndex;
            int maskIdx = -1;  // Presently, only default mask is supported.

            Image inputImage = ImagingUtility.GetChannelMaskTagObject(viewer.ActiveFov, chanIdx, maskIdx, PatternEnhancementInputTag) as Image;
            if (inputImage == null)
                inputImage = ImagingUtility.GetChannel(viewer.ActiveFov, chanIdx);

            if (inputImage == null)
            {
                Msg.Error("Internal error: Failed to get PE input image for channel {0}.", chanIdx);
                return;
            }

            try
            {
                viewer.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                Image outputImage = ImagingUtility.GetChannelMaskTagObject(viewer.ActiveFov, chanIdx, maskIdx, PatternEnhancementOutputTag) as Image;
                if (outputImage == null)
                {
                    //Generate output image by cloning input image.                    
                    FENDEVOManagedInterface.PrepOutput(inputImage, ref outputImage);
                    if (outputImage == null)
                    {
                        Msg.Error("Failed to get pattern-enhancement output image.");
                        return;
                    }

                    ImagingUtility.SetChannelMaskTagObject(viewer.ActiveFov, chanIdx, maskIdx, PatternEnhancementOutputTag, outputImage, false);
                }

                if (inputImage == null || outputImage == null)
                {
                    Msg.Error("Internal error.");
                    return;
                }

                int z = viewer.Z;
                int t = viewer.T;

                if (svMaskImage == null)
                {
                    RegionDrawing[] activeRegions = SVRecognition.GetActiveRegions(viewer);

                    if (activeRegions.Length == 0)
                    {
                        Msg.Error("Please define at least one pattern region.");
                        return;
                    }

                    svMaskImage = new SVRowWiseImage(inputImage.Width, inputImage.Height, inputImage.Precision);
                    SVRecognition.DrawRegions(activeRegions, svMaskImage, false);
                }

                int horzKernelSize = 0;
                int vertKernelSize = 0;
                using (SVRowWiseImage inputRegion = FENDEVOManagedInterface.ConvertToSVRowWiseImage(inputImage, z, t))
                {
                    using (SVRowWiseImage outputRegion = FENDEVOManagedInterface.ConvertToSVRowWiseImage(outputImage, z, t))
                    {
                        applyOpToRegion(sidePanel.SelectedOperation, sidePanel.FilterSize, inputRegion, svMaskImage, outputRegion, ref horzKernelSize, ref vertKernelSize);
                        FENDEVOManagedInterface.ConvertFromSVRowWiseImage(outputRegion, outputImage, z, t);
                        FENDEVOManagedInterface.ConvertFromSVRowWiseImage(outputRegion, sidePanel.OutputImage, z, t);
                    } 
                }

                if (sidePanel.Preview)
                    viewer.ImageSubstitution = new KeyValuePair<string, ChannelMaskPair>(PatternEnhancementOutputTag, new ChannelMaskPair(chanIdx, -1));
                else
                    viewer.ImageSubstitutionTag = null;

                if (CoreModule.InLearnMode)
                {
                    if (currentRecipe == null)
                        currentRecipe = new PatternEnhancementRecipe();
                    currentRecipe.Operation = sidePanel.SelectedOperation;
                    currentRecipe.FilterSize = sidePanel.FilterSize;
                    currentRecipe.HorzKernelSize = horzKernelSize;
                    currentRecipe.VertKernelSize = vertKernelSize;
                }
            }
            finally
            {
                viewer.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Replays a recipe on one field across its Z and T planes, using the recipe's own input
        /// and output tags. A missing output image is created from the input and stored on the
        /// field. Each plane is enhanced with the recipe's kernel sizes and no mask, so no learning
        /// happens here. Returns false only for a null field or recipe, or when the input or output
        /// image cannot be obtained.
        /// </summary>
        protected bool applyPatternEnhancement(Field field, int channelIndex, int maskIndex, PatternEnhancementRecipe recipe, ZTRange recipeTRange)
        {
            if (field == null || recipe == null)
                return false;

            Image inputImage = ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, recipe.InputTag) as Image;
            if (inputImage == null)
                inputImage = ImagingUtility.GetChannel(field, channelIndex, false);

            if (inputImage == null)
            {
                Msg.Error("Failed to get pattern-enhancement input image.");
                return false;
            }

            Image outputImage = ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, recipe.OutputTag) as Image;
            if (outputImage == null)
            {
                //Generate output image by cloning input image.                               
                FENDEVOManagedInterface.PrepOutput(inputImage, ref outputImage);
                if (outputImage == null)
                {
                    Msg.Error("Failed to get pattern-enhancement output image.");
                    return false;
                }

                ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, recipe.OutputTag, outputImage, true);
            }

            // The full range runs from 0 to BaseDepth-1 and from 0 to BaseSpan-1, with step 1.
            int startZ = 0;
            int endZ = field.BaseDepth - 1;
            int zInc = 1;

            int startT = 0;
            int endT = field.BaseSpan - 1;
            int tInc = 1;

            // A finite recipe range narrows the default range and sets the step. For example, with
            // BaseSpan 10 the default last T is 9; a T range of min 2, max 20 and interval 3 gives
            // T = 2, 5, 8.
            if (recipeTRange != null)
            {
                if (!recipeTRange.Z.IsInfinite)
                {
                    startZ = Math.Max(startZ, recipeTRange.Z.Min);
                    endZ = Math.Min(endZ, recipeTRange.Z.Max);
                    zInc = recipeTRange.Z.Interval;
                }

                if (!recipeTRange.T.IsInfinite)
                {
                    startT = Math.Max(startT, recipeTRange.T.Min);
                    endT = Math.Min(endT, recipeTRange.T.Max);
                    tInc = recipeTRange.T.Interval;
                }
            }

            RecognitionChannelSubRecipe channelRecipe = recipe.ParentRecipe as RecognitionChannelSubRecipe;
            // A single-frame offset maps the T range to one index, so only that frame is
            // processed, and the input is marked fixed in T. Otherwise the input is marked not
            // fixed in T.
            if (channelRecipe != null && channelRecipe.SingleFrameOffset != null)
            {
                inputImage.IsFixedT = true;

                int singleFrameIndex = (int)channelRecipe.SingleFrameOffset.Map(startT, endT);
                startT = endT = singleFrameIndex;
            }
            else
                inputImage.IsFixedT = false;

            for (int currZ = startZ; currZ <= endZ; currZ += zInc)
            {
                for (int currT = startT; currT <= endT; currT += tInc)
                {
                    // Empty blocks are skipped, leaving the output for that plane untouched.
                    if (inputImage.IsEmptyBlock(currZ, currT))
                        continue;

                    using (SVRowWiseImage inputRegion = FENDEVOManagedInterface.ConvertToSVRowWiseImage(inputImage, currZ, currT))
                    using (SVRowWiseImage outputRegion = new SVRowWiseImage(outputImage.Width, outputImage.Height, outputImage.Precision))
                    {
                        int horzKernelSize = recipe.HorzKernelSize;
                        int vertKernelSize = recipe.VertKernelSize;
                        // The filter size has no effect here, because it is used only by the
                        // learning step and the mask is null.
                        applyOpToRegion(recipe.Operation, 1.5f, inputRegion, null, outputRegion, ref horzKernelSize, ref vertKernelSize);
                        recipe.HorzKernelSize = horzKernelSize;
                        recipe.VertKernelSize = vertKernelSize;
                        FENDEVOManagedInterface.ConvertFromSVRowWiseImage(outputRegion, outputImage, currZ, currT);
                    }                                        
                }
            }

            return true;
        }

        /// <summary>
        /// Offers a copy effect only while the pattern-enhancement tab of an expanded right side
        /// panel is showing and the drag data holds an Image under the "image" format.
        /// </summary>
        private void HandlePrimaryTabStripDragEnter(object sender, DragEventArgs e)
        {
            RecognitionFrame recipeFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (recipeFrame == null || !recipeFrame.RightSidePanelExpanded || recipeFrame.RightSidePanel.SelectedTabName != PatternEnhancementTag)
                return;           

            Image image = e.Data.GetData("image") as Image;
            if (image != null)
                e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Adds a dropped image as a new channel of the active field. The image is named after the
        /// current channel with an "_IC" suffix, for example "Nuclei_IC", or "Channel2_IC" when
        /// channel 2 has no name. It is marked as derived and flagged as a combined-channel member.
        /// </summary>
        private void HandlePrimaryTabStripDragDrop(object sender, DragEventArgs e)
        {
            RecognitionFrame recipeFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (recipeFrame == null || !recipeFrame.RightSidePanelExpanded || recipeFrame.RightSidePanel.SelectedTabName != PatternEnhancementTag)
                return;

            Image image = e.Data.GetData("image") as Image;
            if (image == null)
                return;

            FieldViewer viewer = recipeFrame.Viewer;

            int currChannelIdx = viewer.ActiveChannelIndex;

            if (recipeFrame.RightSidePanel.SelectedTabName != PatternEnhancementTag)
                return;

            RecognitionChannelSubRecipe channel = null;

            if (CoreModule.InLearnMode)
            {
                channel = SVRecognition.Instance.SelectRecognitionChannelSubRecipe<RecognitionRecipe>(viewer, true);                
            }            

            Image currImage = ImagingUtility.GetChannel(viewer.ActiveFov, currChannelIdx);

            // The renaming and tagging below apply to the object returned by Clone.
            image = image.Clone(false, true);            

            if (currImage != null && !string.IsNullOrEmpty(currImage.Name))
                image.Name = string.Format("{0}_IC", currImage.Name);
            else
                image.Name = string.Format("Channel{0}_IC", currChannelIdx);

            image.Tags["Derived"] = bool.TrueString;

            // Registration notifications are bracketed so that End is called even if adding the
            // channel throws.
            ObjectManager.Instance.BeginObjectsRegistered();
            try
            {
                // The index starts at the current channel count and is passed by ref; the value
                // AddChannel leaves in it is the index used for the combined-channel status.
                int newChannelIdx = viewer.ActiveFov.Channels.Count;
                viewer.AddChannel(image, -1, ref newChannelIdx, false, "");
                ImagingUtility.SetCombinedChannelMemberStatus(viewer.ActiveFov, newChannelIdx, true);
            }
            finally
            {
                ObjectManager.Instance.EndObjectsRegistered(false);
            }
        }

        /// <summary>
        /// Starts one job sized to the number of fields and advances it once per processed field.
        /// Null fields are skipped without advancing. The first field that fails stops the loop and
        /// makes the result false; an empty array returns true. The job is disposed on every exit.
        /// </summary>
        public bool ApplyRecipe(Field[] fields, int channelIndex, int maskIndex, PatternEnhancementRecipe recipe, ZTRange recipeTRange, IJobController controller)
        {
            using (IJob job = controller.StartJob(fields.Length, "Pattern enhancement..."))
            {
                bool ok = true;
                foreach (Field field in fields)
                {
                    if (field == null)
                        continue;

                    if (!applyPatternEnhancement(field, channelIndex, maskIndex, recipe, recipeTRange))
                    {
                        ok = false;
                        break;
                    }

                    job.Advance();
                }

                return ok;
            }
        }
    }
}
