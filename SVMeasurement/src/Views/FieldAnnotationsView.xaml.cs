/*
 * Code-behind for a WPF user control whose ViewModel property reads and writes the control's
 * DataContext as a FieldViewModel.
 */
using ValbeVio.MainGUI.Utility.WPF;
using System.Windows.Controls;

namespace ValbeVio.SVMeasurement.Views
{
    public partial class FieldAnnotationsView : UserControl
    {
        public FieldAnnotationsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The getter returns null when DataContext holds anything other than a FieldViewModel.
        /// </summary>
        public FieldViewModel ViewModel
        {
            get
            {
                return this.DataContext as FieldViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ListBox l = sender as ListBox;
            FieldViewModel vm = l.DataContext as FieldViewModel;
        }
    }
}
