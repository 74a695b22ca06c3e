/*
 * Hosts a Windows Forms control inside this WPF view through the winHost element.
 */
using System.Windows.Forms;

namespace ValbeVio.Presentation.Views
{
    public partial class WinHostView
    {
        public WinHostView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the default constructor so winHost exists before Child is set.
        /// </summary>
        public WinHostView(System.Windows.Forms.Control theControl): this()
        {
            winHost.Child = theControl;
        }
    }
}
