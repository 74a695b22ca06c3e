/*
 * Holds the state of a side bar that collapses to a narrow strip and expands again, and the WPF
 * control that drives it. The control builds its view model with empty tab and panel collections
 * and sets it as its DataContext. Bindings read the tabs, panels, Expanded and LastExpandedSize
 * from that view model. A button click toggles the control's width and flips Expanded.
 */
#region

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DravoNia.Utility;

#endregion
namespace ValbeVio.SVRecognition.Controls
{
    public class HideableSideBarViewModel : ViewModelBase
    {
        /// <summary>
        /// Checks the first tab when there is one, so one tab starts selected; the empty collection
        /// that the control's own constructor passes leaves none checked.
        /// </summary>
        public HideableSideBarViewModel(ObservableCollection<RadioButton> tabs, ObservableCollection<UserControl> panels)
        {
            tabItems = tabs;
            if (tabItems.Count > 0) {
                tabItems[0].IsChecked = true;
            }
            innerPanels = panels;
        }

        /// <summary>
        /// Width in pixels that the control returns to when it expands; the click handler compares
        /// the current width with it.
        /// </summary>
        private int lastExpandedSize = 300;
        public int LastExpandedSize
        {
            get { return lastExpandedSize; }
            set
            {
                if(lastExpandedSize != value)
                {
                    lastExpandedSize = value;
                    OnPropertyChanged("LastExpandedSize");
                }
            }
        }

        private bool expanded = true;
        public bool Expanded
        {
            get { return expanded; }
            set
            {
                if(expanded != value)
                {
                    expanded = value;
                    OnPropertyChanged("Expanded");
                }
            }
        }

        private ObservableCollection<RadioButton> tabItems;

        public ObservableCollection<RadioButton> TabItems
        {
            get { return tabItems; }
            set { tabItems = value; }
        }       
        private ObservableCollection<UserControl> innerPanels;

        public ObservableCollection<UserControl> InnerPanels
        {
            get { return innerPanels; }
            set { innerPanels = value; }
        }


    }
    /// <summary>
    /// Interaction logic for HideableSideBar.xaml
    /// </summary>
    public partial class HideableSideBar : UserControl
    {
        public HideableSideBarViewModel ViewModel
        {
            get
            {
                return DataContext as HideableSideBarViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

         public HideableSideBar()
        {
            InitializeComponent();

            ViewModel = new HideableSideBarViewModel(new ObservableCollection<RadioButton>(), new ObservableCollection<UserControl>());

        }

         private void button4_Click(object sender, RoutedEventArgs e)
         {

            // Collapses to 26 only when the width equals LastExpandedSize, and otherwise restores
            // that size. With the default of 300, a width of 300 becomes 26 and 26 becomes 300,
            // but any other width also becomes 300. Expanded flips on every click.
            Width = (Width == ViewModel.LastExpandedSize) ? Width = 26 : ViewModel.LastExpandedSize;
            ViewModel.Expanded = !ViewModel.Expanded;
         }
    }
}
