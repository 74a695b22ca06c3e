/*
 * A user control with a bindable button caption that forwards its button's click as the
 * Apply_Click event and exposes its DataContext as an ApplyRangeViewModel.
 */
namespace ValbeVio.MainGUI.Views
{
    using ValbeVio.MainGUI.ViewModels;
    using DravoNia.Modeling.Documentation;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ZTCropDialog.xaml
    /// </summary>
    [Spec(504)]
    public partial class ZTCropDialog : UserControl
    {
        public static readonly DependencyProperty ButtonTextProperty =
          DependencyProperty.Register("ButtonText", typeof(string), typeof(ZTCropDialog),
              new UIPropertyMetadata(string.Empty));

        public String ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public event EventHandler Apply_Click;
        public ZTCropDialog()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers the click does nothing, and the original sender is passed on
            // with empty event arguments.
            if (this.Apply_Click != null)
            {
                Apply_Click(sender, EventArgs.Empty);
            }
        }

        public ApplyRangeViewModel ViewModel
        {
            // Yields null when the DataContext is unset or of another type.
            get { return this.DataContext as ApplyRangeViewModel; }
            set { this.DataContext = value; }
        }
    }
}
