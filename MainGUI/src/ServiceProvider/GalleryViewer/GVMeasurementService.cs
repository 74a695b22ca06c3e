/*
 * Connects the gallery viewer to measurement data. Init stores a DataManager, an ExpDataViewer and
 * a Field, and subscribes to the viewer's ToggleSorted event so the viewer's sort key becomes
 * SortingProperty. Reads go through the stored DataManager, while writes go through
 * DataManager.Instance. After a write, the service may raise MeasurementChanged and then calls the
 * viewer's Reconfigure. Init must run first, because most members dereference the stored viewer,
 * manager or field; Cleanup reverses the subscription and drops those references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Views.Imaging.Gallery;
using ValbeVio.MainGUI.Model.GalleryViewer;
using DravoNia.Utility;
using System.Collections.Specialized;

namespace ValbeVio.MainGUI.ServiceProvider.GalleryViewer
{
    public class GVMeasurementService : GVServiceBase, IGVMeasurementService, ICleanupObject
    {
        /// <summary>
        /// Name of the series that marks event frames. SetMeasurement removes this series once it
        /// holds only NaN, and copies it back into the item's event frames.
        /// </summary>
        public const string EventDetectedStr = "Event Detected";

        private DataManager _dataManager = null;
        private ExpDataViewer _expDataViewer = null;
        private Field _field = null;
        private string _sortingProperty;

        /// <summary>
        /// All arguments are checked before any is stored, so a null argument leaves the service
        /// unchanged.
        /// </summary>
        public void Init(DataManager dataManager, ExpDataViewer expDataViewer, Field field)
        {
            if (dataManager == null)
                throw new ArgumentNullException("dataManager");
            if (expDataViewer == null)
                throw new ArgumentNullException("expDataViewer");
            if (field == null)
                throw new ArgumentNullException("field");

            _field = field;
            _dataManager = dataManager;
            _expDataViewer = expDataViewer;
            _expDataViewer.ToggleSorted += HadleDataViewerToggleSorted;
        }
        /// <summary>
        /// The SortingProperty setter ignores an unchanged key, so SortingPropertyChanged fires
        /// only on a real change.
        /// </summary>
        public void HadleDataViewerToggleSorted(object sender, EventArg<string> e)
        {
            SortingProperty = e.Value;
        }


        #region IGVMeasurementService Members
        public IList<string> TrajMeasures { get { return _expDataViewer.TrackMeasures; } }
        public IList<string> ObjMeasures { get { return _expDataViewer.ObjMeasures; } }
        public IList<string> ConfocalMeasures {get {return _expDataViewer.ConfocalObjMeasures;}}

        public string SortingProperty
        {
            get { return _sortingProperty; }
            set
            {
                if (_sortingProperty == value)
                    return;
                _sortingProperty = value;
                onSortingPropertyChanged();
            }
        }

        /// <summary>
        /// The handler is detached before the viewer reference is nulled, because it cannot be
        /// removed once that reference is gone.
        /// </summary>
        public override void Cleanup()
        {
            _expDataViewer.ToggleSorted -= HadleDataViewerToggleSorted;
            _expDataViewer = null;
            _dataManager = null;
            _field = null;
            base.Cleanup();
        }


        /// <summary>
        /// Returns 0 for a null key. The "Event Frame Count" key is answered by counting the item's
        /// event frames. Series keys are read at the given z and t, and other keys as a single
        /// value; both results pass through float, so any precision beyond float is lost.
        /// </summary>
        public double GetValueAt(string key, IGVData data, int t, int z)
        {
            if (key == null)
                return 0;

            if (key.Equals("Event Frame Count"))
                return data.EventFrames.Count();

            if (_dataManager.IsSeries(key))
                return (float)_dataManager.GetValueAt(key, data.SampleID, 0, z, t);
            else
                return (float)_dataManager.GetValue(key, data.SampleID, 0);
        }


        /// <summary>
        /// Writes one frame of a per-track series. If no series exists or it is empty, a new one is
        /// sized to the track's frame span and filled with defaultValue: for example, frames 10 to
        /// 14 give 5 entries. The time is made relative to the first frame and clamped into the
        /// array, so time 16 writes index 4 and time 3 writes index 0.
        /// </summary>
        public void SetMeasurement(string measurementName, IGVData gvData, int time, double value, DegreeCombo degreeCombo, double defaultValue = 0)
        {
            double[] series = DataManager.Instance.GetSeries(measurementName, gvData.SampleID);
            Range range = new Range(gvData.FirstFrame, gvData.LastFrame);

            if (series == null || series.Length == 0)
            {
                int count = 1 + (range.Max - range.Min);
                series = new double[count];

                for (int c = 0; c < count; c++)
                    series[c] = defaultValue;
            }

            int compareTime = Math.Min(time - range.Min, series.Length - 1);
            compareTime = Math.Max(0, compareTime);

            series[compareTime] = value;

            // detect then remove measurement
            bool removed = false;
            if (measurementName.Equals(EventDetectedStr))
            {
                // double.Equals treats NaN as equal to NaN, so this branch runs only when every
                // entry is NaN; the series is then removed instead of stored.
                if (!series.Any(val => !val.Equals(double.NaN)))
                {
                    DataManager.Instance.Remove(gvData.SampleID, EventDetectedStr);
                    removed = true;
                }
            }

            if (!removed)
            {
                if(degreeCombo != null)
                    DataManager.Instance.AddSeries(measurementName, gvData.SampleID, new ZTRange(range.Min, range.Max), series, false, degreeCombo);
                else
                    DataManager.Instance.AddSeries(measurementName, gvData.SampleID, new ZTRange(range.Min, range.Max), series, false);
            }


            if (measurementName.Equals(EventDetectedStr))
                gvData.SetEventFrames(series);

            // Listeners get Replace for this item before the viewer reconfigures.
            if (MeasurementChanged != null)
                MeasurementChanged(this,
                    new EventArg<MeasurementArgs>(
                        new MeasurementArgs(
                            measurementName,
                            gvData,
                            NotifyCollectionChangedAction.Replace)));

            _expDataViewer.Reconfigure();
        }

        /// <summary>
        /// Reports Remove with no data item attached, because the whole series is dropped by name.
        /// </summary>
        public void RemoveMeasurement(string measurementName)
        {
            DataManager.Instance.RemoveSeries(measurementName);


            if (MeasurementChanged != null)
                MeasurementChanged(this,
                    new EventArg<MeasurementArgs>(
                        new MeasurementArgs(
                            measurementName,
                            null,
                            NotifyCollectionChangedAction.Remove)));

            _expDataViewer.Reconfigure();
        }

        /// <summary>
        /// Removing deletes the label only from the item's own sample. Adding first checks whether
        /// the label is among the source's measures; if it is not, each trajectory point from
        /// FirstFrame to LastFrame is given defaultLabelValue before the item's own sample gets
        /// labelValue.
        /// </summary>
        public void SetStat(IGVData gvData, string labelName, double labelValue, double defaultLabelValue, bool isRemoving)
        {
            if (gvData == null)
                return;

            if (isRemoving)
            {
                DataManager.Instance.Remove(gvData.SampleID, labelName);
            }
            else
            {
                if (!DataManager.Instance.GetAllMeasures(gvData.Src).Contains(labelName))
                    for (int i = gvData.FirstFrame; i <= gvData.LastFrame; i++)
                        DataManager.Instance.AddStat(labelName, gvData.GetTrajectoryPointAt(i).SampleID, defaultLabelValue);

                DataManager.Instance.AddStat(labelName, gvData.SampleID, labelValue);
            }

            _expDataViewer.Reconfigure();

        }

        /// <summary>
        /// The note is stored under the label of the source's trajectory head, so it is kept per
        /// track.
        /// </summary>
        public void SetAnnotation(IGVData gvData, string annotation)
        {
            if (gvData == null || gvData.Src == null)
                return;

            var head = gvData.Src.TrajectoryHead;
            _field.AddTrackAnnotation(head.Label, annotation);

            _expDataViewer.Reconfigure();
        }

        public double[] GetMeasurement(string measurementName, int sampleID)
        {
            return DataManager.Instance.GetSeries(measurementName, sampleID);
        }
        #endregion


        #region Events
        public event EventHandler SortingPropertyChanged;
        void onSortingPropertyChanged()
        {
            if (SortingPropertyChanged != null)
                SortingPropertyChanged(this, EventArgs.Empty);
        }

        public event EventHandler<EventArg<MeasurementArgs>> MeasurementChanged;
        #endregion
    }
}
