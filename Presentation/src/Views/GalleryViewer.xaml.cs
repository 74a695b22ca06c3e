/*
 * WPF UserControl that shows the view model's FViewer, a Windows Forms control, inside the
 * galleryHost element and can fix its size.
 */
using System.Windows.Controls;
using ValbeVio.Presentation.ViewModels;
using System.Windows;

namespace ValbeVio.Presentation.Views
{
    /// <summary>
    /// Interaction logic for GalleryViewer.xaml
    /// </summary>
    public partial class GalleryViewer : UserControl
    {
        ValbeVio.Presentation.ViewModels.GalleryViewerViewModel ViewModel;

        public GalleryViewer(ValbeVio.Presentation.ViewModels.GalleryViewerViewModel vm)
        {
            ViewModel = vm;
            InitializeComponent();

            // galleryHost exists only after InitializeComponent, so the child is attached here and
            // again on Loaded.
            galleryHost.Child = ViewModel.FViewer;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            galleryHost.Child = ViewModel.FViewer;
        }

        public void UpdateSize(double width, double height)
        {
            // Sizes are truncated to ints and the minimum equals the maximum, which fixes the
            // size: 300.7 by 200.2 gives 300 by 200.
            galleryHost.Child.MinimumSize = new System.Drawing.Size((int)width, (int)height);
            galleryHost.Child.MaximumSize = new System.Drawing.Size((int)width, (int)height);
        }
    }
}
