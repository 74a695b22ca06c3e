/*
 * Wraps a mask Image for binding. Most properties read and write the image or its DisplaySettings
 * and raise change notifications, and changes made on the image itself arrive through its
 * PropertyChanged event and are re-raised here. The constructor pushes the image's current values
 * back through the setters, which normalizes the name and opacity. It must set Parent before
 * SaveIndex, because Index reads Parent. IsPrimaryMask lives only in this wrapper.
 */
using System;
using System.ComponentModel;
using DravoNia.Imaging;
using System.Windows.Media;
using ValbeVio.Presentation.Support;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using DravoNia.Modeling;

namespace ValbeVio.Presentation.ViewModels
{
    [SpecAttribute(341)]
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public sealed class MaskDataItem : ViewModelBase
    {
        /// <summary>
        /// Property names used in change notifications; PrecisionKey names the Bitness property.
        /// </summary>
        public const string MaskColorKey = "MaskColor", IsPrimaryMaskKey = "IsPrimaryMask",
                            ColorByLabelKey = "ColorByLabel", IsShowingKey = "IsShowing",
                            NameKey = "Name", PrecisionKey = "Bitness", TransparencyKey = "Transparency";

        /// <summary>
        /// True only while the Name setter writes the image, so the echo from the image's
        /// PropertyChanged is not raised a second time.
        /// </summary>
        private bool updating;
        private Image maskImage;
        private Color maskColor;
        private string bitness;
        private bool isPrimaryMask;
        /// <summary>
        /// Position cached by SaveIndex, returned by Index once the image is no longer among its
        /// field's masks.
        /// </summary>
        private int lastIndex;

        public Image MaskImage
        {
            get { return maskImage; }
            set { maskImage = value; }
        }

        public ChannelDataItem Parent
        {
            get;
            private set;
        }

        public Field Field
        {
            get;
            private set;
        }

        //*** BINDING METADATA ***//
        public String Name
        {
            get { return maskImage.Name; }
            set
            {
                if (Name != value)
                {
                    updating = true;
                    maskImage.Name = value;
                    updating = false;
                    OnPropertyChanged(NameKey);
                    OnPropertyChanged("NameWithNotes");

                }
            }
        }

        public String NameWithNotes
        {
            get { return isPrimaryMask ? Name + " (Primary)" : Name; }
        }

        public float Opacity
        {
            get { return maskImage.DisplaySettings.Opacity; }
        }

        public int Transparency
        {
            // Truncates: an opacity of 0.254 gives about 74.6, which reads as 74.
            get { return opacityToTransparency(Opacity); }
            set
            {
                float newOpacity = transparencyToOpacity(value);
                if (newOpacity != Opacity)
                {
                    maskImage.DisplaySettings.Opacity = newOpacity;
                    OnPropertyChanged(TransparencyKey);
                }
            }
        }

        public bool IsShowing
        {
            get { return maskImage.DisplaySettings.IsOverlayShowing; }
            set
            {
                if (IsShowing != value)
                {
                    maskImage.DisplaySettings.IsOverlayShowing = value;
                    OnPropertyChanged(IsShowingKey);
                }
            }
        }


        public Color MaskColor
        {
            get { return WPFUtil.ColorTranslate(maskImage.DisplaySettings.Color); }
            set
            {
                if (!value.Equals(MaskColor))
                {
                    maskImage.DisplaySettings.Color = WPFUtil.ColorTranslate(value);
                    OnPropertyChanged(MaskColorKey);
                }
                // Runs even when the color is unchanged, so any color assignment switches label
                // coloring off; code restoring both values must set MaskColor first.
                ColorByLabel = false;
            }
        }

        public Boolean ColorByLabel
        {
            // Reads as false when there is no image.
            get { return maskImage == null ? false : maskImage.IsColorByLabel; }
            set
            {
                if (this.ColorByLabel != value)
                {
                    maskImage.IsColorByLabel = value;
                    OnPropertyChanged(ColorByLabelKey);
                }
            }
        }

        public Boolean IsPrimaryMask
        {
            get { return isPrimaryMask; }
            set
            {
                if (isPrimaryMask != value)
                {
                    isPrimaryMask = value;
                    OnPropertyChanged(IsPrimaryMaskKey);
                }
            }
        }

        public Int32 Index
        {
            // Do not utilize the Index property on the Image class
            // due to an inconsistency.
            get
            {
                // Looks up the masks for the parent channel's index and returns the image's
                // position there if present, otherwise the value last saved by SaveIndex.
                return MaskImage.Field.GetMasks(Parent.Index).Contains(MaskImage) ?
                    Array.IndexOf(MaskImage.Field.GetMasks(Parent.Index), MaskImage) : this.lastIndex;
            }
        }
        public String Bitness
        {
            get 
            {
                return bitness; 
            }
            set { bitness = value; OnPropertyChanged(PrecisionKey); }
        }

        public MaskDataItem(Image maskImage, ChannelDataItem parent)
        {
            this.maskImage = maskImage;
            // Subscribed before the setters below run, so their writes to the image can echo back
            // through maskImage_PropertyChanged.
            maskImage.PropertyChanged += this.maskImage_PropertyChanged;
            String maskName = maskImage.Name;
            // An empty name becomes "Unnamed" and, through the Name setter, is written back to the
            // image.
            maskName = maskName != "" ? maskName : "Unnamed";
            bitness = maskImage.Precision.ToString() + "b";
            // Rounds to a whole percent: opacity 0.254 gives 100 - 25 = 75, and the Transparency
            // setter then stores opacity 0.25, snapping the image to the nearest hundredth.
            int transparency = 100 - (int)Math.Round(maskImage.DisplaySettings.Opacity * 100);
            System.Drawing.Color maskImageColor = maskImage.DisplaySettings.Color;
            System.Windows.Media.Color maskColor = WPFUtil.ColorTranslate(maskImageColor);
            bool colorByLabel = maskImage.IsColorByLabel;
            
            this.Name = maskName;
            this.Transparency = transparency;
            this.MaskColor = maskColor;
            this.ColorByLabel = colorByLabel;
            this.IsShowing = maskImage.DisplaySettings.IsOverlayShowing;
            // Parent must be assigned before SaveIndex, since Index reads Parent.Index.
            this.Parent = parent;
            this.Field = maskImage.Field;

            SaveIndex();
        }

        /// <summary>
        /// Copies display-level settings into another MaskDataItem
        /// </summary>
        /// <param name="toCopy">The MaskDataItem to copy from.</param>
        public void CopyDisplaySettings(MaskDataItem toCopy)
        {
            // Copies from toCopy into this item through the setters, so only values that differ
            // raise notifications.
            IsShowing = toCopy.IsShowing;
            IsPrimaryMask = toCopy.IsPrimaryMask;
            Transparency = toCopy.Transparency;
            // Must come before ColorByLabel, because setting the color turns label coloring off.
            MaskColor = toCopy.MaskColor;
            ColorByLabel = toCopy.ColorByLabel;
        }

        private void maskImage_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            String propName = e.PropertyName;
            switch (propName)
            {
                case NameKey:
                    {
                        // Returns while the Name setter itself is writing, since that setter
                        // raises both notifications.
                        if (updating)
                            return;
                        OnPropertyChanged(NameKey);
                        OnPropertyChanged("NameWithNotes");
                    }
                    break;
                // A DisplaySettings change re-raises color, transparency and visibility, but not
                // ColorByLabel.
                case "DisplaySettings":
                    {
                        OnPropertyChanged(MaskColorKey);
                        OnPropertyChanged(TransparencyKey);
                        OnPropertyChanged(IsShowingKey);
                    }
                    break;
                case "Precision":
                    {
                        // A precision of 8 gives "8b"; the result is empty when there is no image.
                        this.Bitness = maskImage != null ? maskImage.Precision.ToString() + "b" : String.Empty;
                    }
                    break;
            }
        }

        private float transparencyToOpacity(int transparency)
        {
            // Transparency 30 gives opacity 0.7; values are not clamped, so 150 gives -0.5.
            return (100 - transparency) / 100f;
        }

        private int opacityToTransparency(float opacity)
        {
            return (int)(100 * (1 - opacity));
        }

        public void SaveIndex()
        {
            // Refreshes the cached position while the image is still among its field's masks;
            // after removal, Index keeps reporting this value.
            lastIndex = Index;
        }
    }
}
