/*
 * A toggle button whose image, tooltip text and button type are dependency properties set on the
 * control and read by its own XAML through bindings against itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DravoNia.Utility.Enums;

namespace ValbeVio.Presentation.Controls {
    /// <summary>
    /// Interaction logic for ToggleImageButton.xaml
    /// </summary>
    public partial class ToggleImageButton : ToggleButton {

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(Uri), typeof(ToggleImageButton));
        public static readonly DependencyProperty TooltipSourceProperty = DependencyProperty.Register("TooltipSource", typeof(String), typeof(ToggleImageButton));
        /// <summary>
        /// With no metadata given, TypeSource starts at the zero value of RFrameToggleButtonType.
        /// </summary>
        public static readonly DependencyProperty TypeSourceProperty = DependencyProperty.Register("TypeSource", typeof(RFrameToggleButtonType), typeof(ToggleImageButton));

        public ToggleImageButton() {
            InitializeComponent();
            // Making the control its own data context lets its XAML bind to ImageSource,
            // TooltipSource and TypeSource by plain path; it also means a binding placed on this
            // button without an explicit source resolves against the button, not the parent's
            // context.
            this.DataContext = this;
        }

        public String TooltipSource {
            get {
                return (String)this.GetValue(TooltipSourceProperty);
            }

            set {
                this.SetValue(TooltipSourceProperty, value);
            }
        }

        public Uri ImageSource {
            get {
                return (Uri)this.GetValue(ImageSourceProperty);
            }

            set {
                this.SetValue(ImageSourceProperty, value);
            }
        }

        public RFrameToggleButtonType TypeSource {
            get {
                return (RFrameToggleButtonType)this.GetValue(TypeSourceProperty);
            }

            set {
                this.SetValue(TypeSourceProperty, value);
            }
        }
    }
}
