/*
 * Adds a gallery-viewer (GV) mode to a DataPlot. A view-mode change turns GV mode on or off, and
 * the two modes are exclusive: GV mode switches off ordinary data-link broadcasting and listening,
 * switches on the GV equivalents, and captures the sample IDs currently selected in the explorer
 * tree. While GV mode is on, Populate plots only those captured IDs. A notified selection change
 * stores the selected samples and raises GVSelectionChanged. A removal from another broadcaster
 * drops the removed IDs and redraws the existing series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Utility;
using Dundas.Charting.WinControl;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.GUI;
namespace ValbeVio.MainGUI.Plots
{
    public class GVPlot : DataPlot, IGVControl, IGVDataLinkBroadcaster, IDataLinkBroadcaster, IGVDataLinkListener, IDataLinkListener
    {
        public bool IsInGVMode { get; protected set; }
        protected bool _focusLinkListeningEnabled;
        public bool GVModeBroadcastingEnabled 
        {
            get
            {
                return _focusLinkBroadcastingEnabled;
            }
            set
            {
                _focusLinkBroadcastingEnabled = value;
            }
        }

        protected bool _focusLinkBroadcastingEnabled;
        protected IList<int> _selectedGVSamples;
        public IList<int> GVSelectedSamples
        {
            // Lazily creates an empty list, so the getter does not return null even after the
            // setter assigns null.
            get { return _selectedGVSamples ?? (_selectedGVSamples = new List<int>()); }
            protected set { _selectedGVSamples = value; }
        }
        public int? GVExmainedSample { get; private set; } //sample which is examined and current in SliceViewer GV sample
        public bool GVModeLinkListeningEnabled 
        {
            get
            {
                return _focusLinkListeningEnabled;
            }
            set
            {
                _focusLinkListeningEnabled = value;
            }
        }

        /// <summary>
        /// Sends an empty DataLinkEventArgs, and only when GV broadcasting is enabled and something
        /// has subscribed.
        /// </summary>
        protected void onDataFocusedChanged()
        {
            if (this.GVModeBroadcastingEnabled && this.GVSelectionChanged != null)
            {
                this.GVSelectionChanged(this, new DataLinkEventArgs());
            }
        }

        /// <summary>
        /// The base selection is always applied; the GV copy and the event follow only when
        /// selection is allowed and notify is true, so silent selections are not rebroadcast.
        /// </summary>
        internal override void SetSelection(DataPointInfo[] points, bool selected, bool notify)
        {
            base.SetSelection(points, selected, notify);
            if (!AllowSelection)
            {
                return;
            }
            if (!notify)
            {
                return;
            }
            this.GVSelectedSamples = this.SelectedSamples;
            onDataFocusedChanged();
        }
        public virtual void TurnOffGVMode()
        {
            // Turning off clears GVSampleIDs to an empty list, so later removal notifications find
            // nothing to drop.
            DataLinkBroadcastingEnabled = true;
            DataLinkListeningEnabled = true;
            GVModeBroadcastingEnabled = false;
            GVModeLinkListeningEnabled = false;
            GVSampleIDs = new List<int>();
            IsInGVMode = false;
        }

        public EventHandler<EventArg<ViewMode>> GVViewModeChangedHandler
        {
            get { return this.HandleViewModeChanged; }
        }
        
        public virtual void TurnOnGVMode()
        {
            DataLinkBroadcastingEnabled = false;
            DataLinkListeningEnabled = false;
            GVModeBroadcastingEnabled = true;
            GVModeLinkListeningEnabled = true;
            // ToList takes a snapshot, so later changes to the tree selection do not alter the GV
            // samples until GV mode is turned on again.
            GVSampleIDs = MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedSamples.ToList<int>();
            IsInGVMode = true;
        }

        public void HandleViewModeChanged(object sender, EventArg<ViewMode> e) 
        {
            if (e.Value == ViewMode.GalleryViewer)
            {
                TurnOnGVMode();
            }
            else
            {
                TurnOffGVMode();
            }
        }

        public void HandleGVModelRemoved(object sender, DataLinkEventArgs arg)
        {
            // Ignores its own broadcasts, missing ID lists, and any call made before either mode
            // switch has set GVSampleIDs.
            if (arg.DataIDs == null || sender == this || GVSampleIDs == null)
            {
                return;
            }
            // With GVSampleIDs {3,5,7} and removed IDs {5,9}, only 5 matches and GVSampleIDs
            // becomes {3,7}.
            foreach(var i in from id in arg.DataIDs where GVSampleIDs.Contains(id) select id)
                GVSampleIDs.Remove(i);
            int[][] samples = new int[1][] { GVSampleIDs.ToArray<int>() };
            // The IDs are pruned even when the plot is empty; only the redraw is skipped.
            if (this.IsEmpty)
            {
                return;
            }

            // Reuses the chart's first ids.Length series, so the redraw keeps the current series
            // objects.
            int d = this.ids.Length;
            Series[] ss = new Series[d];
            for (int s = 0; s < d; s++)
            {
                ss[s] = this.chart.Series[s];
            }
            // Passes the pruned IDs as a single sample group, together with the current Z, T,
            // groups and measures.
            base.Populate(Z, T, samples, groups, ss, this.Measures);

        }

        /// <summary>
        /// These two handlers are empty here; subclasses may override them.
        /// </summary>
        public virtual void HandleGVModelSelectionChanged(object sender, DataLinkEventArgs arg)
        {

        }

        public virtual void HandleGVModelExmaineChanged(object sender, DataLinkEventArgs arg)
        {

        }

        public IList<int> GVSampleIDs
        {
            get;
            private set;       
        }

        public override void Populate(int z, int t, int[][] samples, object[] groups, Series[] series, params Measure[] measures)
        {//In GV mode, populate by the GV samples, else by the given samples.
            if (IsInGVMode)
            {
                samples = new int[1][] { this.GVSampleIDs.ToArray<int>() };
            }
            base.Populate(z, t, samples, groups, series, measures);
        }

        public event EventHandler GVDataSorted;
        public event DataLinkEventHandler GVSelectionChanged;
        public event DataLinkEventHandler GVExmainedChanged;
        public event DataLinkEventHandler GVDataRemoved;


        /// <summary>
        /// These properties expose this instance's handlers as delegates that other broadcasters
        /// can subscribe.
        /// </summary>
        public DataLinkEventHandler GVDataRemovedHandler
        {
            get { return this.HandleGVModelRemoved; }
        }
        public DataLinkEventHandler GVSelectionChangedHandler
        {
            get { return this.HandleGVModelSelectionChanged; }
        }
        public DataLinkEventHandler GVExmainedChangedHandler
        {
            get { return this.HandleGVModelExmaineChanged; }
        }

        public EventHandler GVDataSortedHandler { get; private set; }
    }
}
