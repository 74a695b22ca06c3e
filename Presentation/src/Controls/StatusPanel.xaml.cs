using System.Windows.Controls;

namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for StatusPanel.xaml
    /// </summary>
    public partial class StatusPanel : Grid
    {
        /// <summary>
        /// Four labels: index, size, name taking the remaining width, and other.
        /// </summary>
        public StatusPanel()
        {
            InitializeComponent();
        }
    }
}
