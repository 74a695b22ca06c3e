/*
 * Chooses a WPF data template for a plate from the exact runtime type of its vessel view model.
 * The lookup table is built once in the static constructor: well plates and dishes share
 * GridWellView, and default vessels use DefaultVesselView.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using ValbeVio.Presentation.Support;
using ValbeVio.MainGUI.ViewModels.BioCT;
using ValbeVio.MainGUI.ViewModels;
namespace ValbeVio.MainGUI.Views.BioCT
{
    public sealed class PlateViewSelector : DataTemplateSelector
    {
        private static readonly Dictionary<Type, DataTemplate> typeToTemplate;
        static PlateViewSelector()
        {
            typeToTemplate = new Dictionary<Type, DataTemplate>();

            WPFUtil.AddTemplate<WellPlateVesselViewModel,GridWellView>(typeToTemplate);
            WPFUtil.AddTemplate<DishVesselViewModel,GridWellView>(typeToTemplate);
            WPFUtil.AddTemplate<DefaultVesselViewModel, DefaultVesselView>(typeToTemplate);
            
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            PlateViewModel data = item as PlateViewModel;
            // An item that is not a plate, or a vessel type missing from the table, falls back to
            // the base selector.
            if(data != null && typeToTemplate.ContainsKey(data.Vessel.GetType()))
                return typeToTemplate[data.Vessel.GetType()];

            return base.SelectTemplate(item, container);
        }
    }
}
