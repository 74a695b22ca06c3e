/*
 * Lets the user edit a measurement-wizard configuration on a working copy. Assigning Config clones
 * the given object, builds one tab per category that has features plus an optional
 * derived-measurement tab, and loads the option controls from the copy. Selecting a tab swaps the
 * view between the category tree view and the derived-measurement panel, while the option controls
 * write into the copy through their change handlers. The original object changes only when Save,
 * from the button or SaveConfig, copies the working copy back with CopyFrom.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using ValbeVio.SVMeasurement.WizardRecipes;

namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    public partial class WizardMeasurementConfigPanel : UserControl
    {
        /// <summary>
        /// Setting null throws, and the getter returns the working copy rather than the object that
        /// was assigned.
        /// </summary>
        public WizardMeasurementConfig Config
        {
            get
            {
                return _config;
            }
            set
            {
                if (value == null)
                {
                    throw new System.Exception("Invalid WizardMeasurementConfig");
                }
                _originalConfig = value;
                // Edits go to this clone, which is given the original's Parent, so the original
                // stays unchanged until saveButton_Click copies the clone back.
                _config = _originalConfig.Clone() as WizardMeasurementConfig;
                if (_config != null)
                    _config.UpdateParentProprogate(_originalConfig.Parent);

                this.configTabStrip.Tabs.Clear();
                if (_config.Categories.Count > 0)
                {
                    for (int i = 0; i < _config.Categories.Count; i++)
                    {
                        AddTabToTabStrip(i, _config.Categories[i], true);
                    }
                    configTabStrip.Update();
                    // Categories[0] is loaded even when it got no tab because it has no features.
                    UpdateMeasurementCategory(_config.Categories[0]);
                }
                AddDerivedMeasurementTab(_config.DerivedMeasurements);

                wizardDerivedMeasurementPanel1.UpdateDerivedMeasurements(
                    _config.DerivedMeasurements, this.readOnlyCheckBox.Checked);

                // _config is already assigned, so any change handler these assignments fire writes
                // the same value back into the clone, and the read-only handler also pushes
                // IsReadOnly to both child views. MinObjDimension must lie within 1 to 9999, or
                // NumericUpDown throws ArgumentOutOfRangeException.
                this.readOnlyCheckBox.Checked = _config.IsReadOnly;
                this.fieldMeasCheckBox.Checked = _config.IsFieldMeasurement;
                this.doNotPartitionCheckBox.Checked = _config.DoNotPartitionedSeg;
                this.minObjDimNumericUpDown.Value = _config.MinObjDimension;
            }
        }

        public bool ShowSaveButton
        {
            get
            {
                return this.saveButton.Visible;
            }
            set
            {
                this.saveButton.Visible = value;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return this.readOnlyCheckBox.Checked;
            }
            set
            {
                this.readOnlyCheckBox.Checked = value;
            }
        }

        /// <summary>
        /// True only when the splitter is both visible and expanded, and setting it does nothing
        /// while the splitter is hidden.
        /// </summary>
        public bool OptionsPanelExpanded
        {
            get
            {
                return ShowOptionsPanel && this.expandableSplitter1.Expanded;
            }
            set
            {
                if (this.expandableSplitter1.Visible)
                {
                    this.expandableSplitter1.Expanded = value;
                }
            }
        }

        /// <summary>
        /// Setting this shows and expands the options panel together, or hides and collapses it
        /// together.
        /// </summary>
        public bool ShowOptionsPanel
        {
            get
            {
                return (this.expandableSplitter1.Visible && this.expandableSplitter1.Expanded);
            }
            set
            {
                this.expandableSplitter1.Visible = value;
                this.expandableSplitter1.Expanded = value;
            }
        }

        WizardMeasurementConfig _originalConfig;
        WizardMeasurementConfig _config;

        public WizardMeasurementConfigPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the tabs from the working copy and restores the previously selected tab index;
        /// Config must have been set first.
        /// </summary>
        public void UpdateTabStrip()
        {
            int selectedTabIndex = configTabStrip.SelectedTabIndex;
            this.configTabStrip.Tabs.Clear();

            if (_config.Categories.Count > 0)
            {
                for (int i = 0; i < _config.Categories.Count; i++)
                {
                    AddTabToTabStrip(i, _config.Categories[i], true);
                }
               
                configTabStrip.Update();
            }
            AddDerivedMeasurementTab(_config.DerivedMeasurements);
            // Passes the read-only state the checkbox shows.
            wizardDerivedMeasurementPanel1.UpdateDerivedMeasurements(_config.DerivedMeasurements, this.readOnlyCheckBox.Checked);

            this.configTabStrip.SelectedTabIndex = selectedTabIndex;
            this.Refresh();
        }

        /// <summary>
        /// Returns false and leaves the tree view unchanged for a null category.
        /// </summary>
        public bool UpdateMeasurementCategory(WizardMeasurementCategory category)
        {
            if (category == null)
                return false;
          
            wizardMeasCategoryTreeView1.UpdateCategory(category, readOnlyCheckBox.Checked);
            return true;
        }

        /// <summary>
        /// Config must have been set first, because the save copies into the original object that
        /// Config holds.
        /// </summary>
        public void SaveConfig()
        {
            saveButton_Click(null, null);
        }

        /// <summary>
        /// Categories with no features get no tab and return false, so tab positions need not match
        /// category indices, which is why each tab carries its category in Tag. The label appends
        /// the mask channel name, or (RGB) when MaskChannelIndex is negative, for example "Shape
        /// (RGB)".
        /// </summary>
        private bool AddTabToTabStrip(int index, WizardMeasurementCategory category, bool IsVisible)
        {
            if (index < 0 || category == null)
                return false;
            if (category.FeatureCount > 0)
            {
                TabItem tab = new TabItem();
                tab.Name = "CategoryTab" + index.ToString();
                string tabName = category.CategoryName;
                if (category.MaskChannelIndex >= 0)
                    tabName += " (" + category.MaskChannelName + ")";
                else
                    tabName += " (RGB)";
                tab.Text = tabName;
                tab.Visible = IsVisible;
                tab.Tag = category;
                this.configTabStrip.Tabs.Add(tab);
            }
            else
                return false;
            return true;
        }
        /// <summary>
        /// This tab is added last and is later told apart only by its text; a null or empty list
        /// adds nothing.
        /// </summary>
        private bool AddDerivedMeasurementTab(List<WizardDerivedMeasurement> deriveMeasList)
        {
            if (deriveMeasList == null || deriveMeasList.Count == 0)
                return false;
            TabItem tab = new TabItem();
            tab.Name = "Advanced Measurement";
            tab.Text = "Advanced Measurement";
            tab.TextColor = Color.Red;
            this.configTabStrip.Tabs.Add(tab);
            return true;
        }
        /// <summary>
        /// Matches on the full tab label, including the channel suffix, such as "Shape (RGB)".
        /// IsNewTab is set only when a hidden tab was revealed, and the method always returns true.
        /// </summary>
        private bool ShowTab(string categoryName, ref bool IsNewTab)
        {
            IsNewTab = false;
            
            foreach (TabItem tab in this.configTabStrip.Tabs)
            {
                if (tab.Text.Equals(categoryName))
                {
                    if(!tab.Visible)
                    {
                        tab.Visible = true;
                        IsNewTab = true;
                    }
                    this.configTabStrip.SelectedTab = tab;
                    break;
                }
            }
            return true;
        }

        private void configTabStrip_SelectedTabChanged(object sender, TabStripTabChangedEventArgs e)
        {
            if (_config == null)
                return;
            // Clearing the tabs can fire this with no selected tab, which is ignored.
            if (configTabStrip.SelectedTab == null)
                return;
            string selectedTabName = configTabStrip.SelectedTab.Text;
            // The derived tab has no Tag, so it must be recognised by its text before any category
            // lookup.
            if (selectedTabName.Equals("Advanced Measurement"))
            {
                wizardMeasCategoryTreeView1.Visible = false;
                wizardDerivedMeasurementPanel1.Visible = true;
                wizardDerivedMeasurementPanel1.Dock = DockStyle.Fill;
                return;
            }
            wizardDerivedMeasurementPanel1.Visible = false;
            wizardMeasCategoryTreeView1.Visible = true;
            wizardMeasCategoryTreeView1.Dock = DockStyle.Fill;
            if (e.NewTab == null)
                return;
            // A tab without a category in Tag leaves the tree view as it was.
            WizardMeasurementCategory category = e.NewTab.Tag as WizardMeasurementCategory;
            if (category == null)
                return;

            UpdateMeasurementCategory(category);
        }

        private void saveButton_Click(object sender, System.EventArgs e)
        {
            // Copies the working copy into the original object; panel edits never reach the
            // original without this step.
            this._originalConfig.CopyFrom(this._config);
        }

        private void doNotPartitionCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Before Config is assigned there is no working copy, so option changes are not
            // recorded.
            if (_config != null)
                _config.DoNotPartitionedSeg = doNotPartitionCheckBox.Checked;
        }

        private void minObjDimNumericUpDown_ValueChanged(object sender, System.EventArgs e)
        {
            if (_config != null)
                _config.MinObjDimension = (int)minObjDimNumericUpDown.Value;
        }

        private void readOnlyCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (_config != null)
            {
                _config.IsReadOnly = readOnlyCheckBox.Checked;
                // The read-only state also goes to both child views so that their editing follows
                // the checkbox.
                wizardDerivedMeasurementPanel1.IsReadOnly = readOnlyCheckBox.Checked;
                wizardMeasCategoryTreeView1.IsReadOnly = readOnlyCheckBox.Checked;
            }
        }

        private void fieldMeasCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (_config != null)
            {
                _config.IsFieldMeasurement = fieldMeasCheckBox.Checked;
            }
        }
    }
}
