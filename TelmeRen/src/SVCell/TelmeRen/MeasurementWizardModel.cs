using DravoNia.Imaging;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// Model containing the data that encapsulates the Measurement Wizard
    /// </summary>
    internal class MeasurementWizardModel
    {
        #region Properties

        // Info
        public FieldList InputImageSet { get; set; }

        // Parameters
        public bool SaveImage { get; set; }

        // Mode
        public WizardMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// Defaults to AutoMode until a mode is assigned.
        /// </summary>
        private WizardMode mode = WizardMode.AutoMode;
        #endregion

        public MeasurementWizardModel()
        {
            // Starts with an empty field list rather than null, so readers need no null check.
            InputImageSet = FieldList.GetEmptyFieldList();
            SaveImage = true;
        }
	}
}
