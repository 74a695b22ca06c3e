/*
 * Declares what a wizard page supplies: a field viewer, a validity flag, navigation, commit,
 * revert, cancel and validation-hint calls.
 */
using ValbeVio.MainGUI.Views.Imaging;

namespace SVCell.TelmeRen.PartitionWizard.PartitionPages
{
    interface IWizardPage
    {
        FieldViewer ImageViewer { get; }

        bool IsValid { get; }

        void UpdateDisplay();
        void OnNext();
        void OnBack();
        void CommitChange();
        void RevertChange();
        void Cancel();

        void DisplayValidationRequirements();
    }
}
