/*
 * A user control whose ViewFactory dependency property holds the recipe view factory, filled from
 * the main form when the control is built.
 */
using DravoNia.Modeling;
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// Interaction logic for SwitchableRecipeView.xaml
    /// </summary>
    public partial class SwitchableRecipeView : UserControl
    {
        public SwitchableRecipeView()
        {
            InitializeComponent();
            // Needs MainForm.Instance to exist before this control is constructed.
            ViewFactory = MainForm.Instance.ViewFactory;
        }

        public Presentation.Views.RecipeViewFactory ViewFactory
        {
            get { return (Presentation.Views.RecipeViewFactory)GetValue(RecipeViewFactoryProperty); }
            set { SetValue(RecipeViewFactoryProperty, value); }
        }
        /// <summary>
        /// Registered under the same name as the wrapper property and binds two-way by default, so
        /// a binding on it also writes its value back to the source.
        /// </summary>
        public static readonly DependencyProperty RecipeViewFactoryProperty =
            DependencyProperty.Register("ViewFactory", typeof(Presentation.Views.RecipeViewFactory), typeof(SwitchableRecipeView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    }
}
