/*
 * Runs post-processing steps on segmentation masks of image fields and builds the toolbar pop-ups
 * that drive them. Soft refinement, overlap separation and guided partition each take a field's
 * mask for one channel and mask index, clamp a Z/T frame range, and rewrite each non-empty frame
 * through native image conversions. ApplyRecipe chains these steps from a stored recipe, while the
 * OnPP handlers build or fetch a recipe from the active viewer, apply one step to the selected
 * fields and turn the viewer's threshold display off. A reference-mask menu and a toggle handler
 * share a per-mask tag entry named "RefGuidedSelection" that guided partition reads as its
 * reference.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Diagnostics;

using ValbeVio.MainGUI.Modules;
using ValbeVio.SVRecognition.Recipes;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVRecognition.SoftMatching;

using SVCell;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;

using DravoNia;
using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Imaging;

using DevComponents.DotNetBar;
using AlgInterface_m;
using SoftMatching_m;
using System.Drawing;
using System.IO;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVRecognition.PostProcessing
{
    /// <summary>
    /// Registered as a module that is not top level; the last constructed instance is exposed
    /// through the static Instance property.
    /// </summary>
    [Module("Post-Processing", TopLevel = false)]
    public class PostProcessing : SVModule
    {
        /// <summary>
        /// Shared logger for every method here; errors are reported through it rather than thrown.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("PostProcessing");

        /// <summary>
        /// Set at the end of the constructor, so it stays null until an instance is created and
        /// then points at the most recently built one.
        /// </summary>
        protected static PostProcessing instance = null;
        public static PostProcessing Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Tag keys used on a field's channel/mask tag objects: the input key is written by
        /// SetModuleInput, and the output key holds the preview image of soft refinement and is
        /// read by GetModuleOutput.
        /// </summary>
        public static readonly string PostProcessingTag = "PostProcessing";
        public static readonly string PostProcessingInputTag = PostProcessingTag + "Input";
        public static readonly string PostProcessingOutputTag = PostProcessingTag + "Output";

        /// <summary>
        /// Size threshold control shown in the soft-refinement pop-up; OnPopupContainerLoad
        /// replaces this reference with a new control each time the pop-up loads, and ApplyOp and
        /// OnPPSoftRefine read its Value.
        /// </summary>
        private SingleComboTrackBar softRefinementSizeTrackBar;
        public SingleComboTrackBar SoftRefinementSizeTrackBar
        {
            get { return softRefinementSizeTrackBar; }
            set { softRefinementSizeTrackBar = value; }
        }

        public override string TreeViewIconsName
        {
            get { return "Brown"; }
        }

        public PostProcessing()
        {
            // Default slider goes from 0 to 1000 starting at 300, with an exponent of 2 passed to
            // the control.
            softRefinementSizeTrackBar = new SingleComboTrackBar();
            softRefinementSizeTrackBar.Name = "softRefinementSizeTrackBar";
            softRefinementSizeTrackBar.Minimum = 0;
            softRefinementSizeTrackBar.Maximum = 1000;
            softRefinementSizeTrackBar.Exponent = 2;
            softRefinementSizeTrackBar.Value = 300;
            softRefinementSizeTrackBar.Size = new System.Drawing.Size(320, 40);
            // Subscribes to toggle clicks so a reference-mask choice in the guided-partition menu
            // is stored on the active field.
            ToolBarAndMenuManager.Instance.ToggleItemClicked += new EventHandler(Instance_ToggleItemClicked);

            instance = this;
        }

        /// <summary>
        /// Fills one channel entry with a sub-item per mask of that channel. Each sub-item gets a
        /// name like "RefGuidedMask1-2#Toggle" for channel 1, mask 2, and a Tag of {1, 2} that the
        /// toggle handler reads back; the item matching the current reference pair is pre-checked.
        /// Existing sub-items are cleared first so repeated calls do not duplicate entries.
        /// </summary>
        protected void buildChannelRefMaskMenu(ButtonItem channelItem, Field field, int channelIndex, int selectedRefChannelIndex, int selectedRefMaskIndex)
        {
            channelItem.SubItems.Clear();

            Image[] masks = field.GetMasks(channelIndex);
            for (int maskIndex = 0; maskIndex < masks.Length; maskIndex++)
            {
                string maskName = masks[maskIndex].Name;
                string tag = "RefGuidedMask" + channelIndex + "-" + maskIndex + "#Toggle";
                ButtonItem subItem = new ButtonItem(tag, maskName);
                if (channelIndex == selectedRefChannelIndex && maskIndex == selectedRefMaskIndex)
                    subItem.Checked = true;
                subItem.Tag = new int[] { channelIndex, maskIndex };
                channelItem.SubItems.Add(subItem);
            }
        }

        /// <summary>
        /// Rebuilds the reference-mask menu under mainButton from the active recognition frame's
        /// channel tabs. Does nothing if the button, the frame or its active field is missing.
        /// </summary>
        public void buildRefMaskMenu(ButtonItem mainButton)
        {
            if (mainButton == null)
                return;

            RecognitionFrame activeForm = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (activeForm == null || activeForm.ActiveFov == null)
                return;

            FieldViewer viewer = activeForm.Viewer;
            int selectedChannelIndex = viewer.ActiveChannelIndex;
            int selectedMaskIndex = viewer.ActiveMaskIndex;

            // -1/-1 means no reference chosen, so no sub-item is checked unless a saved choice is
            // found below.
            int selectedRefChannelIndex = -1;
            int selectedRefMaskIndex = -1;
            // A choice stored on the active field's current channel/mask wins; otherwise, in learn
            // mode, the reference pair saved in the channel's post-processing recipe is used when
            // guided partition is enabled there.
            int[] selectedRef = viewer.ActiveFov.GetChannelMaskTagObject(selectedChannelIndex, selectedMaskIndex, "RefGuidedSelection") as int[];
            if (selectedRef != null)
            {
                selectedRefChannelIndex = selectedRef[0];
                selectedRefMaskIndex = selectedRef[1];
            }
            else
            {
                PostProcessingRecipe ppRecipe = null;
                RecognitionChannelSubRecipe chanRcpe = SVRecognition.Instance.SelectRecognitionChannelSubRecipe<RecognitionRecipe>(viewer, false);
                if (chanRcpe != null)
                    ppRecipe = (PostProcessingRecipe)chanRcpe.PostProcessingRecipe;
                if (CoreModule.InLearnMode && ppRecipe != null && ppRecipe.DoGuidedPartition && ppRecipe.GuidedPartitionReferenceID != null)
                {
                    selectedRefChannelIndex = ((int[])ppRecipe.GuidedPartitionReferenceID)[0];
                    selectedRefMaskIndex = ((int[])ppRecipe.GuidedPartitionReferenceID)[1];
                }
            }

            // The menu is built from scratch on each call, one entry per tab in tab order.
            mainButton.SubItems.Clear();
            ButtonItem channelItem = null;
            string channelName = null;
            string tag = null;
            for (int t = 0; t < viewer.ChanTabs.Tabs.Count; t++)
            {
                TabItem tabItem = viewer.ChanTabs.Tabs[t];
                int channelIndex = t;
                // The combined tab maps to channel index -1, so its masks are looked up with that
                // index and its menu tags read "RefGuidedMask-1-...".
                if (FieldViewer.IsCombinedTabItem(tabItem))
                    channelIndex = -1;
                channelName = tabItem.Text;
                tag = tabItem.Name;
                channelItem = new ButtonItem(tag, channelName);
                buildChannelRefMaskMenu(channelItem, viewer.ActiveFov, channelIndex, selectedRefChannelIndex, selectedRefMaskIndex);
                mainButton.SubItems.Add(channelItem);
            }
        }

        /// <summary>
        /// Handles toggle clicks from the toolbar manager. Only checked items whose base name
        /// starts with "RefGuidedMask" are handled; their Tag gives the channel and mask pair
        /// chosen as reference.
        /// </summary>
        private void Instance_ToggleItemClicked(object sender, EventArgs e)
        {
            ButtonItem item = sender as ButtonItem;
            if (item == null)
                return;

            if (ToolBarAndMenuManager.Instance.GetItemBaseName(item).StartsWith("RefGuidedMask") && item.Checked)
            {
                RecognitionFrame activeForm = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                if (activeForm == null)
                    return;
                FieldViewer viewer = activeForm.Viewer;

                int selectedChannelIndex = viewer.ActiveChannelIndex;
                int selectedMaskIndex = viewer.ActiveMaskIndex;

                // Items built by buildChannelRefMaskMenu carry an int[2] tag; anything else is
                // ignored here.
                int[] selectedItem = item.Tag as int[];
                if (selectedItem == null) return;
                int channelIndex = selectedItem[0];
                int maskIndex = selectedItem[1];

                // The choice is kept per target channel/mask of the active field. When none exists
                // yet, a fresh {0, 0} array is stored first and then filled in place with the
                // picked pair.
                int[] selectedRef = viewer.ActiveFov.GetChannelMaskTagObject(selectedChannelIndex, selectedMaskIndex, "RefGuidedSelection") as int[];
                if (selectedRef == null)
                {
                    selectedRef = new int[] { 0, 0 };
                    viewer.ActiveFov.SetChannelMaskTagObject(selectedChannelIndex, selectedMaskIndex, "RefGuidedSelection", selectedRef, false);
                }

                selectedRef[0] = channelIndex;
                selectedRef[1] = maskIndex;
            }
        }

        /// <summary>
        /// Stores the given image on the field under the input tag for the given channel and mask;
        /// the final argument true is passed to the tag setter unchanged.
        /// </summary>
        public static void SetModuleInput(Field field, int channelIndex, int maskIndex, Image input)
        {
            field.SetChannelMaskTagObject(channelIndex, maskIndex, PostProcessingInputTag, input, true);
        }

        /// <summary>
        /// Returns the image held under the output tag, or null when the tag is missing or holds
        /// something other than an Image.
        /// </summary>
        public static Image GetModuleOutput(Field field, int channelIndex, int maskIndex)
        {
            return field.GetChannelMaskTagObject(channelIndex, maskIndex, PostProcessingOutputTag) as Image;
        }

        /// <summary>
        /// Applies a stored recipe to each non-null field in one job, advancing the job once per
        /// field. The excludeGuidedPartition flag splits the work into two passes: when true, soft
        /// refinement and overlap separation run and guided partition is skipped; when false, only
        /// guided partition runs. The soft-fitting partition sub-recipe runs in either pass when
        /// present. A failing step is logged and makes the result false, but the remaining steps
        /// and fields still run.
        /// </summary>
        public bool ApplyRecipe(Field[] fields, int channelIndex, int maskIndex, PostProcessingRecipe recipe, ZTRange recipeTRange, bool excludeGuidedPartition, IJobController jobController)
        {
            using (IJob job = jobController.StartJob("Post processing..."))
            {
                bool result = true;
                foreach (Field field in fields)
                {
                    if (field != null)
                    {
                        if (recipe.DoSoftRefinement)
                        {
                            if (excludeGuidedPartition)
                            {
                                // preview is false, so the refined result overwrites the field's
                                // own mask rather than the output tag.
                                if (!applySoftRefinement(field, channelIndex, maskIndex, recipe, recipeTRange, false))
                                {
                                    Msg.Error("Error applying soft-refinement to field {0}.", field.Name);
                                    result = false;
                                }
                            }
                        }
                        if (recipe.DoOverlapSep)
                        {
                            if (excludeGuidedPartition)
                            {
                                if (!applyOverlapSeparation(field, channelIndex, maskIndex, recipe, recipeTRange))
                                {
                                    Msg.Error("Error applying overlap-separation to field {0}.", field.Name);
                                    result = false;
                                }
                            }
                        }
                        if (recipe.DoGuidedPartition)
                        {
                            if (!excludeGuidedPartition)
                            {
                                if (!applyGuidedPartition(field, channelIndex, maskIndex, recipe, recipeTRange))
                                {
                                    Msg.Error("Error applying guided-partition to field {0}.", field.Name);
                                    result = false;
                                }
                            }
                        }
                        if (recipe.SFPartitionRecipe != null)
                        {
                            // Delegated to the partition learning module one field at a time, with
                            // the same job controller.
                            if (!PartitionLearning.Instance.ApplyRecipe(new Field[] { field }, channelIndex, maskIndex, recipe.SFPartitionRecipe, recipeTRange, jobController))
                            {
                                Msg.Error("Error applying soft-fitting partition to field {0}.", field.Name);
                                result = false;
                            }
                        }
                        job.Advance();
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Applies soft refinement to a field. In preview the result is put in the PostProcessingOutputTag tag object.
        /// </summary>
        /// <param name="channelIndex">
        /// Targeting channel index.
        /// </param>
        protected bool applySoftRefinement(Field field, int channelIndex, int maskIndex, PostProcessingRecipe recipe, ZTRange recipeTRange, bool preview)
        {
            // A threshold below 1 means nothing to refine, so it counts as success without
            // touching the mask.
            if (field == null || recipe == null)
                return false;
            if (recipe.SoftRefinementSizeThreshold < 1)
                return true;

            Image outputMask = null;
            Image inputMask = field.GetMask(channelIndex, maskIndex);
            if (inputMask == null)
            {
                Msg.Error("Failed to get segmentation mask.");
                return false;
            }
            // In preview the result goes to a separate image under the output tag, leaving the
            // input mask untouched; otherwise input and output are the same image and each frame
            // is refined in place.
            if (preview)
            {
                outputMask = SoftMatching.SoftMatching.getTaggedImage(field, channelIndex, maskIndex, PostProcessingOutputTag, true);
            }
            else
            {
                outputMask = inputMask;
            }

            // The frame range defaults to the whole field and is narrowed by the finite axes of
            // recipeTRange. For example, with BaseDepth 10 and a Z range of 2..20 step 3, z visits
            // 2, 5 and 8; the T axis is narrowed the same way.
            int zStart = 0;
            int zEnd = field.BaseDepth - 1;
            int zStep = 1;
            int tStart = 0;
            int tEnd = field.BaseSpan - 1;
            int tStep = 1;
            if (recipeTRange != null)
            {
                if (!recipeTRange.Z.IsInfinite)
                {
                    zStart = Math.Max(zStart, recipeTRange.Z.Min);
                    zEnd = Math.Min(zEnd, recipeTRange.Z.Max);
                    zStep = recipeTRange.Z.Interval;
                }
                if (!recipeTRange.T.IsInfinite)
                {
                    tStart = Math.Max(tStart, recipeTRange.T.Min);
                    tEnd = Math.Min(tEnd, recipeTRange.T.Max);
                    tStep = recipeTRange.T.Interval;
                }
            }
            // When the parent channel recipe fixes a single frame, the T range is collapsed to the
            // one frame that the offset maps from tStart..tEnd, and the output is marked as fixed
            // in T.
            RecognitionChannelSubRecipe cRecipe = recipe.ParentRecipe as RecognitionChannelSubRecipe;
            if (cRecipe != null && cRecipe.SingleFrameOffset != null)
            {
                outputMask.IsFixedT = true;
                int t = (int)cRecipe.SingleFrameOffset.Map(tStart, tEnd, 0);
                tStart = tEnd = t;
            }
            else
            {
                outputMask.IsFixedT = false;
            }

            for (int z = zStart; z <= zEnd; z += zStep)
            {
                for (int t = tStart; t <= tEnd; t += tStep)
                {
                    // Empty frames are skipped, so they keep whatever the output already holds.
                    if (!inputMask.IsEmptyBlock(z, t))
                    {
                        int sizeThreshold = recipe.SoftRefinementSizeThreshold;
                        // The frame is converted to a native row-wise image, refined with the same
                        // value as both size limits and written back into that same image, then
                        // copied into the output at the same z and t; the using block releases the
                        // native image after each frame.
                        using (FENDEVO.SVRowWiseImage dual = inputMask.ConvertToSVRowWiseImage(z, t))
                        {
                            InteractiveSegWrapper.AutoRefineSegmentation(dual, sizeThreshold, sizeThreshold, dual);
                            FENDEVOManagedInterface.ConvertFromSVRowWiseImage(dual, outputMask, z, t);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Applies soft refinement to the active mask of the active viewer; see the overload for
        /// the details.
        /// </summary>
        public void ApplyOp(bool preview)
        {
            IViewerForm activeForm = MainForm.Instance.ActiveMdiChild as IViewerForm;
            if (activeForm == null)
                return;
            FieldViewer viewer = activeForm.Viewer;
            ApplyOp(preview, viewer.ActiveMaskIndex);
        }

        /// <summary>
        /// Soft-refines the given mask index of every field in the viewer's list, using the current
        /// slider value as the size threshold and only the viewer's current T. With preview true
        /// the result goes to the output tag and the recipe lookup is asked not to create one; with
        /// false the masks are overwritten.
        /// </summary>
        public void ApplyOp(bool preview, int maskIndex)
        {
            IViewerForm activeForm = MainForm.Instance.ActiveMdiChild as IViewerForm;
            if (activeForm == null)
                return;
            FieldViewer viewer = activeForm.Viewer;

            if (viewer.FList == null || viewer.FList.Fields == null || viewer.FList.Fields.Count == 0)
                return;
            IList<Field> fields = viewer.FList.Fields;

            // A pending threshold display is first saved into the mask so refinement works on what
            // the user sees; the display is switched off at the end.
            if (viewer.Gallery.ThresholdOn)
                SVRecognition.Instance.SaveThresholdToMask(viewer);

            int channelIndex = viewer.ActiveChannelIndex;
            
            PostProcessingRecipe recipe = null;

            // In learn mode, when no recipe or a recognition recipe is selected in the tree, the
            // channel's post-processing recipe is fetched or created so the slider value and flag
            // are recorded in it; otherwise a throwaway recipe is used.
            if (CoreModule.InLearnMode)
            {
                IRecipe rools = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject as IRecipe;
                if (rools == null || rools is RecognitionRecipe)
                {
                    RecognitionChannelSubRecipe chanRcpe = SVRecognition.Instance.SelectRecognitionChannelSubRecipe<RecognitionRecipe>(viewer, !preview);
                    if (chanRcpe == null) chanRcpe = new RecognitionChannelSubRecipe();
                    if (chanRcpe.PostProcessingRecipe == null) chanRcpe.PostProcessingRecipe = new PostProcessingRecipe();
                    recipe = chanRcpe.PostProcessingRecipe as PostProcessingRecipe;
                } else
                {
                    recipe = null;
                }
            }

            if (recipe == null)
                recipe = new PostProcessingRecipe();
            recipe.DoSoftRefinement = true;
            recipe.SoftRefinementSizeThreshold = softRefinementSizeTrackBar.Value;

            // The range is built from the viewer's current T only, so one time point is processed
            // per call.
            ZTRange recipeTRange = new ZTRange(viewer.T, viewer.T, 1);
            foreach (Field field in fields)
            {
                if (field != null)
                    applySoftRefinement(field, channelIndex, maskIndex, recipe, recipeTRange, preview);
            }

            viewer.Gallery.ThresholdOn = false;
        }

        /// <summary>
        /// Toolbar handler: soft-refines the active mask in place on the selected fields. When
        /// nothing is selected the active field becomes the selection first; a negative mask index
        /// means no mask is active and the call stops.
        /// </summary>
        public void OnPPSoftRefine()
        {
            IViewerForm activeForm = MainForm.Instance.ActiveMdiChild as IViewerForm;
            if (activeForm == null)
                return;
            FieldViewer viewer = activeForm.Viewer;

            if (viewer.SelectedFovs == null || viewer.SelectedFovs.Count == 0)
            {
                if (viewer.ActiveFov == null)
                    return;
                Field[] fields = new Field[] { viewer.ActiveFov };
                viewer.Gallery.SelectedFovs = fields;
            }
            IList<Field> fovs = viewer.SelectedFovs;

            if (viewer.Gallery.ThresholdOn)
                SVRecognition.Instance.SaveThresholdToMask(viewer);

            int channelIndex = viewer.ActiveChannelIndex;
            int maskIndex = viewer.ActiveMaskIndex;
            if (maskIndex < 0)
                return;

            // In learn mode the channel recipe is requested with creation allowed, and the slider
            // value is written into its post-processing recipe so it is kept with the learned
            // recipe.
            PostProcessingRecipe recipe = null;
            if (CoreModule.InLearnMode)
            {
                IRecipe rools = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject as IRecipe;
                if (rools == null || rools is RecognitionRecipe)
                {
                    RecognitionChannelSubRecipe chanRcpe = SVRecognition.Instance.SelectRecognitionChannelSubRecipe<RecognitionRecipe>(viewer, true);
                    if (chanRcpe.PostProcessingRecipe == null) chanRcpe.PostProcessingRecipe = new PostProcessingRecipe();
                    recipe = chanRcpe.PostProcessingRecipe as PostProcessingRecipe;
                } else
                {
                    recipe = null;
                }
            }
            
            if (recipe == null)
                recipe = new PostProcessingRecipe();
            recipe.DoSoftRefinement = true;
            recipe.SoftRefinementSizeThreshold = softRefinementSizeTrackBar.Value;

            ZTRange recipeTRange = new ZTRange(viewer.T, viewer.T, 1);
            foreach (Field field in fovs)
            {
                if (field != null)
                    applySoftRefinement(field, channelIndex, maskIndex, recipe, recipeTRange, false);
            }

            viewer.Gallery.ThresholdOn = false;
        }

        /// <summary>
        /// Runs native overlap separation on one mask using the channel's own image as the
        /// intensity source. Returns false when the field, its channels, the recipe, the channel
        /// image or the mask is missing; a failing native call is only logged, so the method
        /// otherwise returns true. The frame range and single-frame handling match
        /// applySoftRefinement.
        /// </summary>
        protected bool applyOverlapSeparation(Field field, int channelIndex, int maskIndex, PostProcessingRecipe recipe, ZTRange recipeTRange)
        {
            if (field == null || field.Channels == null || recipe == null)
                return false;
            Image srcImage = null;
            // A negative or out-of-range channel index leaves the source null, which ends the call
            // with false.
            if (channelIndex >= 0 && channelIndex < field.Channels.Count)
                srcImage = (Image)field.Channels[channelIndex];
            if (srcImage == null)
                return false;
            Image maskImage = field.GetMask(channelIndex, maskIndex);
            if (maskImage == null)
                return false;

            int zStart = 0;
            int zEnd = field.BaseDepth - 1;
            int zStep = 1;
            int tStart = 0;
            int tEnd = field.BaseSpan - 1;
            int tStep = 1;
            if (recipeTRange != null)
            {
                if (!recipeTRange.Z.IsInfinite)
                {
                    zStart = Math.Max(zStart, recipeTRange.Z.Min);
                    zEnd = Math.Min(zEnd, recipeTRange.Z.Max);
                    zStep = recipeTRange.Z.Interval;
                }
                if (!recipeTRange.T.IsInfinite)
                {
                    tStart = Math.Max(tStart, recipeTRange.T.Min);
                    tEnd = Math.Min(tEnd, recipeTRange.T.Max);
                    tStep = recipeTRange.T.Interval;
                }
            }

            RecognitionChannelSubRecipe cRecipe = recipe.ParentRecipe as RecognitionChannelSubRecipe;
            if (cRecipe != null && cRecipe.SingleFrameOffset != null)
            {
                maskImage.IsFixedT = true;
                int t = (int)cRecipe.SingleFrameOffset.Map(tStart, tEnd, 0);
                tStart = tEnd = t;
            }
            else
            {
                maskImage.IsFixedT = false;
            }
 
            for (int z = zStart; z <= zEnd; z += zStep)
            {
                for (int t = tStart; t <= tEnd; t += tStep)
                {
                    FENDEVO.SVImage srcImg = null;
                    if (srcImage != null)
                    {
                        if (srcImage.IsEmptyBlock(z, t))
                            continue;
                        srcImg = srcImage.ConvertToSVImage(z, t);
                    }
                    else
                    {
                        using (Bitmap bmp = ImageVis.ToBitmap(field, z, t, OnMissing.ReturnBlank))
                        {
                            if (bmp == null)
                                continue;
                            byte[] dat = ImageUtil.GetGrayscale(bmp, GrayscaleMethod.Equal);
                            srcImg = new FENDEVO.SVImage(dat, bmp.Width, bmp.Height);
                        }
                    }

                    // Frames with an empty mask are skipped, so nothing is written for them.
                    if (maskImage.IsEmptyBlock(z, t))
                        continue;
                    FENDEVO.SVImage dstImg = maskImage.ConvertToSVImage(z, t);
                    // The recipe's separation type is passed straight to the native call (0, 1 or
                    // 2 when set by OnPPOverlapSeparation), and the destination image is also the
                    // output, so the mask frame is changed in place before being copied back.
                    int type = recipe.OverlapSepType;
                    bool res = SVCellAlgInterfaceWrapper.OverlapSeparation(srcImg, dstImg, type, dstImg);
                    if (!res)
                        Msg.Error("Error performing overlap separation.");

                    FENDEVOManagedInterface.ConvertFromSVImage(dstImg, maskImage, z, t);

                    // Native images are released after each frame; frames skipped by continue
                    // never created the mask-side image.
                    if (srcImg != null) 
                        srcImg.Dispose();
                    if (dstImg != null) 
                        dstImg.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Toolbar handler: separates touching objects in the active mask of the selected fields at
        /// the viewer's current T. Requires a recognition frame, a selection and an active mask,
        /// and converts any threshold display into the mask first.
        /// </summary>
        public void OnPPOverlapSeparation()
        {
            RecognitionFrame activeForm = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (activeForm == null)
                return;
            FieldViewer viewer = activeForm.Viewer;

            IList<Field> fovs = viewer.SelectedFovs;
            if (fovs == null || fovs.Count == 0)
                return;

            if (viewer.Gallery.ThresholdOn)
                SVRecognition.Instance.OnThresholdToSegMask();

            int channelIndex = viewer.ActiveChannelIndex;
            int maskIndex = viewer.ActiveMaskIndex;
            if (maskIndex < 0)
                return;

            PostProcessingRecipe recipe = null;
            if (CoreModule.InLearnMode)
            {
                RecognitionChannelSubRecipe chanRcpe = SVRecognition.Instance.SelectRecognitionChannelSubRecipe<RecognitionRecipe>(viewer, true);
                if (chanRcpe.PostProcessingRecipe == null) chanRcpe.PostProcessingRecipe = new PostProcessingRecipe();
                recipe = chanRcpe.PostProcessingRecipe as PostProcessingRecipe;
            }
            else
            {
                recipe = new PostProcessingRecipe();
            }

            // The size comes from the checked sub-item of the last clicked toolbar button: "Small"
            // maps to 0, "Medium" to 1, "Large" to 2; any other text falls back to 0. With no
            // checked item the user is asked to pick one and nothing runs.
            var activeButton = ToolBarAndMenuManager.Instance.LastClickedItem;
            var selectedItem = ToolBarAndMenuManager.Instance.GetCheckedSubItem(activeButton);
            if (selectedItem == null)
            {
                Msg.Error("Please select an overlay-separation type.");
                return;
            }
            int selectedType = 0;
            switch (selectedItem.Text)
            {
                case "Small" :
                    selectedType = 0;
                    break;
                case "Medium":
                    selectedType = 1;
                    break;
                case "Large":
                    selectedType = 2;
                    break;
            }

            recipe.DoOverlapSep = true;
            recipe.OverlapSepType = selectedType;

            ZTRange recipeTRange = new ZTRange(viewer.T, viewer.T, 1);
            foreach (Field field in fovs)
            {
                if (field != null)
                    applyOverlapSeparation(field, channelIndex, maskIndex, recipe, recipeTRange);
            }

            viewer.Gallery.ThresholdOn = false;
        }

        /// <summary>
        /// Splits the objects in the target mask using a second mask as a guide, frame by frame,
        /// with a native partition call. Requires a model for the channel (the field itself when
        /// the channel index is negative), the target mask and the reference mask named by
        /// GuidedPartitionReferenceID as a {channel, mask} pair. Stops with false at the first
        /// failing frame, leaving earlier frames already changed.
        /// </summary>
        protected bool applyGuidedPartition(Field field, int channelIndex, int maskIndex, PostProcessingRecipe recipe, ZTRange recipeTRange)
        {
            if (field == null || recipe == null)
                return false;

            IModel model = null;
            if (channelIndex >= 0)
            {
                if (channelIndex < field.Channels.Count)
                    model = field.Channels[channelIndex] as IModel;
            }
            else
            {
                model = field;
            }
            if (model == null)
                return false;

            Image segMask = field.GetMask(channelIndex, maskIndex);
            if (segMask == null)
            {
                Msg.Error("Channel {0} of field {1} does not have a segmentation mask.", channelIndex, field.Name);
                return false;
            }
            int[] refMaskID = (int[])recipe.GuidedPartitionReferenceID;
            Image refMask = field.GetMask(refMaskID[0], refMaskID[1]);
            if (refMask == null)
            {
                Msg.Error("The reference segmentation mask is not defined for field {0}.", field.Name);
                return false;
            }

            int zStart = 0;
            int zEnd = field.BaseDepth - 1;
            int zStep = 1;
            int tStart = 0;
            int tEnd = field.BaseSpan - 1;
            int tStep = 1;
            if (recipeTRange != null)
            {
                if (!recipeTRange.Z.IsInfinite)
                {
                    zStart = Math.Max(zStart, recipeTRange.Z.Min);
                    zEnd = Math.Min(zEnd, recipeTRange.Z.Max);
                    zStep = recipeTRange.Z.Interval;
                }
                if (!recipeTRange.T.IsInfinite)
                {
                    tStart = Math.Max(tStart, recipeTRange.T.Min);
                    tEnd = Math.Min(tEnd, recipeTRange.T.Max);
                    tStep = recipeTRange.T.Interval;
                }
            }
            // Unlike the other steps, IsFixedT is only set here and never reset to false when no
            // single frame is configured.
            RecognitionChannelSubRecipe cRecipe = recipe.ParentRecipe as RecognitionChannelSubRecipe;
            if (cRecipe != null && cRecipe.SingleFrameOffset != null)
            {
                segMask.IsFixedT = true;
                int t = (int)cRecipe.SingleFrameOffset.Map(tStart, tEnd, 0);
                tStart = tEnd = t;
            }

            Stopwatch watch = new Stopwatch();

            // Connectivity passed to the native call: 4 when the recipe asks for four-connected
            // partition, otherwise 8.
            int type = recipe.FourConnectedGuidedPartition ? 4 : 8;
            int count = 0;
            for (int z = zStart; z <= zEnd; z += zStep)
            {
                for (int t = tStart; t <= tEnd; t += tStep)
                {
                    // Only frames where both masks have content are processed; the others keep
                    // their current segmentation.
                    if (!segMask.IsEmptyBlock(z, t) && !refMask.IsEmptyBlock(z, t))
                    {
                        try
                        {
                            // The stopwatch times each frame and is reset after logging, so each
                            // debug line reports one frame's time.
                            watch.Start();
                            using (FENDEVO.SVRowWiseImage dstImg = segMask.ConvertToSVRowWiseImage(z, t))
                            {
                                using (FENDEVO.SVRowWiseImage refImg = refMask.ConvertToSVRowWiseImage(z, t))
                                {
                                    // The reference and target are both converted to native
                                    // row-wise images; the target is also the output and is copied
                                    // back into segMask only when the call succeeds.
                                    bool res = SVCellAlgInterfaceWrapper.AZOIPartition(refImg, dstImg, type, dstImg);
                                    if (!res)
                                    {
                                        Msg.Error("Error performing guided partition on field {0} at frame {1},{2}.", field.Name, z, t);
                                        return false;
                                    }
                                    FENDEVOManagedInterface.ConvertFromSVRowWiseImage(dstImg, segMask, z, t);
                                }
                            }
                            watch.Stop();
                            Msg.Debug("{0}: Processed frame z={1} t={2}).", recipe.GetType().Name, z, t);
                            Msg.Debug("Guided-partition elapsed time: {0} seconds", (float)watch.ElapsedMilliseconds / 1000.0f);
                            watch.Reset();
                        }
                        catch
                        {
                            Msg.Error("Error performing guided partition on field {0} at frame {1},{2}.", field.Name, z, t);
                            if (Directory.Exists(@"C:/imagesTmp"))
                            {
                                using (var bitmap = ImageVis.ToBitmap(segMask, z, t, OnMissing.ReturnBlank))
                                {
                                    using (var bitmap2 = ImageVis.ToBitmap(refMask, z, t, OnMissing.ReturnBlank))
                                    {
                                        bitmap.Save(@"C:/imagesTmp/debug_segMask.bmp");
                                        bitmap2.Save(@"C:/imagesTmp/debug_refMask.bmp");
                                    }
                                }
                            }
                            return false;
                        }                    
                    }
                    count++;
                }
            }

            return true;
        }

        /// <summary>
        /// Toolbar handler: runs guided partition on the active mask of the selected fields at the
        /// viewer's current T, then refreshes the frame. The reference pair is taken from the
        /// active field's "RefGuidedSelection" tag, falling back in learn mode to the one saved in
        /// the channel recipe.
        /// </summary>
        public void OnPPGuidedPartition()
        {
            RecognitionFrame activeForm = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (activeForm == null)
                return;
            FieldViewer viewer = activeForm.Viewer;

            IList<Field> fovs = viewer.SelectedFovs;
            if (fovs == null || fovs.Count == 0)
                return;

            if (viewer.Gallery.ThresholdOn)
                SVRecognition.Instance.OnThresholdToSegMask();

            int channelIndex = viewer.ActiveChannelIndex;
            int maskIndex = viewer.ActiveMaskIndex;
            if (maskIndex < 0)
                return;

            PostProcessingRecipe recipe = null;
            if (CoreModule.InLearnMode)
            {
                RecognitionChannelSubRecipe chanRcpe = SVRecognition.Instance.SelectRecognitionChannelSubRecipe<RecognitionRecipe>(viewer, true);
                if (chanRcpe.PostProcessingRecipe == null) chanRcpe.PostProcessingRecipe = new PostProcessingRecipe();
                recipe = chanRcpe.PostProcessingRecipe as PostProcessingRecipe;
            }
            else
            {
                recipe = new PostProcessingRecipe();
            }

            int[] refMaskID = viewer.ActiveFov.GetChannelMaskTagObject(channelIndex, maskIndex, "RefGuidedSelection") as int[];
            if (refMaskID == null)
            {
                PostProcessingRecipe ppRecipe = null;
                RecognitionChannelSubRecipe chanRcpe = SVRecognition.Instance.SelectRecognitionChannelSubRecipe<RecognitionRecipe>(viewer, false);
                if (chanRcpe != null)
                    ppRecipe = (PostProcessingRecipe)chanRcpe.PostProcessingRecipe;
                if (CoreModule.InLearnMode && ppRecipe != null && ppRecipe.DoGuidedPartition && ppRecipe.GuidedPartitionReferenceID != null)
                {
                    refMaskID = (int[])ppRecipe.GuidedPartitionReferenceID;
                }
            }
            // A missing pair or a negative mask index means no reference was picked, so the user
            // is prompted and nothing runs.
            if (refMaskID == null || refMaskID[1] < 0)
            {
                Msg.Error("Please select the reference mask.");
                return;
            }
            // The chosen pair is written into the recipe, which in learn mode is the channel's
            // stored post-processing recipe, so later ApplyRecipe calls reuse it.
            recipe.DoGuidedPartition = true;
            recipe.GuidedPartitionReferenceID = refMaskID;

            ZTRange recipeTRange = new ZTRange(viewer.T, viewer.T, 1);
            foreach (Field field in fovs)
            {
                if (field != null)
                    applyGuidedPartition(field, channelIndex, maskIndex, recipe, recipeTRange);
            }

            viewer.Gallery.ThresholdOn = false;

            FormsUtil.Refresh(activeForm);
        }

        /// <summary>
        /// Fills the pop-up for the soft-refinement button with a freshly built slider; other
        /// buttons fall through to the base handler. The slider maximum is a quarter of the active
        /// field's pixel area, e.g. a 1000x800 extent gives 200000, or the previous maximum when no
        /// field is active.
        /// </summary>
        public override void OnPopupContainerLoad(BaseItem item)
        {
            ButtonItem ctl = item as ButtonItem;
            if (ctl == null)
                return;

            Control showControl = null;

            string baseName = ToolBarAndMenuManager.Instance.GetItemBaseName(ctl.Name);
            if (baseName == "PPSoftRefine")
            {
                int thresholdMax;
                RecognitionFrame activeForm = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                if (activeForm == null || activeForm.ActiveFov == null)
                    thresholdMax = this.softRefinementSizeTrackBar.Maximum;
                else
                    thresholdMax = (int)(0.25 * (activeForm.ActiveFov.Extent.Width * activeForm.ActiveFov.Extent.Height)); 

                SingleComboTrackBar newtrackBar = new SingleComboTrackBar();
                // When the maximum has not changed, the previous slider's settings and value are
                // carried over; otherwise the value resets to 300 and ticks are placed at one
                // hundredth of the maximum, e.g. every 2000 for a maximum of 200000.
                if (thresholdMax == this.softRefinementSizeTrackBar.Maximum)
                {
                    newtrackBar.Location = softRefinementSizeTrackBar.Location;
                    newtrackBar.Maximum = softRefinementSizeTrackBar.Maximum;
                    newtrackBar.Minimum = softRefinementSizeTrackBar.Minimum;
                    newtrackBar.Exponent = softRefinementSizeTrackBar.Exponent;
                    newtrackBar.Name = softRefinementSizeTrackBar.Name;
                    newtrackBar.Size = softRefinementSizeTrackBar.Size;
                    newtrackBar.TickFrequency = softRefinementSizeTrackBar.TickFrequency;
                    newtrackBar.Value = softRefinementSizeTrackBar.Value;
                }
                else
                {
                    newtrackBar.Location = softRefinementSizeTrackBar.Location;
                    newtrackBar.Name = softRefinementSizeTrackBar.Name;
                    newtrackBar.Size = softRefinementSizeTrackBar.Size;
                    newtrackBar.Maximum = thresholdMax;
                    newtrackBar.Minimum = softRefinementSizeTrackBar.Minimum;
                    newtrackBar.Exponent = softRefinementSizeTrackBar.Exponent;
                    newtrackBar.TickFrequency = newtrackBar.Maximum / 100;
                    newtrackBar.Value = 300;
                }
                                   
                // The stored reference is swapped to the new control so ApplyOp and OnPPSoftRefine
                // read the value the user sets in this pop-up.
                softRefinementSizeTrackBar = newtrackBar;
                showControl = newtrackBar;
            }

            if (showControl == null)
            {
                base.OnPopupContainerLoad(item);
                return;
            }

            // The container is sized to the control and the control is placed at its client
            // origin.
            PopupContainerControl containerControl = ctl.PopupContainerControl;
            containerControl.Controls.Add(showControl);
            showControl.Location = containerControl.ClientRectangle.Location;
            containerControl.ClientSize = showControl.Size;
        }

        /// <summary>
        /// Before the guided-partition pop-up opens, its first sub-item is turned into a "Reference
        /// Mask" menu and its sub-items are rebuilt, so the listed channels, masks and checked
        /// reference follow the active field.
        /// </summary>
        public override void OnPopupShowing(BaseItem item)
        {
            ButtonItem ctl = item as ButtonItem;
            if (ctl == null)
                return;

            if (ToolBarAndMenuManager.Instance.GetItemBaseName(ctl) != "PPGuidedPartition")
                return;
            if (ctl.SubItems.Count <= 0)
                return;
            ButtonItem channelItem = ctl.SubItems[0] as ButtonItem;
            channelItem.Text = "Reference Mask";
            channelItem.PopupType = ePopupType.Menu;
            buildRefMaskMenu(channelItem);
        }

        /// <summary>
        /// Looks up the post-processing recipe for a channel and mask of the currently selected
        /// recognition recipe, returning null when any level is missing. When create is true and
        /// only the post-processing recipe is missing, a new one is attached and returned.
        /// </summary>
        protected PostProcessingRecipe getPPRecipe(int channelIndex, int maskIndex, bool create)
        {
            RecognitionRecipe recipe = SVRecognition.Instance.SelectRecognitionRecipe<RecognitionRecipe>(false);
            if (recipe == null || recipe[channelIndex] == null || recipe[channelIndex][maskIndex] == null)
                return null;
            PostProcessingRecipe ppRecipe = (PostProcessingRecipe)recipe[channelIndex][maskIndex].PostProcessingRecipe;
            if (ppRecipe == null)
            {
                if (create)
                {
                    ppRecipe = new PostProcessingRecipe();
                    recipe[channelIndex][maskIndex].PostProcessingRecipe = ppRecipe;
                }
            }
            return ppRecipe;
        }
    }
}
