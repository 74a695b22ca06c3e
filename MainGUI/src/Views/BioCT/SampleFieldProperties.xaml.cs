/*
 * Shows a sample field's properties, with a timing grid that gets one generated column per time
 * point. When the DataContext changes, the generated columns are rebuilt from the first channel's
 * MaxT. Each column stores its time index in a private attached property. Each cell template binds
 * a rectangle's IsEnabled to whether that frame has data. Selecting a grid cell reads the index
 * back from its column and publishes the matching frame through the read-only SelectedFrame
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using ValbeVio.MainGUI.ViewModels.BioCT;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.BioCT
{
    /// <summary>
    /// Interaction logic for SampleFieldProperties.xaml
    /// </summary>
    public partial class SampleFieldProperties : System.Windows.Controls.UserControl
    {
        public SampleFieldViewModel ViewModel
        {
            get { return this.DataContext as SampleFieldViewModel; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Registered read-only so that only this control can set the selected frame, while
        /// bindings can still read it.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedFrameProperty = DependencyProperty.RegisterReadOnly(
            "SelectedFrame", typeof(FrameDataViewModel), typeof(SampleFieldProperties), new UIPropertyMetadata(null));

        public FrameDataViewModel SelectedFrame
        {
            get { return (FrameDataViewModel)GetValue(SelectedFrameProperty.DependencyProperty); }
            private set { SetValue(SelectedFrameProperty, value); }
        }

        /// <summary>
        /// Attached to generated columns to hold their time index; the default of -1 marks columns
        /// that do not belong to a frame.
        /// </summary>
        private static readonly DependencyPropertyKey FrameProperty = DependencyProperty.RegisterAttachedReadOnly(
            "Frame", typeof(int), typeof(SampleFieldProperties), new PropertyMetadata(-1));

        public SampleFieldProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tracks only the generated columns, so the columns declared in XAML survive a rebuild.
        /// </summary>
        List<DataGridColumn> dynamicColumns = new List<DataGridColumn>();

        private static int GetFrame(DependencyObject obj)
        {
            return (int)obj.GetValue(FrameProperty.DependencyProperty);
        }

        private static void SetFrame(DependencyObject obj, int value)
        {
            obj.SetValue(FrameProperty, value);
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            foreach (var oldColumn in dynamicColumns)
                TimingGrid.Columns.Remove(oldColumn);
            dynamicColumns.Clear();
            if (ViewModel != null)
            {
                // Channels are refreshed before MaxT is read, so the column count matches the
                // current data.
                ViewModel.Channels.Update();
                var channels = ViewModel.Channels;
                // The first channel's MaxT sets the column count for every row, and First requires
                // at least one channel.
                var defaultChannel = channels.Channels.First();
                for (int t = 0; t < defaultChannel.MaxT; t++)
                {
                    var column = CreateColumn(t);

                    TimingGrid.Columns.Add(column);
                    dynamicColumns.Add(column);

                }
            }
        }

        private DataGridTemplateColumn CreateColumn(int t)
        {
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Rectangle));
            // For t = 3 this yields the path "Frames[3].HasData" on the row item.
            string binding = string.Format("{0}[{1}].{2}", "Frames", t, "HasData");
            // A one-time binding with fallback false: a row that has no frame at index t shows a
            // disabled rectangle and no binding error.
            grid.SetBinding(Rectangle.IsEnabledProperty, new System.Windows.Data.Binding(binding)
            {
                Mode = System.Windows.Data.BindingMode.OneTime,
                FallbackValue = false
            });
            grid.SetValue(Rectangle.StyleProperty, this.FindResource("FrameStyle"));

            DataTemplate template = new DataTemplate();
            template.Resources["FrameNumber"] = t;
            template.VisualTree = grid;

            DataGridTemplateColumn column = new DataGridTemplateColumn();
            // The index is stored on the column itself, so the selection handler can map a cell
            // back to its frame.
            SetFrame(column, t);
            column.Header = t.ToString();
            column.CellTemplate = template;
            column.CanUserResize = false;

            return column;
        }

        private void TimingGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // With no added cells, FirstOrDefault returns an empty cell info whose Item is null,
            // and the selection stays as it was.
            DataGridCellInfo cell = e.AddedCells.FirstOrDefault();
            // Rows of other types leave SelectedFrame unchanged; only frame rows update it.
            if (cell.Item is FrameCollectionViewModel)
            {
                int f = GetFrame(cell.Column);
                // An index of -1 (a non-generated column) or one past the row's frame count clears
                // the selection.
                if (f >= 0 && f < (cell.Item as FrameCollectionViewModel).Frames.Count)
                    SelectedFrame = (cell.Item as FrameCollectionViewModel).Frames[f];
                else
                    SelectedFrame = null;
            }
        }
    }
}
