namespace ValbeVio.Presentation.Views
{
    using System.Windows.Controls;

    using DravoNia.Utility;

    /// <summary>
    /// Interaction logic for ViewModelView.xaml
    /// </summary>
    public partial class ViewModelView : UserControl
    {
        /// <summary>
        /// Gets or sets the <see cref="ViewModelBase"/> for which the <see cref="ViewModelView"/> is built.
        /// </summary>
        /// <value>The <see cref="ViewModelBase"/> for which the <see cref="ViewModelView"/> is built.</value>
        public ViewModelBase ViewModel
        {
            // Returns null when the DataContext is not a ViewModelBase.
            get { return this.DataContext as ViewModelBase; }
            // Setting this replaces the DataContext, which child bindings inherit.
            set { this.DataContext = value; }
        }

        /// <summary>
        /// The XAML declares no content of its own.
        /// </summary>
        public ViewModelView()
        {
            this.InitializeComponent();
        }

    }
}
