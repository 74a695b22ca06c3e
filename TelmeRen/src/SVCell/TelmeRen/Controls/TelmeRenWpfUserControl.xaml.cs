/*
 * A WPF user control that keeps the recipe view model handed to its constructor and can close its
 * hosting window, showing the main form again first.
 */
namespace SVCell.TelmeRen.Controls
{
    using ValbeVio.Presentation.ViewModels;
    using System.Windows;

    /// <summary>
    /// Interaction logic for TelmeRenWpfUserControl.xaml
    /// </summary>
    public partial class TelmeRenWpfUserControl : System.Windows.Controls.UserControl
    {
        RecipeViewModelBase viewModel;

        #region public Constructors

        public TelmeRenWpfUserControl(RecipeViewModelBase model)
        {
            InitializeComponent();
            viewModel = model;
        }
        #endregion

        #region private Helper Methods

        void CloseWindow()
        {
            // The main form is shown before the window closes, so the user returns to it.
            ValbeVio.MainGUI.MainForm.Instance.Show();
            Window statWin = Parent as Window;
            statWin.Close();
        }
        #endregion
        
    }
}
