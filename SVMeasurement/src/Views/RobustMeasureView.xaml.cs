/*
 * Code-behind for a WPF view that passes button and menu clicks to the RobustMeasureViewModel in
 * its DataContext, and saves the recipe. Each handler does nothing when the DataContext is not a
 * RobustMeasureViewModel. The constructor fills the recipe name box with a name from
 * RobustMeasurementRecipe.GetNewRecipeName. btnSaveRecipe_Click either overwrites the view model's
 * current recipe or creates a new one, then passes it to ObjectManager. Two preview handlers
 * filter typed text in percentage boxes and commit it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ValbeVio.SVMeasurement.ViewModels;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.MainGUI;
using DravoNia.Modeling;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// Interaction logic for RobustMeasureView.xaml
    /// </summary>
    public partial class RobustMeasureView : System.Windows.Controls.UserControl
    {
        public RobustMeasureView()
        {
            InitializeComponent();
            // The box is filled only here; each later save reads whatever text the user has left
            // in it.
            this.robustRecipeNameBox.Text = RobustMeasurementRecipe.GetNewRecipeName();
        }

        private void btnGenerateRobustMeasurements_Click(object sender, RoutedEventArgs e)
        {
            RobustMeasureViewModel vm = this.DataContext as RobustMeasureViewModel;
            if (vm != null)
            {
                vm.GenerateRobustnessData();
            }
        }

        private void PercentBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox != null)
            {
                string oldValue = textBox.Text;
                string newInput = oldValue + e.Text;
                double tempValue;
                // Appending "0" lets unfinished entries through. "12." becomes "12.0" and "-"
                // becomes "-0", and both parse, while "12a" becomes "12a0" and is blocked. The new
                // characters are treated as added at the end of the current text.
                if (!double.TryParse(newInput + "0", out tempValue))
                {
                    e.Handled = true;
                }
            }
        }

        private void PercentBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox != null && e.Key == Key.Return)
            {
                var expression = textBox.GetBindingExpression(TextBox.TextProperty);
                // Return pushes the typed text to the bound source at once, instead of waiting for
                // the binding's usual update trigger.
                expression.UpdateSource();
            }
        }

        private void btnAddMeasurement_Click(object sender, RoutedEventArgs e)
        {
            RobustMeasureViewModel vm = this.DataContext as RobustMeasureViewModel;
            if (vm != null)
            {
                vm.AddMeasurement();
            }
        }

        private void menuDuplicate_Click(object sender, RoutedEventArgs e)
        {
            RobustMeasureViewModel vm = this.DataContext as RobustMeasureViewModel;
            if (vm != null)
            {
                vm.DuplicateMeasurement();
            }
        }

        private void menuRemove_Click(object sender, RoutedEventArgs e)
        {
            RobustMeasureViewModel vm = this.DataContext as RobustMeasureViewModel;
            if (vm != null)
            {
                vm.RemoveMeasurement();
            }
        }

        private void btnSaveRecipe_Click(object sender, RoutedEventArgs e)
        {
            RobustMeasureViewModel vm = this.DataContext as RobustMeasureViewModel;

            if (vm != null)
            {
                string procedureName = this.robustRecipeNameBox.Text;
                MessageBoxResult decision = MessageBoxResult.No;
                
                RobustMeasurementRecipe loadedProcedure = vm.Recipe;
                if (loadedProcedure != null)
                { // ask if over write or save new
                    decision = MessageBox.Show("Saving procedure. Do you want to save over the existing procedure?"
                        , "Save Robust Measurement Procedure", MessageBoxButton.YesNoCancel);
                }
                else
                { // save new
                    decision = MessageBoxResult.No;
                }

                // No means save as new. It is forced when no recipe is loaded; otherwise the user
                // picks it in the dialog. Cancel, or closing the dialog, matches neither branch,
                // so nothing is saved.
                if (decision == MessageBoxResult.Yes)
                { //overwrite
                    // The existing recipe object takes the view model's current state and the name
                    // from the box, and ObjectManager is then asked to update it.
                    loadedProcedure.LoadViewModel(vm);
                    loadedProcedure.Name = procedureName;
                    ObjectManager.Instance.Update(loadedProcedure);
                }
                else if (decision == MessageBoxResult.No)
                { //import new
                    RobustMeasurementRecipe newProcedure = new RobustMeasurementRecipe(vm);
                    // The view model now points at the new recipe, so the next save offers to
                    // overwrite it instead of creating another copy.
                    vm.Recipe = newProcedure;
                    // set name: 
                    newProcedure.Name = procedureName;
                    ObjectManager.Instance.Import(newProcedure);
                }
            }
        }
    }
}
