/*
 * Code-behind for a toolbar button view; its constructor only loads the XAML-defined content.
 */
using ValbeVio.MainGUI.ViewModels.ToolBars;
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.ToolBars
{
    public partial class ButtonView : UserControl
    {
        public ButtonView(): base()
        {
            this.InitializeComponent();
        }
    }
}
