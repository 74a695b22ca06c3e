/*
 * Holds a text-only grid source that reads cell text straight from a Syncfusion GridControl, and
 * the code-behind of a WPF status control. The control's button opens a calibration dialog for the
 * active recognition frame. After the dialog it updates the frame's title and refreshes the view
 * model.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels.Imaging;
using System.Windows.Interop;
using ValbeVio.MainGUI.Views.Dialogs;
using SVCell.Stylistics;
using Syncfusion.Grid;
using Syncfusion.Windows.Forms.Grid;
using System.Drawing.Printing;
using ValbeVio.MainGUI.ViewModels.Recipe;
using DravoNia.Recipe;
using DravoNia.Imaging.BitmapProcessing;
using ValbeVio.Presentation.Support;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Exposes only cell text. No row has a model, no column is numeric and every numeric value is
    /// NaN.
    /// </summary>
    internal class GenericGridSource : AGridSource
    {
        public GenericGridSource(string name, Syncfusion.Windows.Forms.Grid.GridControl grid)
        {
            this.Name = name;
            this.Grid = grid;
        }
        /// <summary>
        /// Row and column counts are the grid control's row and column counts.
        /// </summary>
        public override int RowCount
        {
            get { return this.Grid.RowCount; }
        }
        public override int ColCount
        {
            get { return Grid.ColCount; }
        }

        public override DravoNia.Modeling.IModel GetModel(int row)
        {
            return null;
        }

        public override bool IsColNumeric(int col)
        {
            return false;
        }

        public override double GetCellValue(int row, int col)
        {
            return double.NaN;
        }
        public override string GetCellText(int row, int col, GridStyleInfo style)
        {
            // The style argument is ignored; the text comes from the grid model at the same row
            // and column.
            return this.Grid.Model[row, col].Text;
        }
    }
    /// <summary>
    /// Interaction logic for RecognitionFrameStatusDisplay.xaml
    /// </summary>
    public partial class RecognitionFrameStatusDisplay : System.Windows.Controls.UserControl
    {
        public FieldViewerViewModel ViewModel
        {
            // Returns null when DataContext is not a FieldViewerViewModel.
            get { return DataContext as FieldViewerViewModel; }
            set { DataContext = value; }
        }

        public RecognitionFrameStatusDisplay()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenCalibrationDialog();
        }

        /// <summary>
        /// Does nothing beyond the final refresh when no recognition frame is active.
        /// RefreshProperties runs in both cases.
        /// </summary>
        private void OpenCalibrationDialog()
        {
            RecognitionFrame form = MainForm.Instance.ActiveRecognitionFrame;
            if (form != null)
            {
                // wpf window, why do they make it so difficult?? weird window chrome, maintains modality, etc
                Window window = new Window();

                window.Title = "Calibration Properties";
                window.ResizeMode = ResizeMode.NoResize;
                window.WindowStyle = WindowStyle.SingleBorderWindow;
                window.Width = 430;
                window.Height = 100;
                // The width stays fixed at 430 while the height follows the viewer's content, so
                // the 100 set above is only a starting value.
                window.SizeToContent = SizeToContent.Height;

                window.Content = new CalibrationPropertiesViewer(this.ViewModel);


                WindowInteropHelper windoww = new WindowInteropHelper(window);
                // Sets the WinForms frame's handle as the owner, so the WPF window is tied to that
                // frame.
                windoww.Owner = form.Handle;

                GlobalOperations.OpenWpfWindowAtCenterApplication(window, true);

                form.UpdateTitle();
            }
            this.ViewModel.RefreshProperties();
        }
    }
}
