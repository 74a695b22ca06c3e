/*
 * Shows and edits the outline settings of feature overlays through a one-row grid, writing every
 * change straight back into the FeatureOverlaySettings values of a Hashtable shared with the
 * caller. The constructor fills that row from the first table entry: a mask name, a 16×16 colour
 * swatch bitmap and a width drop-down. A double-click on the colour cell pops up a shared colour
 * picker, whose change event redraws the swatch and applies the colour. Choosing a width commits
 * the cell at once and applies the parsed value. The public methods read and set the mask name
 * cell.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using DevComponents.DotNetBar;
using ValbeVio.MainGUI.DotNetBar;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public partial class FeatureOverlaySettingsControl : UserControl
    {
        /// <summary>
        /// Column indexes in the order the designer adds the columns: name, colour, thickness.
        /// </summary>
        private static int MASK_NAME = 0;
        private static int OUTLINE_COLOR = 1;
        private static int OUTLINE_WIDTH = 2;

        /// <summary>
        /// Held by reference, not copied, so the handlers below change the caller's settings
        /// objects in place and no read-back step is needed.
        /// </summary>
        private Hashtable settingsTable;
        /// <summary>
        /// Created lazily on the first double-click; the menu manager may hand the same picker to
        /// other controls, which is why Tag is checked.
        /// </summary>
        private DevComponents.DotNetBar.ColorPickerDropDown colorPicker = null;

        public Hashtable SettingsTable
        {
            set
            {
                this.settingsTable = value;
            }
            get
            {
                return this.settingsTable;
            }
        }

        public FeatureOverlaySettingsControl()
        {
            InitializeComponent();
        }

        public FeatureOverlaySettingsControl(Hashtable roiSettings, Hashtable maskMapping)
        {
            InitializeComponent();

            this.settingsTable = roiSettings;
            // Only one row exists, so the loop below can fill row 0 at most.
            this.roiSetupDataGridView.Rows.Add(1);
            
            #region build view model
            int rowCount = 0;

            // The unconditional break means only the first entry the Hashtable enumerates is
            // shown. With an empty table, or a first value that is not a FeatureOverlaySettings,
            // the row stays with blank cells.
            foreach (DictionaryEntry entry in roiSettings)
            {
                FeatureOverlaySettings settings = entry.Value as FeatureOverlaySettings;
                if (settings != null)
                {
                    Bitmap b = new Bitmap(16, 16);
                    FillBitmap(b, settings.OutlineColor);
                    this.roiSetupDataGridView.Rows[rowCount].Cells[MASK_NAME].Value = "None";
                    this.roiSetupDataGridView.Rows[rowCount].Cells[OUTLINE_COLOR].Value = b;

                    DataGridViewComboBoxCell comboCell = new DataGridViewComboBoxCell();
                    comboCell.Items.Add("1");
                    comboCell.Items.Add("2");
                    comboCell.Items.Add("3");
                    comboCell.Items.Add("4");
                    comboCell.Items.Add("5");
                    // The cast truncates, so a width of 2.7 selects "2".
                    comboCell.Value = ((int)settings.OutlineWidth).ToString();
                    comboCell.DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton;
                    this.roiSetupDataGridView.Rows[rowCount].Cells[OUTLINE_WIDTH] = comboCell;
                }

                this.roiSetupDataGridView.Rows[rowCount].Visible = true;
                break;
            }
            #endregion
        }

        /// <summary>
        /// Interior pixels 1 to size−2 get the colour (a 14×14 block for 16×16), then a one-pixel
        /// gray border is drawn over the edges.
        /// </summary>
        private void FillBitmap(Bitmap bitmap, Color color)
        {
            for (int y = 1; y < bitmap.Height - 1; y++)
            {
                for (int x = 1; x < bitmap.Width - 1; x++)
                {
                    bitmap.SetPixel(y, x, color);
                }
            }

            int max = bitmap.Height - 1;
            for (int i = 0; i < bitmap.Height; i++)
            {
                bitmap.SetPixel(i, 0, Color.Gray);
                bitmap.SetPixel(i, max, Color.Gray);
                bitmap.SetPixel(0, i, Color.Gray);
                bitmap.SetPixel(max, i, Color.Gray);
            }
        }

        private void ShowColorPicker()
        {
            if (this.colorPicker == null)
            {
                this.colorPicker = ToolBarAndMenuManager.Instance.GetContextMenu("ColorPicker") as ColorPickerDropDown;
                // A null cast leaves the field null, so the lookup is retried on the next
                // double-click.
                if (this.colorPicker == null) return;

                this.colorPicker.DisplayThemeColors = false;
                // Subscribed only when the picker is first fetched, so the handler is never
                // attached twice.
                this.colorPicker.SelectedColorChanged += new EventHandler(colorPicker_SelectedColorChanged);
            }

            this.colorPicker.Popup(System.Windows.Forms.Cursor.Position);
            // Marks this control as the picker's current owner for the check in the change
            // handler.
            this.colorPicker.Tag = this;
        }

        private void roiSetupDataGridView_DoubleClick(object sender, EventArgs e)
        {
            if (this.roiSetupDataGridView.CurrentCell.ColumnIndex == OUTLINE_COLOR)
            {
                this.ShowColorPicker();
            }
        }

        private void colorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            if ((this.colorPicker.Tag as FeatureOverlaySettingsControl) != this) return;

            // Acts only when the single selected cell is still the colour cell.
            if (this.roiSetupDataGridView.SelectedCells.Count == 1
                && this.roiSetupDataGridView.SelectedCells[0].ColumnIndex == OUTLINE_COLOR)
            {
                Bitmap b = new Bitmap(16, 16);
                FillBitmap(b, this.colorPicker.SelectedColor);
                this.roiSetupDataGridView.SelectedCells[0].Value = b;

                // The chosen colour goes to every FeatureOverlaySettings value in the table, not
                // only the entry shown in the row.
                foreach (DictionaryEntry entry in this.settingsTable)
                {
                    FeatureOverlaySettings settings = entry.Value as FeatureOverlaySettings;
                    if (settings != null)
                    {
                        settings.OutlineColor = this.colorPicker.SelectedColor;
                    }
                }
            }
        }

        private void roiSetupDataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (this.roiSetupDataGridView.SelectedCells.Count == 1
                && this.roiSetupDataGridView.SelectedCells[0].ColumnIndex == OUTLINE_WIDTH
                && this.roiSetupDataGridView.IsCurrentCellDirty)
            {
                // Committing pushes the combo choice into the cell value at once, so the width
                // applies when it is picked rather than when the cell loses focus; "3" then
                // converts to 3.0.
                this.roiSetupDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
                double selWidth = Convert.ToDouble(this.roiSetupDataGridView.SelectedCells[0].FormattedValue);

                foreach (DictionaryEntry entry in this.settingsTable)
                {
                    FeatureOverlaySettings settings = entry.Value as FeatureOverlaySettings;
                    if (settings != null)
                    {
                        settings.OutlineWidth = (float)selWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the first row whose name cell equals the given name, else -1; with
        /// one row this is 0 or -1.
        /// </summary>
        public int GetMaskIndex(string configMaskName)
        {
            int checkMaskIndex = -1;

            for (int rowIndex = 0; rowIndex < this.roiSetupDataGridView.Rows.Count; rowIndex++)
            {
                if (((string)this.roiSetupDataGridView.Rows[rowIndex].Cells[MASK_NAME].Value).Equals(configMaskName))
                {
                    checkMaskIndex = rowIndex;
                    break;
                }
            }

            return checkMaskIndex;
        }

        public Boolean SetPrimaryMaskName(String configMaskName)
        {
            // Null maps to "None", the same text the constructor puts in the name cell.
            if (configMaskName == null)
            {
                this.roiSetupDataGridView.Rows[0].Cells[MASK_NAME].Value = "None";
            }
            else
            {
                this.roiSetupDataGridView.Rows[0].Cells[MASK_NAME].Value = configMaskName;
            }
         
            return true;
        }
    }
}
