/*
 * Code-behind for the enhancement operation view; it only loads its XAML-defined layout through
 * InitializeComponent.
 */
namespace ValbeVio.SVEnhancement.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EnhancementOpView.xaml
    /// </summary>
    public partial class EnhancementOpView : UserControl
    {
        public EnhancementOpView()
        {
            this.InitializeComponent();
        }    
    }
}
