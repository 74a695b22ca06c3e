/*
 * Hosts the wizard page where a user teaches a partition recipe by drawing cut and keep regions on
 * teaching images. Teaching builds a new soft-fitting recipe from the cut regions and writes a
 * confidence image into channel 1 of every field. Seeding turns that confidence channel into three
 * seed masks on channel 1. Applying combines channel 0's mask 0, the confidence channel and the
 * seeds into an output mask at index 1 of channel 0. The TeachNeeded and SeedNeeded flags record
 * which of these steps is stale, so the seed and apply buttons re-run only the earlier steps that
 * are pending. Saving copies control values and teaching samples back into the recipe, while any
 * other close asks for confirmation and restores the original recipe.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using SVImage = DravoNia.Imaging.Image;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVRecognition.Commands;
using ValbeVio.SVRecognition.SoftFitting;
using ValbeVio.SVRecognition.SoftMatching;

namespace ValbeVio.SVRecognition.Partition
{
    /// <summary>
    /// Edits the NewPartitionRecipe exposed through Model; teachingRecipe holds the latest taught
    /// soft-fitting recipe and only replaces recipe.SoftFittingRecipe when saveToRecipe runs.
    /// </summary>
    [Spec(534)]             // Partition Procedures
    [Spec(539)]             // Region Tools (train frame)
    [Spec(536)]             // User Interface (train frame)
    [Documentation("Partition Procedure Teaching Page", Summary = "This page contains most of the options for the partition wizard")]
    [Spec(544)]             // Direct user interface requirements
    public class PartitionRecipeFrame : RecipeFrame
    {
        /// <summary>
        /// Shared by every instance; both constructors set its Source again before use.
        /// </summary>
        internal static DravoNia.Utility.LogMessenger Msg = new DravoNia.Utility.LogMessenger("PartitionRecipeForm");
        protected PartitionControlPanel controlPanel;
        /// <summary>
        /// Replaced by a brand-new object after each successful teach; its Initialized flag gates
        /// the seed, apply and save buttons in updateControlStates.
        /// </summary>
        protected SoftFittingRecipe teachingRecipe;
        protected NewPartitionRecipe recipe;
        /// <summary>
        /// One freehand tool draws both kinds of region; cut and keep drawings are told apart by
        /// their Tag and dash colour, not by separate tools.
        /// </summary>
        protected RegionTool freehandRegionTool;
        /// <summary>
        /// Stays null until the cut or keep tool is first chosen, and
        /// freehandRegionTool_RegionCreated leaves drawings untagged while it is null.
        /// </summary>
        protected SoftMatchingRegionType? regionType = null;

        public event System.EventHandler CloseResolved;

        /// <summary>
        /// Dash colours shared by updateToolState for new drawings and loadRegions for restored
        /// ones, so both paths show the same colour for the same region kind.
        /// </summary>
        private static readonly Color CUT_REGION_DASH_COLOR = Color.Red;
        private static readonly Color KEEP_REGION_DASH_COLOR = Color.Lime;

        public override IModel Model
        {
            get { return recipe; }
            set
            {
                // Any model that is not a NewPartitionRecipe goes to the base class and skips all
                // partition setup; a null value falls through and gets a new empty recipe.
                if ((value != null) && !(value is NewPartitionRecipe))
                {
                    base.Model = value;
                    return;
                }

                recipe = (NewPartitionRecipe)value ?? (new NewPartitionRecipe());

                // BeginUpdate and EndUpdate bracket every control change below so the viewer
                // refreshes once.
                BeginUpdate();

                // The recipe's threshold is truncated to int for the input control; saveToRecipe
                // reads it back from the control.
                controlPanel.thresholdInput.Value = (int)recipe.SeedMaskThreshold;
                controlPanel.cellSizeInput.LowerValue = recipe.MinCellSize;
                controlPanel.cellSizeInput.UpperValue = recipe.MaxCellSize;
                // A stored kernel size of 0 or below, for example 0 or -3, is shown as 1.
                controlPanel.smoothingKernelSizeUpDown.Value = (decimal)(recipe.SmoothingKernelSize > 0 ? recipe.SmoothingKernelSize : 1);

                // loadTeachingImages needs fieldView, which only the public constructor creates
                // before setting Model; it also always marks teaching as needed.
                Dictionary<Field, SoftFittingTeachingSample> fieldToOriginalSample = loadTeachingImages();
                if (fieldToOriginalSample.Count > 0)
                {
                    // Regions are restored only when at least one stored sample was linked to a
                    // displayed field.
                    loadRegions(recipe.TeachingSamples, fieldView.List, fieldToOriginalSample);
                }
                loadChannelMaskIndices(recipe);

                VerticalSplitterExpanded = true;
                Title = recipe.Name;
                Init();
                // The cut-region tool is the starting tool each time a model is loaded.
                controlPanel.SelectedTool = ToolType.CutRegion;
                updateControlStates();
                EndUpdate();
            }
        }

        /// <summary>
        /// Recomputes button enablement from the viewer's selection, the regions drawn on its
        /// fields and the taught recipe; called after nearly every user action.
        /// </summary>
        private void updateControlStates()
        {
            bool hasNormalImagesSelected = false;
            bool hasImagesWithDefinedRegions = false;
            if ((viewer != null) && (viewer.FList != null))
            {
                // True only when some but not all fields are selected, for example 2 of 3;
                // selecting all 3 disables delete, so at least one image always stays.
                hasNormalImagesSelected = ((viewer.SelectedFovs.Count > 0) && (viewer.SelectedFovs.Count < viewer.FList.Fields.Count));
                var fields = viewer.FList.Fields;
                foreach (Field f in fields)
                {
                    // A single field with at least one non-null region is enough; the loop stops
                    // at the first one found.
                    var grms = ImagingUtility.GetAllRegions(f);
                    if (!ArrayUtil.IsNullOrEmpty(grms) && ArrayUtil.FirstNotNull(grms) != null)
                    {
                        hasImagesWithDefinedRegions = true;
                        break;
                    }
                }
            }
            
            controlPanel.deleteImageButton.Enabled = hasNormalImagesSelected;
            controlPanel.genConfImageButton.Enabled = hasImagesWithDefinedRegions;
            // Seed, apply and save also require a taught and Initialized teachingRecipe, so before
            // the first teach only the confidence-image button can be enabled.
            controlPanel.genSeedMaskButton.Enabled = ((teachingRecipe == null) || (!teachingRecipe.Initialized)) ? false : hasImagesWithDefinedRegions;
            controlPanel.applyButton.Enabled = ((teachingRecipe == null) || (!teachingRecipe.Initialized)) ? false : hasImagesWithDefinedRegions;
            controlPanel.saveButton.Enabled = ((teachingRecipe == null) || (!teachingRecipe.Initialized)) ? false : hasImagesWithDefinedRegions;
        }

        // hidden from the Recognition Studio tabs framework, which looks for non-null values of
        // this property on its children (using reflection) to get an idea of what the next
        // level of tabs should be...non-obvious way around this system.
        public IModel SelectedTabModel
        {
            get { return null; }
        }

        /// <summary>
        /// Limits the frame's corner controls to the all-channel toggle.
        /// </summary>
        protected override List<CornerControl> defaultCornerControls
        {
            get { return new List<CornerControl>(new CornerControl[] { CornerControl.AllChannelToggle }); }
        }

        /// <summary>
        /// Setting this true also sets seedNeeded, because the seed masks are computed from the
        /// confidence channel that teaching rewrites; setting it false leaves seedNeeded unchanged.
        /// </summary>
        bool TeachNeeded
        {
            get { return teachNeeded; }
            set
            {
                teachNeeded = value;
                if (value)
                    seedNeeded = true;
            }
        }

        bool SeedNeeded
        {
            get
            {
                // Reports true while teaching is pending even if seedNeeded was cleared, so
                // seedIfNeeded re-seeds after any re-teach.
                return seedNeeded || TeachNeeded;
            }
            set
            {
                seedNeeded = value;
            }
        }

        /// <summary>
        /// Builds the control panel, viewer hooks and toolbars; it only runs through the public
        /// constructor's this() call, which then supplies the recipe and images.
        /// </summary>
        private PartitionRecipeFrame()
        {
            PartitionRecipeFrame.Msg.Source = "PartitionRecipeFrame";
            BeginUpdate();
            Icon = GlobalInfo.FrameIcon;

            this.controlPanel = new PartitionControlPanel();
            controlPanel.ToolButtonSelected += new System.EventHandler(controlPanel_ToolButtonSelected);

            controlPanel.btnAddImage.Click += new EventHandler(OnAddImageClick);
            controlPanel.deleteImageButton.Click += new EventHandler(deleteImageButton_Click);
            controlPanel.genConfImageButton.Click += new EventHandler(genConfImageButton_Click);
            controlPanel.genSeedMaskButton.Click += new EventHandler(genSeedMaskButton_Click);
            controlPanel.applyButton.Click += new EventHandler(applyButton_Click);
            controlPanel.saveButton.Click += new EventHandler(saveButton_Click);
            controlPanel.cancelButton.Click += new EventHandler(cancelButton_Click);
            controlPanel.SeedParametersChanged += new EventHandler(controlPanel_SeedParametersChanged);

            // In the StepTech configuration the add and delete image buttons are hidden and
            // disabled and the input/output tab is removed.
            bool usesInputOutputIndices = GlobalInfo.ProductConfiguration != ProductConfig.StepTech;
            controlPanel.btnAddImage.Visible = usesInputOutputIndices;
            controlPanel.btnAddImage.Enabled = usesInputOutputIndices;
            controlPanel.deleteImageButton.Visible = usesInputOutputIndices;
            controlPanel.deleteImageButton.Enabled = usesInputOutputIndices;
            if (!usesInputOutputIndices)
                controlPanel.pnlSettingTabs.TabPages.Remove(controlPanel.tabInputOutput);

            // The viewer and its gallery share the same drag handlers, so images can be dropped on
            // either one.
            viewer.DragEnter += new System.Windows.Forms.DragEventHandler(this.viewer_DragEnter);
            viewer.DragDrop += new System.Windows.Forms.DragEventHandler(this.viewer_DragDrop);
            viewer.ChannelMaskAdded += new System.EventHandler(viewer_ChannelMaskAdded);
            viewer.ChannelMaskRemoved += new System.EventHandler(viewer_ChannelMaskRemoved);

            viewer.Gallery.DragEnter += new System.Windows.Forms.DragEventHandler(this.viewer_DragEnter);
            viewer.Gallery.DragDrop += new System.Windows.Forms.DragEventHandler(this.viewer_DragDrop);
            viewer.Gallery.SelectedFovsChanged += new EventHandler<IndexSelectionEventArgs>(OnActiveFovChanged);

            viewer.Gallery.AddAllKnownTools();

            ToolBarViewModel.AddBar(SVRecognition.GetRegionToolBar());

            freehandRegionTool = viewer.Gallery.GetTool<FreehandRegionTool>();
            // Region drawings are kept on the field's global regions, which
            // ImagingUtility.GetAllRegions later reads in updateControlStates.
            freehandRegionTool.UseFieldGlobalRegions = true;
            freehandRegionTool.RegionCreated += new EventHandler<DrawingEventArgs>(freehandRegionTool_RegionCreated);
            freehandRegionTool.RegionsChanged += new EventHandler(freehandRegionTool_RegionsChanged);

            // Hides the data and images tabs so that only the configuration panel and the viewer
            // are in use.
            dataTabItem.Visible = false;
            imagesTabItem.Visible = false;
            viewer.CombinedChannelMode = FieldViewer.CombinedChannelMode_e.CombineFalseColor;

            // Appends the examination and measurement bars to the base toolbar configuration
            // without replacing it.
            var list = new List<string>(toolBarConfig);
            list.Add("ExaminationToolBar");
            list.Add("MeasurementToolBar");
            toolBarConfig = list.ToArray();

            ConfigTabControl = controlPanel;
            VisibleMainTab = RecognitionFrame.MainTab.Config;

            // Removed again in saveButton_Click so that a confirmed save closes without the cancel
            // prompt.
            FormClosing += HandleFrameClosing;

            updateControlStates();
            EndUpdate();
        }

        /// <summary>
        /// A change to the threshold or cell size makes the current seed masks stale but leaves the
        /// taught recipe valid.
        /// </summary>
        private void controlPanel_SeedParametersChanged(object sender, EventArgs e)
        {
            SeedNeeded = true;
        }

        /// <summary>
        /// Editing regions invalidates the taught recipe, and through TeachNeeded the seeds as
        /// well.
        /// </summary>
        private void freehandRegionTool_RegionsChanged(object sender, EventArgs e)
        {
            TeachNeeded = true;
        }

        /// <summary>
        /// Removing a channel mask may remove the confidence channel's data, so the whole teach and
        /// seed chain is marked stale.
        /// </summary>
        void viewer_ChannelMaskRemoved(object sender, EventArgs e)
        {
            TeachNeeded = true;
        }

        void viewer_ChannelMaskAdded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// prexistingRecipe is stored from the constructor; originalRecipe is the snapshot that
        /// HandleFrameClosing copies back into recipe on cancel.
        /// </summary>
        private bool prexistingRecipe = false;
        private NewPartitionRecipe originalRecipe = null;

        /// <summary>
        /// Backing fields for TeachNeeded and SeedNeeded; use the properties so that teach implies
        /// seed.
        /// </summary>
        private bool seedNeeded = false;
        private bool teachNeeded = false;

        /// <summary>
        /// Teaching fields shown in the viewer; saveToRecipe extracts samples from this list, and
        /// its order changes are pushed to the viewer.
        /// </summary>
        private FieldListViewModel fieldView;
        /// <summary>
        /// Pool of images offered by the Add Image picker; images added inside the picker are
        /// appended to it.
        /// </summary>
        private FieldList additionalTeachingImages = new FieldList();

        /// <summary>
        /// Appends one new teaching sample per field in newTeachingImages to the passed recipe
        /// itself before loading it, so the caller's recipe is changed.
        /// </summary>
        public PartitionRecipeFrame(NewPartitionRecipe recipe, FieldList newTeachingImages, FieldList additionalImages, bool existingRecipe, NewPartitionRecipe originalRecipe)
            : this()
        {
            PartitionRecipeFrame.Msg.Source = "PartitionRecipeFrame";
            BeginUpdate();
            foreach (var field in newTeachingImages.Fields)
            {
                recipe.TeachingSamples.Add(new SoftFittingTeachingSample(field));
            }

            fieldView = new FieldListViewModel(new FieldList());
            fieldView.FieldOrderChanged += new EventHandler(HandleFieldOrderChanged);
            
            // When the recipe still has no samples, the additional images are copied in as
            // teaching images instead; fieldView must exist first because addTeachingImages writes
            // to it.
            if (recipe.TeachingSamples.Count <= 0)
            {
                addTeachingImages(additionalImages.Fields.ToArray());
            }
            additionalTeachingImages = additionalImages;
            prexistingRecipe = existingRecipe;
            this.originalRecipe = originalRecipe;

            // Starts from the recipe's stored soft-fitting recipe, so a previously taught recipe
            // enables seed, apply and save without re-teaching.
            teachingRecipe = recipe.SoftFittingRecipe;  
            Model = recipe;
            // Channel view is used unless there is exactly one field, in which case the global
            // default view mode applies.
            if ((FList == null) || (FList.Fields == null) || (FList.Fields.Count != 1))
            {
                CurrentViewMode = ViewMode.Channel;
            }
            else
            {
                CurrentViewMode = GlobalInfo.DefaultViewMode;
            }
            // Version 300 is the same threshold teach() uses to choose the concurrent algorithm;
            // only those recipes expose the smoothing kernel control.
            if (this.recipe.SoftFittingRecipe.RecipeVersion >= 300)
            {
                controlPanel.smoothingKernelSizeUpDown.Visible = true;
                controlPanel.lblsmoothingKernelSize.Visible = true;
            }
            else
            {
                controlPanel.smoothingKernelSizeUpDown.Visible = false;
                controlPanel.lblsmoothingKernelSize.Visible = false;
            }
            viewer.SelectActiveFov();
            // The Shown handler detaches itself, so region initialisation happens once.
            this.Shown += new EventHandler(PartitionRecipeFrame_Shown);
            EndUpdate();
        }

        /// <summary>
        /// Returns true without seeding when nothing is stale; the seed mask indices are not needed
        /// by its callers and are discarded.
        /// </summary>
        private bool seedIfNeeded()
        {
            int ignore1, ignore2;
            return !SeedNeeded || seed(out ignore1, out ignore2);
        }

        /// <summary>
        /// Short-circuits to true when the taught recipe is still current.
        /// </summary>
        private bool teachIfNeeded()
        {
            return !TeachNeeded || teach();
        }

        /// <summary>
        /// 
        ///                        | IF Pixel is COLORED                                        
        ///                        | true   | false    
        /// ------------------------------------------                                   
        /// confChanIdx            | 1      | 3          
        /// largeSeedMask          | 0      | unchanged    
        /// mediumSeedMask         | 1      | unchanged    
        /// adaptiveSeedMask       | 2      | unchanged    
        /// 
        /// </summary>
        [Spec(535)]             // Define minimum size of cells to use
        private bool teach()
        {
            // Recipes at version 300 or above are taught from all samples in one call; older ones
            // are taught one sample at a time.
            int v = recipe.SoftFittingRecipe.RecipeVersion;
            if (v >= 300)
            {
                return teachNewVersion();
            }
            else
            {
                return teachOldVersion();
            }
        }

        //Old version used special algorithm for set of images with count = 1
        private bool teachNewVersion()
        {
            var success = true;
            SoftFittingRecipe newTeachingRecipe = new SoftFittingRecipe();
            newTeachingRecipe.RecipeVersion = recipe.SoftFittingRecipe.RecipeVersion;
            
            newTeachingRecipe.SmoothingKernelSize = (int)controlPanel.smoothingKernelSizeUpDown.Value;
            // Smallest cut-region area across all fields, for example 80 for areas 120 and 80; it
            // stays Double.MaxValue when no field has a cut region.
            double teachingImagesMinimumArea = Double.MaxValue;
            for (int j = 0; j < viewer.FList.Fields.Count; j++)
            {
                SoftFittingTeachingSample sample = PartitionCommands.ExtractTeachingSample(viewer.FList.Fields[j]);
                if (sample.CutRegions.Length > 0)
                {
                    for (int i = 0; i < sample.CutRegions.Length; i++)
                    {
                        teachingImagesMinimumArea = Math.Min(teachingImagesMinimumArea, sample.CutRegions[i].GetArea());
                    }
                }
            }
            // With zero fields an error is logged and the previous teachingRecipe is kept.
            if (viewer.FList.Fields.Count >= 1)
            {
                // Only fields with at least one cut region become samples; fields with only keep
                // regions are left out of teaching.
                List<SoftFittingTeachingSample> samples = new List<SoftFittingTeachingSample>();
                for (int i = 0; i < viewer.FList.Fields.Count; i++)
                {
                    SoftFittingTeachingSample sample = PartitionCommands.ExtractTeachingSample(viewer.FList.Fields[i]);
                    if (sample.CutRegions.Length > 0)
                    {
                        samples.Add(sample);
                    }
                }

                success = SVPartition.TeachSoftFittingPartitionConcurrentImageRecipe(newTeachingRecipe, samples, teachingImagesMinimumArea);
                if (!success)
                {
                    return false;
                }
            }
            else
            {
                Msg.Error("No image has been selected.");
                return false;
            }

            // The new recipe replaces teachingRecipe only after teaching succeeds, so a failure
            // leaves the previous one in place.
            newTeachingRecipe.Initialized = true;
            teachingRecipe = newTeachingRecipe;

            // Every field, with or without regions, gets its confidence image regenerated from
            // channel 0 and mask index 0 using the new recipe.
            foreach (Field field in viewer.FList.Fields)
            {
                int inputMaskIndex = 0;
                SVImage inputImage = field.GetMask(0, ref inputMaskIndex, false);
                SVImage unpartitionChannel = field.GetChannel(0, false);
                // The output channel is requested with the last argument true, the form this class
                // uses for outputs it writes, while inputs are requested with false.
                SVImage outputConfChannel = field.GetChannel(1, true);
                // Scratch buffer with channel 0's dimensions in gray16 format, passed by ref to
                // GenerateConfImage.
                SVImage tempGrayChannel = new SVImage(field, unpartitionChannel.Width, unpartitionChannel.Height, unpartitionChannel.Depth,
                                                      unpartitionChannel.Span, ImageDataType.gray16);
                SVPartition.GenerateConfImage(unpartitionChannel, inputImage, teachingRecipe, ref outputConfChannel, ref tempGrayChannel);
                outputConfChannel.Name = "Confidence";                
            }
            // Clearing TeachNeeded leaves seedNeeded set, so the seed masks are still rebuilt
            // afterwards.
            TeachNeeded = false;
            return true;
        }

        //Old version used special algorithm for set of images with count = 1
        private bool teachOldVersion()
        {
            // Teaches each sample into the same recipe; success is ANDed, so one failed sample
            // fails the whole teach, but the remaining samples are still taught.
            var success = true;
            SoftFittingRecipe newTeachingRecipe = new SoftFittingRecipe();
            newTeachingRecipe.RecipeVersion = recipe.SoftFittingRecipe.RecipeVersion;
            
            newTeachingRecipe.SmoothingKernelSize = (int)controlPanel.smoothingKernelSizeUpDown.Value;
            double teachingImagesMinimumArea = Double.MaxValue;
            for (int j = 0; j < viewer.FList.Fields.Count; j++)
            {
                SoftFittingTeachingSample sample = PartitionCommands.ExtractTeachingSample(viewer.FList.Fields[j]);
                if (sample.CutRegions.Length > 0)
                {
                    for (int i = 0; i < sample.CutRegions.Length; i++)
                    {
                        teachingImagesMinimumArea = Math.Min(teachingImagesMinimumArea, sample.CutRegions[i].GetArea());
                    }
                }
            }
            for (int i = 0; i < viewer.FList.Fields.Count; i++)
            {
                SoftFittingTeachingSample sample = PartitionCommands.ExtractTeachingSample(viewer.FList.Fields[i]);
                if (sample.CutRegions.Length > 0)
                {
                    success &= SVPartition.TeachSoftFittingPartitionRecipe(newTeachingRecipe, sample, teachingImagesMinimumArea);
                }
            }

            if (!success)
            {
                Msg.Error("Failed to teach the recipe with the input data.");
                return false;
            }

            newTeachingRecipe.Initialized = true;
            teachingRecipe = newTeachingRecipe;
            foreach (Field field in viewer.FList.Fields)
            {
                int inputMaskIndex = 0;
                SVImage inputImage = field.GetMask(0, ref inputMaskIndex, false);
                SVImage unpartitionChannel = field.GetChannel(0, false);
                SVImage outputConfChannel = field.GetChannel(1, true);
                SVImage tempGrayChannel = new SVImage(field, unpartitionChannel.Width, unpartitionChannel.Height, unpartitionChannel.Depth,
                                                      unpartitionChannel.Span, ImageDataType.gray16);
                SVPartition.GenerateConfImage(unpartitionChannel, inputImage, teachingRecipe, ref outputConfChannel, ref tempGrayChannel);
                outputConfChannel.Name = "Confidence";
                // Only when this marker file exists is the confidence channel also written to a
                // fixed image path.
                if (File.Exists("C:/imagesTmp/debugOn.cfg")) 
                {
                    string outputPaht = "C:/imagesTmp/partition_confImage.bmp";
                    ImagingUtility.Save(new byte[][] { outputConfChannel.GetPixels(0,0,true) }, outputConfChannel.Width, outputConfChannel.Height, outputPaht, ImageFileFormat.Png);
                }
            }
            TeachNeeded = false;
            return true;
        }

        [Spec(537)]             // Conditions under which the Recognition Studio should seed a partition procedure
        private bool seed(out int confidenceChanIdx, out int largeSeedMaskIndex)
        {
            // Reads the seeding parameters straight from the controls, not the recipe, so unsaved
            // edits are used.
            double threshold = controlPanel.thresholdInput.Value;
            int seedingMinCellSize = (int)controlPanel.cellSizeInput.LowerValue;
            int seedingMaxCellSize = (int)controlPanel.cellSizeInput.UpperValue;

            // Seed masks sit on channel 1 at mask indices 0, 1 and 2, as the table on teach()
            // shows; apply reads them at the same indices.
            confidenceChanIdx = 1;

            // These indices are used in a channel's array of PixelBag masks.
            largeSeedMaskIndex = 0;
            int mediumSeedMaskIndex = 1;
            int outSeedMaskIndex = 2;
            int ignore1 = 0;
            int ignore2 = 0;
            // Fields with no confidence channel, or an empty one, are skipped, so seeding produces
            // nothing until teach has run.
            foreach (var field in viewer.FList.Fields)
            {
                var confChannel = field.GetChannel(1, false);
                if (confChannel == null || confChannel.IsEmptyBlock(ignore1, ignore2))
                {
                    continue;
                }

                // GetMask takes the index by ref and is asked to create each seed mask for
                // CreateSeedMasks to fill.
                var largeSeedMask = field.GetMask(1, ref largeSeedMaskIndex, true);
                var mediumSeedMask = field.GetMask(1, ref mediumSeedMaskIndex, true);
                var outSeedMask = field.GetMask(1, ref outSeedMaskIndex, true);

                var success = SVPartition.CreateSeedMasks(confChannel, threshold, seedingMinCellSize, seedingMaxCellSize, null, null, ref largeSeedMask,
                    ref mediumSeedMask, ref outSeedMask);
                // The masks are named only when creation succeeded; a failure on one field does
                // not stop the loop over the rest.
                if (success)
                {
                    largeSeedMask.Name = "Large seed";
                    mediumSeedMask.Name = "Medium seed";
                    outSeedMask.Name = "Adaptive seed";
                    if (File.Exists("C:/imagesTmp/debugOn.cfg"))
                    {
                        string outputPath = "C:/imagesTmp/partition_largeSeedMask.bmp";
                        ImagingUtility.Save(new byte[][] { largeSeedMask.GetPixels(ignore1, ignore2, true) }, largeSeedMask.Width, largeSeedMask.Height, outputPath, ImageFileFormat.Png);
                        outputPath = "C:/imagesTmp/partition_mediumSeedMask.bmp";
                        ImagingUtility.Save(new byte[][] { mediumSeedMask.GetPixels(ignore1, ignore2, true) }, mediumSeedMask.Width, mediumSeedMask.Height, outputPath, ImageFileFormat.Png);
                        outputPath = "C:/imagesTmp/partition_adaptiveSeedMask.bmp";
                        ImagingUtility.Save(new byte[][] { outSeedMask.GetPixels(ignore1, ignore2, true) }, outSeedMask.Width, outSeedMask.Height, outputPath, ImageFileFormat.Png);
                    }
                }
            }

            // Returns true whatever happened per field, so seedIfNeeded lets apply continue even
            // when no field was seeded.
            SeedNeeded = false;
            return true;
        }

        [Spec(538)]             // Partition Procedures
        private bool apply(out int outputMaskIndex)
        {
            int ignore1 = 0;
            int ignore2 = 0;

            int specifiedInputMaskIndex = 0;
            outputMaskIndex = 1;

            int largeSeedMaskIndex = 0;
            int mediumSeedMaskIndex = 1;
            int outSeedMaskIndex = 2;

            int minCellSize = (int)controlPanel.cellSizeInput.LowerValue;
            int maxCellSize = (int)controlPanel.cellSizeInput.UpperValue;
            // The cell size range comes from the slider's lower and upper values, for example 20
            // to 400.
            var cellSizeRange = new Range<int>(minCellSize, maxCellSize);

            foreach (Field field in viewer.FList.Fields)
            {
                var inputMask = field.GetMask(0, ref specifiedInputMaskIndex, false);
                if (inputMask == null || inputMask.IsEmptyBlock(ignore1, ignore2))
                    continue;

                var confChannel = field.GetChannel(1, false);
                if (confChannel == null || confChannel.IsEmptyBlock(ignore1, ignore2))
                    continue;

                var largeSeedMask = field.GetMask(1, ref largeSeedMaskIndex, false);
                if (largeSeedMask == null || largeSeedMask.IsEmptyBlock(ignore1, ignore2))
                    continue;

                var mediumSeedMask = field.GetMask(1, ref mediumSeedMaskIndex, false);
                if (mediumSeedMask == null || mediumSeedMask.IsEmptyBlock(ignore1, ignore2))
                    continue;

                var outSeedMask = field.GetMask(1, ref outSeedMaskIndex, false);
                if (outSeedMask == null || outSeedMask.IsEmptyBlock(ignore1, ignore2))
                    continue;

                // The output mask is the only one created here; every input must already exist and
                // be non-empty.
                var outputMask = field.GetMask(0, ref outputMaskIndex, true);
                if (outputMask == null)
                    continue;
                SVPartition.PartitionMask(inputMask, confChannel, largeSeedMask, mediumSeedMask, outSeedMask, 
                    cellSizeRange, outputMask);
                // Discards the mask's cached image after PartitionMask has written new pixels into
                // it.
                outputMask.ClearCachedSVImage(ignore1, ignore2, true);
                    
                outputMask.Name = "Output";
                if (File.Exists("C:/imagesTmp/debugOn.cfg")) 
                {
                    string outputPath = "C:/imagesTmp/partition_outputMask.bmp";
                    ImagingUtility.Save(new byte[][] { outputMask.GetPixels(ignore1, ignore2, true) }, outputMask.Width, outputMask.Height, outputPath, ImageFileFormat.Png);
                }
                field.Name = "New Field"; 
            }
            // Always reports success, even when every field was skipped.
            return true;
        }

        /// <summary>
        /// Rebuilds the teaching list as the existing non-empty fields followed by copies of the
        /// new ones, then makes it the viewer's list.
        /// </summary>
        private void addTeachingImages(IEnumerable<Field> teachingFields)
        {
            // Count() enumerates the sequence; an empty or null input logs an error and changes
            // nothing.
            if ((teachingFields == null) || (teachingFields.Count() <= 0))
            {
                Msg.Error("There are no valid teaching images.");
                return;
            }

            FieldList newTeachingFields = new FieldList();
            foreach (var field in fieldView.List.Fields)
            {
                if (!field.Extent.IsEmpty)
                    newTeachingFields.Add(field);
            }

            Field copiedField;
            bool preserveChannelRelationships = false;
            // Holding Ctrl clones the whole field; otherwise only channel 0 and mask 0 at z 0 and
            // t 0 are copied into a single-channel field.
            if ((ModifierKeys & Keys.Control) != 0)
            {
                preserveChannelRelationships = true;
            }
            int c = 0;
            int m = 0;
            int z = 0;
            int t = 0;
            foreach (var field in teachingFields)
            {
                // Fields with an empty extent are skipped both among the existing fields and among
                // the new ones.
                if (!field.Extent.IsEmpty)
                {
                    copiedField = null;
                    if (preserveChannelRelationships)
                    {
                        copiedField = field.Clone(false, false);
                    }
                    else
                    {
                        copiedField = ImagingUtility.CopySingleChannelAndMask(field, z, t, c, m, false);
                    }
                    if (copiedField != null)
                    {
                        newTeachingFields.Add(copiedField, false);
                    }
                }
            }

            // The viewer update bracket is closed in finally, so the viewer is released even if
            // setting the active field throws.
            try
            {
                viewer.BeginUpdate();
                fieldView.List = newTeachingFields;
                // The first field of the rebuilt list becomes active, which is an existing
                // teaching field when there is one.
                viewer.ActiveFov = newTeachingFields.Fields[0];
            }
            finally
            {
                viewer.EndUpdate();
            }
            // New images change the teaching data, so teach and seed both become stale.
            TeachNeeded = true;

            updateToolState();
            updateControlStates();
        }

        public override void UpdateTitle()
        {
            // A null recipe gives the title with an empty name part.
            Text = string.Format("Partition Procedure - {0}", recipe == null ? "" : recipe.Name);
        }

        protected override void UpdateToolBarItems()
        {
            // Hides every toolbar item first, then shows and enables only the listed groups.
            ToolBarViewModel.SetVisible(false);
            Action<UIItemViewModel> itemEnable = item =>
            {
                item.IsEnabled = true;
                item.IsVisible = true;
            };
            ToolBarViewModel.OnAll(itemEnable, default(UIItemID), UIItemID.FileOperation, UIItemID.FovSelector, UIItemID.ColorMode, UIItemID.ColorChannel, UIItemID.CellRotation, UIItemID.ContrastBrightness);  // always visible
        }

        /// <summary>
        /// Activates the viewer tool for the panel's selected tool; only the cut and keep choices
        /// change regionType, so pointer leaves the last region kind in place.
        /// </summary>
        private void updateToolState()
        {
            RegionTool activeRegionTool;
            switch (controlPanel.SelectedTool)
            {
                
                case ToolType.Pointer:
                    viewer.SetActiveTool<PointerTool>(true);
                    break;
                case ToolType.CutRegion:
                    // SetActiveTool's result is cast to RegionTool and the colour is set only when
                    // the cast works.
                    activeRegionTool = viewer.SetActiveTool<FreehandRegionTool>(true) as RegionTool;
                    if (activeRegionTool != null)
                    {
                        activeRegionTool.DefaultColor = CUT_REGION_DASH_COLOR;
                    }
                    regionType = SoftMatchingRegionType.DontWant;
                    break;
                case ToolType.KeepRegion:
                    activeRegionTool = viewer.SetActiveTool<FreehandRegionTool>(true) as RegionTool;
                    if (activeRegionTool != null)
                    {
                        activeRegionTool.DefaultColor = KEEP_REGION_DASH_COLOR;
                    }
                    
                    regionType = SoftMatchingRegionType.Want;
                    break;
                default:
                    viewer.SetActiveTool<PointerTool>(true);
                    break;
            }

        }

        /// <summary>
        /// Maps each displayed field back to the stored sample it came from and shows the displayed
        /// fields; the freehand tool is reset first because its region groups belong to the old
        /// fields.
        /// </summary>
        private Dictionary<Field, SoftFittingTeachingSample> loadTeachingImages()
        {
            Dictionary<Field, SoftFittingTeachingSample> fieldToOriginalSample = null;
            if (recipe.TeachingSamples.Count > 0)
            {
                freehandRegionTool.Init();
                FieldList displayedFields;
                fieldToOriginalSample = PartitionCommands.LinkSamples(recipe.TeachingSamples, out displayedFields);
                fieldView.List = displayedFields;
            }
            TeachNeeded = true;
            // Returns an empty dictionary rather than null, so the caller can just test Count.
            return (fieldToOriginalSample == null) ? (new Dictionary<Field, SoftFittingTeachingSample>()) : fieldToOriginalSample;
        }
        /// <summary>
        /// Rebuilds the drawings for each displayed field that the gallery shows: cut regions are
        /// tagged DontWant in red and keep regions Want in lime, matching updateToolState.
        /// </summary>
        private void loadRegions(List<SoftFittingTeachingSample> learnSamples, FieldList displayedFields,
            Dictionary<Field, SoftFittingTeachingSample> fieldToOriginalSample)
        {
            freehandRegionTool.Init();

            var frt = freehandRegionTool;
            foreach (Field displayedField in displayedFields.Fields)
            {
                // The gallery's view index picks the tool's region group; fields the gallery does
                // not show are skipped.
                var origIndex = viewer.Gallery.GetViewIndex(displayedField);
                if (origIndex < 0)
                    continue;

                SoftFittingTeachingSample origSample = fieldToOriginalSample[displayedField];

                var fgroup = frt.List[origIndex];
                if (fgroup != null)
                {
                    foreach (var region in origSample.CutRegions)
                    {
                        var drawing = new RegionDrawing(region.Points);
                        drawing.Tag = SoftMatchingRegionType.DontWant;
                        drawing.DashColor = CUT_REGION_DASH_COLOR;
                        fgroup.Add(drawing);
                    }
                    foreach (var region in origSample.KeepRegions)
                    {
                        var drawing = new RegionDrawing(region.Points);
                        drawing.Tag = SoftMatchingRegionType.Want;
                        drawing.DashColor = KEEP_REGION_DASH_COLOR;
                        fgroup.Add(drawing);
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors saveChannelMaskIndices: recipe indices to controls.
        /// </summary>
        private void loadChannelMaskIndices(NewPartitionRecipe recipe)
        {
            controlPanel.inputChannelMask.ChannelIndex = recipe.InputPartitionChannelIndex;
            controlPanel.inputChannelMask.MaskIndex = recipe.InputPartitionMaskIndex;
            controlPanel.outputChannelMask.ChannelIndex = recipe.OutputPartitionChannelIndex;
            controlPanel.outputChannelMask.MaskIndex = recipe.OutputPartitionMaskIndex;
            controlPanel.nmrConfidenceChannel.Value = recipe.OutputConfidenceChannelIndex;
        }

        [Spec(536)]         // User interface for partition process
        private void saveToRecipe()
        {
            if (teachingRecipe != null) // teaching recipe is null if user has not been taught
            {
                recipe.TeachingSamples.Clear();
                foreach (var field in fieldView.List.Fields)
                {
                    recipe.TeachingSamples.Add(PartitionCommands.ExtractTeachingSample(field));
                }

                recipe.SoftFittingRecipe = teachingRecipe;
            }
            else
            {
                recipe.SoftFittingRecipe = new SoftFittingRecipe();
            }
            // Seeding and smoothing parameters are saved whether or not teaching ran.
            recipe.SeedMaskThreshold = controlPanel.thresholdInput.Value;
            recipe.MinCellSize = (int)controlPanel.cellSizeInput.LowerValue;
            recipe.MaxCellSize = (int)controlPanel.cellSizeInput.UpperValue;
            recipe.SmoothingKernelSize = (int)controlPanel.smoothingKernelSizeUpDown.Value;
            saveChannelMaskIndices(recipe);
        }

        /// <summary>
        /// Mirrors loadChannelMaskIndices; the confidence channel control value is truncated to
        /// int.
        /// </summary>
        private void saveChannelMaskIndices(NewPartitionRecipe recipe)
        {
            recipe.InputPartitionChannelIndex = controlPanel.inputChannelMask.ChannelIndex;
            recipe.InputPartitionMaskIndex = controlPanel.inputChannelMask.MaskIndex;
            recipe.OutputPartitionChannelIndex = controlPanel.outputChannelMask.ChannelIndex;
            recipe.OutputPartitionMaskIndex = controlPanel.outputChannelMask.MaskIndex;
            recipe.OutputConfidenceChannelIndex = (int)controlPanel.nmrConfidenceChannel.Value;
        }

        /// <summary>
        /// Only the mask tab strip gets mask colour items, and only when the active field has
        /// masks; other tabs get an empty menu item.
        /// </summary>
        protected override ButtonItem getTabItemContextMenu(TabItem tabItem)
        {
            ButtonItem retVal = new ButtonItem();

            var tabs = tabItem.Parent;
            var index = tabs.Tabs.IndexOf(tabItem);
            if (tabs == maskTabStrip && viewer.ActiveFov != null && viewer.ActiveFov.Masks.Count > 0)
            {
                retVal.SubItems.Add(getMaskColorItems(tabItem, index));
            }
            return retVal;
        }

        protected override ButtonItem getTabStripContextMenu(TabStrip tabStrip)
        {
            // Returning null gives tab strips no context menu in this frame.
            return null;
        }

        /// <summary>
        /// Runs once after the frame is first shown: selects the pointer, selects all fields and
        /// passes them with the stored samples to the control panel.
        /// </summary>
        void PartitionRecipeFrame_Shown(object sender, EventArgs e)
        {
            ToolBarViewModel.GetTool(UIItemID.PointerTool).IsActive = true; 
            viewer.SelectAllFovs();
            
            List<Field> teachingFields = new List<Field>();
            foreach (Field f in viewer.SelectedFovs)
            {
                teachingFields.Add(f);
            }

            controlPanel.InitializeRegions(teachingFields, recipe.TeachingSamples);
            this.Shown -= PartitionRecipeFrame_Shown;
        }

        private void OnActiveFovChanged(object sender, IndexSelectionEventArgs e)
        {
            updateControlStates();
        }

        #region Event Handlers
        void cancelButton_Click(object sender, EventArgs e)
        {
            // Goes through HandleFrameClosing, so cancelling still asks for confirmation and
            // restores the original recipe.
            Close();
        }

        /// <summary>
        /// Only Cancel in either prompt stops the save; the version prompt appears only with Ctrl
        /// held and a taught recipe.
        /// </summary>
        void saveButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Save the current settings and finish?", "Confirm", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
            {
                return;
            }
            if ((ModifierKeys & Keys.Control) != 0)
            {
                if (teachingRecipe != null)
                {
                    DialogResult res = MessageBox.Show("Save this recipe as latest version?", "Confirm", MessageBoxButtons.YesNoCancel);
                    if (res == DialogResult.Cancel)
                    {
                        return;
                    }
                }
            }
            saveToRecipe();
            // Detaching the closing handler skips its prompt and the restore of originalRecipe,
            // which would undo the save.
            FormClosing -= HandleFrameClosing;
            Close();
        }

        private void HandleFrameClosing(object sender, FormClosingEventArgs e)
        {
            // When the parent MDI form is closing, this frame closes without prompting or
            // restoring the recipe.
            if (e.CloseReason == CloseReason.MdiFormClosing)
            {
                Close();
                return;
            }

            if (MessageBox.Show(WizardClosingMsg, "Wizard", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                e.Cancel = true;
                return;
            }

            // On confirmed cancel the edited recipe is reset from the snapshot in place, so other
            // holders of the object see the restored values.
            if (originalRecipe != null)
            {
                recipe.CopyFrom(originalRecipe);
            }
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Always re-teaches, unlike seed and apply, which teach only when stale; on success the
        /// confidence channel is shown.
        /// </summary>
        void genConfImageButton_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                BeginUpdate();

                if (!teach())
                {
                    Msg.Error("Failed to teach soft-fitting. Please check for valid teaching regions.");
                    return;
                }
                // UpdateTabs may change the mask layer toggle, so the previous setting is saved
                // and restored around it.
                bool maskLayersWereOn = viewer.Gallery.MaskLayersOn;
                viewer.UpdateTabs();
                viewer.ActiveChannelIndex = 1;
                viewer.Gallery.MaskLayersOn = maskLayersWereOn;
            }
            finally
            {
                // Runs even after a failed teach, so the tool, buttons, update bracket and cursor
                // are always restored.
                updateToolState();
                updateControlStates();
                EndUpdate();
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Teaches first if stale, then always seeds, even when the parameters did not change; it
        /// then shows channel 1 with the large seed mask.
        /// </summary>
        void genSeedMaskButton_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                BeginUpdate();

                if (!teachIfNeeded())
                {
                    return;
                }

                int confidenceChanIdx, largeSeedMaskIndex;
                seed(out confidenceChanIdx, out largeSeedMaskIndex);
                // Reassigning the same list makes the viewer reload its fields so that the new
                // masks appear.
                viewer.FList = viewer.FList;
                viewer.ActiveChannelIndex = confidenceChanIdx;
                viewer.ActiveMaskIndex = largeSeedMaskIndex;            
            }
            finally
            {
                updateToolState();
                updateControlStates();
                EndUpdate();
                Cursor = Cursors.Default;
                // After the local work, all fields are also selected in whichever recognition
                // frame is active.
                RecognitionFrame rf = MainForm.Instance.ActiveRecognitionFrame;
                if (rf != null) 
                {
                    rf.SelectAllFovs();
                }
            }
        }

        /// <summary>
        /// Runs only the stale steps of teach and seed before apply; a failed teach stops here, and
        /// the result is shown as channel 0 with the output mask.
        /// </summary>
        [Spec(538)]
        void applyButton_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                if (!teachIfNeeded())
                {
                    return;
                }

                if (!seedIfNeeded())
                {
                    return;
                }

                int outputMaskIndex;
                apply(out outputMaskIndex);

                viewer.FList = viewer.FList;
                viewer.ActiveChannelIndex = 0;
                viewer.ActiveMaskIndex = outputMaskIndex;
            }
            finally
            {
                Cursor = Cursors.Default;
                RecognitionFrame rf = MainForm.Instance.ActiveRecognitionFrame;
                if (rf != null)
                {
                    rf.SelectAllFovs();
                }
            }
        }

        [Spec(532)]
        void OnAddImageClick(object sender, EventArgs e)
        {
            FieldPicker fp = new FieldPicker(additionalTeachingImages.Fields);
            fp.RGBTabDisplay = FieldViewer.CombinedChannelMode_e.CombineFalseColor;
            fp.ImagesAdded += (unused, args) => additionalTeachingImages.Add(args.AddedImages, false);

            if (fp.ShowDialog() == DialogResult.Cancel)
                return;

            List<Field> extractedFields = new List<Field>();
            FourCoord pos = fp.SelectedFramePosition;
            ChannelMaskPair cmPair = fp.ActiveChannelMask;
            foreach (var field in fp.SelectedFields)
            {
                bool containsPixels = field.ContainsPosition((int)pos.Z, (int)pos.T, cmPair.Channel, cmPair.Mask);
                if (containsPixels)
                    extractedFields.Add(field.CopySingleChannelAndMask((int)pos.Z, (int)pos.T, cmPair.Channel, cmPair.Mask, false));
            }
            addTeachingImages(extractedFields.ToArray());
        }

        [Spec(533)]
        void deleteImageButton_Click(object sender, EventArgs e)
        {
            var fovs = viewer.SelectedFovs;
            if (fovs == null || fovs.Count == 0)
            {
                MessageBox.Show(this, "Please select an image to delete.");
                return;
            }
            // Removes the selected fields from both the viewer and fieldView.List, so saving and
            // reordering no longer see them.
            var remainingFields = new FieldList(viewer.FList.Fields.Except(fovs).ToList());
            fieldView.List = remainingFields;
            viewer.FList = remainingFields;
            BeginUpdate();
            viewer.UpdateImages();
            viewer.RefreshPixels();
            updateToolState();
            updateControlStates();
            EndUpdate();
        }
        
        /// <summary>
        /// Tags each new drawing with the current region kind and deselects the other active
        /// regions, leaving only the drawings from this event selected.
        /// </summary>
        private void freehandRegionTool_RegionCreated(object sender, DrawingEventArgs e)
        {
            if (!regionType.HasValue)
            {
                return;
            }

            foreach (RegionDrawing d in freehandRegionTool.ActiveRegions)
            {
                if (!e.Drawings.Contains(d))
                {
                    d.Selected = false;
                }
            }
            e.Drawing.Tag = regionType.Value;
            updateControlStates();
        }

        /// <summary>
        /// Switching tools re-activates the viewer tool and region kind, then refreshes the
        /// buttons.
        /// </summary>
        private void controlPanel_ToolButtonSelected(object sender, EventArgs e)
        {
            updateToolState();
            updateControlStates();
        }

        private void viewer_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            Field[] droppedFields = null;
            if (e.Data.GetDataPresent("SVCell Objects"))
            {
                object data = e.Data.GetData("SVCell Objects");
                if (data is IModel[])
                {
                    var draggedModels = data as IModel[];
                    droppedFields = ArrayUtil.GetElementsOfType<Field>(draggedModels);
                }
            }
            else if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
            {
                object data = e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop);
                if (data is string[])
                {
                    ObjectManager.Instance.SuppressEvents = true;
                    var droppedModels = ObjectManager.Instance.Load(data as string[]);
                    List<Field> fields = new List<Field>();
                    foreach (var model in droppedModels)
                    {
                        if (model is FieldList)
                        {
                            fields.AddRange((model as FieldList).Fields);
                        }
                        else if (model is Field)
                        {
                            fields.Add(model as Field);
                        }
                    }
                    droppedFields = fields.ToArray();
                    ObjectManager.Instance.SuppressEvents = false;
                }
            }

            // A drop that yields no fields is ignored, so the teaching state is left alone.
            if (ArrayUtil.IsNullOrEmpty(droppedFields))
                return;

            addTeachingImages(droppedFields);
            updateToolState();
            updateControlStates();
        }

        private void viewer_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Designers prefer to see a copy added to the drag cursor to indicate that we're performing a copy
            // rather than a move.  Also, have to do this in DragEnter, not DragDrop.
            var draggedModels = e.Data.GetData("SVCell Objects") as IModel[];
            // Only a drag of exactly one field shows the copy effect; other drags keep their
            // effect unchanged.
            if ((draggedModels != null) && (draggedModels.Length == 1) && (draggedModels[0] is Field))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Pushes the reordered teaching list into the viewer, so the viewer order matches what
        /// saveToRecipe stores.
        /// </summary>
        private void HandleFieldOrderChanged(object sender, EventArgs e)
        {
            BeginUpdate();
            viewer.FList = fieldView.List;
            updateToolState();
            updateControlStates();
            EndUpdate();
        }
        #endregion
    }

}
