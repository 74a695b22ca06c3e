/*
 * Shows the samples that reach one tree node as a parallel coordinate plot. There is one X
 * position per tree level, from the root split down, and each sample is a line through its
 * normalized (z-score) value of that level's split feature. InitializeDataSource must run first to
 * store the data set and label colours. InitializeData then builds the sample grid, the label
 * filter, the per-level mean and deviation, density histograms over the whole training table, the
 * rule grid and the chart series, in that order. Node position i links sampleIndexArray[i],
 * sampleLabel[i], featureMatrix row i, lineSeries[i] and the grid's Index column. Clicks and grid
 * moves all reach selectIndex, and selections are exchanged with linked views through
 * DataSelectionChanged and HandleDataSelected.
 */
#region Using directives

using System;
using System.Text;
using System.Drawing;
using System.Drawing.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

using Dundas.Charting.WinControl;
using DevComponents.DotNetBar;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Mining;
using DravoNia.Mining.RTree.Objects;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Plots;
using SVCell.CyriRex.Properties;

#endregion

namespace SVCell.CyriRex.Views 
{
	/// <summary>
	/// Parallel coordinate plot of the samples of a tree node, with feature histograms at each tree level.
	/// </summary>
	public class ParallelCoordinatePlotPanel : UserControl
	{
		#region Contants

		/// <summary>
		/// Shared logger; resizeColumnsToContent reports caught exceptions through it.
		/// </summary>
		protected static LogMessenger Msg = new LogMessenger("ParallelCoordinatePlot");
		/// <summary>
		/// Width of each level's density bar in X axis units. Bars span [level, level + 0.1], lines
		/// are flat across that span, and the Y cursor steps by the same amount.
		/// </summary>
		const double histPlotWidth = 0.1;
		const double histBinInterval = 0.1;
		/// <summary>
		/// Reciprocal of the 0.1 bin width. Multiplying a normalized value by it gives its bin
		/// offset from the centre, so 2.35 gives 23.5, truncated to 23.
		/// </summary>
		const double inverseInterval = 10;
		/// <summary>
		/// Normalized values beyond ±10 are counted as outliers instead of binned, and the plot's Y
		/// range is clamped to this before thresholds widen it.
		/// </summary>
		const double histNormalRange = 10;
		const int numPositiveBins = 100;
		const int numNegativeBins = 100;
		/// <summary>
		/// 201 bins: 100 for [-10,0), one centre bin and 100 for [0,10], each 0.1 wide in
		/// normalized units, so index 100 holds values from 0 up to 0.1.
		/// </summary>
		const int numHistBins = numPositiveBins + numNegativeBins + 1;
		/// <summary>
		/// Index of the centre bin. Non-negative values count up from here and negative values
		/// count down.
		/// </summary>
		const int numHistRange = numNegativeBins;

		#endregion Contants

		#region Private Members

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.DataGrid sampleInfoDataGrid;
		private DevComponents.DotNetBar.ExpandableSplitter middleSplitter;
		private System.Windows.Forms.DataGrid ruleDataGrid;
		private System.Windows.Forms.Panel bottomPanel;
		private System.Windows.Forms.Panel colorPanel;
		private System.Windows.Forms.ListView labelListView;
		private System.Windows.Forms.CheckBox excusiveCheckBox;
		private System.Windows.Forms.Button allButton;
		private Dundas.Charting.WinControl.Chart chart1;
		private System.Windows.Forms.Panel dataGridPanel;
		private DevComponents.DotNetBar.ExpandableSplitter dataGridsSplitter;
		private DevComponents.DotNetBar.ButtonX expandButton;

		/// <summary>
		/// Data set supplied by InitializeDataSource. It supplies label names, per-sample labels,
		/// ObjectIDs for the object explorer and sample images.
		/// </summary>
		private RTreeDataSet		dataSourceDataSet		= null;
		/// <summary>
		/// Raw split-feature values of every training row, indexed [row, level], filled by
		/// getFeatureHistogram.
		/// </summary>
		private double[,]			allSamplesFeats			= null;
		/// <summary>
		/// One row per source sample-table row. Column 1 holds the row's T-Node, and column 0 is
		/// set to 0.
		/// </summary>
		private int[,]				allSamplesInfo			= null;
		/// <summary>
		/// Count of all rows in the sample table, not just this node's.
		/// </summary>
		private int					totalNumSamples			= 0;

		/// <summary>
		/// Raw split-feature values of this node's samples, indexed [node position, level].
		/// Right-click selection searches it.
		/// </summary>
		private double[,]			featureMatrix			= null;
		/// <summary>
		/// Z-scores of featureMatrix, using the per-level mean and stdDev. These are the Y values
		/// of the plotted lines.
		/// </summary>
		private double[,]			normFeatureMatrix		= null;
		/// <summary>
		/// Label value per node position. It indexes lineColors and is compared against labelList
		/// when filtering.
		/// </summary>
		private int[]				sampleLabel				= null;
		/// <summary>
		/// Distinct labels present in the node, ascending. Entry i belongs to labelListView item i.
		/// </summary>
		private ArrayList			labelList				= null;

		private DataTable			ruleTable				= null;
		private DataTable			sampleInfoTable			= null;
		/// <summary>
		/// Split nodes on the path to the node, stored deepest first. Level i reads entry numLayers
		/// - i - 1.
		/// </summary>
		private ArrayList			branchNodes				= null;
		/// <summary>
		/// Mean and population standard deviation per level, over every training row.
		/// </summary>
		private double[]			mean					= null;
		private double[]			stdDev					= null;
		
		private FeatureHistogram[]	featureHistogram		= null;
		private int					numLayers				= 0;
		private int					numNodeSamples			= 0;
		/// <summary>
		/// One chart series per node position. Series i is named "i".
		/// </summary>
		private Series[]			lineSeries				= null;
		/// <summary>
		/// Node position of the series currently drawn in red. deselectASeries restores it before a
		/// new one is highlighted.
		/// </summary>
		private int					selectedSampleIndex		= 0;
		/// <summary>
		/// Sample ID (the source table's Index) for each node position, in source row order.
		/// </summary>
		private ArrayList			sampleIndexArray		= null;
		private int[]				allCategories			= null;
		/// <summary>
		/// Set only once InitializeData has built the chart. Label-list handlers do nothing until
		/// then.
		/// </summary>
		private bool				isChartReady			= false;
		/// <summary>
		/// Sample ID of the selected row. It is the value compared to decide whether
		/// DataSelectionChanged is raised.
		/// </summary>
		private int					selectedSampleID		= 0;		
		/// <summary>
		/// Feature column index per level, root first.
		/// </summary>
		private int[]				usedFeatureIdx			= null;
		/// <summary>
		/// Colour per label value, taken from the label template in InitializeDataSource.
		/// </summary>
		private Color[]				lineColors				= null;

		/// <summary>
		/// Starts true so that the ShrinkGridViewPanel call in InitializeDataSource actually hides
		/// the grids instead of returning early.
		/// </summary>
		private bool				gridViewPanelExpanded	= true;
		private int					dataGridHeight			= 200;

		#region Protected Members

		/// <summary>
		/// Set to HandleDataSelected in InitializeDataSource and exposed read-only, so a linked
		/// view can subscribe it to its own selection event.
		/// </summary>
		protected DataLinkEventHandler2 dataSelectionChangedHandler;
		protected DataLinkEventHandler  dataUpdatedHandler;
		protected DataLinkEventHandler  dataRemovedHandler;

		#endregion Protected Members

		#endregion Private Members

		/// <summary>
		/// Per-level density profile. hist holds 201 bin counts scaled so the fullest bin is 1, and
		/// the outlier counts hold values beyond ±10 normalized.
		/// </summary>
		private struct FeatureHistogram
		{
			public double maxValue;
			public double minValue;
			public int featureIndex;
			public double[] hist;
			public double numPositiveOutliers;
			public double numNegativeOutliers;

			public bool initialize(int arraySize)
			{
				maxValue		= 1;
				minValue		= 0;
				featureIndex	= -1;
				hist			= new double[arraySize];
				return true;
			}
		}

		/// <summary>
		/// Disposes the designer container when called from Dispose(), then lets the base control
		/// release its own resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			Dundas.Charting.WinControl.ChartArea chartArea1 = new Dundas.Charting.WinControl.ChartArea();
			this.sampleInfoDataGrid = new System.Windows.Forms.DataGrid();
			this.middleSplitter = new DevComponents.DotNetBar.ExpandableSplitter();
			this.ruleDataGrid = new System.Windows.Forms.DataGrid();
			this.bottomPanel = new System.Windows.Forms.Panel();
			this.chart1 = new Dundas.Charting.WinControl.Chart();
			this.colorPanel = new System.Windows.Forms.Panel();
			this.expandButton = new DevComponents.DotNetBar.ButtonX();
			this.labelListView = new System.Windows.Forms.ListView();
			this.excusiveCheckBox = new System.Windows.Forms.CheckBox();
			this.allButton = new System.Windows.Forms.Button();
			this.dataGridPanel = new System.Windows.Forms.Panel();
			this.dataGridsSplitter = new DevComponents.DotNetBar.ExpandableSplitter();
			((System.ComponentModel.ISupportInitialize)(this.sampleInfoDataGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ruleDataGrid)).BeginInit();
			this.bottomPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
			this.colorPanel.SuspendLayout();
			this.dataGridPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// sampleInfoDataGrid
			// 
			this.sampleInfoDataGrid.BackgroundColor = System.Drawing.Color.White;
			this.sampleInfoDataGrid.CaptionVisible = false;
			this.sampleInfoDataGrid.DataMember = "";
			this.sampleInfoDataGrid.Dock = System.Windows.Forms.DockStyle.Top;
			this.sampleInfoDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.sampleInfoDataGrid.Location = new System.Drawing.Point(0, 0);
			this.sampleInfoDataGrid.Name = "sampleInfoDataGrid";
			this.sampleInfoDataGrid.ParentRowsVisible = false;
			this.sampleInfoDataGrid.ReadOnly = true;
			this.sampleInfoDataGrid.Size = new System.Drawing.Size(345, 83);
			this.sampleInfoDataGrid.TabIndex = 13;
			this.sampleInfoDataGrid.CurrentCellChanged += new System.EventHandler(this.sampleInfoDataGrid_CurrentCellChanged);
			// 
			// middleSplitter
			// 
			this.middleSplitter.BackColor = System.Drawing.SystemColors.Highlight;
			this.middleSplitter.BackColor2 = System.Drawing.SystemColors.Highlight;
			this.middleSplitter.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.middleSplitter.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.middleSplitter.Dock = System.Windows.Forms.DockStyle.Top;
			this.middleSplitter.ExpandFillColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(128)), ((System.Byte)(88)));
			this.middleSplitter.ExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this.middleSplitter.ExpandLineColor = System.Drawing.SystemColors.ControlText;
			this.middleSplitter.ExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.middleSplitter.GripDarkColor = System.Drawing.SystemColors.ControlText;
			this.middleSplitter.GripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.middleSplitter.GripLightColor = System.Drawing.Color.FromArgb(((System.Byte)(244)), ((System.Byte)(247)), ((System.Byte)(222)));
			this.middleSplitter.GripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
			this.middleSplitter.HotBackColor = System.Drawing.Color.FromArgb(((System.Byte)(254)), ((System.Byte)(142)), ((System.Byte)(75)));
			this.middleSplitter.HotBackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(207)), ((System.Byte)(139)));
			this.middleSplitter.HotBackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
			this.middleSplitter.HotBackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground;
			this.middleSplitter.HotExpandFillColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(128)), ((System.Byte)(88)));
			this.middleSplitter.HotExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this.middleSplitter.HotExpandLineColor = System.Drawing.SystemColors.ControlText;
			this.middleSplitter.HotExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.middleSplitter.HotGripDarkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(128)), ((System.Byte)(88)));
			this.middleSplitter.HotGripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this.middleSplitter.HotGripLightColor = System.Drawing.Color.FromArgb(((System.Byte)(244)), ((System.Byte)(247)), ((System.Byte)(222)));
			this.middleSplitter.HotGripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
			this.middleSplitter.Location = new System.Drawing.Point(0, 180);
			this.middleSplitter.Name = "middleSplitter";
			this.middleSplitter.Size = new System.Drawing.Size(345, 5);
			this.middleSplitter.TabIndex = 14;
			this.middleSplitter.TabStop = false;
			// 
			// ruleDataGrid
			// 
			this.ruleDataGrid.BackgroundColor = System.Drawing.Color.White;
			this.ruleDataGrid.CaptionVisible = false;
			this.ruleDataGrid.DataMember = "";
			this.ruleDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ruleDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.ruleDataGrid.Location = new System.Drawing.Point(0, 83);
			this.ruleDataGrid.Name = "ruleDataGrid";
			this.ruleDataGrid.ReadOnly = true;
			this.ruleDataGrid.Size = new System.Drawing.Size(345, 97);
			this.ruleDataGrid.TabIndex = 15;
			// 
			// bottomPanel
			// 
			this.bottomPanel.Controls.Add(this.chart1);
			this.bottomPanel.Controls.Add(this.colorPanel);
			this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bottomPanel.Location = new System.Drawing.Point(0, 185);
			this.bottomPanel.Name = "bottomPanel";
			this.bottomPanel.Size = new System.Drawing.Size(345, 330);
			this.bottomPanel.TabIndex = 16;
			// 
			// chart1
			// 
			chartArea1.AxisY.LabelStyle.Format = "N1";
			chartArea1.Name = "Default";
			this.chart1.ChartAreas.Add(chartArea1);
			this.chart1.ChartData = "";
			this.chart1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chart1.Location = new System.Drawing.Point(0, 0);
			this.chart1.Name = "chart1";
			this.chart1.Size = new System.Drawing.Size(233, 330);
			this.chart1.TabIndex = 3;
			this.chart1.PostPaint += new Dundas.Charting.WinControl.PaintEventHandler(this.chart1_PostPaint);
			this.chart1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chart1_MouseDown);
			// 
			// colorPanel
			// 
			this.colorPanel.BackColor = System.Drawing.Color.White;
			this.colorPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.colorPanel.Controls.Add(this.expandButton);
			this.colorPanel.Controls.Add(this.labelListView);
			this.colorPanel.Controls.Add(this.excusiveCheckBox);
			this.colorPanel.Controls.Add(this.allButton);
			this.colorPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.colorPanel.Location = new System.Drawing.Point(233, 0);
			this.colorPanel.Name = "colorPanel";
			this.colorPanel.Size = new System.Drawing.Size(112, 330);
			this.colorPanel.TabIndex = 2;
			// 
			// expandButton
			// 
			this.expandButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.expandButton.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
			this.expandButton.Location = new System.Drawing.Point(81, 8);
			this.expandButton.Name = "expandButton";
			this.expandButton.Size = new System.Drawing.Size(28, 23);
			this.expandButton.TabIndex = 4;
			this.expandButton.Tooltip = "Expand";
			this.expandButton.Click += new System.EventHandler(this.expandButton_Click);
			// 
			// labelListView
			// 
			this.labelListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelListView.BackColor = System.Drawing.Color.White;
			this.labelListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.labelListView.CheckBoxes = true;
			this.labelListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.labelListView.Location = new System.Drawing.Point(0, 60);
			this.labelListView.Name = "labelListView";
			this.labelListView.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.labelListView.Size = new System.Drawing.Size(109, 263);
			this.labelListView.TabIndex = 0;
			this.labelListView.UseCompatibleStateImageBehavior = false;
			this.labelListView.View = System.Windows.Forms.View.Details;
			this.labelListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.labelListView_ItemCheck);
			// 
			// excusiveCheckBox
			// 
			this.excusiveCheckBox.Location = new System.Drawing.Point(0, 38);
			this.excusiveCheckBox.Name = "excusiveCheckBox";
			this.excusiveCheckBox.Size = new System.Drawing.Size(72, 24);
			this.excusiveCheckBox.TabIndex = 3;
			this.excusiveCheckBox.Text = "Exclusive";
			this.excusiveCheckBox.CheckedChanged += new System.EventHandler(this.excusiveCheckBox_CheckedChanged);
			// 
			// allButton
			// 
			this.allButton.BackColor = System.Drawing.SystemColors.Control;
			this.allButton.Location = new System.Drawing.Point(0, 8);
			this.allButton.Name = "allButton";
			this.allButton.Size = new System.Drawing.Size(72, 24);
			this.allButton.TabIndex = 1;
			this.allButton.Text = "All";
			this.allButton.UseVisualStyleBackColor = false;
			this.allButton.Click += new System.EventHandler(this.allButton_Click);
			// 
			// dataGridPanel
			// 
			this.dataGridPanel.Controls.Add(this.dataGridsSplitter);
			this.dataGridPanel.Controls.Add(this.ruleDataGrid);
			this.dataGridPanel.Controls.Add(this.sampleInfoDataGrid);
			this.dataGridPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.dataGridPanel.Location = new System.Drawing.Point(0, 0);
			this.dataGridPanel.Name = "dataGridPanel";
			this.dataGridPanel.Size = new System.Drawing.Size(345, 180);
			this.dataGridPanel.TabIndex = 17;
			// 
			// dataGridsSplitter
			// 
			this.dataGridsSplitter.BackColor = System.Drawing.SystemColors.Highlight;
			this.dataGridsSplitter.BackColor2 = System.Drawing.SystemColors.Highlight;
			this.dataGridsSplitter.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.dataGridsSplitter.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.dataGridsSplitter.Dock = System.Windows.Forms.DockStyle.Top;
			this.dataGridsSplitter.ExpandFillColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(128)), ((System.Byte)(88)));
			this.dataGridsSplitter.ExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this.dataGridsSplitter.ExpandLineColor = System.Drawing.SystemColors.ControlText;
			this.dataGridsSplitter.ExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.dataGridsSplitter.GripDarkColor = System.Drawing.SystemColors.ControlText;
			this.dataGridsSplitter.GripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.dataGridsSplitter.GripLightColor = System.Drawing.Color.FromArgb(((System.Byte)(244)), ((System.Byte)(247)), ((System.Byte)(222)));
			this.dataGridsSplitter.GripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
			this.dataGridsSplitter.HotBackColor = System.Drawing.Color.FromArgb(((System.Byte)(254)), ((System.Byte)(142)), ((System.Byte)(75)));
			this.dataGridsSplitter.HotBackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(207)), ((System.Byte)(139)));
			this.dataGridsSplitter.HotBackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
			this.dataGridsSplitter.HotBackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground;
			this.dataGridsSplitter.HotExpandFillColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(128)), ((System.Byte)(88)));
			this.dataGridsSplitter.HotExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this.dataGridsSplitter.HotExpandLineColor = System.Drawing.SystemColors.ControlText;
			this.dataGridsSplitter.HotExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.dataGridsSplitter.HotGripDarkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(128)), ((System.Byte)(88)));
			this.dataGridsSplitter.HotGripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this.dataGridsSplitter.HotGripLightColor = System.Drawing.Color.FromArgb(((System.Byte)(244)), ((System.Byte)(247)), ((System.Byte)(222)));
			this.dataGridsSplitter.HotGripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
			this.dataGridsSplitter.Location = new System.Drawing.Point(0, 83);
			this.dataGridsSplitter.Name = "dataGridsSplitter";
			this.dataGridsSplitter.Size = new System.Drawing.Size(345, 5);
			this.dataGridsSplitter.TabIndex = 14;
			this.dataGridsSplitter.TabStop = false;
			// 
			// ParallelCoordinatePlotPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.bottomPanel);
			this.Controls.Add(this.middleSplitter);
			this.Controls.Add(this.dataGridPanel);
			this.Name = "ParallelCoordinatePlotPanel";
			this.Size = new System.Drawing.Size(345, 515);
			((System.ComponentModel.ISupportInitialize)(this.sampleInfoDataGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ruleDataGrid)).EndInit();
			this.bottomPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
			this.colorPanel.ResumeLayout(false);
			this.dataGridPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region DataLink Members

		/// <summary>
		/// Gates HandleDataSelected; when false, selections from linked views are ignored.
		/// </summary>
		protected bool dataLinkListeningEnabled  = true;
		public bool DataLinkListeningEnabled
		{
			get {return dataLinkListeningEnabled;}
			set {dataLinkListeningEnabled = value;}
		}

		/// <summary>
		/// Gates both OnDataSelectionChanged and OnDataRemoved; local selection still happens when
		/// it is false.
		/// </summary>
		protected bool dataLinkBroadcastingEnabled = true;
		public bool DataLinkBroadcastingEnabled
		{
			get {return dataLinkBroadcastingEnabled;}
			set {dataLinkBroadcastingEnabled = value;}
		}

		public DataLinkEventHandler2 DataSelectionChangedHandler
		{
			get {return dataSelectionChangedHandler;}
		}

		public DataLinkEventHandler DataUpdatedHandler
		{
			get {return dataUpdatedHandler;}
		}
		public DataLinkEventHandler DataRemovedHandler
		{
			get {return dataRemovedHandler;}
		}

		public event DataLinkEventHandler2 DataSelectionChanged;
		public event DataLinkEventHandler  DataUpdated;
		public event DataLinkEventHandler  DataRemoved;

		/// <summary>
		/// Node sample IDs in node-position order. Requires InitializeData to have run, since
		/// sampleIndexArray is null before that.
		/// </summary>
		public int[] Samples
		{
			get {return (int[])sampleIndexArray.ToArray(typeof(int));}
		}

		/// <summary>
		/// Single-element view of the selection. The setter uses only value[0], maps that ID to a
		/// node position and raises DataSelectionChanged if the ID changed. An ID not in the node
		/// gives position -1, which keeps the current row selected.
		/// </summary>
		public int[] SelectedSamples
		{
			get {return new int[] {selectedSampleID};}
			set 
			{
				SelectIndex(getIndex(value[0]));
			}
		}

		#endregion DataLink Members

		#region Constructors

		/// <summary>
		/// Only builds the controls. The panel shows nothing until InitializeDataSource and
		/// InitializeData are called.
		/// </summary>
		public ParallelCoordinatePlotPanel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#endregion Constructors

		#region Public methods

		/// <summary>
		/// Prepares the panel for a data set and must precede InitializeData, which reads
		/// dataSourceDataSet and lineColors. It clears every prior state, wires the selection
		/// handler, collapses the grids and builds one colour per template label, indexed by label
		/// value.
		/// </summary>
		public bool InitializeDataSource(RTreeDataSet theDataSet, LabelTemplate theLabelTemplate)
		{
			// A null data set returns false before any state is reset.
			if (theDataSet == null)
			{
				return false;
			}
			
			// Reset runs before the data set is stored, because it nulls dataSourceDataSet.
			this.ResetAllPrarmeters();

			this.dataSelectionChangedHandler = new DataLinkEventHandler2(this.HandleDataSelected);
			
			this.dataSourceDataSet = theDataSet;
			// Reset has just set gridViewPanelExpanded to true, so this always hides the grids and
			// switches the button to its expand icon.
			this.ShrinkGridViewPanel();
			
			lineColors = new Color[theLabelTemplate.Count];
			for (int i = 0; i < theLabelTemplate.Count; i++)
			{
				lineColors[i] = ((ObjectLabel)theLabelTemplate.Labels[i]).Color;
			}

			return true;
		}

		/// <summary>
		/// Returns the data fields to their initial values and sets isChartReady to false, so label
		/// handlers ignore input until new data is built.
		/// </summary>
		private void ResetAllPrarmeters()
		{
			this.dataSourceDataSet		= null;
			this.allSamplesFeats			= null;
			this.allSamplesInfo			= null;
			this.totalNumSamples			= 0;

			featureMatrix					= null;
			normFeatureMatrix				= null;
			sampleLabel					= null;
			labelList					= null;

			ruleTable					= null;
			sampleInfoTable				= null;
			branchNodes					= null;
			mean							= null;
			stdDev						= null;
			
			featureHistogram				= null;
			numLayers					= 0;
			numNodeSamples				= 0;
			lineSeries					= null;
			selectedSampleIndex			= 0;
			sampleIndexArray				= null;
			allCategories				= null;

			isChartReady					= false;
			selectedSampleID				= 0;
			this.gridViewPanelExpanded	= true;
			this.dataGridHeight			= 200;
		}

		/// <summary>
		/// Builds every view for node noi. Returns false if there is no tree, or if the selected or
		/// branch node lists are empty. Order matters: the sample table fills sampleIndexArray and
		/// numNodeSamples, which the label list, the matrices and the plot all depend on.
		/// </summary>
		public bool InitializeData(RTree rtree, RTreeNode noi,
			ArrayList selectedNodes, ArrayList theBranchNodes, int[] theAllCategories)
		{
			if ( (rtree == null) || (selectedNodes.Count == 0) ||
				(theBranchNodes.Count == 0) )
			{
				return false;
			}

			// Kept for every per-level lookup (plot, rule table, paint, thresholds), all reversed
			// through numLayers - i - 1.
			this.branchNodes						= theBranchNodes;
			
			DataTable sampleInfoTbl				= rtree.GetSampleTable();

			// One plot level per split node on the path.
			numLayers							= theBranchNodes.Count;
			// Title text: tree name, node index and label, then the sample count and each
			// category's statistic inside angle brackets. For example, counts 3 and 5 give
			// "<3,5,>".
			StringBuilder stb					= new StringBuilder();
			stb.Append(rtree.Name);
			stb.Append(" - Node: " + noi.NodeIndex);
			stb.Append(" Category: " + noi.NodeLabel);
			stb.Append("  Statistics: " + noi.NumSamples + "<");
			for (int i = 0; i < noi.Statistics.Length; i++)
			{
				stb.Append(noi.Statistics[i].ToString() + ",");
			}
			stb.Append(">");
			this.Text							= stb.ToString();

			this.allCategories					= theAllCategories;
			this.sampleIndexArray				= new ArrayList();
			
			// Sized by the sample table's rows, but getFeatureHistogram fills it by feature-table
			// row, so the two tables must have the same row count.
			allSamplesFeats						= new double[sampleInfoTbl.Rows.Count, this.numLayers];
			allSamplesInfo						= new int[sampleInfoTbl.Rows.Count, 2];
			// Must run first. It fills sampleIndexArray and numNodeSamples, and allSamplesInfo,
			// which everything below reads.
			this.sampleInfoTable					= this.createSampleInfoTable(sampleInfoTbl, 
				selectedNodes, this.sampleIndexArray, this.allSamplesInfo,
				out this.numNodeSamples, out this.totalNumSamples);

			// Per node position; filled by setupLabelListView from the data set's label values.
			this.sampleLabel						= new int[this.numNodeSamples];
			this.labelList							= new ArrayList();
			setupLabelListView(rtree.TrainingDataSet, sampleInfoTbl, numNodeSamples, this.sampleIndexArray,
				this.sampleLabel, this.labelList, noi );

			this.usedFeatureIdx					= new int[this.numLayers];
			for (int i = 0; i < numLayers; i++)
			{
				// usedFeatureIdx is ordered root first, so level 0 on the X axis is the root
				// split.
				RTreeNode branchNode				= (RTreeNode)branchNodes[(numLayers - i - 1)];
				usedFeatureIdx[i]					= branchNode.FeatureIndex;
			}
			
			// Every training row; used both for statistics over all samples and for this node's
			// feature values.
			DataTable featureTable				= rtree.TrainingDataSet.ExportFeatureTable(true);

			this.mean							= new double[this.numLayers];
			this.stdDev							= new double[this.numLayers];
			// Mean and deviation must exist before the histogram and the node matrices, which
			// normalize with them.
			calculateMeanAndStdDev(featureTable, this.numLayers, this.usedFeatureIdx, 
				this.mean, this.stdDev);
			
			featureHistogram					= new FeatureHistogram[this.numLayers];
			getFeatureHistogram(featureTable, this.numLayers, this.usedFeatureIdx, 
				this.mean, this.stdDev, this.allSamplesFeats, featureHistogram);

			featureMatrix						= new double[this.numNodeSamples, this.numLayers];
			normFeatureMatrix					= new double[this.numNodeSamples, this.numLayers];
			double featVal						= 0.0;
			DataRow rule							= null;
			for (int i = 0; i < this.numNodeSamples; i++)
			{
				// sampleIndexArray holds sample IDs taken from the info table's "Index" column,
				// and these are used here as row numbers into the feature table. The two tables
				// must therefore share row order.
				rule								= featureTable.Rows[(int)this.sampleIndexArray[i]];
				for (int j = 0; j < this.numLayers; j++)
				{
					featVal							= (double)rule[usedFeatureIdx[j]];
					featureMatrix[i, j]				= featVal;
					

					// A constant feature has stdDev 0, and its normalized value is set to 0
					// instead of dividing by zero.
					if (stdDev[j] != 0)
					{
						normFeatureMatrix[i, j]		= (featVal - mean[j]) / stdDev[j];
					}
					else
					{
						normFeatureMatrix[i, j]		= 0;
					}
				}
				
			}

			// Built from row 0 of the matrices, so the node needs at least one sample. The plot
			// below then rewrites it for the selected sample.
			this.ruleTable						= this.createBranchingTable(featureTable, featureMatrix,
				normFeatureMatrix, this.mean, this.stdDev, this.numLayers);
			
			// Comes after the rule table, because the plot ends with selectIndex(0), which
			// highlights series 0 and rewrites ruleTable rows.
			displayParallelCoordinatePlot(numLayers, numNodeSamples, normFeatureMatrix);

			// Set last, so label check handlers only act once the series exist.
			this.isChartReady						= true;


		
			return true;
		}

		/// <summary>
		/// Fills the label filter from the distinct labels present in this node. A node with no
		/// samples fails at tmpArray[0].
		/// </summary>
		public bool setupLabelListView(RTreeDataSet dataSet, DataTable theSampleInfoTbl, int theNumNodeSamples,
			ArrayList theSampleIndexArray, int[] theSampleLabel, ArrayList labelList, RTreeNode noi)
		{
			ArrayList tmpArray					= new ArrayList();
			for (int i = 0; i < theNumNodeSamples; i++)
			{
				DataRow theDataRow					= theSampleInfoTbl.Rows[(int)this.sampleIndexArray[i]];
				// The label is looked up by sample ID, not node position, using the data set's
				// LabelValue accessor.
				theSampleLabel[i]					= (int)dataSet[RTreeDataSet.Index.LabelValue, (int)this.sampleIndexArray[i]];
				tmpArray.Add(theSampleLabel[i]);
			}

			// Sorting and then dropping adjacent repeats gives the distinct labels in ascending
			// order. ItemCheck handlers rely on item i matching labelList[i].
			tmpArray.Sort();

			labelList.Clear();
			// Seeds the distinct list with the smallest label; the loop below adds each value that
			// differs from its predecessor, e.g. 0,0,2,2,3 gives 0,2,3.
			labelList.Add((int)tmpArray[0]);
			for (int i = 1; i < tmpArray.Count; i++)
			{
				if ((int)tmpArray[i] != (int)tmpArray[i - 1])
				{
					labelList.Add((int)tmpArray[i]);
				}
			}

			// Items and columns are rebuilt on each call so the filter matches the current node.
			this.labelListView.Items.Clear();
			this.labelListView.Columns.Clear();

			this.labelListView.View						= View.Details;
			this.labelListView.AllowColumnReorder		= false;
			this.labelListView.CheckBoxes				= true;
			this.labelListView.FullRowSelect				= true;

			// Three columns: the checkbox, a narrow colour swatch, and the label text.
			labelListView.Columns.Add("checkbox", 23, HorizontalAlignment.Left);
			labelListView.Columns.Add("color", 5, HorizontalAlignment.Left);
			labelListView.Columns.Add("label", 85, HorizontalAlignment.Left);
			
			int labelIndex								= 0;
			for (int i = 0; i < labelList.Count; i++)
			{
				labelIndex								= (int)labelList[i];
				ListViewItem item						= new ListViewItem("");
				item.Checked								= true;
				// Required for the swatch sub-item's BackColor to show instead of the item's
				// style.
				item.UseItemStyleForSubItems				= false;
				ListViewItem.ListViewSubItem lineColor	= new ListViewItem.ListViewSubItem(item, "");
				// lineColors is indexed by label value, so the swatch matches the line colour used
				// for that label.
				lineColor.BackColor						= lineColors[labelIndex];
				item.SubItems.Add(lineColor);
				ListViewItem.ListViewSubItem labelName	= new ListViewItem.ListViewSubItem(item,
					dataSourceDataSet.LabelNames[labelIndex] + " (" + noi.Statistics[labelIndex] + ")");
				labelName.BackColor						= Color.White;
				item.SubItems.Add(labelName);
				this.labelListView.Items.Add(item);
			}			

			return true;
		}

		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Builds one line series per node sample. Each series steps across each level's bar width
		/// so a line reads flat across the histogram. The Y range is clamped to ±histNormalRange
		/// but widened to include every threshold.
		/// </summary>
		private bool displayParallelCoordinatePlot(int theNumLayers, int theNumNodeSamples, double[,] dataMatrix)
		{
			
			double theMax							= double.MinValue;
			double theMin							= double.MaxValue;
			// Y range starts from the extremes of the normalized node values.
			findMaxAndMin(dataMatrix, out theMax, out theMin);
			
			if (theMax > histNormalRange)
			{
				theMax								= histNormalRange;
			}
			if (theMin < -histNormalRange)
			{
				theMin								= -histNormalRange;
			}

			
			double thresholdVal						= 0.0f;
			double normThresholdVal					= 0.0f;
			// Each level's threshold is normalized with that level's mean and deviation. The range
			// is widened to include it, so a threshold at z = 12 lifts the max to 12 and the axis
			// max to 13.
			for (int layerIndex = 0; layerIndex < theNumLayers; layerIndex++)
			{
				RTreeNode branchInfo					= (RTreeNode)branchNodes[(numLayers - layerIndex - 1)];
				thresholdVal						= branchInfo.Threshold;
				normThresholdVal					= this.stdDev[layerIndex] == 0 ? 
					0 : 
					(thresholdVal - this.mean[layerIndex]) / this.stdDev[layerIndex]; 
				
				if (normThresholdVal > theMax)
				{
					theMax							= normThresholdVal;
				}
				if (normThresholdVal < theMin)
				{
					theMin							= normThresholdVal;
				}
			}	

			// Old series are removed so a re-initialized node does not keep previous lines.
			chart1.Series.Clear();

			chart1.BackColor										= Color.White;

			chart1.Legend.Enabled = false;
			chart1.ChartAreas["Default"].BackColor					= Color.White;
			

			chart1.ChartAreas["Default"].AxisX.Margin				= false;
			// The Y axis can be zoomed by range selection; the paint handler and right-click
			// selection both use the current view.
			chart1.ChartAreas["Default"].AxisY.View.Zoomable		= true;

			chart1.ChartAreas["Default"].CursorY.UserSelection		= true;
			chart1.ChartAreas["Default"].CursorY.Interval			= histPlotWidth;

			Color axisColor											= Color.Black;
			chart1.ChartAreas["Default"].AxisY.Title				= "Normalized Feature Value";
			chart1.ChartAreas["Default"].AxisY.LineColor			= axisColor;
			chart1.ChartAreas["Default"].AxisY.MajorGrid.Interval	= 1;
			chart1.ChartAreas["Default"].AxisY.MajorTickMark.Interval = 1;
			chart1.ChartAreas["Default"].AxisY.MajorTickMark.LineColor = axisColor;
			chart1.ChartAreas["Default"].AxisY.MajorGrid.LineColor	= Color.LightGray;
			chart1.ChartAreas["Default"].AxisY.MajorGrid.LineWidth	= 1;
			// The X axis crosses Y at 0, the mean of each feature.
			chart1.ChartAreas["Default"].AxisY.Crossing				= 0;

			chart1.ChartAreas["Default"].AxisY.MinorGrid.Enabled	= true;
			chart1.ChartAreas["Default"].AxisY.MinorGrid.Interval	= 0.5;
			chart1.ChartAreas["Default"].AxisY.MinorGrid.LineColor	= Color.LightGray;
			chart1.ChartAreas["Default"].AxisY.MinorGrid.LineWidth	= 1;
			chart1.ChartAreas["Default"].AxisY.MinorTickMark.Enabled = true;
			chart1.ChartAreas["Default"].AxisY.MinorTickMark.Interval = 0.5;
			chart1.ChartAreas["Default"].AxisY.LabelStyle.Font		= new Font("Arial", 10);
			chart1.ChartAreas["Default"].AxisY.LabelStyle.FontColor = axisColor;
			// Axis bounds are truncated to whole units and padded by one. A minimum of -2.3
			// becomes -3, and a maximum of 4.7 becomes 5.
			chart1.ChartAreas["Default"].AxisY.LabelStyle.Interval	= (-theMin) > 5 ? 1 : 0.5;
			chart1.ChartAreas["Default"].AxisY.Maximum				= (int)theMax + 1;
			chart1.ChartAreas["Default"].AxisY.Minimum				= (int)theMin - 1;
			
			chart1.ChartAreas["Default"].AxisX.Title				= "Tree Level";
			chart1.ChartAreas["Default"].AxisX.LineColor			= axisColor;
			chart1.ChartAreas["Default"].AxisX.MarksNextToAxis		= false;
			chart1.ChartAreas["Default"].AxisX.MajorGrid.Enabled	= false;
			chart1.ChartAreas["Default"].AxisX.MinorGrid.Enabled	= false;
			chart1.ChartAreas["Default"].AxisX.LabelStyle.Font		= new Font("Arial", 10);
			chart1.ChartAreas["Default"].AxisX.LabelStyle.FontColor = axisColor;
			chart1.ChartAreas["Default"].AxisX.LabelStyle.Interval	= 1;

			int i, j;

			// Two points per level, both at the sample's value, at x = level and x = level + 0.1.
			// Three levels give (0,y0), (0.1,y0), (1,y1), (1.1,y1), (2,y2), (2.1,y2).
			double[] xVal = new double[theNumLayers * 2];
			double[] yVal = new double[theNumLayers * 2];

			lineSeries	= new Series[theNumNodeSamples];
			for (i = 0; i < theNumNodeSamples; i++)
			{
				lineSeries[i] = new Series();
				lineSeries[i].ChartType				= "Line";
				lineSeries[i].Color						= Color.SlateGray;
				lineSeries[i].BorderWidth				= 1;
				// The series name is the sample's position in this node. Click handling and
				// deselection parse it back with Convert.ToInt32.
				lineSeries[i].Name						= i.ToString();
				// The label colour replaces the SlateGray set above.
				lineSeries[i].Color						= this.lineColors[sampleLabel[i]];
				for (j = 0; j < theNumLayers; j++)
				{
					xVal[j * 2]							= j;
					yVal[j * 2]							= dataMatrix[i, j];
					xVal[j * 2 + 1]						= j + histPlotWidth;
					yVal[j * 2 + 1]						= dataMatrix[i, j];
				}
				lineSeries[i].Points.DataBindXY(xVal, yVal);
				chart1.Series.Add(lineSeries[i]);
			}

			// Selects the first node sample through the lowercase method, so no selection event is
			// raised during initialization.
			selectIndex(0);

			return true;
		}

		/// <summary>
		/// Scans every cell for the largest and smallest value. The out parameters always receive
		/// the result, and the method returns true.
		/// </summary>
		private bool findMaxAndMin(double[,] dataMatrix, out double theMax, out double theMin)
		{
			double minVal							= double.MaxValue;
			double maxVal							= double.MinValue;
			
			for (int i = 0; i < dataMatrix.GetLength(0); i++)
			{
				for (int j = 0; j < dataMatrix.GetLength(1); j++)
				{
					if (dataMatrix[i, j] > maxVal)
					{
						maxVal						= dataMatrix[i, j];
					}
					if (dataMatrix[i, j] < minVal)
					{
						minVal						= dataMatrix[i, j];
					}
				}
			}

			theMin									= minVal;
			theMax									= maxVal;
			return true;
		}

		/// <summary>
		/// Copies the rows whose "T-Node" is one of selectedNodes into a new table with a running
		/// "Index" column. Every row's node is recorded in allSamplesInfo, and the sample counts
		/// come back through the out parameters.
		/// </summary>
		private DataTable createSampleInfoTable(System.Data.DataTable sampleInfoTbl, ArrayList selectedNodes, 
			ArrayList theSampleIndexArray, int[,] allSamplesInfo, out int theNumNodeSamples, out int theTotalNumSamples)
		{
			// Table name is used as the MappingName when resizeColumnsToContent builds the grid
			// style.
			DataTable sampleTable = new DataTable("SampleInfoTbl");

			DataColumn dataColumn;

            // Position within this node, 0 to numNodeSamples - 1. Clicks and selection use it to
            // find the matching series.
            dataColumn = new DataColumn("Index", typeof(int));
            sampleTable.Columns.Add(dataColumn);

			// The source row's Index value. It is what linked views and the data set use to
			// identify the sample.
			dataColumn = new DataColumn("Sample ID", typeof(int));
			sampleTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn("Label", typeof(string));
			sampleTable.Columns.Add(dataColumn);

			// Source columns from position 2 onward are copied with their names and types, after
			// the three columns above.
			for (int i = 2; i < sampleInfoTbl.Columns.Count; i++)
			{
				dataColumn = new DataColumn(
					sampleInfoTbl.Columns[i].ColumnName,
					sampleInfoTbl.Columns[i].DataType);
				sampleTable.Columns.Add(dataColumn);
			}

			// Node numbers are unboxed once so the row loop compares ints directly.
			int[] tmpNodes						= new int[selectedNodes.Count];
			for (int i = 0; i < selectedNodes.Count; i++)
			{
				tmpNodes[i]						= (int)selectedNodes[i];
			}

			int index							= 0;
			int newIndex							= 0;
			int tNode								= 0;
			bool isSelected						= false;
			foreach (DataRow dataRow in sampleInfoTbl.Rows)
			{
				// The row belongs to the node if its T-Node is any of selectedNodes.
				tNode								= (int)dataRow["T-Node"];
				isSelected							= false;
				for (int i = 0; i < selectedNodes.Count; i++)
				{
					if (tNode == tmpNodes[i])
					{
						isSelected					= true;
						break;
					}
				}
				// Filled for every source row, selected or not.
				allSamplesInfo[index, 0]				= 0;
				allSamplesInfo[index, 1]				= tNode;
				index								+= 1;
				
				if (isSelected)
				{
					DataRow tmpRow						= sampleTable.NewRow();
					tmpRow["Index"]						= newIndex;
					tmpRow["Sample ID"]					= dataRow["Index"];
					tmpRow["Label"]						= dataRow["Label"];
					for (int k = 2; k < sampleInfoTbl.Columns.Count; k++)
					{
						// The source columns from position 2 on shift right by one, because the
						// new table has inserted "Index" first.
						tmpRow[k + 1]						= dataRow[k];
					}
					sampleTable.Rows.Add(tmpRow);
					// Appended in row order, so entry i matches the new table's Index i and,
					// later, lineSeries[i].
					theSampleIndexArray.Add((int)dataRow["Index"]);
					newIndex							+= 1;
				}
				
			}

			// newIndex counts selected rows and index counts all rows.
			theNumNodeSamples					= newIndex;
			theTotalNumSamples					= index;

			sampleInfoDataGrid.DataSource			= sampleTable;
			
			// Only the first 5 rows are measured when sizing columns.
			resizeColumnsToContent(sampleInfoDataGrid, 5);

			return sampleTable;
		}

		
		/// <summary>
		/// One row per tree level describing its split and the first node sample's value against
		/// the threshold. selectIndex later rewrites Value, Normalized and Rule for the chosen
		/// sample.
		/// </summary>
		private DataTable createBranchingTable(DataTable featureTable, double[,] theFeatureMatrix, 
			double[,] theNormFeatureMatrix, double[] mean, double[] stdDev, int numLayers)
		{
			// Name is used as the MappingName when the grid style is built.
			DataTable ruleTable = new DataTable("SampleDataTbl");

			DataColumn dataColumn;
			
			dataColumn = new DataColumn("Level", typeof(int));
			ruleTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn("Node", typeof(int));
			ruleTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn("Count", typeof(int));
			ruleTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn("Feature", typeof(string));
			dataColumn.MaxLength = 100;
			ruleTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn("Threshold", typeof(string));
			ruleTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn("Rule", typeof(string));
			ruleTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn("Value", typeof(string));
			ruleTable.Columns.Add(dataColumn);
			
			dataColumn = new DataColumn("Normalized", typeof(string));
			ruleTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn("Mean", typeof(string));
			ruleTable.Columns.Add(dataColumn);

			dataColumn = new DataColumn("Std Dev", typeof(string));
			ruleTable.Columns.Add(dataColumn);

			double val							= 0.0f;
			for (int i = 0; i < numLayers; i++)
			{
				DataRow branchingInfo				= ruleTable.NewRow();
				// Level i reads the branch node numLayers - i - 1, so level 0 is the root split.
				RTreeNode branchNode				= (RTreeNode)branchNodes[(numLayers - i - 1)];
				branchingInfo["Level"]				= i;
				branchingInfo["Node"]				= branchNode.NodeIndex;
				branchingInfo["Count"]				= branchNode.NumSamples;
				
				// Uses the feature table's column name at the split's feature index.
				branchingInfo["Feature"]			= featureTable.Columns[branchNode.FeatureIndex].ColumnName;
				// Row 0 is the first node sample, which is also the one selectIndex(0) picks once
				// the plot is built.
				val									= theFeatureMatrix[0, i];
				branchingInfo["Value"]				= val.ToString("0.000000");
				branchingInfo["Normalized"]			= theNormFeatureMatrix[0, i].ToString("0.000000");
				branchingInfo["Threshold"]			= branchNode.Threshold.ToString("0.000000");
				branchingInfo["Mean"]				= mean[i].ToString("0.000000");
				branchingInfo["Std Dev"]				= stdDev[i].ToString("0.000000");

				
				// Rule shows the branch relation with the value on the right: ">" means the
				// threshold exceeds the sample value.
				if (val < branchNode.Threshold)
				{
					branchingInfo["Rule"]				= ">";
				}
				else if (val > branchNode.Threshold)
				{
					branchingInfo["Rule"]				= "<";
				}
				else
				{
					branchingInfo["Rule"]				= "=";
				}

				ruleTable.Rows.Add(branchingInfo);
			}

			ruleDataGrid.DataSource						= ruleTable;

			resizeColumnsToContent(ruleDataGrid, 5);

			return ruleTable;
		}
		
		/// <summary>
		/// Reads Index from the bound row rather than the grid row number, so it stays correct when
		/// the grid is sorted. Selection only changes, and an event is raised, when the node
		/// position differs from the highlighted one.
		/// </summary>
		private void sampleInfoDataGrid_CurrentCellChanged(object sender, EventArgs e)
		{
			CurrencyManager cm				= (CurrencyManager)this.BindingContext[sampleInfoDataGrid.DataSource];
			DataRowView draremex					= (DataRowView)cm.Current;
			int newIndex					= (int)draremex["Index"];
			if (selectedSampleIndex != newIndex)
			{
				// 更新latest selected
				SelectIndex(draremex);
			}
		}

		/// <summary>
		/// Parses the series name back to a node position to restore that sample's label colour and
		/// normal width.
		/// </summary>
		private void deselectASeries(Series theSeries)
		{
			int i							= System.Convert.ToInt32(theSeries.Name);
			theSeries.Color						= this.lineColors[sampleLabel[i]];
			theSeries.BorderWidth			= 1;
		}
		
		private void selectASeries(Series theSeries)
		{
			theSeries.Color					= Color.Red;
			theSeries.BorderWidth			= 2;
		}

		/// <summary>
		/// Right-click picks a sample from a density bar. A left click on a line point selects that
		/// sample, and a double click also opens the sample's images.
		/// </summary>
		private void chart1_MouseDown(object sender, MouseEventArgs e)
		{
			HitTestResult result			= chart1.HitTest(e.X, e.Y);
			if (e.Button == MouseButtons.Right)
			{
				sampleSelectionInsideHistogram(e.X, e.Y);
			}
			else if (e.Button == MouseButtons.Left)
			{
				if (result.ChartElementType == ChartElementType.DataPoint)
				{
					// 選中sample
					SelectIndex(System.Convert.ToInt32(((Dundas.Charting.WinControl.Series)(result.Series)).Name));
					if (e.Clicks == 2)
					{
						// After SelectIndex, selectedSampleIndex is the clicked node position, so
						// sampleIndexArray yields its sample ID.
						this.dataSourceDataSet.displayDataSampleImages((int)this.sampleIndexArray[selectedSampleIndex]);
					}
				}
			}
		}

		/// <summary>
		/// On a right click inside a density bar, converts the clicked Y back into a raw feature
		/// value (mean + y·stdDev). It then selects the node sample whose value at that level
		/// is closest.
		/// </summary>
		private bool sampleSelectionInsideHistogram(int x, int y)
		{
			// Converts the mouse pixel into X and Y axis values.
			double pixelX					= chart1.ChartAreas["Default"].AxisX.PixelPositionToValue(x);
			double pixelY					= chart1.ChartAreas["Default"].AxisY.PixelPositionToValue(y);
			double clickedYMin				= chart1.ChartAreas["Default"].AxisY.View.GetViewMinimum();
			double clickedYMax				= chart1.ChartAreas["Default"].AxisY.View.GetViewMaximum();

			// Clicks outside the visible Y range are ignored.
			if ( (pixelY < clickedYMin) || (pixelY > clickedYMax) )
			{
				return true;
			}

			double xMin						= 0;
			double xMax						= histPlotWidth;
			int levelIndex					= -1;
			// Finds the bar under the click, where X must lie in [i, i + 0.1]. X = 2.05 gives
			// level 2, and X = 2.5 matches no level, so nothing is selected.
			for (int i = 0; i < this.numLayers; i++)
			{
				xMin							= i;
				xMax							= xMin + histPlotWidth;
				if ( (pixelX >= xMin) && (pixelX <= xMax) )
				{
					levelIndex					= i;
					break;
				}
			}

			if (levelIndex >= 0)
			{
				double yPercentage			= pixelY;
				// The Y value is a z-score, converted back to a raw value. Mean 5, stdDev 2 and Y
				// 1.5 give 8.
				double realFeatVal			= mean[levelIndex] + yPercentage * stdDev[levelIndex];
				double featDiff				= double.MaxValue;
				double tmpDiff				= 0.0;
				int tmpIdx					= 0;
				// The search covers this node's samples, and tmpIdx is a position within them.
				for (int sampleIdx = 0; sampleIdx < this.numNodeSamples; sampleIdx++)
				{
					tmpDiff					= this.featureMatrix[sampleIdx, levelIndex] - realFeatVal;
					if (tmpDiff < 0)
					{
						tmpDiff				= - tmpDiff;
					}
					// Strict comparison keeps the earliest node position on ties.
					if (tmpDiff < featDiff)
					{
						tmpIdx				= sampleIdx;
						featDiff				= tmpDiff;
					}
				}
				// Uses the event-raising SelectIndex, so linked views follow the pick.
				this.SelectIndex(tmpIdx);
			}

			return true;			
		}

		private bool resizeColumnsToContent(DataGrid dataGrid, int nRowsToScan) 
		{
			// Graphics taken from the grid so text is measured with its own font and device.
			Graphics grCD = dataGrid.CreateGraphics();
			DataGridTableStyle grDefaultTableStyle = new DataGridTableStyle();
			try 
			{ 
				DataTable dataTable = (DataTable)dataGrid.DataSource;
				// -1 scans every row; otherwise the count is capped at the table's row count.
				if (-1 == nRowsToScan) 
				{
					nRowsToScan = dataTable.Rows.Count;
				} 
				else 
				{
					nRowsToScan = Math.Min(nRowsToScan, dataTable.Rows.Count);
				}
				// The style is rebuilt from scratch so columns from a previous table do not
				// linger.
				dataGrid.TableStyles.Clear();
				// The grid applies a table style only when its MappingName equals the bound
				// table's name.
				grDefaultTableStyle.MappingName = dataTable.TableName;
				foreach (DataColumn dataColumn in dataTable.Columns) 
				{
					DataGridTextBoxColumn gridColumn = new DataGridTextBoxColumn();
					gridColumn.TextBox.Enabled = true;
					gridColumn.HeaderText = dataColumn.ColumnName;
					gridColumn.MappingName = dataColumn.ColumnName;
					// Text columns are left-aligned and all other types right-aligned.
					if (dataColumn.DataType == typeof(string))
					{
						gridColumn.Alignment = HorizontalAlignment.Left;
					}
					else
					{
						gridColumn.Alignment = HorizontalAlignment.Right;
					}
					// The header's width is the minimum, widened by any longer value among the
					// scanned rows.
					int nWidthColumn = (int)(grCD.MeasureString(gridColumn.HeaderText, dataGrid.Font).Width);
					for (int i = 0; i < nRowsToScan; i++) 
					{
						DataRow drowCurrent = dataTable.Rows[i];
						if (null != drowCurrent[dataColumn.ColumnName]) 
						{
							int nWidthField = (int)(grCD.MeasureString(drowCurrent.ItemArray[
								dataColumn.Ordinal].ToString(), dataGrid.Font).Width);
							nWidthColumn = Math.Max(nWidthColumn, nWidthField);
						}
					}
					// 10 pixels of padding beyond the widest text.
					gridColumn.Width = nWidthColumn + 10;
					grDefaultTableStyle.GridColumnStyles.Add(gridColumn);
				}
				dataGrid.TableStyles.Add(grDefaultTableStyle);
			} 
			catch (Exception e)
			{
				// Failures are logged, and the method still returns true.
				Msg.ErrorWithData(e.Message, e);
			} 
			finally 
			{
				// The measuring Graphics is released on every path.
				grCD.Dispose();
			}
			return true;
		
		} 

		/// <summary>
		/// Population mean and standard deviation (divides by N) of each layer's split feature over
		/// the whole training table. An empty table yields NaN.
		/// </summary>
		private bool calculateMeanAndStdDev(DataTable featureTable, int numLayers, int[] usedFeatureIdx,
			double[] mean, double[] stdDev)
		{
			// Two passes: the first sums to get the mean, and the second sums squared deviations
			// from it. Values 2, 4, 6 give mean 4, squared sum 8 and stdDev √(8/3) ≈ 1.633.
			double[] sum						= new double[numLayers];
			for (int i = 0; i < numLayers; i++)
			{
				sum[i]							= 0;
			}

			for (int j = 0; j < featureTable.Rows.Count; j++)
			{
				for (int i = 0; i < numLayers; i++)
				{
					// Cells are unboxed as double, so each split feature column must hold doubles.
					sum[i]						+= (double)featureTable.Rows[j][usedFeatureIdx[i]];
				}
			}

			double val							= 0.0;
			for (int i = 0; i < numLayers; i++)
			{
				mean[i]							= sum[i] / featureTable.Rows.Count;
				// The sum array is reused for the squared deviations.
				sum[i]							= 0.0f;
			}

			for (int j = 0; j < featureTable.Rows.Count; j++)
			{
				for (int i = 0; i < numLayers; i++)
				{
					val							= (double)featureTable.Rows[j][usedFeatureIdx[i]];
					sum[i]						+= (val - mean[i]) * (val - mean[i]);
				}
				
			}
			
			for (int i = 0; i < numLayers; i++)
			{
				// A feature that is constant gives stdDev 0. Every normalization in this class
				// maps that case to 0 instead of dividing.
				stdDev[i]						= Math.Sqrt (sum[i] / featureTable.Rows.Count);
			}


			return true;
		}

		/// <summary>
		/// Bins every training sample, not just this node's, in normalized units per layer, and
		/// copies the raw values into allSamplesFeats. Values beyond
		/// ±histNormalRange are counted as outliers and kept out of the bins.
		/// </summary>
		private bool getFeatureHistogram(DataTable featureTable, int numLayers, int[] usedFeatureIdx,
			double[] mean, double[] stdDev, double[,] allSamplesFeats ,FeatureHistogram[] featHist)
		{
			int n;

			for (int i = 0; i < numLayers; i++)
			{
				// Bins and outlier counts are reset for each level before counting.
				featHist[i].hist					= new double[numHistBins];
				for (n = 0; n < numHistBins; n++)
				{
					featHist[i].hist[n]				= 0;
				}
				featHist[i].numNegativeOutliers		= 0;
				featHist[i].numPositiveOutliers		= 0;
			}
			
			double featVal						= 0;
			double normFeatVal					= 0;
			int sampleIdx						= 0;
			foreach (DataRow dataRow in featureTable.Rows)
			{
				for (int i = 0; i < numLayers; i++)
				{
					featVal							= (double)dataRow[usedFeatureIdx[i]];
					// sampleIdx counts feature-table rows, and it is the row index into
					// allSamplesFeats.
					allSamplesFeats[sampleIdx, i]		= featVal;
					if (stdDev[i] != 0)
					{
						normFeatVal						= (featVal - mean[i]) / stdDev[i];
					}
					else
					{
						normFeatVal						= 0;
					}
					
					// Exactly 10 is not an outlier and lands in bin 200. Anything above goes to
					// the outlier count, so histIndex never gets a value past the array.
					if (normFeatVal > histNormalRange)
					{
						featHist[i].numPositiveOutliers++;
					}
					else if (normFeatVal < -histNormalRange)
					{
						featHist[i].numNegativeOutliers++;
					}
					else
					{
						featHist[i].hist[histIndex(normFeatVal)]++;
					}
				}
				sampleIdx							+= 1;
			}
			// Scales each layer so its fullest bin becomes 1. Empty bins are skipped. A layer with
			// no binned samples keeps max at its initial value but divides nothing.
			double max							= double.MinValue;
			for (int i = 0; i < numLayers; i++)
			{
				// Max is found per level. Counts of 4 and 2 in two bins become 1 and 0.5.
				max								= double.MinValue;
				for (n = 0; n < numHistBins; n++)
				{
					if (featHist[i].hist[n] > max)
					{
						max						= featHist[i].hist[n];
					}
				}
				for (n = 0; n < numHistBins; n++)
				{
					if (featHist[i].hist[n] > 0)
					{
						featHist[i].hist[n]		/= max;
					}
				}

			}

			return true;
		}
		#endregion Private methods

		#region Event Handlers

		#region Gui Control event handlers

		/// <summary>
		/// expandButton, expands or shrinks the gridview panel
		/// </summary>
		/// <param name="sender">Button sender</param>
		/// <param name="e">Event parameter</param>
		private void expandButton_Click(object sender, EventArgs e)
		{
			// Flips between the collapsed and expanded grid layouts.
			ToogleGridViedPanelExpansion();
		}

		/// <summary>
		/// Label check state change handler, shows or hides the lines of that label
		/// </summary>
		/// <param name="e">Specifies item changed event arguments</param>
		private void labelListView_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// The unchecked branch hides a label's lines by detaching them from the chart area,
			// and the checked branch reattaches them. Series index i matches node sample i, as
			// built in displayParallelCoordinatePlot.
			if (isChartReady)
			{
				// CurrentValue is the state before the click, so Checked means the item is being
				// unchecked and its lines removed.
				if (e.CurrentValue == CheckState.Checked)
				{
					// removing
					for (int i = 0; i < numNodeSamples; i++)
					{
				
						// labelList[e.Index] is the label of the clicked item, because items were
						// added in labelList order.
						if (sampleLabel[i] == (int)labelList[e.Index])
						{
							// Detaching from the chart area hides the series without deleting it,
							// so its position in chart1.Series stays equal to the node position.
							chart1.Series[i].ChartArea = "";
						}
					}
				}
				else
				{
					// adding
					for (int i = 0; i < numNodeSamples; i++)
					{
				
						if (sampleLabel[i] == (int)labelList[e.Index])
						{
							chart1.Series[i].ChartArea = "Default";
						}
					}

					// In exclusive mode, checking one label unchecks the others. That re-enters
					// this handler for each of them.
					if (excusiveCheckBox.Checked)
					{
						for (int i = 0; i < labelList.Count; i++)
						{
							if (i != e.Index)
							{
								// Each uncheck fires this handler again and removes that label's
								// lines.
								labelListView.Items[i].Checked = false;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// all button handler, for recovering all the checked states
		/// </summary>
		private void allButton_Click(object sender, EventArgs e)
		{
			// Re-checking runs through ItemCheck, so every label's lines are reattached.
			if (isChartReady)
			{
				for (int i = 0; i < labelList.Count; i++)
				{
					labelListView.Items[i].Checked = true;
					// The first re-check may still uncheck the others while Exclusive is on.
					// Clearing Exclusive right after lets the remaining items stay checked.
					excusiveCheckBox.Checked = false;
				}
			}
		}

		/// <summary>
		/// exclusive handler, filter out other checked lists or make all list unchecked.
		/// </summary>
		private void excusiveCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Before data is loaded, labelList is null and the box toggles with no effect.
			// Clearing Exclusive changes no checks.
			if (labelList != null)
			{
				if (excusiveCheckBox.Checked)
				{
					// Keeps only the first checked label. If none was checked, the first one is
					// checked so the plot is never empty.
					bool atLeastOneLeftUnCheck = false;
					for (int i = 0; i < labelList.Count; i++)
					{
						if (!atLeastOneLeftUnCheck)
						{
							if (labelListView.Items[i].Checked)
							{
								atLeastOneLeftUnCheck = true;
							}
						}
						else
						{
							// Each uncheck fires ItemCheck, which hides that label's lines.
							if (labelListView.Items[i].Checked)
								labelListView.Items[i].Checked = false;
						}
					}
					if (!atLeastOneLeftUnCheck)
					{
						// Checking the first item shows its lines, and in exclusive mode its
						// handler unchecks any others.
						labelListView.Items[0].Checked = true;
					}
				}
			}
		}
		
		/// <summary>
		/// If sample info listview got double-clicked.
		/// </summary>
		private void sampleInfoDataGrid_DoubleClick(object sender, EventArgs e)
		{
			CurrencyManager cm				= (CurrencyManager)this.BindingContext[sampleInfoDataGrid.DataSource];
			DataRowView dataRowView			= (DataRowView)cm.Current;
			this.dataSourceDataSet.displayDataSampleImages(selectedSampleID);
		}
		#endregion Event Handlers

		/// <summary>
		/// Highlights the row's series in red, refreshes the rule table for that sample, and syncs
		/// the object explorer. The previously selected series is restored to its label color
		/// first.
		/// </summary>
		private void selectIndex(DataRowView draremex)
		{
			//单独放这个函数是因为这里的选中是正确的，
			//而在sampleInfoDataGrid_CurrentCellChanged里
			//用selectIndex(System.Convert.ToInt32 (((DataRowView)cm.Current)["Index"]))
			//得到的结果不正确。
			deselectASeries(lineSeries[this.selectedSampleIndex]);
			
			// The grid row's Index is the node position, which also names the series and indexes
			// the matrices.
			int cmIndex						= (int)draremex["Index"];
			Series selectedSeries				= lineSeries[cmIndex];
			
			selectedSeries.Color				= this.lineColors[sampleLabel[cmIndex]];
			selectedSeries.BorderWidth			= 1;
			selectedSeries						= lineSeries[cmIndex];
			
			selectedSeries.Color				= Color.Red;
			selectedSeries.BorderWidth			= 2;

			// The chart is repainted so the colour change shows at once.
			FormsUtil.Refresh(chart1);

			// Stored so the next selection can restore this series' label colour.
			selectedSampleIndex					= cmIndex;
			double val							= 0.0;
			for (int i = 0; i < numLayers; i++)
			{
				DataRow rule						= ruleTable.Rows[i];
				RTreeNode curNode					= (RTreeNode)branchNodes[(numLayers - i - 1)];
				// The rule values are read by cmIndex, the sample's position in this node, so
				// they hold whatever the grid's sort order.
				val									= featureMatrix[cmIndex, i];
				
				// Value and Normalized are rewritten for the chosen sample with six decimals,
				// matching createBranchingTable.
				rule["Value"]						= val.ToString("0.000000");
				rule["Normalized"]					= normFeatureMatrix[cmIndex, i].ToString("0.000000");
				if (val < curNode.Threshold)
				{
					rule["Rule"]						= ">";
				}
				else if (val > curNode.Threshold)
				{
					rule["Rule"]						= "<";
				}
				else
				{
					rule["Rule"]						= "=";
				}
			}
			// Rule grid repainted so the rewritten cells show.
			FormsUtil.Refresh(ruleDataGrid);

			int theSampleID = (int)draremex["Sample ID"];
			double theSampleWeight = (double)draremex["weight"];
			// The ID is updated here, so callers comparing the old and new selectedSampleID decide
			// whether to broadcast.
			selectedSampleID = theSampleID;
			// The object explorer is pointed at the Feature object whose ID is the data set
			// sample's ObjectID.
			MainForm.Instance.SVCellObjectExplorer.SelectedObject = ObjectManager.Instance.GetObject(
				typeof(DravoNia.Imaging.Feature),
				dataSourceDataSet[theSampleID].ObjectID);
		}

		/// <summary>
		/// Finds the grid row whose "Index" equals index, searching the sorted or filtered view,
		/// and selects it. If no row matches, the current row stays as it is.
		/// </summary>
		private void selectIndex(int index)
		{
			CurrencyManager cm				= (CurrencyManager)this.BindingContext[this.sampleInfoDataGrid.DataSource];
			
			// The currency manager's list is the grid's current view, so positions follow the
			// grid's sort order, not table row order.
			DataView realDataView			= (DataView)cm.List;
			DataTable dataTable = realDataView.Table;
			int k							= 0;
			for (int i = 0; i < realDataView.Count; i++)
			{
				k								= (int)realDataView[i].Row["Index"];
				if (k == index)
				{
					// Moving Position changes the grid's current row to the found one.
					cm.Position					= i;
					break;
				}
			}

			// Runs for whichever row is current, so an index with no match (such as -1) re-selects
			// the existing row.
			selectIndex((DataRowView)cm.Current);
		}

		/// <summary>
		/// Method for reflecting the data sample selection changing from outside
		/// </summary>
		/// <param name="sample">ID of the selected sample</param>
		public void SelectSample(int sample)
		{
			// Selects by sample ID. When the ID differs from the current one, it raises
			// DataSelectionChanged with the requested ID as added and the previous one as old.
			int oldSample = selectedSampleID;

			if (sample != oldSample)
			{
				this.selectIndex(getIndex(sample));
				int[] newSample = new int[] {sample};
				OnDataSelectionChanged(newSample, new int[] {oldSample});
			}
		}

		/// <summary>
		/// Selects by node position and raises DataSelectionChanged only when the sample ID
		/// actually changed.
		/// </summary>
		public void SelectIndex(int index)
		{
			// The old ID is captured before selection so the change can be detected afterwards.
			int oldSampleID = selectedSampleID;

			this.selectIndex(index);

			if (selectedSampleID != oldSampleID)
			{
				int[] newSampleID = new int[] {selectedSampleID};
				OnDataSelectionChanged(newSampleID, new int[] {oldSampleID});
			}
		}
		
		/// <summary>
		/// Grid-driven counterpart of SelectIndex(int); it raises the event only when the sample ID
		/// changed.
		/// </summary>
		private void SelectIndex(DataRowView draremex)
		{
			int oldSampleID = selectedSampleID;

			this.selectIndex(draremex);

			if (selectedSampleID != oldSampleID)
			{
				int[] newSampleID = new int[] {selectedSampleID};
				OnDataSelectionChanged(newSampleID, new int[] {oldSampleID});
			}
		}

		/// <summary>
		/// Returns -1 when the sample ID is not in this node.
		/// </summary>
		private int getIndex(int sample)
		{
			// The ArrayList holds boxed ints, so IndexOf matches by value and returns the first
			// node position holding that ID.
			int index						= this.sampleIndexArray.IndexOf(sample);
			return index;
		}

		#endregion Event Handlers

		/// <summary>
		/// Opens a histogram window for the clicked level's feature, with per-label series and an
		/// "ALL" series in red. The per-label data are gathered from every sample in the data set.
		/// </summary>
		private void ruleDataGrid_DoubleClick(object sender, EventArgs e)
		{
			DataGridCell currentCell		= this.ruleDataGrid.CurrentCell;

			int ruleIdx						= currentCell.RowNumber;
			
			if ( (ruleIdx < 0) || (ruleIdx >= this.numLayers) )
			{
				return;
			}

			int numCategories				= this.dataSourceDataSet.NumCategories;

			double[][] allData				= new double[numCategories + 1][];
			allData[numCategories]			= new double[this.dataSourceDataSet.NumSamples];
			int i							= this.usedFeatureIdx[ruleIdx];
			Series[] histSeries				= new Series[numCategories + 1];
			int j;
			for (j = 0; j < numCategories; j++)
			{
				histSeries[j]				= new Series(dataSourceDataSet.LabelNames[j]);
				histSeries[j].Color			= this.lineColors[j];
				histSeries[j].BorderWidth	= 4;
				histSeries[j].ChartType		= "Line";
			}
			histSeries[j]					= new Series("ALL");
			histSeries[j].Color				= Color.Red;
			histSeries[j].BorderWidth		= 5;
			histSeries[j].ChartType			= "Line";


			int[][] srcIndexArray			= new int[numCategories + 1][];
			ArrayList[] labelArrayList		= new ArrayList[numCategories];
			for (j = 0; j < numCategories; j++)
			{
				labelArrayList[j]			= new ArrayList();
			}
			for (j = 0; j < this.dataSourceDataSet.NumSamples; j++)
			{
				RTreeDataSample curSample	= this.dataSourceDataSet[j];
				allData[numCategories][j]	= curSample.Features[i];
				labelArrayList[curSample.Label].Add(j);
			}
			for (j = 0; j < numCategories; j++)
			{
				allData[j]					= new double[labelArrayList[j].Count];
				srcIndexArray[j]			= new int[labelArrayList[j].Count];
				for (int k = 0; k < labelArrayList[j].Count; k++)
				{
					srcIndexArray[j][k]			= (int)labelArrayList[j][k];
					allData[j][k]				= allData[numCategories][srcIndexArray[j][k]];
				}
			}

			string featName					= (string)
				dataSourceDataSet[RTreeDataSet.Index.NameOfFeature, i];

			HistogramPlot theHistPlot		= new HistogramPlot();
			theHistPlot.Chart.Legend.Enabled		= true;
			theHistPlot.Chart.Legend.LegendStyle	= LegendStyle.Column;
			theHistPlot.Chart.Legend.Docking		= LegendDocking.Right;
			theHistPlot.Chart.Legend.InsideChartArea = "";
			theHistPlot.Dock				= DockStyle.Fill;
			Form tmpForm					= new Form();
			tmpForm.Controls.Add(theHistPlot);
			tmpForm.Text						= "(" + i + ") " + featName;
			tmpForm.Width					= 500;
			tmpForm.Height					= 300;
			tmpForm.MdiParent				= MainForm.Instance;
			tmpForm.Show();

		}

		#region DataLink Members

		/// <summary>
		/// Raised only when broadcasting is on and someone subscribed; added holds the new ID, old
		/// the previous one.
		/// </summary>
		private void OnDataSelectionChanged(IList<int> added, IList<int> old)
		{
			if (dataLinkBroadcastingEnabled && this.DataSelectionChanged != null)
			{
				this.DataSelectionChanged(this, 
					new DataLinkEventArgs2(added, old));
			}
		}
		/// <summary>
		/// Nothing is raised for a null or empty ID list.
		/// </summary>
		protected virtual void OnDataRemoved(IList<int> ids)
		{
			if (dataLinkBroadcastingEnabled)
				if (this.DataRemoved != null && ids != null && ids.Count > 0)
					this.DataRemoved(this, new DataLinkEventArgs(ids));
		}

		/// <summary>
		/// Ignores its own broadcasts and empty selections. It calls the lowercase selectIndex so
		/// that it does not echo the event back to linked views.
		/// </summary>
		protected virtual void HandleDataSelected(object sender, DataLinkEventArgs2 e)
		{
			// Self-sent events are dropped so the panel does not react to its own broadcast.
			if (!dataLinkListeningEnabled || this == sender)
			{
				return;
			}

			if (e.AddedDataIDs.Count < 1)
			{
				return;
			}

			// Only the first added ID is used. An ID not in this node maps to -1, which leaves the
			// current row selected.
			this.selectIndex(this.getIndex(e.AddedDataIDs[0]));

		}

		#endregion DataLink Members

		/// <summary>
		/// Always returns true; the state flag decides which direction to go.
		/// </summary>
		public bool ToogleGridViedPanelExpansion()
		{
			if (this.gridViewPanelExpanded)
			{
				this.ShrinkGridViewPanel();
			}
			else
			{
				this.ExpandGridViewPanel();
			}
			return true;
		}

		/// <summary>
		/// Already expanded returns at once. Otherwise the grids and splitter are shown and the
		/// button shows the shrink arrow.
		/// </summary>
		public bool ExpandGridViewPanel()
		{
			if (this.gridViewPanelExpanded)
				return true;

			this.expandButton.Image = Resources.GreenDownArrow.ToBitmap();
			this.expandButton.Tooltip = "Shrink";
			this.middleSplitter.Visible = true;
			this.dataGridPanel.Visible = true;
			this.gridViewPanelExpanded = true;

			return true;
		}

		/// <summary>
		/// The current grid height is stored before hiding the grids.
		/// </summary>
		public bool ShrinkGridViewPanel()
		{
			// Already collapsed returns at once, so the saved height is not overwritten by a
			// hidden panel.
			if (!this.gridViewPanelExpanded)
				return true;

			// Save the panels height for recovering use.
			this.dataGridHeight			= this.dataGridPanel.Height;

			// The button switches to the up arrow and the expand tooltip while the grids and
			// splitter are hidden.
			this.expandButton.Image				= Resources.GreenUpArrow.ToBitmap();
			this.expandButton.Tooltip			= "Expand";
			this.middleSplitter.Visible	= false;
			this.dataGridPanel.Visible	= false;
			this.gridViewPanelExpanded = false;

			return true;
		}

		/// <summary>
		/// Maps a normalized value to its bin. A value of 2.35 gives (int)23.5 + 100 = 123, and
		/// -2.35 gives 100 - 23 = 77. The caller must first clamp the value to [-10, 10]: 10.0 maps
		/// to index 200, the last bin, and anything larger would run past the array.
		/// </summary>
		private int histIndex(double norm)
		{
			if (norm >= 0)
			{
				return (int)(norm * inverseInterval) + numHistRange;
			}
			else
			{
				// Truncation is toward zero, so -0.05 gives 100 - 0 = 100, the same bin as 0.05.
				return numHistRange - (int)((- norm) * inverseInterval);
			}
		}

	    /// <summary>
	    /// Draws the density bars over the chart after Dundas renders it, one per tree level at x
	    /// in [level, level + histPlotWidth]. It uses the current Y view so the bars follow
	    /// zooming.
	    /// </summary>
	    private void chart1_PostPaint(object sender, ChartPaintEventArgs e)
		{
			// PostPaint fires for several chart elements; only the Default chart area draws the
			// bars.
			if (sender is ChartArea)
			{
				ChartArea area				= (ChartArea)sender;
				if (area.Name == "Default")
				{
					double xx				= 0;
					double yy				= histPlotWidth;
					// The current Y view, so the bars span the zoomed range, not the full axis.
					double clickedYMin		= chart1.ChartAreas["Default"].AxisY.View.GetViewMinimum();
					double clickedYMax		= chart1.ChartAreas["Default"].AxisY.View.GetViewMaximum();
					Graphics graph = e.ChartGraphics.Graphics;
					float tmpX				= 0;
					float tmpY				= 0;
					// Axis values become relative chart positions here and are converted to pixels
					// with GetAbsolutePoint below.
					float startY			= (float)e.ChartGraphics.GetPositionFromAxis("Default", 
						AxisName.Y, clickedYMin);
					float endY				= (float)e.ChartGraphics.GetPositionFromAxis("Default",
						AxisName.Y, clickedYMax);
					PointF point1			= PointF.Empty;
					PointF point2			= PointF.Empty;
					for (int layerIdx = 0; layerIdx < numLayers; layerIdx++)
					{
						xx						= layerIdx;
						yy						= xx + histPlotWidth;
						tmpX					= (float)e.ChartGraphics.GetPositionFromAxis("Default", 
							AxisName.X, xx);
						tmpY					= (float)e.ChartGraphics.GetPositionFromAxis("Default", 
							AxisName.X, yy);
						point1.X				= tmpX;
						// point1 takes the view maximum, making it the upper-left corner, and
						// point2 takes the view minimum at the lower right.
						point1.Y				= endY;
						point2.X				= tmpY;
						point2.Y				= startY;
						point1					= e.ChartGraphics.GetAbsolutePoint(point1);
						point2					= e.ChartGraphics.GetAbsolutePoint(point2);
						
						// branchNodes is stored deepest first, so layer 0 reads the last entry.
						// Every per-layer lookup in this class uses numLayers - i - 1.
						RTreeNode curBranch		= (RTreeNode)branchNodes[(numLayers - layerIdx - 1)];
						double thresholdVal		= curBranch.Threshold;
						double normThresholdVal	= this.stdDev[layerIdx] == 0 ? 0 :
							(thresholdVal - this.mean[layerIdx]) / this.stdDev[layerIdx];

						// The last level is flagged so its threshold label is drawn to the left of
						// its bar.
						drawHistogram(point1, point2, this.featureHistogram[layerIdx],
							clickedYMin, clickedYMax, thresholdVal, normThresholdVal,
							(layerIdx == (numLayers - 1)), graph);
					}
				}
			}
		}

		private void drawHistogram_new(PointF upperLeft, PointF lowerRight, FeatureHistogram featHist, 
			double yMin, double yMax, Graphics graph)
		{
			int x1 = (int) upperLeft.X;
			int y1 = (int) upperLeft.Y;
			int x2 = (int) lowerRight.X;
			int y2 = (int) lowerRight.Y;
			int histIndexMin = histIndex(yMax);
			int histIndexMax = histIndex(yMin);

			int height = y2 - y1 + 1;
			double scale = (double) height * histPlotWidth / (yMax - yMin);

			double yPos = upperLeft.Y;
			int start = (int) yPos;
			int end = 0;
			int intensity = (int)(255.0 * (1.0 - featHist.hist[histIndexMax]));
			int intensity2 = 0;
			int color = 0;
			double delta = 0;
			double colNew = 0;
			for (int i = histIndexMin - 1; i >= histIndexMax; i--)
			{
				yPos += scale;
				end = (int) yPos;
				intensity2 = (int)(255.0 * (1.0 - featHist.hist[i]));
				delta = (double) (intensity2 - intensity) / (double) (end - start + 1);
				colNew = intensity;
				for (int j = start; j <= end; j++)
				{
					color = (int) colNew;
					Color theColor = Color.FromArgb(color, color, color);
					Pen pen = new Pen(theColor, 1.0f);
					graph.DrawLine(pen, x1, j, x2, j);
					colNew += delta;
				}
				start = end;
				intensity = intensity2;
			}

			Pen onePen = new Pen(Color.DarkGray, 1.0f);
			graph.DrawRectangle(onePen, x1, y1, x2 - x1 + 1, y2 - y1 + 1);
		}

		/// <summary>
		/// Paints one density bar a pixel row at a time, from yMax at the top down to yMin. It then
		/// outlines the bar and marks the branch threshold with a blue line and its raw value.
		/// </summary>
		private void drawHistogram(PointF upperLeft, PointF lowerRight, FeatureHistogram featHist, 
			double yMin, double yMax, double threshold, double normalizedThreshold,
			bool isLastLayer, Graphics graph)
		{
			// Corners are truncated to whole pixels before the rows are walked.
			int x1								= (int)upperLeft.X;
			int y1								= (int)upperLeft.Y;
			int x2								= (int)lowerRight.X;
			int y2								= (int)lowerRight.Y;

			int height							= y2 - y1 + 1;
			// Axis units per pixel row. For a view from -3 to 3 over 300 rows, each row covers
			// 0.02.
			double scale							= (double)(yMax - yMin) / (double) height;

			// Row 0 is the top of the bar, at the view maximum. Each later row steps down by
			// scale.
			double yPos							= yMax;
			int intensity						= 0;
			// The white fill doubles as the colour for empty bins, which the loop skips.
			graph.FillRectangle(Brushes.White, x1, y1, x2 - x1 + 1, y2 - y1 + 1);
			for (int i = 0; i < height; i++)
			{
				// Each pixel row is shaded from the interpolated density at its axis value.
				intensity							= getHistColorIntensity(featHist, yPos);
				// Rows with intensity 255 are left as the white fill, so empty bins cost no draw
				// call.
				if (intensity < 255)
				{
					Color theColor						= Color.FromArgb(intensity, intensity, intensity);
					Pen pen								= new Pen(theColor, 1.0f);
					graph.DrawLine(pen, x1, y1 + i, x2, y1 + i);
				}
				yPos -= scale;
			}

			Pen onePen							= new Pen(Color.DarkGray, 1.0f);
			graph.DrawRectangle(onePen, x1, y1, x2 - x1 + 1, y2 - y1 + 1);
			bool thresholdInBoundary				= true;
			// The threshold row is rounded to the nearest pixel. When it falls outside the bar it
			// is pushed off-canvas and the marker is skipped.
			int posY								= (int)((yMax - normalizedThreshold) / scale + 0.5); 
		    if (posY <= 0)
			{
				posY								= -10;
				thresholdInBoundary					= false;
			}
			else if (posY > height)
			{
				posY								= height + 10;
				thresholdInBoundary					= false;
			}

			if (thresholdInBoundary)
			{
				graph.DrawLine(new Pen(Color.Blue, 1.0f), x1, y1 + posY, x2, y1 + posY);
				Font theFont						= new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
				string valStr						= threshold.ToString("0.00");
				// The last level's marker and label go to the left of its bar, and the other
				// levels' go to the right. This keeps the label inside the plot on the final
				// column.
				if (isLastLayer)
				{
					// Five vertical strokes whose height grows with distance from the bar. This
					// forms a small wedge whose tip touches the bar's left edge.
					for (int i = 1; i <= 5; i++)
					{
						graph.DrawLine(new Pen(Color.Blue, 1.0f), x1 - i + 1, 
							y1 - (i - 1) + posY, x1 - i + 1, y1 + (i - 1) + posY);
					}
					Size theSize							= TextRenderer.MeasureText(valStr, theFont);
					// The text is right-aligned so it ends one pixel left of the wedge.
					graph.DrawString(valStr, theFont, Brushes.Blue, x1 - theSize.Width - 1, 
						y1 + posY - 3);
				}
				else
				{
					// Same wedge on the right side, tip one pixel past the bar's right edge.
					for (int i = 1; i <= 5; i++)
					{
						graph.DrawLine(new Pen(Color.Blue, 1.0f), x2 + i, 
							y1 - (i - 1) + posY, x2 + i, y1 + (i - 1) + posY);
					}
					// Threshold text starts just right of the wedge, roughly centred on the marker
					// line.
					graph.DrawString(valStr, theFont, Brushes.Blue, x2 + 5, 
						y1 + posY - 3);
				}
			}
		}
		
		private bool updateDataSampleClassifiedResult()
		{
			DataTable ruleSet				= (DataTable)sampleInfoDataGrid.DataSource;
			for (int i = 0; i < ruleSet.Rows.Count; i++)
			{
				int tmpIndex				= (int)ruleSet.Rows[i]["Sample ID"];
				RTreeDataSample tmpSample	= dataSourceDataSet[tmpIndex];
				ruleSet.Rows[i]["Classified"] = dataSourceDataSet.LabelNames[tmpSample.ClassifiedCategory];
			}
			ruleSet.AcceptChanges();
			return true;
		}

		/// <summary>
		/// Converts a normalized axis value into a gray level from 0 (densest bin) to 255 (empty).
		/// It interpolates linearly between neighbouring bins, so the density bar shades smoothly
		/// along its height.
		/// </summary>
		private int getHistColorIntensity(FeatureHistogram featHist, double featVal)
		{
			#region Get average relative frequency using interpolation
			double avgRelFreq					= 0;
			int histArrayIdxBelow				= 0;
			int histArrayIdxAbove				= 0;
			if (featVal >= 0)
			{
				// For non-negative values, histArrayIdxAbove is the bin containing the value.
				// Interpolation runs toward the next bin up: 2.35 uses bin 123, blended halfway
				// toward 124.
				histArrayIdxBelow					= (int)(featVal * inverseInterval);
				histArrayIdxAbove					= numHistRange + histArrayIdxBelow;
				// Values at or beyond the top bin range get no interpolation. Their relative
				// frequency stays 0, so they draw as white.
				if (histArrayIdxAbove < 200)
				{
					// A value exactly on a bin edge takes that bin's frequency with no blending.
					if (featVal == 0.1 * histArrayIdxBelow)
					{
						avgRelFreq					= featHist.hist[histArrayIdxAbove];
					}
					else
					{
						avgRelFreq					= featHist.hist[histArrayIdxAbove] + 
							(featHist.hist[histArrayIdxAbove + 1] - featHist.hist[histArrayIdxAbove]) *
							(featVal * inverseInterval - histArrayIdxBelow);
					}
				}
			}
			else
			{
				// For negative values, -2.35 maps to bin 77 and blends halfway toward bin 76,
				// mirroring the positive side.
				histArrayIdxBelow					= (int)((-featVal) * inverseInterval);
				histArrayIdxAbove					= numHistRange - histArrayIdxBelow;
				// On the negative side, index 0 and below are left white for the same reason. This
				// also keeps the index - 1 lookup in range.
				if (histArrayIdxAbove > 0)
				{
					if (featVal == 0.1 * histArrayIdxBelow)
					{
						avgRelFreq					= featHist.hist[histArrayIdxAbove];
					}
					else
					{
						avgRelFreq					= featHist.hist[histArrayIdxAbove] + 
							(featHist.hist[histArrayIdxAbove - 1] - featHist.hist[histArrayIdxAbove]) *
							(-histArrayIdxBelow - featVal * inverseInterval);
					}
				}
			}
		#endregion
			// Relative frequencies are already scaled so the fullest bin is 1. A frequency of 0.4
			// gives 255 - 102 = 153.
			int theColor						= 255 - (int)(255.0 * avgRelFreq);

			// Clamped to 0..255 so the value is a valid colour component.
			if (theColor < 0)
			{
				theColor						= 0;
			}
			if (theColor > 255)
			{
				theColor						= 255;
			}

			return theColor;
		}
	}
}
