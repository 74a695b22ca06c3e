/*
 * Mirrors the channels of the viewer's selected field into the Layers collection and subscribes to
 * each channel's and mask's PropertyChanged. Each change becomes a ChannelMaskEventArgs raised as
 * ChannelPropertyChanged or MaskPropertyChanged. The same change is copied to the matching channel
 * or mask of other fields, and the gallery is refreshed. A change to the viewer's SelectedField
 * swaps ActiveField, which unhooks the old layers and hooks the new ones. knownNames keeps each
 * item's last seen name so that rename events can report the old name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Utility.WPF;
using System.Collections.ObjectModel;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.Support;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public class ChannelMaskDisplayController : IFloatingEditor
    {
        public static bool AutomaticBatchChangeMode = false;
        /// <summary>
        /// Static, so setting it mutes both property handlers in every instance at once.
        /// </summary>
        public static bool IgnorePropertyChanges = false;

        private bool SynchronizeAllMasks
        {
            get
            {
                return GlobalInfo.ProductConfiguration == ProductConfig.CellQuant;
            }
        }

        private FieldViewerViewModel model;
        private ObservableCollection<ChannelDataItem> layers = new ObservableCollection<ChannelDataItem>();
        private ReadOnlyObservableCollection<ChannelDataItem> readonlyLayers;
        private FieldViewModel activeField;
        private Dictionary<object, bool> expandedDict = new Dictionary<object, bool>();
        /// <summary>
        /// Keyed by the channel or mask object itself. Entries are written on hook and on rename
        /// and are cleared whenever the layers are rebuilt.
        /// </summary>
        private Dictionary<object, string> knownNames = new Dictionary<object, string>();

        // synchronizes the selected fields, consider for future, not all cell/segment masks for all images for all fields
        public bool ApplyToSelection { get { return this.model.SelectedFields.Count() > 1; } }

        private RecognitionFrame frame;
        public RecognitionFrame DataModel
        {
            get { return frame; }
            set
            {
                frame = value;
                this.RealModel = frame.ViewerVM;
            }
        }
        /// <summary>
        /// The old model is detached before the swap. Assigning ActiveField then rebuilds the
        /// layers for the new model's selected field. Removing the handler before adding it leaves
        /// exactly one subscription.
        /// </summary>
        public FieldViewerViewModel RealModel
        {
            get { return model; }
            private set
            {
                if (model != null)
                    model.PropertyChanged -= new PropertyChangedEventHandler(ViewerVM_PropertyChanged);

                model = value;
                this.ActiveField = model.SelectedField;
                expandedDict.Clear();

                if (model != null) // this may be the first time we set the viewer
                {
                    model.PropertyChanged -= new PropertyChangedEventHandler(ViewerVM_PropertyChanged);
                    model.PropertyChanged += new PropertyChangedEventHandler(ViewerVM_PropertyChanged);
                }
            }
        }

        public FieldViewModel ActiveField
        {
            get { return activeField; }
            // Does nothing when the same field is assigned again. Otherwise it moves the
            // ImagesAddedOrRemoved subscription to the new field and rebuilds the layers through
            // ReHookActiveField with no frame, so no mask is switched on automatically.
            private set 
            { 
                if (value != activeField)
                {
                    if (activeField != null)
                        activeField.ImagesAddedOrRemoved -= new EventHandler<ChannelMasksChangedEventArgs>(activeField_ImagesChanged);

                    activeField = value;
                    ReHookActiveField();

                    // hook up to the new model's ImageFields / Masks collections
                    if (activeField != null)   // need to possibly add child element PropertyChanged
                    {
                        activeField.ImagesAddedOrRemoved -= new EventHandler<ChannelMasksChangedEventArgs>(activeField_ImagesChanged);
                        activeField.ImagesAddedOrRemoved += new EventHandler<ChannelMasksChangedEventArgs>(activeField_ImagesChanged);
                    }
                }
            }
        }
        public ReadOnlyObservableCollection<ChannelDataItem> Layers { get { return readonlyLayers; } }

        #region events
        public event EventHandler<ChannelMaskEventArgs> MaskPropertyChanged;
        public event EventHandler<ChannelMaskEventArgs> ChannelPropertyChanged;

        /// <summary>
        /// Runs for any channel property. Only Name, ChannelColor, IncludeInRGB and IsBrightField
        /// are copied to other fields. Every change, including other properties, still raises
        /// ChannelPropertyChanged with OptString set to the property name.
        /// </summary>
        private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ChannelMaskDisplayController.IgnorePropertyChanges)
                return;

            ChannelDataItem chanData = sender as ChannelDataItem;
            if (chanData == null)
                return;

            var newE = new ChannelMaskEventArgs();
            newE.OptString = e.PropertyName;

            switch (e.PropertyName)
            {
                case "Name":
                    // The old name is the one recorded when the channel was hooked or last renamed,
                    // since the selected field's channel may be this same object.
                    string oldChanName;
                    if (!knownNames.TryGetValue(chanData, out oldChanName))
                        oldChanName = model.SelectedField.GetChannel(chanData.Index).Name;
                    knownNames[chanData] = chanData.Name;
                    var newXX = new ChannelMaskRenameEventArgs() { OldName = oldChanName, NewName = chanData.Name };
                    newXX.OptString = e.PropertyName;
                    // The rename args replace the generic args, so OptString has to be set on the
                    // new object as well.
                    newE = newXX;
                    this.synchChannels(chanData.Index, (chan) => chan.Name = chanData.Name);
                    break;
                case "ChannelColor":
                    newE = new ChannelMaskColorChangeEventArgs(chanData.Index, -1, chanData.ChannelColor.ColorTranslate());
                    newE.OptString = e.PropertyName;
                    this.synchChannels(chanData.Index, (chan) => chan.ChannelColor = chanData.ChannelColor);
                    model.Gallery.RefreshPixels();
                    break;
                case "IncludeInRGB":
                    newE.Type = chanData.IncludeInRGB ? ChannelMaskEventArgs.ChannelMaskEventType.IncludeChannelRGB : ChannelMaskEventArgs.ChannelMaskEventType.ExcludeChannelRGB;
                    newE.ChannelIndex = chanData.Index;
                    this.synchChannels(chanData.Index, (chan) => chan.IncludeInRGB = chanData.IncludeInRGB);
                    model.Gallery.RefreshPixels();

                    // The count of RGB channels may have changed, so the exclude checkboxes are
                    // recomputed for every field.
                    this.refreshCanRemoveRGB();
                    break;
                // No event type is set here, so listeners see only OptString "IsBrightField".
                case "IsBrightField":
                    this.synchChannels(chanData.Index, (chan) => chan.IsBrightField = chanData.IsBrightField);
                    model.Gallery.RefreshPixels();
                    break;
            }

            if (ChannelPropertyChanged != null)
                ChannelPropertyChanged(this, newE);
        }
        /// <summary>
        /// Works like the channel handler but for masks, which are found by the parent channel
        /// index and the mask index.
        /// </summary>
        private void mask_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ChannelMaskDisplayController.IgnorePropertyChanges)
                return;

            MaskDataItem maskData = sender as MaskDataItem;
            if (maskData == null)
                return;

            ChannelMaskEventArgs newE = new ChannelMaskEventArgs();
            newE.OptString = e.PropertyName;

            switch (e.PropertyName)
            {
                case "Name":
                    // Like a channel rename, the old name is the one recorded when the mask was
                    // hooked or last renamed.
                    string oldMaskName;
                    if (!knownNames.TryGetValue(maskData, out oldMaskName))
                        oldMaskName = model.SelectedField.GetMask(maskData.Parent.Index, maskData.Index).Name;
                    knownNames[maskData] = maskData.Name;
                    newE = new ChannelMaskRenameEventArgs() { OldName = oldMaskName, NewName = maskData.Name };
                    newE.OptString = e.PropertyName;
                    this.synchMasks(maskData.Parent.Index, maskData.Index, (mask) => mask.Name = maskData.Name);
                    break;
                case "IsShowing":
                    newE.Type = maskData.IsShowing ? ChannelMaskEventArgs.ChannelMaskEventType.ToggleMaskOn : ChannelMaskEventArgs.ChannelMaskEventType.ToggleMaskOff;
                    newE.ChannelIndex = maskData.Parent.Index; newE.MaskIndex = maskData.Index;
                    // Visibility is the one setting copied to the matching mask in every field of
                    // the model, whatever is selected.
                    this.synchMasks(maskData.Parent.Index, maskData.Index, (mask) => mask.IsShowing = maskData.IsShowing, true /*apply everywhere*/);
                    model.Gallery.MaskController.SetMaskOn(maskData.Field, maskData.Parent.Index, maskData.Index, maskData.IsShowing);

                    model.Gallery.SynchOverlayButtonStates(); // needed to update actual displayed image not just datamodel
                    // update the gallery's "MaskLayerVisiblity" property, which is displayed at the bottom
                            // of the window for the CurrentMask in the Model
                    if (model.SelectedField != null && model.DisplayModel.Guide != null)
                    {
                        // CurrentMaskOn follows this mask only when it is the selected mask of the
                        // selected channel and that channel is the guide's C. In every other case
                        // it is forced off.
                        if (model.SelectedField.SelectedChannel.Masks.Contains(maskData) &&
                            model.SelectedField.SelectedChannelIndex == model.DisplayModel.Guide.C &&
                        model.SelectedField.SelectedChannel.Masks[model.SelectedField.SelectedMaskIndex] == maskData)
                            model.Gallery.Model.MaskModel.CurrentMaskOn = maskData.IsShowing;
                        else
                            model.Gallery.Model.MaskModel.CurrentMaskOn = false;
                    }
                    break;
                case "MaskColor":
                    newE = new ChannelMaskColorChangeEventArgs(maskData.Parent.Index, maskData.Index, maskData.MaskColor.ColorTranslate());
                    newE.OptString = e.PropertyName;
                    this.synchMasks(maskData.Parent.Index, maskData.Index, (mask) => mask.MaskColor = maskData.MaskColor);
                    model.Gallery.RefreshPixels();
                    model.Gallery.Model.MaskModel.CustomColor = maskData.MaskColor.ColorTranslate();
                    break;
                case "Transparency":
                    // The event carries the mask's Opacity, while the gallery opacity below is
                    // computed from Transparency.
                    newE = new ChannelMaskColorChangeEventArgs(maskData.Parent.Index, maskData.Index, maskData.Opacity);
                    newE.OptString = e.PropertyName;
                    this.synchMasks(maskData.Parent.Index, maskData.Index, (mask) => mask.Transparency = maskData.Transparency);
                    model.Gallery.RefreshPixels();
                    // Transparency is a percentage: a Transparency of 25 gives (100 - 25) / 100 =
                    // 0.75.
                    model.Gallery.Model.MaskModel.Opacity = (100f - maskData.Transparency) / 100f;
                    break;
                case "ColorByLabel":
                    newE.Type = maskData.ColorByLabel ? ChannelMaskEventArgs.ChannelMaskEventType.MASK_COLORBYLABEL : ChannelMaskEventArgs.ChannelMaskEventType.MASK_NOTCOLORBYLABEL;
                    newE.ChannelIndex = maskData.Parent.Index; newE.MaskIndex = maskData.Index;
                    this.synchMasks(maskData.Parent.Index, maskData.Index, (mask) => mask.ColorByLabel = maskData.ColorByLabel);
                    model.Gallery.RefreshPixels();
                    model.Gallery.Model.MaskModel.ForceRefresh();
                    break;
            }

            if (MaskPropertyChanged != null)
                MaskPropertyChanged(this, newE);
        }
        #endregion


        public ChannelMaskDisplayController(FieldViewerViewModel model)
        {
            // The read-only wrapper must exist before RealModel is assigned, because the rebuild
            // enumerates readonlyLayers.
            readonlyLayers = new ReadOnlyObservableCollection<ChannelDataItem>(layers);
            RealModel = model;
        }
    
        /// <summary>
        /// Removing each handler before adding it keeps one subscription even if a channel is
        /// hooked twice. The current names are recorded as the baseline for later rename events.
        /// </summary>
        private void hookUpChannel(ChannelDataItem channel)
        {
            channel.PropertyChanged -= Channel_PropertyChanged;
            channel.PropertyChanged += Channel_PropertyChanged;
            knownNames[channel] = channel.Name;

            foreach (MaskDataItem mask in channel.Masks)
            {
                mask.PropertyChanged -= mask_PropertyChanged;
                mask.PropertyChanged += mask_PropertyChanged;
                knownNames[mask] = mask.Name;
            }
        }
        private void unHookChannel(ChannelDataItem channel)
        {
            channel.PropertyChanged -= Channel_PropertyChanged;

            foreach (MaskDataItem mask in channel.Masks)
            {
                mask.PropertyChanged -= mask_PropertyChanged;
            }
        }
        /// <summary>
        /// Tears down and rebuilds Layers from activeField's channels, hooking each one and its
        /// masks. When a frame is passed whose gallery has mask layers on, and ensureMaskOn is
        /// true, it also switches on the field's first mask overlay.
        /// </summary>
        public void ReHookActiveField(RecognitionFrame inputFrame=null, bool ensureMaskOn=true)
        {
            // unhook the CURRENT model's ImageFields / Masks collections
            foreach (ChannelDataItem item in readonlyLayers)
                unHookChannel(item);
            layers.Clear();
            knownNames.Clear();

            if (activeField != null) // need to possibly add child element PropertyChanged
            {
                foreach (ChannelDataItem chan in activeField.Channels)
                {
                    layers.Add(chan);
                    hookUpChannel(chan);
                }

                refreshCanRemoveRGB();
            }

            // turn on the first mask if mask layers are on
            if (inputFrame != null && inputFrame.Gallery.MaskLayersOn)
            {
                if (ensureMaskOn && activeField != null)
                    activeField.TurnOnFirstMaskOverlay();
            }
        }

        /// <summary>
        /// Applies the action to the channel at the same index in each selected field, including
        /// the field where the change started. Fields with no channel at that index are skipped.
        /// </summary>
        private void synchChannels(int index, Action<ChannelDataItem> synch)
        {
            if (this.ApplyToSelection)
            {
                ChannelDataItem chan;
                foreach (FieldViewModel selField in model.SelectedFields)
                {
                    chan = selField.GetChannel(index);
                    if (chan != null)
                        synch(chan);
                }
            }
        }
        /// <summary>
        /// With applyToAll the action runs on every field of the model. Otherwise it runs only
        /// across the selected fields, and only when more than one field is selected. Fields with
        /// no mask at that position are skipped.
        /// </summary>
        private void synchMasks(int channelIndex, int maskIndex, Action<MaskDataItem> synch, bool applyToAll = false)
        {
            MaskDataItem mask;
            if (applyToAll)
            {
                foreach (FieldViewModel field in model.Fields)
                {
                    mask = field.GetMask(channelIndex, maskIndex);
                    if (mask != null)
                        synch(mask);
                }
            }
            else
            {
                if (ApplyToSelection)
                {
                    foreach (FieldViewModel selField in model.SelectedFields)
                    {
                        mask = selField.GetMask(channelIndex, maskIndex);
                        if (mask != null)
                            synch(mask);
                    }
                }
            }
        }


        /// <summary>
        /// In each field, a channel that is in RGB may be excluded only while more than one channel
        /// is included, and an excluded channel can always be re-included. Example: with A and B
        /// included and C excluded, all three are enabled. With only A included, A is disabled, so
        /// the last RGB channel stays in.
        /// </summary>
        private void refreshCanRemoveRGB()
        {
            bool allow;
            foreach (FieldViewModel field in RealModel.Fields)
            {
                allow = field.Channels.Count(channel => channel.IncludeInRGB) > 1;
                foreach (ChannelDataItem chanItem in field.Channels)
                {
                    chanItem.CanExcludeRGBChannel = chanItem.IncludeInRGB ? allow : true;   // enable/disable the other checkboxes (Tighter control than dragging to another group)
                }
            }
        }
        #region child events
        /// <summary>
        /// Updates Layers and the subscriptions step by step instead of rebuilding them, and
        /// records the names of new items.
        /// </summary>
        private void activeField_ImagesChanged(object sender, ChannelMasksChangedEventArgs e)
        {
            foreach (ChannelDataItem chan in e.OldChannels)
            {
                layers.Remove(chan);
                chan.PropertyChanged -= Channel_PropertyChanged;
            }

            foreach (ChannelDataItem chan in e.NewChannels)
            {
                layers.Add(chan);
                chan.PropertyChanged -= Channel_PropertyChanged;
                chan.PropertyChanged += Channel_PropertyChanged;
                knownNames[chan] = chan.Name;
            }

            foreach (MaskDataItem mask in e.OldMasks)
            {
                mask.PropertyChanged -= mask_PropertyChanged;
            }

            foreach (MaskDataItem mask in e.NewMasks)
            {
                mask.PropertyChanged -= mask_PropertyChanged;
                mask.PropertyChanged += mask_PropertyChanged;
                knownNames[mask] = mask.Name;
            }

            // The mask controller is set up again only when masks were actually added or removed.
            if (e.OldMasks.Length > 0 || e.NewMasks.Length > 0)
                this.model.Gallery.MaskController.Init();
        }
        #endregion
        /// <summary>
        /// Only SelectedField is handled; other viewer properties are ignored.
        /// </summary>
        private void ViewerVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedField":
                    this.ActiveField = model.SelectedField;
                    break;
            }
        }
    }
}
