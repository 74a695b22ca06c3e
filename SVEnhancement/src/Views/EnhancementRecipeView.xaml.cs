/*
 * Code-behind for the enhancement recipe view. Its attribute carries documentation text, its
 * constructor loads the XAML, and it handles the undo command by reverting the parameter passed as
 * the command parameter.
 */
namespace ValbeVio.SVEnhancement.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ValbeVio.SVEnhancement.ViewModels;
    using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
    using DravoNia.Modeling.Documentation;

    /// <summary>
    /// Interaction logic for EnhancementRecipeView.xaml
    /// </summary>
    [Documentation("Enhancement Recipe View",
    Category = "Light Weight Wizard Recipe Views",
    Summary =
      "\r\n" +
        "This is the view presented for enhancement recipes in the light weight wizard.\r\n\r\n\r\n" +
         ENHANCEMENT_RECIPE_VIEW_SCREENSHOT,
    Actions =
      "\r\n\r\n" +
        "Enhancement operation controls are similar to the existing recipe wizard's enhancement controls.\r\n\r\n" +
        "Depending on the parameters for the operation, different controsl will be generated.\r\n" +
        "* Booleans/flags: Generates a checkbox.\r\n" +
        "* Integers: Generates a slider bar with a numeric spinner.\r\n" +
        "* Floating poitns: Generates a slider bar witha  numeric spinner.\r\n",
    Misc = "")]
    public partial class EnhancementRecipeView : UserControl
    {
        // define help image file path and file name for doc gen
        private const string ENHANCEMENT_RECIPE_VIEW_SCREENSHOT = "[[File:Enhancement Recipe View.png]]";
        public EnhancementRecipeView()
        {
            this.InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only a ParameterViewModelBase passed as the command parameter is acted on; null or any
        /// other type is ignored. The parameter's own Revert restores its original value, the way
        /// BoolParameterViewModel re-applies originalValue.
        /// </summary>
        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = e.Parameter as ParameterViewModelBase;
            if (null != vm)
            {
                vm.Revert();
            }
        }

    }
}
