/*
 * Base type for wizard models; FinishWizard is overridable and empty here.
 */
namespace SVCell.TelmeRen
{
    public abstract class WizardModel
    {
        public virtual void FinishWizard()
        {
        }
    }
}
