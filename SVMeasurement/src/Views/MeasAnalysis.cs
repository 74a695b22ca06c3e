/*
 * A WinForms control that shows per-feature values for cell groups and channels in a tree list
 * and, once it sits inside a RecognitionFrame, a histogram plot. UpdateData stores the group,
 * channel, feature-name and object lists and hands them to the tree list for display. A row
 * selected by the user, or by SelectCVFeature, passes its display and database names to
 * doCVFeatureSelection through the tree list's selection event. The histogram is built lazily,
 * because it needs the hosting frame. Feature names are kept as lists of string arrays and
 * flattened on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using ValbeVioMgd;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Examination.Magnifier;
using ValbeVio.Sequence;

using BradaTo.Shared.Notification;
using DravoNia.Imaging;
using DravoNia.Imaging.Layers;
using DravoNia.Imaging.Processors;

namespace ValbeVio.SVMeasurement.Views
{
    public class MeasAnalysis : UserControl
    {
        private DevComponents.DotNetBar.ExpandableSplitter verticalSplitter;


        #region Private members
        private ArrayList groupNames;
		private ArrayList channelImages;       
		/// <summary>
		/// Each element is cast to string[] when flattened, so any other element type makes
		/// FeatureDBNames throw InvalidCastException.
		/// </summary>
		private ArrayList featDBNameList;      // double array containing all feature names
		private ArrayList featGUINameList;     // double array containing all feature names
        private ArrayList objectList;
        private ArrayList objectIdList;
		private int currGroupIndex = -1;
		private string featName;
		private string featDBName;
		HistogramPlot histChart;
        int[] currObjectIds;
		/// <summary>
		/// Raised by UpdateData each time a new data set is accepted.
		/// </summary>
		bool resetMontage;
        ArrayList cbSortedCells;

        /// <summary>
        /// Starts null; in this class only the RoiSelections setter assigns it.
        /// </summary>
        protected Dictionary<string, FeatureOverlaySettings> roiSelections;
        #endregion


		#region Public members
        public Dictionary<string, FeatureOverlaySettings> RoiSelections
        {
            get { return roiSelections; }
            set { roiSelections = value; }
        }

        public MeasCVTreeListView MeasCVTreeListView
        { get { return measCVTreeListView; } }

        public ArrayList FeatDBNameList
        { get { return featDBNameList; } }

        /// <summary>
        /// Flattens the per-group arrays in order: {"a","b"} and {"c"} give {"a","b","c"}. A null
        /// list gives an empty array rather than null.
        /// </summary>
        public string[] FeatureDBNames
        {
            get
            {
                ArrayList list = new ArrayList();
                if (featDBNameList != null)
                {
                    foreach (string[] names in featDBNameList)
                        list.AddRange(names);
                }
                string[] allNames = new string[list.Count];
                list.CopyTo(allNames);
                return allNames;
            }
        }
        /// <summary>
        /// Same flattening as FeatureDBNames, applied to the display names.
        /// </summary>
        public string[] FeatureGUINames
        {
            get
            {
                ArrayList list = new ArrayList();
                if (featGUINameList != null)
                {
                    foreach (string[] names in featGUINameList)
                        list.AddRange(names);
                }
                string[] allNames = new string[list.Count];
                list.CopyTo(allNames);
                return allNames;
            }
        }

		public MeasAnalysis()
		{
            // Must run first, because it creates measCVTreeListView, which the next two lines
            // dereference.
            InitializeComponent();
            measCVTreeListView.CVTreeListView.SelectedIndexChanged += new EventHandler(CVTreeListView_SelectedIndexChanged);
            measCVTreeListView.CVTreeListView.ColumnClick += new ColumnClickEventHandler(CVTreeListView_ColumnClick);

            // A control still in its constructor has no parent form, so FindForm returns null here
            // and no chart is made. UpdateFeatureHistogram retries once the control is hosted.
            InitializeHistogramChart();
		}

        /// <summary>
        /// Builds the chart only when the hosting form is a RecognitionFrame. Otherwise any
        /// existing chart is disposed and cleared, so histChart is non-null only while inside such
        /// a frame.
        /// </summary>
        private void InitializeHistogramChart()
        {
            RecognitionFrame frame = FindForm() as RecognitionFrame;
            if (frame == null)
            {
                if (histChart != null)
                {
                    histChart.Dispose();
                    histChart = null;
                }
                return;
            }

            histChart = new HistogramPlot();
            histChart.DataSelectionChanged += new DataLinkEventHandler2(HistogramChartPanel_DataSelected);

            // Add to control switcher
            frame.Charts.InitializeControls(
                new Control[] { histChart },
                new string[] { "Histogram" },
                new Icon[] { Properties.Resources.HistogramIcon });

            // Brings the newly registered plot to the front of the frame's corner area.
            frame.ActiveCornerControl = RecognitionFrame.CornerControl.Plot;

            // Hook into the magnify-on-mouse-over system.
            Magnifier.AddMagnifiedControl(histChart);
        }
		#endregion


		#region Public method

		/// <summary>
		/// Returns false and changes no state if any of the first seven lists is null.
		/// theUncheckedIdList may be null and is passed through unchecked.
		/// </summary>
		public bool UpdateData(ArrayList theGroupNames, ArrayList theChannelImages, 
			ArrayList theFeatDBNameList, ArrayList theFeatGUINameList, ArrayList theFeatDataList,
            ArrayList theObjectList, ArrayList theObjectIdList, ArrayList theUncheckedIdList)
		{
			if( theGroupNames == null || theChannelImages == null || theFeatDBNameList == null ||
				theFeatGUINameList == null ||  theFeatDataList == null || theObjectList == null ||
                theObjectIdList == null)
                return false;

            // Store data

            groupNames = theGroupNames;                // Cell group names
			channelImages = theChannelImages;          // Color channel image names
			featDBNameList =  theFeatDBNameList;       // DB based feature name for selected cell groups
			featGUINameList = theFeatGUINameList;      // "Pretty" GUI based feature name.
		
			if( theObjectList != null )
				objectList = theObjectList;
			if( theObjectIdList != null )
				objectIdList = theObjectIdList;

			resetMontage = true;

			// UpdateCV takes the GUI names before the DB names, the reverse of this method's
			// parameter order.
			measCVTreeListView.UpdateCV(theGroupNames, theChannelImages, theFeatGUINameList, theFeatDBNameList, theFeatDataList, theUncheckedIdList);
			return true;
		}
		#endregion

		#region Private drawing methods
		
		#region Event handling
		// A bar has been selected in the histogram
		private void HistogramChartPanel_DataSelected(object sender, DataLinkEventArgs2 e)
		{
		}

		// select an item in CV tree list view.
		// Nothing is done when no item is selected.
		private void CVTreeListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Use the first selected item, return if there is none
			TreeListView treelistView = sender as TreeListView;
			if( treelistView == null || treelistView.SelectedItems == null ||
				treelistView.SelectedItems.Count == 0 )
				return;	

			// The display name comes from the first subitem and the database name from the item's
			// Name. SelectCVFeature matches on these same two fields.
			string currFeatureName = treelistView.SelectedItems[0].SubItems[0].Text;
			string currFeatureInDB = treelistView.SelectedItems[0].Name;

			doCVFeatureSelection(currFeatureName, currFeatureInDB);
		}

        // Public methods called to select a CV feature.
        public void SelectCVFeature(string featName, string featDBName)
        {
            ListView lv = MeasCVTreeListView.CVTreeListView;
            if (lv == null) return;

            // Linear scan that stops at the first row matching both names; if none matches, the
            // selection is left unchanged. Setting Selected relies on the selection-changed event
            // to run the handling.
            foreach (TreeListViewItem item in lv.Items)
            {
                if (item.SubItems.Count > 0 && item.SubItems[0].Text == featName &&
                    item.Name == featDBName)
                {
                    // Just make the item selected.  Handling is done in another method.
                    item.Selected = true;
                    break;
                }
            }   
         }

        // Update CV selection without event trigger
        protected void doCVFeatureSelection(string featName, string featDBName)
		{
        } 

		// Select CV column
		private void CVTreeListView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
		}
		#endregion

		#region Histogram methods
		// Called to update the feature's chart.
		private bool UpdateFeatureHistogram(Measure featName, int[] objectIds)
		{
			// A null feature or id array gives false before any chart work.
			if( objectIds == null || featName == null )
				return false;

			// We pass 0 to the plot for the CellID because it really doesn't
			// matter right now.  The data sent in is for this feature in the
			// cells currently selected so that's all we need to plot.
            if ( histChart == null) InitializeHistogramChart();
            // Still null when the control is not in a RecognitionFrame; the method then reports
            // true without plotting.
            if ( histChart != null)
            {
                // Zero is passed for both leading arguments; only the object ids and the feature
                // drive the plot.
                histChart.Populate(0, 0, objectIds, null, featName);
                histChart.Visible = true;
            }
			return true;
		}
		#endregion

		#region Montage methods
        public bool UpdateFeatureMontage(string featName, string featDBName, 
            DravoNia.Imaging.Feature[] objects, int[] objectIds, DravoNia.Imaging.Image channelImg, bool forceReset)
        {
            return false;
        }
    #endregion
    #endregion

    #region Private variables

    private MeasCVTreeListView measCVTreeListView;

    private System.ComponentModel.IContainer components;
    #endregion
    protected override void Dispose( bool disposing )
    {
        if( disposing && (components != null) )
        {
            components.Dispose();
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
        this.measCVTreeListView = new ValbeVio.SVMeasurement.Views.MeasCVTreeListView();
        this.SuspendLayout();
        // 
        // measCVTreeListView
        // 
        this.measCVTreeListView.Dock = System.Windows.Forms.DockStyle.Fill;
        this.measCVTreeListView.Location = new System.Drawing.Point(0, 0);
        this.measCVTreeListView.Name = "measCVTreeListView";
        this.measCVTreeListView.Size = new System.Drawing.Size(250, 272);
        this.measCVTreeListView.TabIndex = 3;
        // 
        // MeasAnalysis
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.measCVTreeListView);
        this.Name = "MeasAnalysis";
        this.Size = new System.Drawing.Size(557, 272);
        this.ResumeLayout(false);

    }
    #endregion
    }
}
