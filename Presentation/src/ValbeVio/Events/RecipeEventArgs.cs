/*
 * Routed event arguments that carry a recipe view model along the event route. The view model is
 * set once in the constructor and cannot be changed from outside afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.Presentation.Modules;
using ValbeVio.Presentation.Interfaces;

namespace ValbeVio.Events
{
    public class RecipeEventArgs : RoutedEventArgs
    {
        public IRecipeViewModel RecipeViewModel { get; private set; }

        public RecipeEventArgs(RoutedEvent routedEvent, IRecipeViewModel viewModel)
            : base(routedEvent)
        {
            this.RecipeViewModel = viewModel;
        }
    }
}
