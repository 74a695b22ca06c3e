/*
 * Chooses the WPF template for each parameter view model. Variable-dependent parameters are
 * checked first, then enum types, then the parameter's Type is looked up in a map built once when
 * the class is first used. Unlisted types get a plain Label template, and items that are not
 * parameter view models get null.
 */
using System;
using System.Collections.Generic;
using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
using DravoNia.Utility;
using System.Windows;
using System.Windows.Controls;
using ValbeVio.Presentation.Support;

namespace ValbeVio.SVEnhancement.Views
{
    class ParameterViewSelector : DataTemplateSelector
    {
        /// <summary>
        /// Built by getTemplateGenerator at type initialization and shared by every selector
        /// instance.
        /// </summary>
        static Dictionary<Type, DataTemplate> TEMPLATE_MAP = getTemplateGenerator();
        static DataTemplate NULL_TEMPLATE = new DataTemplate()
        {
            VisualTree = new FrameworkElementFactory(typeof(Label))
        };

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ParameterViewModelBase viewModel = item as ParameterViewModelBase;
            if (viewModel == null)
                return null;
            // Checked before the type, so a variable-dependent int still gets
            // VariableDependentView.
            if (viewModel.IsVariableDependent)
                return WPFUtil.createViewModelTemplate(typeof(ParameterViewModelBase), typeof(VariableDependentView));
            if (viewModel.Type.IsEnum)
                return WPFUtil.createViewModelTemplate(typeof(ParameterViewModelBase), typeof(EnumParameterControl));
            DataTemplate template = null;
            if (!TEMPLATE_MAP.TryGetValue(viewModel.Type, out template))
                return NULL_TEMPLATE;
            return template;
        }
        static Dictionary<Type, DataTemplate> getTemplateGenerator()
        {
            Dictionary<Type, DataTemplate> templateMap = new Dictionary<Type, DataTemplate>();
            Type type = typeof(ParameterViewModelBase);
            templateMap.Add(typeof(int), WPFUtil.createViewModelTemplate(type, typeof(IntegerParameterView)));
            templateMap.Add(typeof(float), WPFUtil.createViewModelTemplate(type, typeof(FloatParameterView)));
            templateMap.Add(typeof(bool), WPFUtil.createViewModelTemplate(type, typeof(BoolParameterView)));
            templateMap.Add(typeof(Range<int>), WPFUtil.createViewModelTemplate(type, typeof(RangeParameterView)));
            // String is keyed only as a by-ref type, so a plain string Type finds no entry and
            // gets NULL_TEMPLATE. Image is keyed both plain and by-ref, and both map to
            // ImageParameterView.
            templateMap.Add(typeof(String).MakeByRefType(), WPFUtil.createViewModelTemplate(type, typeof(VariableParameterView)));
            templateMap.Add(typeof(DravoNia.Imaging.Image).MakeByRefType(), WPFUtil.createViewModelTemplate(type, typeof(ImageParameterView)));
            templateMap.Add(typeof(DravoNia.Imaging.Image), WPFUtil.createViewModelTemplate(type, typeof(ImageParameterView)));
            return templateMap;
        }
    }
}
