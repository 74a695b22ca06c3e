/*
 * A TabControl subclass whose content and styling come from its XAML; the constructor only loads
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for TabControlTop.xaml
    /// </summary>
    public partial class TabControlTop : TabControl
    {
        public TabControlTop()
        {
            InitializeComponent();
        }
    }
}
