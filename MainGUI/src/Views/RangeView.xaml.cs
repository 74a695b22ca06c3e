/*
 * Code-behind for a range editor control. It has a two-way Max property, default 1, whose change
 * callback copies the value into the private UpDownMax property, raised to at least 1. A ViewModel
 * property reads and writes DataContext as a RangeViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System;

using ValbeVio.MainGUI.ViewModels;
using DravoNia.Utility;


namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// Interaction logic for RangeView.xaml
    /// </summary>
    public partial class RangeView : UserControl
    {
        private static void fixIntegerUpDownBug(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            int value = (int)e.NewValue;
            RangeView thisRangeView = d as RangeView;

            // A Max of 0 or below gives UpDownMax 1; a Max of 5 gives 5.
            thisRangeView.UpDownMax = Math.Max(1, value);
        }

        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(int),
            typeof(RangeView), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, fixIntegerUpDownBug));

        private static DependencyProperty UpDownMaxProperty = DependencyProperty.Register("UpDownMax", typeof(int), typeof(RangeView), new PropertyMetadata(1));

        private int UpDownMax
        {
            get { return (int)GetValue(UpDownMaxProperty); }
            set { SetValue(UpDownMaxProperty, value); }
        }


        public RangeViewModel ViewModel
        {
            // Returns null when DataContext is not a RangeViewModel.
            get { return DataContext as RangeViewModel; }
            set { DataContext = value; }
        }

        public RangeView()
        {
            InitializeComponent();
        }
    }
}
