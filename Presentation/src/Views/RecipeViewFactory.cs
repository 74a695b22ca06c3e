/*
 * Chooses a DataTemplate for recipe view models by their exact runtime type, using templates
 * registered beforehand. A registered template is returned only when the item's recipe model is
 * parameterized; every other item gets one shared empty template.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.Interfaces;

namespace ValbeVio.Presentation.Views
{
    public class RecipeViewFactory : DataTemplateSelector
    {
        private static readonly DataTemplate NULL_TEMPLATE = new DataTemplate();

        public int TemplateCount
        {
            get { return templates.Count; }
        }

        private Dictionary<Type, DataTemplate> templates = new Dictionary<Type, DataTemplate>();

        public RecipeViewFactory() { }

        public void RegisterTemplate<ViewModelType>(DataTemplate viewTemplate) where ViewModelType : IRecipeViewModel
        {
            // Add throws ArgumentException if the same view model type is registered twice.
            templates.Add(typeof(ViewModelType), viewTemplate);
        }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // If item isn't an IRecipeViewModel, it has no recipe. Skip template generation.
            var mayBeAViewModel = item as IRecipeViewModel;
            // GetType matches only the exact registered type, not subclasses; a view model whose
            // RecipeModel is null would throw here.
            if (mayBeAViewModel != null && mayBeAViewModel.RecipeModel.IsParameterized
                && templates.ContainsKey(mayBeAViewModel.GetType()))
            {
                return templates[mayBeAViewModel.GetType()];
            }

            // Let WPF use default DataTemplateSelection
            return NULL_TEMPLATE;
        }
    }
}
