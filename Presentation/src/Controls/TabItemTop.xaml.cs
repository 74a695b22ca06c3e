/*
 * A tab item that carries a tab colour, a flag and an underline visibility as dependency
 * properties, so its XAML template and styles can bind to them. Each CLR property only wraps
 * GetValue/SetValue on its registered property.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for TabItemTop.xaml
    /// </summary>
    public partial class TabItemTop : TabItem
    {

        /// <summary>
        /// Bindings use the registered name "TabColor", not the field name, and it matches the
        /// TabColor property below. With no metadata, the default Color has all channels at zero,
        /// which is transparent black.
        /// </summary>
        public static readonly DependencyProperty ColorSourceProperty =
            DependencyProperty.Register("TabColor", typeof(System.Windows.Media.Color), typeof(TabItemTop));

        /// <summary>
        /// Defaults to false when it has not been set.
        /// </summary>
        public static readonly DependencyProperty FlaggedProperty =
            DependencyProperty.Register("Flagged", typeof(bool), typeof(TabItemTop));

        /// <summary>
        /// The default enum value is Visible, so the underline shows unless it is collapsed or
        /// hidden.
        /// </summary>
        public static readonly DependencyProperty UnderlineVisibilityProperty =
            DependencyProperty.Register("UnderlineVisibility", typeof(System.Windows.Visibility), typeof(TabItemTop));

        public TabItemTop()
        {
            InitializeComponent();
        }

        public System.Windows.Visibility UnderlineVisibility
        {
            get
            {
                return (Visibility)this.GetValue(UnderlineVisibilityProperty);
            }
            set
            {
                this.SetValue(UnderlineVisibilityProperty, value);
            }
        }

        public bool Flagged
        {
            get
            {
                return (bool)this.GetValue(FlaggedProperty);
            }
            set
            {
                this.SetValue(FlaggedProperty, value);
            }
        }

        /// <summary>
        /// Reads and writes through ColorSourceProperty, the field registered under this property's
        /// name.
        /// </summary>
        public System.Windows.Media.Color TabColor
        {
            get
            {
                return (System.Windows.Media.Color)this.GetValue(ColorSourceProperty);
            }
            set
            {
                this.SetValue(ColorSourceProperty, value);
            }
        }
    }
}
