/*
 * Creates and lays out the panel's controls: a tab control with an operations tab holding the
 * primary and alternative lists side by side, and a configuration tab holding the fixed-frame
 * offset controls. A button column sits at the right, and the record switch sits below. Events for
 * clicks, selection, drag and drop, and configuration changes are wired here to handlers in the
 * other half of the class. Some buttons declared here are only added to the button column later,
 * during initialization.
 */
using System;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Controls;

namespace ValbeVio.SVEnhancement.Controls
{
    partial class EnhancementOpsPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container that owns the two context menus and the tab items.
            if (disposing && (components != null))
            {
                components.Dispose();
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
			this.components = new System.ComponentModel.Container();
			this.insertButton = new DevComponents.DotNetBar.ButtonX();
			this.parameterizeButton = new DevComponents.DotNetBar.ButtonX();
			this.deleteButton = new DevComponents.DotNetBar.ButtonX();
			this.editButton = new DevComponents.DotNetBar.ButtonX();
			this.saveButton = new DevComponents.DotNetBar.ButtonX();
			this.panelEx1 = new System.Windows.Forms.Panel();
			this.opsListContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.deletePrimaryOperationButton = new System.Windows.Forms.ToolStripMenuItem();
			this.editPrimaryOpButton = new System.Windows.Forms.ToolStripMenuItem();
			this.parameterizePrimaryOpButton = new System.Windows.Forms.ToolStripMenuItem();
			this.saveSelectedPrimaryOpsButton = new System.Windows.Forms.ToolStripMenuItem();
            this.applySelectedOpsButton = new System.Windows.Forms.ToolStripMenuItem();
			this.alternativeOperationsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.deleteAlternativeOpButton = new System.Windows.Forms.ToolStripMenuItem();
			this.mainButtonsPanel = new System.Windows.Forms.TableLayoutPanel();
			this.addFOVButton = new DevComponents.DotNetBar.ButtonX();
			this.closeButton = new DevComponents.DotNetBar.ButtonX();
			this.selectAlternativeOperationsButton = new DevComponents.DotNetBar.ButtonX();
			this.applyButton = new DevComponents.DotNetBar.ButtonX();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.mainTabControl = new ValbeVio.MainGUI.DotNetBar.TabControlEx();
			this.operationsTabPanel = new DevComponents.DotNetBar.TabControlPanel();
			this.operationListsPanel = new System.Windows.Forms.TableLayoutPanel();
			this.altOpsList = new ValbeVio.MainGUI.Controls.DragDropableListView();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.opsList = new ValbeVio.MainGUI.Controls.DragDropableListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.replaceWithAlternateButton = new DevComponents.DotNetBar.ButtonX();
			this.operationsTab = new DevComponents.DotNetBar.TabItem(this.components);
			this.configurationTabPanel = new DevComponents.DotNetBar.TabControlPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.singleFrameCheckBox = new System.Windows.Forms.CheckBox();
			this.cbSaveTeachingImage = new System.Windows.Forms.CheckBox();
			this.offsetValue = new System.Windows.Forms.NumericUpDown();
			this.offsetBase = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.recordCMOpsSwitch = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.configurationsTab = new DevComponents.DotNetBar.TabItem(this.components);
			this.opsListContextMenu.SuspendLayout();
			this.alternativeOperationsContextMenu.SuspendLayout();
			this.mainButtonsPanel.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).BeginInit();
			this.mainTabControl.SuspendLayout();
			this.operationsTabPanel.SuspendLayout();
			this.operationListsPanel.SuspendLayout();
			this.configurationTabPanel.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.offsetValue)).BeginInit();
			this.SuspendLayout();
			// 
			// insertButton
			// 
			this.insertButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.insertButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.insertButton.Enabled = false;
			this.insertButton.Location = new System.Drawing.Point(6, 6);
			this.insertButton.Name = "insertButton";
			this.insertButton.Size = new System.Drawing.Size(98, 25);
			this.insertButton.TabIndex = 3;
			this.insertButton.Text = "Insert";
			this.insertButton.Click += new System.EventHandler(this.button_Click);
			// 
			// parameterizeButton
			// 
			this.parameterizeButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.parameterizeButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.parameterizeButton.Enabled = false;
			this.parameterizeButton.Location = new System.Drawing.Point(6, 6);
			this.parameterizeButton.Name = "parameterizeButton";
			this.parameterizeButton.Size = new System.Drawing.Size(98, 25);
			this.parameterizeButton.TabIndex = 3;
			this.parameterizeButton.Text = "Edit";
			this.parameterizeButton.Click += new System.EventHandler(this.parameterizePrimaryOpButton_Click);
			// 
			// deleteButton
			// 
			this.deleteButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.deleteButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.deleteButton.Enabled = false;
			this.deleteButton.Location = new System.Drawing.Point(6, 37);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(98, 25);
			this.deleteButton.TabIndex = 4;
			this.deleteButton.Text = "Delete";
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// editButton
			// 
			this.editButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.editButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.editButton.Enabled = false;
			this.editButton.Location = new System.Drawing.Point(6, 68);
			this.editButton.Name = "editButton";
			this.editButton.Size = new System.Drawing.Size(98, 25);
			this.editButton.TabIndex = 5;
			this.editButton.Text = "Edit";
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// saveButton
			// 
			this.saveButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.saveButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.saveButton.Enabled = false;
			this.saveButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.saveButton.Location = new System.Drawing.Point(6, 99);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(98, 25);
			this.saveButton.TabIndex = 6;
			this.saveButton.Text = "Save All";
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// panelEx1
			// 
			this.panelEx1.AutoSize = true;
			this.panelEx1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelEx1.Location = new System.Drawing.Point(0, 0);
			this.panelEx1.Name = "panelEx1";
			this.panelEx1.Size = new System.Drawing.Size(0, 481);
			this.panelEx1.TabIndex = 3;
			// 
			// opsListContextMenu
			// 
			this.opsListContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deletePrimaryOperationButton,
            this.editPrimaryOpButton,
            this.parameterizePrimaryOpButton,
            this.saveSelectedPrimaryOpsButton,
            this.applySelectedOpsButton});
			this.opsListContextMenu.Name = "opsListContextMenu";
			this.opsListContextMenu.Size = new System.Drawing.Size(153, 136);
			// 
			// deletePrimaryOperationButton
			// 
			this.deletePrimaryOperationButton.Name = "deletePrimaryOperationButton";
			this.deletePrimaryOperationButton.Size = new System.Drawing.Size(152, 22);
			this.deletePrimaryOperationButton.Text = "Delete";
			this.deletePrimaryOperationButton.Click += new System.EventHandler(this.deletePrimaryOperationButton_Click);
			// 
			// editPrimaryOpButton
			// 
			this.editPrimaryOpButton.Name = "editPrimaryOpButton";
			this.editPrimaryOpButton.Size = new System.Drawing.Size(152, 22);
			this.editPrimaryOpButton.Text = "Edit";
			this.editPrimaryOpButton.Click += new System.EventHandler(this.editPrimaryOpButton_Click);
			// 
			// parameterizePrimaryOpButton
			// 
			this.parameterizePrimaryOpButton.Name = "parameterizePrimaryOpButton";
			this.parameterizePrimaryOpButton.Size = new System.Drawing.Size(152, 22);
			this.parameterizePrimaryOpButton.Text = "Edit";
			this.parameterizePrimaryOpButton.Click += new System.EventHandler(this.parameterizePrimaryOpButton_Click);
			// 
			// saveSelectedPrimaryOpsButton
			// 
			this.saveSelectedPrimaryOpsButton.Name = "saveSelectedPrimaryOpsButton";
			this.saveSelectedPrimaryOpsButton.Size = new System.Drawing.Size(152, 22);
			this.saveSelectedPrimaryOpsButton.Text = "Save Selected";
			this.saveSelectedPrimaryOpsButton.Click += new System.EventHandler(this.saveSelectedPrimaryOpsButton_Click);
			// 
			// applySelectedOpsButton
			// 
			this.applySelectedOpsButton.Name = "applySelectedOpsButton";
			this.applySelectedOpsButton.Size = new System.Drawing.Size(152, 22);
			this.applySelectedOpsButton.Text = "Apply";
			this.applySelectedOpsButton.Visible = false;
			this.applySelectedOpsButton.Click += new System.EventHandler(this.applySelectedOpsButton_Click);
			// 
			// alternativeOperationsContextMenu
			// 
			this.alternativeOperationsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteAlternativeOpButton});
			this.alternativeOperationsContextMenu.Name = "alternativeOperationsContextMenu";
			this.alternativeOperationsContextMenu.Size = new System.Drawing.Size(108, 26);
			this.alternativeOperationsContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.alternativeOperationsContextMenu_Opening);
			this.alternativeOperationsContextMenu.Opened += new System.EventHandler(this.alternativeOperationsContextMenu_Opened);
			// 
			// deleteAlternativeOpButton
			// 
			this.deleteAlternativeOpButton.Name = "deleteAlternativeOpButton";
			this.deleteAlternativeOpButton.Size = new System.Drawing.Size(107, 22);
			this.deleteAlternativeOpButton.Text = "Delete";
			this.deleteAlternativeOpButton.Click += new System.EventHandler(this.deleteAlternativeOpButton_Click);
			// 
			// mainButtonsPanel
			// 
			this.mainButtonsPanel.ColumnCount = 1;
			this.mainButtonsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.mainButtonsPanel.Controls.Add(this.addFOVButton, 0, 2);
			this.mainButtonsPanel.Controls.Add(this.closeButton, 0, 3);
			this.mainButtonsPanel.Controls.Add(this.selectAlternativeOperationsButton, 0, 1);
			this.mainButtonsPanel.Controls.Add(this.applyButton, 0, 0);
			this.mainButtonsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainButtonsPanel.Location = new System.Drawing.Point(760, 3);
			this.mainButtonsPanel.Name = "mainButtonsPanel";
			this.mainButtonsPanel.Padding = new System.Windows.Forms.Padding(3);
			this.mainButtonsPanel.RowCount = 7;
			this.mainButtonsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mainButtonsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mainButtonsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mainButtonsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mainButtonsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.mainButtonsPanel.Size = new System.Drawing.Size(94, 475);
			this.mainButtonsPanel.TabIndex = 5;
			// 
			// addFOVButton
			// 
			this.addFOVButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.addFOVButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.addFOVButton.Enabled = false;
			this.addFOVButton.Location = new System.Drawing.Point(6, 68);
			this.addFOVButton.Name = "addFOVButton";
			this.addFOVButton.Size = new System.Drawing.Size(82, 25);
			this.addFOVButton.TabIndex = 9;
			this.addFOVButton.Text = "Add FOV";
			this.addFOVButton.Visible = false;
			this.addFOVButton.Click += new System.EventHandler(this.addFOVButton_Click);
			// 
			// closeButton
			// 
			this.closeButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.closeButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.closeButton.Enabled = false;
			this.closeButton.Location = new System.Drawing.Point(6, 99);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(82, 25);
			this.closeButton.TabIndex = 8;
			this.closeButton.Text = "Close";
			this.closeButton.Visible = false;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// selectAlternativeOperationsButton
			// 
			this.selectAlternativeOperationsButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.selectAlternativeOperationsButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.selectAlternativeOperationsButton.Enabled = false;
			this.selectAlternativeOperationsButton.Location = new System.Drawing.Point(6, 37);
			this.selectAlternativeOperationsButton.Name = "selectAlternativeOperationsButton";
			this.selectAlternativeOperationsButton.Size = new System.Drawing.Size(82, 25);
			this.selectAlternativeOperationsButton.TabIndex = 7;
			this.selectAlternativeOperationsButton.Text = "Select Ops";
			this.selectAlternativeOperationsButton.Visible = false;
			this.selectAlternativeOperationsButton.Click += new System.EventHandler(this.selectAlternativeOperationsButton_Click);
			// 
			// applyButton
			// 
			this.applyButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.applyButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.applyButton.Enabled = false;
			this.applyButton.Location = new System.Drawing.Point(6, 6);
			this.applyButton.Name = "applyButton";
			this.applyButton.Size = new System.Drawing.Size(82, 25);
			this.applyButton.TabIndex = 6;
			this.applyButton.Text = "Apply";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
			this.tableLayoutPanel1.Controls.Add(this.mainTabControl, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.mainButtonsPanel, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(857, 481);
			this.tableLayoutPanel1.TabIndex = 8;
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.Controls.Add(this.recordCMOpsSwitch, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.label3, 0, 0);
			this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 445);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel2.Size = new System.Drawing.Size(327, 33);
			this.tableLayoutPanel2.TabIndex = 12;
			// 
			// mainTabControl
			// 
			this.mainTabControl.CanReorderTabs = false;
			this.mainTabControl.ColorScheme.TabBackground = System.Drawing.SystemColors.Control;
			this.mainTabControl.ColorScheme.TabBackground2 = System.Drawing.SystemColors.Control;
			this.mainTabControl.ColorScheme.TabItemBackgroundColorBlend.AddRange(new DevComponents.DotNetBar.BackgroundColorBlend[] {
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(217)))), ((int)(((byte)(231)))), ((int)(((byte)(249))))), 0F),
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(182)))), ((int)(((byte)(210)))), ((int)(((byte)(245))))), 0.45F),
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(125)))), ((int)(((byte)(170)))), ((int)(((byte)(230))))), 0.45F),
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(231)))), ((int)(((byte)(250))))), 1F)});
			this.mainTabControl.ColorScheme.TabItemHotBackgroundColorBlend.AddRange(new DevComponents.DotNetBar.BackgroundColorBlend[] {
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(218)))), ((int)(((byte)(232)))), ((int)(((byte)(250))))), 0F),
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(217)))), ((int)(((byte)(246))))), 0.45F),
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(203)))), ((int)(((byte)(223)))), ((int)(((byte)(248))))), 0.45F),
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(247)))), ((int)(((byte)(253))))), 1F)});
			this.mainTabControl.ColorScheme.TabItemSelectedBackground = System.Drawing.SystemColors.Control;
			this.mainTabControl.ColorScheme.TabItemSelectedBackground2 = System.Drawing.SystemColors.Control;
			this.mainTabControl.ColorScheme.TabItemSelectedBackgroundColorBlend.AddRange(new DevComponents.DotNetBar.BackgroundColorBlend[] {
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255))))), 0F),
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(232)))), ((int)(((byte)(255))))), 0.45F),
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(203)))), ((int)(((byte)(223)))), ((int)(((byte)(248))))), 0.45F),
            new DevComponents.DotNetBar.BackgroundColorBlend(System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(244)))), ((int)(((byte)(253))))), 1F)});
			this.mainTabControl.ColorScheme.TabPanelBackground = System.Drawing.SystemColors.Control;
			this.mainTabControl.Controls.Add(this.operationsTabPanel);
			this.mainTabControl.Controls.Add(this.configurationTabPanel);
			this.mainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainTabControl.Location = new System.Drawing.Point(3, 3);
			this.mainTabControl.Name = "mainTabControl";
			this.mainTabControl.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.mainTabControl.SelectedTabIndex = 0;
            this.mainTabControl.SelectedTabName = "operationsTab";
            this.mainTabControl.Size = new System.Drawing.Size(751, 475);
			this.mainTabControl.Style = DevComponents.DotNetBar.eTabStripStyle.VS2010;
			this.mainTabControl.TabIndex = 7;
			this.mainTabControl.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
			this.mainTabControl.Tabs.Add(this.operationsTab);
			this.mainTabControl.Tabs.Add(this.configurationsTab);
			this.mainTabControl.Text = "operations";
			// 
			// operationsTabPanel
			// 
			this.operationsTabPanel.CanvasColor = System.Drawing.SystemColors.Control;
			this.operationsTabPanel.Controls.Add(this.operationListsPanel);
			this.operationsTabPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.operationsTabPanel.Location = new System.Drawing.Point(0, 3);
			this.operationsTabPanel.Name = "operationsTabPanel";
			this.operationsTabPanel.Padding = new System.Windows.Forms.Padding(1);
			this.operationsTabPanel.Size = new System.Drawing.Size(751, 472);
			this.operationsTabPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
			this.operationsTabPanel.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(188)))), ((int)(((byte)(227)))));
			this.operationsTabPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.operationsTabPanel.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(146)))), ((int)(((byte)(165)))), ((int)(((byte)(199)))));
			this.operationsTabPanel.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right) 
            | DevComponents.DotNetBar.eBorderSide.Bottom)));
			this.operationsTabPanel.Style.GradientAngle = 90;
			this.operationsTabPanel.TabIndex = 1;
			this.operationsTabPanel.TabItem = this.operationsTab;
			// 
			// operationListsPanel
			// 
			this.operationListsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.operationListsPanel.ColumnCount = 3;
			this.operationListsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.operationListsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.operationListsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.operationListsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.operationListsPanel.Controls.Add(this.altOpsList, 2, 0);
			this.operationListsPanel.Controls.Add(this.opsList, 0, 0);
			this.operationListsPanel.Controls.Add(this.replaceWithAlternateButton, 1, 0);
			this.operationListsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.operationListsPanel.Location = new System.Drawing.Point(1, 1);
			this.operationListsPanel.Name = "operationListsPanel";
			this.operationListsPanel.RowCount = 1;
			this.operationListsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.operationListsPanel.Size = new System.Drawing.Size(749, 470);
			this.operationListsPanel.TabIndex = 4;
			// 
			// altOpsList
			// 
			this.altOpsList.AllowDrop = true;
			this.altOpsList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.altOpsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader6});
			this.altOpsList.ContextMenuStrip = this.alternativeOperationsContextMenu;
			this.altOpsList.FullRowSelect = true;
			this.altOpsList.GridLines = true;
			this.altOpsList.Location = new System.Drawing.Point(429, 3);
			this.altOpsList.Name = "altOpsList";
			this.altOpsList.Size = new System.Drawing.Size(317, 464);
			this.altOpsList.TabIndex = 2;
			this.altOpsList.UseCompatibleStateImageBehavior = false;
			this.altOpsList.View = System.Windows.Forms.View.Details;
			this.altOpsList.SelectedIndexChanged += new System.EventHandler(this.opsList_SelectedIndexChanged);
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Alternative Operations";
			this.columnHeader6.Width = 3000;
			// 
			// opsList
			// 
			this.opsList.AllowColumnReorder = true;
			this.opsList.AllowDrop = true;
			this.opsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
			this.opsList.ContextMenuStrip = this.opsListContextMenu;
			this.opsList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.opsList.FullRowSelect = true;
			this.opsList.GridLines = true;
			this.opsList.Location = new System.Drawing.Point(3, 3);
			this.opsList.Name = "opsList";
			this.opsList.Size = new System.Drawing.Size(316, 464);
			this.opsList.TabIndex = 0;
			this.opsList.UseCompatibleStateImageBehavior = false;
			this.opsList.View = System.Windows.Forms.View.Details;
			this.opsList.ItemDragged += new System.EventHandler(this.opsList_ItemDragged);
			this.opsList.SelectedIndexChanged += new System.EventHandler(this.opsList_SelectedIndexChanged);
			this.opsList.Click += new System.EventHandler(this.opsList_Click);
			this.opsList.DragDrop += new System.Windows.Forms.DragEventHandler(this.opsList_DragDrop);
			this.opsList.DoubleClick += new System.EventHandler(this.opsList_DoubleClick);
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "#";
			this.columnHeader2.Width = 20;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Operation";
			this.columnHeader3.Width = 300;
			// 
			// replaceWithAlternateButton
			// 
			this.replaceWithAlternateButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.replaceWithAlternateButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.replaceWithAlternateButton.Enabled = false;
			this.replaceWithAlternateButton.Location = new System.Drawing.Point(325, 267);
			this.replaceWithAlternateButton.Margin = new System.Windows.Forms.Padding(3, 90, 3, 3);
			this.replaceWithAlternateButton.Name = "replaceWithAlternateButton";
			this.replaceWithAlternateButton.Size = new System.Drawing.Size(98, 22);
			this.replaceWithAlternateButton.TabIndex = 4;
			this.replaceWithAlternateButton.Text = "<<";
			this.replaceWithAlternateButton.Click += new System.EventHandler(this.replaceWithAlternateButton_Click);
			// 
			// operationsTab
			// 
			this.operationsTab.AttachedControl = this.operationsTabPanel;
			this.operationsTab.Name = "operationsTab";
			this.operationsTab.Text = "Operations";
			// 
			// configurationTabPanel
			// 
			this.configurationTabPanel.AutoScroll = true;
			this.configurationTabPanel.Controls.Add(this.panel1);
			this.configurationTabPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.configurationTabPanel.Location = new System.Drawing.Point(0, 3);
			this.configurationTabPanel.Name = "configurationTabPanel";
			this.configurationTabPanel.Padding = new System.Windows.Forms.Padding(1);
			this.configurationTabPanel.Size = new System.Drawing.Size(751, 472);
			this.configurationTabPanel.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.configurationTabPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
			this.configurationTabPanel.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(188)))), ((int)(((byte)(227)))));
			this.configurationTabPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.configurationTabPanel.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(146)))), ((int)(((byte)(165)))), ((int)(((byte)(199)))));
			this.configurationTabPanel.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right) 
            | DevComponents.DotNetBar.eBorderSide.Bottom)));
			this.configurationTabPanel.Style.GradientAngle = 90;
			this.configurationTabPanel.TabIndex = 2;
            this.configurationTabPanel.TabItem = this.configurationsTab;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.singleFrameCheckBox);
            this.panel1.Controls.Add(this.cbSaveTeachingImage);
            this.panel1.Controls.Add(this.offsetValue);
            this.panel1.Controls.Add(this.offsetBase);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(749, 470);
            this.panel1.TabIndex = 4;
            // 
            // singleFrameCheckBox
            // 
            this.singleFrameCheckBox.AutoSize = true;
            this.singleFrameCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.singleFrameCheckBox.Location = new System.Drawing.Point(13, 13);
            this.singleFrameCheckBox.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.singleFrameCheckBox.Name = "singleFrameCheckBox";
            this.singleFrameCheckBox.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.singleFrameCheckBox.Size = new System.Drawing.Size(147, 20);
            this.singleFrameCheckBox.TabIndex = 0;
            this.singleFrameCheckBox.Text = "Create fixed frame output:";
            this.singleFrameCheckBox.UseVisualStyleBackColor = false;
            this.singleFrameCheckBox.CheckedChanged += new System.EventHandler(this.recipeParameterChanged);
            // 
            // cbSaveTeachingImage
            // 
            this.cbSaveTeachingImage.AutoSize = true;
            this.cbSaveTeachingImage.BackColor = System.Drawing.Color.Transparent;
            this.cbSaveTeachingImage.Enabled = false;
            this.cbSaveTeachingImage.Location = new System.Drawing.Point(13, 47);
            this.cbSaveTeachingImage.Name = "cbSaveTeachingImage";
            this.cbSaveTeachingImage.Size = new System.Drawing.Size(131, 17);
            this.cbSaveTeachingImage.TabIndex = 3;
            this.cbSaveTeachingImage.Text = "Save Teaching Image";
            this.cbSaveTeachingImage.UseVisualStyleBackColor = false;
            this.cbSaveTeachingImage.Visible = false;
            this.cbSaveTeachingImage.CheckedChanged += new System.EventHandler(this.recipeParameterChanged);
            // 
            // offsetValue
            // 
            this.offsetValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.offsetValue.ContextMenuStrip = this.opsListContextMenu;
            this.offsetValue.Location = new System.Drawing.Point(173, 14);
            this.offsetValue.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.offsetValue.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.offsetValue.Minimum = new decimal(new int[] {
            -2147483648,
            0,
            0,
            -2147483648});
            this.offsetValue.Name = "offsetValue";
            this.offsetValue.Size = new System.Drawing.Size(38, 20);
            this.offsetValue.TabIndex = 1;
            this.offsetValue.ValueChanged += new System.EventHandler(this.recipeParameterChanged);
            // 
            // offsetBase
            // 
            this.offsetBase.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.offsetBase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.offsetBase.Items.AddRange(new object[] {
            "first",
            "last"});
            this.offsetBase.Location = new System.Drawing.Point(278, 14);
            this.offsetBase.Name = "offsetBase";
            this.offsetBase.Size = new System.Drawing.Size(60, 21);
            this.offsetBase.TabIndex = 2;
            this.offsetBase.SelectedIndexChanged += new System.EventHandler(this.recipeParameterChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(214, 14);
            this.label1.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.label1.Size = new System.Drawing.Size(61, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "frames from";
			// 
			// recordCMOpsSwitch
			// 
			this.recordCMOpsSwitch.Dock = System.Windows.Forms.DockStyle.Left;
			this.recordCMOpsSwitch.BackColor = System.Drawing.Color.Transparent;
			this.recordCMOpsSwitch.Image = global::ValbeVio.SVEnhancement.Properties.Resources.OnSwitch;
			this.recordCMOpsSwitch.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.recordCMOpsSwitch.Location = new System.Drawing.Point(6, 452);
			this.recordCMOpsSwitch.Name = "label2";
			this.recordCMOpsSwitch.Size = new System.Drawing.Size(82, 26);
			this.recordCMOpsSwitch.TabIndex = 10;
			this.recordCMOpsSwitch.Click += new System.EventHandler(this.label2_Click);
			this.recordCMOpsSwitch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.recordCMOpsSwitch.Tag = System.Boolean.TrueString;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Dock = System.Windows.Forms.DockStyle.Left;
			this.label3.Location = new System.Drawing.Point(3, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(171, 33);
			this.label3.TabIndex = 1;
			this.label3.Text = "Record channel/mask operations: ";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// configurationsTab
			// 
			this.configurationsTab.AttachedControl = this.configurationTabPanel;
			this.configurationsTab.Name = "configurationsTab";
			this.configurationsTab.Text = "Configuration";
			// 
			// EnhancementOpsPanel
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.panelEx1);
			this.Name = "EnhancementOpsPanel";
			this.Size = new System.Drawing.Size(857, 481);
			this.ParentChanged += new System.EventHandler(this.EnhancementOpsPanel_ParentChanged);
			this.opsListContextMenu.ResumeLayout(false);
			this.alternativeOperationsContextMenu.ResumeLayout(false);
			this.mainButtonsPanel.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).EndInit();
			this.mainTabControl.ResumeLayout(false);
			this.operationsTabPanel.ResumeLayout(false);
			this.operationListsPanel.ResumeLayout(false);
			this.configurationTabPanel.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.offsetValue)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
		/// <summary>
		/// Created and wired here but never added to a parent here; initialize adds the delete,
		/// edit and save buttons to the button column, and ShowParameterizeButton adds
		/// parameterizeButton.
		/// </summary>
		DevComponents.DotNetBar.ButtonX insertButton;
		DevComponents.DotNetBar.ButtonX parameterizeButton;

        DevComponents.DotNetBar.ButtonX deleteButton;
        DevComponents.DotNetBar.ButtonX editButton;
        DevComponents.DotNetBar.ButtonX saveButton;

		System.Windows.Forms.Panel panelEx1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		public System.Windows.Forms.ComboBox offsetBase;
		public System.Windows.Forms.NumericUpDown offsetValue;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Its Tag holds the bool string read by RecordCMOps, and clicking it toggles that state.
		/// </summary>
		private System.Windows.Forms.Label recordCMOpsSwitch;
		private System.Windows.Forms.Label label3;
		public System.Windows.Forms.CheckBox singleFrameCheckBox;
		public System.Windows.Forms.CheckBox cbSaveTeachingImage;
		/// <summary>
		/// The ListView that displays the alternative operations.
		/// </summary>
		public ValbeVio.MainGUI.Controls.DragDropableListView altOpsList;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ContextMenuStrip alternativeOperationsContextMenu;
		private System.Windows.Forms.ToolStripMenuItem deleteAlternativeOpButton;
		private System.Windows.Forms.ContextMenuStrip opsListContextMenu;
		private System.Windows.Forms.ToolStripMenuItem deletePrimaryOperationButton;
		private System.Windows.Forms.ToolStripMenuItem editPrimaryOpButton;
		private System.Windows.Forms.ToolStripMenuItem parameterizePrimaryOpButton;
		private System.Windows.Forms.ToolStripMenuItem saveSelectedPrimaryOpsButton;
		private System.Windows.Forms.TableLayoutPanel operationListsPanel;
		private DevComponents.DotNetBar.ButtonX replaceWithAlternateButton;
		private System.Windows.Forms.TableLayoutPanel mainButtonsPanel;
		private DevComponents.DotNetBar.ButtonX addFOVButton;
		private DevComponents.DotNetBar.ButtonX closeButton;
		private DevComponents.DotNetBar.ButtonX selectAlternativeOperationsButton;
		private DevComponents.DotNetBar.ButtonX applyButton;
		private TabControlEx mainTabControl;
		private DevComponents.DotNetBar.TabControlPanel operationsTabPanel;
		private DevComponents.DotNetBar.TabItem operationsTab;
		private DevComponents.DotNetBar.TabControlPanel configurationTabPanel;
		private DevComponents.DotNetBar.TabItem configurationsTab;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		/// <summary>
		/// Each row's Tag holds the operation object, and the list view is used as the store for
		/// the recipe being edited.
		/// </summary>
		public DragDropableListView opsList;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripMenuItem applySelectedOpsButton;
    }
}
