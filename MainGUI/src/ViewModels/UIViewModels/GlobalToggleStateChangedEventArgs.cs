/*
 * Event data for a global toggle change, carrying the button view model that raised it and the
 * state it toggled; both are fixed at construction.
 */
using System;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
  public class GlobalToggleStateChangedEventArgs : EventArgs
  {
    public GlobalToggleState.GlobalToggleButtonViewModel Source { get; private set; }
    public GlobalToggleState ToggledState { get; private set; }

    public GlobalToggleStateChangedEventArgs(GlobalToggleState.GlobalToggleButtonViewModel source, GlobalToggleState toggledState)
    {
      Source = source;
      ToggledState = toggledState;
    }
  }
}
