namespace ValbeVio.SVRecognition.Wizards
{
    /// <summary>
    /// A UI element used to allow a model of highly configurable data to communicate with the user.
    /// </summary>
    public interface IWizardPanel
    {
        /// <summary>
        /// Gives the panel's view model so the wizard can call its actions.
        /// </summary>
        IWizardActions GetViewModel();
    }
}
