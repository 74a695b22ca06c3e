/*
 * Binds one image operator parameter to a view. The FendevoImageOperand taken from StoredValue is
 * edited in place for its channel, mask and offset settings, and a copy taken at construction lets
 * Revert restore the channel and mask. When the field source changes, a FieldImageSource is
 * created, subscribed to, and turned into a flat list of channel and mask items. Selecting an item
 * writes its indices to the operand and the image source and marks the preview dirty, so
 * RenderedImage renders it again on the next read. The blockSelection flag keeps one item selected
 * without the selection handler re-entering itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using System.Drawing;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    [Spec(558)]
    public class ImageParameterViewModel : ParameterViewModelBase
    {
        #region constants
        /// <summary>
        /// Property names used in change notifications; IsSelectedKey also filters the item events
        /// handled in channelMaskPairPropertyChanged.
        /// </summary>
        public const String IsSelectedKey = "IsSelected";
        public const String ImageNameKey = "ImageName";

        public const String IsOffsetKey = "IsOffset";
        public const String OffsetAmountKey = "OffsetAmount";
        public const String OffsetTypeKey = "OffsetType";
        public const String IsOffsetByVariableKey = "IsOffsetByVariable";
        public const String OffsetVariableKey = "OffsetVariable";
        #endregion

        private FendevoImageOperand operandModel;
        private FieldImageSource source;

        private ObservableCollection<ChannelMaskPairViewModel> channels;
        private String imageName;
        private Bitmap renderedIcon;
        private BitmapSource renderedFrame;
        /// <summary>
        /// Set while channelMaskPairPropertyChanged clears the other items and sets the indices, so
        /// the IsSelected changes it causes are ignored.
        /// </summary>
        private bool blockSelection = false;

        public FendevoImageOperand ImageOperand
        {
            get
            {
                return operandModel;
            }
        }

        /// <summary>
        /// The model object representing the visible image of the source field.
        /// </summary>
        public FieldImageSource ImageSource
        {
            get
            {
                return source;
            }
            set
            {
                // Handlers are removed from the old source before the swap so it no longer
                // rebuilds this view model's list; the new source is then given the operand's
                // current channel and mask.
                if (source != value)
                {
                    if (source != null)
                    {
                        source.PropertyChanged -= source_PropertyChanged;
                        source.SourcePropertyChanged -= source_SourcePropertyChanged;
                    }
                    source = value;
                    source.ChannelIndex = ChannelIndex;
                    source.MaskIndex = MaskIndex;
                    if (source != null)
                    {
                        source.PropertyChanged += source_PropertyChanged;
                        source.SourcePropertyChanged += source_SourcePropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Any change to the underlying source rebuilds the item list and invalidates the preview.
        /// </summary>
        private void source_SourcePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Channels = makeChannelMaskItems();
            markRenderedFrameDirty();
        }

        /// <summary>
        /// The name of the image this view model is showing.  Comes from image source.
        /// </summary>
        public string ImageName
        {
            get
            {
                // Null and empty names both show "No name".
                if (!string.IsNullOrEmpty(imageName))
                {
                    return imageName;
                }
                else
                {
                    return "No name";
                }
            }
            set
            {
                if (imageName != value)
                {
                    imageName = value;
                    OnPropertyChanged(ImageNameKey);
                }
            }
        }

        public ObservableCollection<ChannelMaskPairViewModel> Channels
        {
            get
            {
                return channels;
            }
            private set
            {
                if (channels != value)
                {
                    channels = value;
                    OnPropertyChanged("Channels");
                }
            }
        }

        public int ChannelIndex
        {
            get
            {
                return this.ImageOperand.ChannelIndex;
            }
            // Writes the operand and the image source together, then selects the list item that
            // matches the new channel and the current mask. When Revert sets the channel before
            // the mask, an item for the new channel with the old mask is selected briefly if it
            // exists.
            set
            {
                if (this.ImageOperand.ChannelIndex != value)
                {
                    this.ImageOperand.ChannelIndex = value;
                    this.ImageSource.ChannelIndex = value;
                    this.OnPropertyChanged("ChannelIndex");
                    this.markRenderedFrameDirty();
                    var item = Channels.FirstOrDefault(cmPair => cmPair.Channel == this.ChannelIndex && cmPair.Mask == this.MaskIndex);
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        public int MaskIndex
        {
            get
            {
                return this.ImageOperand.MaskIndex;
            }
            // A MaskIndex of -1 selects the channel item itself, matching the items makeChannel
            // creates; otherwise this setter mirrors ChannelIndex.
            set
            {
                if (this.ImageOperand.MaskIndex != value)
                {
                    this.ImageOperand.MaskIndex = value;
                    this.ImageSource.MaskIndex = value;
                    this.OnPropertyChanged("MaskIndex");
                    this.markRenderedFrameDirty();
                    var item = Channels.FirstOrDefault(cmPair => cmPair.Channel == this.ChannelIndex && cmPair.Mask == this.MaskIndex);
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        public bool IsOuput
        {
            get
            {
                return Pin.IsOutput;
            }
        }

        public bool IsOffset
        {
            get
            {
                return this.operandModel.IsOffset;
                
            }
            set
            {
                if (this.operandModel.IsOffset != value)
                {
                    this.operandModel.IsOffset = value;
                    this.OnPropertyChanged(IsOffsetKey);
                }
            }
        }

        public int OffsetAmount
        {
            get
            {
                // The stored offset is cast to int, which drops any fractional part, so the
                // comparison in the setter works on the truncated value.
                return (int)this.operandModel.TOffset.Value;
            }
            set
            {
                if ((int)this.operandModel.TOffset.Value != value)
                {
                    this.operandModel.TOffset.Value = value;
                    this.OnPropertyChanged(OffsetAmountKey);
                }
            }
        }

        public string OffsetVariable
        {
            get
            {
                return this.operandModel.TOffset.Variable;
            }
            // Both keys are raised because IsOffsetByVariable is derived from this value.
            set
            {
                if (this.operandModel.TOffset.Variable != value)
                {
                    this.operandModel.TOffset.Variable = value;
                    this.OnPropertyChanged(OffsetVariableKey, IsOffsetByVariableKey);
                }
            }
        }

        public bool IsOffsetByVariable
        {
            get
            {
                // True for any non-empty variable name; null and empty both mean a fixed offset.
                return !String.IsNullOrEmpty(this.operandModel.TOffset.Variable);
            }
        }

        public OffsetType OffsetType
        {
            get
            {
                return this.operandModel.TOffset.Type;
            }
            set
            {
                if (this.operandModel.TOffset.Type != value)
                {
                    this.operandModel.TOffset.Type = value;
                    this.OnPropertyChanged(OffsetTypeKey);
                }
            }
        }
        /// <summary>
        /// Fetches an icon representation of the knowledge source's image.
        /// </summary>
        public BitmapSource RenderedImage
        {
            get
            {
                // Renders only when the cache is empty and a source exists, and the result stays
                // cached until markRenderedFrameDirty clears it; with no source the getter returns
                // null.
                if (renderedFrame == null && ImageSource != null)
                {
                    Image img = ImageSource.GetDisplayedImage();
                    // A null or empty image is replaced by a 1x1 24-bit placeholder, so the view
                    // still receives a bitmap.
                    if (img != null && !img.IsEmpty)
                    {
                        renderedIcon = ImageVis.RenderImageIcon(img, 300, ImageSource.TimeFrame, ImageSource.DepthFrame);
                    }
                    else
                    {
                        renderedIcon = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    }
                    renderedFrame = ValbeVio.Presentation.Support.WPFUtil.CreateBitmapSource(renderedIcon);
                }
                return renderedFrame;
            }
        }

        public ImageParameterViewModel(OperatorPin opPin, FendevoOp operation, InputAttribute parameterConstraints)
            : base(opPin, operation, parameterConstraints)
        {
            // StoredValue must be a FendevoImageOperand; any other type throws InvalidCastException
            // here.
            this.operandModel = (FendevoImageOperand)this.StoredValue;
            // The operand is edited in place, so a copy keeps the value Revert goes back to.
            this.originalOperand = (FendevoImageOperand)this.operandModel.Clone();
        }

        private readonly FendevoImageOperand originalOperand;

        /// <summary>
        /// Only the channel and mask are restored; each setter forwards the value to the image
        /// source and selects the matching item.
        /// </summary>
        public override void Revert()
        {
            this.ChannelIndex = this.originalOperand.ChannelIndex;
            this.MaskIndex = this.originalOperand.MaskIndex;
        }

        /// <summary>
        /// Builds a flat list in which each channel item is followed by its masks: two channels
        /// with one mask each give (0,-1), (0,0), (1,-1), (1,0). Mask items are the same objects
        /// held in the channel item's Children. Each item is marked selected when it matches the
        /// current indices and is subscribed to channelMaskPairPropertyChanged. With no displayed
        /// field the list is empty.
        /// </summary>
        private ObservableCollection<ChannelMaskPairViewModel> makeChannelMaskItems()
        {
            ObservableCollection<ChannelMaskPairViewModel> items = new ObservableCollection<ChannelMaskPairViewModel>();

            if (ImageSource.GetDisplayedField() != null)
            {
                Field field = ImageSource.GetDisplayedField();
                for (int channel = 0; channel < field.Channels.Count; channel++)
                {
                    ChannelMaskPairViewModel channelItem =
                    makeChannel(channel, field.Channels[channel] as Image, ImagingUtility.GetMasks(field, channel));

                    items.Add(channelItem);

                    foreach (ChannelMaskPairViewModel maskItem in channelItem.Children)
                        items.Add(maskItem);
                }
            }

            foreach (ChannelMaskPairViewModel cmItem in items)
            {
                cmItem.IsSelected = (cmItem.Channel == this.ChannelIndex && cmItem.Mask == this.MaskIndex);
                cmItem.PropertyChanged += channelMaskPairPropertyChanged;
            }

            return items;
        }

        private ChannelMaskPairViewModel makeChannel(int channelIndex, Image channel, Image[] masks)
        {
            // Channel items carry mask -1; mask items carry their position in the masks array.
            ChannelMaskPairViewModel pair = new ChannelMaskPairViewModel(channelIndex, -1, channel.Name);

            for (int maskIndex = 0; maskIndex < masks.Length; maskIndex++)
            {
                ChannelMaskPairViewModel maskItem = new ChannelMaskPairViewModel(channelIndex, maskIndex, masks[maskIndex].Name);
                pair.Children.Add(maskItem);
            }

            return pair;
        }

        protected override void OnFieldSourceChanged(IFieldListSource newSource)
        {
            // The setter subscribes the new source before the list is built, since
            // makeChannelMaskItems reads ImageSource.
            this.ImageSource = new FieldImageSource(newSource);
            this.Channels = makeChannelMaskItems();
        }

        /// <summary>
        /// Marks the rendered frame as dirty so that it is re-rendered when the view looks at the RenderedImage property.
        /// </summary>
        private void markRenderedFrameDirty()
        {
            this.renderedFrame = null;  // render frame lazilly.

            // Also refreshes ImageName from the displayed image, keeping the previous name when
            // there is none. Raising RenderedImage then makes the view read the getter, which
            // renders again.
            if (this.ImageSource.GetDisplayedImage() != null)
            {
                this.ImageName = this.ImageSource.GetDisplayedImage().Name;
            }
            this.OnPropertyChanged("RenderedImage");
        }

        void source_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the Source property rebuilds the list.
            if (e.PropertyName == "Source")
            {
                this.Channels = makeChannelMaskItems();
            }
        }

        private void channelMaskPairPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Acts only on selection, not deselection: it clears every other item, then copies the
            // item's channel and mask into the operand. Deselecting an item leaves the indices
            // unchanged, so the previous choice stays in the model.
            if (e.PropertyName == IsSelectedKey && !blockSelection)
            {
                blockSelection = true;
                ChannelMaskPairViewModel vmCM = sender as ChannelMaskPairViewModel;

                if (vmCM.IsSelected)
                {
                    foreach (ChannelMaskPairViewModel cmPair in this.channels)
                    {
                        if (cmPair != vmCM)
                            cmPair.IsSelected = false;
                    }

                    // Channel is set before mask; the reselect inside each setter raises
                    // IsSelected again, and that event is ignored while blockSelection is true.
                    this.ChannelIndex = vmCM.Channel;
                    this.MaskIndex = vmCM.Mask;
                    this.OnPropertyChanged(IsSelectedKey);
                }

                blockSelection = false;
            }
        }

        /// <summary>
        /// Constraint updates have no effect on this view model.
        /// </summary>
        protected override void updateConstraints(InputAttribute constraint)
        {
            // do nothing
        }
    }
}
