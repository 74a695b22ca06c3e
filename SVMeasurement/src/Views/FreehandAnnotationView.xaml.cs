/*
 * Provides the code-behind for a WPF user control whose constructor only loads the content defined
 * in its markup.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.Presentation.Interfaces;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// Interaction logic for FreehandAnnotationView.xaml
    /// </summary>
    public partial class FreehandAnnotationView : UserControl
    {
        public FreehandAnnotationView()
        {
            InitializeComponent();
        }
    }
}
