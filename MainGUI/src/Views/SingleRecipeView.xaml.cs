using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// Interaction logic for SingleRecipeView.xaml
    /// </summary>
    public partial class SingleRecipeView : UserControl
    {
        /// <summary>
        /// Hosts only the cntMainRecipe area; its content is assigned from outside this class.
        /// </summary>
        public SingleRecipeView()
        {
            InitializeComponent();
        }
    }
}
