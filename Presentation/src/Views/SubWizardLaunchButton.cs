/*
 * A button that carries a bubbling Launch routed event. RaiseRecipeEvent wraps a recipe view model
 * in RecipeEventArgs and raises it from this button, so handlers on any ancestor element can
 * receive it.
 */
using System.Windows;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Events;
using ValbeVio.Presentation.Events;
using System.Windows.Controls;

namespace ValbeVio.Presentation.Views
{
    public class SubWizardLaunchButton : Button
    {
        public static readonly RoutedEvent LaunchEvent = EventManager.RegisterRoutedEvent("Launch", RoutingStrategy.Bubble, typeof(RecipeEventHandler), typeof(SubWizardLaunchButton));
        public event RecipeEventHandler Launch
        {
            add { AddHandler(LaunchEvent, value); }
            remove { RemoveHandler(LaunchEvent, value); }
        }

        public virtual void RaiseRecipeEvent(IRecipeViewModel viewModel)
        {
            var args = new RecipeEventArgs(LaunchEvent, viewModel);
            RaiseEvent(args);
        }
    }
}
