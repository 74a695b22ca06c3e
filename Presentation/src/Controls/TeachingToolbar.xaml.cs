/*
 * Toolbar defined in XAML; its code-behind only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.Presentation.Commands;

namespace ValbeVio.Presentation.Controls
{
    public partial class TeachingToolbar : ToolBar
    {
        public TeachingToolbar()
        {
            InitializeComponent();
        }
    }
}
