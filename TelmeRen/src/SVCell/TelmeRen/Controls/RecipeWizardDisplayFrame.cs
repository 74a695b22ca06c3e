using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Media;
using DravoNia.Imaging;
using DravoNia.Modeling;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Support;

using DravoNia.Recipe;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Utility;

namespace SVCell.TelmeRen.Controls
{
    /// <summary>
    /// Allows my synchronization and Field swapping.
    /// </summary>
    public class RecipeWizardDisplayFrame : IFrameSynced
    {
        // Constants
        /// <summary>
        /// Holds the IDs of the objects to disable.
        /// </summary>
        private static readonly List<UIItemID> INVALID_PREVIEW_ITEMS = new List<UIItemID> { 
            UIItemID.MEASUREMENT,
            UIItemID.TRACKING
        };
        /// <summary>
        /// Key used to store field ID for a field
        /// </summary>
        private const string IMAGE_ID_KEY = "ID";

        #region Frame Objects

        /// <summary>
        /// Returns the display frame object this class holds.
        /// </summary>
        public RecognitionFrame DisplayFrame { get; private set; }
        /// <summary>
        /// Holds the FieldList object used to resore the FieldList when
        /// preview removal occurs.
        /// </summary>
        private IFieldListViewModel imageView;
        /// <summary>
        /// Gets or sets the IFieldListViewModel used to manage field lists.
        /// </summary>
        public IFieldListViewModel ImageView
        {
            get { return this.imageView; }
            set
            {
                // Assigning the same view model again does nothing. A new one has its events moved
                // over, is displayed at once, and the preview-restricted tools are re-enabled.
                if (this.imageView != value)
                {
                    // Unregister display from old image view preview

                    if (this.imageView != null)
                    {
                        imageView.FieldOrderChanged -= FieldOrderChangedEvent;
                        imageView.PreviewDisplayChanged -= PreviewDisplayChangedEvent;
                    }

                    this.imageView = value;

                    // Register display for preview

                    if (this.imageView != null)
                    {
                        imageView.FieldOrderChanged += FieldOrderChangedEvent;
                        imageView.PreviewDisplayChanged += PreviewDisplayChangedEvent;
                        // A newly assigned view model always starts out showing its working list,
                        // even if it is currently in preview.
                        updateDisplay(imageView.List);
                    }

                    EnableToolbars();
                }
            }
        }
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Creates a RecipeWizardDisplayFrame using the given IFieldListViewModel
        /// </summary>
        /// <param name="displayFrame"></param>
        /// <param name="vm"></param>
        public RecipeWizardDisplayFrame(RecognitionFrame displayFrame, IFieldListViewModel vm)
            : this(displayFrame)
        {
            this.ImageView = vm;
        }

        /// <summary>
        /// Sets up the display frame to function with my algorithm.
        /// </summary>
        /// <param name="displayFrame"></param>
        public RecipeWizardDisplayFrame(RecognitionFrame displayFrame)
        {
            this.DisplayFrame = displayFrame;
            initToolbars();

            // Both list-order and preview-toggle changes lead to the same refresh. Either one can
            // change which list should be shown.
            FieldOrderChangedEvent = (s, e) => { updatePreviewDisplay(); };
            PreviewDisplayChangedEvent = (s, e) => { updatePreviewDisplay(); };

            // The frame registers at FIRST priority with its guide, so its Sync runs before other
            // synced frames.
            this.DisplayFrame.Guide.Add(this, SyncPriority.FIRST);

            // Set up for mask synchronization

            this.viewerModel = displayFrame.ViewerVM;
            System.Drawing.Color startColor = System.Drawing.Color.Aqua;
            // The mask colour is stored as a fully opaque WPF colour. Transparency is tracked
            // separately in maskTransparency.
            this.maskColor = Color.FromArgb(255, startColor.R, startColor.G, startColor.B);
            this.controller = this.DisplayFrame.Viewer.Gallery.MaskController;
            this.model = this.DisplayFrame.Viewer.Model;

            maskChanged = new DisplayModelChangedHandler(model_MaskDisplayModelChanged);
            model.MaskDisplayModelChanged += maskChanged;

            // The mask handler is removed when the display frame is disposed, so the model no
            // longer calls into this object.
            DisplayFrame.Disposed += (s, e) =>
            {
                model.MaskDisplayModelChanged -= maskChanged;
            };
        }

        /// <summary>
        /// Initializes the toolbars on the given DisplayFrame
        /// </summary>
        private void initToolbars()
        {
            ToolBarSetViewModel tbvm = DisplayFrame.ToolBarViewModel;

            // Disable/hide all objects initially

            tbvm.SetVisible(false);
            tbvm.SetEnabled(false);

            // Create the action to show and enable items.

            Action<UIItemViewModel> enableAction = (UIItemViewModel item) =>
            {
                item.IsVisible = true;
                item.IsEnabled = true;
            };

            // Enable/visible all items

            tbvm.OnAll(enableAction, RecognitionFrame.GetExaminationItemIDs().Where(id => id != UIItemID.EXAMINATION_MEASUREMENT && id != UIItemID.EXAMINATION_TRACKING));
            tbvm.OnAll(enableAction, RecognitionFrame.GetAnalysisItemIDs());
            tbvm.OnAll(enableAction, RecognitionFrame.GetEnhancementItemIDs());
            tbvm.OnAll(enableAction, RecognitionFrame.GetMeasurementItemIDs());
            tbvm.OnAll(enableAction, RecognitionFrame.GetTrackingItemIDs());
        }

        /// <summary>
        /// Updates the display to either the standard list or the preview list.
        /// Also stylizes the toolbar set.
        /// </summary>
        private void updatePreviewDisplay()
        {
            // Determine list to show

            if (imageView.IsShowingPreview)
            {
                // Measurement and tracking are disabled while a preview list is shown and enabled
                // again for the working list.
                DisableToolbars();
                updateDisplay(imageView.PreviewList);
            }
            else
            {
                EnableToolbars();
                updateDisplay(imageView.List);
            }

            // The viewer's preview flag always follows imageView, both when entering and when
            // leaving preview.
            viewerModel.IsPreviewing = imageView.IsShowingPreview; // Notify no-longer previewing
        }

        /// <summary>
        /// Redisplays the Field display only if the display list isn't null.
        /// Gives a frame the ability to stop displaying Fields
        /// </summary>
        /// <param name="displayList"></param>
        private void updateDisplay(FieldList displayList)
        {
            // A frame that is not visible skips the update completely, leaving FList and its
            // listeners untouched.
            if (!DisplayFrame.Visible) {
                return;
            }
            // Display list can't be null

            if (displayList == null)
            {
                DisplayFrame.FList = null;
                return;
            }

            // Mask change events are detached while the list is swapped, so the colour-sync
            // handler does not react to the many mask changes that loading a new list produces.
            // They are attached again at the end.
            model.MaskDisplayModelChanged -= maskChanged;
            DisplayFrame.BeginUpdate();

            IFrameCursor guide = this.DisplayFrame.Guide;

            // Viewer position (Z, T, M) and the active mask and channel are captured before the
            // swap. They are written back after FList is replaced, so the user stays at the same
            // place in the new image set.
            int oldZ = guide.Z;
            int oldT = guide.T;
            int oldM = guide.M;

            int oldM2 = DisplayFrame.Viewer.ActiveMaskIndex;
            int oldM3 = DisplayFrame.Viewer.ActiveChannelIndex;

            // While this is false, Sync ignores guide changes, so the positions the swap passes
            // through are not pushed into imageView.
            isSynchingEnabled = false;
            DisplayFrame.IsFieldSwapping = true;
            bool isLutOn = DisplayFrame.ViewerVM.IsLutOn;
            DisplayFrame.SavePrefs();
            // Intensity mappings are read from the list that is still displayed, keyed by image
            // name. RestoreMapping can then reapply them to images of the same name in the
            // incoming list.
            var possibleLut = DisplayFrame.FList != null ? MapIDToLut(DisplayFrame.FList) : new Dictionary<object, IntensityMap>();

            // The gallery selection is taken as indexes rather than objects because the field
            // objects change with the list. The same positions are reselected after the swap.
            var selIndex = DisplayFrame.Gallery.IndexesOf(DisplayFrame.Gallery.SelectedFovs);

            DisplayFrame.FList = displayList;
            DisplayFrame.Gallery.GetTool<PointerTool>().SelectedIndexes = selIndex;

            // Clear out all the selection now in the Xml Explorer

            MainForm.Instance.SVCellObjectExplorer.OthersTreeView.clearAllSelection();

            RestoreMapping(displayList, possibleLut, isLutOn);

            ImageVis.InitEq(DisplayFrame.Viewer.Model);
            DisplayFrame.IsFieldSwapping = false;

            // Syncing is switched back on before the guide is restored. That way the restored Z, T
            // and M also reach imageView through Sync.
            isSynchingEnabled = true;
            // M is restored before Z and T; this order is kept as written.
            guide.M = oldM;
            guide.Z = oldZ;
            guide.T = oldT;

            DisplayFrame.Viewer.ActiveMaskIndex = oldM2;
            DisplayFrame.Viewer.ActiveChannelIndex = oldM3;

            ViewManager.Instance.Register(DisplayFrame);

            DisplayFrame.UpdateLUTChartTitles();

            if (GlobalInfo.ProductConfiguration == ProductConfig.SVInspect)
            {
                // Enforce same color and transparency on all masks

                syncMasks();
            }

            DisplayFrame.DisplayObjectsIfPresent();

            DisplayFrame.EndUpdate();

            model.MaskDisplayModelChanged += maskChanged;
        }
        #endregion

        #region My Methods

        /// <summary>
        /// Synchronizes all masks in this frame
        /// </summary>
        private void syncMasks()
        {
            foreach (Field field in DisplayFrame.Viewer.FList.Fields)
            {
                for (int c = 0; c < field.Channels.Count; c++)
                {
                    for (int m = 0; m < field.GetMaskCount(c); m++)
                    {
                        // The final false argument is passed on every mask. A single ForceRefresh
                        // after the loops then redraws all of them at once.
                        controller.SetMaskColor(field, DisplayFrame.Viewer, c, m, maskColor, false);
                        controller.SetMaskTransparency(field, c, m, maskTransparency, false);
                    }
                }
            }

            model.MaskModel.ForceRefresh();
        }

        /// <summary>
        /// Returns true if all masks in this frame are in sync.
        /// </summary>
        /// <returns></returns>
        private bool AreMasksInSync()
        {
            return FindUnsyncdMask() == null;
        }

        /// <summary>
        /// Finds a mask whose color or transparency differs from the
        /// synchronized values, or null if there is none.
        /// </summary>
        private Tuple<Field, ChannelMaskPair> FindUnsyncdMask()
        {
            // maskColor is a WPF colour, so it is translated before comparing it with the colours
            // the controller returns.
            var targetColor = WPFUtil.ColorTranslate(maskColor); 
            foreach (Field field in DisplayFrame.Viewer.FList.Fields)
            {
                for (int c = 0; c < field.Channels.Count; c++)
                {
                    for (int m = 0; m < field.GetMaskCount(c); m++)
                    {
						// Mask Color & Transparency tell us everything we want to know.

						if(controller.GetMaskColor(field, c, m).Equals(targetColor) == false || controller.GetMaskTransparency(field, c, m) != maskTransparency)
						{
							return new Tuple<Field,ChannelMaskPair>(field, new ChannelMaskPair(c, m));
						}
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a Dictionary who's values are IntensityMap and
        /// key is the image name.
        /// </summary>
        private Dictionary<object, IntensityMap> MapIDToLut(FieldList list)
        {
            Dictionary<object, IntensityMap> map = new Dictionary<object, IntensityMap>();
            object id;

            foreach (Field field in list.Fields)
            {
                foreach (DravoNia.Imaging.Image image in field.Channels)
                {
                    if (image.PreviewMapping != null)
                    {
                        // Names are the only key. Images with the same name, even in different
                        // fields, overwrite one another, so the last one wins.
                        id = image.Name; // Turns image Name into a field ID so I can retrieve the original
                        map[id] = image.PreviewMapping;
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Restores the mapping provided in the dict into the list 
        /// provided.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="map"></param>
        /// <param name="isLutOn"></param>
        private void RestoreMapping(FieldList list, Dictionary<object, IntensityMap> map, bool isLutOn)
        {
            object id;

            foreach (Field field in list.Fields)
            {
                foreach (DravoNia.Imaging.Image image in field.Channels)
                {
                    id = image.Name;

                    // Images with no saved mapping keep their current one. PreviewMappingOn is
                    // still set on every field from the previous LUT state.
                    if (map.ContainsKey(id))
                    {
                        image.PreviewMapping = map[id];
                    }
                }
                field.PreviewMappingOn = isLutOn;
            }
        }
        #endregion

        #region Shared Methods

        /// <summary>
        /// Returns the guide that this frame uses.
        /// </summary>
        public IFrameCursor Guide
        {
            get { return this.DisplayFrame.Guide; }
            set { this.DisplayFrame.Guide = value; }
        }

        // Item management methods

        /// <summary>
        /// Disables item
        /// </summary>
        public void DisableToolbars()
        {
            setInvalidPreviewItemStates(false);
        }

        /// <summary>
        /// Enables item
        /// </summary>
        public void EnableToolbars()
        {
            setInvalidPreviewItemStates(true);
        }

        /// <summary>
        /// Either enables or disables the ViewerVM items located in the 
        /// INVALID_PREVIEW_ITEMS list.
        /// </summary>
        /// <param name="isEnabled"></param>
        private void setInvalidPreviewItemStates(bool isEnabled)
        {
            DisplayFrame.ToolBarViewModel.OnAll((UIItemViewModel item) =>
            {
                item.IsEnabled = isEnabled;
            }, INVALID_PREVIEW_ITEMS);
        }

        /// <summary>
        /// This part syncs field Z, T, and M to the given FrameDims.
        /// </summary>
        /// <param name="dims"></param>
        /// <param name="context"></param>
        public void Sync(FrameDims dims, SeekContext context)
        {
            // Pushes the guide position into the view model, except during a list swap or when no
            // view model is set.
            if (isSynchingEnabled && imageView != null)
            {
                // Sync field T,Z,M
                IFrameCursor guide = this.DisplayFrame.Guide;

                imageView.Z = guide.Z;
                imageView.T = guide.T;
                imageView.M = guide.M;
            }
        }
        #endregion

        #region Fields
        private FieldViewerViewModel viewerModel;
        private bool isSynchingEnabled = true;
        private int maskTransparency = 50;
        private Color maskColor;
        private EventHandler FieldOrderChangedEvent;
        private EventHandler PreviewDisplayChangedEvent;
        private MaskController controller;
        private DisplayModel model;
        private DisplayModelChangedHandler maskChanged;
        #endregion

        #region Mask Color Sync

        /// <summary>
        /// If a mask differs from the synchronized values, takes over its color and
        /// transparency and syncs all masks.
        /// </summary>
        /// <param name="model"></param>
        private void model_MaskDisplayModelChanged(DisplayModel model)
        {
            var v = FindUnsyncdMask();
            // Nothing differs from the stored values, so there is nothing to adopt and no resync
            // happens.
            if (v != null)
            {
                // The first mask that differs becomes the new reference. A user's change to one
                // mask is then spread to all the others.
                maskTransparency = controller.GetMaskTransparency(v.Item1, v.Item2.Channel, v.Item2.Mask);
                maskColor = WPFUtil.ColorTranslate(controller.GetMaskColor(v.Item1, v.Item2.Channel, v.Item2.Mask));
            }
            else 
            {
                return;
            }

            // The handler is detached while syncing, so the mask changes made by syncMasks do not
            // trigger it again.
            model.MaskDisplayModelChanged -= maskChanged;

            // Outside SVInspect the new reference values are stored, but the other masks are left
            // unchanged.
            if (GlobalInfo.ProductConfiguration == ProductConfig.SVInspect)
            {
                // Enforce same color and transparency on all masks

                syncMasks();
            }

            model.MaskDisplayModelChanged += maskChanged;
        }
        #endregion
    }
}
