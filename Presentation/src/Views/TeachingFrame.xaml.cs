/*
 * Code-behind for a user control whose constructor only loads its XAML markup. All of its content
 * and behaviour comes from that markup.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Events;

namespace ValbeVio.Presentation.Views
{
    /// <summary>
    /// Interaction logic for TeachingFrame.xaml
    /// </summary>
    public partial class TeachingFrame : UserControl
    {
        public TeachingFrame()
        {
            InitializeComponent();
        }
    }
}
