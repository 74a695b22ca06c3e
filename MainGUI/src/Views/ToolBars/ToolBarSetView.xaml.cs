/*
 * WPF user control showing a toolbar set view model, with up and down buttons that page a scroll
 * viewer. Clicks on toolbar buttons are passed to the ButtonViewModel bound to the button, and
 * each scroll button is enabled only when there is content further in its direction. DebugBar
 * hosts a view in a separate Windows Forms window, and calls to it are dropped unless DEBUG is
 * defined.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;

using Forms = System.Windows.Forms;
using ValbeVio.MainGUI.Views.ToolBars;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.ToolBars
{
    public partial class ToolBarSetView : UserControl
    {
        /// <summary>
        /// Registered dependency property with a default of Vertical.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ToolBarSetView), new FrameworkPropertyMetadata(Orientation.Vertical));

        /// <summary>
        /// Null when DataContext holds anything other than a ToolBarSetViewModel.
        /// </summary>
        public ToolBarSetViewModel ViewModel
        {
            get { return DataContext as ToolBarSetViewModel; }
            set { DataContext = value; }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        public ToolBarSetView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The button's DataContext must be a ButtonViewModel or the cast throws; the button itself
        /// is passed on as the sender.
        /// </summary>
        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            ButtonViewModel vm = (ButtonViewModel)btn.DataContext;
            vm.RaiseClick(sender);
        }

        /// <summary>
        /// Up is enabled once scrolled at all; down while the viewport's bottom is above the
        /// extent. Example: extent 500, viewport 200, offset 300 gives 500, not below 500, so down
        /// is disabled.
        /// </summary>
        private void scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.btnScrollUp.IsEnabled = scroll.VerticalOffset > 0;
            this.btnScrollDown.IsEnabled = scroll.VerticalOffset + scroll.ViewportHeight < scroll.ExtentHeight;
        }

        private void btnScrollUp_Click(object sender, RoutedEventArgs e)
        {
            this.scroll.PageUp();
        }

        private void btnScrollDown_Click(object sender, RoutedEventArgs e)
        {
            this.scroll.PageDown();
        }

        /// <summary>
        /// The view is wrapped in an ElementHost docked right in a new non-modal form; once shown,
        /// the form and the screen whose working area starts furthest right are handed to
        /// GuiUtil.ShiftScreen.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugBar(ToolBarSetViewModel set, string title = "Debug")
        {
            ToolBarSetView setView = new ToolBarSetView() { DataContext = set };
            var host = new Forms.Integration.ElementHost { Dock = Forms.DockStyle.Right, AutoSize = true, Child = setView };
            var form = new Forms.Form { Text = title };
            form.Controls.Add(host);
            form.Shown += (s, eve) => GuiUtil.ShiftScreen(Forms.Screen.AllScreens.OrderBy(screen => screen.WorkingArea.X).Last(), form);
            form.Show();
        }
    }
}
