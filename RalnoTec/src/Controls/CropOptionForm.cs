using System.Windows.Forms;

namespace ValbeVio.RalnoTec.Controls
{
    /// <summary>
    /// Class representing the Crop Options in the control panel
    /// </summary>
    public partial class CropOptionForm : UserControl
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public CropOptionForm()
        {
            // All controls and their layout come from the designer file; Original FOV starts
            // checked.
            InitializeComponent();
        }

    }
}
