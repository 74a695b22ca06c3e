/*
 * Code-behind for the enum parameter control, marked with a spec attribute; its only logic is
 * loading the XAML layout in the constructor.
 */
namespace ValbeVio.SVEnhancement.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
    using ValbeVio.SVEnhancement.Utility;
    using DravoNia.Modeling.Documentation;

    /// <summary>
    /// Interaction logic for EnumParameterControl.xaml.
    /// </summary>
    [Spec(Specs.VisionWizard_561)]
    public partial class EnumParameterControl
    {
        public EnumParameterControl()
        {
            InitializeComponent();
        }
    }
}
