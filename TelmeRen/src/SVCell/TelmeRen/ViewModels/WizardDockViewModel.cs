using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Views;

namespace SVCell.TelmeRen.ViewModels
{
    /// <summary>
    /// View model of the docked recipe wizard (written from its callers in TelmeRen, the dock views
    /// and SVRecipeExecutor): the set of recipe collections, the recipe wizard working on the selected
    /// one, and the original images it runs on.
    /// </summary>
    public class WizardDockViewModel : DravoNia.Utility.ViewModelBase
    {
        private IFieldListViewModel originalImageView;
        private bool isRunOnAll;

        public WizardDockViewModel()
        {
            RecipeSet = new RecipeListCollectionViewModel();
        }

        public RecipeListCollectionViewModel RecipeSet { get; private set; }

        public RecipeWizardViewModel WizardViewModel { get; set; }

        public IRecipeViewModelFactory ViewModelFactory { get; set; }

        public RecipeViewFactory ViewFactory { get; set; }

        public IWizardFactory SubWizardFactory { get; set; }

        /// <summary>
        /// The images the wizard starts from; setting them gives them to the recipe wizard.
        /// </summary>
        public IFieldListViewModel OriginalImageView
        {
            get { return originalImageView; }
            set
            {
                originalImageView = value;
                if (WizardViewModel != null)
                {
                    WizardViewModel.ImageView = value;
                }
                OnPropertyChanged("OriginalImageView");
            }
        }

        /// <summary>
        /// The images the recipe wizard shows (the original images or their preview).
        /// </summary>
        public IFieldListViewModel ImageView
        {
            get { return WizardViewModel == null ? null : WizardViewModel.ImageView; }
        }

        public bool IsRunOnAll
        {
            get { return isRunOnAll; }
            set { isRunOnAll = value; OnPropertyChanged("IsRunOnAll"); }
        }
    }
}
