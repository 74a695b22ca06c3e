/*
 * Builds the images tab and exposes its controls as public fields that the owning dialog fills and
 * reads. The panel itself only forwards changes of its two options through ParametersChanged and
 * reports the distinct extensions of the listed paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using DravoNia.Utility;

namespace SVInterface.Views.SupportControls
{
    /// <summary>
    /// The images tab of the import and export dialogs: the root path, the list of file paths of
    /// the selected channel or mask, its sort order, and the options that apply to those paths.
    /// </summary>
    public class FovIOPanel : UserControl
    {
        public TextBox pathTextBox;
        public CheckBox pathCheckBox;
        public ComboBox sortChoiceComboBox;
        public ListBox pathListBox;
        public CheckBox replicateCheckBox;
        public Button addButton;
        public Button clearButton;
        private Label pathLabel;
        private Label sortLabel;
        private FlowLayoutPanel buttonPanel;

        /// <summary>
        /// Raised, with this panel as sender, when the replicate or relative-path option changes.
        /// </summary>
        public event EventHandler ParametersChanged;

        public FovIOPanel()
        {
            InitializeComponent();
            // Both option boxes share one handler, so a listener cannot tell which option changed
            // and must read both checkboxes.
            replicateCheckBox.CheckedChanged += new EventHandler(HandleOptionChanged);
            pathCheckBox.CheckedChanged += new EventHandler(HandleOptionChanged);
        }

        private void InitializeComponent()
        {
            pathLabel = new Label();
            pathTextBox = new TextBox();
            pathCheckBox = new CheckBox();
            sortLabel = new Label();
            sortChoiceComboBox = new ComboBox();
            pathListBox = new ListBox();
            replicateCheckBox = new CheckBox();
            buttonPanel = new FlowLayoutPanel();
            addButton = new Button();
            clearButton = new Button();
            SuspendLayout();

            pathLabel.Text = "Root path:";
            pathLabel.AutoSize = true;
            pathLabel.Dock = DockStyle.Top;
            pathTextBox.ReadOnly = true;
            pathTextBox.Dock = DockStyle.Top;
            pathCheckBox.Text = "Show paths relative to the root path";
            pathCheckBox.Dock = DockStyle.Top;
            sortLabel.Text = "Sort:";
            sortLabel.AutoSize = true;
            sortLabel.Dock = DockStyle.Top;
            sortChoiceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            sortChoiceComboBox.Items.AddRange(new object[] { "No Sort", "Ascending", "Descending" });
            sortChoiceComboBox.SelectedIndex = 0;
            sortChoiceComboBox.Dock = DockStyle.Top;
            pathListBox.SelectionMode = SelectionMode.MultiExtended;
            pathListBox.HorizontalScrollbar = true;
            pathListBox.IntegralHeight = false;
            pathListBox.AllowDrop = true;
            pathListBox.Dock = DockStyle.Fill;
            replicateCheckBox.Text = "Apply to all T frames";
            replicateCheckBox.Dock = DockStyle.Bottom;
            addButton.Text = "Add...";
            clearButton.Text = "Clear";
            buttonPanel.AutoSize = true;
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Controls.Add(addButton);
            buttonPanel.Controls.Add(clearButton);

            // Docked controls lay out in reverse order of addition: the list fills what is left.
            Controls.Add(pathListBox);
            Controls.Add(replicateCheckBox);
            Controls.Add(buttonPanel);
            Controls.Add(sortChoiceComboBox);
            Controls.Add(sortLabel);
            Controls.Add(pathCheckBox);
            Controls.Add(pathTextBox);
            Controls.Add(pathLabel);
            Size = new Size(300, 400);
            ResumeLayout(false);
        }

        /// <summary>
        /// The lower-case last extensions of the listed paths, each once.
        /// </summary>
        public ICollection<string> GetFilePathExtensions()
        {
            List<string> extensions = new List<string>();
            foreach (object item in pathListBox.Items)
            {
                PathEx path = item as PathEx;
                // Items may be PathEx objects or plain strings; lower-casing merges extensions
                // that differ only in case.
                string ext = FileUtil.GetLastExtension(path != null ? path.AbsolutePath : item.ToString()).ToLower();
                // The list keeps the order in which each extension first appears.
                if (!extensions.Contains(ext))
                    extensions.Add(ext);
            }
            return extensions;
        }

        private void HandleOptionChanged(object sender, EventArgs e)
        {
            // Skipped when nothing is subscribed.
            if (ParametersChanged != null)
                ParametersChanged(this, e);
        }
    }
}
