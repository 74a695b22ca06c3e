/*
 * View model for a dialog that adds or removes a named numeric statistic on one gallery data set.
 * The constructor rejects a null service or data set, stores both and builds ModifyLblCmd.
 * LabelName, LabelValue and IsRemoving collect the user's input. Running the command sends their
 * current values and the data set to the measurement service's SetStat in one call.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using System;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    public class AddLabelVM : ViewModelBase
    {
        /// <summary>
        /// These names are passed to RaisePropertyChanged and must match the property names, or
        /// bindings will not refresh.
        /// </summary>
        public const string LabelNamePropertyName = "LabelName";
        public const string IsRemovingPropertyName = "IsRemoving";
        public const string LabelValuePropertyName = "LabelValue";

        private bool _isRemoving;
        private double _labelValue;
        private string _labelName = string.Empty;

        public IGVData GVData
        {
            get;
            private set;
        }

        public IGVMeasurementService MeasurementService
        {
            get;
            private set;
        }
        
        public AddLabelVM(IGVMeasurementService measurementService, IGVData gvData)
        {
            if (measurementService == null)
                throw new ArgumentNullException("measurementService");

            if (gvData == null)
                throw new ArgumentNullException("gvData");
            
            MeasurementService = measurementService;
            GVData = gvData;
            setupCommands();
        }

        public string LabelName
        {
            get
            {
                return _labelName;
            }
            set
            {
                if (_labelName == value) return;
                _labelName = value;
                RaisePropertyChanged(LabelNamePropertyName);
            }
        }

        public bool IsRemoving
        {
            get
            {
                return _isRemoving;
            }
            set
            {
                if (_isRemoving == value) return;
                _isRemoving = value;
                RaisePropertyChanged(IsRemovingPropertyName);
            }
        }

        public double LabelValue
        {
            get
            {
                return _labelValue;
            }
            set
            {
                // double.Epsilon is the smallest positive double, so in practice only an identical
                // value skips the notification. Going from 1.0 to 1.0000001 still raises it.
                if (Math.Abs(_labelValue - value) <= double.Epsilon) return;
                _labelValue = value;
                RaisePropertyChanged(LabelValuePropertyName);
            }
        }

        #region commands

        public RelayCommand ModifyLblCmd
        {
            get;
            private set;
        }

        #endregion

        #region private helpers

        private void setupCommands()
        {
            ModifyLblCmd = new RelayCommand(() =>
            {
                // The properties are read when the command runs, not when it is built, so the
                // latest bound input is sent. The fourth argument is always 0 here.
                MeasurementService.SetStat(GVData, LabelName, LabelValue, 0, IsRemoving);
            });
        }

        #endregion
    }
}
