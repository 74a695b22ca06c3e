using DevComponents.DotNetBar;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    partial class ChannelMaskControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private TableLayoutPanel tabPanel;
        private Panel selectedControl;
        private ValbeVio.MainGUI.DotNetBar.TabStripEx chanTabStrip;
        private ValbeVio.MainGUI.DotNetBar.TabStripEx maskTabStrip;
        private ContextMenuStrip chanTabsMenu;
        private ToolStripMenuItem addChannelToolStripMenuItem;
        private ToolStripMenuItem insertChannelToolStripMenuItem;
        private ToolStripMenuItem deleteChannelToolStripMenuItem;
        private ContextMenuStrip chanTabStripMenu;
        private ToolStripMenuItem addChannelToolStripMenuItem1;
        private ContextMenuStrip maskTabStripMenu;
        private ToolStripMenuItem addMaskToolStripMenuItem1;
        private ContextMenuStrip maskTabsMenu;
        private ToolStripMenuItem addMaskToolStripMenuItem;
        private ToolStripMenuItem insertMaskToolStripMenuItem;
        private ToolStripMenuItem deleteMaskToolStripMenuItem;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabPanel = new TableLayoutPanel();
            this.chanTabStrip = new ValbeVio.MainGUI.DotNetBar.TabStripEx();
            this.selectedControl = new Panel();
            this.maskTabStrip = new ValbeVio.MainGUI.DotNetBar.TabStripEx();
            this.maskTabStripMenu = new ContextMenuStrip(this.components);
            this.addMaskToolStripMenuItem1 = new ToolStripMenuItem();
            this.chanTabStripMenu = new ContextMenuStrip(this.components);
            this.addChannelToolStripMenuItem1 = new ToolStripMenuItem();
            this.chanTabsMenu = new ContextMenuStrip(this.components);
            this.addChannelToolStripMenuItem = new ToolStripMenuItem();
            this.insertChannelToolStripMenuItem = new ToolStripMenuItem();
            this.deleteChannelToolStripMenuItem = new ToolStripMenuItem();
            this.maskTabsMenu = new ContextMenuStrip(this.components);
            this.addMaskToolStripMenuItem = new ToolStripMenuItem();
            this.insertMaskToolStripMenuItem = new ToolStripMenuItem();
            this.deleteMaskToolStripMenuItem = new ToolStripMenuItem();
            this.tabPanel.SuspendLayout();
            this.maskTabStripMenu.SuspendLayout();
            this.chanTabStripMenu.SuspendLayout();
            this.chanTabsMenu.SuspendLayout();
            this.maskTabsMenu.SuspendLayout();
            this.SuspendLayout();
            //
            // tabPanel
            //
            this.tabPanel.ColumnCount = 1;
            this.tabPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tabPanel.Controls.Add(this.chanTabStrip, 0, 2);
            this.tabPanel.Controls.Add(this.selectedControl, 0, 3);
            this.tabPanel.Controls.Add(this.maskTabStrip, 0, 0);
            this.tabPanel.Dock = DockStyle.Fill;
            this.tabPanel.Location = new Point(0, 0);
            this.tabPanel.Name = "tabPanel";
            this.tabPanel.RowCount = 4;
            this.tabPanel.RowStyles.Add(new RowStyle());
            this.tabPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tabPanel.RowStyles.Add(new RowStyle());
            this.tabPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 300F));
            this.tabPanel.Size = new Size(441, 328);
            this.tabPanel.TabIndex = 0;
            //
            // chanTabStrip
            //
            this.chanTabStrip.AllowDrag = true;
            this.chanTabStrip.AutoHideSystemBox = true;
            this.chanTabStrip.CanReorderTabs = false;
            this.chanTabStrip.CloseButtonVisible = true;
            this.chanTabStrip.ColorScheme.TabBackground = SystemColors.ControlLight;
            this.chanTabStrip.ColorScheme.TabItemBackground = SystemColors.Highlight;
            this.chanTabStrip.ColorScheme.TabItemBackground2 = Color.White;
            this.chanTabStrip.ColorScheme.TabItemBorder = SystemColors.ControlDark;
            this.chanTabStrip.ColorScheme.TabItemBorderDark = SystemColors.ControlDarkDark;
            this.chanTabStrip.ColorScheme.TabItemBorderLight = SystemColors.ControlLight;
            this.chanTabStrip.ColorScheme.TabItemHotBackground = Color.FromArgb(244, 247, 222);
            this.chanTabStrip.ColorScheme.TabItemHotBackground2 = Color.FromArgb(255, 207, 139);
            this.chanTabStrip.ColorScheme.TabItemSelectedBackground = SystemColors.ControlLightLight;
            this.chanTabStrip.ColorScheme.TabItemSelectedBackground2 = SystemColors.Control;
            this.chanTabStrip.ColorScheme.TabItemSelectedBorder = SystemColors.ControlDark;
            this.chanTabStrip.ColorScheme.TabPanelBackground = SystemColors.ControlLight;
            this.chanTabStrip.ColorScheme.TabPanelBackground2 = SystemColors.ControlLight;
            this.chanTabStrip.Dock = DockStyle.Fill;
            this.chanTabStrip.Location = new Point(3, 52);
            this.chanTabStrip.Name = "chanTabStrip";
            this.chanTabStrip.RenameTabItemOnDblClick = true;
            this.chanTabStrip.SelectedTab = null;
            this.chanTabStrip.ShowTabItemCheckbox = false;
            this.chanTabStrip.Size = new Size(435, 23);
            this.chanTabStrip.Style = eTabStripStyle.SimulatedTheme;
            this.chanTabStrip.TabIndex = 0;
            this.chanTabStrip.TabLayoutType = eTabLayoutType.FixedWithNavigationBox;
            this.chanTabStrip.Text = "tabStripEx1";
            this.chanTabStrip.TabItemRightClick += new MouseEventHandler(this.chanTabStrip_TabItemRightClick);
            this.chanTabStrip.TabItemRenamed += new System.EventHandler(this.chanTabStrip_TabItemRenamed);
            this.chanTabStrip.SelectedTabChanged += new TabStrip.SelectedTabChangedEventHandler(this.chanTabStrip_SelectedTabChanged);
            this.chanTabStrip.SelectedTabChanging += new TabStrip.SelectedTabChangingEventHandler(this.chanTabStrip_SelectedTabChanging);
            //
            // selectedControl
            //
            this.selectedControl.Dock = DockStyle.Fill;
            this.selectedControl.Location = new Point(3, 81);
            this.selectedControl.Name = "selectedControl";
            this.selectedControl.Size = new Size(435, 294);
            this.selectedControl.TabIndex = 0;
            //
            // maskTabStrip
            //
            this.maskTabStrip.AllowDrag = true;
            this.maskTabStrip.CanReorderTabs = false;
            this.maskTabStrip.CloseButtonVisible = true;
            this.maskTabStrip.ColorScheme.TabBackground = SystemColors.ControlLight;
            this.maskTabStrip.ColorScheme.TabItemBackground = SystemColors.Highlight;
            this.maskTabStrip.ColorScheme.TabItemBackground2 = Color.White;
            this.maskTabStrip.ColorScheme.TabItemBorder = SystemColors.ControlDark;
            this.maskTabStrip.ColorScheme.TabItemBorderDark = SystemColors.ControlDarkDark;
            this.maskTabStrip.ColorScheme.TabItemBorderLight = SystemColors.ControlLight;
            this.maskTabStrip.ColorScheme.TabItemHotBackground = Color.FromArgb(244, 247, 222);
            this.maskTabStrip.ColorScheme.TabItemHotBackground2 = Color.FromArgb(255, 207, 139);
            this.maskTabStrip.ColorScheme.TabItemSelectedBackground = SystemColors.ControlLightLight;
            this.maskTabStrip.ColorScheme.TabItemSelectedBackground2 = SystemColors.Control;
            this.maskTabStrip.ColorScheme.TabItemSelectedBorder = SystemColors.ControlDark;
            this.maskTabStrip.ColorScheme.TabPanelBackground = SystemColors.ControlLight;
            this.maskTabStrip.ColorScheme.TabPanelBackground2 = SystemColors.ControlLight;
            this.maskTabStrip.Dock = DockStyle.Fill;
            this.maskTabStrip.Location = new Point(3, 3);
            this.maskTabStrip.Name = "maskTabStrip";
            this.maskTabStrip.RenameTabItemOnDblClick = true;
            this.maskTabStrip.SelectedTab = null;
            this.maskTabStrip.ShowTabItemCheckbox = false;
            this.maskTabStrip.Size = new Size(435, 23);
            this.maskTabStrip.Style = eTabStripStyle.SimulatedTheme;
            this.maskTabStrip.TabAlignment = eTabStripAlignment.Left;
            this.maskTabStrip.TabIndex = 1;
            this.maskTabStrip.Text = "tabStripEx1";
            this.maskTabStrip.TabStripRightClick += new MouseEventHandler(this.maskTabStrip_TabStripRightClick);
            this.maskTabStrip.TabItemRightClick += new MouseEventHandler(this.maskTabStrip_TabItemRightClick);
            this.maskTabStrip.TabItemRenamed += new System.EventHandler(this.maskTabStrip_TabItemRenamed);
            this.maskTabStrip.SelectedTabChanged += new TabStrip.SelectedTabChangedEventHandler(this.maskTabStrip_SelectedTabChanged);
            this.maskTabStrip.SelectedTabChanging += new TabStrip.SelectedTabChangingEventHandler(this.maskTabStrip_SelectedTabChanging);
            //
            // maskTabStripMenu
            //
            this.maskTabStripMenu.Items.AddRange(new ToolStripItem[] {
            this.addMaskToolStripMenuItem1});
            this.maskTabStripMenu.Name = "maskTabStripMenu";
            this.maskTabStripMenu.Size = new Size(128, 26);
            //
            // addMaskToolStripMenuItem1
            //
            this.addMaskToolStripMenuItem1.Name = "addMaskToolStripMenuItem1";
            this.addMaskToolStripMenuItem1.Size = new Size(127, 22);
            this.addMaskToolStripMenuItem1.Text = "Add Mask";
            this.addMaskToolStripMenuItem1.Click += new System.EventHandler(this.addMaskToolStripMenuItem1_Click);
            //
            // chanTabStripMenu
            //
            this.chanTabStripMenu.Items.AddRange(new ToolStripItem[] {
            this.addChannelToolStripMenuItem1});
            this.chanTabStripMenu.Name = "chanTabStripMenu";
            this.chanTabStripMenu.Size = new Size(144, 26);
            //
            // addChannelToolStripMenuItem1
            //
            this.addChannelToolStripMenuItem1.Name = "addChannelToolStripMenuItem1";
            this.addChannelToolStripMenuItem1.Size = new Size(143, 22);
            this.addChannelToolStripMenuItem1.Text = "Add Channel";
            this.addChannelToolStripMenuItem1.Click += new System.EventHandler(this.addChannelToolStripMenuItem1_Click);
            //
            // chanTabsMenu
            //
            this.chanTabsMenu.Items.AddRange(new ToolStripItem[] {
            this.addChannelToolStripMenuItem,
            this.insertChannelToolStripMenuItem,
            this.deleteChannelToolStripMenuItem});
            this.chanTabsMenu.Name = "chanTabStripMenu";
            this.chanTabsMenu.Size = new Size(155, 70);
            this.chanTabsMenu.Opening += new System.ComponentModel.CancelEventHandler(this.chanTabsMenu_Opening);
            //
            // addChannelToolStripMenuItem
            //
            this.addChannelToolStripMenuItem.Name = "addChannelToolStripMenuItem";
            this.addChannelToolStripMenuItem.Size = new Size(154, 22);
            this.addChannelToolStripMenuItem.Text = "Add Channel";
            this.addChannelToolStripMenuItem.Click += new System.EventHandler(this.addChannelToolStripMenuItem1_Click);
            //
            // insertChannelToolStripMenuItem
            //
            this.insertChannelToolStripMenuItem.Name = "insertChannelToolStripMenuItem";
            this.insertChannelToolStripMenuItem.Size = new Size(154, 22);
            this.insertChannelToolStripMenuItem.Text = "Insert Channel";
            this.insertChannelToolStripMenuItem.Click += new System.EventHandler(this.insertChannelToolStripMenuItem1_Click);
            //
            // deleteChannelToolStripMenuItem
            //
            this.deleteChannelToolStripMenuItem.Name = "deleteChannelToolStripMenuItem";
            this.deleteChannelToolStripMenuItem.Size = new Size(154, 22);
            this.deleteChannelToolStripMenuItem.Text = "Delete Channel";
            this.deleteChannelToolStripMenuItem.Click += new System.EventHandler(this.deleteChannelToolStripMenuItem_Click);
            //
            // maskTabsMenu
            //
            this.maskTabsMenu.Items.AddRange(new ToolStripItem[] {
            this.addMaskToolStripMenuItem,
            this.insertMaskToolStripMenuItem,
            this.deleteMaskToolStripMenuItem});
            this.maskTabsMenu.Name = "maskTabsMenu";
            this.maskTabsMenu.Size = new Size(139, 70);
            //
            // addMaskToolStripMenuItem
            //
            this.addMaskToolStripMenuItem.Name = "addMaskToolStripMenuItem";
            this.addMaskToolStripMenuItem.Size = new Size(138, 22);
            this.addMaskToolStripMenuItem.Text = "Add Mask";
            this.addMaskToolStripMenuItem.Click += new System.EventHandler(this.addMaskToolStripMenuItem1_Click);
            //
            // insertMaskToolStripMenuItem
            //
            this.insertMaskToolStripMenuItem.Name = "insertMaskToolStripMenuItem";
            this.insertMaskToolStripMenuItem.Size = new Size(138, 22);
            this.insertMaskToolStripMenuItem.Text = "Insert Mask";
            this.insertMaskToolStripMenuItem.Click += new System.EventHandler(this.insertMaskToolStripMenuItem_Click);
            //
            // deleteMaskToolStripMenuItem
            //
            this.deleteMaskToolStripMenuItem.Name = "deleteMaskToolStripMenuItem";
            this.deleteMaskToolStripMenuItem.Size = new Size(138, 22);
            this.deleteMaskToolStripMenuItem.Text = "Delete Mask";
            this.deleteMaskToolStripMenuItem.Click += new System.EventHandler(this.deleteMaskToolStripMenuItem_Click);
            //
            // ChannelMaskControl
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tabPanel);
            this.Name = "ChannelMaskControl";
            this.Size = new Size(441, 328);
            this.tabPanel.ResumeLayout(false);
            this.maskTabStripMenu.ResumeLayout(false);
            this.chanTabStripMenu.ResumeLayout(false);
            this.chanTabsMenu.ResumeLayout(false);
            this.maskTabsMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
