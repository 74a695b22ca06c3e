namespace ValbeVio.CyriRex.Controls
{
	partial class FuzzyLogicPanel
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
			if (disposing && (components != null))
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle13 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle14 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle15 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle16 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle17 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle18 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle19 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle20 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle21 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle22 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle23 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle24 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle25 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle26 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle27 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle28 = new System.Windows.Forms.DataGridViewCellStyle();
            this.fuzzyLogicTabControl = new DevComponents.DotNetBar.TabControl();
            this.fuzzyMembershipsTabControlPanel = new DevComponents.DotNetBar.TabControlPanel();
            this.fuzzyMembershipDataGridView = new System.Windows.Forms.DataGridView();
            this.featureName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.membership1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lowerLimitFlag1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.lowerLimitExtend1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lowerLimit1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.upperLimitFlag1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.upperLimit1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.upperLimitExtend1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.membershipName2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lowerLimitFlag2 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.lowerLimitExtend2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lowerLimit2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.upperLimitFlag2 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.upperLimit2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.upperLimitExtend2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.membershipName3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lowerLimitFlag3 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.lowerLimitExtend3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lowerLimit3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.upperLimitFlag3 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.upperLimit3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.upperLimitExtend3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fuzzyMembershipsTabItem = new DevComponents.DotNetBar.TabItem(this.components);
            this.fuzzyRulesTabControlPanel = new DevComponents.DotNetBar.TabControlPanel();
            this.fuzzyRuleDataGridView = new System.Windows.Forms.DataGridView();
            this.fuzzyRulesTabItem = new DevComponents.DotNetBar.TabItem(this.components);
            this.saveButton = new DevComponents.DotNetBar.PanelEx();
            this.cancelButton = new DevComponents.DotNetBar.PanelEx();
            this.panel1 = new System.Windows.Forms.Panel();
            this.colorImageRadioButton = new System.Windows.Forms.RadioButton();
            this.grayscaleRadioButton = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.fuzzyLogicTabControl)).BeginInit();
            this.fuzzyLogicTabControl.SuspendLayout();
            this.fuzzyMembershipsTabControlPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fuzzyMembershipDataGridView)).BeginInit();
            this.fuzzyRulesTabControlPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fuzzyRuleDataGridView)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // fuzzyLogicTabControl
            // 
            this.fuzzyLogicTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fuzzyLogicTabControl.CanReorderTabs = true;
            this.fuzzyLogicTabControl.Controls.Add(this.fuzzyMembershipsTabControlPanel);
            this.fuzzyLogicTabControl.Controls.Add(this.fuzzyRulesTabControlPanel);
            this.fuzzyLogicTabControl.Location = new System.Drawing.Point(0, 0);
            this.fuzzyLogicTabControl.Name = "fuzzyLogicTabControl";
            this.fuzzyLogicTabControl.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.fuzzyLogicTabControl.SelectedTabIndex = 0;
            this.fuzzyLogicTabControl.Size = new System.Drawing.Size(601, 209);
            this.fuzzyLogicTabControl.Style = DevComponents.DotNetBar.eTabStripStyle.VisualStudio2005Dock;
            this.fuzzyLogicTabControl.TabIndex = 0;
            this.fuzzyLogicTabControl.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
            this.fuzzyLogicTabControl.Tabs.Add(this.fuzzyMembershipsTabItem);
            this.fuzzyLogicTabControl.Tabs.Add(this.fuzzyRulesTabItem);
            // 
            // fuzzyMembershipsTabControlPanel
            // 
            this.fuzzyMembershipsTabControlPanel.Controls.Add(this.fuzzyMembershipDataGridView);
            this.fuzzyMembershipsTabControlPanel.Controls.Add(this.panel1);
            this.fuzzyMembershipsTabControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fuzzyMembershipsTabControlPanel.Location = new System.Drawing.Point(0, 26);
            this.fuzzyMembershipsTabControlPanel.Name = "fuzzyMembershipsTabControlPanel";
            this.fuzzyMembershipsTabControlPanel.Padding = new System.Windows.Forms.Padding(1);
            this.fuzzyMembershipsTabControlPanel.Size = new System.Drawing.Size(601, 183);
            this.fuzzyMembershipsTabControlPanel.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(240)))));
            this.fuzzyMembershipsTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.fuzzyMembershipsTabControlPanel.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
            this.fuzzyMembershipsTabControlPanel.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right) 
            | DevComponents.DotNetBar.eBorderSide.Bottom)));
            this.fuzzyMembershipsTabControlPanel.Style.GradientAngle = 90;
            this.fuzzyMembershipsTabControlPanel.TabIndex = 1;
            this.fuzzyMembershipsTabControlPanel.TabItem = this.fuzzyMembershipsTabItem;
            this.fuzzyMembershipsTabControlPanel.Text = "Features";
            // 
            // fuzzyMembershipDataGridView
            // 
            this.fuzzyMembershipDataGridView.AllowUserToAddRows = false;
            this.fuzzyMembershipDataGridView.AllowUserToDeleteRows = false;
            this.fuzzyMembershipDataGridView.AllowUserToResizeColumns = false;
            this.fuzzyMembershipDataGridView.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.fuzzyMembershipDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.fuzzyMembershipDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.fuzzyMembershipDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.featureName,
            this.membership1,
            this.lowerLimitFlag1,
            this.lowerLimitExtend1,
            this.lowerLimit1,
            this.upperLimitFlag1,
            this.upperLimit1,
            this.upperLimitExtend1,
            this.membershipName2,
            this.lowerLimitFlag2,
            this.lowerLimitExtend2,
            this.lowerLimit2,
            this.upperLimitFlag2,
            this.upperLimit2,
            this.upperLimitExtend2,
            this.membershipName3,
            this.lowerLimitFlag3,
            this.lowerLimitExtend3,
            this.lowerLimit3,
            this.upperLimitFlag3,
            this.upperLimit3,
            this.upperLimitExtend3});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.fuzzyMembershipDataGridView.DefaultCellStyle = dataGridViewCellStyle2;
            this.fuzzyMembershipDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fuzzyMembershipDataGridView.Location = new System.Drawing.Point(1, 25);
            this.fuzzyMembershipDataGridView.MultiSelect = false;
            this.fuzzyMembershipDataGridView.Name = "fuzzyMembershipDataGridView";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.fuzzyMembershipDataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.fuzzyMembershipDataGridView.RowHeadersWidth = 30;
            this.fuzzyMembershipDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.fuzzyMembershipDataGridView.Size = new System.Drawing.Size(599, 157);
            this.fuzzyMembershipDataGridView.TabIndex = 4;
            this.fuzzyMembershipDataGridView.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.fuzzyMembershipDataGridView_CellBeginEdit);
            this.fuzzyMembershipDataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.fuzzyMembershipDataGridView_CellEndEdit);
            // 
            // featureName
            // 
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.White;
            this.featureName.DefaultCellStyle = dataGridViewCellStyle4;
            this.featureName.HeaderText = "Feature Name";
            this.featureName.Name = "featureName";
            this.featureName.ReadOnly = true;
            this.featureName.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.featureName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.featureName.Width = 120;
            // 
            // membership1
            // 
            dataGridViewCellStyle5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.membership1.DefaultCellStyle = dataGridViewCellStyle5;
            this.membership1.HeaderText = "Membership (1)";
            this.membership1.Name = "membership1";
            this.membership1.ReadOnly = true;
            this.membership1.Width = 120;
            // 
            // lowerLimitFlag1
            // 
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle6.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            dataGridViewCellStyle6.NullValue = false;
            this.lowerLimitFlag1.DefaultCellStyle = dataGridViewCellStyle6;
            this.lowerLimitFlag1.HeaderText = "(1)";
            this.lowerLimitFlag1.Name = "lowerLimitFlag1";
            this.lowerLimitFlag1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.lowerLimitFlag1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.lowerLimitFlag1.Width = 30;
            // 
            // lowerLimitExtend1
            // 
            dataGridViewCellStyle7.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.lowerLimitExtend1.DefaultCellStyle = dataGridViewCellStyle7;
            this.lowerLimitExtend1.HeaderText = ">= Extend (1)";
            this.lowerLimitExtend1.Name = "lowerLimitExtend1";
            this.lowerLimitExtend1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.lowerLimitExtend1.Width = 120;
            // 
            // lowerLimit1
            // 
            dataGridViewCellStyle8.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.lowerLimit1.DefaultCellStyle = dataGridViewCellStyle8;
            this.lowerLimit1.HeaderText = ">= Lower Limit (1)";
            this.lowerLimit1.Name = "lowerLimit1";
            this.lowerLimit1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.lowerLimit1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.lowerLimit1.Width = 120;
            // 
            // upperLimitFlag1
            // 
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle9.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            dataGridViewCellStyle9.NullValue = false;
            this.upperLimitFlag1.DefaultCellStyle = dataGridViewCellStyle9;
            this.upperLimitFlag1.HeaderText = "(1)";
            this.upperLimitFlag1.Name = "upperLimitFlag1";
            this.upperLimitFlag1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.upperLimitFlag1.Width = 30;
            // 
            // upperLimit1
            // 
            dataGridViewCellStyle10.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.upperLimit1.DefaultCellStyle = dataGridViewCellStyle10;
            this.upperLimit1.HeaderText = "<= Upper Limit (1)";
            this.upperLimit1.Name = "upperLimit1";
            this.upperLimit1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.upperLimit1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.upperLimit1.Width = 120;
            // 
            // upperLimitExtend1
            // 
            dataGridViewCellStyle11.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.upperLimitExtend1.DefaultCellStyle = dataGridViewCellStyle11;
            this.upperLimitExtend1.HeaderText = "<= Extend (1)";
            this.upperLimitExtend1.Name = "upperLimitExtend1";
            this.upperLimitExtend1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.upperLimitExtend1.Width = 120;
            // 
            // membershipName2
            // 
            dataGridViewCellStyle12.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.membershipName2.DefaultCellStyle = dataGridViewCellStyle12;
            this.membershipName2.HeaderText = "Membership (2)";
            this.membershipName2.Name = "membershipName2";
            this.membershipName2.ReadOnly = true;
            this.membershipName2.Width = 120;
            // 
            // lowerLimitFlag2
            // 
            dataGridViewCellStyle13.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle13.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            dataGridViewCellStyle13.NullValue = false;
            this.lowerLimitFlag2.DefaultCellStyle = dataGridViewCellStyle13;
            this.lowerLimitFlag2.HeaderText = "(2)";
            this.lowerLimitFlag2.Name = "lowerLimitFlag2";
            this.lowerLimitFlag2.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.lowerLimitFlag2.Width = 30;
            // 
            // lowerLimitExtend2
            // 
            dataGridViewCellStyle14.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.lowerLimitExtend2.DefaultCellStyle = dataGridViewCellStyle14;
            this.lowerLimitExtend2.HeaderText = ">= Extned (2)";
            this.lowerLimitExtend2.Name = "lowerLimitExtend2";
            this.lowerLimitExtend2.Width = 120;
            // 
            // lowerLimit2
            // 
            dataGridViewCellStyle15.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.lowerLimit2.DefaultCellStyle = dataGridViewCellStyle15;
            this.lowerLimit2.HeaderText = ">= Lower Limit (2)";
            this.lowerLimit2.Name = "lowerLimit2";
            this.lowerLimit2.Width = 120;
            // 
            // upperLimitFlag2
            // 
            dataGridViewCellStyle16.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle16.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            dataGridViewCellStyle16.NullValue = false;
            this.upperLimitFlag2.DefaultCellStyle = dataGridViewCellStyle16;
            this.upperLimitFlag2.HeaderText = "(2)";
            this.upperLimitFlag2.Name = "upperLimitFlag2";
            this.upperLimitFlag2.Width = 30;
            // 
            // upperLimit2
            // 
            dataGridViewCellStyle17.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.upperLimit2.DefaultCellStyle = dataGridViewCellStyle17;
            this.upperLimit2.HeaderText = "<= Upper Limit (2)";
            this.upperLimit2.Name = "upperLimit2";
            this.upperLimit2.Width = 120;
            // 
            // upperLimitExtend2
            // 
            dataGridViewCellStyle18.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.upperLimitExtend2.DefaultCellStyle = dataGridViewCellStyle18;
            this.upperLimitExtend2.HeaderText = "<= Extend (2)";
            this.upperLimitExtend2.Name = "upperLimitExtend2";
            this.upperLimitExtend2.Width = 120;
            // 
            // membershipName3
            // 
            dataGridViewCellStyle19.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.membershipName3.DefaultCellStyle = dataGridViewCellStyle19;
            this.membershipName3.HeaderText = "Membership (3)";
            this.membershipName3.Name = "membershipName3";
            this.membershipName3.ReadOnly = true;
            this.membershipName3.Width = 120;
            // 
            // lowerLimitFlag3
            // 
            dataGridViewCellStyle20.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle20.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            dataGridViewCellStyle20.NullValue = false;
            this.lowerLimitFlag3.DefaultCellStyle = dataGridViewCellStyle20;
            this.lowerLimitFlag3.HeaderText = "(3)";
            this.lowerLimitFlag3.Name = "lowerLimitFlag3";
            this.lowerLimitFlag3.Width = 30;
            // 
            // lowerLimitExtend3
            // 
            dataGridViewCellStyle21.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.lowerLimitExtend3.DefaultCellStyle = dataGridViewCellStyle21;
            this.lowerLimitExtend3.HeaderText = ">= Extend (3)";
            this.lowerLimitExtend3.Name = "lowerLimitExtend3";
            this.lowerLimitExtend3.Width = 120;
            // 
            // lowerLimit3
            // 
            dataGridViewCellStyle22.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.lowerLimit3.DefaultCellStyle = dataGridViewCellStyle22;
            this.lowerLimit3.HeaderText = ">= Lower Limit (3)";
            this.lowerLimit3.Name = "lowerLimit3";
            this.lowerLimit3.Width = 120;
            // 
            // upperLimitFlag3
            // 
            dataGridViewCellStyle23.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle23.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            dataGridViewCellStyle23.NullValue = false;
            this.upperLimitFlag3.DefaultCellStyle = dataGridViewCellStyle23;
            this.upperLimitFlag3.HeaderText = "(3)";
            this.upperLimitFlag3.Name = "upperLimitFlag3";
            this.upperLimitFlag3.Width = 30;
            // 
            // upperLimit3
            // 
            dataGridViewCellStyle24.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.upperLimit3.DefaultCellStyle = dataGridViewCellStyle24;
            this.upperLimit3.HeaderText = "<= Upper Limit (3)";
            this.upperLimit3.Name = "upperLimit3";
            this.upperLimit3.Width = 120;
            // 
            // upperLimitExtend3
            // 
            dataGridViewCellStyle25.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.upperLimitExtend3.DefaultCellStyle = dataGridViewCellStyle25;
            this.upperLimitExtend3.HeaderText = "<= Extend (3)";
            this.upperLimitExtend3.Name = "upperLimitExtend3";
            this.upperLimitExtend3.Width = 120;
            // 
            // fuzzyMembershipsTabItem
            // 
            this.fuzzyMembershipsTabItem.AttachedControl = this.fuzzyMembershipsTabControlPanel;
            this.fuzzyMembershipsTabItem.Name = "fuzzyMembershipsTabItem";
            this.fuzzyMembershipsTabItem.Text = "Fuzzy Memberships";
            // 
            // fuzzyRulesTabControlPanel
            // 
            this.fuzzyRulesTabControlPanel.Controls.Add(this.fuzzyRuleDataGridView);
            this.fuzzyRulesTabControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fuzzyRulesTabControlPanel.Location = new System.Drawing.Point(0, 26);
            this.fuzzyRulesTabControlPanel.Name = "fuzzyRulesTabControlPanel";
            this.fuzzyRulesTabControlPanel.Padding = new System.Windows.Forms.Padding(1);
            this.fuzzyRulesTabControlPanel.Size = new System.Drawing.Size(601, 183);
            this.fuzzyRulesTabControlPanel.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(240)))));
            this.fuzzyRulesTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.fuzzyRulesTabControlPanel.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
            this.fuzzyRulesTabControlPanel.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right) 
            | DevComponents.DotNetBar.eBorderSide.Bottom)));
            this.fuzzyRulesTabControlPanel.Style.GradientAngle = 90;
            this.fuzzyRulesTabControlPanel.TabIndex = 2;
            this.fuzzyRulesTabControlPanel.TabItem = this.fuzzyRulesTabItem;
            // 
            // fuzzyRuleDataGridView
            // 
            this.fuzzyRuleDataGridView.AllowUserToAddRows = false;
            this.fuzzyRuleDataGridView.AllowUserToDeleteRows = false;
            this.fuzzyRuleDataGridView.AllowUserToResizeColumns = false;
            this.fuzzyRuleDataGridView.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle26.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle26.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle26.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle26.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle26.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle26.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle26.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.fuzzyRuleDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle26;
            this.fuzzyRuleDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle27.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle27.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle27.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle27.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle27.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle27.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle27.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.fuzzyRuleDataGridView.DefaultCellStyle = dataGridViewCellStyle27;
            this.fuzzyRuleDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fuzzyRuleDataGridView.Location = new System.Drawing.Point(1, 1);
            this.fuzzyRuleDataGridView.MultiSelect = false;
            this.fuzzyRuleDataGridView.Name = "fuzzyRuleDataGridView";
            dataGridViewCellStyle28.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle28.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle28.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle28.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle28.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle28.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle28.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.fuzzyRuleDataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle28;
            this.fuzzyRuleDataGridView.RowHeadersWidth = 30;
            this.fuzzyRuleDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.fuzzyRuleDataGridView.Size = new System.Drawing.Size(599, 181);
            this.fuzzyRuleDataGridView.TabIndex = 4;
            this.fuzzyRuleDataGridView.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.fuzzyRuleDataGridView_CellBeginEdit);
            this.fuzzyRuleDataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.fuzzyRuleDataGridView_CellEndEdit);
            // 
            // fuzzyRulesTabItem
            // 
            this.fuzzyRulesTabItem.AttachedControl = this.fuzzyRulesTabControlPanel;
            this.fuzzyRulesTabItem.Name = "fuzzyRulesTabItem";
            this.fuzzyRulesTabItem.Text = "Fuzzy Rules";
            // 
            // saveButton
            // 
            this.saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.saveButton.CanvasColor = System.Drawing.SystemColors.Control;
            this.saveButton.Location = new System.Drawing.Point(163, 214);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(56, 24);
            this.saveButton.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.saveButton.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.saveButton.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.saveButton.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.saveButton.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.saveButton.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.saveButton.Style.GradientAngle = 90;
            this.saveButton.StyleMouseDown.Alignment = System.Drawing.StringAlignment.Center;
            this.saveButton.StyleMouseDown.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground;
            this.saveButton.StyleMouseDown.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
            this.saveButton.StyleMouseDown.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBorder;
            this.saveButton.StyleMouseDown.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedText;
            this.saveButton.StyleMouseOver.Alignment = System.Drawing.StringAlignment.Center;
            this.saveButton.StyleMouseOver.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBackground;
            this.saveButton.StyleMouseOver.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBackground2;
            this.saveButton.StyleMouseOver.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBorder;
            this.saveButton.StyleMouseOver.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotText;
            this.saveButton.TabIndex = 2;
            this.saveButton.Text = "Save";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.CanvasColor = System.Drawing.SystemColors.Control;
            this.cancelButton.Location = new System.Drawing.Point(229, 214);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(56, 24);
            this.cancelButton.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.cancelButton.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.cancelButton.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.cancelButton.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.cancelButton.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.cancelButton.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.cancelButton.Style.GradientAngle = 90;
            this.cancelButton.StyleMouseDown.Alignment = System.Drawing.StringAlignment.Center;
            this.cancelButton.StyleMouseDown.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground;
            this.cancelButton.StyleMouseDown.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
            this.cancelButton.StyleMouseDown.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBorder;
            this.cancelButton.StyleMouseDown.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedText;
            this.cancelButton.StyleMouseOver.Alignment = System.Drawing.StringAlignment.Center;
            this.cancelButton.StyleMouseOver.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBackground;
            this.cancelButton.StyleMouseOver.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBackground2;
            this.cancelButton.StyleMouseOver.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBorder;
            this.cancelButton.StyleMouseOver.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotText;
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Revert";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.grayscaleRadioButton);
            this.panel1.Controls.Add(this.colorImageRadioButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(599, 24);
            this.panel1.TabIndex = 5;
            // 
            // colorImageRadioButton
            // 
            this.colorImageRadioButton.AutoSize = true;
            this.colorImageRadioButton.Checked = true;
            this.colorImageRadioButton.Location = new System.Drawing.Point(3, 3);
            this.colorImageRadioButton.Name = "colorImageRadioButton";
            this.colorImageRadioButton.Size = new System.Drawing.Size(81, 17);
            this.colorImageRadioButton.TabIndex = 1;
            this.colorImageRadioButton.TabStop = true;
            this.colorImageRadioButton.Text = "Color Image";
            this.colorImageRadioButton.UseVisualStyleBackColor = true;
            this.colorImageRadioButton.CheckedChanged += new System.EventHandler(this.colorImageRadioButton_CheckedChanged);
            // 
            // grayscaleRadioButton
            // 
            this.grayscaleRadioButton.AutoSize = true;
            this.grayscaleRadioButton.Location = new System.Drawing.Point(94, 3);
            this.grayscaleRadioButton.Name = "grayscaleRadioButton";
            this.grayscaleRadioButton.Size = new System.Drawing.Size(104, 17);
            this.grayscaleRadioButton.TabIndex = 2;
            this.grayscaleRadioButton.Text = "Grayscale Image";
            this.grayscaleRadioButton.UseVisualStyleBackColor = true;
            this.grayscaleRadioButton.CheckedChanged += new System.EventHandler(this.grayscaleRadioButton_CheckedChanged);
            // 
            // FuzzyLogicPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.fuzzyLogicTabControl);
            this.Name = "FuzzyLogicPanel";
            this.Size = new System.Drawing.Size(604, 245);
            ((System.ComponentModel.ISupportInitialize)(this.fuzzyLogicTabControl)).EndInit();
            this.fuzzyLogicTabControl.ResumeLayout(false);
            this.fuzzyMembershipsTabControlPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fuzzyMembershipDataGridView)).EndInit();
            this.fuzzyRulesTabControlPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fuzzyRuleDataGridView)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

		private DevComponents.DotNetBar.TabControl fuzzyLogicTabControl;
		private DevComponents.DotNetBar.TabControlPanel fuzzyMembershipsTabControlPanel;
		private DevComponents.DotNetBar.TabItem fuzzyMembershipsTabItem;
		private DevComponents.DotNetBar.TabControlPanel fuzzyRulesTabControlPanel;
		private DevComponents.DotNetBar.TabItem fuzzyRulesTabItem;
		private DevComponents.DotNetBar.PanelEx saveButton;
		private DevComponents.DotNetBar.PanelEx cancelButton;
		private System.Windows.Forms.DataGridViewTextBoxColumn featureName;
		private System.Windows.Forms.DataGridViewTextBoxColumn membership1;
		private System.Windows.Forms.DataGridViewCheckBoxColumn lowerLimitFlag1;
		private System.Windows.Forms.DataGridViewTextBoxColumn lowerLimitExtend1;
		private System.Windows.Forms.DataGridViewTextBoxColumn lowerLimit1;
		private System.Windows.Forms.DataGridViewCheckBoxColumn upperLimitFlag1;
		private System.Windows.Forms.DataGridViewTextBoxColumn upperLimit1;
		private System.Windows.Forms.DataGridViewTextBoxColumn upperLimitExtend1;
		private System.Windows.Forms.DataGridViewTextBoxColumn membershipName2;
		private System.Windows.Forms.DataGridViewCheckBoxColumn lowerLimitFlag2;
		private System.Windows.Forms.DataGridViewTextBoxColumn lowerLimitExtend2;
		private System.Windows.Forms.DataGridViewTextBoxColumn lowerLimit2;
		private System.Windows.Forms.DataGridViewCheckBoxColumn upperLimitFlag2;
		private System.Windows.Forms.DataGridViewTextBoxColumn upperLimit2;
		private System.Windows.Forms.DataGridViewTextBoxColumn upperLimitExtend2;
		private System.Windows.Forms.DataGridViewTextBoxColumn membershipName3;
		private System.Windows.Forms.DataGridViewCheckBoxColumn lowerLimitFlag3;
		private System.Windows.Forms.DataGridViewTextBoxColumn lowerLimitExtend3;
		private System.Windows.Forms.DataGridViewTextBoxColumn lowerLimit3;
		private System.Windows.Forms.DataGridViewCheckBoxColumn upperLimitFlag3;
		private System.Windows.Forms.DataGridViewTextBoxColumn upperLimit3;
		private System.Windows.Forms.DataGridViewTextBoxColumn upperLimitExtend3;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton grayscaleRadioButton;
		private System.Windows.Forms.RadioButton colorImageRadioButton;
   }
}
