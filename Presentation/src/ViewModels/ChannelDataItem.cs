/*
 * A view model for one image channel of a Field, or, when built from the Field alone, for the
 * composite RGB entry, which has no channel image. For a real channel it mirrors the image's name,
 * colour, precision and RGB inclusion in both directions. Its own PropertyChanged handler writes
 * edits to the image, and the image's PropertyChanged handler pulls changes back in. Equality
 * checks in the setters stop this round trip. It also keeps a read-only MaskDataItem collection in
 * step with the Field's masks for this channel, and rebuilds it when the Field reports a Masks
 * change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValbeVio.Presentation.Support;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using Color = System.Windows.Media.Color;
using Control = System.Windows.Forms.Control;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace ValbeVio.Presentation.ViewModels
{
    [Spec(341)]
    public class ChannelDataItem : ViewModelBase
    {
        #region Constants

        public const string EMPTY_NAME_FILLER = "Unnamed";
        public const string IsSelectedKey = "IsSelected";
        public const string IsBrightFieldKey = "IsBrightField";
        public const string ExpandedMaskListViewKey = "ExpandedMaskListView";
        public const string NameKey = "Name";
        /// <summary>
        /// The key text is "Bitness", the name of the property it notifies, so bindings to Bitness
        /// refresh.
        /// </summary>
        public const string PrecisionKey = "Bitness";
        public const string IncludeInRGBKey = "IncludeInRGB";
        public const string ChannelColorKey = "ChannelColor";
        public const string CanExcludeRGBChannelKey = "CanExcludeRGBChannel";

        #endregion

        #region Member Variables

        private Image channelImage;
        /// <summary>
        /// Static and shared by all instances. When set and the caller is on another thread, brush
        /// and mask updates are marshalled through its Invoke.
        /// </summary>
        public static Control Synchronizer;
        private Field fsField;
        private string name;
        private Color channelColor;
        /// <summary>
        /// One brush instance is created in init and then only recoloured, so bindings keep
        /// pointing at the same object.
        /// </summary>
        private SolidColorBrush fillColorBrush;
        private bool isBrightField;
        private string bitness;
        private bool includeInRGB;
        private bool isSelected;
        private bool canExcludeRGBChannel;
        private ObservableCollection<MaskDataItem> masks;
        private ReadOnlyObservableCollection<MaskDataItem> readonlyMasks;

        #endregion
        #region Properties

        public string Name
        {
            get { return this.name; }
            set 
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged(NameKey);
                }
            }
        }

        public string DisplayName
        {
            get { return string.IsNullOrWhiteSpace(this.Name) ? EMPTY_NAME_FILLER : this.Name; }
        }

        public Color ChannelColor
        {
            get { return this.channelColor; }
            set
            {
                // Assigning a colour leaves bright-field mode and raises the IsBrightField
                // notification first, so the channel image leaves bright-field mode (restoring
                // its old colour) before it takes the new colour.
                if (this.isBrightField)
                {
                    this.isBrightField = false;
                    this.OnPropertyChanged(IsBrightFieldKey);
                }
                // Equal colours raise no notification, which ends the loop with the channel
                // image's DisplaySettings change.
                if (!value.Equals(this.channelColor))
                {
                    this.channelColor = value;
                    this.OnPropertyChanged(ChannelColorKey);
                }
                // Runs even when the colour is unchanged, so leaving bright-field mode above
                // always turns the brush from white back to the channel colour.
                if (Synchronizer != null && Synchronizer.InvokeRequired)
                    Synchronizer.Invoke(new System.Action(() => this.FillColorBrush.SetValue(SolidColorBrush.ColorProperty, this.channelColor)));
                else
                    this.FillColorBrush.SetValue(SolidColorBrush.ColorProperty, this.channelColor);
            }
        }

        public SolidColorBrush FillColorBrush 
        { 
            get { return this.fillColorBrush; }
            private set
            {
                this.fillColorBrush = value;
                OnPropertyChanged("FillColorBrush");
            }
        }

        public bool IsBrightField
        {
            get { return this.isBrightField; }
            set
            {
                if (this.isBrightField != value)
                {
                    this.isBrightField = value;
                    // The brush shows white, while channelColor is kept so that turning
                    // bright-field off restores the old colour.
                    if (this.isBrightField)
                        this.FillColorBrush.SetValue(SolidColorBrush.ColorProperty, Colors.White);
                    else
                        this.FillColorBrush.SetValue(SolidColorBrush.ColorProperty, this.channelColor);
                    OnPropertyChanged(IsBrightFieldKey);
                }
            }
        }

        public bool RenameContextMenuVisible { get { return !this.IsRGB; } }

        /// <summary>
        /// Defaults to true, but init overwrites it according to whether the channel has any masks.
        /// </summary>
        private bool expandedMaskListView = true;
        public bool ExpandedMaskListView
        {
            get { return this.expandedMaskListView; }
            set
            {
                if (this.expandedMaskListView != value)
                {
                    this.expandedMaskListView = value;
                    this.OnPropertyChanged(ExpandedMaskListViewKey);
                }
            }
        }
        
        public Visibility IncludeInRGBVisible
        {
            get 
            {
                return this.IsRGB ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool IncludeInRGB
        {
            get { return this.includeInRGB; }
            set
            {
                // Unticking is ignored while exclusion is not allowed; ticking is always accepted.
                if (!value && !this.canExcludeRGBChannel)
                    return;

                if (this.includeInRGB != value)
                {
                    this.includeInRGB = value;
                    this.OnPropertyChanged(IncludeInRGBKey);
                }
            }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set 
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged(IsSelectedKey);
                }
            }
        }

        public bool CanExcludeRGBChannel
        {
            get { return this.canExcludeRGBChannel; }
            set
            {
                if (this.canExcludeRGBChannel != value)
                {
                    this.canExcludeRGBChannel = value;
                    this.OnPropertyChanged(CanExcludeRGBChannelKey);
                }
            }
        }

        public int Index
        {
            get
            {
                // The RGB entry reports -1. A channel reports its position in the Field's channel
                // list, or -1 if the image is not in that list.
                if (IsRGB)
                    return -1;
                return fsField.Channels.IndexOf(this.ChannelImage);
            }
        }

        public string Bitness 
        { 
            get { return this.bitness; }
            set
            {
                // Without an equality check, every assignment raises a notification.
                this.bitness = value;
                OnPropertyChanged(PrecisionKey);
            }
        }

        public bool IsRGB
        {
            // The Field-only constructor leaves channelImage null, and that null is what marks the
            // RGB entry.
            get { return this.channelImage == null; }
        }

        public Image ChannelImage
        {
            get { return this.channelImage; }
        }

        public Field Field
        {
            get { return this.fsField; }
            private set { this.fsField = value; }
        }

        public ReadOnlyObservableCollection<MaskDataItem> Masks 
        {
            get { return this.readonlyMasks; }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Sets the backing fields directly, so no notifications are raised. No handlers are
        /// attached because there is no channel image to sync.
        /// </summary>
        public ChannelDataItem(Field field)
        {
            this.channelImage = null;
            this.name = "RGB";
            this.channelColor = Colors.Black;
            this.bitness = string.Empty;
            this.fsField = field;
            this.includeInRGB = false;
            init();
        }

        public ChannelDataItem(Image channel)
            : base()
        {
            this.channelImage = channel;
            this.name = channelImage.Name;
            this.channelColor = WPFUtil.ColorTranslate(this.channelImage.DisplaySettings.Color);
            this.bitness = channelImage.Precision.ToString() + "b";
            // Runs before init, while canExcludeRGBChannel is still false. A false value is
            // therefore ignored here, which matches because includeInRGB already defaults to
            // false.
            this.IncludeInRGB = channel.IncludeInRGB;
            this.fsField = channel.Field;
            // init needs fsField set, because refreshMasks queries it and init subscribes to it.
            init();
            // Handlers are attached last, so the constructor's own assignments are not written
            // back to the image.
            this.PropertyChanged += ChannelDataItem_PropertyChanged;
            this.channelImage.PropertyChanged += channelImage_PropertyChanged;

        }

        private void init()
        {
            this.masks = new ObservableCollection<MaskDataItem>();
            this.readonlyMasks = new ReadOnlyObservableCollection<MaskDataItem>(this.masks);
            // The masks are filled before ExpandedMaskListView is set below, so the list opens
            // only when the channel has masks.
            refreshMasks();
            this.FillColorBrush = new SolidColorBrush(this.channelColor);
            this.isSelected = false;
            this.canExcludeRGBChannel = true;
            this.ExpandedMaskListView = this.masks.Count > 0;
            this.fsField.PropertyChanged += field_PropertyChanged;
        }

        #endregion

        #region EventHandlers

        private void ChannelDataItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ChannelDataItem.IsBrightFieldKey:
                    // Pushes local edits to the image. Only a real channel has this handler, so
                    // channelImage is not null here.
                    this.channelImage.IsBrightField = this.IsBrightField;
                    break;
                case ChannelDataItem.NameKey:
                    this.channelImage.Name = this.Name;
                    break;
                case ChannelDataItem.IncludeInRGBKey:
                    this.channelImage.IncludeInRGB = this.IncludeInRGB;
                    break;
                case ChannelDataItem.ChannelColorKey:
                    this.channelImage.DisplaySettings.Color = WPFUtil.ColorTranslate(this.channelColor);
                    break;
            }
        }

        private void channelImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                    this.Name = this.channelImage.Name; break;
                case "DisplaySettings":
                    // Goes through the ChannelColor setter, so a colour change from the image also
                    // takes the item out of bright-field mode.
                    this.ChannelColor = WPFUtil.ColorTranslate(this.channelImage.DisplaySettings.Color); break;
                case "Precision":
                    this.Bitness = this.channelImage != null ? channelImage.Precision.ToString() + "b" : string.Empty; break;
            }
        }

        private void field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only a Masks change of the Field triggers a rebuild; other Field properties are
                // ignored.
                case "Masks": this.refreshMasks(); break;
            }
        }

        #endregion
        #region Functions

        public void CopyDisplaySettings(ChannelDataItem toCopy)
        {
            this.IncludeInRGB = toCopy.IncludeInRGB;
            this.ExpandedMaskListView = toCopy.ExpandedMaskListView;
            // The colour is copied before IsBrightField, because setting a colour clears
            // bright-field mode; the reverse order would lose the copied bright-field state.
            this.ChannelColor = toCopy.ChannelColor;
            this.IsBrightField = toCopy.IsBrightField;
        }

        private void refreshMasks()
        {
            // Re-runs itself on the Synchronizer's thread and returns, so the collection is only
            // changed on that thread.
            if (Synchronizer != null && Synchronizer.InvokeRequired)
            {
                Synchronizer.Invoke(new System.Action(() => refreshMasks()));
                return;
            }

            // For the RGB entry this asks the Field for the masks of index -1.
            var fieldMasks = this.fsField.GetMasks(Index);
            var toRemove = new List<MaskDataItem>();
            var alreadyHadDictionary = new Dictionary<Image, MaskDataItem>();

            // Splits the current items into ones whose mask has left this channel and ones to
            // keep, indexed by mask image.
            foreach (var item in this.Masks)
            {
                // An item is dropped when its mask no longer belongs to this channel of the Field.
                if (!fieldMasks.Contains(item.MaskImage))
                    toRemove.Add(item);
                else
                    alreadyHadDictionary.Add(item.MaskImage, item);
            }

            // Removals are collected first and applied after the loop, because the loop enumerates
            // the same collection.
            foreach (var item in toRemove)
                this.masks.Remove(item);

            int alreadyHad = 0;
            // Kept items stay where they are. A new mask is inserted at i plus the number inserted
            // so far, or appended when that position is past the end. For example, with [B] held
            // and masks [A, B, C], A goes in at 0, and C at 2 + 1 = 3, which is past the end, so C
            // is appended: [A, B, C].
            for (int i = 0; i < fieldMasks.Length; i++)
            {

                Image toCheck = fieldMasks[i];
                if (!alreadyHadDictionary.ContainsKey(toCheck))
                {
                    var toAdd = new MaskDataItem(toCheck, this);

                    if (i + alreadyHad < this.masks.Count)
                        this.masks.Insert(i + alreadyHad++, toAdd);
                    else
                        this.masks.Add(toAdd);
                }

            }
        }

        public override string ToString()
        {
            // For example "Unnamed: 2" for a channel with a blank name, or "RGB: -1" for the
            // composite entry.
            return string.Format("{0}: {1}", this.DisplayName, this.Index);
        }

        public override void RefreshProperties()
        {
            base.RefreshProperties();
            // A full refresh also rebuilds the mask list, in case Masks changes were missed.
            this.refreshMasks();
        }

        #endregion

    }
}
