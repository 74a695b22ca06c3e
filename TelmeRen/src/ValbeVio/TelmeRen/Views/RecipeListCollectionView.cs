using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Controls;

namespace ValbeVio.TelmeRen.Views
{
    /// <summary>
    /// The recipe selector of the recipe console (written from WizardDock, its caller): a drop-down of
    /// the dock view model's recipe set, and the recipe manager it opens.
    /// </summary>
    public class RecipeListCollectionView : UserControl
    {
        private NewRecipeManager manager;

        public RecipeListCollectionView()
        {
            ComboBox recipes = new ComboBox() { DisplayMemberPath = "RecipeName" };
            recipes.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("RecipeSet.Collections"));
            recipes.SetBinding(Selector.SelectedItemProperty, new Binding("RecipeSet.SelectedRecipe") { Mode = BindingMode.TwoWay });
            Content = recipes;
        }

        private NewRecipeManager Manager
        {
            get
            {
                if (manager == null)
                    manager = new NewRecipeManager();
                return manager;
            }
        }

        public NewRecipeManagerViewModel ManagerViewModel
        {
            get { return Manager.ViewModel; }
        }

        /// <summary>
        /// Opens the recipe manager in a window owned by the main form.
        /// </summary>
        public void ShowRecipeManager()
        {
            if (Manager.Parent is Window)
            {
                ((Window)Manager.Parent).Activate();
                return;
            }
            Window window = new Window() { Content = Manager, Title = "Recipe Manager", ResizeMode = ResizeMode.CanResizeWithGrip };
            window.Closed += (s, e) => window.Content = null;
            new WindowInteropHelper(window).Owner = MainForm.Instance.Handle;
            window.Show();
        }
    }
}
