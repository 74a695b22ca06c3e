/*
 * Collects decision-tree training settings: limits on the tree, alpha, beta, the crispy flag, the
 * path of a regulation tree data file, and optional event-frame and first-frame measurements. Both
 * constructors build the controls, reset the event-frame inputs and fill the field-of-view list
 * from the main window. Choosing a field of view fills the event-frame measurement list from its
 * tracks, and browsing for a data file fills the first-frame list with that file's feature names.
 * OK runs its checks in turn and closes only when all pass; callers then read IsCanceled and the
 * properties, which read the controls directly.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Mining.RTree.Objects;
using ValbeVio.MainGUI;

using MainGUI = ValbeVio.MainGUI;
namespace SVCell.CyriRex.Views
{
    public class RTreeParameterForm : System.Windows.Forms.Form
    {
        #region Variables

        /// <summary>
        /// Starts true, so a dialog closed any way other than a validated OK reads as canceled.
        /// </summary>
        private bool canceled = true;

        /// <summary>
        /// Set only by the constructors; when false, CheckRTDPath accepts the path without looking
        /// at it.
        /// </summary>
        private bool needToCheckRTDPath;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private System.Windows.Forms.CheckBox crispyTreeCheckBox;
        private System.Windows.Forms.Label betaLabel;
        private System.Windows.Forms.Label minNumSamplesLabel;
        private System.Windows.Forms.Label alphaLabel;
        private System.Windows.Forms.Label maxNumCategoriesLabel;
        private System.Windows.Forms.Label maxTreeDepthLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.NumericUpDown maxTreeDepthNumericUpDown;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.NumericUpDown MaxCategoriesNumericUpDown;
        private System.Windows.Forms.NumericUpDown betaNumericUpDown;
        private System.Windows.Forms.NumericUpDown alphaNumericUpDown;
        private System.Windows.Forms.NumericUpDown minSamplesPerNodeNumericUpDown;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Panel rtdPanel;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.Label rtdLabel;
        private System.Windows.Forms.TextBox rtdPathTextBox;
        private System.Windows.Forms.Label decisionTreeParametersLabel;
        private System.Windows.Forms.Label measurementSetup;
        private System.Windows.Forms.CheckBox eventFrameCheckBox;
        private System.Windows.Forms.CheckBox firstFrameCheckBox;
        private System.Windows.Forms.Label fovLabel;
        private System.Windows.Forms.ComboBox firstFrameMeasComboBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TextBox eventFrameLowerValueTextbox;
        private System.Windows.Forms.ComboBox eventFrameMeasComboBox;
        private System.Windows.Forms.ComboBox eventFrameCriteriaOpComboBox;
        private System.Windows.Forms.ComboBox fovSelectionComboBox;

        #endregion

        /// <summary>
        /// The designer limits the control to 1 through 25 with 5 as the default; NumericUpDown
        /// throws ArgumentOutOfRangeException when the setter gets a value outside that range.
        /// </summary>
        public int MaxTreeDepth
        {
            get { return (int)this.maxTreeDepthNumericUpDown.Value; }
            set { this.maxTreeDepthNumericUpDown.Value = value; }
        }

        /// <summary>
        /// Range 2 through 25, default 3; out-of-range values passed to the setter throw as for
        /// MaxTreeDepth.
        /// </summary>
        public int MaxCategories
        {
            get { return (int)this.MaxCategoriesNumericUpDown.Value; }
            set { this.MaxCategoriesNumericUpDown.Value = value; }
        }

        /// <summary>
        /// Range 1 through 25, default 2.
        /// </summary>
        public int MinSamplesPerNode
        {
            get { return (int)this.minSamplesPerNodeNumericUpDown.Value; }
            set { this.minSamplesPerNodeNumericUpDown.Value = value; }
        }    
        
        /// <summary>
        /// The label gives the range 0.0 to 0.5, in steps the designer sets on the control; the
        /// cast to decimal throws OverflowException for NaN or infinity, and values outside the
        /// control's range throw ArgumentOutOfRangeException.
        /// </summary>
        public double Alpha
        {
            get { return (double)this.alphaNumericUpDown.Value; }
            set { this.alphaNumericUpDown.Value = (decimal)value; }
        }
        /// <summary>
        /// Same conversion rules as Alpha; the label gives the range 0.0 to 1.0.
        /// </summary>
        public double Beta
        {
            get { return (double)this.betaNumericUpDown.Value; }
            set { this.betaNumericUpDown.Value = (decimal)value; }
        }

        public bool IsCrispyTree
        {
            get { return this.crispyTreeCheckBox.Checked; }
            set { this.crispyTreeCheckBox.Checked = value; }
        }

        /// <summary>
        /// Either constructor can set this text; with the parameterless constructor the box stays
        /// editable, so a typed path is checked only when OK is pressed.
        /// </summary>
        public string RtdPath
        {
            get { return this.rtdPathTextBox.Text; }
            set { this.rtdPathTextBox.Text = value; }
        }

        /// <summary>
        /// Meaningful only after the form has closed.
        /// </summary>
        public bool IsCanceled
        {
            get { return this.canceled; }
        }

        public bool UseEventFrame
        {
            get { return eventFrameCheckBox.Checked; }
        }

        public string EventFrameMeasurementName
        {
            // Reading SelectedItem assumes the combo box was filled by choosing a field of view
            // with track measurements; if none was chosen, SelectedItem is null and this throws.
            get { return (eventFrameCheckBox.Checked) ? eventFrameMeasComboBox.SelectedItem.ToString() : string.Empty; }
        }
        /// <summary>
        /// With the box ticked, the text is parsed under the current culture: "2.5" gives 2.5 and
        /// "1e3" gives 1000; with it cleared the result is 0.0 whatever the text says.
        /// </summary>
        public double EventFrameMeasurementValue
        {
            get
            {
                if (eventFrameCheckBox.Checked)
                {
                    double val = double.NaN;
                    // When parsing fails, TryParse sets val to 0, not NaN, so a bad entry here
                    // reads as 0.0; okButton_Click rejects such text before the dialog closes
                    // through OK.
                    double.TryParse(eventFrameLowerValueTextbox.Text, out val);
                    return val;
                }
                else return 0.0;
            }
        }

        public string FirstFrameMeasurementName
        {
            // The list is filled only by browseButton_Click, so with the checkbox ticked and no
            // file browsed, SelectedItem is null and this throws.
            get { return (firstFrameCheckBox.Checked) ? firstFrameMeasComboBox.SelectedItem.ToString() : string.Empty; }
        }

        /// <summary>
        /// Index 0 holds null to match the "Select an FOV below" prompt, so each combo box index
        /// maps straight to a list entry.
        /// </summary>
        private List<Field> fieldList = new List<Field>();

        /// <summary>
        /// The data file path must be typed or browsed and is checked on OK.
        /// </summary>
        public RTreeParameterForm()
        {
            InitializeComponent();

            needToCheckRTDPath = true;

            // Runs after InitializeComponent because it writes to the designer-created controls;
            // the checkbox starts unchecked, so clearing it raises no CheckedChanged.
            setupEventFrame();
            // The result is ignored: with no fields of view an error box appears during
            // construction, the list stays empty and the form still opens.
            this.AddFovsForSelection();
        }

        /// <summary>
        /// Used when the data file is already known: the path is shown read-only, the browse button
        /// is hidden and the path is not checked on OK. The event-frame and field-of-view setup
        /// is done as in the other constructor.
        /// </summary>
        public RTreeParameterForm(string rtdPath)
        {
            InitializeComponent();

            rtdPathTextBox.Text = rtdPath;
            // Hiding the browse button leaves the path fixed, and because only browsing fills the
            // first-frame list, that list stays empty here, so ticking first frame makes OK report
            // that no measurement is available.
            rtdPathTextBox.ReadOnly = true;           
            browseButton.Enabled = true;
            browseButton.Visible = false;

            needToCheckRTDPath = false;

            setupEventFrame();
            this.AddFovsForSelection();
        }

        /// <summary>
        /// Returns false and leaves both lists untouched when the explorer holds no fields of view.
        /// </summary>
        private bool AddFovsForSelection()
        {
            // Fields of view come from the main window's object explorer, so that form must exist
            // before this dialog is built.
            List<Field> allFovsList = MainGUI.MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetObjects<Field>();

            if (allFovsList.Count <= 0)
            {
                MessageBox.Show("No FOV for selection. Please cancel and load an FOV first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            fovSelectionComboBox.Items.Clear();
            fieldList.Clear();
            // The prompt entry keeps a real field of view from being selected automatically when
            // the list is filled.
            fovSelectionComboBox.Items.Add("Select an FOV below");
            fieldList.Add(null);

            // With fields A and B, the combo box holds the prompt, then A and B, and fieldList
            // holds null, A, B, so index 2 picks B.
            for (int k = 0; k < allFovsList.Count; k++)
            {
                fovSelectionComboBox.Items.Add(allFovsList[k].Name);
                fieldList.Add(allFovsList[k]);
            }

            // Setting index 0 raises SelectedIndexChanged, which clears the event-frame
            // measurement list.
            fovSelectionComboBox.SelectedIndex = 0;

            return true;
        }

        /// <summary>
        /// Restores the event-frame inputs to their defaults; the operator box and the value box
        /// stay disabled until the checkbox is ticked.
        /// </summary>
        private void setupEventFrame()
        {
            eventFrameCheckBox.Checked = false;

            eventFrameCriteriaOpComboBox.Items.Clear();
            // "Equals" is the only operator offered, so the operator box always has a selection.
            eventFrameCriteriaOpComboBox.Items.Add("Equals");

            eventFrameCriteriaOpComboBox.SelectedIndex = 0;
            // "0.0" parses, so ticking the box without editing the value passes OK's number check.
            eventFrameLowerValueTextbox.Text = "0.0";            
        }

        /// <summary>
        /// Checks are run in order and each failure shows its own message and returns with the form
        /// still open.
        /// </summary>
        private void okButton_Click(object sender, System.EventArgs e)
        {
            // Order matters: the path is checked first, so a missing file is reported before a bad
            // event-frame value.
            if (!CheckRTDPath())
                return;

            double val = double.NaN;
            if (eventFrameCheckBox.Checked 
                && !double.TryParse(eventFrameLowerValueTextbox.Text, out val))
            {
                MessageBox.Show("Invalid value of event frame measurement", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The measurement list is filled only when a field of view with track measurements is
            // chosen, so this catches a ticked box with no usable field.
            if (eventFrameCheckBox.Checked && eventFrameMeasComboBox.SelectedItem == null)
            {
                MessageBox.Show("Please select an FOV with track measurements for the event frame.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (firstFrameCheckBox.Checked && firstFrameMeasComboBox.SelectedItem == null)
            {
                MessageBox.Show("No first frame measurement is available.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // canceled is cleared only on this path, so IsCanceled tells an OK close from any
            // other close.
            canceled = false;
            this.Close();
        }

        /// <summary>
        /// Replaces the path and the first-frame list together; errors raised while reading the
        /// chosen file are not caught here.
        /// </summary>
        private void browseButton_Click(object sender, System.EventArgs e)
        {
            string rtdFilename = string.Empty;

            if (CommonFileDialog.OpenFile("Choose a regulation tree data (RTD) file", "RTD", new string[] { "rtd" }, false))
            {
                rtdFilename = CommonFileDialog.OpenFileName;
            }
            else
            {
                return;
            }

            // A dialog that returns true can still give an empty name; nothing is changed in that
            // case.
            if (rtdFilename.Equals(string.Empty))
                return;

            rtdPathTextBox.Text = rtdFilename;

            // The feature names listed for the first frame come from the chosen data file, not
            // from the field of view.
            RTreeDataSet rtds = new RTreeDataSet(rtdFilename, true);

            // Cleared first so a second browse replaces the names instead of appending to them.
            firstFrameMeasComboBox.Items.Clear();
            string[] feaNames = rtds.GetFeatureNames();
            for (int i = 0; i < feaNames.Length; i++)
            {
                firstFrameMeasComboBox.Items.Add(feaNames[i]);
            }
            // Selecting index 0 throws if the file has no feature names.
            firstFrameMeasComboBox.SelectedIndex = 0;
        }

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            // The form is closed without a DialogResult, so callers read IsCanceled; closing from
            // the title bar also leaves it true.
            canceled = true;
            this.Close();
        }

        private bool CheckRTDPath()
        {
            // Skipped when the path was given to the constructor, since the caller supplied it.
            if (!needToCheckRTDPath)
                return true;

            if (string.IsNullOrEmpty(rtdPathTextBox.Text))
            {
                MessageBox.Show("Please specify RTD file path.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // File.Exists is false for directories and malformed paths too, so those get the same
            // message.
            if (!File.Exists(rtdPathTextBox.Text))
            {
                MessageBox.Show("Incorrect RTD file path.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // A file with no extension gives an empty string here and fails the test below.
            string rtdExt = Path.GetExtension(rtdPathTextBox.Text);
            // Only ".rtd" and ".RTD" pass; a mixed-case extension such as ".Rtd" is rejected.
            if (!rtdExt.Equals(".rtd") && !rtdExt.Equals(".RTD"))
            {
                MessageBox.Show("Not a RTD file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The three event-frame inputs start disabled in the designer and follow the checkbox from
        /// then on.
        /// </summary>
        private void eventFrameCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            eventFrameCriteriaOpComboBox.Enabled = eventFrameCheckBox.Checked;
            eventFrameLowerValueTextbox.Enabled = eventFrameCheckBox.Checked;
            eventFrameMeasComboBox.Enabled = eventFrameCheckBox.Checked;
        }

        /// <summary>
        /// The first-frame list starts disabled and is usable only while its box is ticked.
        /// </summary>
        private void firstFrameCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            firstFrameMeasComboBox.Enabled = firstFrameCheckBox.Checked;
        }

        private void fovSelectionComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 0 is the prompt entry, which has no field behind it, so only higher indexes
            // read fieldList.
            if (fovSelectionComboBox.SelectedIndex > 0)
            {
                // Safe to index because fieldList was filled in step with the combo box items.
                Field selectedFov = fieldList[fovSelectionComboBox.SelectedIndex];
                Feature[] trajectories = selectedFov.GetTrajectoriesArray();
                // With no trajectories the previous measurement list is left as it was.
                if (trajectories == null || trajectories.Length == 0)
                    return;

                // Measurement names are taken from the first trajectory's head only, so all tracks
                // in the field are taken to share them.
                string[] measNames = DataManager.Instance.GetSeriesMeasures((IModel)trajectories[0].TrajectoryHead, false);
                // The error leaves the previous list and its selection in place.
                if (measNames.Length == 0)
                {
                    MessageBox.Show("FOV does not contain track measurements.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                eventFrameMeasComboBox.Items.Clear();
                for (int i = 0; i < measNames.Length; i++)
                {
                    eventFrameMeasComboBox.Items.Add(measNames[i]);
                }
                // Preselecting the first name keeps OK's event-frame selection check from failing
                // after a valid choice.
                eventFrameMeasComboBox.SelectedIndex = 0;
                return;
            }

            eventFrameMeasComboBox.Items.Clear();
            // Clearing the items already drops the selection; setting -1 makes the empty state
            // explicit.
            eventFrameMeasComboBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only when called from Dispose rather than
            // from a finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RTreeParameterForm));
            this.crispyTreeCheckBox = new System.Windows.Forms.CheckBox();
            this.betaLabel = new System.Windows.Forms.Label();
            this.minNumSamplesLabel = new System.Windows.Forms.Label();
            this.alphaLabel = new System.Windows.Forms.Label();
            this.maxNumCategoriesLabel = new System.Windows.Forms.Label();
            this.maxTreeDepthLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.maxTreeDepthNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.firstFrameMeasComboBox = new System.Windows.Forms.ComboBox();
            this.betaNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.alphaNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.minSamplesPerNodeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.MaxCategoriesNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.decisionTreeParametersLabel = new System.Windows.Forms.Label();
            this.measurementSetup = new System.Windows.Forms.Label();
            this.eventFrameCheckBox = new System.Windows.Forms.CheckBox();
            this.firstFrameCheckBox = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.eventFrameLowerValueTextbox = new System.Windows.Forms.TextBox();
            this.eventFrameMeasComboBox = new System.Windows.Forms.ComboBox();
            this.eventFrameCriteriaOpComboBox = new System.Windows.Forms.ComboBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.rtdPanel = new System.Windows.Forms.Panel();
            this.fovSelectionComboBox = new System.Windows.Forms.ComboBox();
            this.fovLabel = new System.Windows.Forms.Label();
            this.browseButton = new System.Windows.Forms.Button();
            this.rtdLabel = new System.Windows.Forms.Label();
            this.rtdPathTextBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.maxTreeDepthNumericUpDown)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.betaNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.alphaNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minSamplesPerNodeNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxCategoriesNumericUpDown)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.rtdPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // crispyTreeCheckBox
            // 
            this.crispyTreeCheckBox.AutoSize = true;
            this.crispyTreeCheckBox.Location = new System.Drawing.Point(14, 184);
            this.crispyTreeCheckBox.Margin = new System.Windows.Forms.Padding(14, 4, 4, 4);
            this.crispyTreeCheckBox.Name = "crispyTreeCheckBox";
            this.crispyTreeCheckBox.Size = new System.Drawing.Size(98, 21);
            this.crispyTreeCheckBox.TabIndex = 23;
            this.crispyTreeCheckBox.Text = "Crispy tree";
            this.crispyTreeCheckBox.UseVisualStyleBackColor = true;
            // 
            // betaLabel
            // 
            this.betaLabel.AutoSize = true;
            this.betaLabel.Location = new System.Drawing.Point(14, 154);
            this.betaLabel.Margin = new System.Windows.Forms.Padding(14, 4, 4, 4);
            this.betaLabel.Name = "betaLabel";
            this.betaLabel.Size = new System.Drawing.Size(112, 17);
            this.betaLabel.TabIndex = 22;
            this.betaLabel.Text = "Beta (0.0 - 1.0) :";
            // 
            // minNumSamplesLabel
            // 
            this.minNumSamplesLabel.AutoSize = true;
            this.minNumSamplesLabel.Location = new System.Drawing.Point(14, 94);
            this.minNumSamplesLabel.Margin = new System.Windows.Forms.Padding(14, 4, 4, 4);
            this.minNumSamplesLabel.Name = "minNumSamplesLabel";
            this.minNumSamplesLabel.Size = new System.Drawing.Size(155, 17);
            this.minNumSamplesLabel.TabIndex = 21;
            this.minNumSamplesLabel.Text = "Min samples per node :\r\n";
            // 
            // alphaLabel
            // 
            this.alphaLabel.AutoSize = true;
            this.alphaLabel.Location = new System.Drawing.Point(14, 124);
            this.alphaLabel.Margin = new System.Windows.Forms.Padding(14, 4, 4, 4);
            this.alphaLabel.Name = "alphaLabel";
            this.alphaLabel.Size = new System.Drawing.Size(119, 17);
            this.alphaLabel.TabIndex = 20;
            this.alphaLabel.Text = "Alpha (0.0 - 0.5) :";
            // 
            // maxNumCategoriesLabel
            // 
            this.maxNumCategoriesLabel.AutoSize = true;
            this.maxNumCategoriesLabel.Location = new System.Drawing.Point(14, 64);
            this.maxNumCategoriesLabel.Margin = new System.Windows.Forms.Padding(14, 4, 4, 4);
            this.maxNumCategoriesLabel.Name = "maxNumCategoriesLabel";
            this.maxNumCategoriesLabel.Size = new System.Drawing.Size(111, 17);
            this.maxNumCategoriesLabel.TabIndex = 19;
            this.maxNumCategoriesLabel.Text = "Max categories :";
            // 
            // maxTreeDepthLabel
            // 
            this.maxTreeDepthLabel.AutoSize = true;
            this.maxTreeDepthLabel.Location = new System.Drawing.Point(14, 34);
            this.maxTreeDepthLabel.Margin = new System.Windows.Forms.Padding(14, 4, 4, 4);
            this.maxTreeDepthLabel.Name = "maxTreeDepthLabel";
            this.maxTreeDepthLabel.Size = new System.Drawing.Size(110, 17);
            this.maxTreeDepthLabel.TabIndex = 18;
            this.maxTreeDepthLabel.Text = "Max tree depth :";
            // 
            // okButton
            // 
            this.okButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.okButton.Location = new System.Drawing.Point(231, 397);
            this.okButton.Margin = new System.Windows.Forms.Padding(14, 4, 4, 4);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(107, 33);
            this.okButton.TabIndex = 24;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // maxTreeDepthNumericUpDown
            // 
            this.maxTreeDepthNumericUpDown.Location = new System.Drawing.Point(221, 34);
            this.maxTreeDepthNumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.maxTreeDepthNumericUpDown.Maximum = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.maxTreeDepthNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.maxTreeDepthNumericUpDown.Name = "maxTreeDepthNumericUpDown";
            this.maxTreeDepthNumericUpDown.Size = new System.Drawing.Size(70, 22);
            this.maxTreeDepthNumericUpDown.TabIndex = 25;
            this.maxTreeDepthNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.maxTreeDepthNumericUpDown.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanel1.Controls.Add(this.firstFrameMeasComboBox, 1, 9);
            this.tableLayoutPanel1.Controls.Add(this.crispyTreeCheckBox, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.betaLabel, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.betaNumericUpDown, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.alphaNumericUpDown, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.minSamplesPerNodeNumericUpDown, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.MaxCategoriesNumericUpDown, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.maxTreeDepthNumericUpDown, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.alphaLabel, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.minNumSamplesLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.maxNumCategoriesLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.maxTreeDepthLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.decisionTreeParametersLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.measurementSetup, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.eventFrameCheckBox, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.firstFrameCheckBox, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 8);
            this.tableLayoutPanel1.Controls.Add(this.cancelButton, 0, 10);
            this.tableLayoutPanel1.Controls.Add(this.okButton, 1, 10);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 70);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 11;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.Absolute, 29F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(543, 434);
            this.tableLayoutPanel1.TabIndex = 26;
            // 
            // firstFrameMeasComboBox
            // 
            this.firstFrameMeasComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.firstFrameMeasComboBox.DropDownWidth = 400;
            this.firstFrameMeasComboBox.Enabled = false;
            this.firstFrameMeasComboBox.FormattingEnabled = true;
            this.firstFrameMeasComboBox.Location = new System.Drawing.Point(221, 349);
            this.firstFrameMeasComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.firstFrameMeasComboBox.Name = "firstFrameMeasComboBox";
            this.firstFrameMeasComboBox.Size = new System.Drawing.Size(299, 24);
            this.firstFrameMeasComboBox.TabIndex = 3;
            // 
            // betaNumericUpDown
            // 
            this.betaNumericUpDown.DecimalPlaces = 2;
            this.betaNumericUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.betaNumericUpDown.Location = new System.Drawing.Point(221, 154);
            this.betaNumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.betaNumericUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            65536});
            this.betaNumericUpDown.Name = "betaNumericUpDown";
            this.betaNumericUpDown.Size = new System.Drawing.Size(70, 22);
            this.betaNumericUpDown.TabIndex = 29;
            this.betaNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // alphaNumericUpDown
            // 
            this.alphaNumericUpDown.DecimalPlaces = 2;
            this.alphaNumericUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.alphaNumericUpDown.Location = new System.Drawing.Point(221, 124);
            this.alphaNumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.alphaNumericUpDown.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.alphaNumericUpDown.Name = "alphaNumericUpDown";
            this.alphaNumericUpDown.Size = new System.Drawing.Size(70, 22);
            this.alphaNumericUpDown.TabIndex = 28;
            this.alphaNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.alphaNumericUpDown.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            // 
            // minSamplesPerNodeNumericUpDown
            // 
            this.minSamplesPerNodeNumericUpDown.Location = new System.Drawing.Point(221, 94);
            this.minSamplesPerNodeNumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.minSamplesPerNodeNumericUpDown.Maximum = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.minSamplesPerNodeNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.minSamplesPerNodeNumericUpDown.Name = "minSamplesPerNodeNumericUpDown";
            this.minSamplesPerNodeNumericUpDown.Size = new System.Drawing.Size(70, 22);
            this.minSamplesPerNodeNumericUpDown.TabIndex = 27;
            this.minSamplesPerNodeNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.minSamplesPerNodeNumericUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // MaxCategoriesNumericUpDown
            // 
            this.MaxCategoriesNumericUpDown.Location = new System.Drawing.Point(221, 64);
            this.MaxCategoriesNumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.MaxCategoriesNumericUpDown.Maximum = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.MaxCategoriesNumericUpDown.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.MaxCategoriesNumericUpDown.Name = "MaxCategoriesNumericUpDown";
            this.MaxCategoriesNumericUpDown.Size = new System.Drawing.Size(70, 22);
            this.MaxCategoriesNumericUpDown.TabIndex = 26;
            this.MaxCategoriesNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.MaxCategoriesNumericUpDown.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // decisionTreeParametersLabel
            // 
            this.decisionTreeParametersLabel.AutoSize = true;
            this.decisionTreeParametersLabel.Location = new System.Drawing.Point(4, 4);
            this.decisionTreeParametersLabel.Margin = new System.Windows.Forms.Padding(4);
            this.decisionTreeParametersLabel.Name = "decisionTreeParametersLabel";
            this.decisionTreeParametersLabel.Size = new System.Drawing.Size(173, 17);
            this.decisionTreeParametersLabel.TabIndex = 31;
            this.decisionTreeParametersLabel.Text = "Decision Tree Parameters";
            // 
            // measurementSetup
            // 
            this.measurementSetup.AutoSize = true;
            this.measurementSetup.Location = new System.Drawing.Point(4, 219);
            this.measurementSetup.Margin = new System.Windows.Forms.Padding(4);
            this.measurementSetup.Name = "measurementSetup";
            this.measurementSetup.Size = new System.Drawing.Size(135, 17);
            this.measurementSetup.TabIndex = 32;
            this.measurementSetup.Text = "Measurement Setup";
            // 
            // eventFrameCheckBox
            // 
            this.eventFrameCheckBox.AutoSize = true;
            this.eventFrameCheckBox.Location = new System.Drawing.Point(14, 249);
            this.eventFrameCheckBox.Margin = new System.Windows.Forms.Padding(14, 4, 4, 4);
            this.eventFrameCheckBox.Name = "eventFrameCheckBox";
            this.eventFrameCheckBox.Size = new System.Drawing.Size(114, 21);
            this.eventFrameCheckBox.TabIndex = 33;
            this.eventFrameCheckBox.Text = "Event frame :";
            this.eventFrameCheckBox.UseVisualStyleBackColor = true;
            this.eventFrameCheckBox.CheckedChanged += new System.EventHandler(this.eventFrameCheckBox_CheckedChanged);
            // 
            // firstFrameCheckBox
            // 
            this.firstFrameCheckBox.AutoSize = true;
            this.firstFrameCheckBox.Location = new System.Drawing.Point(14, 349);
            this.firstFrameCheckBox.Margin = new System.Windows.Forms.Padding(14, 4, 4, 4);
            this.firstFrameCheckBox.Name = "firstFrameCheckBox";
            this.firstFrameCheckBox.Size = new System.Drawing.Size(105, 21);
            this.firstFrameCheckBox.TabIndex = 34;
            this.firstFrameCheckBox.Text = "First frame :";
            this.firstFrameCheckBox.UseVisualStyleBackColor = true;
            this.firstFrameCheckBox.CheckedChanged += new System.EventHandler(this.firstFrameCheckBox_CheckedChanged);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 311F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Controls.Add(this.eventFrameLowerValueTextbox, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.eventFrameMeasComboBox, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.eventFrameCriteriaOpComboBox, 0, 1);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(221, 249);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(4);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 4;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(311, 92);
            this.tableLayoutPanel2.TabIndex = 35;
            // 
            // eventFrameLowerValueTextbox
            // 
            this.eventFrameLowerValueTextbox.Enabled = false;
            this.eventFrameLowerValueTextbox.Location = new System.Drawing.Point(4, 64);
            this.eventFrameLowerValueTextbox.Margin = new System.Windows.Forms.Padding(4);
            this.eventFrameLowerValueTextbox.Name = "eventFrameLowerValueTextbox";
            this.eventFrameLowerValueTextbox.Size = new System.Drawing.Size(171, 22);
            this.eventFrameLowerValueTextbox.TabIndex = 2;
            // 
            // eventFrameMeasComboBox
            // 
            this.eventFrameMeasComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.eventFrameMeasComboBox.DropDownWidth = 400;
            this.eventFrameMeasComboBox.Enabled = false;
            this.eventFrameMeasComboBox.FormattingEnabled = true;
            this.eventFrameMeasComboBox.Location = new System.Drawing.Point(4, 4);
            this.eventFrameMeasComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.eventFrameMeasComboBox.Name = "eventFrameMeasComboBox";
            this.eventFrameMeasComboBox.Size = new System.Drawing.Size(299, 24);
            this.eventFrameMeasComboBox.TabIndex = 0;
            // 
            // eventFrameCriteriaOpComboBox
            // 
            this.eventFrameCriteriaOpComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.eventFrameCriteriaOpComboBox.Enabled = false;
            this.eventFrameCriteriaOpComboBox.FormattingEnabled = true;
            this.eventFrameCriteriaOpComboBox.Location = new System.Drawing.Point(4, 34);
            this.eventFrameCriteriaOpComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.eventFrameCriteriaOpComboBox.Name = "eventFrameCriteriaOpComboBox";
            this.eventFrameCriteriaOpComboBox.Size = new System.Drawing.Size(171, 24);
            this.eventFrameCriteriaOpComboBox.TabIndex = 1;
            // 
            // cancelButton
            // 
            this.cancelButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.cancelButton.Location = new System.Drawing.Point(112, 396);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(102, 35);
            this.cancelButton.TabIndex = 30;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // rtdPanel
            // 
            this.rtdPanel.Controls.Add(this.fovSelectionComboBox);
            this.rtdPanel.Controls.Add(this.fovLabel);
            this.rtdPanel.Controls.Add(this.browseButton);
            this.rtdPanel.Controls.Add(this.rtdLabel);
            this.rtdPanel.Controls.Add(this.rtdPathTextBox);
            this.rtdPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.rtdPanel.Location = new System.Drawing.Point(0, 0);
            this.rtdPanel.Name = "rtdPanel";
            this.rtdPanel.Size = new System.Drawing.Size(543, 70);
            this.rtdPanel.TabIndex = 27;
            // 
            // fovSelectionComboBox
            // 
            this.fovSelectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fovSelectionComboBox.DropDownWidth = 400;
            this.fovSelectionComboBox.FormattingEnabled = true;
            this.fovSelectionComboBox.Location = new System.Drawing.Point(44, 40);
            this.fovSelectionComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.fovSelectionComboBox.Name = "fovSelectionComboBox";
            this.fovSelectionComboBox.Size = new System.Drawing.Size(447, 24);
            this.fovSelectionComboBox.TabIndex = 5;
            this.fovSelectionComboBox.SelectedIndexChanged += new System.EventHandler(this.fovSelectionComboBox_SelectedIndexChanged);
            // 
            // fovLabel
            // 
            this.fovLabel.AutoSize = true;
            this.fovLabel.Location = new System.Drawing.Point(3, 40);
            this.fovLabel.Name = "fovLabel";
            this.fovLabel.Size = new System.Drawing.Size(40, 17);
            this.fovLabel.TabIndex = 4;
            this.fovLabel.Text = "FOV:";
            // 
            // browseButton
            // 
            this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseButton.Location = new System.Drawing.Point(497, 8);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(34, 23);
            this.browseButton.TabIndex = 2;
            this.browseButton.Text = "...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // rtdLabel
            // 
            this.rtdLabel.AutoSize = true;
            this.rtdLabel.Location = new System.Drawing.Point(3, 12);
            this.rtdLabel.Name = "rtdLabel";
            this.rtdLabel.Size = new System.Drawing.Size(45, 17);
            this.rtdLabel.TabIndex = 1;
            this.rtdLabel.Text = "RTD: ";
            // 
            // rtdPathTextBox
            // 
            this.rtdPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtdPathTextBox.Location = new System.Drawing.Point(44, 9);
            this.rtdPathTextBox.Name = "rtdPathTextBox";
            this.rtdPathTextBox.Size = new System.Drawing.Size(447, 22);
            this.rtdPathTextBox.TabIndex = 0;
            // 
            // RTreeParameterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(543, 536);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.rtdPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(313, 262);
            this.Name = "RTreeParameterForm";
            this.Text = "Parameters";
            ((System.ComponentModel.ISupportInitialize)(this.maxTreeDepthNumericUpDown)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.betaNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.alphaNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minSamplesPerNodeNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxCategoriesNumericUpDown)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.rtdPanel.ResumeLayout(false);
            this.rtdPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
