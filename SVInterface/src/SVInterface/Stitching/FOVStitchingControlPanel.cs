/*
 * Lays out a list of fields with ordering buttons, column, row and overlap spinners, a result-name
 * box, a result summary and an Apply button, and keeps them in step with one
 * StitchingComposerModel. User edits go one way, as calls or property sets on the model. Display
 * goes the other way: every model PropertyChanged repaints all controls through UpdateControls.
 * The updating flag separates the two, so values written into the controls during a repaint are
 * not sent back to the model as if the user had typed them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DravoNia.Imaging;
using ValbeVio.MainGUI;
using ValbeVio.SVInterface.Stitching;

namespace SVInterface.Stitching
{
    /// <summary>
    /// The panel SVInterface.OnStitchFOVs opens: it shows a StitchingComposerModel (the ordered
    /// fields, their grid and overlap, the result size) and passes the user's edits to it.
    /// </summary>
    public class FOVStitchingControlPanel : UserControl
    {
        private readonly StitchingComposerModel model = new StitchingComposerModel();
        private ListBox inputsListBox;
        private Button addSelectedButton, allFovsButton, upButton, downButton, removeButton, clearButton, applyButton;
        private NumericUpDown colsUpDown, rowsUpDown, overlapUpDown;
        private TextBox resultNameTextBox;
        private Label resultLabel;
        /// <summary>
        /// True only while UpdateControls fills the controls; every control handler checks it
        /// before writing to the model.
        /// </summary>
        private bool updating;

        public StitchingComposerModel Model { get { return model; } }

        public FOVStitchingControlPanel()
        {
            InitializeComponent();
            model.PropertyChanged += new PropertyChangedEventHandler(HandleModelChanged);
            // Shows the model's starting state, since no PropertyChanged has been raised yet.
            UpdateControls();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            inputsListBox = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            inputsListBox.SelectedIndexChanged += (s, e) => { if (!updating) model.Cursor = inputsListBox.SelectedIndex; };

            FlowLayoutPanel listButtons = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, AutoSize = true };
            addSelectedButton = AddButton(listButtons, "Add Selected", (s, e) => model.AddCandidate(
                MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetSelected<Field>()));
            allFovsButton = AddButton(listButtons, "All FOVs", (s, e) => model.InitFromAllFovs());
            upButton = AddButton(listButtons, "Up", (s, e) => model.MoveUp());
            downButton = AddButton(listButtons, "Down", (s, e) => model.MoveDown());
            removeButton = AddButton(listButtons, "Remove", (s, e) => model.Remove());
            clearButton = AddButton(listButtons, "Clear", (s, e) => model.Clear());

            TableLayoutPanel settings = new TableLayoutPanel { Dock = DockStyle.Bottom, ColumnCount = 2, AutoSize = true };
            colsUpDown = AddUpDown(settings, "Columns:", (s, e) => { if (!updating) model.Cols = (int)colsUpDown.Value; });
            rowsUpDown = AddUpDown(settings, "Rows:", (s, e) => { if (!updating) model.Rows = (int)rowsUpDown.Value; });
            overlapUpDown = AddUpDown(settings, "Overlap (pixels):", (s, e) => { if (!updating) model.Overlap = (int)overlapUpDown.Value; });
            settings.Controls.Add(new Label { Text = "Result name:", AutoSize = true, Anchor = AnchorStyles.Left });
            resultNameTextBox = new TextBox { Dock = DockStyle.Fill };
            resultNameTextBox.TextChanged += (s, e) => { if (!updating) model.ResultName = resultNameTextBox.Text; };
            settings.Controls.Add(resultNameTextBox);
            resultLabel = new Label { AutoSize = true };
            settings.Controls.Add(resultLabel);
            settings.SetColumnSpan(resultLabel, 2);
            applyButton = new Button { Text = "Apply", AutoSize = true };
            applyButton.Click += (s, e) => model.Apply();
            settings.Controls.Add(applyButton);

            Controls.Add(inputsListBox);
            Controls.Add(listButtons);
            Controls.Add(settings);
            Size = new Size(480, 420);
            ResumeLayout(false);
        }

        private static Button AddButton(Control parent, string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        private static NumericUpDown AddUpDown(TableLayoutPanel parent, string label, EventHandler changed)
        {
            parent.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            // NumericUpDown.Value throws outside Minimum..Maximum, so UpdateControls clamps model
            // values into 0..100000 before showing them.
            NumericUpDown upDown = new NumericUpDown { Minimum = 0, Maximum = 100000 };
            upDown.ValueChanged += changed;
            parent.Controls.Add(upDown);
            return upDown;
        }

        private void HandleModelChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Shows the model's current state; edits made meanwhile by the controls are not sent back.
        /// </summary>
        private void UpdateControls()
        {
            if (updating) return;
            updating = true;
            try
            {
                string[] names = model.Names;
                inputsListBox.BeginUpdate();
                inputsListBox.Items.Clear();
                inputsListBox.Items.AddRange(names);
                // A cursor of -1 or one past the list leaves nothing selected; for example, with 3
                // names and Cursor 3 the index is -1.
                inputsListBox.SelectedIndex = model.Cursor < names.Length ? model.Cursor : -1;
                inputsListBox.EndUpdate();
                colsUpDown.Value = Math.Min(colsUpDown.Maximum, model.Cols);
                rowsUpDown.Value = Math.Min(rowsUpDown.Maximum, model.Rows);
                // Overlap is clamped at both ends, while columns and rows are clamped only at the
                // maximum.
                overlapUpDown.Value = Math.Min(overlapUpDown.Maximum, Math.Max(0, model.Overlap));
                // If the model reports a name change typed here, rewriting identical text would
                // reset the caret on each keystroke.
                if (resultNameTextBox.Text != model.ResultName)
                    resultNameTextBox.Text = model.ResultName;
                resultLabel.Text = string.Format("Result: {0} x {1} x {2}, {3} frames, {4} channels",
                    model.ResultWidth, model.ResultHeight, model.ResultDepth, model.ResultSpan, model.ResultChannels);
                applyButton.Enabled = model.CanApply;
                // Up, Down and Remove act on the item at the cursor, so they are disabled when
                // nothing is selected.
                upButton.Enabled = downButton.Enabled = removeButton.Enabled = model.Cursor >= 0;
            }
            finally
            {
                // Cleared in finally so an exception from a model getter does not leave the panel
                // ignoring every later edit.
                updating = false;
            }
        }
    }
}
