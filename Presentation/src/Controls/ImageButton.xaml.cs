using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using DravoNia.Utility.Enums;

namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for ImageButton.xaml
    /// </summary>
    public partial class ImageButton : Button
    {

        /// <summary>
        /// No default is registered, so the image binding sees null until a Uri is assigned.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = 
            DependencyProperty.Register("ImageSource", typeof(Uri), typeof(ImageButton));

        public static readonly DependencyProperty TooltipSourceProperty =
            DependencyProperty.Register("TooltipSource", typeof(string), typeof(ImageButton));

        public static readonly DependencyProperty TypeSourceProperty =
            DependencyProperty.Register("TypeSource", typeof(RFrameButtonType), typeof(ImageButton));

        public ImageButton()
        {
            InitializeComponent();
            // Makes the inner Image's {Binding ImageSource} resolve against this control. It also
            // replaces any inherited DataContext, so other bindings placed on this button resolve
            // against the button, not the surrounding view model.
            this.DataContext = this;
        }

        /// <summary>
        /// Gets or sets the Tooltip for the control
        /// </summary>
        public String TooltipSource
        {
            // Bindings and XAML bypass these wrappers and call SetValue directly, so any logic
            // added here would not always run.
            get
            {
                return (String)this.GetValue(TooltipSourceProperty);
            }
            set
            {
                this.SetValue(TooltipSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the URI to point at for the image
        /// </summary>
        public Uri ImageSource
        {
            get
            {
                return (Uri)this.GetValue(ImageSourceProperty);
            }
            set
            {
                this.SetValue(ImageSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ImageSource to point to "usable" (green) or "unusable" (red)
        /// </summary>
        public RFrameButtonType TypeSource
        {
            get
            {
                return (RFrameButtonType)this.GetValue(TypeSourceProperty);
            }
            set
            {
                this.SetValue(TypeSourceProperty, value);
            }
        }

    }
}
