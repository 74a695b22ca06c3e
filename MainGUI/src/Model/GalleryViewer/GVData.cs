using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;

using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility.WPF;

namespace ValbeVio.MainGUI.Model.GalleryViewer
{
    /// <summary>
    /// Version 1 implementation of the <see cref="IGVData"/> interface.
    /// </summary>
    public class GVData : IGVData
    {
        #region fields

        /// <summary>
        /// The feature.
        /// </summary>
        private readonly Feature _feature;

        /// <summary>
        /// The measurement models.
        /// </summary>
        private readonly IList<IGVMeasurementModel> _gvMeasurementModels;

        /// <summary>
        /// The _zoom lv.
        /// </summary>
        private double _zoomLv = 1.0;

        #endregion

        /// <summary>
        /// Can be null. The EventFrames getter handles that case.
        /// </summary>
        private List<int> _eventFrame;

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GVData"/> class.
        /// </summary>
        /// <param name="f">
        /// The f.
        /// </param>
        /// <param name="tRes">
        /// The t res.
        /// </param>
        /// <param name="inputXYRes">
        /// The input xY res.
        /// </param>
        /// <param name="timeUnit">
        /// The time Unit.
        /// </param>
        /// <param name="du">
        /// The d u.
        /// </param>
        public GVData(Feature f, double tRes = 1.0, double inputXYRes = 1.0, TimeUnit timeUnit = default(TimeUnit), DistanceUnit du = default(DistanceUnit))
        {
            if (f == null)
            {
                throw new ArgumentNullException("f");
            }

            this._feature = f;
            TRes = tRes;
            TUnit = timeUnit;
            // _zoomLv already starts at 1.0, so the setter returns early and no ZoomLvChanged
            // event is raised during construction.
            ZoomLv = 1;
            XYRes = inputXYRes;
            XYUnit = du;
            this._gvMeasurementModels = new List<IGVMeasurementModel>();
        }
        #endregion

        #region properties

        /// <summary>
        ///     Gets the objColor.
        /// </summary>
        public Color ObjColor
        {
            get
            {
                return this._feature.Color;
            }
        }

        /// <summary>
        ///     Gets or sets the TRes.
        /// </summary>
        /// This is the ratio of the time unit.
        public double TRes { get; set; }

        /// <summary>
        ///     Gets or sets the TUnit.
        /// </summary>
        public TimeUnit TUnit { get; set; }

        /// <summary>
        ///     Gets or sets the xY res.
        /// </summary>
        /// This is the ratio of the distance unit.
        public double XYRes { get; set; }

        /// <summary>
        ///     Gets or sets the xY unit.
        /// </summary>
        public DistanceUnit XYUnit { get; set; }

        /// <summary>
        ///     Gets the sampleID.
        /// </summary>
        public int SampleID
        {
            get
            {
                return this._feature.SampleID;
            }
        }

        /// <summary>
        ///     Gets the t.
        /// </summary>
        public int T
        {
            get
            {
                return this._feature.T;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether is trajectory.
        /// </summary>
        /// Indicates if this is a trajectory at the moment.
        public bool IsTrajectory
        {
            get
            {
                return this._feature.IsTrajectory;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether is trajectory head.
        /// </summary>
        /// Indicates if this is the trajectory head at the moment.
        public bool IsTrajectoryHead
        {
            get
            {
                return this._feature.IsTrajectoryHead;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// The get outline.
        /// </summary>
        /// <returns>
        /// The <see cref="PointF[]"/>.
        /// </returns>
        public PointF[] GetOutline()
        {
            return this._feature.GetOutline();
        }

        public System.Drawing.Size ShowingSize { get; set; }

        /// <summary>
        /// The get trajectory point at.
        /// </summary>
        /// <param name="t">
        /// The t.
        /// </param>
        /// <returns>
        /// The <see cref="IGVData"/>.
        /// </returns>
        public IGVData GetTrajectoryPointAt(int t)
        {
            // Clamps t into the feature's track range. For example, with frames 3..10, t = 12
            // gives 10 and t = 0 gives 3.
            int time = Math.Min(t, LastFrame);
            time = Math.Max(time, FirstFrame);
            // The new point inherits this instance's time and distance resolution and units. Zoom
            // and annotations start fresh.
            return new GVData(this._feature.GetTrajectoryPointAt(time), this.TRes, this.XYRes, this.TUnit, this.XYUnit) ;
        }

        #endregion

        #region Implementation of ICOData

        /// <summary>
        /// Gets the color.
        /// </summary>
        public Color Color
        {
            get
            {
                return this._feature.Color;
            }
        }

        /// <summary>
        /// Gets the feature size .
        /// </summary>
        public Size FeatureSize
        {
            get
            {
                return this._feature.Size;
            }
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        public FourCoord Location
        {
            get
            {
                return this._feature.Location;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this._feature.Name;
            }
        }

        /// <summary>
        ///     Gets the source object.
        /// </summary>
        public Feature Src
        {
            get
            {
                return this._feature;
            }
        }

        #endregion

        #region Implementation of IGVData

        /// <summary>
        /// Gets or sets the event frames.
        /// </summary>
        public List<int> EventFrames
        {
            get
            {
                // When nothing has been set, each call returns a new empty list that is not
                // stored, so items added to it are not kept.
                return _eventFrame ?? new List<int>();
            }
            set
            {
                // Raises EventFramesChanged on every assignment, including null and an unchanged
                // value.
                this._eventFrame = value;

                if (EventFramesChanged != null)
                {
                    EventFramesChanged(this, System.EventArgs.Empty);
                }
            }
        }

        public int FirstFrame
        {
            get
            {
                ZTRange tr = this._feature.GetTrackRange();
                return tr.T.Min;
            }
        }

        public int LastFrame
        {
            get
            {
                ZTRange tr = this._feature.GetTrackRange();
                return tr.T.Max;
            }
        }

        public double ZoomLv
        {
            get
            {
                return this._zoomLv;
            }

            set
            {
                // An unchanged value returns early so ZoomLvChanged only fires on a real change.
                if (Math.Abs(this._zoomLv - value) < double.Epsilon)
                {
                    return;
                }
                
                this._zoomLv = value;
                this.onZoomLvChangedEvt();
            }
        }

        #endregion

        /// <summary>
        /// The set event frames.
        /// </summary>
        /// <param name="series">
        /// The series.
        /// </param>
        public void SetEventFrames(double[] series)
        {
            // Only entries exactly equal to 1 mark an event. Each entry is offset by the feature's
            // start frame T. For example, T = 5 and series {0, 1, 1} give frames {6, 7}.
            List<int> eventFrames = new List<int>();
            for (int i = 0; i < series.Length; i++)
            {
                if (Math.Abs(series[i] - 1) <= double.Epsilon)
                {
                    eventFrames.Add(this.T + i);
                }
            }

            this.EventFrames = eventFrames;
        }
        
        #region Zoom Lv event

        /// <summary>
        /// The zoom lv changed.
        /// </summary>
        public event EventHandler ZoomLvChanged;

        #endregion
        
        /// <summary>
        /// Gets a copied list of IGVMeasurementModel objects.
        /// </summary>
        public List<IGVMeasurementModel> MeasurementModels
        {
            get
            {
                // Returns a copy, so adding to or removing from the result does not change this
                // object. Use the Add and Delete methods instead.
                return new List<IGVMeasurementModel>(this._gvMeasurementModels);
            }
        }

        /// <summary>
        /// Handles the member's add event.
        /// </summary>
        public event EventHandler MeasurementModelsAdded;

        protected void onMeasurementAnnotationDeleted()
        {
            if (MeasurementModelsDeleted != null)
            {
                MeasurementModelsDeleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles the member's delete event.
        /// </summary>
        public event EventHandler MeasurementModelsDeleted;

        /// <summary>
        /// Handles the event frame's changed event.
        /// </summary>
        public event EventHandler EventFramesChanged;

        protected void onMeasurementModelsAdded()
        {
            if (MeasurementModelsAdded != null)
            {
                MeasurementModelsAdded(this, EventArgs.Empty);
            }
        }

        protected void onZoomLvChangedEvt()
        {
            EventHandler handler = this.ZoomLvChanged;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }
        #region GV Annotation

        /// <summary>
        /// Adds a list of annotations.
        /// </summary>
        /// <param name="annotations">
        /// The annotations.
        /// </param>
        public void AddMeasurementAnnotation(IList<IMeasurementAnnotationRegion> annotations)
        {
            if (annotations == null)
            {
                return ;
            }

            // A null entry in the list produces a null model.
            IEnumerable<IGVMeasurementModel> models = annotations.Select(generateIGVMeasurementModel);

            // Skips models already held (by ContainsEquivalent), so adding the same annotation
            // twice keeps one copy.
            foreach (IGVMeasurementModel igvMeasurementModel in models.Where(model => !this._gvMeasurementModels.ContainsEquivalent(model)))
            {
                this._gvMeasurementModels.Add(igvMeasurementModel);
            }

            // Raised after every non-null call, even when every model was a duplicate and nothing
            // was added.
            this.onMeasurementModelsAdded();
        }

        /// <summary>
        /// Deletes a list of annotations.
        /// </summary>
        /// <param name="annotations">
        /// The annotations.
        /// </param>
        public void DeleteMeasurementAnnotation(IList<IMeasurementAnnotationRegion> annotations)
        {
            if (annotations == null)
            {
                return ;
            }

            var gvAnnoSize0 = this._gvMeasurementModels.Count;
            IEnumerable<IGVMeasurementModel> models = annotations.Select(generateIGVMeasurementModel);
            // Remove takes out a stored item that matches by Equals, not by reference, because
            // each model here is newly created.
            foreach (IGVMeasurementModel igvMeasurementModel in models.Where(model => this._gvMeasurementModels.ContainsEquivalent(model)))
            {
                this._gvMeasurementModels.Remove(igvMeasurementModel);
            }

            // The delete event is raised only if the count actually dropped.
            if (this._gvMeasurementModels.Count != gvAnnoSize0)
            {
                onMeasurementAnnotationDeleted();
            }
        }

        /// <summary>
        /// The generate igv measurement model.
        /// </summary>
        /// <param name="annotation">
        /// The annotation.
        /// </param>
        /// <returns>
        /// The <see cref="IGVMeasurementModel"/>.
        /// </returns>
        private IGVMeasurementModel generateIGVMeasurementModel(IMeasurementAnnotationRegion annotation)
        {
            if (annotation != null)
            {
                return new GVMeasurementModel(annotation, annotation.T);
            }

            return null;
        }
        #endregion



        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            GVData gvData = obj as GVData;

            return Equals(gvData);
        }

        public bool Equals(GVData otherGVData)
        {
            if (otherGVData == null)
            {
                return false;
            }

            // Identity is the sample ID alone. Two instances with different zoom, units or
            // annotations are still equal.
            return this.SampleID == otherGVData.SampleID;
        }

        public override int GetHashCode()
        {
            // Kept consistent with Equals, which compares only SampleID.
            return this.SampleID;
        }
    }
}
