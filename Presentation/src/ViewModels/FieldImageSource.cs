namespace ValbeVio.Presentation.ViewModels
{
    using ValbeVio.Presentation.Interfaces;
    using DravoNia.Utility;
    using System.ComponentModel;
    using DravoNia.Imaging;

    /// <summary>
    /// Provides a source of field lists to sample an image from, and addresses of a specific image.
    /// </summary>
    public class FieldImageSource : ViewModelBase
    {
        /// <summary>
        /// Name of the property modelling the image source
        /// </summary>
        public const string SourceKey = "Source";

        /// <summary>
        /// Name of the property modelling the displayed image's channels
        /// </summary>
        public const string ChannelIndexKey = "ChannelIndex";

        /// <summary>
        /// Name of the property modelling the displayed image's mask
        /// </summary>
        public const string MaskIndexKey = "MaskIndex";

        /// <summary>
        /// Name of the property modelling the displayed image's time frame
        /// </summary>
        public const string TimeFrameKey = "TimeFrame";

        /// <summary>
        /// Name of the property modelling the displayed image's depth frame
        /// </summary>
        public const string DepthFrameKey = "DepthFrame";

        /// <summary>
        /// Name of the property modelling the displayed image's field
        /// </summary>
        private const string FieldIndexKey = "FieldIndex";

        /// <summary>
        /// Describes the displayed image's time frame
        /// </summary>
        private int timeFrame;

        /// <summary>
        /// Describes the displayed image's depth frame
        /// </summary>
        private int depthFrame;

        /// <summary>
        /// Describes the displayed image's field
        /// </summary>
        private int fieldIndex;

        /// <summary>
        /// Describes the displayed image's channels
        /// </summary>
        private int channelIndex;

        /// <summary>
        /// Describes the displayed image's mask
        /// </summary>
        private int maskIndex;

        /// <summary>
        /// The source of fields to sample an image from
        /// </summary>
        private IFieldListSource source;

        /// <summary>
        /// Gets or sets the time frame of the displayed image
        /// </summary>
        public int TimeFrame 
        { 
            get
            {
                return this.timeFrame;
            }

            set
            {
                // Change is raised only when the value actually changes, as in the other index
                // setters.
                if (this.timeFrame != value)
                {
                    this.timeFrame = value;
                    this.OnPropertyChanged(TimeFrameKey);
                }
            } 
        }

        /// <summary>
        /// Gets or sets the Z-frame of the displayed image
        /// </summary>
        public int DepthFrame 
        { 
            get
            {
                return this.depthFrame;
            }

            set
            {
                if (this.depthFrame != value)
                {
                    this.depthFrame = value;
                    this.OnPropertyChanged(DepthFrameKey);
                }
            } 
        }

        /// <summary>
        /// Gets or sets the index of the field at which the displayed image resides
        /// </summary>
        public int FieldIndex 
        { 
            get
            {
                return this.fieldIndex;
            }

            set
            {
                if (this.fieldIndex != value)
                {
                    this.fieldIndex = value;
                    // FieldIndexKey is private, so outside code cannot compare against this name
                    // through a constant.
                    this.OnPropertyChanged(FieldIndexKey);
                }
            } 
        }

        /// <summary>
        /// Null when there is no displayed field; otherwise the chosen channel or mask of that
        /// field.
        /// </summary>
        public Image GetDisplayedImage()
        {
            // GetDisplayedField is called twice; each call reads the source again.
            if (this.GetDisplayedField() != null)
                return ImagingUtility.GetChannelOrMask(this.GetDisplayedField(), this.channelIndex, this.maskIndex);
            else
                return null;
        }

        /// <summary>
        /// Source must not be null or this throws; a null list or an index past the end gives null.
        /// A negative index is not caught by this test.
        /// </summary>
        public Field GetDisplayedField()
        {
            if (this.Source.List != null && this.Source.List.Fields.Count > this.fieldIndex)
                return this.Source.List.Fields[this.FieldIndex];
            else
                return null;
        }

        /// <summary>
        /// Gets or sets the displayed image's selected channel.
        /// </summary>
        public int ChannelIndex 
        { 
            get
            {
                return this.channelIndex;
            }

            set
            {
                if (this.channelIndex != value)
                {
                    this.channelIndex = value;
                    this.OnPropertyChanged(ChannelIndexKey);
                }
            }
        }

        /// <summary>
        /// Gets or sets the displayed image's selected mask.
        /// </summary>
        public int MaskIndex 
        { 
            get
            {
                return this.maskIndex;
            }

            set
            {
                if (this.maskIndex != value)
                {
                    this.maskIndex = value;
                    this.OnPropertyChanged(MaskIndexKey);
                }
            }
        }

        /// <summary>
        /// Gets or sets the source of fields to sample an image from
        /// </summary>
        public IFieldListSource Source 
        { 
            get
            {
                return this.source;
            }

            set
            {
                // Compared by reference so handlers move only when a different object is assigned.
                if (!ReferenceEquals(this.source, value))
                {
                    // The old source is detached first so it no longer raises
                    // SourcePropertyChanged.
                    if (this.source != null)
                        this.source.PropertyChanged -= this.source_ListChanged;

                    this.source = value;
                    // Change is raised before the new source is hooked, so an event from it during
                    // the notice is not forwarded.
                    this.OnPropertyChanged(SourceKey);

                    if (this.source != null)
                        this.source.PropertyChanged += this.source_ListChanged;
                }
            }
        }

        /// <summary>
        /// Passes on every property change of the current source with the source as sender.
        /// </summary>
        public event PropertyChangedEventHandler SourcePropertyChanged;

        private void source_ListChanged(object sender, PropertyChangedEventArgs e)
        {
            if(this.SourcePropertyChanged != null)
                SourcePropertyChanged(sender, e);
        }

        /// <summary>
        /// Constructs a FieldImageSource bound to no fields.
        /// </summary>
        public FieldImageSource()
            : base()
        {
        }

        /// <summary>
        /// Constructs a FieldImageSource bound to a given source
        /// </summary>
        /// <param name="source"></param>
        public FieldImageSource(IFieldListSource source)
            : this()
        {
            // Goes through the setter so the source's change handler is attached.
            this.Source = source;
        }
    }
}
