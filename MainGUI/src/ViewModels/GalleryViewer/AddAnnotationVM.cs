/*
 * View model for adding an annotation string. It requires a measurement service and gallery data,
 * and exposes an editable AnnotationString that raises change notification. Its command sends the
 * current string, together with the data, to the service's SetAnnotation.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    public class AddAnnotationVM : ViewModelBase
    {
        #region Consts
        public const string AnnotationStringPropertyName = "AnnotationString"; //SVP_UI_Spec 5_3_3_1
        #endregion

        #region Fields
        private string _annotationStr = String.Empty; //SVP_UI_Spec 5_3_3_1
        #endregion

        public AddAnnotationVM(IGVMeasurementService dataService, IGVData gvData)
        {
            #region Pre-conditions
            // Both dependencies are checked up front, so the command can use them later without
            // null checks.
            if (dataService == null)
                throw new ArgumentNullException("dataService");
            if (gvData == null)
                throw new ArgumentNullException("gvData");
            #endregion
            MeasurementService = dataService;
            GVData = gvData;
            setupCommands();
        }

        #region Properties

        public IGVData GVData { get; private set; }

        public IGVMeasurementService MeasurementService { get; private set; }

        public String AnnotationString
        {
            get
            {
                return _annotationStr;
            }
            set
            {
                if (_annotationStr == value)
                    return;
                _annotationStr = value;
                RaisePropertyChanged(AnnotationStringPropertyName);
            }

        }
        #endregion

        private void setupCommands()
        {
            // The lambda reads AnnotationString when the command runs, not when it is created, so
            // the latest edited text is the one sent.
            AddAnnotationCmd = new RelayCommand(() =>
            {
                MeasurementService.SetAnnotation(GVData, AnnotationString);
            });
        }

        #region Commands
        public RelayCommand AddAnnotationCmd { get; private set; }
        #endregion
    }
}
