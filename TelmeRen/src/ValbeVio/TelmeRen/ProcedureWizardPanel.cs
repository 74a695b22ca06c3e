using SVCell.TelmeRen;
namespace ValbeVio.TelmeRen
{
    /// <summary>
    /// Adds no behaviour of its own; everything comes from TelmeRenUserControl.
    /// </summary>
    public class ProcedureWizardPanel : TelmeRenUserControl
    {
        #region Constructor
        public ProcedureWizardPanel() : base() {}
        #endregion
    }
}
