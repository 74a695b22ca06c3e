/*
 * Chooses a recipe wizard step's view by interface: collections get MultiRecipeView, single
 * recipes SingleRecipeView, anything else null. The collection check comes first, so a model
 * implementing both gets the multi-recipe view.
 */
using ValbeVio.Presentation.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views
{
    public class RecipeWizardStepViewFactory : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is IRecipeCollectionViewModel)
            {
                return new DataTemplate(typeof(IRecipeCollectionViewModel)) { VisualTree = new FrameworkElementFactory(typeof(MultiRecipeView)) };
            }

            if (item is IRecipeViewModel)
            {
                return new DataTemplate(typeof(IRecipeViewModel)) { VisualTree = new FrameworkElementFactory(typeof(SingleRecipeView)) };
            }

            return null;
        }
    }
}
