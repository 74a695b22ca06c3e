/*
 * Shows a panel where the user picks a measurement recipe from the view model's recipe list and
 * triggers an immediate measurement update. The chosen recipe's ID is kept in the view model's
 * ProcedureGuid. At construction the combo box and ProcedureGuid are synchronised in one direction
 * or the other. After that, every selection change writes the new recipe ID back to the view
 * model.
 */
using System;
using System.Windows.Controls;

using ValbeVio.Presentation.Interfaces;

namespace ValbeVio.MainGUI.Controls
{
	/// <summary>
	/// Interaction logic for UpdateMeasurementsPanelWPF.xaml
	/// </summary>
	public partial class UpdateMeasurementsPanelWPF : UserControl
	{
		/// <summary>
		/// The view model is held as the DataContext, so XAML bindings and this property always
		/// refer to the same object.
		/// </summary>
		public IMeasurementUpdateViewModel ViewModel {
			get { return DataContext as IMeasurementUpdateViewModel; }
			set { DataContext = value; }
		}

		public UpdateMeasurementsPanelWPF(IMeasurementUpdateViewModel vm)
		{
			InitializeComponent();

			ViewModel = vm;
			comboBox_Recipes.ItemsSource = vm.Recipes;
			comboBox_Recipes.SelectedIndex = 0;

			// A preset ProcedureGuid wins: the matching recipe is selected. If none matches, the
			// first recipe stays selected.
			if (ViewModel.ProcedureGuid != Guid.Empty) {
				foreach (var item in comboBox_Recipes.Items) {
					var tuple = item as Tuple<string, DravoNia.Recipe.IRecipe>;
					if (tuple.Item2.ID == ViewModel.ProcedureGuid) {
						comboBox_Recipes.SelectedItem = tuple;
						break;
					}
				}
			} else {
				// With no preset, the first recipe's ID becomes the procedure so the view model
				// never keeps an empty Guid while recipes exist.
				if (comboBox_Recipes.SelectedItem != null)
					ViewModel.ProcedureGuid = (comboBox_Recipes.SelectedItem as Tuple<string, DravoNia.Recipe.IRecipe>).Item2.ID;
			}

			// The handler is attached only after the initial selection is made, so that setup does
			// not fire it; removing it first keeps it from being attached twice.
			comboBox_Recipes.SelectionChanged -= comboBox_Recipes_SelectionChanged;
			comboBox_Recipes.SelectionChanged += comboBox_Recipes_SelectionChanged;
		}

		void comboBox_Recipes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ViewModel.ProcedureGuid = (comboBox_Recipes.SelectedItem as Tuple<string, DravoNia.Recipe.IRecipe>).Item2.ID;
		}

		private void btn_UpdateNow_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			ViewModel.UpdateNow();
		}
	}
}
