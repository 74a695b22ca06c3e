/*
 * Fills a WPF DataGrid with the series of whichever plot is active in a RecognitionFrame, and lets
 * the user toggle that chart's legend and recolor a series through a ColorPicker. Init is the
 * single entry point. It detaches the handlers, builds a fresh picker, resolves the current plot
 * from the frame, reloads the grid rows and reattaches the handlers. Assigning DataModel reruns
 * Init, so the grid follows the newly assigned frame. Dispose only detaches the event handlers.
 */
using Dundas.Charting.WinControl;
using ValbeVio.MainGUI.Views;
using DravoNia.Utility;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Media;
using System.Diagnostics;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Plots;
using System.Windows.Controls.Primitives;

namespace ValbeVio.MainGUI.Controls
{
    public partial class GridOptionsControl : UserControl, IDisposable, IFloatingEditor
    {
        /// <summary>
        /// A new picker is created on every Init, and Unhook detaches the previous picker's handler
        /// before it is replaced.
        /// </summary>
        ColorPicker colorPicker;

        RecognitionFrame rframe;
        BindingGroup seriesGroup;
        /// <summary>
        /// The chart whose series fill the grid. UpdateCurrentPlot sets it, and it keeps its
        /// earlier value when the active control's type matches no case.
        /// </summary>
        Plot currentPlot;

        /// <summary>
        /// This constructor leaves the handlers detached and the grid empty until DataModel is
        /// assigned or Init is called.
        /// </summary>
        public GridOptionsControl()
        {
            InitializeComponent();
        }

        public GridOptionsControl(RecognitionFrame rf)
        {
            rframe = rf;
            // Init reads the XAML-created DataGrid and EnableLegend, so it must run after
            // InitializeComponent.
            InitializeComponent();
            Init();
        }

        public void Init()
        {
            // Detaching first keeps a repeated Init, such as one from the DataModel setter, from
            // subscribing each handler twice.
            Unhook();
            DataGrid.Columns[1].IsReadOnly = true;
            DataGrid.Columns[2].IsReadOnly = true;
            colorPicker = new ColorPicker();
            seriesGroup = new BindingGroup();

            if (rframe != null)
            {
                UpdateCurrentPlot();

                if (currentPlot != null)
                {
                    // This is set before Hookup, so the assignment does not reach
                    // EnableLegend_Check and flip the legend.
                    this.EnableLegend.IsChecked = currentPlot.Chart.Legend.Enabled;

                    // Items.Add appends, so without this clear a second Init would list every
                    // series twice.
                    ClearGridData();
                    foreach (Series series in currentPlot.Chart.Series)
                    {
                        BindDataToGrid(series);
                    }
                }
            }


            Hookup();
        }    

        void Hookup()
        {
            DataGrid.CurrentCellChanged += DataGrid_CurrentCellChanged;
            DataGrid.BeginningEdit += DataGrid_BeginningEdit;
            colorPicker.ColorSelected += colorPicker_ColorSelected;
            EnableLegend.Checked += EnableLegend_Check;
            EnableLegend.Unchecked += EnableLegend_Check;
        }

        void Unhook()
        {
            DataGrid.CurrentCellChanged -= DataGrid_CurrentCellChanged;
            DataGrid.BeginningEdit -= DataGrid_BeginningEdit;
            if (colorPicker != null)
            {
                colorPicker.ColorSelected -= colorPicker_ColorSelected;
            }
            EnableLegend.Checked -= EnableLegend_Check;
            EnableLegend.Unchecked -= EnableLegend_Check;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            Unhook();
        }

        /// <summary>
        /// Treats the grid's current row as a Series, since BindDataToGrid adds Series objects as
        /// rows, and copies the picked color into it.
        /// </summary>
        void colorPicker_ColorSelected(object sender, EventArgs e)
        {
            ((DataPointAttributes)(Series)(DataGrid.CurrentCell.Item)).Color = colorPicker.SelectedColor;
            UpdateSeries(DataGrid.CurrentCell);
        }

        void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Only an edit that starts in column 1 shows the picker.
            if (e.Column == DataGrid.Columns[1])
            {
                colorPicker.Show();
            }
        }

        void DataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            UpdateSeries(DataGrid.CurrentCell);
        }

        void EnableLegend_Check(object sender, EventArgs e)
        {
            // Flips Legend.Enabled instead of reading IsChecked. It matches the box only because
            // Init copied the chart's state into the box before this handler was hooked.
            currentPlot.Chart.Legend.Enabled = !currentPlot.Chart.Legend.Enabled;
        }

        public void UpdateCurrentPlot() {
            if (rframe == null) { return; }
            // Chooses by the runtime type name of the active control. ScatterPlot and
            // ScatterPlot3D both map to DotPlot, while LinearChart or any unlisted name leaves
            // currentPlot unchanged.
            switch (rframe.ActiveChartControl.GetType().Name)
            {
                case "HistogramPlot":
                    currentPlot = rframe.Histogram;
                    break;
                case "ScatterPlot":
                    currentPlot = rframe.DotPlot;
                    break;
                case "ScatterPlot3D":
                    currentPlot = rframe.DotPlot;
                    break;
                case "TracePlot":
                    currentPlot = rframe.TChart;
                    break;
                case "TraceGrid":
                    currentPlot = rframe.TChartGrid;
                    break;
                case "LinearChart":
                    Debug.WriteLine("DO NOTHING YET");
                    break;
            }
        }

        public void BindDataToGrid(Series series)
        {
            // Each Series object itself becomes a row, which is what colorPicker_ColorSelected
            // casts back.
            this.DataGrid.Items.Add(series);
        }

        public void ClearGridData()
        {
            this.DataGrid.Items.Clear();
        }

        public void UpdateSeries(DataGridCellInfo cell)
        {
        }

        public RecognitionFrame DataModel
        {
            get { return rframe; }
            set
            {
                // Setting the frame rebuilds everything through Init, even when the same frame is
                // assigned again.
                rframe = value;
                Init();
            }
        }

        private void EnableLegend_Checked(object sender, RoutedEventArgs e) { }

    }
}
