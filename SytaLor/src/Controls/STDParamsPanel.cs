/*
 * A settings panel that exposes two drop-down lists as integer levels and a checkbox as a boolean,
 * so callers read and set choices by position rather than by text. The constructor selects each
 * list's first entry and clears the checkbox, so both levels start at 0.
 */
using System;
using System.Windows.Forms;

using DevComponents.DotNetBar;
using DravoNia;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace SVCell.SytaLor.Controls
{
    public partial class STDParamsPanel : UserControl
    {
        public STDParamsPanel()
        {
            InitializeComponent();

            spatialParamComboBox.SelectedIndex = 0;
            temporalParamComboBox.SelectedIndex = 0;
            filteredOnlyCheckbox.Checked = false;
        }


        public int SpatialLevel
        {
            get { return this.spatialParamComboBox.SelectedIndex; }
            set
            {
                // Out-of-range values are clamped to the list. For example, 7 on the four-entry
                // list selects index 3, and -2 selects 0.
                int index = Math.Max(0, Math.Min(spatialParamComboBox.Items.Count - 1, value));
                spatialParamComboBox.SelectedIndex = index;
            }
        }

        public int TemporalLevel
        {
            get { return this.temporalParamComboBox.SelectedIndex; }
            set
            {
                int index = Math.Max(0, Math.Min(temporalParamComboBox.Items.Count - 1, value));
                temporalParamComboBox.SelectedIndex = index;
            }
        }

        public bool OutputFilteredOnly
        {
            get { return this.filteredOnlyCheckbox.Checked; }
            set { filteredOnlyCheckbox.Checked = value; }
        }
    }
}
