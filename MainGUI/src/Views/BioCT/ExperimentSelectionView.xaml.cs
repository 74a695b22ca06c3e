/*
 * WPF view whose code-behind exposes its DataContext as a typed view model. It opens a
 * multi-select file dialog filtered to experiment JSON files and passes every chosen path to the
 * main form for loading.
 */
using System.Windows.Controls;
using System.Windows;

using Microsoft.Win32;

namespace ValbeVio.MainGUI.Views.BioCT
{
    public partial class ExperimentSelectionView : UserControl
    {
        public ValbeVio.MainGUI.ViewModels.BioCT.ExperimentSetViewModel ViewModel
        {
            get { return DataContext as ValbeVio.MainGUI.ViewModels.BioCT.ExperimentSetViewModel; }
            set{ DataContext = value; }
        }

        #region file dialog stuff
		public ExperimentSelectionView()
        {
            InitializeComponent();
            // The dialog is created once and reused on every click.
            dialog = new OpenFileDialog();
            dialog.DefaultExt = ExperimentSelectionView.jsonFilter.Extensions[0];
            dialog.Filter = ExperimentSelectionView.jsonFilter.FilterString;
            dialog.Title = "Select experiment";
            dialog.Multiselect = true;
        }


		/// <summary>
		/// A static field, so it is initialized before the constructor reads its extension and
		/// filter string.
		/// </summary>
		private static readonly FileFilter jsonFilter = new FileFilter("Experiment file", new string[]{ "json" });
        Microsoft.Win32.OpenFileDialog dialog;
        #endregion

        private void LoadExperimentClicked(object sender, RoutedEventArgs e)
        {
            // Cancelling returns false, so nothing is loaded.
            if (dialog.ShowDialog().Value == true)
            {
                // All selected file names are passed together, with null as the first argument.
                MainGUI.MainForm.Instance.LoadPaths(null, dialog.FileNames);
            }
        }
    }
}
