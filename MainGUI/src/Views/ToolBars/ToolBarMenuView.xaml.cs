using ValbeVio.MainGUI.ViewModels.UIViewModels;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.ToolBars {
    /// <summary>
    /// Interaction logic for ToolBarMenuView.xaml
    /// </summary>
    public partial class ToolBarMenuView : UserControl {
        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public ToolBarViewModel ViewModel {
            // Returns null when the DataContext is not a ToolBarViewModel, so bindings set up
            // elsewhere may make this null.
            get { return DataContext as ToolBarViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBarMenuView"/> class.
        /// </summary>
        public ToolBarMenuView() {
            // The view model is not created here; the owner assigns ViewModel after construction.
            InitializeComponent();
        }
    }
}
