/*
 * Code-behind for a film strip list that tracks which items are on screen and keeps the selection
 * centred. The ScrollViewer inside PreviewListBox is looked up lazily and then kept. The lookup
 * happens the first time the list box resizes or the FilmStripVM bound as DataContext reports that
 * FilmStripModels changed. After that, each scroll re-checks every GVModelBase item and sets
 * IsViewVisibleToUser from whether its container overlaps the viewport. Selecting an item scrolls
 * it toward the middle of the view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Model.GalleryViewer;
using ValbeVio.Presentation.Support;
using System.ComponentModel;
using System;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
    /// <summary>
    /// FilmStrip.xaml 的互動邏輯
    /// </summary>
    public partial class FilmStrip : UserControl
    {
        private ScrollViewer _filmScrollViewer;
        public ScrollViewer FilmScrollViewer 
        {
            get
            {
                return _filmScrollViewer;
            }
            // Detaching before attaching means that assigning the same viewer again still leaves
            // exactly one ScrollChanged handler.
            set
            {
                if (_filmScrollViewer != null)
                {
                    _filmScrollViewer.ScrollChanged -= _filmScrollViewer_ScrollChanged; 
                }
                if (_filmScrollViewer != value)
                {
                    _filmScrollViewer = value;
                }
                if (_filmScrollViewer != null)
                {
                    _filmScrollViewer.ScrollChanged += _filmScrollViewer_ScrollChanged;
                }
            }
        }

        private void _filmScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ExmainItemVisibilityToUsers();
        }

        private FilmStripVM _vm;

        public FilmStrip()
        {
            InitializeComponent();
            DataContextChanged += FilmStrip_DataContextChanged;
        }

        private void FilmStrip_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a FilmStripVM leaves _vm null, and nothing is subscribed.
            _vm = DataContext as FilmStripVM;
            if (_vm != null)
            {
                _vm.PropertyChanged += VM_PropertyChanged;
            }
        }

        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("FilmStripModels"))
            {                
                InspectScrollViewer();
            }
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lv = sender as ListBox;
            if (lv == null)
            {
                return;
            }
            // SelectedIndex is -1 when nothing is selected, and this guard prevents indexing with
            // it.
            if (lv.Items != null && lv.SelectedIndex >= 0 && lv.Items.Count > 0)
            {
                lv.ScrollToCenterOfView(lv.Items[lv.SelectedIndex]);
            }
        }

        /// <summary>
        /// 這個方法主要是為了在界面顯示的 item 中掛上側邊的圖示. 因為原本在 item 中綁了可見性去開關
        /// 但又會造成效能不佳. 所以選擇在這裡先把要顯示關係拉出來.
        /// </summary>
        private void ExmainItemVisibilityToUsers()
        {
            foreach (object obj in PreviewListBox.Items)
            {
                GVModelBase model = obj as GVModelBase;
                if (model != null)
                {
                    // This returns null for items without a generated container, for example ones
                    // virtualised away, and those items count as not visible.
                    FrameworkElement element = PreviewListBox.ItemContainerGenerator.ContainerFromItem(obj) as FrameworkElement;
                    model.IsViewVisibleToUser = element != null && IsFullyOrPartiallyVisible(element, FilmScrollViewer);
                }
            }
        }

        private bool IsFullyOrPartiallyVisible(UIElement child, UIElement scrollViewer)
        {
            if (child == null || scrollViewer == null)
            {
                return false;
            }
            GeneralTransform transformToAncestor = child.TransformToAncestor(scrollViewer);
            // Maps the child's own rectangle, from its origin with size RenderSize, into scroll
            // viewer coordinates.
            Rect boundsRelativeToScrollViewer = transformToAncestor.TransformBounds(new Rect(new Point(0, 0), child.RenderSize));

            //check if bounds are inside the viewport of the scrollviewer
            Rect viewport = new Rect(new Point(0, 0), scrollViewer.RenderSize);
            // Any overlap counts. For example, a 50-wide item starting at x = -30 spans -30 to 20
            // and is visible in a 200-wide viewport.
            return viewport.IntersectsWith(boundsRelativeToScrollViewer);
        }

        private void PreviewListBox_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InspectScrollViewer();
        }

        private void InspectScrollViewer()
        {
            // Once the viewer is found it is kept, and later calls do not search again.
            if (FilmScrollViewer != null)
            {
                return;
            }
            FilmScrollViewer = WPFUtil.GetVisualChild<ScrollViewer>(PreviewListBox);   
        }
    }

}
