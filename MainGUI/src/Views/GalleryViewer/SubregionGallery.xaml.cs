/*
 * Code-behind for a gallery view that hooks a custom drop handler onto the items control and
 * listens to its view model. When the data context becomes a SubregionGalleryVM, the view
 * subscribes to its scroll request and scrolls the examined item into view. Each completed drop
 * turns the view model's sorting off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Automation;
using ValbeVio.MainGUI.Utility.WPF;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
    /// <summary>
    /// Interaction logic for SubregionGallery.xaml
    /// </summary>
    public partial class SubregionGallery : UserControl
    {

        #region Members

        SubregionGalleryVM m_VM;

        #endregion

        #region Constructor

        public SubregionGallery()
        {
            InitializeComponent();

            GVDropHandler dh = new GVDropHandler();
            dh.Dropped += new EventHandler(HandleGVDropHandlerDropped);
            // Replaces the library's default drop behaviour on ItmsControl with dh, which still
            // performs the default drop and then raises Dropped.
            GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(ItmsControl,dh );
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SubregionGallery_DataContextChanged);
        }

        #endregion

        #region Events

        private void SubregionGallery_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            m_VM = this.DataContext as SubregionGalleryVM;
            // A data context of any other type leaves m_VM null and subscribes to nothing.
            if (m_VM != null)
            {
                m_VM.RequestScrollToExamined += new EventHandler(m_VM_RequestScrollToExamined);
            }
        }

        private void m_VM_RequestScrollToExamined(object sender, EventArgs e)
        {
            SubregionGalleryVM vm = sender as SubregionGalleryVM;
            if (vm != null && vm.ExaminedGM != null)
            {
                ItmsControl.ScrollIntoView(vm.ExaminedGM);
            }
        }
        #endregion

        /// <summary>
        /// Reads DataContext at the moment of the drop rather than relying on m_VM, and turns
        /// sorting off after each completed drop.
        /// </summary>
        private void HandleGVDropHandlerDropped(object sender, EventArgs e)
        {
            var vm = this.DataContext as SubregionGalleryVM;
            if (vm != null)
            {
                vm.IsSortingOn = false;
            }
        }


    }
    
    public class GVDropHandler : DefaultDropHandler
    {

        #region Events

        public event EventHandler Dropped;

        #endregion

        #region Overrides

        public override void Drop(IDropInfo dropInfo)
        {
            // The default drop runs first, so Dropped fires only after it has finished.
            base.Drop(dropInfo);
            if(Dropped!= null)
                Dropped(this, EventArgs.Empty);
        }

        #endregion
    }
}
