using System.Windows.Controls;

namespace ValbeVio.Presentation.Views
{
    /// <summary>
    /// Interaction logic for ProcedureControl.xaml
    /// </summary>
    public partial class ProcedureControl : UserControl
    {
        /// <summary>
        /// Code-behind for the procedure panel. Its buttons have no handlers here.
        /// </summary>
        public ProcedureControl()
        {
            InitializeComponent();
        }
    }
}
