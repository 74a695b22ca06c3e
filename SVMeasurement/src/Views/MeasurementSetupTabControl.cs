/*
 * Hosts three panels (template configuration, measurement analysis and options) in a
 * bottom-aligned tab strip, with the analysis tab hidden at start. The constructor builds every
 * panel in InitializeComponent, and the read-only properties then hand out those same instances.
 * SwitchTabControl selects a tab by its caption.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// A control consisting of user controls showing tabs
    /// </summary>
    public class MeasurementSetupTabControl : UserControl
    {
        private DevComponents.DotNetBar.TabControl tabControl;
        private DevComponents.DotNetBar.TabControlPanel tabControlPanel1;
        private DevComponents.DotNetBar.TabItem configTabItem;
        private DevComponents.DotNetBar.TabControlPanel tabControlPanel2;
        private MeasAnalysis measAnalysis;
        private DevComponents.DotNetBar.TabItem analysisTabItem;
        private MeasurementConfigPanel measurementConfigPanel;
        private IContainer components;
        private DevComponents.DotNetBar.TabControlPanel tabControlPanel3;
        private DevComponents.DotNetBar.TabItem optionsTabItem;
        /// <summary>
        /// Content of the Options tab.
        /// </summary>
        private MeasurementSettingsPanel measurementSettingsPanel1;

        /// <summary>
        /// components holds the three TabItems created with it; child controls such as the panels
        /// are disposed by the base Control.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl = new DevComponents.DotNetBar.TabControl();
            this.tabControlPanel3 = new DevComponents.DotNetBar.TabControlPanel();
            this.optionsTabItem = new DevComponents.DotNetBar.TabItem(this.components);
            this.tabControlPanel1 = new DevComponents.DotNetBar.TabControlPanel();
            this.measurementConfigPanel = new ValbeVio.SVMeasurement.Views.MeasurementConfigPanel();
            this.configTabItem = new DevComponents.DotNetBar.TabItem(this.components);
            this.tabControlPanel2 = new DevComponents.DotNetBar.TabControlPanel();
            this.measAnalysis = new ValbeVio.SVMeasurement.Views.MeasAnalysis();
            this.analysisTabItem = new DevComponents.DotNetBar.TabItem(this.components);
            this.measurementSettingsPanel1 = new MeasurementSettingsPanel();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabControlPanel3.SuspendLayout();
            this.tabControlPanel1.SuspendLayout();
            this.tabControlPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.CanReorderTabs = true;
            // 
            // 
            // 
            this.tabControl.ColorScheme.TabBackground = System.Drawing.SystemColors.ControlLight;
            this.tabControl.ColorScheme.TabBackground2 = System.Drawing.SystemColors.ControlLight;
            this.tabControl.ColorScheme.TabBorder = System.Drawing.SystemColors.ControlDark;
            this.tabControl.ColorScheme.TabItemBackground = System.Drawing.SystemColors.Highlight;
            this.tabControl.ColorScheme.TabItemBackground2 = System.Drawing.Color.White;
            this.tabControl.ColorScheme.TabItemBorder = System.Drawing.SystemColors.ControlDark;
            this.tabControl.ColorScheme.TabItemBorderDark = System.Drawing.SystemColors.ControlDarkDark;
            this.tabControl.ColorScheme.TabItemBorderLight = System.Drawing.SystemColors.ControlLight;
            this.tabControl.ColorScheme.TabItemHotBackground = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(247)))), ((int)(((byte)(222)))));
            this.tabControl.ColorScheme.TabItemHotBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
            this.tabControl.ColorScheme.TabItemHotBorder = System.Drawing.SystemColors.ControlDark;
            this.tabControl.ColorScheme.TabItemHotBorderDark = System.Drawing.SystemColors.ControlDarkDark;
            this.tabControl.ColorScheme.TabItemHotBorderLight = System.Drawing.SystemColors.ControlLight;
            this.tabControl.ColorScheme.TabItemSelectedBackground = System.Drawing.SystemColors.Control;
            this.tabControl.ColorScheme.TabItemSelectedBackground2 = System.Drawing.SystemColors.ControlLightLight;
            this.tabControl.ColorScheme.TabItemSelectedBorder = System.Drawing.SystemColors.ControlDark;
            this.tabControl.ColorScheme.TabItemSelectedBorderDark = System.Drawing.SystemColors.ControlDarkDark;
            this.tabControl.ColorScheme.TabItemSelectedBorderLight = System.Drawing.SystemColors.ControlLight;
            this.tabControl.ColorScheme.TabPanelBackground = System.Drawing.SystemColors.ControlLight;
            this.tabControl.ColorScheme.TabPanelBackground2 = System.Drawing.SystemColors.ControlLight;
            this.tabControl.ColorScheme.TabPanelBorder = System.Drawing.SystemColors.ControlDark;
            this.tabControl.Controls.Add(this.tabControlPanel3);
            this.tabControl.Controls.Add(this.tabControlPanel1);
            this.tabControl.Controls.Add(this.tabControlPanel2);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.tabControl.SelectedTabIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(758, 278);
            this.tabControl.Style = DevComponents.DotNetBar.eTabStripStyle.OneNote;
            this.tabControl.TabAlignment = DevComponents.DotNetBar.eTabStripAlignment.Bottom;
            this.tabControl.TabIndex = 0;
            this.tabControl.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
            this.tabControl.Tabs.Add(this.configTabItem);
            this.tabControl.Tabs.Add(this.analysisTabItem);
            this.tabControl.Tabs.Add(this.optionsTabItem);
            this.tabControl.Text = "tabControl1";
            // 
            // tabControlPanel3
            // 
            this.tabControlPanel3.Controls.Add(this.measurementSettingsPanel1);
            this.tabControlPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel3.Location = new System.Drawing.Point(0, 0);
            this.tabControlPanel3.Name = "tabControlPanel3";
            this.tabControlPanel3.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel3.Size = new System.Drawing.Size(758, 253);
            // 
            // 
            // 
            this.tabControlPanel3.Style.BackColor1.Color = System.Drawing.SystemColors.ControlLight;
            this.tabControlPanel3.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLight;
            this.tabControlPanel3.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel3.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDark;
            this.tabControlPanel3.Style.BorderSide = DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Top | DevComponents.DotNetBar.eBorderSide.Right;
            this.tabControlPanel3.Style.GradientAngle = -90;
            this.tabControlPanel3.TabIndex = 3;
            this.tabControlPanel3.TabItem = this.optionsTabItem;
            // 
            // optionsTabItem
            // 
            this.optionsTabItem.AttachedControl = this.tabControlPanel3;
            this.optionsTabItem.Name = "optionsTabItem";
            this.optionsTabItem.Text = "Options";
            // 
            // tabControlPanel1
            // 
            this.tabControlPanel1.Controls.Add(this.measurementConfigPanel);
            this.tabControlPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel1.Location = new System.Drawing.Point(0, 0);
            this.tabControlPanel1.Name = "tabControlPanel1";
            this.tabControlPanel1.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel1.Size = new System.Drawing.Size(758, 253);
            // 
            // 
            // 
            this.tabControlPanel1.Style.BackColor1.Color = System.Drawing.SystemColors.ControlLight;
            this.tabControlPanel1.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLight;
            this.tabControlPanel1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel1.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDark;
            this.tabControlPanel1.Style.BorderSide = DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Top | DevComponents.DotNetBar.eBorderSide.Right;
            this.tabControlPanel1.Style.GradientAngle = -90;
            this.tabControlPanel1.TabIndex = 1;
            this.tabControlPanel1.TabItem = this.configTabItem;
            // 
            // measurementConfigPanel
            // 
            this.measurementConfigPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.measurementConfigPanel.Location = new System.Drawing.Point(1, 1);
            this.measurementConfigPanel.Name = "measurementConfigPanel";
            this.measurementConfigPanel.Size = new System.Drawing.Size(756, 251);
            this.measurementConfigPanel.TabIndex = 0;
            // 
            // configTabItem
            // 
            this.configTabItem.AttachedControl = this.tabControlPanel1;
            this.configTabItem.Name = "configTabItem";
            this.configTabItem.Text = "Template Configuration";
            // 
            // tabControlPanel2
            // 
            this.tabControlPanel2.Controls.Add(this.measAnalysis);
            this.tabControlPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel2.Location = new System.Drawing.Point(0, 0);
            this.tabControlPanel2.Name = "tabControlPanel2";
            this.tabControlPanel2.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel2.Size = new System.Drawing.Size(758, 253);
            // 
            // 
            // 
            this.tabControlPanel2.Style.BackColor1.Color = System.Drawing.SystemColors.ControlLight;
            this.tabControlPanel2.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLight;
            this.tabControlPanel2.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel2.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDark;
            this.tabControlPanel2.Style.BorderSide = DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Top | DevComponents.DotNetBar.eBorderSide.Right;
            this.tabControlPanel2.Style.GradientAngle = -90;
            this.tabControlPanel2.TabIndex = 2;
            this.tabControlPanel2.TabItem = this.analysisTabItem;
            // 
            // measAnalysis
            // 
            this.measAnalysis.Dock = System.Windows.Forms.DockStyle.Fill;
            this.measAnalysis.Location = new System.Drawing.Point(1, 1);
            this.measAnalysis.Name = "measAnalysis";
            this.measAnalysis.RoiSelections = null;
            this.measAnalysis.Size = new System.Drawing.Size(756, 251);
            this.measAnalysis.TabIndex = 0;
            // 
            // analysisTabItem
            // 
            this.analysisTabItem.AttachedControl = this.tabControlPanel2;
            this.analysisTabItem.Name = "analysisTabItem";
            this.analysisTabItem.Text = "Measurement Analysis";
            this.analysisTabItem.Visible = false;
            // 
            // measurementSettingsPanel1
            // 
            this.measurementSettingsPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.measurementSettingsPanel1.Location = new System.Drawing.Point(1, 1);
            this.measurementSettingsPanel1.Name = "measurementSettingsPanel1";
            this.measurementSettingsPanel1.Size = new System.Drawing.Size(756, 251);
            this.measurementSettingsPanel1.TabIndex = 0;
            // 
            // MeasurementSetupTabControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "MeasurementSetupTabControl";
            this.Size = new System.Drawing.Size(758, 278);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabControlPanel3.ResumeLayout(false);
            this.tabControlPanel1.ResumeLayout(false);
            this.tabControlPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        public MeasurementSetupTabControl()
        {
            // Must run before the panel properties are used, since it creates the instances they
            // return.
            InitializeComponent();
        }

        /// <summary>
        /// Returns the panel created in InitializeComponent, not a new one, so callers share the
        /// displayed instance.
        /// </summary>
        public MeasAnalysis MeasurementAnalysisPanel
        {
            get { return measAnalysis; }
        }

        public MeasurementConfigPanel MeasurementConfigPanel
        {
            get { return measurementConfigPanel; }
        }

        public MeasurementSettingsPanel MeasurementSettingsPanel
        {
            get { return measurementSettingsPanel1; }
        }

        /// <summary>
        /// Switch to tab based on Tab Name
        /// </summary>
        /// <param name="tabName"></param>
        /// <returns></returns>
        public bool SwitchTabControl(string tabName)
        {
            // Matches the visible caption with an ordinal, case-sensitive comparison, so "Options"
            // selects the third tab but "options" matches nothing.
            foreach (DevComponents.DotNetBar.TabItem tab in tabControl.Tabs)
            {
                if (tab.Text.Equals(tabName))
                {
                    tabControl.SelectedTab = tab;
                    return true;
                }
            }

            // No caption matched, so the current selection is left unchanged.
            return false;
        }
    }
}
