using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Grid editor of a label template: one row per label (colour, name, value, description).
    /// The show mode decides whether the labels can be edited and which columns show. Written
    /// from its callers.
    /// </summary>
    public class MiningLabelMgr : UserControl
    {
        public enum ShowMode_e
        {
            None,
            CREATE,
            EDIT,
            READONLY,
            SHOW_LABEL,
            LabelOnly,
            TemplateOnly,
            Interactive,
            TreeSelectedObjects
        }

        /// <summary>Grid column indexes.</summary>
        protected int COLOR = 0;
        /// <summary>
        /// These indexes must match the order the columns are added in InitializeComponent.
        /// RenderGridView, SaveTemplate and the colour click all address cells through them.
        /// </summary>
        protected int NAME = 1;
        protected int VALUE = 2;
        protected int DESCRIPTION = 3;

        protected IContainer components;
        protected DataGridView labelDataGridView;
        protected DataGridViewTextBoxColumn colorCol;
        protected DataGridViewTextBoxColumn nameCol;
        protected DataGridViewTextBoxColumn valueCol;
        protected DataGridViewTextBoxColumn descriptionCol;

        /// <summary>The template shown and edited.</summary>
        protected LabelTemplate editTemplate;

        private readonly bool readOnly;
        private ShowMode_e showMode = ShowMode_e.EDIT;

        public event EventHandler SelectionChanged;
        public event EventHandler TemplateSaved;

        public MiningLabelMgr()
            : this(false)
        {
        }

        public MiningLabelMgr(bool readOnly)
        {
            this.readOnly = readOnly;
            InitializeComponent();
            // InitializeComponent is virtual, so a derived override may already have set a
            // template; that template is kept.
            if (editTemplate == null)
                editTemplate = new LabelTemplate();
            // Needs the grid built above, since it sets the grid's read-only state and column
            // visibility.
            ApplyShowMode();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        protected virtual void InitializeComponent()
        {
            components = new Container();
            labelDataGridView = new DataGridView();
            colorCol = new DataGridViewTextBoxColumn();
            nameCol = new DataGridViewTextBoxColumn();
            valueCol = new DataGridViewTextBoxColumn();
            descriptionCol = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)labelDataGridView).BeginInit();
            SuspendLayout();

            colorCol.HeaderText = "Color";
            colorCol.Name = "colorCol";
            colorCol.ReadOnly = true;
            colorCol.Width = 40;
            nameCol.HeaderText = "Label";
            nameCol.Name = "nameCol";
            valueCol.HeaderText = "Value";
            valueCol.Name = "valueCol";
            valueCol.Width = 50;
            descriptionCol.HeaderText = "Description";
            descriptionCol.Name = "descriptionCol";
            descriptionCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            labelDataGridView.AllowUserToAddRows = false;
            labelDataGridView.AllowUserToDeleteRows = false;
            labelDataGridView.AllowUserToResizeRows = false;
            labelDataGridView.RowHeadersVisible = false;
            labelDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            labelDataGridView.MultiSelect = false;
            labelDataGridView.BackgroundColor = SystemColors.Window;
            labelDataGridView.Columns.AddRange(new DataGridViewColumn[] { colorCol, nameCol, valueCol, descriptionCol });
            labelDataGridView.Dock = DockStyle.Fill;
            labelDataGridView.Name = "labelDataGridView";
            labelDataGridView.MouseClick += labelDataGridView_MouseClick;
            labelDataGridView.SelectionChanged += labelDataGridView_SelectionChanged;

            Controls.Add(labelDataGridView);
            Name = "MiningLabelMgr";
            Size = new Size(380, 200);
            ((ISupportInitialize)labelDataGridView).EndInit();
            ResumeLayout(false);
        }

        public DataGridView LabelDataGridView { get { return labelDataGridView; } }

        public bool IsReadOnly
        {
            get
            {
                // A control built read-only stays read-only in every mode. None also counts as
                // read-only.
                return readOnly || showMode == ShowMode_e.READONLY || showMode == ShowMode_e.SHOW_LABEL
                    || showMode == ShowMode_e.LabelOnly || showMode == ShowMode_e.TreeSelectedObjects || showMode == ShowMode_e.None;
            }
        }

        public ShowMode_e ShowMode
        {
            get { return showMode; }
            set
            {
                showMode = value;
                ApplyShowMode();
                // Rows are rebuilt after each mode change.
                RenderGridView(true);
            }
        }

        private void ApplyShowMode()
        {
            labelDataGridView.ReadOnly = IsReadOnly;
            bool labelOnly = showMode == ShowMode_e.LabelOnly;
            // The bounds checks let a derived InitializeComponent build fewer columns.
            if (VALUE < labelDataGridView.Columns.Count)
                labelDataGridView.Columns[VALUE].Visible = !labelOnly;
            if (DESCRIPTION < labelDataGridView.Columns.Count)
                labelDataGridView.Columns[DESCRIPTION].Visible = !labelOnly;
        }

        public LabelTemplate Template
        {
            get { return editTemplate; }
            set
            {
                // Null becomes an empty template, so the grid code never meets a null template.
                editTemplate = value ?? new LabelTemplate();
                RenderGridView(true);
            }
        }

        public ArrayList Labels { get { return editTemplate.Labels; } }

        /// <summary>The label of the selected row, ObjectLabel.None when no row is selected.</summary>
        public ObjectLabel SelectedLabel
        {
            get
            {
                if (labelDataGridView.SelectedRows.Count == 0)
                    return ObjectLabel.None;
                int row = labelDataGridView.SelectedRows[0].Index;
                // A selected row with no label behind it reads as ObjectLabel.None.
                return row >= 0 && row < editTemplate.Labels.Count ? (ObjectLabel)editTemplate.Labels[row] : ObjectLabel.None;
            }
            set
            {
                // Selects the row of the label; a label not in the template clears the selection.
                int row = value == null ? -1 : editTemplate.Labels.IndexOf(value);
                labelDataGridView.ClearSelection();
                if (row >= 0 && row < labelDataGridView.Rows.Count)
                    labelDataGridView.Rows[row].Selected = true;
            }
        }

        /// <summary>Fills the grid from the template; with rebuild the rows are made anew.</summary>
        public void RenderGridView(bool rebuild)
        {
            ArrayList labels = editTemplate.Labels;
            // Rows are only recreated on request or when the counts differ. Otherwise the cells
            // are refreshed in place.
            if (rebuild || labelDataGridView.Rows.Count != labels.Count)
            {
                labelDataGridView.Rows.Clear();
                for (int i = 0; i < labels.Count; i++)
                    labelDataGridView.Rows.Add();
            }
            for (int i = 0; i < labels.Count; i++)
            {
                ObjectLabel label = (ObjectLabel)labels[i];
                DataGridViewRow row = labelDataGridView.Rows[i];
                row.Cells[COLOR].Style.BackColor = label.Color;
                row.Cells[COLOR].Style.SelectionBackColor = label.Color;
                row.Cells[NAME].Value = label.Name;
                row.Cells[VALUE].Value = label.Value;
                row.Cells[DESCRIPTION].Value = label.Description;
                // "None" stands for unlabelled objects and keeps its name.
                row.Cells[NAME].ReadOnly = label.IsNone;
            }
        }

        /// <summary>Adds a label with the next free name and default colour.</summary>
        public void AddNewLabel()
        {
            // Numbering starts past the label count and skips taken names. With 3 labels and
            // "Label 4" already used, the new name is "Label 5" and its colour is DefaultColors[4
            // % length].
            int n = editTemplate.Labels.Count;
            string name;
            do
            {
                name = "Label " + (++n);
            }
            while (editTemplate.GetLabelByName(name) != null);
            Color[] colors = LabelTemplate.DefaultColors;
            // DefaultColors must not be empty, or the modulo throws.
            editTemplate.AddLabel(new ObjectLabel(name, colors[(n - 1) % colors.Length], ""));
            RenderGridView(true);
        }

        /// <summary>Takes the edited names, values and descriptions into the template and tells the listeners.</summary>
        public void SaveTemplate()
        {
            // Commits a cell still being edited, so its text is read below.
            labelDataGridView.EndEdit();
            ArrayList labels = editTemplate.Labels;
            for (int i = 0; i < labels.Count && i < labelDataGridView.Rows.Count; i++)
            {
                ObjectLabel label = (ObjectLabel)labels[i];
                DataGridViewRow row = labelDataGridView.Rows[i];
                string name = Convert.ToString(row.Cells[NAME].Value);
                // An empty name keeps the old name. The "None" label's name is never changed.
                if (!label.IsNone && !string.IsNullOrEmpty(name))
                    label.Name = name;
                double value;
                // Text that does not parse keeps the previous value.
                if (double.TryParse(Convert.ToString(row.Cells[VALUE].Value), out value))
                    label.Value = value;
                // An empty cell gives an empty description.
                label.Description = Convert.ToString(row.Cells[DESCRIPTION].Value);
            }
            TemplateSaved?.Invoke(this, EventArgs.Empty);
        }

        private void labelDataGridView_SelectionChanged(object sender, EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>A click on a colour cell of an editable grid lets the user pick the label's colour.</summary>
        protected virtual void labelDataGridView_MouseClick(object sender, MouseEventArgs e)
        {
            if (IsReadOnly || e.Button != MouseButtons.Left)
                return;
            DataGridView.HitTestInfo hti = labelDataGridView.HitTest(e.X, e.Y);
            // The header row hits with RowIndex -1, which is ignored.
            if (hti.ColumnIndex != COLOR || hti.RowIndex < 0 || hti.RowIndex >= editTemplate.Labels.Count)
                return;
            ObjectLabel label = (ObjectLabel)editTemplate.Labels[hti.RowIndex];
            // The "None" label's colour can't be changed.
            if (label.IsNone)
                return;
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = label.Color;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    label.Color = dlg.Color;
                    // The label count is unchanged, so the cells are refreshed without rebuilding
                    // the rows.
                    RenderGridView(false);
                }
            }
        }
    }
}
