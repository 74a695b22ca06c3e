/*
 * Chooses a view template for a properties view model by the model's exact runtime type, from
 * templates registered in code, and falls back to an empty template.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ValbeVio.Presentation.Interfaces;

namespace ValbeVio.Presentation.Views
{
    public class PropertiesViewSelector : DataTemplateSelector
    {
        public int TemplateCount { get { return templates.Count; } }
        /// <summary>
        /// One empty template shared by every selector instance and returned whenever no registered
        /// type matches.
        /// </summary>
        private static DataTemplate NULL_TEMPLATE = new DataTemplate();
        private Dictionary<Type, DataTemplate> templates = new Dictionary<Type, DataTemplate>();

        public PropertiesViewSelector()
        {
        }

        public void RegisterTemplate<ViewModelType>(DataTemplate viewTemplate)
            where ViewModelType : IPropertiesViewModel
        {
            // A null template is ignored and the first template registered for a type wins.
            if (viewTemplate != null && !templates.ContainsKey(typeof(ViewModelType)))
            {
                templates.Add(typeof(ViewModelType), viewTemplate);
            }
        }

        public bool CanSelectTemplate(IPropertiesViewModel viewModel)
        {
            return viewModel != null && templates.ContainsKey(viewModel.GetType());
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            IPropertiesViewModel viewModel = item as IPropertiesViewModel;

            // Items that are not properties view models arrive here as null and fall through to
            // the empty template.
            if (CanSelectTemplate(viewModel))
            {
                return templates[viewModel.GetType()];
            }
            else
            {
                return NULL_TEMPLATE;
            }
        }
    }
}
