/*
 * Shows a grid of model objects in which each row sets how that object is drawn as an overlay: a
 * name, an on/off check box, a color swatch and an opacity choice. The settings table maps each
 * IModel to its FeatureOverlaySettings, and each grid row holds the same IModel in its Tag, so
 * rows and table entries are linked by that object. Initialize, AddRow and ReplaceRow fill both
 * sides together. Check box clicks, the right-click color picker and opacity choices write into
 * the matching setting and then raise ColorSettingChanged with the model and its setting. Editing
 * a name renames a Subset through ObjectManager.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Modeling;
using ValbeVio.MainGUI.DotNetBar;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public class ObjectColoringControl : UserControl
    {
        /// <summary>
        /// The entry's Key is the IModel from the row's Tag, and its Value is that object's
        /// FeatureOverlaySettings.
        /// </summary>
        public delegate void ColorSettingChangedHandler(object sender, DictionaryEntry objAndSetting);
        public event ColorSettingChangedHandler ColorSettingChanged;
        
        /// <summary>
        /// These column indices follow the order in which InitializeComponent adds the columns:
        /// nameCol, checkBoxCol, colorCol, opacityCol, dummyCol.
        /// </summary>
        private static int OBJECT_NAME = 0;
        private static int CHECK_BOX = 1;
        private static int FILL_COLOR = 2;
        private static int OPACITY = 3;
        /// <summary>
        /// Returns the live table, not a copy. Assigning a new table leaves the grid rows
        /// unchanged, so row Tags that are not keys in the new table will find no setting.
        /// </summary>
        public Hashtable Settings
        {
            get
            {
                return settings;
            }
            set
            {
                settings = value;
            }
        }
        /// <summary>
        /// Entries come back in grid order from top to bottom, and AddRow inserts at the top, so
        /// the newest rows come first. The array is sized by row count, and a row whose Tag is not
        /// in the table gets a null Value.
        /// </summary>
        public DictionaryEntry[] OrderedSettings
        {
            get
            {
                if (settings.Count == 0) return new DictionaryEntry[0];
                

                DictionaryEntry[] output = new DictionaryEntry[roiSetupDataGridView.Rows.Count];
                int count = 0;
                foreach (DataGridViewRow datagridrow in roiSetupDataGridView.Rows)
                {
                    // DictionaryEntry is a struct, so these writes change the array element in
                    // place.
                    output[count].Key = datagridrow.Tag;
                    output[count].Value = settings[datagridrow.Tag]as FeatureOverlaySettings;
                    count++;
                }
                return output;
            }
        }
        public bool ReverseColorOrder
        {
            get
            {
                return reverseColorOrder;
            }
            set
            {
                reverseColorOrder = value;
            }
        }

        /// <summary>
        /// Keys are the IModel objects themselves. The event handlers below look them up by
        /// reference against each row's Tag.
        /// </summary>
        private Hashtable settings = new Hashtable();
        /// <summary>
        /// Holds the name captured when a name cell begins editing. An empty string means no rename
        /// is pending, which makes CellValueChanged ignore name writes made from code.
        /// </summary>
        private string renameGateTemp = "";
        /// <summary>
        /// Read only when a default color is picked, so changing it affects rows added later, not
        /// existing swatches.
        /// </summary>
        private bool reverseColorOrder = false;
        /// <summary>
        /// Fetched from ToolBarAndMenuManager the first time it is needed. It may be handed to
        /// other controls too, which is why its Tag records the control that opened it.
        /// </summary>
        private DevComponents.DotNetBar.ColorPickerDropDown colorPicker = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView roiSetupDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameCol;
        private System.Windows.Forms.DataGridViewCheckBoxColumn checkBoxCol;
        private System.Windows.Forms.DataGridViewImageColumn colorCol;
        private System.Windows.Forms.DataGridViewComboBoxColumn opacityCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn dummyCol;
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.Button checkAllButton;
        private System.Windows.Forms.Button clearAllButton;

        public ObjectColoringControl()
        {
            InitializeComponent();            
        }
        
        /// <summary>
        /// Returns false for a null or empty array. Otherwise it writes one row per non-null model,
        /// starting at row 0. Null entries use no row index, so colors stay consecutive: for [A,
        /// null, B], A gets GetColor(0) in row 0 and B gets GetColor(1) in row 1. If a model
        /// appears twice, it gets two rows, but the table keeps only the second setting.
        /// </summary>
        public bool Initialize(IModel[] objs)
        {                          
            if (objs == null || objs.Length == 0) return false;       

            // All rows are created up front, one per non-null input entry, before any cell is filled.
            int validCount = 0;
            foreach (IModel o in objs)
                if (o != null) validCount++;
            if (validCount > 0) roiSetupDataGridView.Rows.Add(validCount);

            int rowIndex = 0;
            foreach (IModel ele in objs)
            {
                if (ele == null) continue;

                FeatureOverlaySettings overlaySetting = new FeatureOverlaySettings();
                if (overlaySetting != null)
                {
                    overlaySetting.RoiTypeName = ele.Name;
                    overlaySetting.FillColor = GetColor(rowIndex);
                    overlaySetting.Activated = true;
                    // The 0.4 opacity must match the "0.4" preset in the combo cell below, so the
                    // grid shows the value the setting holds.
                    overlaySetting.FillColorOpacity = 0.4f;
                    overlaySetting.IsVisible = true;
                    settings[ele] = overlaySetting;

                    // A 16x16 swatch: a 14x14 block of the fill color inside a gray border, drawn
                    // by FillBitmap.
                    Bitmap colorBitMap = new Bitmap(16, 16);
                    FillBitmap(colorBitMap, overlaySetting.FillColor);
                    roiSetupDataGridView.Rows[rowIndex].Cells[OBJECT_NAME].Value = ele.Name;
                    roiSetupDataGridView.Rows[rowIndex].Cells[CHECK_BOX].Value = true;
                    roiSetupDataGridView.Rows[rowIndex].Cells[FILL_COLOR].Value = colorBitMap;
                    roiSetupDataGridView.Rows[rowIndex].Tag = ele;
                    // When the model carries a recipe name, the tooltip shows it after the object
                    // name, as "Name - Recipe".
                    if (ele.Tags["DecisionRecipeName"] != null)
                    {
                        roiSetupDataGridView.Rows[rowIndex].Cells[OBJECT_NAME].ToolTipText = ele.Name + " - " + (string)ele.Tags["DecisionRecipeName"];
                    }

                    // Each row gets its own combo cell with six fixed opacity steps. The value is
                    // kept as a string and later parsed into FillColorOpacity.
                    DataGridViewComboBoxCell opacityBox = new DataGridViewComboBoxCell();
                    opacityBox.Items.Add("0.0");
                    opacityBox.Items.Add("0.2");
                    opacityBox.Items.Add("0.4");
                    opacityBox.Items.Add("0.6");
                    opacityBox.Items.Add("0.8");
                    opacityBox.Items.Add("1.0");
                    opacityBox.Value = "0.4";                     
                    opacityBox.DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton;
                    roiSetupDataGridView.Rows[rowIndex].Cells[OPACITY] = opacityBox;
                }
                roiSetupDataGridView.Rows[rowIndex].Visible = true;
                rowIndex++;
            }
            return true;
        }  
        /// <summary>
        /// With addNewRow false, the row of a matching object is reused when one exists, and a new
        /// row is inserted only when ReplaceRow finds no match. With addNewRow true, a row is
        /// always inserted. Returns false only for a null object.
        /// </summary>
        public bool AddRow(IModel obj, Color color,bool addNewRow)
        {
            if (obj == null) return false;
            if (!addNewRow)
            {
                if (ReplaceRow(obj, color))
                {
                    return true;
                }
            }
            this.AddRow(obj, color);
            return true;
        }
        /// <summary>
        /// Inserts the new row at the top, so the row being filled is always index 0. No
        /// ColorSettingChanged is raised here, unlike in ReplaceRow.
        /// </summary>
        public bool AddRow(IModel obj, Color color)
        {
            if (obj == null) return false; 
            roiSetupDataGridView.Rows.Insert(0,1);

            int rowIndex = 0;            
            FeatureOverlaySettings overlaySetting = new FeatureOverlaySettings();
            if (overlaySetting != null)
            {
                overlaySetting.RoiTypeName = obj.Name;
                // Color.Empty means "use the default". That default is always GetColor(0), so
                // every defaulted row added here gets the same first palette color.
                overlaySetting.FillColor = color != Color.Empty? color:GetColor(rowIndex);
                overlaySetting.Activated = true;
                overlaySetting.FillColorOpacity = 0.4f;
                overlaySetting.IsVisible = true;
                settings[obj] = overlaySetting;

                Bitmap colorBitMap = new Bitmap(16, 16);
                FillBitmap(colorBitMap, overlaySetting.FillColor);
                roiSetupDataGridView.Rows[rowIndex].Cells[OBJECT_NAME].Value = obj.Name;
                roiSetupDataGridView.Rows[rowIndex].Cells[CHECK_BOX].Value = true;
                roiSetupDataGridView.Rows[rowIndex].Cells[FILL_COLOR].Value = colorBitMap;
                roiSetupDataGridView.Rows[rowIndex].Tag = obj;
                if (obj.Tags["DecisionRecipeName"] != null)
                {
                    roiSetupDataGridView.Rows[rowIndex].Cells[OBJECT_NAME].ToolTipText = obj.Name + " - " + (string)obj.Tags["DecisionRecipeName"];
                }

                DataGridViewComboBoxCell opacityBox = new DataGridViewComboBoxCell();
                opacityBox.Items.Add("0.0");
                opacityBox.Items.Add("0.2");
                opacityBox.Items.Add("0.4");
                opacityBox.Items.Add("0.6");
                opacityBox.Items.Add("0.8");
                opacityBox.Items.Add("1.0");
                opacityBox.Value = "0.4";
                opacityBox.DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton;
                roiSetupDataGridView.Rows[rowIndex].Cells[OPACITY] = opacityBox;
            }
            roiSetupDataGridView.Rows[rowIndex].Visible = true;
            return true;
        }

        /// <summary>
        /// A listed row matches when its identity Guid and its Name both equal those of obj. The
        /// Guid comes from the "DecisionRecipe" tag when present, otherwise from ID. The first
        /// matching row from the top is reused. It keeps its old color and opacity but is switched
        /// back on, and listeners get one ColorSettingChanged.
        /// </summary>
        public bool ReplaceRow(IModel obj, Color color)
        {
            if (obj == null) return false;
            Guid guid = obj.Tags.Contains("DecisionRecipe") ? (Guid)obj.Tags["DecisionRecipe"] : obj.ID;

            bool found = false;
            DataGridViewRow datagridrow = null;
            IModel listedObj = null;
            for (int i = 0; i < roiSetupDataGridView.Rows.Count; i++)
            {
                datagridrow = roiSetupDataGridView.Rows[i];
                listedObj = (IModel)datagridrow.Tag;
                Guid listGuid = listedObj.Tags.Contains("DecisionRecipe") ? (Guid)listedObj.Tags["DecisionRecipe"] : listedObj.ID;

                if (listGuid.Equals(guid) && obj.Name.Equals(listedObj.Name))
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return false;
            }
            FeatureOverlaySettings oldSetting = settings[listedObj] as FeatureOverlaySettings;
            // The old object is removed as a key before the new one is added, so the table holds
            // one entry for this row rather than two.
            settings.Remove(listedObj); 
            FeatureOverlaySettings overlaySetting = new FeatureOverlaySettings();
            if (overlaySetting != null)
            {
                overlaySetting.RoiTypeName = obj.Name;
                overlaySetting.FillColor = oldSetting.FillColor;
                // Opacity is carried over, so the row's existing combo cell, which is left
                // untouched, still shows the right value.
                overlaySetting.FillColorOpacity = oldSetting.FillColorOpacity;
                overlaySetting.Activated = true;
                overlaySetting.IsVisible = true;
                settings[obj] = overlaySetting;
                
                Bitmap colorBitMap = new Bitmap(16, 16);
                FillBitmap(colorBitMap, overlaySetting.FillColor);
                datagridrow.Cells[OBJECT_NAME].Value = obj.Name;
                datagridrow.Cells[CHECK_BOX].Value = true;
                datagridrow.Cells[FILL_COLOR].Value = colorBitMap;
                datagridrow.Tag = obj;
                if (obj.Tags["DecisionRecipeName"] != null)
                {
                    datagridrow.Cells[OBJECT_NAME].ToolTipText = obj.Name + " - " + (string)obj.Tags["DecisionRecipeName"];
                }

                DictionaryEntry objAndSetting = new DictionaryEntry(obj, overlaySetting);
                if (ColorSettingChanged != null && !objAndSetting.Equals(null))
                    ColorSettingChanged(this, objAndSetting);
            }
            return true;
        }

        /// <summary>
        /// Fills the interior pixels, from 1 to size-2 on each axis, with the color, then draws a
        /// 1-pixel gray frame over the edges. Both loops use Height as the x range too, which
        /// matches the square bitmaps every caller passes.
        /// </summary>
        private void FillBitmap(Bitmap bitmap, Color color)
        {
            for (int i = 1; i < bitmap.Height - 1; i++)
            {
                for (int j = 1; j < bitmap.Width - 1; j++)
                {
                    bitmap.SetPixel(i, j, color);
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

        /// <summary>
        /// If the "ColorPicker" menu is not registered, this returns without showing anything. The
        /// change handler is attached only on the first fetch, so it is never attached twice. The
        /// Tag is set to this control so the handler can ignore picks made for other controls.
        /// </summary>
        private void ShowColorPicker()
        {
            if (colorPicker == null)
            {
                colorPicker = ToolBarAndMenuManager.Instance.GetContextMenu("ColorPicker") as ColorPickerDropDown;
                if (colorPicker == null) return;
                colorPicker.DisplayThemeColors = false;
                colorPicker.SelectedColorChanged += new System.EventHandler(this.colorPicker_SelectedColorChanged);
            }
            colorPicker.Popup(Cursor.Position);
            colorPicker.Tag = this;
        }

        /// <summary>
        /// Each row's check box is set first and then pushed into its setting, so listeners get one
        /// ColorSettingChanged per row.
        /// </summary>
        public void CheckAll()
        {
            foreach (DataGridViewRow datagridrow in roiSetupDataGridView.Rows)
            {
                datagridrow.Cells[CHECK_BOX].Value = true;
                CheckboxStatusChangedHandler(datagridrow);
            }
        }
       
        public void ClearAll()
        {
            foreach (DataGridViewRow datagridrow in roiSetupDataGridView.Rows)
            {
                datagridrow.Cells[CHECK_BOX].Value = false;
                CheckboxStatusChangedHandler(datagridrow);
            }
        }

        /// <summary>
        /// Finds the row's setting by scanning the table for the key that is the same object as the
        /// row Tag, and copies the check box Value into Activated. Returns false only for a null
        /// row. A row with no setting is skipped, still returns true and raises no event.
        /// </summary>
        private bool CheckboxStatusChangedHandler(DataGridViewRow row)
        {
            if (row == null) return false;
            FeatureOverlaySettings overlaySetting = null;
            DictionaryEntry objAndSetting = new DictionaryEntry();
            foreach (DictionaryEntry obj in settings)
            {
                if (obj.Key is IModel && (IModel)obj.Key == row.Tag)
                {
                    overlaySetting = obj.Value as FeatureOverlaySettings;
                    objAndSetting = obj;
                }
            }
            if (overlaySetting != null)
            {
                overlaySetting.Activated = (bool)row.Cells[CHECK_BOX].Value;
                if (ColorSettingChanged != null)
                    ColorSettingChanged(this, objAndSetting);
            }
            return true;
        }

        private void roiSetupDataGridView_DoubleClick(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Acts only when this control opened the picker and exactly one color cell is selected,
        /// which the right-click handler arranges. The new color replaces the swatch bitmap and the
        /// setting's FillColor. When the key is a Subset, the color is also written to its
        /// "LabelColor" tag before listeners are told.
        /// </summary>
        private void colorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            if (colorPicker.Tag != this) return;
            if (roiSetupDataGridView.SelectedCells.Count != 1) return;
            if (roiSetupDataGridView.SelectedCells[0].ColumnIndex != FILL_COLOR) return;

            Bitmap colorBitMap = new Bitmap(16, 16);
            FillBitmap(colorBitMap, colorPicker.SelectedColor);

            roiSetupDataGridView.SelectedCells[0].Value = colorBitMap;

            IModel obj = roiSetupDataGridView.Rows[roiSetupDataGridView.SelectedCells[0].RowIndex].Tag as IModel;
            FeatureOverlaySettings overlaySetting = null;
            DictionaryEntry objAndSetting = new DictionaryEntry();
            foreach (DictionaryEntry tempObj in settings)
            {
                if (tempObj.Key is IModel && (IModel)tempObj.Key == obj)
                {
                    overlaySetting = tempObj.Value as FeatureOverlaySettings;
                    objAndSetting = tempObj;
                }
            }
            if (overlaySetting != null)
            {
                overlaySetting.FillColor = colorPicker.SelectedColor;
                Subset gate = objAndSetting.Key as Subset;
                if(gate!=null)
                {
                    gate.Tags["LabelColor"] = overlaySetting.FillColor;
                }
                if (ColorSettingChanged != null)
                    ColorSettingChanged(this, objAndSetting);
            }

        }
        
        /// <summary>
        /// A combo cell only commits its value when the cell loses focus. Committing as soon as it
        /// turns dirty lets a new choice such as "0.6" reach FormattedValue, and so
        /// FillColorOpacity becomes 0.6 right away.
        /// </summary>
        private void roiSetupDataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (roiSetupDataGridView.SelectedCells.Count != 1) return;
            if (roiSetupDataGridView.SelectedCells[0].ColumnIndex != OPACITY) return;
            if (!roiSetupDataGridView.IsCurrentCellDirty) return;
            
            roiSetupDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);

            IModel obj = roiSetupDataGridView.Rows[roiSetupDataGridView.SelectedCells[0].RowIndex].Tag as IModel;
            FeatureOverlaySettings overlaySetting = null;
            DictionaryEntry objAndSetting = new DictionaryEntry();
            foreach (DictionaryEntry tempObj in settings)
            {
                if (tempObj.Key is IModel && (IModel)tempObj.Key == obj)
                {
                    overlaySetting = tempObj.Value as FeatureOverlaySettings;
                    objAndSetting = tempObj;
                }
            }
            
            if (overlaySetting != null)
            {
                overlaySetting.FillColorOpacity = (float)Convert.ToDouble(roiSetupDataGridView.SelectedCells[0].FormattedValue);
                
                if (ColorSettingChanged != null)
                    ColorSettingChanged(this, objAndSetting);
            }


        }

        //在DataGridViewCheckBoxCell打勾後，格子內容不會commit，需另外做
        private void roiSetupDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // EditedFormattedValue is read because the cell's Value still holds the state from
            // before the click.
            if (roiSetupDataGridView.SelectedCells.Count != 1) return;
            if (roiSetupDataGridView.SelectedCells[0].ColumnIndex != CHECK_BOX ) return;            

            IModel obj = roiSetupDataGridView.Rows[roiSetupDataGridView.SelectedCells[0].RowIndex].Tag as IModel;
            FeatureOverlaySettings overlaySetting = null;
            DictionaryEntry objAndSetting = new DictionaryEntry();
            foreach (DictionaryEntry tempObj in settings)
            {
                if (tempObj.Key is IModel && (IModel)tempObj.Key == obj)
                {
                    overlaySetting = tempObj.Value as FeatureOverlaySettings;
                    objAndSetting = tempObj;
                }
            }

            if (overlaySetting != null)
            {
                overlaySetting.Activated = (bool)roiSetupDataGridView.SelectedCells[0].EditedFormattedValue;

                if (ColorSettingChanged != null)
                    ColorSettingChanged(this, objAndSetting);
            }
        }

        /// <summary>
        /// Only right clicks are handled. All other selected cells are cleared and the clicked cell
        /// is selected, so the color picker handler later sees exactly one selected cell. Header
        /// clicks, which have an index of -1, fail the range test and select nothing.
        /// </summary>
        private void roiSetupDataGridView_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            
            foreach (DataGridViewCell cell in roiSetupDataGridView.SelectedCells)
            {
                if (cell.ColumnIndex != e.ColumnIndex || cell.RowIndex != e.RowIndex)
                    cell.Selected = false;
            }
            
            if (roiSetupDataGridView.Rows.Count > e.RowIndex && e.RowIndex >= 0 &&
                roiSetupDataGridView.Columns.Count > e.ColumnIndex && e.ColumnIndex >= 0)            
            {
                roiSetupDataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Selected = true;
                if (e.ColumnIndex == FILL_COLOR)
                    ShowColorPicker();
            }            
        }

        /// <summary>
        /// Records the name before the edit so CellValueChanged can still find the Subset under its
        /// old name.
        /// </summary>
        private void roiSetupDataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            //Get gate name first
            if (e.ColumnIndex == 0 && e.RowIndex != -1)
                renameGateTemp = roiSetupDataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value as string;
        }

        /// <summary>
        /// Clearing the name here means a rename is applied only once, and that later name writes
        /// made from code, for example by AddRow, are ignored.
        /// </summary>
        private void roiSetupDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            renameGateTemp = "";
        }

        /// <summary>
        /// Runs for name cell changes. It looks up the Subset by the name recorded at the start of
        /// the edit, assigns it the new cell text and then rebuilds the data controls of the active
        /// RecognitionFrame, if one is open. The table entry and its RoiTypeName are not changed
        /// here.
        /// </summary>
        private void roiSetupDataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0 && e.RowIndex != -1)
            {
                if (renameGateTemp == "")
                    return;
                Subset gate = ObjectManager.Instance.Find(typeof(Subset), renameGateTemp) as Subset;
                //Assign gate name                
                ObjectManager.Instance.AssignName(gate, roiSetupDataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value as string);

                renameGateTemp = "";

                RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                if (rf != null)
                    rf.InitDataControls();
            }
        }

        private void checkAllButton_Click(object sender, EventArgs e)
        {
            this.CheckAll();
        }

        private void clearAllButton_Click(object sender, EventArgs e)
        {
            this.ClearAll();
        }
        /// <summary>
        /// Default color for a palette position, taken from DataManager and flipped by
        /// ReverseColorOrder.
        /// </summary>
        private Color GetColor(int rowIndex)
        {
            return DataManager.GetLabelColor(rowIndex, reverseColorOrder);
        }

        /// <summary>
        /// Returns black for any object that has no entry in the table.
        /// </summary>
        public Color GetColor(object obj)
        {
            Color c = Color.Black;
            if (settings.ContainsKey(obj))
            {
                c = (settings[obj] as FeatureOverlaySettings).FillColor;
            }
            return c;
        }

        /// <summary>
        /// The grid is passed to SystemEventsLeakFixer before the designer container is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SystemEventsLeakFixer.DisposeAndDetach(roiSetupDataGridView);

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The order of the column AddRange call fixes the index constants at the
        /// top of the class, and dummyCol is a read-only filler column.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.roiSetupDataGridView = new System.Windows.Forms.DataGridView();
            this.nameCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.checkBoxCol = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colorCol = new System.Windows.Forms.DataGridViewImageColumn();
            this.opacityCol = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dummyCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.checkAllButton = new System.Windows.Forms.Button();
            this.clearAllButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.roiSetupDataGridView)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // roiSetupDataGridView
            // 
            this.roiSetupDataGridView.AllowUserToAddRows = false;
            this.roiSetupDataGridView.AllowUserToDeleteRows = false;
            this.roiSetupDataGridView.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.roiSetupDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.roiSetupDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.roiSetupDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameCol,
            this.checkBoxCol,
            this.colorCol,
            this.opacityCol,
            this.dummyCol});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.roiSetupDataGridView.DefaultCellStyle = dataGridViewCellStyle2;
            this.roiSetupDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.roiSetupDataGridView.Location = new System.Drawing.Point(0, 0);
            this.roiSetupDataGridView.MultiSelect = false;
            this.roiSetupDataGridView.Name = "roiSetupDataGridView";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.roiSetupDataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.roiSetupDataGridView.RowHeadersWidth = 25;
            this.roiSetupDataGridView.Size = new System.Drawing.Size(308, 208);
            this.roiSetupDataGridView.TabIndex = 2;
            this.roiSetupDataGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.roiSetupDataGridView_CurrentCellDirtyStateChanged);
            this.roiSetupDataGridView.DoubleClick += new System.EventHandler(this.roiSetupDataGridView_DoubleClick);
            this.roiSetupDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.roiSetupDataGridView_CellContentClick);
            this.roiSetupDataGridView.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.roiSetupDataGridView_CellMouseClick);
            this.roiSetupDataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.roiSetupDataGridView_CellValueChanged);
            this.roiSetupDataGridView.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.roiSetupDataGridView_CellBeginEdit);
            this.roiSetupDataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.roiSetupDataGridView_CellEndEdit);
            // 
            // nameCol
            // 
            this.nameCol.HeaderText = "Name";
            this.nameCol.Name = "nameCol";
            this.nameCol.ReadOnly = false;
            this.nameCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // checkBoxCol
            // 
            this.checkBoxCol.HeaderText = "  ";
            this.checkBoxCol.Name = "checkBoxCol";
            this.checkBoxCol.Width = 20;
            // 
            // colorCol
            // 
            this.colorCol.HeaderText = "Color";
            this.colorCol.Name = "colorCol";
            this.colorCol.Width = 40;
            // 
            // opacityCol
            // 
            this.opacityCol.HeaderText = "Opacity";
            this.opacityCol.Name = "opacityCol";
            this.opacityCol.Width = 60;
            // 
            // dummyCol
            // 
            this.dummyCol.HeaderText = "  ";
            this.dummyCol.Name = "dummyCol";
            this.dummyCol.ReadOnly = true;
            this.dummyCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dummyCol.Width = 200;
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.clearAllButton);
            this.buttonPanel.Controls.Add(this.checkAllButton);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Location = new System.Drawing.Point(0, 208);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(308, 29);
            this.buttonPanel.TabIndex = 3;
            // 
            // checkAllButton
            // 
            this.checkAllButton.Location = new System.Drawing.Point(3, 3);
            this.checkAllButton.Name = "checkAllButton";
            this.checkAllButton.Size = new System.Drawing.Size(75, 23);
            this.checkAllButton.TabIndex = 0;
            this.checkAllButton.Text = "Check All";
            this.checkAllButton.UseVisualStyleBackColor = true;
            this.checkAllButton.Click += new System.EventHandler(this.checkAllButton_Click);
            // 
            // clearAllButton
            // 
            this.clearAllButton.Location = new System.Drawing.Point(84, 3);
            this.clearAllButton.Name = "clearAllButton";
            this.clearAllButton.Size = new System.Drawing.Size(75, 23);
            this.clearAllButton.TabIndex = 1;
            this.clearAllButton.Text = "Clear All";
            this.clearAllButton.UseVisualStyleBackColor = true;
            this.clearAllButton.Click += new System.EventHandler(this.clearAllButton_Click);
            // 
            // ObjectColoringControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.roiSetupDataGridView);
            this.Controls.Add(this.buttonPanel);
            this.Name = "ObjectColoringControl";
            this.Size = new System.Drawing.Size(308, 237);
            ((System.ComponentModel.ISupportInitialize)(this.roiSetupDataGridView)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
