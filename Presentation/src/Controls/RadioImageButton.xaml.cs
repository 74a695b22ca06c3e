/*
 * A radio button that exposes an image URI, tooltip text and an RFrameRadioButtonType as
 * dependency properties, so markup and styles can bind to them. Each CLR property only wraps
 * GetValue/SetValue on its registered property, so code, bindings and triggers all read and write
 * the same value. The constructor does not point DataContext at the control, so the control
 * inherits its DataContext from its parent.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using DravoNia.Utility.Enums;

namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for RadioImageButton.xaml
    /// </summary>
    public partial class RadioImageButton : RadioButton
    {

        /// <summary>
        /// No metadata is registered, so ImageSource and TooltipSource default to null until they
        /// are set.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(Uri), typeof(RadioImageButton));

        public static readonly DependencyProperty TooltipSourceProperty =
            DependencyProperty.Register("TooltipSource", typeof(string), typeof(RadioImageButton));

        /// <summary>
        /// With no metadata, the default is the zero value of RFrameRadioButtonType.
        /// </summary>
        public static readonly DependencyProperty TypeSourceProperty =
            DependencyProperty.Register("TypeSource", typeof(RFrameRadioButtonType), typeof(RadioImageButton));

        public RadioImageButton()
        {
            InitializeComponent();
        }

        public String TooltipSource
        {
            get
            {
                return (String)this.GetValue(TooltipSourceProperty);
            }
            set
            {
                this.SetValue(TooltipSourceProperty, value);
            }
        }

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
        /// Uses the same value store as TypeSourceProperty, so a value set through a binding shows
        /// up here too.
        /// </summary>
        public RFrameRadioButtonType TypeSource
        {
            get
            {
                return (RFrameRadioButtonType)this.GetValue(TypeSourceProperty);
            }
            set
            {
                this.SetValue(TypeSourceProperty, value);
            }
        }
    }
}
