/*
 * Builds a color selector presenter for the given view model and shows its frame. It bootstraps
 * the presenter, binds the model, hooks the caller's handler to the complete-selection command,
 * and then shows the frame, in that order.
 */
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Presenters;
using ValbeVio.Presentation.Views;
using System;
using System.Windows;


namespace ValbeVio.MainGUI.Utility.WPF
{
    public static class MinorControlFactory
    {
        public static void makeItHappen(IColorSelectorViewModel model, EventHandler eventer)
        {
            ColorSelectorPresenter selectorPresenter = new ColorSelectorPresenter();
            selectorPresenter.LaunchBootstrapper();
            selectorPresenter.SetupControl(model);
            selectorPresenter.RegisterCompleteSelectionCommandWithALowlyEvent(eventer);
            selectorPresenter.ShowFrame();
        }
    }
}
