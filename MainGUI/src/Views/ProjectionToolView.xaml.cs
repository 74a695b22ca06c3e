using System.Windows;
using System.Windows.Controls;

using ValbeVio.MainGUI.ViewModels;

namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// Interaction logic for ProjectionToolView.xaml
    /// </summary>
    public partial class ProjectionToolView : UserControl
    {
        /// <summary>
        /// The CropAndProjectionViewModel that is assigned to this UserControl's DataContext.
        /// </summary>
        public CropAndProjectionViewModel ViewModel
        {
            get { return DataContext as CropAndProjectionViewModel; }
            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Construct a ProjectionToolView.
        /// </summary>
        public ProjectionToolView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Click event of the CancelButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            // GetWindow returns null if the control is not hosted in a Window, and Close would
            // then throw.
            Window Parent = Window.GetWindow(this);
            Parent.Close();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // The projection is applied before the window closes; Cancel only closes, leaving the
            // range unapplied.
            this.ViewModel.ApplyProjection();
            CloseWindow();
        }

        private void hackRangeSliderLoaded(object sender, RoutedEventArgs e)
        {
            // Runs for every RangeSlider through the Loaded style in the XAML and binds both ends
            // to the projection range properties of the DataContext.
            var slider = sender as Presentation.Controls.RangeSlider;
            slider.SetBinding(Presentation.Controls.RangeSlider.LowerValueProperty, "LowerZFrameProjectionRange");
            slider.SetBinding(Presentation.Controls.RangeSlider.UpperValueProperty, "UpperZFrameProjectionRange");
        }

    }
}
