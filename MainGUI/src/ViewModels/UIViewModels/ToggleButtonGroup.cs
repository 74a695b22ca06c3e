namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
    /// <summary>
    /// Makes toggle buttons mutually exclusive: checking one unchecks the others of the group.
    /// The buttons keep the group alive through their IsCheckedChanged handlers.
    /// </summary>
    public class ToggleButtonGroup
    {
        private readonly ToggleButtonViewModel[] buttons;

        public ToggleButtonGroup(ToggleButtonViewModel[] buttons)
        {
            this.buttons = buttons;
            foreach (ToggleButtonViewModel button in buttons)
                button.IsCheckedChanged += HandleIsCheckedChanged;
        }

        private void HandleIsCheckedChanged(object sender, ToggleButtonEventArgs e)
        {
            if (!e.ViewModel.IsChecked)
                return;
            foreach (ToggleButtonViewModel button in buttons)
                if (button != e.ViewModel)
                    button.IsChecked = false;
        }
    }
}
