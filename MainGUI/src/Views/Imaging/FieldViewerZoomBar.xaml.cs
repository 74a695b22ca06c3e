/*
 * Code-behind for a zoom bar bound to a FieldViewerViewModel, plus a one-way converter that shows
 * a float ratio as a percentage.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ValbeVio.MainGUI.ViewModels;
using SVCell.Service;
using SVCell.Service.Concrete;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Interaction logic for FieldViewerZoomBar.xaml
    /// </summary>
    public partial class FieldViewerZoomBar : UserControl
    {
        public FieldViewerZoomBar()
        {
            this.InitializeComponent();
        }

        #region Public Properties

        public FieldViewerViewModel ViewModel
        {
            get
            {
                return this.DataContext as FieldViewerViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        #endregion Public Properties
    }

    public class FloatToPercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed float is formatted; null, a double or any other type gives an empty
            // string. For example, 1.25f gives "125.0%" and 0.3333f gives "33.33%". The decimal
            // separator follows the current culture, not the culture argument.
            if (value is float)
            {
                float v = (float)value;
                return string.Format("{0:0.0#}%", v * 100);
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the input unchanged; the percentage text is not parsed back into a float.
            return value;
        }
    }
}
