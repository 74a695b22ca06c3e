/*
 * A reusable window for setting up a batch run. The user picks a JSON header file, a recipe file
 * and an output folder through WinForms dialogs owned by the main form. Each chosen path is
 * written into the BatchApplyViewModel set as DataContext. Apply only raises ApplyButtonClicked,
 * so subscribers do the batch work. Cancel and the close button both hide the window instead of
 * destroying it, so the same instance can be shown again.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;
using ValbeVio.MainGUI.ViewModels.BioCT;

namespace ValbeVio.MainGUI.Views.BioCT
{
    /// <summary>
    /// Interaction logic for BatchApplyView.xaml
    /// </summary>
    public partial class BatchApplyView : Window
    {
        /// <summary>
        /// The view performs no work on Apply; any action depends on handlers attached here.
        /// </summary>
        public event EventHandler ApplyButtonClicked;

        public BatchApplyView()
        {
            InitializeComponent();
        }

        #region Private Methods
        /// <summary>
        /// Returns an empty string when the dialog is cancelled or the file no longer exists, and
        /// callers treat that empty string as "no selection".
        /// </summary>
        private string GetFilePath(string title, string filter = "")
        {
            string filePath = string.Empty;

            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Title = title;
            openFileDlg.Multiselect = false;
            openFileDlg.Filter = filter;
            openFileDlg.CheckFileExists = true;
            
            // Passing MainForm.Instance as owner makes the dialog modal to the main form.
            DialogResult result = openFileDlg.ShowDialog(MainForm.Instance);

            if (result == System.Windows.Forms.DialogResult.OK && File.Exists(openFileDlg.FileName))
            {
                filePath = openFileDlg.FileName;
            }

            return filePath;
        }

        private string GetFolderPath(string title)
        {
            string folderPath = string.Empty;

            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            folderDlg.Description = title;

            DialogResult result = folderDlg.ShowDialog(MainForm.Instance);

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                folderPath = folderDlg.SelectedPath;
            }
            
            return folderPath;
        }
        #endregion

        #region Event Handlers
        private void HandleBrowseHeaderClick(object sender, RoutedEventArgs e)
        {
            string path = GetFilePath("Select Header File", "Header Files (.json)|*.json");

            if (path != string.Empty)
            {
                // If DataContext is not a BatchApplyViewModel, the chosen path is dropped without
                // notice.
                BatchApplyViewModel viewModel = this.DataContext as BatchApplyViewModel;
                if (viewModel != null)
                {
                    viewModel.HeaderPath = path;
                }
            }
        }

        private void HandleBrowseRecipeClick(object sender, RoutedEventArgs e)
        {
            // An empty filter puts no restriction on the file type for recipes.
            string path = GetFilePath("Select Recipe File", "");

            if (path != string.Empty)
            {
                BatchApplyViewModel viewModel = this.DataContext as BatchApplyViewModel;
                if (viewModel != null)
                {
                    viewModel.RecipePath = path;
                }
            }
        }

        private void HandleBrowseOutputClick(object sender, RoutedEventArgs e)
        {
            string path = GetFolderPath("Select Output Folder");

            if (path != string.Empty)
            {
                BatchApplyViewModel viewModel = this.DataContext as BatchApplyViewModel;
                if (viewModel != null)
                {
                    viewModel.OutputPath = path;
                }
            }
        }

        private void HandleApplyClick(object sender, RoutedEventArgs e) 
        {
            if (ApplyButtonClicked != null)
            {
                ApplyButtonClicked(this, EventArgs.Empty);
            }
        }

        private void HandleCancelClick(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the window instance and its bindings alive for the next Show.
            this.Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps the window from being destroyed; a closed WPF Window
            // cannot be shown again, and Show would throw.
            e.Cancel = true;

            base.OnClosing(e);
        }
        #endregion
    }
}
