/*
 * Exposes a ZTRange as two RangeViewModel objects, one for Z and one for T, along with maximum Z
 * and T values for the view. Whenever a range view model is replaced, or reports a change to
 * Minimum, Maximum or Interval, model is rebuilt from both ranges' models. FrameCount is then
 * announced again, because it reads model.Count.
 */
using System.Collections.Generic;
using System.ComponentModel;

using DravoNia.Utility;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.ViewModels
{
    public class ZTRangeViewModel : ViewModelBase
    {
        public const string MaximumTKey = "MaximumT";
        public const string MaximumZKey = "MaximumZ";

        //Data fields
        private ZTRange model;

        //holds viewmodels
        private RangeViewModel zRange;
        private RangeViewModel tRange;

        private int maximumT;
        private static readonly HashSet<string> OBSERVING_PROPERTIES = new HashSet<string>() { "Minimum", "Maximum", "Interval" };

        //properties
        public RangeViewModel ZRange
        {
            get { return zRange; }
            set
            {
                if (zRange != value)
                {
                    if (zRange != null) zRange.PropertyChanged -= Range_PropertyChanged;

                    zRange = value;

                    // This reads TRange.Model, so TRange must already be set whenever ZRange is
                    // assigned.
                    model = new ZTRange(ZRange.Model, TRange.Model);

                    if (zRange != null) zRange.PropertyChanged += Range_PropertyChanged;
                    OnPropertyChanged("ZRange");
                }
            }
        }
        public RangeViewModel TRange
        {
            get { return tRange; }
            set
            {
                if (tRange != value)
                {
                    if (tRange != null) tRange.PropertyChanged -= Range_PropertyChanged;

                    tRange = value;

                    model = new ZTRange(ZRange.Model, TRange.Model);

                    if (tRange != null) tRange.PropertyChanged += Range_PropertyChanged;
                    OnPropertyChanged("TRange");
                }
            }
        }

        public ZTRange Model
        {
            get { return model; }
            set
            {
                if (model != value)
                {
                    model = value;

                    // Init viewmodels
                    TRange = new RangeViewModel(model.T);
                    ZRange = new RangeViewModel(model.Z);

                    OnPropertyChanged("Model");
                }
            }
        }
        public int FrameCount
        {
            get { return model.Count; }
        }
        public int MaximumT
        {
            get { return maximumT; }
            set
            {
                if (maximumT != value)
                {
                    maximumT = value;
                    OnPropertyChanged(MaximumTKey);
                }
            }
        }

        private int maximumZ;
        public int MaximumZ
        {
            get { return maximumZ; }
            set
            {
                if (maximumZ != value)
                {
                    maximumZ = value;
                    OnPropertyChanged(MaximumZKey);
                }
            }
        }

        public ZTRangeViewModel(ZTRange rangeModel, int maxZ, int maxT)
        {
            //Set the data fields
            model = rangeModel;

            // tRange is set through the field and subscribed by hand first, because the ZRange
            // setter below builds model from TRange.Model.
            tRange = new RangeViewModel(rangeModel.T);
            tRange.PropertyChanged += new PropertyChangedEventHandler(Range_PropertyChanged);

            // Going through the property subscribes the Z range, rebuilds model and raises a
            // ZRange notification.
            ZRange = new RangeViewModel(rangeModel.Z);

            MaximumT = maxT;
            MaximumZ = maxZ;
        }

        #region Change Handlers

        private void Range_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes of a range leave model untouched.
            if (OBSERVING_PROPERTIES.Contains(e.PropertyName))
            {
                model = new ZTRange(ZRange.Model, TRange.Model);

                OnPropertyChanged("FrameCount");
            }

        }
        #endregion
    }
}
