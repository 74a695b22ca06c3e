/*
 * Connects a gallery-viewer field to the shared DataLinker, builds gallery models from the
 * features selected in the object explorer, and exchanges selection and examined-sample state with
 * other broadcasters. Init stores the field and registers the service as both listener and
 * broadcaster for Feature, and Cleanup undoes that. GetGVModels rebuilds _dataDict from the
 * current selection; that dictionary then backs GVSampleIDs, sorting, removal and the lookup for
 * another broadcaster's examined sample. Incoming selection replaces GVSelectedSamples and raises
 * SelectionChanged, while local updates raise GVSelectionChanged and GVDataSorted only when
 * broadcasting is enabled. GetGVModels and GetMeasurementToolModels read _field, so calling them
 * before Init throws a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Utility.WPF;
using DravoNia.Imaging.Enums;
using DravoNia.Imaging.Interfaces;
using ValbeVio.MainGUI.Model.GalleryViewer;
using DravoNia.Utility;
using Color = System.Drawing.Color;

namespace ValbeVio.MainGUI.ServiceProvider.GalleryViewer
{
	public class GVDataLinkService : GVServiceBase, IGVDataLinkingService
	{
        /// <summary>
        /// Set by Init and cleared by Cleanup; supplies the base resolution and the measurement
        /// annotations.
        /// </summary>
        private Field _field                                                    = null;
        /// <summary>
        /// Keyed by SampleID. It is null until GetGVModels runs and is replaced as a whole by
        /// GetGVModels and UpdateGVSorting.
        /// </summary>
        private Dictionary<int, IGVData> _dataDict                              = null;
        private IGVData _exmaineData                                            = null;

        private int m_id = 0;

        /// <summary>
        /// Rejects a null field before linking, so the service is never registered without a field.
        /// </summary>
        public void Init(Field field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            _field = field;

            this.enableDataLinking();
        }

        /// <summary>
        /// The flags are cleared before the DataLinker check, so the handlers stop reacting even
        /// when no DataLinker instance exists.
        /// </summary>
        private void disableDataLinking()
        {
            GVModeLinkListeningEnabled = false;
            GVModeBroadcastingEnabled = false;

            if (DataLinker.Instance == null)
                return;

            DataLinker.Instance.RemoveListener(this, typeof(DravoNia.Imaging.Feature));
            DataLinker.Instance.RemoveBroadcaster(this, typeof(DravoNia.Imaging.Feature));
        }

        /// <summary>
        /// The flags are set even when no DataLinker instance exists. In that case the service only
        /// stops short of registering.
        /// </summary>
        private void enableDataLinking()
        {
            GVModeLinkListeningEnabled = true;
            GVModeBroadcastingEnabled = true;

            if (DataLinker.Instance == null)
				return;

            DataLinker.Instance.AddListenerBroadcaster(this, typeof(Feature));
        }

        public event DataLinkEventHandler2 DataSelectionChanged	                = null;
        /// <summary>
        /// Only the GVSelectionChanged and GVExmainedChanged handler properties return a delegate;
        /// the other handler properties return null.
        /// </summary>
        public DataLinkEventHandler2 DataSelectionChangedHandler                { get { return null; } }

        public event DataLinkEventHandler DataUpdated                           = null;
        public DataLinkEventHandler DataUpdatedHandler                          { get { return null; } }

        public event DataLinkEventHandler DataRemoved                           = null;
        public DataLinkEventHandler DataRemovedHandler                          { get { return null; } }

        public event DataLinkEventHandler GVDataRemoved                         = null;
        public DataLinkEventHandler GVDataRemovedHandler                        { get { return null; } }

        public event EventHandler GVDataSorted                                  = null;
        public EventHandler GVDataSortedHandler                                 { get { return null; } }

        public event DataLinkEventHandler GVSelectionChanged                    = null;
        /// <summary>
        /// A new delegate is created on each get.
        /// </summary>
        public DataLinkEventHandler GVSelectionChangedHandler                   { get { return new DataLinkEventHandler(HandleGVModelSelectionChanged); } }

        public event DataLinkEventHandler GVExmainedChanged                     = null;
        public DataLinkEventHandler GVExmainedChangedHandler                    { get { return new DataLinkEventHandler(HandleGVModelExmaineChanged); } }

        public IList<int> SelectedSampleIDs                                     { get { return GVSelectedSamples; } }

        public event EventHandler SelectionChanged                              = null;

        /// <summary>
        /// Ignores events raised by this service or by any other GVDataLinkService. Otherwise it
        /// takes the first stored data whose SampleID equals the broadcaster's examined sample. For
        /// example, if the broadcaster examines 7 and the keys are 3 and 7, the data for 7 is
        /// chosen. If there is no match, or the dictionary is null or empty, the examined data
        /// becomes null.
        /// </summary>
        private void HandleGVModelExmaineChanged(object sender, DataLinkEventArgs arg)
        {
            IGVDataLinkBroadcaster broadcaster = (IGVDataLinkBroadcaster)sender;
            if (broadcaster == null || sender == this || sender is GVDataLinkService)
                return;

            IGVData exmaineData = null;
            if (broadcaster.GVExmainedSample != null && !_dataDict.IsNullOrEmpty())
            {
                foreach (IGVData gvData in _dataDict.Values
                    .Where(gvData => {
                        int sampleID = gvData.SampleID;
                        return sampleID.Equals(broadcaster.GVExmainedSample.Value); }))
                {
                    exmaineData = gvData;
                    break;
                }
            }

            // Uses Equals here, whereas the ExmainedData setter compares references.
            if (this.ExmainedData != null && this.ExmainedData.Equals(exmaineData))
                return;

            this.ExmainedData = exmaineData;
        }

        /// <summary>
        /// Needs listening enabled. It stores the broadcaster's own list, not a copy, and raises
        /// only SelectionChanged, so the selection is not echoed back through GVSelectionChanged.
        /// </summary>
        private void HandleGVModelSelectionChanged(object sender, DataLinkEventArgs arg)
        {
            var broadcaster = sender as IGVDataLinkBroadcaster;
            if (!GVModeLinkListeningEnabled || broadcaster == null)
                return;

            this.GVSelectedSamples          = broadcaster.GVSelectedSamples;

            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }


        public bool DataLinkBroadcastingEnabled                                 { get; set; }

        public int[] Samples                                                    { get { return null; } }
        /// <summary>
        /// Returns a new empty array on each call.
        /// </summary>
        public int[] SelectedSamples                                            { get { return new int[0]; } }

        public bool GVModeBroadcastingEnabled                                   { get; set; }

        public IList<int> GVSelectedSamples                                     { get; private set; }
        public IList<int> GVSampleIDs                                           {
            get
            {
                // Builds a new list on each get, and returns an empty list before GetGVModels has
                // run.
                return _dataDict == null ? new List<int>() : _dataDict.Values.Select(x => x.SampleID).ToList();
            }
        }
        public int? GVExmainedSample                                            { get { return ExmainedData == null ? (int?)null : ExmainedData.SampleID; } }

        //view panel gv listen GV Model
        public bool DataLinkListeningEnabled                                    { get; set; }
        public bool GVModeLinkListeningEnabled                                  { get; set; }

        /// <summary>
        /// Unlinks before base cleanup. The stored data and the examined item are kept.
        /// </summary>
        public override void Cleanup()
		{
            this.disableDataLinking();
            _field                      = null;

			base.Cleanup();
		}

        /// <summary>
        /// Reads the selection from the explorer tree. A trajectory feature is kept only if it is
        /// the head, and only the Normal, Nipkow and LineScanningLSM780 confocal types pass. For
        /// example, a Nipkow non-head trajectory point is skipped.
        /// </summary>
        public static IEnumerable<Feature> GetSelectedSamplesForGV()
        {
            List<Feature> gvableSamples = new List<Feature>();
            foreach (Feature sample in MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects.OfType<Feature>())
            {
                if(sample.IsTrajectory && !sample.IsTrajectoryHead)
                    continue;
                if (sample.ConfocalType == ConfocalType.Normal || sample.ConfocalType == ConfocalType.Nipkow
                  ||sample.ConfocalType == ConfocalType.LineScanningLSM780)
                {
                    gvableSamples.Add(sample);
                }
            }
            return gvableSamples;
        }

        public IList<IGVMeasurementTimelessModel> GetMeasurementToolModels()
        {
            var measurementModels = new List<IGVMeasurementTimelessModel>();
            var uniqueMeasurementToolList = new List<Tuple<MeasurementDrawingType, string, MeasurementType, Color>>();
            // The Where filter runs lazily inside the foreach, so each check sees the keys added
            // earlier in the loop. Tuple equality is by value: two annotations with the same name
            // but different fill colors give two models.
            foreach (var measurementTool in _field.MeasurementAnnotations
                .Select(annotation => new Tuple<MeasurementDrawingType, string, MeasurementType, Color>(annotation.MeasurementDrawingType, 
                    annotation.MeasurementAnnotationName, annotation.MeasurementType, annotation.FillColor))
                .Where(measurementToolKey => !uniqueMeasurementToolList.Contains(measurementToolKey)))
            {
                uniqueMeasurementToolList.Add(measurementTool);
            }

            foreach (var t in uniqueMeasurementToolList)
            {
                var drawingType = t.Item1;
                var name = t.Item2;
                var measurementType = t.Item3;
                var color = t.Item4;
                var gvMeasurementTimelessModel = new GVMeasurementTimelessModel(name, drawingType, measurementType, color);
                measurementModels.Add(gvMeasurementTimelessModel);
            }

            return measurementModels;
        }

        /// <summary>
        /// Each call discards the earlier dictionary.
        /// </summary>
        public IList<IGVModel> GetGVModels()
        {
			FourRes fourRes = _field.BaseRes;

            IEnumerable<Feature> sampleArray = GetSelectedSamplesForGV();

            _dataDict = new Dictionary<int, IGVData>();

			foreach (Feature sample in sampleArray)
			{
				// Without a base resolution, both resolutions default to 1 with no units.
				GVData gData = fourRes != null
                    ? new GVData(sample, fourRes.TRes, fourRes.XRes, fourRes.TUnit, fourRes.XYUnit)
                    : new GVData(sample, 1, 1, TimeUnit.None, DistanceUnit.None);
                // Annotations are attached by matching their associated feature name to the data's
                // name.
                List<IMeasurementAnnotationRegion> measurementAnnotations = _field.MeasurementAnnotations.Where(x=>x.AssoicatedFeatureName.Equals(gData.Name)).ToList();
                gData.AddMeasurementAnnotation(measurementAnnotations);
				// When two features share a SampleID, the first one is kept.
				if (!_dataDict.ContainsKey(gData.SampleID))
					_dataDict.Add(gData.SampleID, gData);
			}

            return _dataDict.IsNullOrEmpty()
                ? new List<IGVModel>()
                : _dataDict.Values.Select(gvData => new GVModel(gvData)).Cast<IGVModel>().ToList();
        }

        /// <summary>
        /// Produces one model per frame over the same source data, in frame order. An empty frame
        /// list gives an empty result.
        /// </summary>
        public IList<IGVBasicModel> GetTimeLapsedModels(IGVData srcData, IList<int> frames)
        {
            if (frames == null)
                throw new ArgumentNullException("frames");

            if (srcData == null)
                throw new ArgumentNullException("srcData");

            var gvModels = new List<IGVBasicModel>();
            gvModels.Extend(frames.Select(t => new GVModelBase(srcData) {TFrame = t}));

            return gvModels;
        }

        public void UpdateGVSelection(List<int> selectedIDs)
        {
            // A null selection is stored as an empty list, and the value is stored even when
            // broadcasting is off.
            this.GVSelectedSamples              = selectedIDs ?? new List<int>();

            if (this.GVModeBroadcastingEnabled)
            {
                if (this.GVSelectionChanged != null)
                    this.GVSelectionChanged(this, new DataLinkEventArgs());
            }
        }

        /// <summary>
        /// Reorders the data to follow sortedIDs. IDs with no stored data are skipped, and stored
        /// data whose ID is missing from sortedIDs is dropped. For example, keys {1,2,3} with
        /// sortedIDs [3,9,1] give {3,1}. A repeated ID in sortedIDs makes ToDictionary throw
        /// ArgumentException.
        /// </summary>
        public void UpdateGVSorting(List<int> sortedIDs)
        {
            if (sortedIDs.IsNullOrEmpty() || _dataDict.IsNullOrEmpty())
                return;

            this._dataDict                      =
                sortedIDs
                    .Where(sortedID => _dataDict.ContainsKey(sortedID))
                    .ToDictionary(sortedID => sortedID, sortedID => _dataDict[sortedID]);

            if (this.GVModeBroadcastingEnabled)
            {
                if (this.GVDataSorted != null)
                    this.GVDataSorted(this, new DataLinkEventArgs());
            }
        }

        /// <summary>
        /// GVDataRemoved is raised even if the ID was not stored, and regardless of the
        /// broadcasting flag.
        /// </summary>
        public void RemoveGVModel(IGVData data)
        {
            if (this._dataDict.ContainsKey(data.SampleID))
                this._dataDict.Remove(data.SampleID);

            if (this.GVDataRemoved != null)
                this.GVDataRemoved(this, new DataLinkEventArgs(new List<int> { data.SampleID }));
        }

        /// <summary>
        /// The setter compares references and raises GVExmainedChanged on every change, whatever
        /// the broadcasting flag.
        /// </summary>
        public IGVData ExmainedData
        {
            get { return _exmaineData; }
            set
            {
                if (this._exmaineData == value)
                    return;

                this._exmaineData = value;
                if (this.GVExmainedChanged != null)
                    this.GVExmainedChanged(this, new DataLinkEventArgs());
            }
        }
    }
}
