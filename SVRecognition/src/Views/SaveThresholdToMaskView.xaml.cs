/*
 * Closes the hosting window once its SaveThresholdToMaskViewModel reports confirmation, hooking
 * that event whenever the view's data context becomes such a view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValbeVio.SVRecognition.ViewModels;

namespace ValbeVio.SVRecognition.Views
{
    public partial class SaveThresholdToMaskView : UserControl
    {
        public SaveThresholdToMaskView()
        {
            InitializeComponent();

            DataContextChanged += new DependencyPropertyChangedEventHandler(SaveThresholdToMaskView_DataContextChanged);
        }

        void SaveThresholdToMaskView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SaveThresholdToMaskViewModel viewModel = DataContext as SaveThresholdToMaskViewModel;
            // Data contexts of any other type are ignored, so no close handler is attached.
            if (viewModel != null)
                viewModel.Confirmd += new EventHandler(viewModel_Confirmd);
        }

        void viewModel_Confirmd(object sender, EventArgs e)
        {
            // When the view is not directly hosted by a Window, confirmation does nothing here.
            if (Parent is Window)
            {
                (Parent as Window).Close();
            }
        }
    }
}
