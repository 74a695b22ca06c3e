/*
 * Connects a graphical sample view to a GraphicalExplorerViewModel held as the XAML resource
 * "FieldCollection". When the DataContext changes, the sample is passed to that explorer model,
 * and the items area's size is sent with it and again on every resize. Mouse moves are passed on
 * as hover coordinates. Clicks on a field shape, or on a context-menu entry, mark that field as
 * selected. Before the context menu opens, the handler collects every field under the cursor into
 * HoveredOverFields, which then becomes the menu's item source.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using ValbeVio.MainGUI.ViewModels.BioCT;

namespace ValbeVio.MainGUI.Views.BioCT
{
    /// <summary>
    /// Interaction logic for BioSampleGraphicalExplorer.xaml
    /// </summary>
    public partial class BioSampleGraphicalExplorer : UserControl
    {
        public static readonly DependencyProperty HoveredOverFieldsProperty =
            DependencyProperty.Register("HoveredOverFields", typeof(ObservableCollection<SampleFieldViewModel>), typeof(BioSampleGraphicalExplorer),
        new UIPropertyMetadata(new ObservableCollection<SampleFieldViewModel>()));
        public ObservableCollection<SampleFieldViewModel> HoveredOverFields
        {
            get { return (ObservableCollection<SampleFieldViewModel>)GetValue(HoveredOverFieldsProperty); }
            set { SetValue(HoveredOverFieldsProperty, value); }
        }

        public BioSampleViewModel ViewModel
        {
            get { return this.DataContext as BioSampleViewModel; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Each access looks the resource up again, so the explorer model's state lives in the
        /// resource and not in this control.
        /// </summary>
        private GraphicalExplorerViewModel ExplorerViewModel { get { return this.FindResource("FieldCollection") as GraphicalExplorerViewModel; } }

        public BioSampleGraphicalExplorer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each field shape's DataContext is its GraphicalExplorerFieldViewModel, so a click
        /// selects that field directly.
        /// </summary>
        private void Shape_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Shape elipse = sender as Shape;
            var viewModel = elipse.DataContext as GraphicalExplorerFieldViewModel;
            viewModel.IsSelected = true;
        }

        private void ItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sizes are only pushed while a sample is loaded; the DataContext handler sends the
            // current size when a sample arrives.
            if (ExplorerViewModel.Sample != null)
            {
                ExplorerViewModel.DisplayWidth = (int)this.Items.ActualWidth;
                ExplorerViewModel.DisplayHeight = (int)this.Items.ActualHeight;
            }
        }

        /// <summary>
        /// Hit-tests all fields at once instead of taking only the topmost, so overlapping fields
        /// all appear as choices in the menu.
        /// </summary>
        private void FieldCanvas_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            if (canvas != null)
            {
                // Cleared first so the menu lists only the fields under the current cursor
                // position.
                this.HoveredOverFields.Clear();
                var mousePosition = new Point(e.CursorLeft, e.CursorTop);
                var relativeVisual = e.OriginalSource as FrameworkElement;
                if (relativeVisual == null)
                    return;
                foreach (ContentPresenter element in canvas.Children)
                {
                    // The cursor position is taken as relative to the event's original source and
                    // translated into each field's own coordinate space. The field's bounds can
                    // then start at (0,0): a 40x20 field gets a hit at (10,5) and a miss at
                    // (45,10).
                    Point position = relativeVisual.TranslatePoint(mousePosition, element);
                    Rect bounds = new Rect(new Point(0, 0), new Size(element.ActualWidth, element.ActualHeight));
                    var vm = element.DataContext as GraphicalExplorerFieldViewModel;
                    bool hit = bounds.Contains(position);

                    if (hit)
                    {
                        this.HoveredOverFields.Add(vm.Field);
                    }
                }
                // The menu binds to the same collection that was just filled, so each menu item's
                // DataContext is a SampleFieldViewModel.
                canvas.ContextMenu.ItemsSource = this.HoveredOverFields;
            }
        }
        
        private void ContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null)
                return;
            SampleFieldViewModel vm = item.DataContext as SampleFieldViewModel;
            if (vm == null)
                return;
            vm.IsSelected = true;
        }

        /// <summary>
        /// The explorer model must receive the sample before its size, because the resize handler
        /// ignores sizes while Sample is null.
        /// </summary>
        private void root_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ExplorerViewModel.Sample = ViewModel;
                ExplorerViewModel.DisplayWidth = (int)this.Items.ActualWidth;
                ExplorerViewModel.DisplayHeight = (int)this.Items.ActualHeight;
            }
            else
                ExplorerViewModel.Sample = null;
        }

        /// <summary>
        /// Hover receives the position in the rectangle's own coordinates together with that
        /// rectangle's size.
        /// </summary>
        private void Items_MouseMove(object sender, MouseEventArgs e)
        {
            Rectangle grid = sender as Rectangle;
            if (grid == null)
                return;

            Point pos = e.GetPosition(grid);
            ExplorerViewModel.Hover(pos.X, pos.Y, grid.ActualWidth, grid.ActualHeight);
        }
    }
}
