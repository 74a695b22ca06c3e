/*
 * Code-behind that does nothing beyond loading the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace ValbeVio.Presentation.Views.ProcedureControls.ToolSets
{
    public partial class RecipeImagesSets : UserControl
    {
        public RecipeImagesSets()
        {
            InitializeComponent();
        }
    }
}
