/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
namespace ValbeVio.SVRecipeExecutor.Controls
{
    /// <summary>
    /// Interaction logic for PleaseBuyOurSoftwareWindow.xaml
    /// </summary>
    public partial class PleaseBuyOurSoftwareWindow : System.Windows.Controls.UserControl
    {
        public PleaseBuyOurSoftwareWindow ()
        {
            this.InitializeComponent();
        }
    }
}
