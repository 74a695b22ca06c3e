/*
 * Code-behind for the recipe editor. It exposes the DataContext as the editor view model and turns
 * a click on a factory, or on a subset with a single creator, into a new current operation. It
 * also adds typed variable names to the view model's list.
 */
namespace ValbeVio.SVEnhancement.Views
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Windows.Controls;
    using ValbeVio.SVEnhancement.ViewModels;
    using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;

    /// <summary>
    /// Interaction logic for EnhancementRecipeEditorView.xaml
    /// </summary>
    public partial class EnhancementRecipeEditorView : UserControl
    {
        public EnhancementRecipeEditorViewModel ViewModel
        {
            get
            {
                return this.DataContext as EnhancementRecipeEditorViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public EnhancementRecipeEditorView()
        {
           this. InitializeComponent();
        }

        /// <summary>
        /// The clicked element's DataContext picks the factory: a factory is used directly, and a
        /// subset only when it holds exactly one creator; a subset with two or more creators, or
        /// anything else, creates no operation.
        /// </summary>
        private void Factory_Click(object sender, RoutedEventArgs args)
        {
            OperationFactoryViewModel factory = null;
            var target = sender as FrameworkElement;
            if (null != target)
            {
                if (target.DataContext is OperationFactoryViewModel)
                {
                    factory = target.DataContext as OperationFactoryViewModel;
                }
                else if (target.DataContext is OperationSubsetViewModel)
                {
                    var subset = target.DataContext as OperationSubsetViewModel;
                    if (1 == subset.Creators.Count)
                    {
                        factory = subset.Creators.FirstOrDefault();
                    }
                }
            }

            // Nothing happens when the field source has no fields; otherwise the first field seeds
            // the operation, and each parameter gets the editor's field source before the
            // operation becomes current.
            if (null != factory && 0 < ViewModel.ViewSource.FieldSource.List.Fields.Count)
            {
                var createdOp = factory.CreateOp(this.ViewModel.ViewSource.FieldSource.List.Fields[0]);
                EnhancementOpViewModel op = new EnhancementOpViewModel(createdOp, false);
                foreach (var parameter in op.Parameters)
                {
                    parameter.FieldSource = this.ViewModel.ViewSource.FieldSource;
                }
                ViewModel.CurrentOperation = op;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Adds the current text of the VariableName box to the view model's variable list.
            this.ViewModel.VariableList.Add(this.VariableName.Text);
        }
    }
}
